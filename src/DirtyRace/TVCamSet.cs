/*
 * Switches between this object's child cameras, TV-style, choosing whichever is nearest the
 * target. OnEnable collects the children's cameras and records their start positions. Every tenth
 * Update finds the nearest camera by squared distance. When the choice changes, all cameras are
 * moved back to their recorded positions, the camera manager activates the new one by name, and
 * any spectator script on it gets the target.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{

	public class TVCamSet : ACameraControl
	{
		private List<Camera> spectatorCams = new List<Camera>();
		private List<Vector3> originals;
		private Camera activeCamera;
		private int tick = 0;

		private void OnEnable()
		{
			// Only direct children are scanned, so a camera nested deeper is not collected.
			foreach (Transform abc in gameObject.transform)
			{
				Camera comp = abc.gameObject.GetComponent<Camera>();

				if (comp != null)
				{
					spectatorCams.Add(comp);
				}
			}

			originals = new List<Vector3>();

			if (spectatorCams != null)
			{
				foreach (Camera camera in spectatorCams)
				{
					originals.Add(camera.transform.position);
				}
			}

			// Resetting tick makes the first Update after enabling choose a camera at once.
			tick = 0;
		}


		private void Update()
		{
			if (target == null)
			{
				return;
			}

			// The post-increment tests the old value, so the search runs on ticks 0, 10, 20 and so
			// on.
			if (tick++ % 10 == 0)
			{
				ActivateNearest();
			}
		}

		private void ActivateNearest()
		{
			if (target != null && spectatorCams != null && spectatorCams.Count > 0)
			{
				float minDist = float.MaxValue;
				Camera foundCamera = null;

				foreach (Camera theCamera in spectatorCams)
				{
					// Squared distances keep the same order as real distances without needing a
					// square root.
					float dist = (target.position - theCamera.transform.position).sqrMagnitude;

					if (dist < minDist)
					{
						minDist = dist;
						foundCamera = theCamera;
					}
				}

				if (foundCamera != null && foundCamera != activeCamera)
				{
					for (int i = 0; i < spectatorCams.Count; i++)
					{
						// Index i matches between the two lists because originals was filled in
						// the same order as spectatorCams.
						spectatorCams[i].transform.position = originals[i];
					}

					CameraManager.Instance.SetCamera(foundCamera.name, false);
					activeCamera = foundCamera;
					SpectatorCam sc = foundCamera.gameObject.GetComponent<SpectatorCam>();
					if (sc != null)
					{
						sc.Target = target;
					}

				}
			}
		}
	}

}
