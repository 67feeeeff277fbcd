/*
 * Bumper part carrying a front flag, a height and a downforce switch; it adds no behaviour beyond
 * base property handling and shows its mass in info text.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class Bumper : VComp
	{
		public bool isFront;

		public float height = 0.2f;

		public bool applyDownForce = true;

		public Bumper() { }

		public override void Init()
		{
			base.Init();
		}

		public override void SetProp(VProp newProp)
		{
			try {
				base.SetProp(newProp);
			}
			catch { }
		}

		public override VProp GetProp()
		{
			VProp prop = base.GetProp();
			return prop;
		}
		public override string GetDetailedInfo (string str)
		{
			str = str.Replace("[mass]", string.Format("{0:F0}", mass));
			return str;
		}
	}
}
