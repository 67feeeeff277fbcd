using UnityEngine;

/// <summary>
/// Links two nodes with a stored traversal cost; only the fields are held here, any pathfinding
/// reads them elsewhere.
/// </summary>
public class Edge : MonoBehaviour {
    public Node first;                          //A reference to Node1
    public Node second;                         //A reference to Node2
    public float cost;                          //The path distance between Node1 and Node2
 }
