/*
 * Marks a kangaroo stop with the behaviour shown there and its wait in seconds.
 */
using UnityEngine;


public class KangarooWaypoint : MonoBehaviour {

	public enum Values{nothing = -1, eat, look, dead,sleep};
	public Values State= Values.look;
	
	public float delayTime = 3;
}
