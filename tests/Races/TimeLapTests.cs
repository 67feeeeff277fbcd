using System.Collections.Immutable;
using System.Reflection;
using JALVIVIK.DirtyRace;
using UnityEngine;
using Xunit;

namespace Tests.Races
{
	/// <summary>Job 27: the time trial (TimeLap) and the drag race with its lamp tree.</summary>
	public class TimeLapTests : RaceTest
	{
		TimeLap Started(string medal)
		{
			TimeLap timeLap = Enter<TimeLap>("TimeLap", r =>
			{
				r.numberOfLaps = 1;
				r.timeLimit1st = 60f;
				r.timeLimit2nd = 70f;
				r.timeLimit3rd = 80f;
			});
			GM.Instance.Event(GameEventType.UI, "accept_" + medal);
			GM.Instance.Event(GameEventType.UI, "accept_bet");
			Wait(2.9f);
			WaitFor("Start");
			return timeLap;
		}

		[Fact]
		public void ALapUnderTheGoldTimeWinsGoldTwiceTheBetAndARacePointForTheRecord()
		{
			TimeLap race = Started("gold");
			Assert.Equal(4000f, Player.Balance);
			Cross(race, Player, "Start");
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
			TimeLap race = Started("silver");
			Cross(race, Player, "Start");
			Wait(75f);
			Lap(race, Player);

			Assert.Equal(0, Player.result.position);
			Assert.Equal(0f, Player.result.money);
			Assert.Equal(0, Player.RacePoints);
		}

		/// <summary>Whether the lamp glows: the emission colour set on the material, which the
		/// stand-in material keeps (the engine would draw it).</summary>
		static bool Lit(Material lamp)
		{
			var colors = (ImmutableDictionary<string, Color>)typeof(Material)
				.GetField("colors", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lamp);
			Color c;
			return colors.TryGetValue("_EmissionColor", out c) && (c.r > 0.1f || c.g > 0.1f);
		}

		[Fact]
		public void TheDragTreeLightsStageAndCountdownLampsThenGreen()
		{
			TimeLap race = Enter<Dragrace>("TimeLap_Drag", r => r.numberOfLaps = 1, "BoodjaLake400");
			GameObject go = new GameObject("XmasTree");
			go.SetActive(false);
			XmasTree tree = go.AddComponent<XmasTree>();
			tree.preStageL = TestCar.Asset<Material>("PreStage");
			tree.stageL = TestCar.Asset<Material>("Stage");
			tree.threeL = TestCar.Asset<Material>("Three");
			tree.twoL = TestCar.Asset<Material>("Two");
			tree.greenL = TestCar.Asset<Material>("Green");
			go.SetActive(true);

			GM.Instance.Event(GameEventType.UI, "accept_gold");
			GM.Instance.Event(GameEventType.UI, "accept_bet");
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
