// Stand-in for Rewired.Data.UserData: the list of input actions. No actions are predefined: an
// action comes into being the first time a name is asked for (or read from a saved map).
using System.Collections.Generic;

namespace Rewired.Data
{
	public sealed class UserData
	{
		private readonly List<InputAction> actions = new List<InputAction>();

		internal IList<InputAction> Actions
		{
			get { return actions.AsReadOnly(); }
		}

		internal InputAction GetAction(string name)
		{
			foreach (InputAction action in actions)
			{
				if (action.name == name)
					return action;
			}
			return null;
		}

		internal InputAction GetOrCreateAction(string name, InputActionType type)
		{
			InputAction action = GetAction(name);
			if (action == null)
			{
				action = new InputAction(actions.Count, name, type);
				actions.Add(action);
			}
			return action;
		}
	}
}
