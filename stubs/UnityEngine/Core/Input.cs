// Stand-in for the Unity engine's Input (the legacy input manager). There is no device: no key or
// mouse button is held, pressed or released, every axis reads 0 and the mouse position is what a
// caller sets. The axes are the engine's default input settings; asking for another throws, as the
// engine does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>The keys the game asks for, with the engine's numbers.</summary>
	public enum KeyCode
	{
		C = 99, R = 114, V = 118,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276
	}

	public static class Input
	{
		static readonly HashSet<string> axes = new HashSet<string>
		{
			"Horizontal", "Vertical", "Fire1", "Fire2", "Fire3", "Jump",
			"Mouse X", "Mouse Y", "Mouse ScrollWheel", "Submit", "Cancel"
		};

		public static Vector3 mousePosition;

		public static bool GetKey(KeyCode key) { return false; }
		public static bool GetKeyUp(KeyCode key) { return false; }
		public static bool GetKeyDown(string name) { return false; }
		public static bool GetKeyUp(string name) { return false; }

		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }

		public static bool anyKey
		{
			get { return false; }
		}

		public static float GetAxis(string axisName)
		{
			if (!axes.Contains(axisName)) throw new ArgumentException("Input Axis " + axisName + " is not setup.");
			return 0f;
		}

		public static float GetAxisRaw(string axisName)
		{
			return GetAxis(axisName);
		}
	}
}
