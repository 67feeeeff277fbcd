// Stand-in for Rewired's controllers: Controller, Joystick (with its CalibrationMap), Keyboard and
// Mouse. Each holds the state of its elements, which a caller sets in place of the hardware with
// SetKey(key, down) on the keyboard. Joystick and mouse elements are numbered axes first, then buttons.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Rewired
{
	public class Controller
	{
		/// <summary>An axis must be moved past this to be found by polling.</summary>
		private const float pollThreshold = 0.5f;

		private readonly Dictionary<int, InputCell> elements = new Dictionary<int, InputCell>();
		internal readonly int axisCount;
		internal readonly int buttonCount;
		internal readonly Guid hardwareGuid;

		internal Controller(int id, string name, ControllerType type, Guid hardwareGuid, int axisCount, int buttonCount)
		{
			this.id = id;
			this.name = name;
			this.type = type;
			this.hardwareGuid = hardwareGuid;
			this.axisCount = axisCount;
			this.buttonCount = buttonCount;
			hardwareIdentifier = type == ControllerType.Joystick ? name + " #" + id : name;
			isConnected = true;
		}

		public int id { get; }
		public string name { get; }
		public ControllerType type { get; }
		public string hardwareIdentifier { get; }
		public bool isConnected { get; internal set; }

		internal InputCell Cell(int elementIdentifierId)
		{
			InputCell cell;
			if (!elements.TryGetValue(elementIdentifierId, out cell))
			{
				cell = new InputCell();
				elements[elementIdentifierId] = cell;
			}
			return cell;
		}

		internal float GetElementValue(int elementIdentifierId, bool previous)
		{
			InputCell cell;
			if (!elements.TryGetValue(elementIdentifierId, out cell))
				return 0f;
			return previous ? cell.Previous : cell.Value;
		}

		internal virtual IEnumerable<int> ElementIds()
		{
			for (int i = 0; i < axisCount + buttonCount; i++)
				yield return i;
		}

		internal virtual bool HasElement(int elementIdentifierId, ControllerElementType elementType)
		{
			if (elementType == ControllerElementType.Axis)
				return elementIdentifierId >= 0 && elementIdentifierId < axisCount;
			return elementIdentifierId >= axisCount && elementIdentifierId < axisCount + buttonCount;
		}

		internal virtual ControllerElementType GetElementType(int elementIdentifierId)
		{
			return elementIdentifierId < axisCount ? ControllerElementType.Axis : ControllerElementType.Button;
		}

		internal virtual string GetElementName(int elementIdentifierId)
		{
			if (elementIdentifierId < axisCount)
				return "Axis " + (elementIdentifierId + 1);
			return "Button " + (elementIdentifierId - axisCount + 1);
		}

		/// <summary>The axis value as the game sees it, after calibration.</summary>
		internal virtual float GetAxisValue(int elementIdentifierId, bool previous)
		{
			return GetElementValue(elementIdentifierId, previous);
		}

		internal ControllerPollingInfo PollForFirstElement()
		{
			foreach (int elementId in ElementIds())
			{
				float value = GetElementValue(elementId, false);
				ControllerElementType elementType = GetElementType(elementId);
				if (elementType == ControllerElementType.Button ? value != 0f : Math.Abs(value) > pollThreshold)
					return new ControllerPollingInfo(this, elementId, elementType, value < 0f ? Pole.Negative : Pole.Positive);
			}
			return new ControllerPollingInfo();
		}
	}

	public sealed class Joystick : Controller
	{
		internal Joystick(int id, string name, Guid hardwareGuid, int axisCount, int buttonCount)
			: base(id, name, ControllerType.Joystick, hardwareGuid, axisCount, buttonCount)
		{
			calibrationMap = new CalibrationMap(axisCount);
		}

		public CalibrationMap calibrationMap { get; }

		/// <summary>
		/// Inside the dead zone the axis reads 0; beyond it the rest of the travel is scaled back to
		/// 0..1.
		/// </summary>
		internal override float GetAxisValue(int elementIdentifierId, bool previous)
		{
			float value = GetElementValue(elementIdentifierId, previous);
			// Only the dead zone is applied in this stub. Rewired's AxisCalibration also holds
			// further settings, such as invert and sensitivity, that shape the value.
			float deadZone = calibrationMap.Axes[elementIdentifierId].deadZone;
			float magnitude = Math.Abs(value);
			if (magnitude <= deadZone)
				return 0f;
			return Math.Sign(value) * Math.Min(1f, (magnitude - deadZone) / (1f - deadZone));
		}
	}

	public sealed class CalibrationMap
	{
		internal CalibrationMap(int axisCount)
		{
			List<AxisCalibration> axes = new List<AxisCalibration>();
			for (int i = 0; i < axisCount; i++)
				axes.Add(new AxisCalibration());
			Axes = axes.AsReadOnly();
		}

		public IList<AxisCalibration> Axes { get; }
	}

	public sealed class AxisCalibration
	{
		public float deadZone { get; set; }
	}

	/// <summary>
	/// A keyboard's elements are its keys, each a button whose element identifier id is its
	/// KeyboardKeyCode number.
	/// </summary>
	public sealed class Keyboard : Controller
	{
		private static readonly KeyboardKeyCode[] keys = (KeyboardKeyCode[])Enum.GetValues(typeof(KeyboardKeyCode));

		internal Keyboard()
			: base(0, "Keyboard", ControllerType.Keyboard, Guid.Empty, 0, 0)
		{
		}

		public void SetKey(KeyboardKeyCode key, bool down)
		{
			Cell((int)key).Set(down ? 1f : 0f);
		}

		internal override IEnumerable<int> ElementIds()
		{
			foreach (KeyboardKeyCode key in keys)
			{
				if (key != KeyboardKeyCode.None)
					yield return (int)key;
			}
		}

		internal override bool HasElement(int elementIdentifierId, ControllerElementType elementType)
		{
			return elementType == ControllerElementType.Button && elementIdentifierId != 0 && Enum.IsDefined(typeof(KeyboardKeyCode), elementIdentifierId);
		}

		internal override ControllerElementType GetElementType(int elementIdentifierId)
		{
			return ControllerElementType.Button;
		}

		/// <summary>"LeftShift" reads "Left Shift", "Alpha1" reads "1".</summary>
		internal override string GetElementName(int elementIdentifierId)
		{
			string name = ((KeyboardKeyCode)elementIdentifierId).ToString();
			if (name.StartsWith("Alpha"))
				return name.Substring(5);
			return Regex.Replace(name, "(?<=[a-z])(?=[A-Z0-9])", " ");
		}

		internal bool IsHeld(ModifierKey modifier, bool previous)
		{
			switch (modifier)
			{
				case ModifierKey.Control:
					return IsHeld(KeyboardKeyCode.LeftControl, previous) || IsHeld(KeyboardKeyCode.RightControl, previous);
				case ModifierKey.Alt:
					return IsHeld(KeyboardKeyCode.LeftAlt, previous) || IsHeld(KeyboardKeyCode.RightAlt, previous) || IsHeld(KeyboardKeyCode.AltGr, previous);
				case ModifierKey.Shift:
					return IsHeld(KeyboardKeyCode.LeftShift, previous) || IsHeld(KeyboardKeyCode.RightShift, previous);
				case ModifierKey.Command:
					return IsHeld(KeyboardKeyCode.LeftCommand, previous) || IsHeld(KeyboardKeyCode.RightCommand, previous);
			}
			return true;
		}

		private bool IsHeld(KeyboardKeyCode key, bool previous)
		{
			return GetElementValue((int)key, previous) != 0f;
		}
	}

	/// <summary>
	/// Three axes (horizontal, vertical, wheel) and three buttons.
	/// </summary>
	public sealed class Mouse : Controller
	{
		internal Mouse()
			: base(0, "Mouse", ControllerType.Mouse, Guid.Empty, 3, 3)
		{
		}
	}
}
