// Stand-in for Rewired's small data types: InputAction, InputBehavior, InputActionSourceData,
// ControllerPollingInfo and ControllerStatusChangedEventArgs.
using UnityEngine;

namespace Rewired
{
	/// <summary>
	/// All actions are in category 0 and user assignable. The descriptive names of the two axis
	/// directions are empty.
	/// </summary>
	public sealed class InputAction
	{
		internal InputAction(int id, string name, InputActionType type)
		{
			this.id = id;
			this.name = name;
			this.type = type;
		}

		public int id { get; private set; }
		public string name { get; private set; }
		public InputActionType type { get; private set; }
		public string positiveDescriptiveName { get; } = string.Empty;
		public string negativeDescriptiveName { get; } = string.Empty;
	}

	public sealed class InputBehavior
	{
		public float digitalAxisSensitivity { get; set; } = 3f;
		public float digitalAxisGravity { get; set; } = 3f;
		/// <summary>An axis counts as a pressed button once its magnitude is above this.</summary>
		public float buttonDeadZone { get; set; } = 0.5f;
		/// <summary>Joystick axis values are multiplied by this, then clamped to -1..1.</summary>
		public float joystickAxisSensitivity { get; set; } = 1f;
	}

	public struct InputActionSourceData
	{
		internal InputActionSourceData(ControllerType controllerType, float value, bool pressed)
		{
			this.controllerType = controllerType;
			this.value = value;
			this.pressed = pressed;
		}

		public ControllerType controllerType { get; }
		internal float value { get; }
		internal bool pressed { get; }
	}

	/// <summary>
	/// success is false when no element of the polled controller is active.
	/// </summary>
	public struct ControllerPollingInfo
	{
		internal ControllerPollingInfo(Controller controller, int elementIdentifierId, ControllerElementType elementType, Pole axisPole)
		{
			success = true;
			controllerId = controller.id;
			this.elementIdentifierId = elementIdentifierId;
			this.elementType = elementType;
			this.axisPole = axisPole;
			keyboardKey = controller.type == ControllerType.Keyboard ? (KeyboardKeyCode)elementIdentifierId : KeyboardKeyCode.None;
		}

		public bool success { get; }
		public int controllerId { get; }
		public int elementIdentifierId { get; }
		public ControllerElementType elementType { get; }
		public Pole axisPole { get; }
		public KeyboardKeyCode keyboardKey { get; }
	}

	public sealed class ControllerStatusChangedEventArgs
	{
		internal ControllerStatusChangedEventArgs(ControllerType controllerType, int controllerId)
		{
			this.controllerType = controllerType;
			this.controllerId = controllerId;
		}

		public ControllerType controllerType { get; }
		public int controllerId { get; }
	}

	/// <summary>
	/// One input value with the value it had before the current frame (Time.frameCount), so a press
	/// or release can be told apart from a held state. A device changes between frames: a value set
	/// now is a press or release of the next frame, as with UnityEngine.Input.
	/// </summary>
	internal sealed class InputCell
	{
		private float value;
		private float previous;
		private int frame = -1;

		public float Value
		{
			get { return value; }
		}

		public float Previous
		{
			get { return frame == Time.frameCount ? previous : value; }
		}

		public void Set(float newValue)
		{
			if (newValue == value)
				return;
			if (frame != Time.frameCount + 1)
			{
				previous = value;
				frame = Time.frameCount + 1;
			}
			value = newValue;
		}
	}
}
