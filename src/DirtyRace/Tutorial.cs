/*
 * Runs the tutorial as seven states from intro to finish, with progress kept in named semaphores
 * that are read back as the task list. While it runs, it limits buying, selling, removing and
 * fixing to a narrow set, and shows a dialog when asked to explain a refusal. Finish records the
 * result with MissionControl as completed, failed or skipped. Skipping restores the starting
 * balance and empties the garage storage. Every outcome deletes the player's cars before the next
 * mission is set up.
 */
using System.Collections.Generic;
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public class Tutorial:Mission
	{
		/// <summary>
		/// Balance captured in Start and restored when the tutorial is skipped.
		/// </summary>
		private float playerStartBalance;
		
		private enum State
		{
			Intro,
			GetCar,
			Wash,
			Engine,
			Service,
			Paint,
			Finish
		}
		
		protected override void Start()
		{
		    base.Start();
		    playerStartBalance = player.Balance;
		    // Semaphores are seeded only when empty, so progress that already exists is kept.
		    if (semaphores.Count == 0)
			{
				semaphores.Add("purchased", TaskState.UNFINISHED);
				semaphores.Add("washed", TaskState.UNFINISHED);
				semaphores.Add("engineswap", TaskState.UNFINISHED);
				semaphores.Add("enginedone", TaskState.UNFINISHED);
				semaphores.Add("filtersdone", TaskState.UNFINISHED);
				semaphores.Add("exhaustdone", TaskState.UNFINISHED);
				semaphores.Add("servicedone", TaskState.UNFINISHED);
				semaphores.Add("painted", TaskState.UNFINISHED);
				semaphores.Add("passcar", TaskState.UNFINISHED);
			}
			
			states.Clear();
			states.Add(new TutorialIntro(this, (int) State.Intro));
			states.Add(new TutorialGetCar(this, (int) State.GetCar));
			states.Add(new TutorialWash(this, (int) State.Wash));
			states.Add(new TutorialEngine(this, (int) State.Engine));
			states.Add(new TutorialService(this, (int) State.Service));
			states.Add(new TutorialPaint(this, (int) State.Paint));
			states.Add(new TutorialFinish(this, (int) State.Finish));
			
			GM.Instance.Newspaper.Randomize();
		}
		
		/// <summary>
		/// The result starts as FAILED; it becomes COMPLETED if the base finish succeeds, or
		/// SKIPPED if that fails and cancel is set.
		/// </summary>
		public override bool Finish(bool cancel = false)
		{
		    Result result = Result.FAILED;
			EnableGarageButtons();
		    if (base.Finish(cancel))
		    {
		        result = Result.COMPLETED;
		    }
		    else if (cancel)
		    {
		        Dialog("tutorial_skip", true, 0);
		        player.Balance = playerStartBalance;
	
				// Clear walkin-storage
				ParkingHouse walk = ParkingManager.Instance.GetParkingHouse("garage");
				walk.RemoveAllItemsFromStorage();
	
		        result = Result.SKIPPED;
		    }
			
			// The player's cars are deleted for every outcome, not only on skip.
			player.DeleteCars();

		    mc.CompleteMission("Tutorial", result);
		    mc.Init();
		    mc.InitMission();
			return (result == Result.COMPLETED);
		}
		
		public override bool IsMissionComplete()
		{
			// The tutorial counts as complete only once its state machine reaches the finish
			// state.
			if (stateId == (int)State.Finish)
			{
				return true;
			}
			return false;
		}
		
		public override bool AllowButtons()
		{
			return false;
		}
		
		public override bool AllowPartToRemove(VComp comp, bool dialog = false)
		{
		    bool result = false;
			// Parts are identified by the string form of their Id.
			switch (comp.Id.ToString())
			{
			case "Motor":
				Motor motor = (Motor)comp;
				// Only a V6 engine may come out; the stock engine is refused.
				if (motor.distribution == Motor.Distributions.V6)
				{
					// Player is allowed to replace to fwd engine
					result = true;
				}
				else
				{
					// Stock engine can only be replaced after service station visit
					if (dialog)
					{
						// Any open dialog is cleared before Charlie's refusal is shown.
						DialogClear(0f);
						GM.Instance.Dialog("Charlie", "tutorial_keep_engine", true);
					}
					result = false;
				}
				break;
			case "AirFilter":
			case "OilFilter":
			case "ExhaustMidpipe":
				// Player can remove filters and replace them with the one from the local parts guy
				result = true;
				break;
			default:
				// Ignore other parts
				if (dialog)
				{
					DialogClear(0f);
					GM.Instance.Dialog("Charlie", "tutorial_keep_parts_on", true);
				}
				result = false;
			break;
			}
			return result;
		}
		
		public override bool AllowPartToFix(VComp comp, bool dialog = false)
		{
			bool result = false;
			switch (comp.Id.ToString())
			{
			case "Body":
				result = true;
				break;
			case "Motor":
				// Allow fixing the engine bay
				result = (comp.name == "Engine_SV6");
				break;
			default:
				// Not allowed to fix any others stuff
				result = false;
				break;
			}
			
			// Is not allowed to fix this part
			if (dialog && !result)
			{
				DialogClear(0f);
				GM.Instance.Dialog("Charlie", "tutorial_dont_fix_item", true);
			}
			
			return result;
		}
		
		public override bool AllowToBuy(Ad ad, bool dialog = false)
		{
			// A player without a car may buy only used-car ads listed in requiredCars; a player
			// with a car may buy no used car at all, and only part ads listed in requiredParts.
			if (!CheckPlayerCars())
			{
				if (ad.category != Ad.Category.Usedcar)
				{
					if (dialog)
					{
						GM.Instance.Dialog("Charlie", "tutorial_need_car", true);
					}
					return false;
				}
				
				// Check if ad is on exception list
			    if (requiredCars != null && requiredCars.Length > 0)
			    {
			        foreach (string id in requiredCars)
			        {
			            if (ad.id == id)
			            {
							// An accepted car purchase also closes the newspaper.
							GM.Instance.Event(GameEventType.UI, "Hide", "Newspaper");
			                return true;
			            }
			        }
			    }
				
				if (dialog)
				{
					GM.Instance.Dialog("Charlie", "tutorial_wrong_car", true);
				}
				return false;
			}
			else
			{
				if (ad.category == Ad.Category.Usedcar)
				{
					GM.Instance.Dialog("Charlie", "tutorial_already_has_car", true);
					return false;
				}
			}
			
			// Check if ad is on list
			if (requiredParts != null && requiredParts.Length > 0)
			{
				foreach (string id in requiredParts)
				{
					if (id == ad.id)
						return true;
				}
			}
			
			if (dialog)
			{
				GM.Instance.Dialog("Charlie", "tutorial_wrong_part", true);
			}
			return false;
		}
		
		public override bool AllowToSell(CarLogic car, bool dialog = false)
		{
			if (dialog)
			{
				GM.Instance.Dialog("Charlie", "tutorial_dontsell_car", true);
			}
			// No car can be sold while the tutorial runs.
			return false;
		}
		
		public override bool AllowToSell(VComp comp, bool dialog = false)
		{
			if (dialog)
			{
				GM.Instance.Dialog("Charlie", "tutorial_dontsell_part", true);
			}
			// No part can be sold while the tutorial runs.
			return false;
		}
		
		public override Task[] GetTasklist()
		{
			// Nine tasks in a fixed order, each taking its state from a semaphore; the exhaust
			// task comes before the filter task here, although the semaphores are seeded in the
			// other order.
			List<Task> tasklist = new List<Task>();
			
			Task tBuy = new Task("mission.task.buycar".i18n(), GetSemaphoreValue("purchased"));
			tasklist.Add(tBuy);
			Task tWash = new Task("mission.task.washcar".i18n(), GetSemaphoreValue("washed"));
			tasklist.Add(tWash);
			Task tEngine = new Task("mission.task.swapengine".i18n(), GetSemaphoreValue("engineswap"));
			tasklist.Add(tEngine);
			Task tEngineFinish = new Task("mission.task.enginefinish".i18n(), GetSemaphoreValue("enginedone"));
			tasklist.Add(tEngineFinish);
			
			Task tExhaust = new Task("mission.task.exhaustfinish".i18n(), GetSemaphoreValue("exhaustdone"));
			tasklist.Add(tExhaust);
			Task tFilter = new Task("mission.task.replacefilters".i18n(), GetSemaphoreValue("filtersdone"));
			tasklist.Add(tFilter);
			
			Task tService = new Task("mission.task.smallservice".i18n(), GetSemaphoreValue("servicedone"));
			tasklist.Add(tService);
			
			Task tPaint = new Task("mission.task.paintcar".i18n(), GetSemaphoreValue("painted"));
			tasklist.Add(tPaint);
			
			Task tPassCar = new Task("mission.task.passcar".i18n(), GetSemaphoreValue("passcar"));
			tasklist.Add(tPassCar);
			
			return tasklist.ToArray();
		}
	}
}
