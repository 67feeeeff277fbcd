/*
 * Runs a race mission. On start it builds save keys from the race id, clears any earlier result,
 * reads the event car type and the opponents, and then either finishes at once if a stored best
 * result already meets the required place, or installs three states: intro dialog, waiting main,
 * and finish. The intro state accepts or cancels on dialog events and, when the mission names a
 * car, makes it the player's active car and marks it as the mission car. Completion compares the
 * best result stored in Profile against a place read from localization, defaulting to first.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public class RaceMission:Mission
	{
		public enum Kind
		{
			Quicky,
			Challenge,
			TeamChallenge,
			Sponsored,
			Events,
			GrandTour
		}
		
		/// <summary>
		/// Selects the template key in GetTemplateKey, which in turn picks the intro and help
		/// texts.
		/// </summary>
		public Kind kind;
		public string prize;
		public string car;
		/// <summary>
		/// Expected as "&lt;track&gt;_&lt;raceId&gt;"; SetKeys splits it at the first underscore.
		/// </summary>
		public string race;
		
		private string trackID;
		/// <summary>
		/// Profile.bestResults key in the form "&lt;player name&gt;.&lt;track&gt;.&lt;raceId&gt;".
		/// </summary>
		private string key;
		/// <summary>
		/// Localization key that holds the highest place still counting as a win.
		/// </summary>
		private string positionKey;
		
		private enum State
		{
			Intro,
			Main,
			Finish
		}
		
		protected override void Start()
		{
		    base.Start();
			SetKeys();
			
			// Clear previous result
			if (MissionControl.Instance.completedMissions.ContainsKey(this.name))
			{
				// Replaying a mission clears its saved result, so MissionInfo shows no old badge,
				// and ResetResult zeroes the stored place so an earlier win no longer counts.
				MissionControl.Instance.completedMissions[this.name].lastResult = Mission.Result.UNFINISHED;
				ResetResult();
			}
			
			// Get type of event car
			switch ((string.Format("mission.{0}.cartype", this.name)).i18n())
			{
			case "race":
				carTypeForEvent = Driver.CarType.RACE;
				break;
			case "offroad":
				carTypeForEvent = Driver.CarType.OFFROAD;
				break;
			case "drag":
				carTypeForEvent = Driver.CarType.DRAG;
				break;
			}
			
			// Get opponents
			opponents = RaceManager.Instance.GetOpponent(null,this);
			string opp = string.Empty;
			// Events and GrandTour missions get no opponents here (null).
			if (opponents != null)
			foreach (Driver op in opponents)
			{
				opp += " " + op.Name;
			}
			SetGarageButtons(true);
			
			// Check end condition
			if (IsMissionComplete())
			{
				// Already won the race
				Finish();
				// Returning here skips adding the states below.
				return;
			}
			
			// Add states
			states.Clear();
			states.Add(new RaceMissionIntro(this, (int) State.Intro));
			states.Add(new RaceMissionMain(this, (int) State.Main));
			states.Add(new RaceMissionFinish(this, (int) State.Finish));
		}
		
		/// <summary>
		/// After the base finish, MissionControl is initialized again and sets up its next mission;
		/// the base result is returned unchanged.
		/// </summary>
		public override bool Finish(bool cancel = false)
		{
			bool result = base.Finish(cancel);
			
			mc.Init();
			mc.InitMission();
			return result;
		}
		
		void SetKeys()
		{
			// race must contain an underscore. For example, "hill_3" gives trackID "hill", key
			// "<player>.hill.3" and positionKey "events.hill_3.position".
			int postfix = race.IndexOf('_');

			// Get key
		    trackID = race.Substring(0, postfix);
			string raceId = this.race.Substring(postfix + 1);
			key = string.Format("{0}.{1}.{2}", player.Name, trackID, raceId);
			positionKey = string.Format("events.{0}.position", this.race);
		}

		void ResetResult()
		{
			// The keys are built on demand in case this runs before Start has set them.
			if (string.IsNullOrEmpty(key))
			{
				SetKeys();
			}
			
			// Save result
			if (Profile.Instance.bestResults.ContainsKey(key))
			{
				RaceResult result = Profile.Instance.bestResults[key];
				// Position 0 never passes IsMissionComplete, so the stored best result stops
				// counting as a win.
				result.position = 0;
				Profile.Instance.bestResults[key] = result;
			}
		}
		
		public override bool IsMissionComplete()
		{
			if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(positionKey))
			{
				SetKeys();
			}
			
			// Lookup if player won the race
			int neededPosition =1;
			// If the localized place is "3", stored positions 1 to 3 count as complete; position
			// 0, the reset value, never does.
			if (I18n.Instance.ContainsKey(positionKey))
			{
				string position = positionKey.i18n();
                neededPosition = int.Parse(position);
			}
			if (Profile.Instance.bestResults.ContainsKey(key))
			{
			    RaceResult result = Profile.Instance.bestResults[key];
				if (result.position > 0 && result.position <= neededPosition)
				{
					return true;
				}
			}
			
			return false;
		}
		
		public override bool AllowToSell(JALVIVIK.Vehicle.CarLogic car, bool dialog = false)
		{
			// The car marked for the mission cannot be sold; every other car can.
			if (!string.IsNullOrEmpty(missionCar) && car.Model == missionCar)
			{
				return false;
			}
			return true;
		}
		
		public override string GetRaceEvent()
		{
		    return this.race;
		}

		public override string GetMapPlace()
		{
		    return this.trackID;
		}
		
		public override Task[] GetTasklist()
		{
			List<Task> tasklist = new List<Task>();
			// The buy-car task appears only when the mission supplies no car, and it counts as
			// done once a mission car is marked.
			if (string.IsNullOrEmpty(car))
			{
				// Player must buy a car
				Task task = new Task("mission.task.buycar".i18n(), string.IsNullOrEmpty(missionCar) ? TaskState.UNFINISHED : TaskState.DONE);
				tasklist.Add(task);
			}
			
			// Race result
			bool result = IsMissionComplete();
			TaskState state = TaskState.UNFINISHED;
			if (result)
			{
				state = TaskState.DONE;
			}
			else if (this.stateId == (int)State.Finish)
			{
				// Finished but not won the race
				state = TaskState.FAILED;
			}
			Task raceTask = new Task("mission.task.winrace".i18n(), state);
			tasklist.Add(raceTask);
			
			return tasklist.ToArray();
		}
		
		public override string GetDescription()
		{
			string tmp = base.GetDescription();
			// [track] is replaced with the raw track id here, while the intro dialog uses the
			// localized track name.
			tmp = tmp.Replace("[track]", GetMapPlace());
			return tmp;
		}
		
		/// <summary>
		/// The returned key fills the "mission.&lt;key&gt;.intro" and "mission.&lt;key&gt;.help"
		/// localization keys; an unknown kind gives an empty key.
		/// </summary>
		public override string GetTemplateKey()
		{
		    switch (kind)
		    {
		    case Kind.Quicky: return "Racer_Quicky";
		    case Kind.Sponsored: return "Racer_Sponsored";
		    case Kind.Challenge: return "Racer_Challenge";
		    case Kind.TeamChallenge: return "Racer_TeamChallenge";
		    case Kind.Events: return "Racer_Events";
		    case Kind.GrandTour: return "Racer_GrandTour";
		    default:
		        return string.Empty;
		    }
		}
	}
	
	public class RaceMissionIntro : MissionState
	{
		public RaceMissionIntro(Mission mission, int id)
			: base(mission, id)
		{
		}
		
		/// <summary>
		/// The intro text gets the localized track name and the prize; its two buttons raise
		/// mission_start and mission_cancel.
		/// </summary>
		public override bool OnEnter(GameController.Mode mode)
		{
			// Respond and offer opponents a race
			RaceMission race = (RaceMission)mission;
			string text = string.Format("mission.{0}.intro", mission.GetTemplateKey()).i18n();
			string track = string.Format("race.{0}.name", race.GetMapPlace()).i18n();
			text = text.Replace("[track]", track);
			text = text.Replace("[price]", race.GetPrize());
		    mission.Dialog(text, "mission.intro.accept", "mission_start", "mission.intro.skip", "mission_cancel", 0f);
			return true;
		}
		
		public override void OnEvent(GameEventType type, string eventName, string data)
		{
		    if (type == GameEventType.UI)
		    {
		        switch (eventName)
		        {
		        // Clearing the dialog falls through to mission_start, so dismissing the intro
		        // counts as accepting it.
		        case "DialogClear":
		        case "mission_start":
		            isComplete = true;
		            mission.Accept();
		            RaceMission race = (RaceMission)mission;
					// Give player the car for this race.
					if (!string.IsNullOrEmpty(race.car))
					{
						// Check if a car exists with the same model
						Driver player = GM.Instance.Player;
						if (player!=null&&player.car!=null)
						{
							// The player's current car is moved to a free parking place before the
							// race car becomes active.
							ParkingManager.Instance.MoveCarToNextFreeParkingPlace(player.car.name,true);
						}
						
						player.SetActiveCar(race.car);
						GM.Instance.Event(GameEventType.CAR, "Changed");
						
						// Move car model into garage
						ParkingManager.Instance.MoveCarToGarage(race.car);
						
						// Mark the car
						race.missionCar = race.car;
						
						// The mission records the number plate of the newly active race car.
						Stats carStats = (Stats)player.car.Get("Stats", "Root");
						if (carStats != null)
						{
							race.activeCarLicense = carStats.NumberPlate;
						}
					}
					else
					{
					    // Without a supplied car the mark is cleared, so the buy-car task stays
					    // open until the player marks a car.
					    race.missionCar = null;
					}
		            break;
		        case "mission_cancel":
		            isComplete = true;
		            // Cancelling finishes the mission with cancel set to true.
		            mission.Finish(true);
		            break;
		        }
		    }
		}
	}
	
	public class RaceMissionMain : MissionState
	{
		public RaceMissionMain(Mission mission, int id)
			: base(mission, id)
		{
		}
		
		public override bool OnEnter(GameController.Mode mode)
		{
			// Wait for call from dialog
			return true;
		}
		
		public override void OnUpdate(GameController.Mode mode)
		{
		}
		
		public override bool HasHelp()
		{
			return true;
		}
		
		/// <summary>
		/// The hint asks the player to mark a mission car until one is set, and only then gives the
		/// race-specific help text.
		/// </summary>
		public override void Help()
		{
			if (string.IsNullOrEmpty(mission.missionCar))
			{
				mission.Dialog("mission.help.markmissioncar".i18n());
			}
			else
			{
				mission.Dialog((string.Format("mission.{0}.help", mission.GetTemplateKey())).i18n());
			}
		}
	}
	
	public class RaceMissionFinish : MissionState
	{
    	public RaceMissionFinish(Mission mission, int id)
    		: base(mission, id)
    	{
    	}
		
		public override bool OnEnter(GameController.Mode mode)
		{
			// The state completes on entry: it announces the mission update and finishes the
			// mission straight away.
			isComplete = true;
		    GM.Instance.Event(GameEventType.UI, "mission_updated", string.Empty, 1f);
			
			// Check if player lost the race
		    mission.Finish();
			return true;
		}
	}
}
