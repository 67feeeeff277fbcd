// Stand-in for Rewired's controller maps: ControllerMap (one controller's bindings of actions to
// elements), JoystickMap and ActionElementMap. A map is written to and read from XML of this form
// (commas are written as &#44; so the text can sit in a comma-separated list):
//   <ControllerMap controllerType="Joystick" hardwareName="Wheel">
//     <hardwareGuid>00000000-0000-0000-0000-000000000000</hardwareGuid>
//     <ActionElementMap actionName="Steering" actionType="Axis" elementType="Axis"
//       elementIdentifierId="0" axisRange="Full" axisContribution="Positive" invert="false"
//       modifierKey1="None" modifierKey2="None" modifierKey3="None" />
//   </ControllerMap>
// (on one line). Actions are named, not numbered, since action ids are handed out on first use.
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Rewired
{
	public class ControllerMap
	{
		private static int nextElementMapId;

		private readonly List<ActionElementMap> elementMaps = new List<ActionElementMap>();
		internal readonly Controller controller;

		internal ControllerMap(Controller controller)
		{
			this.controller = controller;
		}

		internal static ControllerMap Create(Controller controller)
		{
			return controller.type == ControllerType.Joystick ? new JoystickMap(controller) : new ControllerMap(controller);
		}

		public ControllerType controllerType
		{
			get { return controller.type; }
		}

		public int controllerId
		{
			get { return controller.id; }
		}

		public Guid hardwareGuid
		{
			get { return controller.hardwareGuid; }
		}

		public IList<ActionElementMap> AllMaps
		{
			get { return elementMaps.AsReadOnly(); }
		}

		public IList<ActionElementMap> ButtonMaps
		{
			get { return elementMaps.FindAll(aem => aem.elementType == ControllerElementType.Button); }
		}

		public IList<ActionElementMap> AxisMaps
		{
			get { return elementMaps.FindAll(aem => aem.elementType == ControllerElementType.Axis); }
		}

		public IList<ActionElementMap> ElementMapsWithAction(int actionId)
		{
			return elementMaps.FindAll(aem => aem.actionId == actionId);
		}

		public IList<ActionElementMap> ButtonMapsWithAction(int actionId)
		{
			return elementMaps.FindAll(aem => aem.actionId == actionId && aem.elementType == ControllerElementType.Button);
		}

		public IList<ActionElementMap> AxisMapsWithAction(int actionId)
		{
			return elementMaps.FindAll(aem => aem.actionId == actionId && aem.elementType == ControllerElementType.Axis);
		}

		public bool ContainsAction(string actionName)
		{
			InputAction action = ReInput.userData.GetAction(actionName);
			return action != null && elementMaps.Exists(aem => aem.actionId == action.id);
		}

		/// <summary>Binds a key; only a keyboard map takes one.</summary>
		public bool CreateElementMap(int actionId, Pole axisContribution, KeyboardKeyCode keyboardKey, ModifierKeyFlags modifierKeyFlags)
		{
			if (controller.type != ControllerType.Keyboard || !controller.HasElement((int)keyboardKey, ControllerElementType.Button) || !IsAction(actionId))
				return false;
			List<ModifierKey> modifiers = new List<ModifierKey>();
			foreach (ModifierKey modifier in new[] { ModifierKey.Control, ModifierKey.Alt, ModifierKey.Shift, ModifierKey.Command })
			{
				if ((modifierKeyFlags & (ModifierKeyFlags)(1 << ((int)modifier - 1))) != 0)
					modifiers.Add(modifier);
			}
			while (modifiers.Count < 3)
				modifiers.Add(ModifierKey.None);
			Add(new ActionElementMap(this, actionId, ControllerElementType.Button, (int)keyboardKey, AxisRange.Full, axisContribution, false, modifiers[0], modifiers[1], modifiers[2]));
			return true;
		}

		public bool CreateElementMap(int actionId, Pole axisContribution, int elementIdentifierId, ControllerElementType elementType, AxisRange axisRange, bool invert)
		{
			if (!controller.HasElement(elementIdentifierId, elementType) || !IsAction(actionId))
				return false;
			Add(new ActionElementMap(this, actionId, elementType, elementIdentifierId, axisRange, axisContribution, invert, ModifierKey.None, ModifierKey.None, ModifierKey.None));
			return true;
		}

		public bool DeleteElementMap(int elementMapId)
		{
			return elementMaps.RemoveAll(aem => aem.id == elementMapId) > 0;
		}

		public string ToXmlString()
		{
			XElement root = new XElement("ControllerMap",
				new XAttribute("controllerType", controllerType),
				new XAttribute("hardwareName", controller.name),
				new XElement("hardwareGuid", hardwareGuid.ToString()));
			foreach (ActionElementMap aem in elementMaps)
			{
				InputAction action = ReInput.userData.Actions[aem.actionId];
				root.Add(new XElement("ActionElementMap",
					new XAttribute("actionName", action.name),
					new XAttribute("actionType", action.type),
					new XAttribute("elementType", aem.elementType),
					new XAttribute("elementIdentifierId", aem.elementIdentifierId),
					new XAttribute("axisRange", aem.axisRange),
					new XAttribute("axisContribution", aem.axisContribution),
					new XAttribute("invert", aem.invert),
					new XAttribute("modifierKey1", aem.modifierKey1),
					new XAttribute("modifierKey2", aem.modifierKey2),
					new XAttribute("modifierKey3", aem.modifierKey3)));
			}
			return root.ToString(SaveOptions.DisableFormatting).Replace(",", "&#44;");
		}

		/// <summary>
		/// Reads a map written by ToXmlString for the given controller; null when the XML is of
		/// another controller type.
		/// </summary>
		internal static ControllerMap CreateFromXml(Controller controller, string xml)
		{
			XElement root = XElement.Parse(xml);
			if (Parse<ControllerType>(root, "controllerType") != controller.type)
				return null;
			ControllerMap map = Create(controller);
			foreach (XElement element in root.Elements("ActionElementMap"))
			{
				// In this stub an action name that is not yet known creates a new action; in
				// Rewired the actions are defined beforehand in the Input Manager.
				InputAction action = ReInput.userData.GetOrCreateAction((string)element.Attribute("actionName"), Parse<InputActionType>(element, "actionType"));
				map.Add(new ActionElementMap(map, action.id,
					Parse<ControllerElementType>(element, "elementType"),
					(int)element.Attribute("elementIdentifierId"),
					Parse<AxisRange>(element, "axisRange"),
					Parse<Pole>(element, "axisContribution"),
					(bool)element.Attribute("invert"),
					Parse<ModifierKey>(element, "modifierKey1"),
					Parse<ModifierKey>(element, "modifierKey2"),
					Parse<ModifierKey>(element, "modifierKey3")));
			}
			return map;
		}

		private static T Parse<T>(XElement element, string attribute) where T : struct
		{
			return Enum.Parse<T>((string)element.Attribute(attribute));
		}

		private static bool IsAction(int actionId)
		{
			return actionId >= 0 && actionId < ReInput.userData.Actions.Count;
		}

		private void Add(ActionElementMap aem)
		{
			aem.id = nextElementMapId++;
			elementMaps.Add(aem);
		}
	}

	public sealed class JoystickMap : ControllerMap
	{
		internal JoystickMap(Controller controller)
			: base(controller)
		{
		}
	}

	/// <summary>
	/// One binding of an action to a controller element. On a keyboard the element identifier id is
	/// the key's KeyboardKeyCode number.
	/// </summary>
	public sealed class ActionElementMap
	{
		private readonly ControllerMap controllerMap;

		internal ActionElementMap(ControllerMap controllerMap, int actionId, ControllerElementType elementType, int elementIdentifierId, AxisRange axisRange, Pole axisContribution, bool invert, ModifierKey modifierKey1, ModifierKey modifierKey2, ModifierKey modifierKey3)
		{
			this.controllerMap = controllerMap;
			this.actionId = actionId;
			this.elementType = elementType;
			this.elementIdentifierId = elementIdentifierId;
			this.axisRange = axisRange;
			this.axisContribution = axisContribution;
			this.invert = invert;
			this.modifierKey1 = modifierKey1;
			this.modifierKey2 = modifierKey2;
			this.modifierKey3 = modifierKey3;
		}

		public int id { get; internal set; }
		public int actionId { get; }
		public ControllerElementType elementType { get; }
		public int elementIdentifierId { get; }
		public AxisRange axisRange { get; }
		public Pole axisContribution { get; }
		public bool invert { get; }
		public ModifierKey modifierKey1 { get; }
		public ModifierKey modifierKey2 { get; }
		public ModifierKey modifierKey3 { get; }

		public KeyboardKeyCode keyboardKeyCode
		{
			get { return controllerMap.controllerType == ControllerType.Keyboard ? (KeyboardKeyCode)elementIdentifierId : KeyboardKeyCode.None; }
		}

		public string elementIdentifierName
		{
			get { return controllerMap.controller.GetElementName(elementIdentifierId); }
		}

		/// <summary>
		/// What this binding gives its action now (or before this frame): a pressed button gives 1,
		/// an axis its value within axisRange; a negative contribution turns the sign.
		/// </summary>
		internal float GetValue(bool previous, float joystickAxisSensitivity)
		{
			Controller controller = controllerMap.controller;
			float value;
			if (elementType == ControllerElementType.Button)
			{
				value = controller.GetElementValue(elementIdentifierId, previous) != 0f && ModifiersHeld(previous) ? 1f : 0f;
			}
			else
			{
				value = controller.GetAxisValue(elementIdentifierId, previous);
				if (controller.type == ControllerType.Joystick)
					value = Math.Clamp(value * joystickAxisSensitivity, -1f, 1f);
				if (invert)
					value = -value;
				if (axisRange == AxisRange.Positive)
					value = value > 0f ? value : 0f;
				else if (axisRange == AxisRange.Negative)
					value = value < 0f ? -value : 0f;
			}
			return axisContribution == Pole.Negative ? -value : value;
		}

		private bool ModifiersHeld(bool previous)
		{
			Keyboard keyboard = controllerMap.controller as Keyboard;
			if (keyboard == null)
				return true;
			return keyboard.IsHeld(modifierKey1, previous) && keyboard.IsHeld(modifierKey2, previous) && keyboard.IsHeld(modifierKey3, previous);
		}
	}
}
