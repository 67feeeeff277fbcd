/*
 * Provides the orderings used to rank drivers, plus the Midpoint record that makes up
 * Race.Midline. PositionComparer puts finished drivers first, by their result position, and orders
 * the unfinished ones by dnfPosition. SpeedComparer and NpcComparer both sort in descending order,
 * by top speed or by power times AI skill.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	internal class PositionComparer : IComparer<Driver>
	{
		public PositionComparer() 
		{

		}
		
		public int Compare(Driver a, Driver b)
		{
			// A driver counts as finished only when its AI is Finish or Stop and its result is
			// marked finished.
			bool raceFinsished_A = (a.AI == AIMode.Finish || a.AI == AIMode.Stop) && a.result.finished;
			bool raceFinsished_B = (b.AI == AIMode.Finish || b.AI == AIMode.Stop) && b.result.finished;
			if (!raceFinsished_A && !raceFinsished_B) {
				// When neither driver has finished, the higher dnfPosition sorts first.
				return b.dnfPosition - a.dnfPosition;
			}
			else if (raceFinsished_A && raceFinsished_B) {
				// Finished drivers sort by ascending result position and always come before
				// unfinished ones.
				return a.result.position - b.result.position;
			}
			else if (raceFinsished_A) {return -1;}
			return 1;
		}
	}
	
	internal class SpeedComparer : IComparer<Driver>
	{
		public SpeedComparer() 
		{
		}
		
		public int Compare(Driver a, Driver b)
		{
			// Sorts in descending order. The int cast truncates gaps under 1, so 200.9 and 200.4
			// compare as equal.
			return (int)(b.result.topSpeed - a.result.topSpeed);
		}
	}
	
	internal class NpcComparer : IComparer<Driver>
	{
		public NpcComparer() 
		{
		}
		public int Compare(Driver a, Driver b)
		{
			// Sorts in descending order of MaxPower times the AI's npcSkill, with the same
			// truncation to int.
			return (int)(b.car.MaxPower * b.car.GetAI().npcSkill  - a.car.MaxPower * a.car.GetAI().npcSkill);
		}
	}

	public class Midpoint
	{
		/// <summary>
		/// Cumulative XZ distance from the start of Midline up to this point.
		/// </summary>
		public float distance;
		public Vector3 position = Vector3.zero;
	
		public Midpoint(Vector3 pos, float dist)
		{
			position = pos;
			distance = dist;
		}
	}
}
