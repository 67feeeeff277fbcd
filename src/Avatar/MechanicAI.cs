/*
 * Runs a mechanic NPC through a queue of command and argument tokens. Update takes one command
 * only when no command is active and pathfinder.carConnected is true; Ai then consumes its
 * argument and starts it. Go_to runs A* from lastPosition to the named node and steers the loco
 * animator along the path in NavigateAI. Fix switches the avatar to mechanic mode, plays the named
 * animation and schedules a return to idle, which Fixing waits for. underCommand and lastPosition
 * are shared between these steps, and car "Changed" events reconnect the pathfinder.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using JALVIVIK.Avatar.Animation;
using JALVIVIK.DirtyRace;
using JALVIVIK.Avatar;
using Random = UnityEngine.Random;

namespace JALVIVIK.Avatar
{
	public class MechanicAI : MonoBehaviour
	{
		public Transform[] waypoints;

			public GameObject nodes;
			public GameObject edges;
			public GameObject temp;
			public Pathfinding pathfinder;
			public string startPosition = "Tools";

			/// <summary>
			/// Each command is followed by one argument token, so this script yields nine command
			/// and argument pairs.
			/// </summary>
			private string testCommand = "Go_to;Door;Go_to;RRWheel;Fix;RRWheel;Go_to;Tools;Go_to;Motor;Fix;Motor;Go_to;Trunk;Fix;Trunk;Go_to;Tools";
			private float distance = 0.7f;
			Queue que = new Queue ();
			private string targetNode;
			private string currentCommand;
			private bool underCommand;
			private Node lastPosition;
			private Node start;
			private Node end;
			private Node[] way;
			private int wayProgression;
			private Node nodeTo;
			private String anim;
			private bool reached;
			private bool turn;
			private MechanicAvatar npc;
			private LocoAnimator locoAnimator;
			private MechanicAnimator mechanicAnimator;

			public void ResetLocoAnimator()
			{
				// If several enabled LocoAnimators exist, the last one in the array is kept.
				var behaviourArray = gameObject.GetComponents<LocoAnimator> ();
				foreach (var behaviour in behaviourArray) {
					if (behaviour.enabled) {
						locoAnimator = behaviour;
						locoAnimator.BindAnimator (behaviour.animator);
						locoAnimator.smoothData = true;
						locoAnimator.speedSensitivity = 0.05f;
						locoAnimator.directionSensitivity = 0.1f;
						locoAnimator.strafeSensitivity = 0.05f;
						locoAnimator.directionDump = 0.01f;
					}
				}
			}

			public void ResetMechanicAnimator()
			{
				var behaviourArray = gameObject.GetComponents<MechanicAnimator> ();
				foreach (var behaviour in behaviourArray) {
					if (behaviour.enabled) {
						mechanicAnimator = behaviour;
						mechanicAnimator.BindAnimator (behaviour.animator);
					}
				}
			}

			void Start ()
			{
				npc = GetComponent<MechanicAvatar> ();
				if (npc == null) {
					throw new ArgumentNullException ("Missing NPC in " + name + ", the AI gameObject needs to have NPC component!");
				}

				ResetLocoAnimator ();
				pathfinder = new Pathfinding (nodes, edges, temp);

				// The start name is looked up under Nodes first, then under FixingNodes.
				var startNode = GameObject.Find ("Nodes/" + startPosition);
				lastPosition = startNode != null ? startNode.GetComponent<Node> () : null;
				if (lastPosition == null) {
					lastPosition = GameObject.Find ("FixingNodes/" + startPosition).GetComponent<Node> ();
				}
				npc.SetTransform (lastPosition.transform);
				var commands = testCommand.Split (';');
				for (var i = 0; i < commands.Length; i++)
					que.Enqueue (commands [i]);

			}

			void OnEnable ()
			{
				ResetLocoAnimator ();
				// Paired with the unsubscribe in OnDisable, so handlers do not pile up across
				// enable cycles.
				GM.OnCarEvent += ProcessCarEvent;
			}
			void Update ()
			{
				if (!underCommand) {
					// While the car is not connected, the queue is left untouched and the script
					// pauses.
					if (que.Count == 0 || !pathfinder.carConnected) {
						return;
					}
					currentCommand = que.Dequeue ().ToString ();

					Ai ();
 
				} else {
					if (currentCommand == "Go_to") {
						NavigateAI ();
					} else if (currentCommand == "Fix") {
						Fixing ();
					}
				}
			}

			void Fixing ()
			{
				if (mechanicAnimator == null) {
					ResetMechanicAnimator ();
				}
				if (npc.aiType != CPAvatar.AIType.NPC || mechanicAnimator == null) {
					return;
				}

				// Idle becomes true when GoToIdle runs nine seconds after the Fix began, and the
				// next queued command starts on the following frame.
				if (mechanicAnimator.Idle)
				{
					underCommand = false;
				}

			}

			void GoToIdle() 
			{
				mechanicAnimator.Idle = true;
			}

			void NavigateAI ()
			{
				if (locoAnimator == null) {
					ResetLocoAnimator ();
				}
				if (npc.aiType != CPAvatar.AIType.NPC || locoAnimator == null) {
					return;
				}

				var turningBack = false;
				// Heights are zeroed so that arrival is judged by horizontal distance only.
				var nodeToPos = new Vector3 (nodeTo.transform.position.x, 0f, nodeTo.transform.position.z);
				var npcPos = new Vector3 (npc.character.transform.position.x, 0f, npc.character.transform.position.z);
				var dist = Vector3.Distance (nodeToPos, npcPos);

				Vector3 relative = nodeTo.transform.position - npc.character.transform.position;
				var toRotation = Quaternion.LookRotation (relative);
				var angleSign = GetSignedAngle (npc.character.transform.rotation, toRotation);

				var endAngleSign = GetSignedAngle (npc.character.transform.rotation, end.transform.rotation);

				// After a new path is set, the NPC stands and rotates until it faces the next node
				// within 3 degrees.
				if (turn) {
					turningBack = true;
					if (Mathf.Abs (angleSign) < 3) {
						turn = false;
					}
				}

				// Inside 0.7 units of the end node, the NPC turns in place toward the end node's
				// rotation until it is within 5 degrees. It is then snapped onto the node, and the
				// command ends. Inside 0.7 units of any other node, the next path node becomes the
				// target.
				if ((dist < distance) && !turn) {
					if (nodeTo == end) {
						reached = true;
						if (Mathf.Abs (endAngleSign) > 5) {
							angleSign = endAngleSign;
							turningBack = true;
						} else {
							PositionNPC (end);
							lastPosition = end;
							underCommand = false;

							locoAnimator.Speed = 0;
							locoAnimator.Stop = true;
							return;
						}
					} else {
						wayProgression++;

						nodeTo.next = false;
						nodeTo = way [wayProgression];
						nodeTo.next = true;
						relative = nodeTo.transform.position - npc.character.transform.position;
						toRotation = Quaternion.LookRotation (relative);
						angleSign = GetSignedAngle (npc.character.transform.rotation, toRotation);
					}
				} else if (reached && (dist > distance)) {
					PositionNPC (end);
					reached = false;
				}

			

				var rotateDir = 0f;

				// The signed angle is mapped to a steering value, for example 20 to 0.1, 45 to 0.7
				// and -20 to -0.1. Within 7 degrees either side the value is 0, and exactly -30
				// falls in the -0.1 band.
				if (angleSign > 7 && angleSign < 30) {
					rotateDir = 0.1f;
				} else if (angleSign >= 30 && angleSign <= 180) {
					rotateDir = 0.7f;
				} else if (angleSign < -7 && angleSign >= -30) {
					rotateDir = -0.1f;
				} else if (angleSign < -30 && angleSign >= -180) {
					rotateDir = -0.7f;
				} else {
					rotateDir = 0f;
				}


				locoAnimator.Speed = 0.2f;
				locoAnimator.Stop = false;

				// Beyond 80 degrees either side, the NPC stops walking and turns at 0.8.
				if (angleSign > 80 || angleSign < -80) {
					locoAnimator.Speed = 0;
					locoAnimator.Stop = true;

					if (angleSign < -80) {
						rotateDir = -0.8f;
					} else {
						rotateDir = 0.8f;
					}
				}

				if (turningBack) {
					locoAnimator.Speed = 0;
					locoAnimator.Stop = true;
				}
				// Direction moves 20 percent of the way per frame; from 0 toward 0.7 it reaches
				// 0.14 after one frame.
				locoAnimator.Direction = Mathf.Lerp (locoAnimator.Direction, rotateDir, 0.2f);
			}
			void Ai ()
			{

				switch (currentCommand) {
				case "Go_to":
					targetNode = que.Dequeue ().ToString ();
					SetEndpoints ();


					// When the target is the current node, nothing moves, and the next command is
					// read on the next frame.
					if (start != end) {
						underCommand = true;

						npc.Mode = MechanicAvatar.Modes.LOCO;
						ResetLocoAnimator ();

						pathfinder.Astar (start, end);

						way = pathfinder.stack.ToArray ();
						// An unreachable end leaves the path empty, and the command ends there.
						if (way.Length < 2) {
							underCommand = false;
							break;
						}
						// Steering starts at index 1, the second node of the path array.
						nodeTo = way [1];
						nodeTo.next = true;

						end.target = true;
						wayProgression = 1;
						reached = false;
						turn = true;
					} else {
						lastPosition = end;
					}
					break;

				case "Fix":
						underCommand = true;
						anim = que.Dequeue().ToString();
						npc.Mode = MechanicAvatar.Modes.MECHANIC;
						ResetMechanicAnimator ();
						mechanicAnimator.Anim = mechanicAnimator.GetAnimType (anim);
						// The Fix lasts at least nine seconds, because only GoToIdle sets Idle and
						// lets Fixing finish.
						Invoke ("GoToIdle", 9f);
						
					break;


				case "Idle":
					underCommand = true;
					break;

				}
			}


			private void PositionNPC (Node node)
			{

				// The node's own transform is moved to this object's height before the NPC is
				// placed on it.
				var t = node.transform;
				var y = gameObject.transform.position.y;
				var v = t.position;
				v.y = y;
				t.position = v;
				npc.SetTransform (t);
			}

			private void SetEndpoints ()
			{
				// A match under Nodes overrides one under FixingNodes. If neither matches, end
				// keeps its value from the previous Go_to.
				if(GameObject.Find ("FixingNodes/" + targetNode))
					end = GameObject.Find ("FixingNodes/" + targetNode).GetComponent<Node> ();
				if(GameObject.Find ("Nodes/" + targetNode))
					end = GameObject.Find ("Nodes/" + targetNode).GetComponent<Node> ();
				if (end == null) {
					return;
				}

				start = lastPosition;

			}

			private float GetSignedAngle (Quaternion q1, Quaternion q2)
			{
				Vector3 f1 = q1 * Vector3.forward;
				Vector3 f2 = q2 * Vector3.forward;

				var angleA = Mathf.Atan2 (f1.x, f1.z) * Mathf.Rad2Deg;
				var angleB = Mathf.Atan2 (f2.x, f2.z) * Mathf.Rad2Deg;

				// DeltaAngle gives the shortest signed yaw difference in degrees; headings of 170
				// and -170 give 20.
				var angle = Mathf.DeltaAngle (angleA, angleB);
				return angle;
			}

			private void ProcessCarEvent (string eventName, string data)
			{
				switch (eventName) {
				case "Changed":
					pathfinder.ConnectCar ();
					break;
				}
			}

			void OnDisable ()
			{
				GM.OnCarEvent -= ProcessCarEvent;
			}
		}
  }
