/*
 * Handles rebinding and saving of Rewired controls, plus buying petrol. SetActiveController sets
 * the static currentController and currentControllerMap and clears the currentMaps cache.
 * BindingForAction fills that cache, and ValidatePoll uses it to delete the old element before
 * binding the polled one and pruning conflicting bindings. CreateSaveData turns every connected
 * controller's map, plus remembered maps of absent devices, into one comma-separated string, and
 * ApplySaveData parses that string back and loads each map onto a matching connected controller.
 * Petrol buying reads the seller and price stored in static fields by StartBuyingPetrol or the pit
 * event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JALVIVIK.Vehicle;
using Rewired;

namespace JALVIVIK.DirtyRace
{
    public sealed partial class PlayerController : MonoBehaviour
    {
        private void PrintKeybinding()
        {
            bool isSorted = true;

            foreach (ActionElementMap aem in playerInput.controllers.maps.ElementMapsWithAction("GearUP", isSorted))
            {
            }
            foreach (ActionElementMap aem in playerInput.controllers.maps.ButtonMapsWithAction("Brake", isSorted))
            {
            }
            foreach (ActionElementMap aem in playerInput.controllers.maps.AxisMapsWithAction("Brake", isSorted))
            {
            }
            foreach (Joystick j in playerInput.controllers.Joysticks)
            {
                Player.ControllerHelper.MapHelper helper = playerInput.controllers.maps;
                foreach (JoystickMap map in helper.GetMaps<JoystickMap>(j.id))
                {
                    foreach (ActionElementMap aem in map.ButtonMaps)
                    {
                    }
                    foreach (ActionElementMap aem in map.AxisMaps)
                    {
                    }
                    foreach (ActionElementMap aem in map.AllMaps)
                    {
                        if (aem.elementType == ControllerElementType.Axis)
                        {
                        }
                        else if (aem.elementType == ControllerElementType.Button)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the seller and price in static fields that BuyPetrol reads later and stops the
        /// player's driving input. It then opens the car refuel dialog, or the petrol-can dialog
        /// when the player has no car.
        /// </summary>
        public static void StartBuyingPetrol(string petrolMan, float pricePerLiter)
        {
            PlayerController.petrolMan = petrolMan;
            PlayerController.pricePerLiter = pricePerLiter;
            GM.Instance.Player.AI = Vehicle.AIMode.Stop;
            if (GM.Instance.Player.car != null)
            {
                GM.Instance.Dialog(petrolMan, "refuel");
            }
            else
            {
                GM.Instance.Dialog(petrolMan, "refuel_petrolCan");
            }
        }

        /// <summary>
        /// Spends up to cash on fuel at the stored pricePerLiter, either into the car's tank or
        /// into an empty petrol can carried as cargo. exitafteraction hands control back to the
        /// player afterwards; the pit-stop events pass false because another dialog follows.
        /// </summary>
        private void BuyPetrol(float cash, bool exitafteraction)
        {
            Driver player = GM.Instance.Player;
            if (player.car)    // refuel car
            {
                player.AI = Vehicle.AIMode.Stop;

                // The balance must cover the whole offered cash, even when less will be spent
                // because the tank is nearly full.
                if (player.Balance < cash)
                {
                    GM.Instance.Message("message.refuel_nomoney");
                    return;
                }
                // Without a Fuel component on the car nothing is bought, and the player's input
                // stays stopped.
                Fuel fuel = player.car.Get("Fuel", "Root") as Fuel;
                if (fuel != null)
                {
                    // calculate amount of fuel
                    float amount = cash / pricePerLiter;
                    // The litres the cash buys are capped at the tank's free space. Example: cash
                    // 10 at price 2 buys 5 L, but a 40 L tank holding 38 L caps that at 2 L.
                    float reqFuel = fuel.maxAmount - fuel.Amount;

                    if (amount >= reqFuel)
                        amount = reqFuel;

                    string resultAmount = String.Format("{0:F1}", amount);

                    // A purchase under one litre changes and charges nothing, for example cash 1
                    // at price 2 (0.5 L) or an already full tank (0 L).
                    if (amount < 1f)  //under than 1 liter nothing will happen!
                    {
                        GM.Instance.Message("message.refuel_nothing");
                        if (exitafteraction)
                            player.AI = Vehicle.AIMode.Player;
                        return;
                    }
                    fuel.Amount += amount;
                    // Only the litres actually added are charged: in the capped example, 2 L at
                    // price 2 costs 4, not the offered 10.
                    player.Balance -= amount * pricePerLiter;
                    // Exact equality holds whenever the cap applied, because amount was then
                    // assigned reqFuel; that case reports a full tank.
                    if (amount == reqFuel)
                    {
                        GM.Instance.MessageWithParam<string>("message.refuel_full", resultAmount);
                    }
                    else if (player.Balance == 0 && amount < reqFuel)
                    {
                        GM.Instance.MessageWithParam<string>("message.refuel_notfull", resultAmount);
                    }
                    else
                    {
                        GM.Instance.MessageWithParam<string>("message.refuel_done", resultAmount);
                    }
                    if (exitafteraction)
                        player.AI = Vehicle.AIMode.Player;
                }
            }
            else // refuel petrol can
            {
                // Petrol-can branch: the avatar must carry both a Cargo and a Fuel component,
                // otherwise the call returns without a message.
                Cargo cargo = VFactory.FindComponent("Cargo", player.Avatar.transform) as Cargo;
                if (cargo == null)
                    return;
                Fuel fuel = VFactory.FindComponent("Fuel", player.Avatar.transform) as Fuel;
                if (fuel == null)
                    return;
                // Only an empty can is refilled; any fuel left in it cancels the purchase.
                if (fuel.Amount != 0f) //fuel is not empty! stop here
                {
                    GM.Instance.Message("message.refuel_petrolcan_nothing");
                    return;
                }
                if (fuel.Amount == 0f && (cargo.cargoMassCapacity - cargo.cargoMass < fuel.maxAmount))
                {
                    GM.Instance.Message("message.refuel_weightlimit");
                }
                // The balance must be strictly greater than the full-can price. The offered cash
                // plays no part here, and the can is always filled to maxAmount.
                if (player.Balance <= pricePerLiter * fuel.maxAmount)
                {
                    GM.Instance.Message("message.refuel_nomoney");
                    return;
                }
                fuel.Amount = fuel.maxAmount;
                fuel.Init();
                // After filling, the can's mass and requiredSpace are added to the cargo totals,
                // and the cargo and profile are saved before the price is deducted.
                cargo.cargoMass += fuel.mass;
                cargo.cargoSpaceUsed += fuel.requiredSpace;
                player.SaveCargo();
                Profile.Instance.Save(-1);
                player.Balance -= pricePerLiter * fuel.maxAmount;
                GM.Instance.MessageWithParam<string>("message.refuel_petrolcan_done", String.Format("{0:F2}", pricePerLiter * fuel.maxAmount));
            }
        }

        //Get the first element map found in the current Action Set
        public static string BindingForAction(string action)
        {
            // The found element is cached in currentMaps so that ValidatePoll and
            // DeleteAemForAction can later delete exactly this binding. Returns its display name,
            // or null when unbound. currentMaps must already exist, which InitActiveController
            // ensures.
            ActionElementMap aem = ActionElementMapForAction(action);
            if (aem != null)
            {
                currentMaps[action] = aem;
                return aem.elementIdentifierName;
            }

            return null;
        }

        /// <summary>
        /// Resolves action either as an action name or as the positive or negative descriptive name
        /// of an axis action, then searches the current controller map. Returns null when no
        /// player, controller or map is selected, or when nothing matches.
        /// </summary>
        public static ActionElementMap ActionElementMapForAction(string action)
        {
            if (playerInput == null || currentControllerMap == null || currentController == null)
                return null;
            // Full means the whole action was named; a match on a descriptive name narrows the
            // search to one half of the axis.
            AxisRange axisRange = AxisRange.Full;
            InputAction act = ReInput.mapping.GetAction(action);
            if (act == null)
            {
                // Fallback for split axes, such as a keyboard key that drives only one direction
                // of an axis.
                foreach (InputAction item in ReInput.mapping.Actions)
                {
                    if (item.positiveDescriptiveName == action)
                    {
                        act = item;
                        axisRange = AxisRange.Positive;
                        break;
                    }
                    if (item.negativeDescriptiveName == action)
                    {
                        act = item;
                        axisRange = AxisRange.Negative;
                        break;
                    }
                }
            }
            if (act != null)
            {
                // On keyboards, a named action accepts any of its button maps, while a half
                // accepts only maps whose axisContribution matches that half.
                if (currentController.type == ControllerType.Keyboard)
                {
                    foreach (ActionElementMap aem in currentControllerMap.ButtonMapsWithAction(act.id))
                    {
                        if (aem.actionId == act.id)
                        {
                            if (action == act.name || (aem.axisContribution == Pole.Positive && axisRange == AxisRange.Positive) || (aem.axisContribution == Pole.Negative && axisRange == AxisRange.Negative))
                                return aem;
                        }
                    }
                }
                else if (currentController.type == ControllerType.Joystick)
                {
                    // Joystick button actions take their first button map; axis actions take the
                    // first axis map with positive contribution.
                    if (act.type == InputActionType.Button)
                    {
                        foreach (ActionElementMap aem in currentControllerMap.ButtonMapsWithAction(act.id))
                        {
                            if (aem.actionId == act.id)
                            {
                                return aem;
                            }
                        }
                    }
                    else
                    {
                        foreach (ActionElementMap aem in ((JoystickMap)currentControllerMap).AxisMapsWithAction(act.id))
                        {
                            if (aem.actionId == act.id && aem.axisContribution == Pole.Positive)
                            {
                                return aem;
                            }
                        }
                        // WalkForward, WalkBack, LookBack, LookLeft, LookRight, and Clutch can also use joystick button (e.g. triggers of the xbox controller)
                        if (action == "TurnLeft" || action == "TurnRight" || action == "WalkForward" || action == "WalkBack" || action == "LookBack" || action == "LookLeft" || action == "LookRight" || action == "Clutch")
                        {
                            // For these listed actions a joystick button may stand in for an axis,
                            // so button maps are searched when no axis map matched.
                            foreach (ActionElementMap aem in currentControllerMap.ButtonMapsWithAction(act.id))
                            {
                                if (aem.actionId == act.id)
                                {
                                    return aem;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first non-null keyboard map assigned to the player, whichever keyboard ctrl
        /// is, or null when ctrl is not a keyboard.
        /// </summary>
        public static ControllerMap FindKeyboardControllerMap(Controller ctrl)
        {
            if (ctrl.type == ControllerType.Keyboard)
            {
                foreach (ControllerMap item in playerInput.controllers.maps.GetAllMaps(ControllerType.Keyboard))
                {
                    if (item != null)
                        return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first non-null joystick map assigned to the player for ctrl's id, or null.
        /// Unlike the keyboard lookup, it does not check ctrl's type.
        /// </summary>
        public static JoystickMap FindJoystickControllerMap(Controller ctrl)
        {
            foreach (JoystickMap item in playerInput.controllers.maps.GetMaps<JoystickMap>(ctrl.id))
            {
                if (item != null)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Picks the localized prompt shown while waiting for input. Keyboards get press-a-key.
        /// Joysticks get press-a-button or move-an-axis, depending on the type of the action found
        /// by name or by descriptive name. Other controller types get an empty string.
        /// </summary>
        public static string PollingLabelForAction(string action)
        {
            string retVal = string.Empty;
            if (currentController.type == ControllerType.Keyboard)
            {
                retVal = I18nExtension.i18n("options.presskey");
            }
            else if (currentController.type == ControllerType.Joystick)
            {
                InputAction act = ReInput.mapping.GetAction(action);
                if (act != null)
                {
                    retVal = (act.type == InputActionType.Button ? I18nExtension.i18n("options.pressbutton") : I18nExtension.i18n("options.pressaxis"));
                }
                else
                {
                    foreach (InputAction item in ReInput.mapping.UserAssignableActionsInCategory(PlayerController.defaultId))
                    {
                        if (item.positiveDescriptiveName == action || item.negativeDescriptiveName == action)
                        {
                            retVal = (item.type == InputActionType.Button ? I18nExtension.i18n("options.pressbutton") : I18nExtension.i18n("options.pressaxis"));
                            break;
                        }
                    }
                }
            }
            if (retVal == string.Empty)
            {
            }
            return retVal;
        }

        public static ControllerPollingInfo RequestPollingInfo()
        {
            // Asks Rewired for the first element activated on the current controller; the result
            // is what ValidatePoll binds.
            ControllerPollingInfo info = ReInput.controllers.polling.PollControllerForFirstElement(currentController.type, currentController.id);
            return info;
        }

        /// <summary>
        /// Rebinds action to the polled element on the current controller. The previous binding
        /// cached by BindingForAction is passed on so the per-type handler can delete it.
        /// Controller types other than keyboard and joystick return false.
        /// </summary>
        public static bool ValidatePoll(string action, ControllerPollingInfo info)
        {
            InputAction act = ReInput.mapping.GetAction(action);
            ActionElementMap aem = null;
            if (currentMaps != null && currentMaps.ContainsKey(action))
            {
                aem = currentMaps[action];
            }
            switch (currentController.type)
            {
                case ControllerType.Keyboard:
                    return ValidatePollKeyboard(action, info, act, aem);

                case ControllerType.Joystick:
                    return ValidatePollJoystick(action, info, act, aem);
            }
            return false;
        }

        /// <summary>
        /// Keyboard rebinding: deletes the old element, creates a key map without modifiers, then
        /// prunes conflicts on that key. A named action takes the polled pole. A descriptive name
        /// binds its fixed half and sets split, so the opposite half of the same action on that key
        /// is pruned too.
        /// </summary>
        public static bool ValidatePollKeyboard(string action, ControllerPollingInfo info, InputAction act, ActionElementMap aem)
        {
            bool retVal = false;
            // The value -1 means no action was resolved, which skips the conflict pass.
            int actionId = -1;
            Pole setPole = Pole.Positive;
            bool split = false;

            if (aem != null)
            {
                currentControllerMap.DeleteElementMap(aem.id);
            }

            if (act != null)
            {
                retVal = currentControllerMap.CreateElementMap(act.id, info.axisPole, info.keyboardKey, ModifierKeyFlags.None);
                actionId = act.id;
                setPole = info.axisPole;
            }
            else
            {
                foreach (InputAction item in ReInput.mapping.UserAssignableActionsInCategory(PlayerController.defaultId))
                {
                    if (item.positiveDescriptiveName == action)
                    {
                        retVal = currentControllerMap.CreateElementMap(item.id, Pole.Positive, info.keyboardKey, ModifierKeyFlags.None);
                        actionId = item.id;
                        setPole = Pole.Positive;
                        split = true;
                        break;
                    }
                    if (item.negativeDescriptiveName == action)
                    {
                        retVal = currentControllerMap.CreateElementMap(item.id, Pole.Negative, info.keyboardKey, ModifierKeyFlags.None);
                        actionId = item.id;
                        setPole = Pole.Negative;
                        split = true;
                        break;
                    }
                }
            }
            // Conflicts are pruned only after the new map was actually created.
            if (retVal && actionId != -1)
            {
                RemoveElementAssignmentConflictsKeyboard(actionId, info.keyboardKey, setPole, split);
            }
            return retVal;
        }

        /// <summary>
        /// Joystick rebinding accepts only full action names, so a descriptive name returns false.
        /// The element is accepted when its type matches the action's type, or for the listed
        /// actions whatever its type. The map gets positive contribution and a range from
        /// GetAxisRangeByAction.
        /// </summary>
        public static bool ValidatePollJoystick(string action, ControllerPollingInfo info, InputAction act, ActionElementMap aem)
        {
            if (aem != null)
            {
                currentControllerMap.DeleteElementMap(aem.id);
            }
            if (act != null)
            {
                if (IsSameElementType(info.elementType, act.type) || action == "TurnLeft" || action == "TurnRight" || action == "WalkForward" || action == "WalkBack" || action == "LookBack" || action == "LookLeft" || action == "LookRight" || action == "Clutch")
                {
                    AxisRange axisRange = GetAxisRangeByAction(action, info);
                    if (currentControllerMap.CreateElementMap(act.id, Pole.Positive, info.elementIdentifierId, info.elementType, axisRange, false))
                    {
                        RemoveElementAssignmentConflictsJoystick(act.id);
                        return true;
                    }
                }
            }
            return false;
        }

        // a driving action and a walking action may share the same element
        private static bool AllowedConflict(int actionIdA, int actionIdB)
        {
            // Both action names are looked up among the user-assignable actions; an id outside
            // that set leaves its name empty, and the conflict is then not allowed.
            string actionNameA = string.Empty;
            string actionNameB = string.Empty;
            var actions = ReInput.mapping.UserAssignableActionsInCategory(PlayerController.defaultId);
            if (actions != null)
            {
                foreach (InputAction item in actions)
                {
                    if (item.id == actionIdA)
                        actionNameA = item.name;
                    if (item.id == actionIdB)
                        actionNameB = item.name;
                }
            }

            if (string.IsNullOrEmpty(actionNameA) || string.IsNullOrEmpty(actionNameB))
                return false;

            List<string> steers = new List<string>(new string[]{ "Steering", "Brake", "Accelerate", "GearUP", "GearDown", "Handbrake", "Clutch", "Ignition", "Lights", "Horn" });
            List<string> walks = new List<string>(new string[] { "TurnLeft", "TurnRight", "WalkForward", "WalkBack", "Run" });
            // Each name is tagged 1 for a driving action, 2 for a walking action and 0 otherwise.
            // Only a pair of 1 and 2 may share an element: Brake with WalkBack gives true, while
            // Brake with Horn, or Run with an untagged action, gives false.
            int iA = 0;
            int iB = 0;
            if (steers.IndexOf(actionNameA) != -1)
                iA = 1;
            else if (walks.IndexOf(actionNameA) != -1)
                iA = 2;
            if (steers.IndexOf(actionNameB) != -1)
                iB = 1;
            else if (walks.IndexOf(actionNameB) != -1)
                iB = 2;
            if (iA != 0 && iB != 0 && iA != iB)
                return true;

            return false;
        }

        /// <summary>
        /// Removes other bindings of the same key without modifiers. With split set, binding a key
        /// to an axis's positive half also removes that key's negative-half map of the same axis. A
        /// key shared between a driving and a walking action is kept.
        /// </summary>
        private static void RemoveElementAssignmentConflictsKeyboard(int actionId, KeyboardKeyCode keyCode, Pole pole, bool split)
        {
            // AllMaps is copied first because the deletions would otherwise change the collection
            // being enumerated.
            List<ActionElementMap> remove = new List<ActionElementMap>(currentControllerMap.AllMaps);
            foreach (ActionElementMap aem in remove)
            {
                if (aem.keyboardKeyCode == keyCode && aem.modifierKey1 == ModifierKey.None && aem.modifierKey2 == ModifierKey.None && aem.modifierKey3 == ModifierKey.None)
                {
                    if (aem.actionId != actionId || (split && aem.actionId == actionId && aem.axisContribution != pole))
                    {
                        if (!AllowedConflict(actionId, aem.actionId))
                            currentControllerMap.DeleteElementMap(aem.id);
                    }
                }
            }
        }

        /// <summary>
        /// Leaves the action with a single joystick element, the first one ElementMapsWithAction
        /// returns. It then deletes other actions' maps on that same element and type when their
        /// ranges overlap.
        /// </summary>
        private static void RemoveElementAssignmentConflictsJoystick(int actionId)
        {
            List<ActionElementMap> removeOriginals = new List<ActionElementMap>(currentControllerMap.ElementMapsWithAction(actionId));
            for (int i = 1; i < removeOriginals.Count; i++)
            {
                currentControllerMap.DeleteElementMap(removeOriginals[i].id);
            }

            // With no map left for the action there is nothing to compare against.
            if (removeOriginals.Count == 0)
                return;
            ActionElementMap aemOriginal = removeOriginals[0];

            List<ActionElementMap> remove = new List<ActionElementMap>(currentControllerMap.AllMaps);
            foreach (ActionElementMap aem in remove)
            {
                if (aem.actionId != aemOriginal.actionId && aem.elementIdentifierId == aemOriginal.elementIdentifierId && aem.elementType == aemOriginal.elementType)
                {
                    // Overlap rules: two buttons always clash, and a full-range axis clashes with
                    // any use of that axis. Two half-range maps clash only when range and
                    // contribution are equal, so opposite halves of one stick can serve two
                    // actions.
                    if (aem.elementType == ControllerElementType.Button || aemOriginal.axisRange == AxisRange.Full || aem.axisRange == AxisRange.Full || (aem.axisRange == aemOriginal.axisRange && aem.axisContribution == aemOriginal.axisContribution))
                    {
                        if (!AllowedConflict(actionId, aem.actionId))
                            currentControllerMap.DeleteElementMap(aem.id);
                    }
                }
            }
        }

        private static bool IsSameElementType(ControllerElementType elementType, InputActionType actType)
        {
            return ((elementType == ControllerElementType.Axis && actType == InputActionType.Axis) || (elementType == ControllerElementType.Button && actType == InputActionType.Button));
        }

        /// <summary>
        /// Steering takes the whole axis. Any other action takes only the half the element was
        /// moved toward, so an element polled at its negative pole binds the negative half.
        /// </summary>
        private static AxisRange GetAxisRangeByAction(string action, ControllerPollingInfo info)
        {
            if (action == "Steering")
                return AxisRange.Full;
            else if (info.axisPole == Pole.Positive)
                return AxisRange.Positive;
            else
                return AxisRange.Negative;
        }

        /// <summary>
        /// Deletes the binding cached by BindingForAction; an action not looked up since the last
        /// InitActiveController is ignored. currentMaps must already exist.
        /// </summary>
        public static void DeleteAemForAction(string action)
        {
            if (!currentMaps.ContainsKey(action))
                return;
            ActionElementMap aem = currentMaps[action];
			if (aem != null)
			{
				currentControllerMap.DeleteElementMap(aem.id);
			}
        }

        public static void InitActiveController()
        {
            // Resets the binding cache and remembers the controller's hardware identifier, so that
            // SetActiveController(0) reselects it next time.
            currentMaps = new Dictionary<string, ActionElementMap>();
            lastControllerIdentifier = currentController.hardwareIdentifier;
        }

        /// <summary>
        /// Pairs a controller type with a saved map XML string. guid and hardwareName are parsed
        /// from the XML text on every access, and these are what IsSameController compares.
        /// </summary>
        private struct ControllerData
        {
            public ControllerType type;
            public string xml;
            public static string emptyGUID = "00000000-0000-0000-0000-000000000000";

            public ControllerData(ControllerType type, string xml)
            {
                this.type = type;
                this.xml = xml;
            }

            public string guid
            {
                get
                {
                    // Returns the text between the hardwareGuid tags, so
                    // <hardwareGuid>abc</hardwareGuid> gives abc. Returns emptyGUID when a tag is
                    // missing or nothing lies between them.
                    int begin = xml.IndexOf("<hardwareGuid>");
                    if (begin != -1)
                    {
                        begin += "<hardwareGuid>".Length;
                        int end = xml.IndexOf("</hardwareGuid>");
                        if (end != -1 && begin < end)
                        {
                            return xml.Substring(begin, end - begin);
                        }
                    }
                    return emptyGUID;
                }
            }

            public string hardwareName
            {
                get
                {
                    // Reads the quoted attribute value after hardwareName=, assuming a double
                    // quote follows the equals sign. Keyboards without the attribute fall back to
                    // the fixed name Keyboard, and other types to an empty string.
                    int begin = xml.IndexOf("hardwareName=");
                    if (begin != -1)
                    {
                        int end = -1;
                        begin += "hardwareName=\"".Length;
                        end = xml.IndexOf('\"', begin);

                        if (end != -1 && begin < end)
                        {
                            return xml.Substring(begin, end - begin);
                        }
                    }

                    if (type == ControllerType.Keyboard)
                        return "Keyboard";

                    return string.Empty;
                }
            }
        }

        public static void CollectControllers()
        {
            try
            {
                // Rebuilds the controllers list from every connected non-mouse controller and
                // assigns each one to the player; the list order fixes the indexes used by
                // SetActiveController.
                if (playerInput == null)
                    playerInput = ReInput.players.GetPlayer(PlayerController.defaultId);
                controllers = new List<Controller>();
                foreach (Controller c in ReInput.controllers.Controllers)
                {
                    if (c.isConnected && c.type != ControllerType.Mouse)
                    {
                        controllers.Add(c);
                        playerInput.controllers.AddController(c, true);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        public static int GetControllersCount()
        {
            if (controllers != null)
                return controllers.Count;
            return 0;
        }

        /// <summary>
        /// Joins the collected controller names with commas: two controllers named A and B give
        /// A,B. Returns an empty string when none were collected.
        /// </summary>
        public static string GetControllersName()
        {
            string retVal = string.Empty;
            if (controllers != null)
            {
                foreach (var item in controllers)
                {
                    if (retVal.Length > 0)
                        retVal += ",";
                    retVal += item.name;
                }
            }
            return retVal;
        }

        /// <summary>0 selects the last active controller or the first joystick, 1 the next, -1 the previous</summary>
        public static void SetActiveController(int direction)
        {
            // With no collected controllers, the selection and maps stay as they were.
            if (controllers == null || controllers.Count == 0)
                return;

            switch (direction)
            {
                case 0: // exact, opens the options menu so it opens with last active joystick controller
                    controllerIdx = -1;
                    if (controllers != null)
                    {
                        if (!string.IsNullOrEmpty(lastControllerIdentifier))
                        {
                            for (int i = 0; i < controllers.Count; i++)
                            {
                                if (controllers[i].hardwareIdentifier == lastControllerIdentifier)
                                {
                                    controllerIdx = i;
                                    break;
                                }
                            }
                        }
                        // Fallbacks in order: the first joystick in the list, then index 0.
                        if (controllerIdx == -1)
                        {
                            for (int i = 0; i < controllers.Count; i++)
                            {
                                if (controllers[i].type == ControllerType.Joystick)
                                {
                                    controllerIdx = i;
                                    break;
                                }
                            }
                        }
                        if (controllerIdx == -1)
                        {
                            controllerIdx = 0;
                        }
                    }
                    break;
                case 1: // next
                    // Wraps around: with three controllers, next from index 2 gives 0, and
                    // previous from 0 gives 2. Any other direction keeps the current index.
                    controllerIdx = (controllerIdx == controllers.Count - 1 ? 0 : controllerIdx + 1);
                    break;
                case -1: // previous
                    controllerIdx = (controllerIdx == 0 ? controllers.Count - 1 : controllerIdx - 1);
                    break;
            }
            // The binding cache is reset before the map lookup: the first keyboard map for
            // keyboards, or the first joystick map for the controller's id.
            currentController = controllers[controllerIdx];
            InitActiveController();

            // only one layout, default id, adding maps for current controller (all actions, keyboard, joystick)
            if (currentController == null)
                currentControllerMap = null;
            else if (currentController.type == ControllerType.Keyboard)
                currentControllerMap = FindKeyboardControllerMap(currentController);
            else if (currentController.type == ControllerType.Joystick)
                currentControllerMap = FindJoystickControllerMap(currentController);
        }

        public static void SetJoystickDeadzone()
        {
            // Copies Profile.JoystickDeadzone onto every axis of every joystick's calibration map
            // in Rewired's controller list.
            if (ReInput.controllers == null || ReInput.controllers.Controllers == null)
                return;
            foreach (var hc in ReInput.controllers.Controllers)
            {
                if (hc.type == ControllerType.Joystick)
                {
                    CalibrationMap cmap = (hc as Joystick).calibrationMap;
                    for (int i = 0; i < cmap.Axes.Count; i++)
                    {
                        cmap.Axes[i].deadZone = Profile.JoystickDeadzone;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the keymap string as triples of id, map XML and numeric controller type, all
        /// joined by commas. Connected controllers come first with their Rewired ids. Saved maps
        /// that matched no connected controller follow with ids counting up from 100, so settings
        /// for an unplugged device survive the next save. CollectControllers runs first to refresh
        /// the list.
        /// </summary>
        public static string CreateSaveData()
        {
            string retVal = string.Empty;
            CollectControllers();

            List<ControllerData> toKeep = new List<ControllerData>(savedControllerMaps);

            if (controllers != null)
            {
                foreach (Controller c in controllers)
                {
                    ControllerMap cm = null;
                    if (c.type == ControllerType.Keyboard)
                        cm = FindKeyboardControllerMap(c);
                    else if (c.type == ControllerType.Joystick)
                        cm = FindJoystickControllerMap(c);
                    if (cm != null)
                    {
                        int condEmpty = (int)c.type;
                        if (retVal.Length != 0)
                            retVal += ",";
                        retVal += string.Format("{0},{1},{2}", c.id.ToString(), cm.ToXmlString(), condEmpty.ToString());
                        // Each connected controller removes at most one matching saved entry from
                        // the keep list.
                        for (int i = 0; i < toKeep.Count; i++)
                        {
                            if (IsSameController(toKeep[i].type, toKeep[i].guid, toKeep[i].hardwareName, c.type, cm.hardwareGuid.ToString(), c.name))
                            {
                                toKeep.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }
            }

            int tk = 100;
            foreach (var item in toKeep)
            {
                if (retVal.Length != 0)
                    retVal += ",";
                retVal += string.Format("{0},{1},{2}", tk++, item.xml, ((int)item.type).ToString());
            }

            return retVal;
        }

        /// <summary>
        /// Copies the controller's current map XML over its matching entry in savedControllerMaps,
        /// so CreateSaveData can keep it while the device is absent. No entry is added when none
        /// matches.
        /// </summary>
        private void RefreshSaveData(ControllerType type, int id)
        {
            foreach (Controller c in ReInput.controllers.Controllers)
            {
                if (c.type == type)
                {
                    ControllerMap cm = null;
                    if (c.type == ControllerType.Keyboard)
                        cm = FindKeyboardControllerMap(c);
                    else if (c.type == ControllerType.Joystick)
                        cm = FindJoystickControllerMap(c);
                    if (cm != null && type == cm.controllerType && id == c.id)
                    {
                        for (int i = 0; i < savedControllerMaps.Count; i++)
                        {
                            ControllerData data = savedControllerMaps[i];
                            if (IsSameController(type, cm.hardwareGuid.ToString(), c.name, data.type, data.guid, data.hardwareName))
                            {
                                data.xml = cm.ToXmlString();
                                savedControllerMaps[i] = data;
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps from the last applied keymap string, kept so that controllers connecting later, or
        /// disconnecting now, can still be restored and saved.
        /// </summary>
        private static List<ControllerData> savedControllerMaps = new List<ControllerData>();

        /// <summary>
        /// Parses keymapSettings into savedControllerMaps and applies each map to a matching
        /// connected controller. An empty string loads Rewired's default maps instead. A string
        /// whose field count is not a multiple of three is ignored and leaves the list empty.
        /// </summary>
        public static void ApplySaveData()
        {
            savedControllerMaps.Clear();
            if (playerInput == null)
                playerInput = ReInput.players.GetPlayer(PlayerController.defaultId);
            if (keymapSettings.Length == 0 || playerInput == null)
            {
                playerInput.controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
                playerInput.controllers.maps.LoadDefaultMaps(ControllerType.Joystick);
                playerInput.controllers.maps.LoadDefaultMaps(ControllerType.Mouse);
            }
            else
            {
                string[] action_maps = keymapSettings.Split(',');
                if (action_maps.Length == 0 || (action_maps.Length % 3) != 0)
                {
                }
                else
                {
                    for (int i = 0; i < action_maps.Length; i += 3)
                    {
                        // The first field of each triple, the controller id, is not read; matching
                        // relies on the GUID and name taken from the XML.
                        string xmlString = action_maps[i + 1];
                        int type = int.Parse(action_maps[i + 2]);
                        ControllerData data = new ControllerData((ControllerType)type, xmlString);
                        savedControllerMaps.Add(data);
                        ApplySaveData(data.type, data.guid, data.hardwareName, data.xml);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the controller with this type and id and loads onto it the first saved map whose
        /// GUID and name match.
        /// </summary>
        public static void ApplySaveData(ControllerType type, int id)
        {
            foreach (Controller c in ReInput.controllers.Controllers)
            {
                ControllerMap cm = null;
                if (c.type == ControllerType.Keyboard)
                    cm = FindKeyboardControllerMap(c);
                else if (c.type == ControllerType.Joystick)
                    cm = FindJoystickControllerMap(c);
                if (cm != null && type == cm.controllerType && id == c.id)
                {
                    foreach (ControllerData item in savedControllerMaps)
                    {
                        string guid = item.guid;
                        string hwstring = item.hardwareName;
                        if (IsSameController(cm.controllerType, cm.hardwareGuid.ToString(), c.name, type, guid, hwstring))
                        {
                            playerInput.controllers.maps.AddMapFromXml(type, id, item.xml);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads xml onto the first connected controller whose type, GUID and name match. When none
        /// is connected, the map is kept only in savedControllerMaps.
        /// </summary>
        public static void ApplySaveData(ControllerType type, string guid, string hwName, string xml)
        {
            if (playerInput == null)
                playerInput = ReInput.players.GetPlayer(PlayerController.defaultId);
            foreach (Controller c in ReInput.controllers.Controllers)
            {
                ControllerMap cm = null;
                if (c.type == ControllerType.Keyboard)
                    cm = FindKeyboardControllerMap(c);
                else if (c.type == ControllerType.Joystick)
                    cm = FindJoystickControllerMap(c);
                if (cm != null)
                {
                    if (IsSameController(type, guid, hwName, c.type, cm.hardwareGuid.ToString(), c.name))
                    {
                        playerInput.controllers.maps.AddMapFromXml(c.type, c.id, xml);
                        return;
                    }
                }
            }
        }
    }
}
