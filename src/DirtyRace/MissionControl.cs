/*
 * Process-wide singleton that tracks the active Mission, its saved bytes and each mission's result
 * history. Init selects a mission, either reloading a saved one by name or, in the garage, picking
 * a new one. Picking follows the localized mission list: Tutorial and BuyFirstCar first, then
 * unplayed missions by frequency, then repeatable missions whose cooldown has passed. Load
 * instantiates the mission prefab from Resources and applies any saved data. Missions report
 * outcomes to CompleteMission, and RemoveMission destroys the active mission, saves, and selects
 * the next.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using JALVIVIK.Vehicle;

using JALVIVIK.DirtyRace;

namespace JALVIVIK.DirtyRace
{
	public sealed class MissionControl
	{
		const string missionPrefabPath = "Prefabs/Missions";

		/// <summary>
		/// Minimum gap, in days, between missions, measured from LastMissionTime, which
		/// CompleteMission stamps.
		/// </summary>
		float minCooldown = 3f;
		public float LastMissionTime = 0f;

		private static readonly MissionControl instance = new MissionControl ();
		private string activeMissionName = string.Empty;
		private byte[] activeMissionData = null;
		private Mission activeMission = null;
		public Dictionary<string, Mission.SaveData> completedMissions = new Dictionary<string, Mission.SaveData> ();

		public int triggeredMissions = 0;
		public int raceMissionPoints = 0;

		private MissionControl()
		{
			activeMission = null;
			activeMissionName = string.Empty;
			activeMissionData = null;
		}

		public static MissionControl Instance {
			get { return instance; }
		}

		public string MissionName
		{
			get{return activeMissionName;}
			// A different non-empty name is ignored while one is set, and an empty value clears
			// it. E.g. with "A" active, setting "B" does nothing and setting "" clears.
			set{ if (value.Length > 0 && activeMissionName.Length > 0 && activeMissionName != value) return; activeMissionName = value;}
		}

		public byte[] MissionData
		{
			// While a mission is loaded its props are serialized fresh; otherwise the stored bytes
			// are returned.
			get {return Instance.Mission != null ? Instance.Mission.GetProp ().Serialize () : activeMissionData;}
			set {activeMissionData = value;}
		}

		public Mission Mission {get {return activeMission;}}

		public MissionInfo missionInfo;

		public void Init()
		{
			
			SelectMission();

		}

		private void SelectMission()
		{
			if (Mission != null)
				return;

			// A remembered name with no instance is reloaded from saved data, and the name is
			// cleared if that fails.
			if (activeMission != null || !string.IsNullOrEmpty (activeMissionName)) {
				if (activeMission != null)
					return;

				if (!Load(activeMissionName, false))
					activeMissionName = string.Empty;
				return;
			}
				

			// E.g. a mission ended at T unlocks new selection after T + 3 × GM.OneDay. The gap is
			// bypassed until both Tutorial and BuyFirstCar are recorded.
			float lastTime = LastMissionTime + minCooldown * GM.OneDay;
			if ((lastTime < Profile.time)  || !completedMissions.ContainsKey("Tutorial") || !completedMissions.ContainsKey ("BuyFirstCar")) {
				if (GM.Instance.gameController.ActiveMode != GameController.Mode.GARAGE)
					return;
				if (activeMissionName.Length == 0) {
					string[] lst = "common.mission.missions".i18n ().Split (',');
					List<string> candidates = new List<string> ();

					// Candidates keep the order of the localized list, and an unplayed Tutorial or
					// BuyFirstCar loads immediately.
					foreach (string missionName in lst) {
						if (!completedMissions.ContainsKey (missionName)) {
							// always try to select the tutorial first
							if (missionName == "Tutorial" || missionName == "BuyFirstCar") {
								Load (missionName);
								triggeredMissions++;
								return;
							} else if (ValidateMission (missionName))
								candidates.Add (missionName);
						}
					}
					if (candidates.Count > 0) {
						// select the first candidate with the highest frequency value
						string selected = string.Empty;
						int freq = 0;
						foreach (string can in candidates) {
							int fr = int.Parse (string.Format ("mission.{0}.frequency", can).i18n ());
							// Only a strictly higher frequency replaces the choice, so ties go to
							// the earlier candidate and a frequency of 0 or less is never picked.
							if (fr > freq) {
								freq = fr;
								selected = can;
							}
						}
						if (!string.IsNullOrEmpty (selected)) {
							Load (selected);
							triggeredMissions++;
							return;
						}
					}
						
					else {
						// no new mission available, pick a repeatable one
						Dictionary<string, Mission.SaveData > repeatable = new Dictionary<string, Mission.SaveData>();
						foreach (string mission in lst) {
							if (completedMissions.ContainsKey (mission)) {
								Mission.SaveData data = completedMissions [mission];
								float coolDown = float.Parse (string.Format ("mission.{0}.cooldown", mission).i18n ());
								// A cooldown of -1 makes a mission non-repeatable. Otherwise
								// cooldown × GM.OneDay must have passed since its last end.
								if ((coolDown == -1) || (coolDown * GM.OneDay + data.lastEnd) > Profile.time)
									continue;

								if (ValidateMission (mission))
									repeatable.Add (mission, data);
							}
						}
						if (repeatable.Count > 0) {
							string selected = string.Empty;
							int rate = int.MaxValue;
							foreach(KeyValuePair<string, Mission.SaveData> rep in repeatable)
							{
								int total = rep.Value.successes + rep.Value.fails + rep.Value.timeouts + rep.Value.skips;
								int per = int.Parse (string.Format ("mission.{0}.frequency", rep.Key).i18n ());
								// Prefers the fewest plays per frequency, using integer division.
								// Example: 5 plays at frequency 2 gives 2, and 3 plays at
								// frequency 3 gives 1, so the second wins.
								if ((total / per) < rate) {
									rate = (total / per);
									selected = rep.Key;
								}
							}
							if (!string.IsNullOrEmpty (selected)) {
								Load (selected);
								triggeredMissions++;
								return;
							}
						}
					}
				}
			}

		}

		/// <summary>
		/// Checks the limitations of the specified mission.
		/// </summary>
		/// <param name="mission">Mission name.</param>
		private bool ValidateMission(string mission)
		{
			// Each rule is "field:value". Only the listed track names are checked for being
			// locked. Skill maps amateur/pro/revhead to 2/3/4 and anything else to 1, e.g.
			// "skill:pro" needs a skill of at least 3.
			if (I18n.Instance.ContainsKey (string.Format ("mission.{0}.limitations", mission))) {
				string[] limitations = string.Format ("mission.{0}.limitations", mission).i18n().Split (new char[] { ',' });
				foreach (string limit in limitations)
				{
					string[] rule = limit.Split(':');
					if (rule.Length == 2)
					{
						string field = rule[0];
						string value = rule[1];
						switch (field)
						{
							case "track":
								switch (value)
								{
								case "Redland":
								case "Imalona":
								case "Gutta":
								case "Yanagin":
                                case "MountYanagin":
								case "DoogaMine":
								case "BoodjaLake400":
								case "BoodjaLake800":
								case "BoodjaLake1600":
								case "BulletRun":
									if (RaceManager.Instance.IsLocked(value))
										return false;
									break;
								}
							break;
							case "skill":
								int skillVal = 1;
								switch (value)
								{
								case "amateur":
									skillVal = 2;
									break;
								case "pro":
									skillVal = 3;
									break;
								case "revhead":
									skillVal = 4;
									break;
								}
								if ((int)Profile.Instance.skill < skillVal)
									return false;
								break;
						}
					}
				}
			}
			return true;
		}

		public void InitMission()
		{			
			if (activeMission != null)
			{
				activeMission.Init();
				GM.Instance.Event(GameEventType.UI, "mission_updated", string.Empty, 1f);
			}
		}

		public void CompleteMission(string mission, Mission.Result result)
		{
			// Creates the history on first completion. lastBegin comes from the active mission, so
			// one must be loaded.
			Mission.SaveData sd = completedMissions.ContainsKey (mission) ? completedMissions [mission] : new Mission.SaveData ();
			sd.lastResult = result;
			sd.lastEnd = Profile.time;
			sd.lastBegin = activeMission.StartTime;
			// Success adds a race point and every other result removes one. Points change only
			// when the active mission is exactly RaceMission, not a subclass.
			int addPoint = -1;
			switch (result) {
			case Mission.Result.COMPLETED:
				sd.successes++;
				addPoint = 1;
				break;
			case Mission.Result.FAILED:
				sd.fails++;
				break;
			case Mission.Result.SKIPPED:
				sd.skips++;
				break;
			case Mission.Result.TIMEOUT:
				sd.timeouts++;
				break;
			}
			completedMissions [mission] = sd;
			if (activeMission != null && this.activeMission.GetType () == typeof(RaceMission))
				raceMissionPoints += addPoint;

			// Opens the mission info panel if none is registered, then lowers the car lift.
			if (missionInfo == null)
				GM.Instance.Event (GameEventType.UI, "Show", "MissionInfo");
			GM.Instance.Event(GameEventType.UI, "carlift_down", string.Empty);
			LastMissionTime = Profile.time;

		}

		public void RemoveMission()
		{			
			if (activeMission != null)
				GameObject.Destroy (activeMission.gameObject);
			// The state is cleared and saved before Init so the next selection starts from an
			// empty slot.
			activeMission = null;
			activeMissionName = string.Empty;
			activeMissionData = null;
			Profile.Instance.Save ();

			GM.Instance.Event (GameEventType.UI, "mission_updated", string.Empty, 1f);
			Init ();
			InitMission();
		}

		public bool Load(string name, bool fromZero=true)
		{

			if (name != null && name.Length > 0)
			{
				Mission mission = null;

				Mission[] missions = GameObject.FindObjectsOfType<Mission> ();
				// The first Mission found is destroyed unless it is both the named and the active
				// one, so a fresh instance replaces it.
				if (missions != null && missions.Length > 0 && Application.isPlaying) {
					mission = missions [0];
					if (mission != null) {
						if (mission.name != name || mission != activeMission)
							GameObject.Destroy (mission.gameObject);
					}
				}
				string str = string.Format ("{0}/{1}", missionPrefabPath, name);
				GameObject go = null;
				try {
					go = GameObject.Instantiate (Resources.Load<GameObject> (str));
                    if (go == null)
                    {
                        activeMission = null;
                        activeMissionName = string.Empty;
                        return false;
                    }

                    // The object is named before SetProp because SetProp rejects data whose saved
                    // name differs.
                    go.name = name;
					mission = go.GetComponent<Mission>();
					if (mission == null)
					{
						GameObject.Destroy(go);
						activeMission = null;
						activeMissionName = string.Empty;
						return false;
					}

					// fromZero discards saved bytes; otherwise they restore progress, and any
					// mismatch or exception destroys the new object and clears the active mission.
					if (fromZero)
						activeMissionData = null;
					
					if (activeMissionData != null && activeMissionData.Length > 0 && !fromZero) {
						try {
							VProp prop = new VProp();
							prop.Deserialize (activeMissionData);
							if (!mission.SetProp (prop)) {
								GameObject.Destroy (go);
								activeMission = null;
								activeMissionName = string.Empty;
								return false;
							}
						} catch (Exception) {
							GameObject.Destroy (go);
							activeMission = null;
							activeMissionName = string.Empty;
							return false;
						}
					}
					activeMission = mission;
					activeMissionName = mission.name;
				}
				catch (Exception) {
					this.activeMission = null;
					activeMissionName = string.Empty;
					return false;
				}
				return true;
			}
			return false;
		}


		public static bool ActiveMissionTypeIs(Type type)
		{
			if (Instance.Mission == null)
				return false;
			
			// Matches the exact runtime type only, so subclasses of type do not count.
			return type == Instance.Mission.GetType();
		}
	}
}
