/*
 * Shows or hides scene content to match game mode, quality level and camera distance, and sets
 * terrain basemap distance for the quality level. ContentVisibility2 objects register here: those
 * with minimumDistance -1 go to objects and the rest to distanceBasedObjects. A GameModeChanged
 * event re-runs Set on both lists. Each frame, distance-based objects are re-evaluated only when
 * their in-range state flips. The file also holds Graph, a node and edge store whose edges are
 * costed by world distance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
	[RequireComponent(typeof(TerrainProfile))]
	public class ContentManager : MonoBehaviour {
		Terrain[]	terrains;
		TerrainProfile	terrainProfile = null;
		List<ContentVisibility2> objects = new List<ContentVisibility2>();
		List<ContentVisibility2> distanceBasedObjects = new List<ContentVisibility2>();

		void Awake()
		{
			terrainProfile = GetComponent<TerrainProfile>();
			// FindObjectsOfTypeAll also returns inactive terrains, so they get the same setting.
			terrains = Resources.FindObjectsOfTypeAll<Terrain>();
			UpdateTerrainSettings();
			
			GM.OnGameEvent += ProcessGameEvent;
		}
		
		void OnDisable()
		{
			GM.OnGameEvent -= ProcessGameEvent;
		}

		private void Update()
		{
			if (CameraManager.Instance.ActiveCamera == null || distanceBasedObjects.Count == 0)
			{
				return;
			}

			Vector3 c_campos = CameraManager.Instance.ActiveCamera.transform.position;
			foreach(ContentVisibility2 cv in distanceBasedObjects)
			{
				bool visibility = cv.distanceIsGood;
				// Squared distances avoid a square root; minimumDistanceSqr is set by the object
				// itself.
				bool isGood = Vector3.SqrMagnitude(c_campos - cv.transform.position) < cv.minimumDistanceSqr;
				if (visibility != isGood) {
					var mode = GM.Instance.gameController.ActiveMode;
					var quality = (QualityType)QualitySettings.GetQualityLevel();
					cv.Set(mode, quality);
				}
			}
		}

		
		void UpdateTerrainSettings()
		{
			if (terrainProfile == null)	return;
			QualityType graphicsMode = (QualityType)QualitySettings.GetQualityLevel();
			float _basemapDist = 800;
			switch(graphicsMode)
			{
			case QualityType.FASTEST:
				_basemapDist = terrainProfile.fastestBMD;
				break;
			case QualityType.FAST:
				_basemapDist = terrainProfile.fastBMD;
				break;
			case QualityType.GOOD:
				_basemapDist = terrainProfile.goodBMD;
				break;
			case QualityType.BEAUTIFUL:
				_basemapDist = terrainProfile.beautifulBMD;
				break;
			case QualityType.FANTASTIC:
				_basemapDist = terrainProfile.fantasticBMD;
				break;
			default:
				_basemapDist = terrainProfile.simpleBMD;
				break;
			}
			foreach(Terrain t in terrains)
			{
				t.basemapDistance = _basemapDist;
			}
		}

		public void Register(ContentVisibility2 obj)
		{
			// The list is chosen by minimumDistance here and again in Unregister, so that value
			// must not change while the object is registered.
			if (obj.minimumDistance == -1)
			{
				objects.Add(obj);
			}
			else
			{
				distanceBasedObjects.Add(obj);
			}
		}

		public void Unregister(ContentVisibility2 obj)
		{
			if (obj.minimumDistance == -1)
			{
				if (objects.Contains(obj))
				{
					objects.Remove(obj);
				}
			}
			else 
			{
				if (distanceBasedObjects.Contains(obj))
				{
					distanceBasedObjects.Remove(obj);
				}
			}
		}


		// delegates
		public void ProcessGameEvent(string eventName, string data)
		{
			if (eventName == "GameModeChanged")
			{
				
				GameController.Mode current_mode = GM.Instance.gameController.ActiveMode;
				QualityType current_quality = (QualityType)QualitySettings.GetQualityLevel();

				foreach(var cv in objects)
				{
					cv.Set(current_mode, current_quality);
				}

				foreach(var cv in distanceBasedObjects)
				{
					cv.Set(current_mode, current_quality);
				}
			}
		}
		

	}
}

public class Graph {
	public int nodeCount { get { return nodes.Count; } }
	public int edgeCount { get { return edges.Count; } }

	private List<Node> nodes = new List<Node>();
	private List<Edge> edges = new List<Edge> ();

	public void AddNode(Node node) {
		nodes.Add (node);
	}

	public void ResetNodes() {
		// Clears every node's search state so a new search can run over the same graph.
		for (int i = 0; i < nodeCount; i++) {
			Node node = nodes[i];
			node.seen = false;
			node.path_from = null;
			node.cost = 0f;
			node.predict = 0f;
			node.next = false;
			node.target = false;
		}
	}
	
	public void AddEdge(Edge edge) {
		// Edge cost is the straight-line distance between the two endpoint transforms, and the
		// edge is also added to each endpoint's own Node edge list.
		edge.cost = Vector3.Distance (edge.first.transform.position, edge.second.transform.position);
		edges.Add (edge);
		edge.first.GetComponent<Node> ().edges.Add (edge);
		edge.second.GetComponent<Node> ().edges.Add (edge);
	}
}
