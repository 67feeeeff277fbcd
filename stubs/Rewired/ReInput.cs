// Stand-in for Rewired's ReInput: the players, the connected controllers and the action list.
// A keyboard and a mouse are always connected; joysticks are connected and removed by a caller in
// place of the hardware with ReInput.controllers.AddJoystick / RemoveJoystick, which raise the
// connection events. Players are made on first request; player 0 gets every connected controller
// and each joystick connected later.
using System;
using System.Collections.Generic;
using Rewired.Data;

namespace Rewired
{
	public static class ReInput
	{
		internal static readonly UserData userData = new UserData();
		private static readonly ControllerHelper controllerHelper = new ControllerHelper();
		private static readonly PlayerHelper playerHelper = new PlayerHelper();
		private static readonly MappingHelper mappingHelper = new MappingHelper();

		public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
		public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;
		public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

		public static PlayerHelper players
		{
			get { return playerHelper; }
		}

		public static ControllerHelper controllers
		{
			get { return controllerHelper; }
		}

		public static MappingHelper mapping
		{
			get { return mappingHelper; }
		}

		public sealed class PlayerHelper
		{
			internal PlayerHelper()
			{
			}

			internal List<Player> Players { get; } = new List<Player>();

			/// <summary>Null for a negative id.</summary>
			public Player GetPlayer(int playerId)
			{
				if (playerId < 0)
					return null;
				Player player = Players.Find(p => p.id == playerId);
				if (player == null)
				{
					player = new Player(playerId);
					Players.Add(player);
					if (playerId == 0)
					{
						foreach (Controller controller in controllerHelper.Controllers)
							player.controllers.AddController(controller, false);
					}
				}
				return player;
			}
		}

		public sealed class ControllerHelper
		{
			private readonly List<Controller> controllers = new List<Controller>();
			private int nextJoystickId;

			internal ControllerHelper()
			{
				Keyboard = new Keyboard();
				Mouse = new Mouse();
				controllers.Add(Keyboard);
				controllers.Add(Mouse);
			}

			public IList<Controller> Controllers
			{
				get { return controllers.AsReadOnly(); }
			}

			public Keyboard Keyboard { get; }
			public Mouse Mouse { get; }
			public PollingHelper polling { get; } = new PollingHelper();

			/// <summary>Joystick elements: axes 0..axisCount-1, then the buttons.</summary>
			public Joystick AddJoystick(string name, Guid hardwareGuid, int axisCount, int buttonCount)
			{
				Joystick joystick = new Joystick(nextJoystickId++, name, hardwareGuid, axisCount, buttonCount);
				controllers.Add(joystick);
				playerHelper.GetPlayer(0).controllers.AddController(joystick, true);
				ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(joystick.type, joystick.id));
				return joystick;
			}

			/// <summary>The joystick and its maps stay readable during ControllerPreDisconnectEvent.</summary>
			public void RemoveJoystick(Joystick joystick)
			{
				ControllerStatusChangedEventArgs args = new ControllerStatusChangedEventArgs(joystick.type, joystick.id);
				ControllerPreDisconnectEvent?.Invoke(args);
				foreach (Player player in playerHelper.Players)
					player.controllers.RemoveController(joystick);
				controllers.Remove(joystick);
				joystick.isConnected = false;
				ControllerDisconnectedEvent?.Invoke(args);
			}

			public sealed class PollingHelper
			{
				internal PollingHelper()
				{
				}

				/// <summary>
				/// The first element of the controller that is held (a button or key) or moved past
				/// half way (an axis), in element order; success is false when there is none.
				/// </summary>
				public ControllerPollingInfo PollControllerForFirstElement(ControllerType controllerType, int controllerId)
				{
					foreach (Controller controller in controllerHelper.controllers)
					{
						if (controller.type == controllerType && controller.id == controllerId)
							return controller.PollForFirstElement();
					}
					return new ControllerPollingInfo();
				}
			}
		}

		public sealed class MappingHelper
		{
			internal MappingHelper()
			{
			}

			/// <summary>In id order, that is, in the order the actions were first asked for.</summary>
			public IList<InputAction> Actions
			{
				get { return userData.Actions; }
			}

			public InputAction GetAction(string actionName)
			{
				return userData.GetAction(actionName);
			}

			public IEnumerable<InputAction> UserAssignableActionsInCategory(int categoryId)
			{
				return UserAssignableActionsInCategory(categoryId, false);
			}

			/// <summary>Every action is in category 0 and user assignable; they come in id order.</summary>
			public IEnumerable<InputAction> UserAssignableActionsInCategory(int categoryId, bool sort)
			{
				return categoryId == 0 ? userData.Actions : new List<InputAction>();
			}
		}
	}
}
