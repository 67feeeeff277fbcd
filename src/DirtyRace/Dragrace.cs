/*
 * A drag race is a TimeLap race whose initialisation adds nothing to the base one.
 */
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public class Dragrace : TimeLap
	{
		protected override void InitRace()
		{
			base.InitRace();
		}
	}
}
