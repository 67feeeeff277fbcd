/*
 * Hover-and-click selection over the MechanicSpot children of this object. Each Update casts a ray
 * from the mouse through mechanicSpotCamera against the Default layer. Hitting a direct child
 * highlights that spot, and a press and release on the same spot without dragging selects it. The
 * static isActive is set on enable and is shared by every controller.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace JALVIVIK.DirtyRace {
	public class MechanicSpotController: MonoBehaviour {
		public static bool isActive = false;
		[FormerlySerializedAs ("camera")] public Camera mechanicSpotCamera;
		MechanicSpot previousSpot;
		bool buttonDown = false;
		bool isDrag = false;
		Vector3 buttonDownPosition;
		float dragLimit = 0.03f;

		void OnEnable () {
			ClearAll ();
			isActive = true;
		}

		void ClearAll () {
			previousSpot = null;
			buttonDown = false;
			isDrag = false;
			foreach (Transform t in transform) {
				MechanicSpot spot = t.GetComponent<MechanicSpot> ();
				if (spot != null)
					spot.IsActive = false;
			}
		}

		void Update () {
			if (isActive) {
				CheckCursor ();
			}
		}

		void CheckCursor () {
            if (GM.Instance.Player.car == null || mechanicSpotCamera == null)
                return;
            if (!GM.Instance.IsValidClick) {
				return;
			}
            int Mask = 1 << LayerMask.NameToLayer ("Default");
            RaycastHit hit;
            Ray ray = mechanicSpotCamera.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, Mask))
            {
				Transform t = hit.collider.transform;
				if (buttonDown && !isDrag) {
					float d = Vector3.Distance (buttonDownPosition, hit.point);
					// If the hit point moves more than 0.03 world units after the press, it counts
					// as a drag and cancels the selection on release.
					if (d > dragLimit) {
						isDrag = true;
					}
				}
				if (previousSpot != null) {
					if (previousSpot.transform.GetInstanceID () == t.GetInstanceID ()) {
						if (!buttonDown && Input.GetMouseButtonDown (0)) {
							if (previousSpot.IsActive) {
								buttonDown = true;
								buttonDownPosition = hit.point;
							}
						} else if (Input.GetMouseButtonUp (0)) {
							// A completed click deactivates the spot, calls Select and forgets it,
							// so the next frame over the same collider highlights it again.
							if (buttonDown && !isDrag) {
								previousSpot.IsActive = false;
								previousSpot.Select ();
								previousSpot = null;
							}
							buttonDown = false;
							isDrag = false;
						}
						return;
					} else {
						if (Input.GetMouseButtonUp (0)) {
							buttonDown = false;
							isDrag = false;
						}
						// While the button is held after pressing a spot, moving onto another
						// collider keeps the old spot highlighted.
						if (buttonDown)
							return;
						previousSpot.IsActive = false;
						previousSpot = null;
					}
				}
				// Only direct children count; a hit on any other collider leaves nothing
				// highlighted.
				foreach (Transform _t in transform) {
					if (t.GetInstanceID () == _t.GetInstanceID ()) {
						previousSpot = _t.GetComponent<MechanicSpot> ();
						if (previousSpot != null)
							previousSpot.IsActive = true;
						return;
					}
				}
			}
		}
	}
}
