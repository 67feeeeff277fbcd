// Stand-in for the Unity engine's Input (the legacy input manager). There is no device: keys, mouse
// buttons, axes and the mouse position hold what a caller sets with the Set* methods, and a key or
// button is "down" or "up" only in the next frame after it changed (a device is read at the start of
// a frame). The axes are the engine's default input
// settings; asking for another throws, as the engine does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
		Mouse0 = 323, Mouse1, Mouse2
	}

	public static class Input
	{
		class State
		{
			public bool held;
			public int changedFrame = -1;
		}

		static readonly Dictionary<string, State> keys = new Dictionary<string, State>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>
		{
			{ "Horizontal", 0f }, { "Vertical", 0f }, { "Fire1", 0f }, { "Fire2", 0f }, { "Fire3", 0f }, { "Jump", 0f },
			{ "Mouse X", 0f }, { "Mouse Y", 0f }, { "Mouse ScrollWheel", 0f }, { "Submit", 0f }, { "Cancel", 0f }
		};

		public static Vector3 mousePosition;

		static string Name(KeyCode key)
		{
			return key >= KeyCode.A && key <= KeyCode.Z ? key.ToString().ToLowerInvariant() : key == KeyCode.Space ? "space" : key.ToString();
		}

		static State Get(string name)
		{
			State s;
			if (!keys.TryGetValue(name, out s)) keys[name] = s = new State();
			return s;
		}

		public static void SetKey(KeyCode key, bool held)
		{
			State s = Get(Name(key));
			if (s.held == held) return;
			s.held = held;
			s.changedFrame = Time.frameCount + 1;
		}

		public static void SetMouseButton(int button, bool held)
		{
			SetKey(KeyCode.Mouse0 + button, held);
		}

		public static void SetAxis(string axisName, float value)
		{
			axes[axisName] = value;
		}

		public static bool GetKey(KeyCode key) { return Get(Name(key)).held; }
		public static bool GetKeyDown(KeyCode key) { return GetKeyDown(Name(key)); }
		public static bool GetKeyUp(KeyCode key) { return GetKeyUp(Name(key)); }

		public static bool GetKeyDown(string name)
		{
			State s = Get(name);
			return s.held && s.changedFrame == Time.frameCount;
		}

		public static bool GetKeyUp(string name)
		{
			State s = Get(name);
			return !s.held && s.changedFrame == Time.frameCount;
		}

		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		public static bool anyKey
		{
			get
			{
				foreach (State s in keys.Values)
				{
					if (s.held) return true;
				}
				return false;
			}
		}

		public static float GetAxis(string axisName)
		{
			float v;
			if (!axes.TryGetValue(axisName, out v)) throw new ArgumentException("Input Axis " + axisName + " is not setup.");
			return v;
		}

		public static float GetAxisRaw(string axisName)
		{
			float v = GetAxis(axisName);
			return v > 0f ? 1f : v < 0f ? -1f : 0f;
		}
	}
}
