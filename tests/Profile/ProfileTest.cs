using System;
using System.IO;

namespace Tests.Profiles
{
	/// <summary>A test whose program may be run a second time on the saves of the first.</summary>
	public abstract class ProfileTest : EngineTest
	{
		protected const string StoreFile = "PreviewLabs.PlayerPrefs.dat";

		/// <summary>A later run of the program: a fresh folder holding the file the first run saved.</summary>
		protected void NextRun(string file = StoreFile)
		{
			string next = Path.Combine(dataPath, "next" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(next);
			File.Copy(Path.Combine(dataPath, file), Path.Combine(next, StoreFile));
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", next);
		}
	}
}
