/*
 * Node is one graph node of a path search, with its cost, predicted remaining cost, link back and
 * edges. CompareTo sorts nodes by cost plus prediction, lowest first.
 */
using UnityEngine;
using System.Collections.Generic;

public class Node : MonoBehaviour, System.IComparable
{
  //Public things
  public bool            seen;
  public Node           path_from; //direction on lane
  public float          cost;
  public float          predict;
  public string          connection;
  public bool 			next;
  public bool 			target;
  public List<Edge>  edges = new List<Edge>();



  //Node
  public Node()
  {
  }

  //Compare for sorting
  public int CompareTo(System.Object obj)
  {
    Node    node;
    float   temp;
    
    //One step
    node  = (Node)obj;
    temp  = cost + predict - (node.cost + node.predict);
    if( temp == 0 ) return 0;
    // The result is reduced to -1 or 1, so the size of the difference does not matter.
    return (int)Mathf.Sign(temp);
  }
}
