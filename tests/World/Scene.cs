using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.PostProcessing;

namespace Tests.World
{
	/// <summary>What the game's scenes and prefabs hold for the World tests: the camera sets and the
	/// camera mounts of a car body.</summary>
	static class Scene
	{
		/// <summary>The scene's Cams with one set per "Name:cam,cam" entry; a camera name ending in
		/// '-' is not cycled to. Each camera has a CameraControlCar.</summary>
		public static Cams AddCams(params string[] sets)
		{
			// The profile a camera without post-processing gets (CameraManager.UpdatePostProcessingStack).
			Resources.AddAsset("Prefabs/Post-Processing Profile", ScriptableObject.CreateInstance<PostProcessingProfile>());
			GameObject go = new GameObject("Cams");
			go.SetActive(false);
			Cams cams = go.AddComponent<Cams>();
			cams.CameraSets = new GameObject[sets.Length];
			for (int i = 0; i < sets.Length; i++)
			{
				string[] parts = sets[i].Split(':');
				GameObject set = new GameObject("Set_" + parts[0]);
				foreach (string name in parts[1].Split(','))
				{
					GameObject cam = new GameObject(name.TrimEnd('-'));
					cam.transform.SetParent(set.transform);
					cam.AddComponent<Camera>();
					cam.AddComponent<CameraControlCar>().iteratable = !name.EndsWith("-");
				}
				cams.CameraSets[i] = set;
			}
			go.SetActive(true);
			return cams;
		}

		/// <summary>The body's camera mounts: for each camera name a mount whose Forward marker sits
		/// 2 m up and 6 m behind the car, and its Backward marker 6 m ahead looking back.</summary>
		public static void AddCameraMounts(CarLogic car, params string[] cameras)
		{
			Body body = (Body)car.Get("Body", "Root");
			body.cameraMounts = new GameObject("CameraMounts").transform;
			body.cameraMounts.SetParent(body.transform, false);
			foreach (string name in cameras)
			{
				Transform mount = new GameObject(name).transform;
				mount.SetParent(body.cameraMounts, false);
				Transform forward = new GameObject("Forward").transform;
				forward.SetParent(mount, false);
				forward.localPosition = new Vector3(0, 2, -6);
				Transform backward = new GameObject("Backward").transform;
				backward.SetParent(mount, false);
				backward.localPosition = new Vector3(0, 2, 6);
				backward.localRotation = Quaternion.Euler(0, 180, 0);
			}
		}
	}
}
