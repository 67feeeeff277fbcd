/*
 * Walks a kangaroo around a loop of waypoints. Update steers toward the current waypoint while
 * more than 5 units away and sets the Animator State to 1. UpdateModel then moves or rotates the
 * transform to match the clip that is playing. On arrival it idles, eats or lies down for the
 * waypoint's delay, then NextWayPoint advances with wraparound.
 */
using UnityEngine;


public class Kangaroo : MonoBehaviour
{
	public float Scale
	{
		get
		{
			return scale;
		}
		set
		{
			scale = value;
		}
	}
	
	float turn, pitch, pitch2 = 0, open, balance, temp, velocity, jumpforce, animcount;
	string infos;
	Animator anim;
	float randomX;
	float randomZ;
	int wayPointIndex = -1;
	[Range(0.05f,0.45f)]
	public float scale = 0.6f;
	
	public GameObject[] wayPoints;
	float time = 0;
	float randomDelay;
	bool isEat;
	bool isDead;
	bool isSleep;
	
	

	void Awake()
	{
		// Scale is applied once here; changing it later only alters how far UpdateModel moves per
		// frame.
		transform.localScale = new Vector3(Scale, Scale, Scale);

		anim = GetComponent<Animator> ();
		
		// The index starts at -1, so this first call selects waypoint 0.
		NextWayPoint ();
	}
	
	void OnCollisionEnter (Collision collision) {
		if (collision.gameObject.name == "Ground") {
			anim.SetBool("Onground",true);
		}
	}

	// Update is called once per frame
	void Update()
	{
		UpdateModel();

		Vector3 toWP = wayPoints[wayPointIndex].transform.position;

		// Only horizontal distance counts; 25 is 5 squared, so the kangaroo arrives within 5
		// units.
		float sqrDist = (new Vector2(toWP.x, toWP.z) - new Vector2(anim.transform.position.x, anim.transform.position.z)).sqrMagnitude;
		if (sqrDist > 25.0f)
		{
			Vector3 deltaPos = toWP - anim.transform.position;

			Quaternion targetRotation = Quaternion.LookRotation(deltaPos); 
			float angleToTarget = GetSignedAngle(anim.transform.rotation, targetRotation);

			// Angles from 9 to 180 turn 2 degrees per frame one way, -9 to -180 the other; within
			// 9 degrees it only keeps State 1.
			if ((angleToTarget > 9) && (angleToTarget <180))
			{
				anim.SetInteger ("State",1);
				transform.localRotation *= Quaternion.AngleAxis(2, new Vector3(0, 1, 0));
				balance +=0.5f;
			}
			else if ((angleToTarget<-9) && (angleToTarget >-180))
			{
				anim.SetInteger ("State",1);
				transform.localRotation *= Quaternion.AngleAxis(2, new Vector3(0, -1, 0));
				balance +=0.5f;
				
			}
			else if ((angleToTarget<=9)&&(angleToTarget>=-9)) 
			{
				anim.SetInteger ("State",1);
			}
		}
		else
		{
			velocity = 0;
			// While waiting, time counts up to randomDelay; at a dead waypoint State 6 is kept
			// past the delay and NextWayPoint is never called.
			time +=Time.deltaTime;
			if(time < randomDelay)
			{
				if(isEat)
				{
					anim.SetInteger ("State",5);
				}
				else if(isSleep || isDead)
				{
					anim.SetInteger ("State",6);
				}
				else
				{
					anim.SetInteger ("State",0);
				}
			}
			else if(isDead)
			{
				anim.SetInteger ("State",6);
			}
			else
			{
				anim.SetInteger ("State",1);
				NextWayPoint ();
			}
		}
	}
	
	/// <summary>
	/// Reduces both rotations to headings via Atan2 of forward x and z; DeltaAngle gives the
	/// shortest signed difference, so heading 350 and target 10 give 20.
	/// </summary>
	float GetSignedAngle(Quaternion q1, Quaternion q2)
	{
		Vector3 v1 = q1 * Vector3.forward;
		Vector3 v2 = q2 * Vector3.forward;
		float ang1 = Mathf.Atan2(v1.x, v1.z) * Mathf.Rad2Deg;
		float ang2 = Mathf.Atan2(v2.x, v2.z) * Mathf.Rad2Deg;
		float diff = Mathf.DeltaAngle(ang1, ang2);
		return diff;
	}
	
