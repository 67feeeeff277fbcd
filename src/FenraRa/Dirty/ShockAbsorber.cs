/*
 * Each frame, sets a part's local height to the negated suspension travel and keeps its starting x
 * and z.
 */
using UnityEngine;
using JALVIVIK.Vehicle;

namespace FenraRa.Dirty {
	public class ShockAbsorber: MonoBehaviour {
		public Suspension suspension;
		public GameObject movingPart;

		Vector3 movingPos;

		void Start () {
			movingPos = movingPart.transform.localPosition;
		}
		
		void Update () {
			movingPos.y = -suspension.travel;
			movingPart.transform.localPosition = movingPos;
		}
	}
}
