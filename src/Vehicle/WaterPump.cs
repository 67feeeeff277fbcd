/*
 * Coolant pump part with no state beyond VComp; SetProp suppresses any exception raised by the
 * base.
 */
using UnityEngine;
using JALVIVIK.DirtyRace;

namespace JALVIVIK.Vehicle
{
	public class WaterPump : VComp
	{
		public override void Init ()
		{
			base.Init ();
		}


		#region Data
		
		public override void SetProp (VProp newProp)
		{
			try 
			{
				base.SetProp (newProp);
			} catch 
			{
			}
		}

		public override VProp GetProp ()
		{
			VProp newProp = base.GetProp ();
			return newProp;
		}

		#endregion
	}
}