	void NextWayPoint()
	{
		time = 0;
		wayPointIndex ++;
		if (wayPointIndex == wayPoints.Length)
		{
			wayPointIndex = 0;
		}
		
		GameObject go = wayPoints[wayPointIndex];
		// A null entry returns before loading, so the previous flags and delay are kept.
		if(go==null)
		{
			return;
		}
		KangarooWaypoint wp = go.GetComponent<KangarooWaypoint>();
		
		if(wp!= null)
		{
			randomDelay = wp.delayTime;
			
			if(wp.State ==KangarooWaypoint.Values.nothing)
			{
				isEat = false;
				isSleep = false;
				isDead = false;
			}
			if(wp.State ==KangarooWaypoint.Values.eat)
			{
				isEat = true;
			}
			else
			{
				isEat = false;
			}
			
			if(wp.State ==KangarooWaypoint.Values.sleep)
			{
				isSleep = true;
			}
			else
			{
				isSleep = false;
			}
			
			
			if(wp.State ==KangarooWaypoint.Values.dead)
			{
				isDead = true;
			}
			else
			{
				isDead = false;
			}
			
		}
		else
		{
			// Without a KangarooWaypoint the stop is a plain idle lasting 2 to 10 seconds.
			isEat = false;
			isSleep = false;
			isDead = false;
			randomDelay = 2 + UnityEngine.Random.Range(0f, 8f);	
			
		}
		
	}
		
	/// <summary>
	/// Movement is per frame: Bounce or Step eases velocity toward 0.3 and moves forward by
	/// velocity times Scale, Step- moves backward, BounceFast accelerates to 0.5, and turn clips
	/// rotate 0.75 degrees.
	/// </summary>
	void UpdateModel() {
	
    	AnimatorStateInfo info = anim.GetCurrentAnimatorStateInfo(0);  
     	AnimatorStateInfo nextInfo = anim.GetNextAnimatorStateInfo(0); 
        
     	if (info.IsName("Kang|Bounce") || info.IsName("Kang|Step")) {
			if (velocity<0.3f){
      			velocity += Time.deltaTime * 1.0f;
			}else if (velocity>0.3f){
				velocity -= Time.deltaTime * 0.5f;
			}
			
			if (nextInfo.IsName("Kang|IdleA")) {
				velocity = 0.1f;
			}
			transform.Translate(0,0,velocity*Scale);
			
      	}else if (info.IsName("Kang|Step-")) {
			if (velocity<0.1f){
      			velocity += Time.deltaTime * 0.5f;
			}else if (velocity>0.1f){
				velocity -= Time.deltaTime * 0.5f;
			}
			
			if (nextInfo.IsName("Kang|IdleA")) {
				velocity = 0f;
			}
			transform.Translate(0,0,-velocity*Scale);
			
      	}else if (nextInfo.IsName("Kang|BounceFast") || info.IsName("Kang|BounceFast")) {
			if(velocity < 0.5f) {
      			velocity += Time.deltaTime * 2.5f;
			}
			transform.Translate(0,0,velocity*Scale);
      	}else if (nextInfo.IsName("Kang|Turn-") || info.IsName("Kang|Turn-")) {
			transform.localRotation *= Quaternion.AngleAxis(.75f, new Vector3(0, 1, 0));
			balance -= .5f;
		}else if (nextInfo.IsName("Kang|Turn+") || info.IsName("Kang|Turn+")) {
			transform.localRotation *= Quaternion.AngleAxis(.75f, new Vector3(0, -1, 0));
			balance += .5f;
		}else if (info.IsName("Kang|IdleA")) {
			velocity = 0;
			transform.Translate(0,0,velocity*Scale);
		}
     }
	
}
