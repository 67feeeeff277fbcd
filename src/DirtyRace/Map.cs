/*
 * Drives the world map screen. On enable it shows each place as unknown, locked or available,
 * using Profile discovery and RaceManager lock state, then opens on the Noordu map and marks the
 * current mission. UI events switch between the three sub-maps, start a track or the backyard, or
 * close the map, and the menu button also closes it. Closing destroys the map object, which
 * removes its event handlers through OnDisable.
 */
using UnityEngine;
using JALVIVIK.Vehicle;
using JALVIVIK.DirtyRace;

namespace JALVIVIK.DirtyRace {
	/// <summary>
	/// Every map of places which are currently existing in the game
	/// </summary>
	public class Map : MonoBehaviour {
		public GameObject noorduMap;
		public GameObject yanaginMap;
		public GameObject doogaMap;

		public GameObject backyardUnknown;
		public GameObject backyardIcon;

		public GameObject imalonaUnknown;
		public GameObject imalonaIcon;
		public GameObject imalonaLocked;

		public GameObject yanaginForestUnknown;
		public GameObject yanaginForestIcon;
		public GameObject yanaginForestLocked;

		public GameObject mountYanaginUnknown;
		public GameObject mountYanaginIcon;
		public GameObject mountYanaginLocked;

		public GameObject boodjaLakeUnknown;
		public GameObject boodjaLakeIcon;

		public GameObject doogaMineUnknown;
		public GameObject doogaMineIcon;
		public GameObject doogaMineLocked;

		public GameObject guttaUnknown;
		public GameObject guttaIcon;
		public GameObject guttaLocked;

		public GameObject[] RedlandMissions;
		public GameObject[] DoogaMissions;
		public GameObject[] YanaginMissions;

		/// <summary>
		/// Holds "Redland", "Yanagin" or "Dooga". The Noordu map is tracked as "Redland", which is
		/// the name MarkMissions and EnablePoi expect.
		/// </summary>
		private string activeMapName;

		private void OnEnable() {
			GM.OnUIEvent += ProcessUIEvent;
			GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
			UpdateTrack("Imalona", imalonaUnknown, imalonaIcon, "Imalona", imalonaLocked);
			UpdateTrack("Gutta", guttaUnknown, guttaIcon, "Gutta", guttaLocked);
			UpdateTrack("Yanagin", yanaginForestUnknown, yanaginForestIcon, "Yanagin", yanaginForestLocked);
			UpdateTrack("MountYanagin", mountYanaginUnknown, mountYanaginIcon, "MountYanagin", mountYanaginLocked);
			// Boodja Lake has no lock state, so it goes through UpdatePlace instead of
			// UpdateTrack.
			UpdatePlace("BoodjaLake", boodjaLakeUnknown, boodjaLakeIcon);
			UpdateTrack("DoogaMine", doogaMineUnknown, doogaMineIcon, "DoogaMine", doogaMineLocked);

			// Init map
			noorduMap.SetActive(true);
			yanaginMap.SetActive(false);
			doogaMap.SetActive(false);
			
			// Disable newspaper
			GM.Instance.Event(GameEventType.UI, "hide_notepad", string.Empty);
			
			// Must be set before MarkMissions, which uses it to pick the POI array.
			activeMapName = "Redland";
			MarkMissions();
		}

		private void OnDisable() {
			GM.OnUIEvent -= ProcessUIEvent;
			GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
		}

		/// <summary>
		/// Process incoming UI events
		/// </summary>
		/// <param name="eventName"></param>
		/// <param name="data"></param>
		public void ProcessUIEvent(string eventName, string data) {
			switch (eventName) {
				// While the player is busy, a fail sound plays and the map stays open.
				case "Backyard":
					if (GM.Instance.Player.Busy) {
						AudioManager.Instance.PlaySound("sfx.ui.fail");
						return;
                    }
					CloseMap(true);
					ParkingManager.Instance.RemoveCar(GM.Instance.Player.car.name);
					GM.Instance.Event(GameEventType.UI, "Race", string.Empty);
					break;
				
				case "Go":
					if (GM.Instance.Player.Busy) {
						AudioManager.Instance.PlaySound("sfx.ui.fail");
						return;
                    }
					CloseMap(true);
					// data is the track id; if loading fails, a message is shown, but the map is
					// already destroyed.
					if (!RaceManager.Instance.LoadTrack(data)) {
						GM.Instance.Message("message.cannot_load_track");
					}
					break;

				case "Hide":
					if (data == "Map") {
						CloseMap();
					}
					break;
				
				case "ChangeMap":
					// Needs all three maps to be assigned. An unknown data value leaves the
					// current map showing but still re-marks missions.
					if (noorduMap != null && yanaginMap != null && doogaMap != null) {
						switch (data) {
							case "Yanagin":
								yanaginMap.SetActive(true);
								noorduMap.SetActive(false);
								doogaMap.SetActive(false);
								activeMapName = "Yanagin";
								break;

							case "Noordu":
								noorduMap.SetActive(true);
								yanaginMap.SetActive(false);
								doogaMap.SetActive(false);
								activeMapName = "Redland";
								break;

							case "Boodja":
								doogaMap.SetActive(true);
								noorduMap.SetActive(false);
								yanaginMap.SetActive(false);
								activeMapName = "Dooga";
								break;
						}
						MarkMissions();
					}
					break;
			}
		}

