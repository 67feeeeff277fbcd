using System;
using System.Collections.Generic;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;

namespace Tests.Races
{
	/// <summary>
	/// A new game as GameProfile starts one (profile created, GM reset, profile applied), the boot
	/// object with Main driving GM, and the RACE and UI events raised meanwhile.
	/// </summary>
	public abstract class RaceTest : EngineTest
	{
		protected readonly List<string> raceEvents = new List<string>();
		protected readonly List<string> uiEvents = new List<string>();

		protected static Driver Player { get { return GM.Instance.Player; } }

		protected RaceTest()
		{
			new GameObject("Main").AddComponent<Main>();
			EngineLoop.Step(0f);
			Profile.Instance.CreateProfile(0);
			Profile.Instance.Name = "Ace";
			GM.Instance.StartNewGame();
			Profile.Instance.Apply();
			// The clock of day is no part of the races: it stands still, as in the menus (Dispose
			// starts it again).
			GM.Instance.StopTime();
			GM.OnRaceEvent += RecordRace;
			GM.OnUIEvent += RecordUI;
			// The part prefabs the rivals' cars (drivers.<id>.car_*) are built of.
			TestCar.RegisterPrefabs();
			// The races' HUD windows (what they show is not part of the races).
			foreach (string hud in new[] { "RaceInfo", "TimeLapInfo", "SpeedRaceInfo", "StreetRaceInfo" })
			{
				Track.Prefab("Prefabs/UI/" + hud, go => { });
			}
		}

		/// <summary>
		/// The player's car, bought and driven as in the garage, with the camera on it as the
		/// racing mode sets it (the body's camera mounts are part of the game's body prefab).
		/// </summary>
		protected void GiveCar()
		{
			CarLogic car = TestCar.Build("Ace.TestCar");
			((Body)car.Get("Body", "Root")).cameraMounts = car.transform;
			Player.SetActiveCar(car.name);
			CameraManager.Instance.Car = car;
		}

		/// <summary>
		/// On the track (its scene loaded) with the player's car, the race prefab T (built by
		/// Track.Add, set changing its fields) added as the lobby or drive mode adds it.
		/// </summary>
		protected T Enter<T>(string race, Action<T> set = null, string track = "Redland") where T : Race
		{
			OnTrack(race, set, track);
			return (T)RaceManager.Instance.AddRace(race);
		}

		/// <summary>On the track with the player's car, the race prefab built but not added.</summary>
		protected void OnTrack<T>(string race, Action<T> set = null, string track = "Redland") where T : Race
		{
			RaceManager.Instance.LoadTrack(track);
			EngineLoop.Step(0.02f);
			GiveCar();
			Track.Add(track, race, set);
		}

		/// <summary>
		/// GM's time passing as Main's fixed steps pass it, a frame each 0.1 s (the cars' physics
		/// steps are left out: no solver moves them).
		/// </summary>
		protected static void Wait(float seconds)
		{
			for (int i = 0; i < Mathf.RoundToInt(seconds / 0.1f); i++)
			{
				GM.Instance.Update(0.1f);
				EngineLoop.Step(0f);
			}
		}

		/// <summary>Waits (at most 2 s) until the race event is raised.</summary>
		protected void WaitFor(string raceEvent)
		{
			for (int i = 0; i < 20 && !raceEvents.Contains(raceEvent); i++) Wait(0.1f);
		}

		/// <summary>
		/// The driver's car runs through the named checkpoints of the race: the engine reports the
		/// car's body collider (a child "body", as the game's body prefab has it) entering and
		/// leaving each trigger that is active and enabled.
		/// </summary>
		protected static void Cross(Race race, Driver driver, params string[] checkpoints)
		{
			Transform body = driver.car.transform.Find("body");
			if (body == null)
			{
				body = new GameObject("body").transform;
				body.SetParent(driver.car.transform, false);
				body.gameObject.AddComponent<BoxCollider>();
			}
			foreach (string name in checkpoints)
			{
				GameObject cp = race.transform.Find("Checkpoints/" + name).gameObject;
				if (!cp.activeInHierarchy || !cp.GetComponent<BoxCollider>().enabled) continue;
				cp.SendMessage("OnTriggerEnter", body.GetComponent<Collider>());
				cp.SendMessage("OnTriggerExit", body.GetComponent<Collider>());
			}
		}

		/// <summary>A full lap from the start line: the three checkpoints, then the line.</summary>
		protected static void Lap(Race race, Driver driver)
		{
			Cross(race, driver, "CP1", "CP2", "CP3", "Start");
		}

		void RecordRace(string name, string data)
		{
			raceEvents.Add(string.IsNullOrEmpty(data) ? name : name + " " + data);
		}

		void RecordUI(string name, string data)
		{
			uiEvents.Add(string.IsNullOrEmpty(data) ? name : name + " " + data);
		}

		public override void Dispose()
		{
			GM.OnRaceEvent -= RecordRace;
			GM.OnUIEvent -= RecordUI;
			base.Dispose();
			Track.Forget();
			// Send what this test left queued (countdowns, delayed stops) with no race left to
			// hear it, so it does not reach the next test.
			for (int i = 0; i < 10; i++) GM.Instance.Update(1f);
			GM.Instance.Start();
		}
	}
}
