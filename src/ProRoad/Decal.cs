/*
 * An empty component; Unity adds a MeshFilter and MeshRenderer alongside it when attached.
 */
using UnityEngine;

namespace JALVIVIK.ProRoad
{
	[RequireComponent(typeof(MeshFilter))]
	[RequireComponent(typeof(MeshRenderer))]
	public class Decal : MonoBehaviour 
	{
	}
}
