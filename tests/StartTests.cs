using System.Collections.Generic;
using JALVIVIK.DirtyRace;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>The boot object with Main, driven by the engine loop, runs GM.</summary>
	public class StartTests : EngineTest
	{
		[Fact]
		public void MainStartsGmAndEachFixedStepAdvancesGameTimeAndClock()
		{
			List<string> events = new List<string>();
			GM.GameEvent handler = (name, data) => events.Add(name + " " + data);
			GM.OnGameEvent += handler;
			try
			{
				float gameTime = GM.Instance.Time;
				// One second short of the hour, so the 3 s run crosses it and raises "Time 9".
				Profile.time = GM.OneHour - 1f;

				new GameObject("Main").AddComponent<Main>();
				EngineLoop.Run(3f);

				Assert.InRange(GM.Instance.Time - gameTime, 2.9f, 3.05f);
				Assert.InRange(GM.Instance.Clock, 9.01f, 9.02f);
				Assert.Contains("Time 9", events);
			}
			finally
			{
				// OnGameEvent is static, so the handler is removed even on failure or it would
				// fire in later tests.
				GM.OnGameEvent -= handler;
			}
		}
	}
}
