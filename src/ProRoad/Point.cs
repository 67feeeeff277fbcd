/*
 * Defines a Type enum with explicit values, from Outside = 0 to Road = 4.
 */
using UnityEngine;

namespace JALVIVIK.ProRoad
{
	public class Point 
	{
		public enum Type
		{
			Outside			= 0,
			Indentation		= 1,	
			Shoulder		= 2,
			RoadSide		= 3,
			Road			= 4
		}
	}
}
