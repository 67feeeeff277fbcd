/*
 * Turns its GameObject on or off from game mode, race track, quality level and camera distance. On
 * Awake it registers with a root ContentManager, which later calls Set on mode changes and, for
 * distance-based objects, when the camera crosses the range.
 */
using UnityEngine;
using System;

/// <summary>
/// ContentVisibility:This script makes attached gameObject disappeared or visible based on different mode
/// </summary>
namespace JALVIVIK.DirtyRace
{
	public class ContentVisibility2 : MonoBehaviour {
		public QualityType minimumQuality;
		public bool garageMode;
		public bool driveMode = true;
		public bool parkingMode;
		public bool shopMode;
		public bool homeMode;
		public bool raceRedland;
		public bool raceImalona;
		public bool raceGutta;
		public bool raceYanagin;
		public bool raceMountYanagin;
		public bool raceDoogaMine;
		public bool raceBulletRun;
		public bool raceBoodjaLake400;
		public bool raceBoodjaLake800;
		public bool raceBoodjaLake1600;
		
		public float minimumDistance = -1f;
		[NonSerialized]
		public float minimumDistanceSqr;
		[NonSerialized]
		public bool distanceIsGood;
		
		ContentManager contentManager;
		
		void Awake()
		{
			// The leading slash limits the search to root objects.
			GameObject go = GameObject.Find("/ContentManager");
			if (go != null)
			{
				contentManager = go.GetComponent<ContentManager>();
				if (contentManager != null)
				{
					contentManager.Register(this);
				}
			}
			
			// Applies the current state at once when a game controller exists, without waiting for
			// a mode change.
			if (GM.Instance.gameController != null)
			{
				GameController.Mode current_mode = GM.Instance.gameController.ActiveMode;
				QualityType current_quality = (QualityType)QualitySettings.GetQualityLevel();
				Set(current_mode, current_quality);
			}

			// Squared once for the per-frame checks; 50 becomes 2500.
			minimumDistanceSqr = minimumDistance * minimumDistance;
		}

		void OnDestroy()
		{
			if (contentManager != null)
			{
				contentManager.Unregister(this);
			}
		}

		public void Set(GameController.Mode mode, QualityType quality)
		{
			bool isEnabled = false;
			switch(mode)
			{
			case GameController.Mode.GARAGE:
				if (garageMode) isEnabled = true;
				break;
			case GameController.Mode.DRIVE:
				if (driveMode) isEnabled = true;
				break;
			case GameController.Mode.RACE:
				// In race mode only the current track's flag counts, and an unknown track hides
				// the object.
				var trackid = RaceManager.Instance.TrackID;
				switch(trackid)
				{
				case "Redland":
					isEnabled = raceRedland;
					break;
				case "Imalona":
					isEnabled = raceImalona;
					break;
				case "Gutta":
					isEnabled = raceGutta;
					break;
				case "Yanagin":
					isEnabled = raceYanagin;
					break;
				case "MountYanagin":
					isEnabled = raceMountYanagin;
					break;
				case "DoogaMine":
					isEnabled = raceDoogaMine;
					break;
				case "BulletRun":
					isEnabled = raceBulletRun;
					break;
				case "BoodjaLake400":
					isEnabled = raceBoodjaLake400;
					break;
				case "BoodjaLake800":
					isEnabled = raceBoodjaLake800;
					break;
				case "BoodjaLake1600":
					isEnabled = raceBoodjaLake1600;
					break;
				default:
					isEnabled = false;
					break;
				}
				break;
			case GameController.Mode.PARKING:
				isEnabled = parkingMode;
				break;
			case GameController.Mode.SHOP:
				isEnabled = shopMode;
				break;
			case GameController.Mode.HOME:
				isEnabled = homeMode;
				break;
			default:
				isEnabled = false;
				break;
			}

			// quality
			if (isEnabled && quality < minimumQuality)
			{
				// QualityType values compare by their order, so a level below minimumQuality hides
				// the object even where the mode allows it.
				isEnabled = false;
			}

			// distance based
			if (minimumDistance != -1f && CameraManager.Instance.ActiveCamera != null)
			{
				// With no active camera the distance test is skipped, and distanceIsGood keeps its
				// last value.
				Vector3 a = CameraManager.Instance.ActiveCamera.transform.position;
				if (Vector3.SqrMagnitude(a - transform.position) > minimumDistanceSqr)
				{
					distanceIsGood = false;
					isEnabled = false;
				}
				else
				{
					distanceIsGood = true;
				}
			}
			
			// Objects deactivated here stay registered, because only OnDestroy unregisters them,
			// so the manager can switch them back on.
			if (gameObject.activeSelf != isEnabled)
			{
				gameObject.SetActive(isEnabled);
			}
		}
	}
}
