using System.Collections.Generic;
using JALVIVIK.Avatar;
using JALVIVIK.DirtyRace;
using JALVIVIK.Avatar.Animation;
using UnityEngine;
using Xunit;

namespace Tests.World
{
	/// <summary>The road graph search, the patrolling and mechanic avatars and their animators.</summary>
	public class AvatarTests : EngineTest
	{
		GameObject nodes, edges, temp;

		public AvatarTests()
		{
			// Avatar animators instantiate their controller asset in Awake.
			Resources.AddAsset("Avatar/Animation/AvatarMale", new RuntimeAnimatorController());
			Resources.AddAsset("Avatar/Animation/AvatarFemale", new RuntimeAnimatorController());
			Resources.AddAsset("Avatar/Mechanic/MechanicMale", new RuntimeAnimatorController());
			nodes = new GameObject("Nodes");
			edges = new GameObject("Edges");
			temp = new GameObject("Temp");
		}

		Node AddNode(string name, float x, float z, GameObject parent = null)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent((parent ?? nodes).transform);
			go.transform.position = new Vector3(x, 0, z);
			return go.AddComponent<Node>();
		}

		void AddEdge(Node a, Node b)
		{
			GameObject go = new GameObject(a.name + "-" + b.name);
			go.transform.SetParent(edges.transform);
			Edge edge = go.AddComponent<Edge>();
			edge.first = a;
			edge.second = b;
		}

		static List<string> Names(IEnumerable<Node> path)
		{
			List<string> names = new List<string>();
			foreach (Node n in path) names.Add(n.name);
			return names;
		}

		[Fact]
		public void PathfindingFindsTheShortestPathOverTheRoadGraph()
		{
			Node tools = AddNode("Tools", 0, 0);
			Node door = AddNode("Door", 10, 0);
			Node motor = AddNode("Motor", 10, 10);
			Node bench = AddNode("Bench", 4, 6);
			Node trunk = AddNode("Trunk", 0, 12);
			AddEdge(tools, door);
			AddEdge(door, motor);
			AddEdge(tools, bench);
			AddEdge(bench, motor);
			AddEdge(motor, trunk);
			// The lift stands apart: no road leads to it.
			Node lift = AddNode("Lift", 20, 20);

			Pathfinding pathfinding = new Pathfinding(nodes, edges, temp);
			pathfinding.Astar(tools, trunk);
			Assert.Equal(new[] { "Tools", "Bench", "Motor", "Trunk" }, Names(pathfinding.stack));
			Assert.Equal(Vector3.Distance(tools.transform.position, bench.transform.position), bench.cost, 3);

			pathfinding.Astar(door, door);
			Assert.Equal(new[] { "Door" }, Names(pathfinding.stack));

			pathfinding.Astar(tools, lift);
			Assert.Empty(pathfinding.stack);
		}

		/// <summary>A patrolling figure as the scene holds it: the root with LocoAvatar and
		/// Patrol, which follows its character, an object of its own with the Animator.</summary>
		Patrol AddPatrol(Patrol.PatrolMode mode, params Vector3[] points)
		{
			GameObject root = new GameObject("Guard");
			root.SetActive(false);
			GameObject body = new GameObject("Body");
			body.AddComponent<Animator>();
			LocoAvatar avatar = root.AddComponent<LocoAvatar>();
			avatar.aiType = CPAvatar.AIType.NPC;
			avatar.character = body;
			Patrol patrol = root.AddComponent<Patrol>();
			patrol.mode = mode;
			patrol.waypoints = new Transform[points.Length];
			for (int i = 0; i < points.Length; i++)
			{
				patrol.waypoints[i] = new GameObject("Waypoint" + i).transform;
				patrol.waypoints[i].position = points[i];
			}
			root.SetActive(true);
			return patrol;
		}

		static Animator StandAt(Patrol patrol, Vector3 position)
		{
			GameObject body = patrol.GetComponent<LocoAvatar>().character;
			body.transform.position = position;
			for (int i = 0; i < 5; i++) EngineLoop.Step(0.02f);
			return body.GetComponent<Animator>();
		}

		[Fact]
		public void PatrolWalksItsWaypointsThroughTheLocoAnimator()
		{
			Vector3 w0 = Vector3.zero, w1 = new Vector3(10, 0, 0), w2 = new Vector3(10, 0, 10);
			Patrol patrol = AddPatrol(Patrol.PatrolMode.LOOP, w0, w1, w2);
			LocoAvatar avatar = patrol.GetComponent<LocoAvatar>();

			// At the first waypoint, facing +z: the next one lies 90 degrees to the right.
			Animator animator = StandAt(patrol, w0);
			Assert.True(avatar.Direction > 0f);
			Assert.InRange(avatar.Speed, 0.01f, 0.25f);
			Assert.True(animator.GetFloat("Speed") > 0f);
			Assert.False(animator.GetBool("Stop"));

			// At the last one the loop turns back to the first, behind on the left: it stops and
			// turns on the spot.
			StandAt(patrol, w1);
			animator = StandAt(patrol, w2);
			Assert.True(avatar.Direction < 0f);
			Assert.Equal(0f, avatar.Speed);
			Assert.True(animator.GetBool("Stop"));
		}

