/*
 * Tests Profile.Save and LoadProfile through the PreviewLabs store file and the profile's
 * SaveManager. Most tests save, start a fresh run on a copy of that file with NextRun, load slot 1
 * and compare each field. Other tests write records with SaveManager directly to check older
 * versions, missing entries, other cultures, the version backup, and the wipe of unknown builds.
 */
using System.Globalization;
using System.Threading;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using Xunit;
using PlayerPrefs = PreviewLabs.PlayerPrefs;
using Profile = JALVIVIK.DirtyRace.Profile;

namespace Tests.Profiles
{
	/// <summary>Profile.Save and LoadProfile over SaveManager and the PreviewLabs store file.</summary>
	public class SaveLoadTests : ProfileTest
	{
		readonly Profile profile = Profile.Instance;

		/// <summary>
		/// The result's key comes out as "Sam.Redland.TimeLap": driver, track and race joined with
		/// dots.
		/// </summary>
		static RaceResult TimeLap(string driver, int position)
		{
			return new RaceResult { driver = driver, trackID = "Redland", race = "TimeLap", mode = Race.Mode.TIME, time = 62.5f, position = position };
		}

		[Fact]
		public void ALaterRunLoadsTheProfileAsSaved()
		{
			profile.CreateProfile(1);
			profile.Name = "Sam";
			Profile.gender = Gender.Female;
			Profile.balance = 1234.5f;
			profile.racepoints = 12;
			profile.mechanicpoints = 30;
			Profile.gold = 2;
			Profile.bronze = 3;
			Profile.time = 4500f;
			MissionControl.Instance.LastMissionTime = 7777f;
			profile.AddCar("pickup");
			profile.AddCar("coupe");
			AudioManager.Instance.Volume = 0.6f;
			Profile.UseHShift = true;
			MissionControl.Instance.completedMissions["Tutorial"] = new Mission.SaveData(1, 0, 0, 0, 10.5f, 80f, Mission.Result.COMPLETED);
			RaceResult result = TimeLap("Sam", 2);
			profile.bestResults[result.Key] = result;
			profile.Save();

			NextRun();
			MissionControl.Instance.LastMissionTime = 0f;   // as a new run's mission controller holds
			profile.LoadProfile(1);

			Assert.Equal(("Sam", Gender.Female, 1234.5f, 12, 30), (profile.Name, Profile.gender, Profile.balance, profile.racepoints, profile.mechanicpoints));
			// Silver is never set, so the test expects it to load as 0.
			Assert.Equal((2, 0, 3, 4500f, 7777f), (Profile.gold, Profile.silver, Profile.bronze, Profile.time, MissionControl.Instance.LastMissionTime));
			Assert.Equal(new[] { "pickup", "coupe" }, profile.CarList);
			Assert.Equal((0.6f, true), (AudioManager.Instance.Volume, Profile.UseHShift));
			Mission.SaveData tutorial = MissionControl.Instance.completedMissions["Tutorial"];
			Assert.Equal((1, 10.5f, 80f, Mission.Result.COMPLETED), (tutorial.successes, tutorial.lastBegin, tutorial.lastEnd, tutorial.lastResult));
			RaceResult loaded = profile.bestResults["Sam.Redland.TimeLap"];
			Assert.Equal((2, 62.5f, Race.Mode.TIME), (loaded.position, loaded.time, loaded.mode));
		}

		[Fact]
		public void ARecordMissingARaceResultOrTheJoystickGammaLoadsTheRest()
		{
			profile.CreateProfile(1);
			profile.Name = "Sam";
			Profile.KeyboardGamma = 0.3f;
			MissionControl.Instance.completedMissions["Tutorial"] = new Mission.SaveData(0, 0, 1, 0, 0f, 0f, Mission.Result.SKIPPED);
			RaceResult result = TimeLap("Sam", 1);
			profile.bestResults[result.Key] = result;
			profile.Save();
			// With the result's record and the joystick gamma removed from the store, loading must
			// keep going rather than stop at the first missing entry.
			PlayerPrefs.DeleteKey("p1." + result.Key);
			PlayerPrefs.DeleteKey("p1.joystick_steering_gamma");
			profile.LoadProfile(1);

			Assert.Equal(Mission.Result.SKIPPED, MissionControl.Instance.completedMissions["Tutorial"].lastResult);
			Assert.Empty(profile.bestResults);
			// With no joystick gamma of its own, the joystick takes the keyboard gamma of 0.3.
			Assert.Equal(0.3f, Profile.JoystickGamma);
		}

		[Fact]
		public void MissionResultsSavedOnAMachineOfAnotherCultureLoadBack()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// German formats 120.25 as "120,25", so this test checks that the saved floats read
			// back as the same numbers.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				profile.CreateProfile(1);
				profile.Name = "Sam";
				MissionControl.Instance.completedMissions["Tutorial"] = new Mission.SaveData(1, 0, 0, 0, 120.25f, 300.5f, Mission.Result.COMPLETED);
				profile.Save();

