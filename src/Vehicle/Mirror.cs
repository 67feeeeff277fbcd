/*
 * Vehicle component with no behaviour of its own; initialisation and property load and save all go
 * to the base component.
 */
using UnityEngine;
namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// Mirror
    /// </summary>
	public class Mirror : VComp
    {
		public override void Init()
		{
			base.Init();
		}

		public override void SetProp(VProp newProp)
		{
			// Any exception while loading properties is swallowed, so bad property data never
			// stops the caller.
			try 
			{
				base.SetProp(newProp);
			} catch {}
		}

		public override VProp GetProp()
		{
			VProp prop = base.GetProp();
			return prop;
		}
	}
}
