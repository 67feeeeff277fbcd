using System;
using System.IO;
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
		}

		public virtual void Dispose()
		{
			EngineLoop.Reset();
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
			if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
		}
	}
}