				NextRun();
				profile.LoadProfile(1);
				Assert.True(MissionControl.Instance.completedMissions.TryGetValue("Tutorial", out Mission.SaveData tutorial));
				Assert.Equal((120.25f, 300.5f, Mission.Result.COMPLETED), (tutorial.lastBegin, tutorial.lastEnd, tutorial.lastResult));
			}
			finally
			{
				// The thread culture is restored even when an assertion fails, so the German
				// setting cannot leak into other tests.
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void ARecordKeepsStringsOfAnyLengthInAnyScript()
		{
			// The record is given 130 Cyrillic letters and 300 Latin ones, past what a single byte
			// could count.
			RaceResult result = TimeLap(new string('Ж', 130), 3);
			result.otherDriver = new string('x', 300);
			VProp record = new VProp();
			record.Deserialize(result.GetProp().Serialize());

			RaceResult back = new RaceResult();
			back.SetProp(record);
			Assert.Equal((result.driver, result.otherDriver, 3), (back.driver, back.otherDriver, back.position));
		}

		[Fact]
		public void AnOlderVersionIsBackedUpAndUpgraded()
		{
			SaveManager store = profile.saveManager;
			// The store is written directly as a version 7 record, holding only a few keys and one
			// race result.
			store.SetInt("p1.version", 7);
			store.SetString("p1.name", "Sam");
			store.SetFloat("p1.balance", 900f);
			store.SetInt("p1.garageCounter", 1);
			RaceResult result = TimeLap("Sam", 2);
			store.SetString("p1.results", result.Key);
			store.SetByteArray("p1." + result.Key, result.GetProp().Serialize());
			store.Save();

			profile.LoadProfile(1);
			// Loading upgrades the stored record to version 8 and keeps its balance.
			Assert.Equal(8, store.GetInt("p1.version"));
			Assert.Equal(900f, Profile.balance);
			// After a second load, the test expects both Tutorial and BuyFirstCar to be marked
			// completed.
			profile.LoadProfile(1);
			Assert.Equal(Mission.Result.COMPLETED, MissionControl.Instance.completedMissions["Tutorial"].lastResult);
			Assert.Equal(Mission.Result.COMPLETED, MissionControl.Instance.completedMissions["BuyFirstCar"].lastResult);

			// The backup file written beside the store still holds version 7, so the upgrade
			// happened after the backup was made.
			NextRun(StoreFile + ".v7");
			Assert.Equal(7, store.GetInt("p1.version"));
		}

		/// <summary>Each of the version 3 to 7 loaders: no joystick gamma of its own takes the keyboard
		/// gamma, and a listed race result without its record does not stop the upgrade.</summary>
		[Theory]
		[InlineData(3)]
		[InlineData(4)]
		[InlineData(5)]
		[InlineData(6)]
		[InlineData(7)]
		public void AnOlderRecordMissingTheJoystickGammaOrARaceResultIsUpgraded(int version)
		{
			SaveManager store = profile.saveManager;
			store.SetInt("p1.version", version);
			store.SetString("p1.name", "Sam");
			store.SetFloat("p1.steering_sensitivity", 0.9f);
			store.SetFloat("p1.steering_gamma", 0.35f);
			// The race result is listed, but its record is never written.
			store.SetString("p1.results", "Sam.Redland.TimeLap");
			store.Save();

			profile.LoadProfile(1);
			// Each loader must move the old steering_gamma of 0.35 to JoystickGamma and reach
			// version 8.
			Assert.Equal((8, 0.35f), (store.GetInt("p1.version"), Profile.JoystickGamma));
		}

		[Fact]
		public void SavesOfA09BuildOrOfAnUnknownVersionAreWiped()
		{
			profile.CreateProfile(1);
			profile.Name = "Sam";
			profile.Save();
			// A save made by the current build passes the build check and stays.
			profile.CheckBuildVersion();
			Assert.True(profile.IsProfileExists(1));

			// A stored build version of "0.9.4" must wipe the profile and remove the build.version
			// key as well.
			PlayerPrefs.SetString("build.version", "0.9.4");
			profile.CheckBuildVersion();
			Assert.False(profile.IsProfileExists(1));
			Assert.False(PlayerPrefs.HasKey("build.version"));

			profile.Name = "Sam";
			profile.Save();
			// Version 9 is above the version 8 the loaders upgrade to, and loading it must remove
			// the profile.
			PlayerPrefs.SetInt("p1.version", 9);
			profile.LoadProfile(1);
			Assert.False(profile.IsProfileExists(1));
		}
	}
}
