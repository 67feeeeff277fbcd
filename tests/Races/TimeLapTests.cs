/*
 * Tests time trials and the drag race. Entered loads the track, creates the dialog UI, and adds
 * the race. Started answers Charlie's medal and stake dialogs and waits out the countdown. The
 * medal picked sets both the stake and the time limit the lap must beat. Lap times come from Wait:
 * a lap after Wait(50f) is 50 s. The drag tree test reads whether lamp materials glow through Lit.
 */
using System;
using System.Collections.Immutable;
using System.Reflection;
using JALVIVIK.DirtyRace;
using UnityEngine;
using Xunit;

namespace Tests.Races
{
	/// <summary>The time trial (TimeLap) and the drag race with its lamp tree.</summary>
	public class TimeLapTests : RaceTest
	{
		/// <summary>
		/// Entered replaces this each time, after OnTrack and before AddRace. Tests press and read
		/// buttons through it after Entered.
		/// </summary>
		DialogUi dialogs;

		/// <summary>On the track, with the dialog UI of its scene's HUD, the race T added as the lobby adds it.</summary>
		T Entered<T>(string race, Action<T> set, string track = "Redland") where T : TimeLap
		{
			OnTrack(race, set, track);
			dialogs = new DialogUi();
			return (T)RaceManager.Instance.AddRace(race);
		}

		/// <summary>Entered, the medal picked and the stake accepted in Charlie's dialogs.</summary>
		TimeLap Started(string medal, string stake)
		{
			TimeLap timeLap = Entered<TimeLap>("TimeLap", r =>
			{
				r.numberOfLaps = 1;
				r.timeLimit1st = 60f;
				// Limits of 60, 70 and 80 s for gold, silver and bronze.
				r.timeLimit2nd = 70f;
				r.timeLimit3rd = 80f;
			});
			Assert.Equal(new[] { "Charlie: Pick the medal time you go for: the better the medal, the higher the stake.", "Back", "Bronze", "Silver", "Gold" },
				dialogs.Shown());
			dialogs.Press(medal);
			Assert.Equal(new[] { "Charlie: The stake is $" + stake + ". Beat the time and you get twice that. Ready?", "Back", "Go" }, dialogs.Shown());
			dialogs.Press("Go");
			Wait(2.9f);
			WaitFor("Start");
			return timeLap;
		}

		[Fact]
		public void ALapUnderTheGoldTimeWinsGoldTwiceTheBetAndARacePointForTheRecord()
		{
			// The gold stake of 1000 leaves the balance at 4000 before the lap.
			TimeLap race = Started("Gold", "1000");
			Assert.Equal(4000f, Player.Balance);
			Cross(race, Player, "Start");
			// A 50 s lap is under gold's 60 s. It gives first place, twice the stake (2000), and
			// one race point for the lap record.
			Wait(50f);
			Lap(race, Player);

			Assert.Equal(1, Player.result.position);
			Assert.True(Player.result.finished);
			Assert.Equal(2000f, Player.result.money);
			Assert.Equal(1, Player.RacePoints);
		}

		[Fact]
		public void ALapOverTheMedalTimeLosesTheBet()
		{
			TimeLap race = Started("Silver", "500");
			Cross(race, Player, "Start");
			// 75 s misses silver's 70 s. Although it is under bronze's 80 s, the result is place 0
			// and no money, because silver was the medal picked.
			Wait(75f);
			Lap(race, Player);

			Assert.Equal(0, Player.result.position);
			Assert.Equal(0f, Player.result.money);
			Assert.Equal(0, Player.RacePoints);
		}

		[Fact]
		public void WithoutTheStakeThePlayerSaysSoAndGoesBackToTheLobby()
		{
			// 100 is below the cheapest stake. Nothing is taken, the race is removed, and a Lobby
			// event is raised.
			Player.Balance = 100f;
			Entered<TimeLap>("TimeLap", r => r.numberOfLaps = 1);
			dialogs.Press("Bronze");
			dialogs.Press("Go");
			Assert.Equal(new[] { "Ace: I haven't got the money for that stake.", "Back to the lobby" }, dialogs.Shown());
			dialogs.Press("Back to the lobby");

			Assert.Contains("Lobby", raceEvents);
			Assert.True(RaceManager.Instance.Race == null);
			Assert.Equal(100f, Player.Balance);
		}

		/// <summary>Whether the lamp glows: the emission colour set on the material, which the
		/// stand-in material keeps (the engine would draw it).</summary>
		static bool Lit(Material lamp)
		{
			// Material keeps its colours in a private immutable dictionary named colors, which is
			// read here by reflection.
			var colors = (ImmutableDictionary<string, Color>)typeof(Material)
				.GetField("colors", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lamp);
			Color c;
			// A missing _EmissionColor counts as unlit. A colour counts as lit only when red or
			// green is above 0.1, so blue alone never lights it.
			return colors.TryGetValue("_EmissionColor", out c) && (c.r > 0.1f || c.g > 0.1f);
		}

		[Fact]
		public void TheDragTreeLightsStageAndCountdownLampsThenGreen()
		{
			TimeLap race = Entered<Dragrace>("TimeLap_Drag", r => r.numberOfLaps = 1, "BoodjaLake400");
			GameObject go = new GameObject("XmasTree");
			// Inactive while its lamp materials are set, as Track.Prefab builds prefabs, so the
			// XmasTree has them all when it is activated.
			go.SetActive(false);
			XmasTree tree = go.AddComponent<XmasTree>();
			tree.preStageL = TestCar.Asset<Material>("PreStage");
			tree.stageL = TestCar.Asset<Material>("Stage");
			tree.threeL = TestCar.Asset<Material>("Three");
			tree.twoL = TestCar.Asset<Material>("Two");
			tree.greenL = TestCar.Asset<Material>("Green");
			go.SetActive(true);

			// After the stake is accepted and before the countdown, pre-stage, stage and three are
			// lit while two and green stay dark. Both light by Start.
			dialogs.Press("Gold");
			dialogs.Press("Go");
			Assert.True(Lit(tree.preStageL));
			Assert.True(Lit(tree.stageL));
			Assert.True(Lit(tree.threeL));
			Assert.False(Lit(tree.twoL));
			Assert.False(Lit(tree.greenL));
			Wait(2.9f);
			WaitFor("Start");
			Assert.True(Lit(tree.twoL));
			Assert.True(Lit(tree.greenL));
		}
	}
}
