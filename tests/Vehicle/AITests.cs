using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>CarAI drives a rival's car along a race's waypoints and follows the race's
	/// modes.</summary>
	public class AITests : EngineTest
	{
		/// <summary>A stage race on track Redland: a road north, then bending east; its waypoints,
		/// centre line, checkpoints and start grid are its RaceData prefabs.</summary>
		static Race TestRace(float bendSpeed = -1f)
		{
			RaceManager.Instance.LoadTrack("Redland");
			EngineLoop.Step(0.02f);
			// The road runs straight north to z 200, then bends east. WP2, at the bend, takes
			// bendSpeed; the other waypoints get -1.
			Vector3[] road = { new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 100f), new Vector3(0f, 0f, 200f), new Vector3(60f, 0f, 260f), new Vector3(160f, 0f, 280f) };
			string data = "Prefabs/Races/AITest/RaceData/";
			GameObject waypoints = new GameObject("Waypoints");
			GameObject centerLine = new GameObject("CenterLine");
			for (int i = 0; i < road.Length; i++)
			{
				GameObject wp = new GameObject("WP" + i);
				wp.transform.SetParent(waypoints.transform);
				wp.transform.position = road[i];
				wp.AddComponent<AIWaypoint>().speed = i == 2 ? bendSpeed : -1f;
				GameObject mp = new GameObject("MP" + i);
				mp.transform.SetParent(centerLine.transform);
				mp.transform.position = road[i];
			}
			GameObject checkpoints = new GameObject("Checkpoints");
			GameObject finish = new GameObject("Finish");
			finish.transform.SetParent(checkpoints.transform);
			finish.transform.position = road[road.Length - 1];
			finish.AddComponent<Checkpoint>().Event = "finish";
			GameObject grid = new GameObject("StartGrid");
			GameObject slot = new GameObject("Slot1");
			slot.transform.SetParent(grid.transform);
			// The only grid slot: 4 left of the road line, 10 along it.
			slot.transform.position = new Vector3(-4f, 0f, 10f);
			Resources.AddAsset(data + "Waypoints", waypoints);
			Resources.AddAsset(data + "CenterLine", centerLine);
			Resources.AddAsset(data + "Checkpoints", checkpoints);
			Resources.AddAsset(data + "StartGrid", grid);

			// A prefab gets no messages: the race is made inactive, filled in, then supplied.
			GameObject prefab = new GameObject("AITest");
			prefab.SetActive(false);
			Practice race = prefab.AddComponent<Practice>();
			race.folderName = "AITest";
			race.waypointsName = "Waypoints";
			race.centerLineName = "CenterLine";
			race.checkpointsName = "Checkpoints";
			race.startGridName = "StartGrid";
			race.objectsName = "";
			race.trackType = TrackType.STAGE;
			race.trackWidth = 12f;
			race.numberOfLaps = 1;
			Resources.AddAsset("Prefabs/Races/Redland/AITest", prefab);
			prefab.SetActive(true);
			return RaceManager.Instance.AddRace("AITest", false);
		}

		/// <summary>A rival with the test car, put on the race's grid as the race does it.</summary>
		static CarLogic Rival(Race race, string name = "Rival", int position = 1)
		{
			CarLogic car = TestCar.Build(name);
			Driver rival = new Driver(name.ToLower());
			rival.car = car;
			car.Driver = rival;
			// InitDriver puts the car on the grid slot of its position.
			race.InitDriver(position, rival);
			return car;
		}

		[Fact]
		public void RivalFollowsTheRaceEventsAndDrivesTowardTheWaypoints()
		{
			Race race = TestRace();
			CarLogic car = Rival(race);
			Assert.Equal(AIMode.Stop, car.AiMode);
			// Only x and z are compared; the car's height is its own.
			Assert.Equal(new Vector3(-4f, 0f, 10f), new Vector3(car.transform.position.x, 0f, car.transform.position.z));

			// Restart readies the car with the brake locked. 3 s later the motor idles in first,
			// clutch engaged, at half throttle.
			GM.Instance.Event(GameEventType.RACE, "Restart");
			Assert.Equal(AIMode.Ready, car.AiMode);
			Assert.True(car.brakeLock);
			EngineLoop.Run(3f);
			Assert.Equal(MotorState.Idle, car.motor.state);
			Assert.Equal((int)GearBox.Gears.D1, car.Gear);
			Assert.Equal(1f, car.clutch);
			Assert.Equal(0.5f, car.acceleration);

			GM.Instance.Event(GameEventType.RACE, "Start");
			EngineLoop.Run(0.5f);
			Assert.Equal(AIMode.Race, car.AiMode);
			// Start releases the brake and gives full throttle.
			Assert.False(car.brakeLock);
			Assert.Equal(1f, car.acceleration);
			Assert.Equal(0f, car.brake);
			// The aim point is 40 ahead on the road, 4 to the right: 45 * 4 / 40.2 degrees over
			// the 40-degree lock.
			Assert.Equal(45f * 4f / Mathf.Sqrt(40f * 40f + 4f * 4f) / 40f, car.SteerAngle, 3);

			// Cancel stops the car: ignition off, neutral.
			GM.Instance.Event(GameEventType.RACE, "Cancel");
			Assert.Equal(AIMode.Stop, car.AiMode);
			Assert.False(car.Ignition);
			Assert.Equal((int)GearBox.Gears.N, car.gearBox.Gear);
		}

		[Fact]
		public void RivalBrakesForASlowBendAhead()
		{
			Race race = TestRace(40f);
			CarLogic car = Rival(race);
			GM.Instance.Event(GameEventType.RACE, "Start");
			// 50 before the bend waypoint at z 200.
			car.transform.position = new Vector3(0f, 0.5f, 150f);
			for (int i = 0; i < 5; i++)
			{
				// The speed is reset before every step, so braking cannot lower it and the AI sees
				// a steady 30 ahead of a bend limited to 40.
				car.RigidBody.velocity = new Vector3(0f, 0f, 30f);
				EngineLoop.Step(0.02f);
			}
			Assert.Equal(0f, car.acceleration);
			Assert.InRange(car.brake, 0.8f, 0.95f);
		}

		[Fact]
		public void ResetRivalIsNotPutOntoAStoppedCar()
		{
			Race race = TestRace();
			CarLogic car = Rival(race);
			CarLogic other = Rival(race, "Other", 2);
			GM.Instance.Event(GameEventType.RACE, "Start");
			// Stopped on the road line, level with the grid slot at z 10.
			other.transform.position = new Vector3(0f, 0.5f, 10f);
			EngineLoop.Step(0.02f);

			car.isResetPosition = true;
			EngineLoop.Run(0.1f);
			Assert.Equal(AIMode.Race, car.AiMode);
			// The reset must land at least 9.75 (6.5 × 1.5) from the stopped car, and the rival
			// keeps racing.
			Assert.True(Vector3.Distance(car.transform.position, other.transform.position) >= 6.5f * 1.5f);
		}
	}
}
