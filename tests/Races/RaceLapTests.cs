using System.Linq;
using JALVIVIK.DirtyRace;
using Xunit;

namespace Tests.Races
{
	/// <summary>The lap race with bets (RaceLap).</summary>
	public class RaceLapTests : RaceTest
	{
		RaceLap Started(params string[] rivals)
		{
			RaceLap race = Enter<RaceLap>("Race", r => { r.numberOfLaps = 1; r.limitedRaceNpcList = rivals; });
			GM.Instance.Event(GameEventType.UI, "accept_bet_low");
			Wait(2.9f);
			WaitFor("Start");
			return race;
		}

		[Fact]
		public void PlacesFollowTheFinishAndTheSecondTakesHisShareOfThePot()
		{
			RaceLap race = Started("mick", "bazza", "shazza", "dingo");
			Driver[] rivals = race.drivers.Where(d => d != Player).ToArray();
			// The four rivals race, each in his own car (drivers.<id>.car_race).
			Assert.Equal(new[] { "Jingu_Sprinter", "Magura_GT", "Narnoo_V8", "Walea_Kombi" }, rivals.Select(d => d.car.Model).OrderBy(m => m));
			Cross(race, rivals[0], "Start");
			Lap(race, rivals[0]);
			Cross(race, rivals[1], "Start", "CP1");
			Cross(race, Player, "Start");
			Lap(race, Player);

			Assert.Equal(new[] { 1, 2 }, new[] { rivals[0].result.position, Player.result.position });
			// Five bets of 250: the winner's 1000 is split 62.5 / 37.5 between first and second.
			Assert.Equal(375f, Player.result.money);
			Assert.Equal(new[] { rivals[0], Player, rivals[1] }, race.GetRaceResult().Take(3));
			WaitFor("Stop");
			Assert.Contains("Stop", raceEvents);
		}

		[Fact]
		public void ThePotIsTheBetsOfTheDriversWhoRace()
		{
			// The player has won the rivals' cars but Mick's: they don't race him.
			foreach (string car in new[] { "Jingu_Sprinter", "Magura_GT", "Narnoo_V8" }) Profile.Instance.AddCar(car);
			RaceLap race = Started("mick", "bazza", "shazza", "dingo");
			Assert.Equal(2, race.drivers.Count);
			Cross(race, Player, "Start");
			Lap(race, Player);
			Assert.Equal(1, Player.result.position);
			// Two racers: the winner takes both bets.
			Assert.Equal(500f, Player.result.money);
		}
	}
}
