using System;
using JALVIVIK.DirtyRace;
using UnityEngine;
using Xunit;

namespace Tests.Races
{
	/// <summary>Job 32: results and rewards.</summary>
	public class ResultTests : RaceTest
	{
		[Fact]
		public void UnlockOpensTheListedRacesOnlyForAPlaceAtLeastAsGoodAsRequired()
		{
			RaceManager rm = RaceManager.Instance;
			rm.Unlock("Redland", "Race", 2);
			Assert.True(rm.IsLocked("Gutta"));

			rm.Unlock("Redland", "Race", 1);
			Assert.False(rm.IsLocked("Gutta"));
			RaceResult challenge = Array.Find(rm.GetAvailableRaces(false), r => r.race == "Challenge");
			Assert.Equal(Race.Mode.CHALLENGE, challenge.mode);
			Assert.Equal("Redland", challenge.trackID);
		}
	}
}
