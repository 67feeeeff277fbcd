// Stand-in for Rewired's InputManager_Base: the component that starts the input system. On Awake it
// asks the subclass for the platform and the platform tools.
using Rewired.Platforms;
using Rewired.Utils.Interfaces;
using UnityEngine;

namespace Rewired
{
	public abstract class InputManager_Base : MonoBehaviour
	{
		protected EditorPlatform editorPlatform;
		protected Platform platform;
		protected WebplayerPlatform webplayerPlatform;
		protected bool isEditor;

		protected abstract void DetectPlatform();

		protected abstract void CheckRecompile();

		protected abstract IExternalTools GetExternalTools();

		protected void Awake()
		{
			DetectPlatform();
			if (isEditor)
				CheckRecompile();
			GetExternalTools();
		}
	}
}
