using System;
using System.Reflection;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using Tests.GarageJobs;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.World
{
	/// <summary>Jobs 24 and 40: one session travels from the Redland garage to a Boodja race track
	/// and back; the game modes of a scene end with it.</summary>
	public class TravelTests : WorldTest
	{
		/// <summary>The loaded scene's game controller with its modes, as the engine builds the scene:
		/// Redland's drive and garage, or Boodja's drive and racing at DoogaMine.</summary>
		static void Loaded(string scene)
		{
			EngineLoop.Step(0.02f);
			Assert.Equal(scene, SceneManager.GetActiveScene().name);
			GameObject root = new GameObject("Game");
			root.SetActive(false);
			new GameObject("Humans").transform.SetParent(root.transform);
			GameController ctrl = root.AddComponent<GameController>();
			ctrl.cams = Scene.AddCams("Race:Chase", "Lobby:Panorama1");
			ctrl.player = Add<PlayerController>(root, "Player");
			ctrl.driveMode = Add<Drive>(root, "Drive");
			if (scene == "Boodja")
			{
				ctrl.raceMode = Add<Racing>(root, "Racing");
				ctrl.raceMode.tracks = new[] { new RaceTracks { ID = "DoogaMine", lobbyCamera = "Lobby" } };
			}
			else
			{
				ctrl.garageMode = Add<JALVIVIK.DirtyRace.Garage>(root, "Garage");
				ctrl.garageMode.mainIcons = Add<MainIcons>(root, "MainIcons");
				ctrl.garageMode.garageMenus = new GameObject("GarageMenus");
				ctrl.garageMode.garageMenus.transform.SetParent(root.transform);
			}
			root.SetActive(true);
			EngineLoop.Step(0.02f);
		}

		/// <summary>T on a child of root placed at (5, 0, 5); a game mode's car position is there.</summary>
		static T Add<T>(GameObject root, string name) where T : MonoBehaviour
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(root.transform);
			go.transform.position = new Vector3(5, 0, 5);
			T script = go.AddComponent<T>();
			if (script is Game game) game.carPosition = go.transform;
			return script;
		}

		[Fact]
		public void AfterGarageTrackAndGarageOneGarageEventSwitchesOnce()
		{
			world.CarInGarage();
			// The body prefab's camera mounts, which the cars loaded in the next scenes take.
			Body body = Resources.Load<GameObject>(VFactory.vcompPrefabPath + "Walea/Body").GetComponent<Body>();
			body.cameraMounts = body.transform;
			Assert.True(world.garage.Active);

			GM.Instance.Event(GameEventType.GAME, "LoadTrack", "DoogaMine");
			Loaded("Boodja");
			Assert.Equal(GameController.Mode.RACE, GM.Instance.gameController.ActiveMode);

			GM.Instance.Event(GameEventType.GAME, "goto_garage");
			Loaded("Redland");
			world.events.Clear();
			GM.Instance.Event(GameEventType.GAME, "Garage");
			Assert.Single(world.events, "ChangeGameMode GARAGE");
			Assert.True(GM.Instance.gameController.garageMode.Active);
			foreach (FieldInfo field in typeof(GM).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
			{
				Delegate handlers = field.GetValue(null) as Delegate;
				if (handlers != null) Assert.DoesNotContain(handlers.GetInvocationList(), d => d.Target is Game && (Game)d.Target == null);
			}
		}
	}
}
