/*
 * Sets this node's 3D visibility from its grandparent's component. It is visible only when that
 * component's id is Body, Frame or DifferentialBox. Without a grandparent, the value from
 * base.Init is left alone.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class EmptyNode : VComp
	{
		public override void Init ()
		{
			base.Init ();

			if (transform.parent != null && transform.parent.parent != null) 
			{
				VComp comp = transform.parent.parent.gameObject.GetComponent<VComp> ();
				if (comp.Id == VComponent.Body || comp.Id == VComponent.Frame || comp.Id == VComponent.DifferentialBox) 
				{
					Visible3D = true;
				} else 
				{
					Visible3D = false;
				}
			}
		}
	}
}