		/// <summary>
		/// Update track (Unknown/Map/Locked)
		/// </summary>
		/// <param name="unknown"></param>
		/// <param name="icon"></param>
		private void UpdateTrack(string place, GameObject unknown, GameObject icon, string trackid = null, GameObject locked = null) {
			// An undiscovered place shows only its unknown marker. A discovered place with both
			// locked and trackid shows either the lock or the icon, depending on
			// RaceManager.IsLocked; otherwise it shows the icon.
			if (!Profile.Instance.IsDiscovered(place)) {
				unknown.SetActive(true);
				if (locked != null) locked.SetActive(false);
				icon.SetActive(false);
			}
			else {
				unknown.SetActive(false);
				if (locked != null && trackid != null) {
					bool islocked = RaceManager.Instance.IsLocked(trackid);
					locked.SetActive(islocked);
					icon.SetActive(!islocked);
				}
				else {
					// locked is only used for race tracks, everywhere else will not fail
					icon.SetActive(true); // race tracks continue here if they are not locked
				}
			}
		}

		/// <summary>
		/// Update boodja lake state (Unknown/Map)
		/// </summary>
		/// <param name="unknown"></param>
		/// <param name="icon"></param>
		private void UpdatePlace(string place, GameObject unknown, GameObject icon) {
			if (!Profile.Instance.IsDiscovered(place)) {
				unknown.SetActive(true);
				icon.SetActive(false);
			}
			else {
				unknown.SetActive(false);
				icon.SetActive(true);
			}
		}

		/// <summary>
		/// Hides every POI and then maps the mission place to a map, with Redland as the default.
		/// If that map is not the one shown, it enables the POI named after the target map; for
		/// example, "DoogaMine" seen from Redland enables Redland's "Dooga" POI. On the same map it
		/// enables the POI named after the place.
		/// </summary>
		private void MarkMissions() {
			DisableMissions();

			// find the map place
			Mission mission = MissionControl.Instance.Mission;
			if (mission == null) {
				return;
            }
			string missionPlace = mission.GetMapPlace();
			if (missionPlace != null) {
				// if mission place exists - enable the POI for it
				
				if (mission != null && !string.IsNullOrEmpty(missionPlace)) {
					// find the map
					string whereMap = "Redland";
					switch (missionPlace) {
						case "YanaginForest":
						case "Yanagin":
						case "MountYanagin":
							whereMap = "Yanagin";
							break;

						case "Boodja":
						case "BoodjaLake400":
						case "BoodjaLake800":
						case "BoodjaLake1600":
						case "BulletRun":
						case "DoogaMine":
							whereMap = "Dooga";
							break;
					}
					
					switch (activeMapName) {
						case "Redland":
							if (whereMap == "Yanagin") {
								EnablePoi("Redland", "Yanagin");
							}
							else if (whereMap == "Dooga") {
								EnablePoi("Redland", "Dooga");
							}
							else {
								// mission is in the same map, could be any PORI
								EnablePoi("Redland", missionPlace);
							}
							break;

						case "Yanagin":
							if (whereMap == "Redland") {
								EnablePoi("Yanagin", "Redland");
							}
							else if (whereMap == "Dooga") {
								EnablePoi("Yanagin", "Dooga");
							}
							else {
								// mission is in the same map, could be any PORI
								EnablePoi("Yanagin", missionPlace);
							}
							break;

						case "Dooga":
							if (whereMap == "Yanagin") {
								EnablePoi("Dooga", "Yanagin");
							}
							else if (whereMap == "Redland") {
								EnablePoi("Dooga", "Redland");
							}
							else {
								// mission is in the same map, could be any PORI
								EnablePoi("Dooga", missionPlace);
							}
							break;
                    }
				}
			}
		}

		/// <summary>
		/// Close map
		/// </summary>
		private void CloseMap(bool removeCar = false) {
			if (removeCar && GM.Instance.Player.car != null) {
				ParkingManager.Instance.RemoveCar(GM.Instance.Player.car.name);
			}
			// Destroys the whole map object; its OnDisable then removes the UI and menu handlers.
			GameObject.Destroy(gameObject);
        }

		#region Menu events

		private void OnMenuButtonDown() {
			CloseMap();
		}

		#endregion

		#region Helpers

		private void DisableMissions() {
			foreach (GameObject mission in RedlandMissions) {
				mission.SetActive(false);
			}
			foreach (GameObject mission in YanaginMissions) {
				mission.SetActive(false);
			}
			foreach (GameObject mission in DoogaMissions) {
				mission.SetActive(false);
			}
		}

		private void EnablePoi(string map, string name) {
			switch (map) {
				case "Redland":
					EnablePoiOnMap(RedlandMissions, name);
					break;

				case "Yanagin":
					EnablePoiOnMap(YanaginMissions, name);
					break;

				case "Dooga":
					EnablePoiOnMap(DoogaMissions, name);
					break;
            }
        }

		/// <summary>
		/// Enables every POI whose GameObject name equals the given name; if none match, nothing is
		/// shown.
		/// </summary>
		private void EnablePoiOnMap(GameObject[] pois, string name) {
			foreach (GameObject poi in pois) {
				if (poi.name == name) {
					poi.SetActive(true);
                }
            }
		}

		#endregion
    }
}
