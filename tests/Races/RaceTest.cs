using System.Collections.Generic;
using JALVIVIK.DirtyRace;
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
			GM.OnRaceEvent += RecordRace;
			GM.OnUIEvent += RecordUI;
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
			// Send what this test left queued (countdowns, delayed stops) with no race left to
			// hear it, so it does not reach the next test.
			for (int i = 0; i < 10; i++) GM.Instance.Update(1f);
		}
	}
}
