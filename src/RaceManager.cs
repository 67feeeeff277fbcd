/*
 * Keeps one shared race state: the current race object, track ID, racing flag and the index of the
 * driver the camera follows. Init must run with the player before opponent choice, unlocking or
 * result lookups, since they all read it. LoadTrack sets the track ID and loads its scene. AddRace
 * then spawns a race prefab for that track. ProcessRaceEvent, registered with GM.OnRaceEvent in
 * the constructor, moves the state through countdown, start, stop, cancel and results. Unlock
 * rules and points come from localized event text, and unlocked races are stored as results on the
 * player.
 */
using System;
using System.Collections.Generic;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace JALVIVIK
{
	namespace DirtyRace
	{
		public sealed class RaceManager
		{
			/// <summary>
			/// AddRace appends the track ID and prefab name to this Resources path.
			/// </summary>
			public string racePrefabs = "Prefabs/Races/";
			public Dictionary<string, int> raceLobbyPage = new Dictionary<string, int>();
			/// <summary>
			/// The Next event places the player's car here; Init clears it, so it must be set after
			/// Init.
			/// </summary>
			public Transform defCarPosition;

			private Race race;
			/// <summary>
			/// Index into race.drivers of the camera's driver; it can outlive a race, so readers
			/// check it against the current count.
			/// </summary>
			private int driverIdx;
			private Driver player;
			private string trackID;
			private bool isRacing;

			private RaceManager ()
			{
				GM.OnRaceEvent += new GM.GameEvent(ProcessRaceEvent);
			}

			public static RaceManager Instance
			{
				get
				{
					return instance;
				}
			}

			public Race Race
			{
				get
				{
					return race;
				}
			}

			public CarLogic ActiveCar
			{
				get
				{
					// Falls back to the player's car when not racing or when the index is out of
					// range.
					if (isRacing && race != null && race.drivers != null && race.drivers.Count > driverIdx)
					{
						return race.drivers[driverIdx].car;
					}

					return GM.Instance.Player.car;
				}

				set
				{
					if (race != null && race.drivers != null && race.drivers.Count > 0)
					{
						// Only a car that belongs to a race driver moves the index; any other
						// value is ignored.
						for (int i = 0; i < race.drivers.Count; i++)
						{
							Driver driver = race.drivers[i];
							if (driver.car == value)
							{
								driverIdx = i;
								return;
							}
						}
					}
				}
			}

			public string TrackID
			{
				get
				{
					return this.trackID;
				}
			}

			public bool IsRacing
			{
				get
				{
					return isRacing;
				}
			}
			
			~RaceManager()
			{
				GM.OnRaceEvent -= new GM.GameEvent(ProcessRaceEvent);
			}

			public void Init(Driver newPlayer)
			{
				isRacing = false;
				trackID = String.Empty;
				player = newPlayer;
				defCarPosition = null;
				driverIdx = 0;
				
				// Points driverIdx at the player's entry in a race still held; otherwise it stays
				// 0.
				if (race != null && race.drivers != null)
				{
					for (int i = 0; i < race.drivers.Count; i++)
					{
						Driver driver = race.drivers[i];
						if (driver.isPlayer)
						{
							driverIdx = i;
							break;
						}
					}
				}

				int showedRevision = Profile.Instance.showedRevision;
				int currentRevision = GM.CurrentRevision;
				// When the shown revision differs from the current one, every stored best result
				// goes through Unlock again. The dictionary is copied first, so changes the unlock
				// calls make to the profile cannot disturb the loop.
				if (showedRevision != currentRevision)
				{
					Dictionary<string, RaceResult> list =
						new Dictionary<string, RaceResult>(Profile.Instance.bestResults);
					foreach (KeyValuePair<string, RaceResult> result in list)
					{
						Instance.Unlock(result.Value.trackID, result.Value.race, result.Value.position);
					}
				}
			}
			
			public void ProcessRaceEvent(string eventName, string eventData = "")
			{
				switch (eventName)
				{
					case "Lobby":
						RemoveRace();
						GM.Instance.CreateUI("RaceLobby", 200);
						isRacing = false;
						break;

					case "Ready":
						isRacing = true;
						GM.Instance.ResetFPS();
						break;
					
					case "Start":
						isRacing = true;
						break;

					case "Stop":
						GM.Instance.Message("message.race_finished");
						isRacing = false;
						break;

					case "Cancel":
						GM.Instance.Message("message.race_canceled");
						isRacing = false;

						// Event data nolobby keeps the lobby closed.
						if (eventData != "nolobby")
						{
						    GM.Instance.CreateUI("RaceLobby", 200);
						}
						break;
	
					case "LeaveTrack":
						GM.Instance.Message("message.race_left");
						RemoveRace();
						isRacing = false;
						Profile.Instance.Save();
						break;
					case "Checkpoint":
						break;

					case "Disqualify":
						// A second disqualify, or one after finishing, does nothing.
						if (player.AI != AIMode.Finish)
						{
							player.AI = AIMode.Finish;
							player.result.disqualified = true;
							GM.Instance.Event(GameEventType.RACE, "Stop", null);
							player.ApplyLastResult();
						}
					break;

					case "Countdown":
						isRacing = true;
						// Missing or non-numeric data parses as 0, so Countdown(-1) starts the
						// race at once.
						int newTime = 0;
						int.TryParse(eventData, out newTime);
						Countdown(newTime - 1);
						break;
					
					case "Next":
						// Unlock ignores position 0, so only a finished player unlocks races.
						if (player.result.finished)
						{
							Unlock(trackID, race.name, player.result.position);
						}
 
						if (GM.Instance.Player.car != null && defCarPosition != null)
						{
							GM.Instance.Player.car.SetPosition(defCarPosition.position, defCarPosition.rotation);
						}

						if (race != null)
						{
							// A result left unfinished was applied when the race was stopped or
							// the player disqualified.
							if (race.updateResults && player.result.finished)
							{
								player.ApplyLastResult();
							}
						}
						// Saved before RemoveRace clears and destroys the race object.
						Profile.Instance.Save();

						RemoveRace();
						GM.Instance.CreateUI("RaceLobby", 200);
						break;
				}
			}

			public void RemoveRace()
			{
				CameraManager.Instance.Car.DashCanvas = false;
				if (race != null)
				{
					race.Clear();
					race.Kill();
					race = null;
				}
				isRacing = false;
			}

			private void Countdown(int count)
			{
				// Each call fires a Countdown event with count. When that event reaches
				// ProcessRaceEvent it calls this with one less. Data 3 fires 2, 1 and 0, and the
				// event carrying 0 leads to Countdown(-1), which fires Start.
				if (count < 0)
				{
					GM.Instance.Event(GameEventType.RACE, "Start", string.Empty);
				}
				else
				{
					string message = System.Convert.ToString(count);
					GM.Instance.Event(GameEventType.RACE, "Countdown", message, 1f);
				}
			}

			public void NextDriverCamera()
			{
				if (!isRacing)
				{
					return;
				}

				CameraManager cam = CameraManager.Instance;
				// The camera does not cycle in free and TV modes.
				if (player == null || race == null || cam.Cmmode == CameraManager.CMMode.Free ||
				    cam.Cmmode == CameraManager.CMMode.TV)
				{
					return;
				}
				
				// driverIdx may be left over from an earlier race with more drivers.
				if (driverIdx >= race.drivers.Count)
				{
					driverIdx = 0;
				}
				// With three drivers, index 2 turns its dash canvas off, steps to 3 and wraps to
				// 0; the camera then moves to driver 0's car and turns its canvas on.
				race.drivers[driverIdx].car.DashCanvas = false;

				driverIdx++;
				if (driverIdx >= race.drivers.Count)
				{
					driverIdx = 0;
				}
				if (race.drivers[driverIdx] == null)
				{
					driverIdx = 0;
				}

				Driver driver = race.drivers[driverIdx];

				if (driver.car !=null)
				{
					cam.ChangeCar(driver.car);

					driver.car.DashCanvas = true;
				}
			}

			public bool LoadTrack(string track)
			{
				if (trackID == track)
				{
					return true;
				}
				var oldLevel = SceneManager.GetActiveScene();
				string oldLevelName = oldLevel.name;
				string oldTrack = trackID;
				// trackID changes before any load. If the active scene already matches, true
				// returns without loading. An unknown name clears trackID and returns false.
				trackID = track;

				// Several IDs share a scene: YanaginCounty, Yanagin and MountYanagin load Yanagin;
				// DoogaCounty and the lake, mine and BulletRun tracks load Boodja. Race tracks set
				// travelToGameMode RACE and travelToTrack to their ID; others clear travelToTrack.
				if (track == "Redland")
				{
					if (oldLevelName == "Redland")
					{
						return true;
					}

					GM.Instance.travelToTrack = String.Empty;
					GM.Instance.LoadLevel("Redland");
				}
					else if (track == "YanaginCounty")
				{
					if (oldLevelName == "Yanagin")
					{
						return true;
					}

					GM.Instance.travelToTrack = String.Empty;
					GM.Instance.LoadLevel("Yanagin");
				}
					else if (track == "NoorduYanagin")
				{
					// This checks the previous track ID, not the scene; if it was Redland, nothing
					// loads and true is still returned.
					if (oldTrack != "Redland")
					{
						GM.Instance.travelToGameMode = GameController.Mode.DRIVE;
						GM.Instance.travelToCarPosition = "Yanagin";
						GM.Instance.travelToTrack = String.Empty;
						GM.Instance.LoadLevel("Redland");
					}
				}
				else if (track == "DoogaCounty")
				{
					if (oldLevelName == "Boodja")
					{
						return true;
					}

					GM.Instance.travelToTrack = String.Empty;
					GM.Instance.LoadLevel("Boodja");
				}
				else if (track == "NoorduBoodja")
				{
					if (oldTrack != "Redland")
					{
						GM.Instance.travelToGameMode = GameController.Mode.DRIVE;
						GM.Instance.travelToCarPosition = "Boodja";
						GM.Instance.travelToTrack = String.Empty;
						GM.Instance.LoadLevel("Redland");
					}
				}
				else if (track == "DoogaMine")
				{
					if (oldLevelName == "Boodja")
					{
						return true;
					}

					GM.Instance.travelToGameMode = GameController.Mode.RACE;
					GM.Instance.travelToTrack = "DoogaMine";
					GM.Instance.LoadLevel("Boodja");
				}
				else if (track == "BoodjaLake")
				{
					if (oldLevelName == "Boodja")
					{
						return true;
					}

					GM.Instance.travelToGameMode = GameController.Mode.DRIVE;
					GM.Instance.travelToCarPosition = "BoodjaLake";
					GM.Instance.travelToTrack = String.Empty;
					GM.Instance.LoadLevel("Boodja");
				}
				else if (track == "BulletRun")
				{
					if (oldLevelName == "Boodja")
					{
						return true;
					}

					GM.Instance.travelToGameMode = GameController.Mode.RACE;
					GM.Instance.travelToTrack = "BulletRun";
					GM.Instance.LoadLevel("Boodja");
				}
				else if (track == "BoodjaLake400")
				{
					if (oldLevelName == "Boodja")
					{
						return true;
					}

					GM.Instance.travelToGameMode = GameController.Mode.RACE;
					GM.Instance.travelToTrack = "BoodjaLake400";
					GM.Instance.LoadLevel("Boodja");
				}
				else if (track == "BoodjaLake800")
				{
					if (oldLevelName == "Boodja")
					{
						return true;
					}

					GM.Instance.travelToGameMode = GameController.Mode.RACE;
					GM.Instance.travelToTrack = "BoodjaLake800";
					GM.Instance.LoadLevel("Boodja");
				}
				else if (track == "BoodjaLake1600")
				{
					if (oldLevelName == "Boodja")
					{
						return true;
					}

					GM.Instance.travelToGameMode = GameController.Mode.RACE;
					GM.Instance.travelToTrack = "BoodjaLake1600";
					GM.Instance.LoadLevel("Boodja");
				}
				else if (track == "Imalona")
				{
					if (oldLevelName == "Imalona")
					{
						return true;
					}

					GM.Instance.travelToTrack = String.Empty;
					GM.Instance.LoadLevel("Imalona");
				}
				else if (track == "Gutta")
				{
					if (oldLevelName == "Gutta")
					{
						return true;
					}

					GM.Instance.travelToTrack = String.Empty;
					GM.Instance.LoadLevel("Gutta");
				}
				else if (track == "Yanagin")
				{
					if (oldLevelName == "Yanagin")
					{
						return true;
					}

					GM.Instance.travelToGameMode = GameController.Mode.RACE;
					GM.Instance.travelToTrack = "Yanagin";
					GM.Instance.LoadLevel("Yanagin");
				}
				else if (track == "MountYanagin")
				{
					if (oldLevelName == "Yanagin")
					{
						return true;
					}

					GM.Instance.travelToGameMode = GameController.Mode.RACE;
					GM.Instance.travelToTrack = "MountYanagin";
					GM.Instance.LoadLevel("Yanagin");
				}
				else
				{
					trackID = String.Empty;
					return false;
				}
				
				return true;
			}

			public void Unlock(string trackID, string race, int position)
			{
				// The stored position is the worst place that still unlocks: with 3 stored, 1st to
				// 3rd unlock and 4th does not. Position 0, a missing key or non-integer text
				// unlocks nothing.
				string original_position = string.Format("events.{0}_{1}.position", trackID, race);
				if (position > 0 && I18n.Instance.ContainsKey(original_position))
				{
					int originalPosition = 0;
					bool success = Int32.TryParse(I18nExtension.i18n(original_position), out originalPosition);
					if (success && position <= originalPosition)
					{
						string race_list = string.Format("events.{0}_{1}.unlock", trackID, race);
						if (I18n.Instance.ContainsKey(race_list))
						{
							// Entries are track_race pairs split at the first underscore, so A_b_c
							// gives track A and race b_c. Entries without one are skipped. Each
							// mode comes from events.<entry>.mode.
							string[] races = I18nExtension.i18n(race_list).Split(',');
							foreach (string r in races)
							{
								int idx = r.IndexOf('_');
								if (idx == -1)
								{
									continue;
								}
								string next_track = r.Substring(0, idx);
								string next_race = r.Substring(idx + 1);
								string next_race_mode = string.Format("events.{0}.mode", r);
								Race.Mode next_mode = I18nExtension.i18n(next_race_mode).ToEnum<Race.Mode>();
								UnlockRace(next_mode, next_track, next_race);
							}
						}
					}
				}
			}

			public void UnlockRace(Race.Mode mode, string trackID, string race)
			{
				if (trackID == null || trackID.Length == 0)
				{
					return;
				}

				GM.Instance.Event(GameEventType.GAME, "UnlockRace", trackID);
				// A race counts as unlocked through a finished result with no position or time;
				// GetAvailableRaces and IsLocked read these results.
				RaceResult result = new RaceResult();
				result.mode = mode;
				result.trackID = trackID;
				result.race = race;
				result.driver = player.Name;
				result.finished = true;
				
				player.AddRaceResult(result);
			}

			/// <summary>
			/// Yarış modu oluşturur. 
			/// </summary>
			public Race AddRace(string prefabName, bool startDialogEvent = true, 
				string startEvent = null, string prize = null)
			{
				// LoadTrack must set a track first, since the prefab path uses it.
				if (trackID == null || trackID.Length == 0)
				{
					return null;
				}

				if (race != null)
				{
					// A race from the same prefab name is returned as is, with no start event
					// fired again.
					if (race.gameObject.name == prefabName)
					{
						return race;
					}

					UnityEngine.Object.Destroy(race.gameObject);
					race = null;
				}

				string prefab = racePrefabs + trackID + "/" + prefabName;

				GameObject go = null;

				// A missing prefab makes Resources.Load return null and Instantiate throw; the
				// catch returns null after the old race was already dropped.
				try
				{
					go = (GameObject) UnityEngine.Object.Instantiate(
						Resources.Load<GameObject>(prefab));
					if (go != null)
					{
						go.name = prefabName;
					}
				}
				catch
				{
					return null;
				}

				GameObject gm = GameObject.Find("/Game");
				if (gm != null)
				{
					go.transform.parent = gm.transform;
				}
				race = go.GetComponent<Race>();

				// Either the bet dialog starts or, when it is off, the given UI event fires; with
				// neither, nothing fires.
				if (startDialogEvent)
				{
					GM.Instance.Event(GameEventType.RACE, "StartDialog", string.Empty);
				}
				else if (!string.IsNullOrEmpty(startEvent))
				{
					GM.Instance.Event(GameEventType.UI, startEvent, null, 0.01f);
				}
				
				race.prize = prize;
				return race;
			}

			public bool IsLocked(string track)
			{
				RaceResult[] results = new RaceResult[0];
				if (player != null)
				{
					results = player.GetRaceResults(track);
				}
				
				// A track stays locked unless the player holds a result for it whose mode is not
				// STREETRACE; with no player it is locked.
				bool locked = true;
				foreach (RaceResult result in results)
				{
					if (result.mode != Race.Mode.STREETRACE)
					{
						locked = false;
						break;
					}
				}

				return locked;
			}

			public RaceResult[] GetAvailableRaces(bool currentTrackOnly = true)
			{
				if (player == null)
				{
					return new RaceResult[0];
				}

				if (currentTrackOnly)
				{
					return player.GetRaceResults(trackID);
				}

				return player.GetRaceResults(String.Empty);
			}

			public int GetRacePoint(string trackID, string race, int position)
			{
				string original_point = string.Format("events.{0}_{1}", trackID, race);
				string tmp = String.Empty;
				// Places 1 to 3 read point_high, point_med and point_low. Other places and empty
				// text give 0. Non-integer text makes Int32.Parse throw.
				switch (position)
				{
					case 1:
						tmp = I18nExtension.i18n(original_point + ".point_high");
						break;

					case 2:
						tmp = I18nExtension.i18n(original_point + ".point_med");
						break;

					case 3:
						tmp = I18nExtension.i18n(original_point + ".point_low");
						break;

					default:
						return 0;
				}

				if (tmp.Length == 0)
				{
					return 0;
				}

				return Int32.Parse(tmp);
			}

			public Minimap GetMinimap()
			{
				if (race != null && !String.IsNullOrEmpty(race.minimapName))
				{
					GameObject go = GM.Instance.AddHud("Minimaps/" + race.minimapName);
					if (go != null)
					{
						return go.GetComponent<Minimap>();
					}
				}
				return null;
			}
			
			private Race.Skill GetSkillForPlayer()
			{
				switch (player.Skill)
				{
					case Driver.Skills.AMATEUR:
						return Race.Skill.AMATEUR;
					case Driver.Skills.PRO:
						return Race.Skill.PRO;
					case Driver.Skills.REVHEAD:
						return Race.Skill.REVHEAD;
				}
				
				// Any other player skill maps to Race.Skill.ALL.
				return Race.Skill.ALL;
			}

			public Driver[] GetOpponent(Race race, RaceMission rm = null)
			{
				// A race object wins over a mission. Modes other than CHALLENGE and RACE give
				// null, and the casts expect the class to match the mode.
				if (race != null)
				{
					switch (race.RaceMode)
					{
						case Race.Mode.CHALLENGE:
							Challenge ch = (Challenge) race;
							return GetChallengeOpponent(ch);
						case Race.Mode.RACE:
							RaceLap r = (RaceLap) race;
							return GetRacelapOpponents(r);
						default:
							return null;
					}
				}

				if (rm != null)
				{
					switch (rm.kind)
					{
						case RaceMission.Kind.Challenge:
						case RaceMission.Kind.TeamChallenge:
							return GetMissionChallengeOpponent(rm);
						case RaceMission.Kind.Quicky:
						case RaceMission.Kind.Sponsored:
							return GetMissionRaceOpponents(rm);
					}
				}

				return null;
			}

			private Driver[] GetMissionRaceOpponents(RaceMission rm)
			{
				List<Driver> opponents = new List<Driver>();
				List<string> race_list = new List<string>();

				string[] drivers = GM.Instance.GetDriverNames(-1, GetSkillForPlayer());
				
				foreach (string d in drivers)
				{
					race_list.Add(d);
				}

				foreach (string d in race_list)
				{
					Driver opponent = null;
					Driver.CarType cartype = rm.carTypeForEvent;
					// Drag events take one opponent and other mission races four; fewer come back
					// if too few drivers pass ValidateCar.
					int numRacer = (rm.carTypeForEvent == Driver.CarType.DRAG) ? 1 : 4;
					opponent = GM.Instance.GetDriver(cartype, d);
					if (ValidateCar(opponent))
					{
						opponents.Add(opponent);
					}
					else
					{
					}

					if (opponents.Count == numRacer)
					{
						break;
					}
				}

				return opponents.ToArray();
			}

			private Driver[] GetRacelapOpponents(RaceLap r)
			{
				List<Driver> opponents = new List<Driver>();
				List<string> race_list = new List<string>();
				
				// A limited list is shuffled and each entry's text before its first comma is the
				// driver name, with a car type looked up per driver. Otherwise names come from the
				// skill-filtered list and all use the race's car type.
				if (r.limitedRaceNpcList.Length > 0)
				{
					List<string> limited_racers = new List<string>(r.limitedRaceNpcList);
					GM.Randomize(limited_racers);
					foreach (string l in limited_racers)
					{
						race_list.Add(l.Split(',')[0]);
					}
				}
				else
				{
					string[] drivers = GM.Instance.GetDriverNames(-1, GetSkillForPlayer());
					foreach (string d in drivers)
					{
						race_list.Add(d);
					}
				}

				foreach (string d in race_list)
				{
					Driver opponent = null;
					Driver.CarType cartype = r.carType;
					if (r.limitedRaceNpcList.Length > 0)
					{
						cartype = r.GetLimitedCarType(d);
					}

					opponent = GM.Instance.GetDriver(cartype, d);
					if (ValidateCar(opponent))
					{
						opponents.Add(opponent);
					}
					else
					{
					}
					
					// One slot is left for the player.
					if (opponents.Count == r.numberOfRacers - 1)
					{
						break;
					}
				}

				return opponents.ToArray();
			}

			private Driver[] GetMissionChallengeOpponent(RaceMission rm)
			{
				Driver opponent = null;
				// Draws one name at a time until a driver passes ValidateCar and does not drive a
				// prize car.
				while (opponent == null)
				{
					string[] drivers = GM.Instance.GetDriverNames(1, GetSkillForPlayer());
					opponent = GM.Instance.GetDriver(rm.carTypeForEvent, drivers[0]);
					if (!ValidateCar(opponent) || Profile.Instance.prizeCars.Contains(opponent.DefaultCar))
					{
						opponent = null;
					}
				}

				// Prize selection
				if (rm.kind == RaceMission.Kind.Challenge)
				{
					// %150 its selling price
					CarLogic car = GM.Instance.GetCar(opponent.DefaultCar);
					// 1.5 times the default car's sell price, so 20000 becomes 30000. The car made
					// only to read the price is destroyed.
					rm.prize = (car.SellPrice * 1.5f).ToString();
					UnityEngine.Object.Destroy(car.gameObject);
				}
				else if(rm.kind == RaceMission.Kind.TeamChallenge)
				{
					rm.prize = "car";
				}
				else
				{
					rm.prize = rm.finishMoney.ToString();
				}

				return new Driver[1] {opponent};
			}

			private Driver[] GetChallengeOpponent(Challenge ch)
			{
				Driver opponent = null;
					
				RaceResult result = player.GetRaceResult(player.result.Key);
				if (ch.bossList.Length > 0)
				{
					// With a boss list, the first boss is the car-mode opponent until the player
					// holds first place for this result key.
					if (result == null ||
					    result != null && result.position != 1)
					{
						opponent = GM.Instance.GetDriver(ch.carType, ch.bossList[0], true);
						ch.ActiveChallengeMode = Challenge.ChallengeMode.CAR;
						return new Driver[] {opponent};
					}
				}

				if (ch.prize == "car")
				{
					ch.ActiveChallengeMode = Challenge.ChallengeMode.CAR;
				}
				
				// is it prize car owner?
				if ((UnityEngine.Random.Range(0, 2) == 0) && ch.bossList.Length > 0)
				{
					List<string> drivers = new List<string>(ch.bossList);
					GM.Randomize(drivers);
					foreach (string d in drivers)
					{
						if (GM.Instance.trackBosses.Contains(d) &&
						    !(GM.Instance.trackBosses.Contains(d) &&
						      Profile.Instance.beatenUpRacers.Contains(d)))
						{
							continue;
						}

						opponent = GM.Instance.GetDriver(ch.carType, d, true);
						if (opponent != null && ValidateCar(opponent))
						{
							ch.ActiveChallengeMode = Profile.Instance.prizeCars.Contains(opponent.DefaultCar)
								? Challenge.ChallengeMode.CAR
								: Challenge.ChallengeMode.CASH;
							return new Driver[] {opponent};
						}
					}
				}

				// is it from riches
				ch.ActiveChallengeMode = Challenge.ChallengeMode.CASH;

				opponent = null;
				// Draws drivers of the challenge's skill until one passes ValidateCar and is not
				// an unbeaten REVHEAD.
				while (opponent == null)
				{
					string[] drivers = GM.Instance.GetDriverNames(1, ch.driverSkill);
					opponent = GM.Instance.GetDriver(ch.carType, drivers[0]);
					if (!ValidateCar(opponent) || (opponent.Skill == Driver.Skills.REVHEAD &&
					                               !Profile.Instance.beatenUpRacers.Contains(drivers[0])))
					{
						opponent = null;
					}
				}

				return new Driver[] {opponent};
			}
			
			private bool ValidateCar(Driver driver)
			{
				if (driver == null)
				{
					return false;
				}
				string defCar = driver.DefaultCar;
				// Rejects drivers whose default car the player already owns.
				if (player.HasCar(defCar))
				{
					return false;
				}

				return true;
			}

			/// <summary>
			/// The private constructor runs only in this static initializer, so this is the only
			/// instance.
			/// </summary>
			private static readonly RaceManager instance = new RaceManager();
		}
	}
}
