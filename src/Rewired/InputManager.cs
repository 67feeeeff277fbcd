/*
 * Sealed Rewired input manager, hidden from editor IntelliSense, that reports no editor or
 * webplayer and always detects the platform as Windows. It leaves the recompile check empty and
 * hands out a new ExternalTools on each request.
 */
using System.ComponentModel;
using System.Text.RegularExpressions;
using Rewired.Platforms;
using Rewired.Utils;
using Rewired.Utils.Interfaces;
using UnityEngine;

namespace Rewired
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public sealed class InputManager : InputManager_Base
	{
		public InputManager()
		{
		}

		protected override void DetectPlatform()
		{
			editorPlatform = EditorPlatform.None;
			platform = Platform.Unknown;
			webplayerPlatform = WebplayerPlatform.None;
			isEditor = false;
			string a = SystemInfo.deviceName ?? string.Empty;
			string b = SystemInfo.deviceModel ?? string.Empty;
			// The result is Windows whatever the device name and model hold.
			platform = Platform.Windows;
		}

		protected override void CheckRecompile()
		{
		}

		protected override IExternalTools GetExternalTools()
		{
			return new ExternalTools();
		}

		private bool CheckDeviceName(string searchPattern, string deviceName, string deviceModel)
		{
			// True when either the device name or the model matches the pattern, ignoring case;
			// neither string may be null.
			return Regex.IsMatch(deviceName, searchPattern, RegexOptions.IgnoreCase) || Regex.IsMatch(deviceModel, searchPattern, RegexOptions.IgnoreCase);
		}
	}
}
