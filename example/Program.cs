// The start. In the game the engine loads the first scene, which holds the boot object with Main, and
// runs its player loop; this program does that host's part and no more: it creates the boot object,
// lets the stand-in engine run for the seconds given on the command line (default 600), and prints
// what GM reports: its game time and clock every ten seconds, and the GAME events raised meanwhile.
using System;
using System.Globalization;
using JALVIVIK.DirtyRace;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 600f;
		GM.OnGameEvent += (name, data) =>
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0,9:F2}s  GAME {1} {2}", GM.Instance.Time, name, data));

		new GameObject("Main").AddComponent<JALVIVIK.DirtyRace.Main>();

		for (float run = 0f; run < seconds && !Application.quitRequested; run += 10f)
		{
			EngineLoop.Run(Math.Min(10f, seconds - run));
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0,9:F2}s  clock {1:F2}", GM.Instance.Time, GM.Instance.Clock));
		}
		return 0;
	}
}
