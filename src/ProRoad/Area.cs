/*
 * Declares an empty Area class in the ProRoad namespace, with no members.
 */
using UnityEngine;

namespace JALVIVIK.ProRoad
{
	public class Area
	{
	}
}
