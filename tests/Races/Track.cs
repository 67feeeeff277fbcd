using System;
using System.Collections.Generic;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;

namespace Tests.Races
{
	/// <summary>
	/// The race prefabs a track folder would hold, built as the engine builds them: the race object
	/// with its Race script (Prefabs/Races/&lt;track&gt;/&lt;race&gt;) and the RaceData objects it
	/// loads (Prefabs/Races/&lt;track&gt;/RaceData/&lt;name&gt;). The circuit is a square of side
	/// 100 on the XZ plane, driven (0,0) -> (100,0) -> (100,100) -> (0,100); the checkpoints CP1-CP3
	/// lie midway along three sides and the start line "Start" midway along the first.
	/// </summary>
	public static class Track
	{
		static readonly Vector3[] corners = { V(0, 0), V(100, 0), V(100, 100), V(0, 100) };

		public static readonly string[] Checkpoints = { "CP1", "CP2", "CP3", "Start" };

		static Vector3 V(float x, float z)
		{
			return new Vector3(x, 0f, z);
		}

		static readonly List<string> assets = new List<string>();

		/// <summary>A prefab asset: built inactive so its scripts get no messages, as in the engine.</summary>
		public static GameObject Prefab(string path, Action<GameObject> build)
		{
			GameObject go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
			go.SetActive(false);
			build(go);
			Asset(path, go);
			go.SetActive(true);
			return go;
		}

		/// <summary>An asset supplied for this test only (Forget takes it away).</summary>
		public static void Asset(string path, UnityEngine.Object asset)
		{
			Resources.AddAsset(path, asset);
			assets.Add(path);
		}

		/// <summary>The supplied assets are missing again, as they are from the game's sources.</summary>
		public static void Forget()
		{
			foreach (string path in assets) Resources.AddAsset(path, null);
			assets.Clear();
		}

		static void Points(string path, Vector3[] points, Action<GameObject> each = null)
		{
			Prefab(path, root =>
			{
				for (int i = 0; i < points.Length; i++)
				{
					GameObject p = new GameObject(root.name + i);
					p.transform.SetParent(root.transform);
					p.transform.position = points[i];
					if (each != null) each(p);
				}
			});
		}

		/// <summary>
		/// The RaceData of the track and the race prefab with a T set as a race prefab holds it;
		/// set changes the serialized fields.
		/// </summary>
		public static void Add<T>(string track, string race, Action<T> set = null) where T : Race
		{
			string data = "Prefabs/Races/" + track + "/RaceData/";
			Points(data + "CenterLine", corners);
			Points(data + "Waypoints", corners);
			Points(data + "StartGrid", new[] { V(10, -5), V(10, 5), V(20, -5), V(20, 5), V(30, 0) });
			Points(data + "ParkingGrid", new[] { V(-10, 10), V(-10, 20), V(-10, 30), V(-10, 40), V(-10, 50) });
			int n = 0;
			Points(data + "Checkpoints", new[] { V(100, 50), V(50, 100), V(0, 50), V(50, 0) }, p =>
			{
				p.name = Checkpoints[n++];
				p.AddComponent<BoxCollider>().isTrigger = true;
				p.AddComponent<Checkpoint>().Event = p.name;
			});

			Prefab("Prefabs/Races/" + track + "/" + race, go =>
			{
				T r = go.AddComponent<T>();
				r.folderName = track;
				r.trackType = TrackType.CIRCUIT;
				r.centerLineName = "CenterLine";
				r.waypointsName = "Waypoints";
				r.waypoints2Name = string.Empty;
				r.checkpointsName = "Checkpoints";
				r.startGridName = "StartGrid";
				r.parkingGridName = "ParkingGrid";
				r.objectsName = string.Empty;
				r.minimapName = string.Empty;
				r.prize = string.Empty;
				r.limitedRaceNpcList = new string[0];
				r.numberOfLaps = 2;
				r.countdown = 3;
				if (set != null) set(r);
			});
		}
	}
}
