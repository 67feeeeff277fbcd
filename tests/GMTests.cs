/*
 * Checks GM through its public calls on the fresh engine that EngineTest sets up. Handlers on the
 * static OnGameEvent or OnRaceEvent log each call into received as name and data joined by a
 * space, and the asserts compare that list. gm.Update advances game time by the seconds given and
 * sends the queued events that have fallen due.
 */
using System.Collections.Generic;
using JALVIVIK.DirtyRace;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>GM: event dispatch, the clock and its events, the UI registry.</summary>
	public class GMTests : EngineTest
	{
		readonly List<string> received = new List<string>();
		readonly GM gm = GM.Instance;

		void Record(string name, string data)
		{
			received.Add(name + " " + data);
		}

		/// <summary>
		/// The events are static, so a handler left attached would keep writing into this
		/// instance's list during later tests.
		/// </summary>
		public override void Dispose()
		{
			GM.OnGameEvent -= Record;
			GM.OnRaceEvent -= Record;
			base.Dispose();
		}

		[Fact]
		public void EventsGoToTheirTypesHandlersAtOnceOrWhenDue()
		{
			GM.OnRaceEvent += Record;
			gm.Event(GameEventType.RACE, "now", "a");
			gm.Event(GameEventType.GAME, "game only", "b");
			Assert.Equal(new[] { "now a" }, received);

			// With a delay of 0.5, the event is still pending after an update of 0.4. The next
			// update of 0.2 brings the total to 0.6, and the event is sent.
			gm.Event(GameEventType.RACE, "later", "c", 0.5f);
			gm.Update(0.4f);
			Assert.DoesNotContain("later c", received);
			gm.Update(0.2f);
			Assert.Contains("later c", received);
		}

		[Fact]
		public void EventsRaisedWhileDispatchingAreSentToo()
		{
			// Record is attached before chain, so each event is logged before chain reacts to it,
			// which gives the order asserted below.
			GM.OnRaceEvent += Record;
			GM.GameEvent chain = (name, data) =>
			{
				if (name == "first") gm.Event(GameEventType.RACE, "second", "now");
				if (name == "second") gm.Event(GameEventType.RACE, "third", "next tick", 0.01f);
			};
			GM.OnRaceEvent += chain;
			try
			{
				// "first" falls due within the 0.02 update, and "second", raised without a delay
				// while "first" is dispatched, goes out in the same update. "third", delayed 0.01,
				// waits for the following update.
				gm.Event(GameEventType.RACE, "first", "queued", 0.01f);
				gm.Update(0.02f);
				Assert.Equal(new[] { "first queued", "second now" }, received);
				gm.Update(0.02f);
				Assert.Equal("third next tick", received[2]);
			}
			finally
			{
				GM.OnRaceEvent -= chain;
			}
		}

		[Fact]
		public void ClockRaisesHourAndPhaseEventsAndStopsOutsideTheGame()
		{
			gm.Start();
			GM.OnGameEvent += Record;
			// Time 0 is 08:00, so ten hours less 0.01 is 17:59.99 and the 0.02 update crosses into
			// hour 18.
			Profile.time = 10 * GM.OneHour - 0.01f;

			gm.Update(0.02f);
			Assert.Equal(18, (int)gm.Clock);
			Assert.Contains("Time 18", received);
			Assert.Contains("TimeOfDay SUNSET", received);

			gm.StopTime();
			float stopped = Profile.time;
			gm.Update(1f);
			Assert.Equal(stopped, Profile.time);

			gm.Event(GameEventType.GAME, "ChangeGameMode", GameController.Mode.GARAGE.ToString());
			gm.Update(1f);
			Assert.Equal(stopped + 1f, Profile.time);
		}

		[Fact]
		public void RegistryMatchesNamesWithoutCaseAndForgetsDestroyedObjects()
		{
			GameObject prefab = new GameObject("PlayerInfo");
			Resources.AddAsset("Prefabs/UI/PlayerInfo", prefab);

			GameObject window = gm.ShowWindow("Playerinfo");
			Assert.NotNull(window);
			Assert.True(window.activeSelf);
			Assert.Same(window, gm.GetUI("PLAYERINFO"));
			Assert.Equal("Playerinfo", gm.GetCurrentWindowName());

			// Destroy is deferred, as in Unity, so the engine step comes before the registry is
			// checked for the window.
			Object.Destroy(window);
			EngineLoop.Step(0.02f);
			Assert.Null(gm.GetUI("PlayerInfo"));
			Assert.Null(gm.GetCurrentWindowName());
			Assert.NotSame(window, gm.ShowWindow("PlayerInfo"));
		}
	}
}