		[Fact]
		public void PatrolStopsAtTheEndOneWayAndTurnsBackTwoWay()
		{
			Vector3 w0 = Vector3.zero, w1 = new Vector3(0, 0, 10), w2 = new Vector3(10, 0, 10);
			Patrol oneWay = AddPatrol(Patrol.PatrolMode.ONE_WAY, w0, w1);
			StandAt(oneWay, w0);
			Assert.True(oneWay.GetComponent<LocoAvatar>().Speed > 0f);
			Assert.True(StandAt(oneWay, w1).GetBool("Stop"));
			Assert.Equal(0f, oneWay.GetComponent<LocoAvatar>().Speed);

			// From the far end two-way heads back to w1 (90 degrees left: walking on while turning),
			// not on to w0 (behind: stop and turn).
			Patrol twoWay = AddPatrol(Patrol.PatrolMode.TWO_WAY, w0, w1, w2);
			LocoAvatar avatar = twoWay.GetComponent<LocoAvatar>();
			StandAt(twoWay, w0);
			StandAt(twoWay, w1);
			StandAt(twoWay, w2);
			Assert.True(avatar.Direction < 0f);
			Assert.True(avatar.Speed > 0f);
		}
	
		/// <summary>A repair job starting: it brings the car and is accepted, each raising CAR
		/// "Changed", so the car's fixing nodes join the graph twice.</summary>
		class JobStart : MonoBehaviour
		{
			void Start()
			{
				GM.Instance.Event(GameEventType.CAR, "Changed");
				GM.Instance.Event(GameEventType.CAR, "Changed");
			}
		}

		/// <summary>The job starts in the frame the mechanic comes in, or a second later, when the
		/// mechanic's first command waits for the car.</summary>
		[Theory]
		[InlineData(0)]
		[InlineData(10)]
		public void MechanicWalksToTheCarAlongTheRoadGraphAndFixesIt(int jobStep)
		{
			// The garage's road nodes, and the fixing nodes by the player's car, each linked to a
			// road node.
			Node tools = AddNode("Tools", 0, 0);
			Node door = AddNode("Door", 6, 0);
			Node bench = AddNode("Bench", 6, 6);
			AddEdge(tools, door);
			AddEdge(door, bench);
			AddEdge(tools, bench);
			GameObject fixing = new GameObject("FixingNodes");
			AddNode("RRWheel", 9, 2, fixing).connection = "Door";
			AddNode("Motor", 9, 8, fixing).connection = "Bench";
			AddNode("Trunk", 3, 9, fixing).connection = "Bench";
			Profile.Instance.CreateProfile(1);
			TestCar.Build("GarageCar");
			GM.Instance.Player.SetActiveCar("GarageCar");

			GameObject root = new GameObject("Mechanic");
			root.SetActive(false);
			GameObject body = new GameObject("MechanicBody");
			Animator animator = body.AddComponent<Animator>();
			MechanicAvatar npc = root.AddComponent<MechanicAvatar>();
			npc.aiType = CPAvatar.AIType.NPC;
			npc.character = body;
			MechanicAI ai = root.AddComponent<MechanicAI>();
			ai.nodes = nodes;
			ai.edges = edges;
			ai.temp = temp;
			root.SetActive(true);

			// The animation would carry the figure: the test turns it toward the node it heads
			// for, then puts it there, and turns it as the last node faces.
			List<string> visited = new List<string>();
			bool fixedWheel = false;
			for (int i = 0; i < 1200 && visited.Count < 4; i++)
			{
				if (i == jobStep) new GameObject("Job").AddComponent<JobStart>();
				Node next = null;
				foreach (Node n in Object.FindObjectsOfType<Node>()) if (n.next) next = n;
				Vector3 at = body.transform.position;
				if (next != null)
				{
					Vector3 to = next.transform.position - at;
					to.y = 0;
					if (to.magnitude > 0.1f && Vector3.Angle(body.transform.forward, to) > 1f)
					{
						body.transform.rotation = Quaternion.LookRotation(to);
					}
					else if (to.magnitude > 0.1f)
					{
						body.transform.position = next.transform.position;
						if (visited.Count == 0 || visited[visited.Count - 1] != next.name) visited.Add(next.name);
					}
					else
					{
						body.transform.rotation = next.transform.rotation;
					}
				}
				fixedWheel |= npc.Mode == MechanicAvatar.Modes.MECHANIC && animator.GetInteger("AnimType") == (int)MechanicAnimator.AnimType.RRWheel;
				EngineLoop.Step(0.1f);
			}
			Assert.Equal(new[] { "Door", "RRWheel", "Door", "Tools" }, visited);
			Assert.True(fixedWheel);
		}
	}
}
