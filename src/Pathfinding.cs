using UnityEngine;
using System.Collections.Generic;
using JALVIVIK.DirtyRace;
/// <summary>
/// Road-graph search; results are left in stack from start to end.
/// </summary>
public class Pathfinding
{
	private Graph g = new Graph();
    public List<Node> stack = new List<Node>();
	 
	private MinHeap<Node> m = new MinHeap<Node>();

	private GameObject nodes;
	private GameObject edges;
	private GameObject temp;

	public bool carConnected;
	
	public Pathfinding( GameObject nodes, GameObject edges, GameObject temp )
	{
		this.nodes = nodes;
		this.edges = edges;
		this.temp = temp;
		CreateGraph();	 
	}
	  
	private void CreateGraph()
	{
		// adding all the nodes

		foreach (Transform child in nodes.transform)
		{
			if (child.GetComponent<Node>() != null)
			{
				g.AddNode(child.GetComponent<Node>());		
			}
		}

		// adding all the edges
		foreach (Transform child in edges.transform)
		{
			if (child.GetComponent<Edge>() != null)
			{
				g.AddEdge(child.GetComponent<Edge>());
			}
		}
	}	

	/// <summary>
	/// Rebuilds the temporary links from the fixing nodes to the named road nodes; the links made
	/// earlier are destroyed first.
	/// </summary>
	public void ConnectCar()
	{
		// "Fixing" nodes are nodes that have been placed beneath the player
		GameObject fixingNodesGO = GameObject.Find("FixingNodes");
		Node n1 = null;
		Node n2 = null;

		// reset all the previous links created
		if (carConnected)
		{
			carConnected = false;
			foreach (Transform child in fixingNodesGO.transform)
			{
				n1 = child.GetComponent<Node>();
				for (int i = 0; i < n1.edges.Count; i++)
				{
					n1.edges[i].second.edges.Remove(n1.edges[i]);
					Object.Destroy(n1.edges[i].gameObject);		
				}
				n1.edges.Clear();
			}
		}

		// now, enumerate all the nodes and edges again, and connect them with the edge that was created
        GameObject playerGO = GM.Instance.Player.car != null ? GameObject.Find(GM.Instance.Player.car.name) : null;

        if (playerGO != null && fixingNodesGO != null)
        {
			foreach (Transform child in fixingNodesGO.transform)
			{
				// save child to n1
				n1 = child.GetComponent<Node>();
				g.AddNode(n1);

				// find another node with the same connection name
				n2 = GameObject.Find("Nodes/" + child.GetComponent<Node>().connection).GetComponent<Node>();

				GameObject gO = new GameObject();
				gO.transform.SetParent(temp.transform);
				gO.AddComponent<Edge>();
				gO.GetComponent<Edge>().first = n1;
				gO.GetComponent<Edge>().second = n2;

				g.AddEdge(gO.GetComponent<Edge>());
			}
            carConnected = true;
        }

	}

	// start is a node that has been set as the start node
	// end is a node that has been set as the goal node
	public void Astar (Node start, Node end)
	{
        // reset the nodes of the graph
        g.ResetNodes();

        // clear the previous stack if there was any
        stack.Clear();

        // clear the MinHeap before doing the calculation
        m.Clear();
             
		// Runs after the reset so a null call still leaves an empty path and cleared heap.
		if (start == null || end == null){
			return;
		}

		// mark the start node as seen (visited)
		start.seen = true;
		// set the cost because we start from the node
		start.cost = 0;

		//set the min to the starting node
		Node min = start;
		// and add the starting node to the MinHeap
		m.Add(min);

		 
		// AStar algorithm
                // go through the whole MinHeap until there are nodes left
        while (m.Count > 0)
		{

			//save the minimum node to min and remove it from the minheap
            min = m.Pop();
 
			// this is to check, if one of the first nodes in the network graph was already smaller than the path being looked at
			// this will stop the process early in such a case
            if ((end.cost != 0) && (end.cost < min.cost + min.predict)) {
                break;
            }

			// get the edges from the min
			int size = min.edges.Count;
            for (int i = 0; i < size; i++)
            {
				// start the loop from the same node than min, but later it will change
				// to the other point in the edge (the other point which is not min)
				Node count = min;
				// get the cost of the current edge
                float currentCost = min.edges[i].cost;
				// to check, which node from the edge is the other node we want to get
				if (min.edges[i].first == min)
				{
                	count = min.edges[i].second;
	   			}	  else  {
	   				count = min.edges[i].first;
	   			}

				// Here we calculate the distance to the end goal used in the A* search
				// You can remove it (and remove it from the if-else branches below) to turn it into
	   			// Dijkstra's algorithm
                float dis = Vector3.Distance(count.transform.position,
				                             end.transform.position);
				
				// if the current count is the first time we look at it
				if (!count.seen)
				{
					count.cost = min.cost + currentCost;            
					count.seen = true;
					count.predict = dis;
					count.path_from = min;
					
					// The end is never queued; its cost is only read by the early stop.
					if (count != end){               
			                   m.Add(count);
					}

				}else if (count.cost > min.cost + currentCost){
					// if the cost calculated when coming to this node is cheaper that the previous calculated cost,
					// then change the path and re-calculate	
					
					count.cost = min.cost + currentCost;            
					count.predict = dis;
					count.path_from = min;
					
					// Re-adding reorders the node in the heap after its cost fell.
					if (count != end){
						m.Remove(count);
						m.Add(count);
					}
                }
            }
			if (min != end && size == 0){
				 m.Pop();
			}

		}

		// An unreachable end has no path_from chain back to start and leaves the stack empty.
		Node path_iterator = end;

			// now backtrace the path from the goal to the start, and insert the nodes to
			// the stack in order, this will give out the order of the nodes the car should
			// follow in the graph
			while (path_iterator!= start)
			{
				if (path_iterator == null)
				{
					stack.Clear();
					return;
				}
				stack.Insert(0, path_iterator);
				path_iterator = path_iterator.path_from;
			}
            stack.Insert(0, path_iterator);
	}
}
