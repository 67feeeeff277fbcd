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
			ForgetDestroyedHandlers();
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
		static readonly FieldInfo MissionOfState = typeof(MissionState).GetField("mission", BindingFlags.Instance | BindingFlags.NonPublic);

		/// <summary>
		/// Scripts of earlier tests that subscribed to the game's static events and were destroyed
		/// without unsubscribing (or a mission's state, left subscribed when its mission was
		/// destroyed mid-state) would still answer this test's events: they are taken off.
		/// </summary>
		static void ForgetDestroyedHandlers()
		{
			foreach (Type type in typeof(GM).Assembly.GetTypes())
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (!typeof(Delegate).IsAssignableFrom(field.FieldType) || field.FieldType.ContainsGenericParameters) continue;
					Delegate handlers = (Delegate)field.GetValue(null);
					if (handlers == null) continue;
					foreach (Delegate d in handlers.GetInvocationList())
					{
						UnityEngine.Object owner = d.Target as UnityEngine.Object;
						if (d.Target is MissionState) owner = (UnityEngine.Object)MissionOfState.GetValue(d.Target);
						if (!ReferenceEquals(owner, null) && owner == null) handlers = Delegate.Remove(handlers, d);
					}
					field.SetValue(null, handlers);
				}
			}
		}

		public virtual void Dispose()
		{
			EngineLoop.Reset();
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
			if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
		}
	}
}
