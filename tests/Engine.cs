using System;
using System.IO;
using System.Reflection;
using JALVIVIK.DirtyRace;
using UnityEngine;
using Xunit;

// The game and the stand-in engine keep their state in statics: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// A fresh engine for each test: no objects, the clock at zero, saves in a folder of its own.
	/// </summary>
	public abstract class EngineTest : IDisposable
	{
		protected readonly string dataPath;

		protected EngineTest()
		{
			dataPath = Path.Combine(Path.GetTempPath(), "dirtyrace-tests", Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);
			EngineLoop.Reset();
			// 08:00 of a new profile's first day, no race running, and nothing left by an earlier
			// test for the next scene or queued with a delay.
			Profile.time = 0f;
			((System.Collections.IList)QueuedEvents.GetValue(GM.Instance)).Clear();
			GM.Instance.travelToGameMode = GameController.Mode.NONE;
			GM.Instance.travelToTrack = string.Empty;
			GM.Instance.travelToCarPosition = string.Empty;
			RaceManager.Instance.Init(GM.Instance.Player);
			// Part serials from 1, as for a new profile.
			JALVIVIK.Vehicle.VFactory.Instance.Reset();
		}

		static readonly FieldInfo QueuedEvents = typeof(GM).GetField("events", BindingFlags.Instance | BindingFlags.NonPublic);
		public virtual void Dispose()
		{
			EngineLoop.Reset();
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
			if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
		}
	}
}
