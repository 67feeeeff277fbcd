// Stand-in for Rewired's Player: reads actions from the controllers assigned to it, through their
// maps, and from the values a caller sets on it directly in place of a device:
//   player.SetAxis("Steering", -0.5f) / player.SetButton("Horn", true)
// (an optional third argument names the kind of device the value comes from, Keyboard by default;
// GetCurrentInputSources reports it). Of all sources of an action the one of largest magnitude
// gives GetAxis. GetButtonDown/Up are true only in the frame (Time.frameCount) the action went
// down or up.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rewired
{
	public sealed class Player
	{
		private readonly Dictionary<int, DirectInput> direct = new Dictionary<int, DirectInput>();

		internal Player(int id)
		{
			this.id = id;
			controllers = new ControllerHelper(this);
		}

		public int id { get; }
		public ControllerHelper controllers { get; }

		public float GetAxis(string actionName)
		{
			float value = 0f;
			foreach (InputActionSourceData source in Sources(ReInput.userData.GetOrCreateAction(actionName, InputActionType.Axis), false))
			{
				if (Math.Abs(source.value) > Math.Abs(value))
					value = source.value;
			}
			return value;
		}

		public bool GetButton(string actionName)
		{
			return IsPressed(ReInput.userData.GetOrCreateAction(actionName, InputActionType.Button), false);
		}

		public bool GetButtonDown(string actionName)
		{
			InputAction action = ReInput.userData.GetOrCreateAction(actionName, InputActionType.Button);
			return IsPressed(action, false) && !IsPressed(action, true);
		}

		public bool GetButtonUp(string actionName)
		{
			InputAction action = ReInput.userData.GetOrCreateAction(actionName, InputActionType.Button);
			return !IsPressed(action, false) && IsPressed(action, true);
		}

		public IList<InputActionSourceData> GetCurrentInputSources(string actionName)
		{
			InputAction action = ReInput.userData.GetAction(actionName);
			if (action == null)
				return new List<InputActionSourceData>();
			return Sources(action, false).ToList();
		}

		public void SetAxis(string actionName, float value, ControllerType source = ControllerType.Keyboard)
		{
			Direct(ReInput.userData.GetOrCreateAction(actionName, InputActionType.Axis), source, false).Set(value);
		}

		public void SetButton(string actionName, bool down, ControllerType source = ControllerType.Keyboard)
		{
			Direct(ReInput.userData.GetOrCreateAction(actionName, InputActionType.Button), source, true).Set(down ? 1f : 0f);
		}

		private InputCell Direct(InputAction action, ControllerType source, bool button)
		{
			DirectInput input;
			if (!direct.TryGetValue(action.id, out input))
			{
				input = new DirectInput();
				direct[action.id] = input;
			}
			input.source = source;
			input.button = button;
			return input.cell;
		}

		/// <summary>
		/// A button or key is pressed while down; an axis once its magnitude is above the input
		/// behavior's buttonDeadZone.
		/// </summary>
		private bool IsPressed(InputAction action, bool previous)
		{
			return Sources(action, previous).Any(source => source.pressed);
		}

		/// <summary>The sources that give the action a value now, or before this frame.</summary>
		private IEnumerable<InputActionSourceData> Sources(InputAction action, bool previous)
		{
			InputBehavior behavior = controllers.maps.GetInputBehavior(0);
			DirectInput input;
			if (direct.TryGetValue(action.id, out input))
			{
				float value = previous ? input.cell.Previous : input.cell.Value;
				if (value != 0f)
					yield return new InputActionSourceData(input.source, value, input.button || Math.Abs(value) > behavior.buttonDeadZone);
			}
			foreach (ControllerMap map in controllers.maps.Maps)
			{
				foreach (ActionElementMap aem in map.ElementMapsWithAction(action.id))
				{
					float value = aem.GetValue(previous, behavior.joystickAxisSensitivity);
					if (value != 0f)
						yield return new InputActionSourceData(map.controllerType, value, aem.elementType == ControllerElementType.Button || Math.Abs(value) > behavior.buttonDeadZone);
				}
			}
		}

		private sealed class DirectInput
		{
			public readonly InputCell cell = new InputCell();
			public ControllerType source;
			public bool button;
		}

		/// <summary>The controllers assigned to the player; each has one map of its bindings.</summary>
		public sealed class ControllerHelper
		{
			private readonly Player player;
			private readonly List<Controller> assigned = new List<Controller>();

			internal ControllerHelper(Player player)
			{
				this.player = player;
				maps = new MapHelper(this);
			}

			public MapHelper maps { get; }

			public IList<Joystick> Joysticks
			{
				get { return assigned.OfType<Joystick>().ToList(); }
			}

			/// <summary>The controller gets a new, empty map.</summary>
			public void AddController(Controller controller, bool removeFromOtherPlayers)
			{
				if (removeFromOtherPlayers)
				{
					foreach (Player other in ReInput.players.Players)
					{
						if (other != player)
							other.controllers.RemoveController(controller);
					}
				}
				if (assigned.Contains(controller))
					return;
				assigned.Add(controller);
				maps.Maps.Add(ControllerMap.Create(controller));
			}

			internal void RemoveController(Controller controller)
			{
				if (assigned.Remove(controller))
					maps.Maps.RemoveAll(map => map.controller == controller);
			}

			public sealed class MapHelper
			{
				private readonly ControllerHelper helper;
				private readonly Dictionary<int, InputBehavior> inputBehaviors = new Dictionary<int, InputBehavior> { { 0, new InputBehavior() } };

				internal MapHelper(ControllerHelper helper)
				{
					this.helper = helper;
				}

				internal List<ControllerMap> Maps { get; } = new List<ControllerMap>();

				public IEnumerable<T> GetMaps<T>(int controllerId) where T : ControllerMap
				{
					return Maps.OfType<T>().Where(map => map.controllerId == controllerId).ToList();
				}

				public IEnumerable<ControllerMap> GetAllMaps(ControllerType controllerType)
				{
					return Maps.FindAll(map => map.controllerType == controllerType);
				}

				public IEnumerable<ActionElementMap> ElementMapsWithAction(string actionName, bool sort)
				{
					return WithAction(actionName, sort, (map, actionId) => map.ElementMapsWithAction(actionId));
				}

				public IEnumerable<ActionElementMap> ButtonMapsWithAction(string actionName, bool sort)
				{
					return WithAction(actionName, sort, (map, actionId) => map.ButtonMapsWithAction(actionId));
				}

				public IEnumerable<ActionElementMap> AxisMapsWithAction(string actionName, bool sort)
				{
					return WithAction(actionName, sort, (map, actionId) => map.AxisMapsWithAction(actionId));
				}

				/// <summary>Sorted: by controller type and id, then by element.</summary>
				private List<ActionElementMap> WithAction(string actionName, bool sort, Func<ControllerMap, int, IList<ActionElementMap>> select)
				{
					List<ActionElementMap> result = new List<ActionElementMap>();
					InputAction action = ReInput.userData.GetAction(actionName);
					if (action == null)
						return result;
					IEnumerable<ControllerMap> maps = sort ? Maps.OrderBy(map => map.controllerType).ThenBy(map => map.controllerId) : Maps;
					foreach (ControllerMap map in maps)
					{
						IEnumerable<ActionElementMap> found = select(map, action.id);
						result.AddRange(sort ? found.OrderBy(aem => aem.elementIdentifierId) : found);
					}
					return result;
				}

				/// <summary>
				/// There are no predefined bindings: each controller of the type gets an empty map.
				/// </summary>
				public void LoadDefaultMaps(ControllerType controllerType)
				{
					foreach (Controller controller in helper.assigned)
					{
						if (controller.type == controllerType)
						{
							Maps.RemoveAll(map => map.controller == controller);
							Maps.Add(ControllerMap.Create(controller));
						}
					}
				}

				/// <summary>
				/// Replaces the map of an assigned controller with one read from ToXmlString's XML;
				/// false when no such controller is assigned or the XML is of another controller type.
				/// </summary>
				public bool AddMapFromXml(ControllerType controllerType, int controllerId, string xml)
				{
					Controller controller = helper.assigned.Find(c => c.type == controllerType && c.id == controllerId);
					if (controller == null)
						return false;
					ControllerMap map = ControllerMap.CreateFromXml(controller, xml);
					if (map == null)
						return false;
					Maps.RemoveAll(m => m.controller == controller);
					Maps.Add(map);
					return true;
				}

				/// <summary>Behavior 0 is the only one; null for any other id.</summary>
				public InputBehavior GetInputBehavior(int inputBehaviorId)
				{
					InputBehavior behavior;
					inputBehaviors.TryGetValue(inputBehaviorId, out behavior);
					return behavior;
				}
			}
		}
	}
}
