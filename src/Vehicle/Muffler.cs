/*
 * Exhaust muffler part that mirrors its model when mounted on a left-side point and wears with
 * engine RPM. It writes its type and performance rate into detail text, and it fits only a midpipe
 * whose CheckFit accepts its name and brand.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class Muffler:VComp
	{
		public Transform TipPosition;

		public float performanceRate = 1f;

		[HideInInspector]
		public bool isLeft = false;

		public bool vertical = false;

		public bool sideSkirt = false;

		public Vector3 mirroringScale = Vector3.one;

		public override void Init()
		{
			base.Init();
			// A mount point name ending in "L" counts as left.
			this.isLeft = base.mountPoint != null && base.mountPoint.EndsWith("L");
			Transform model = VFactory.FindChild(base.transform, "3D");
			if (model != null && base.mountPoint != null)
			{
				model.localScale = ((!this.isLeft) ? Vector3.one : this.mirroringScale);
			}
		}

		private void Update()
		{
			// Wear runs when the tick lands on a multiple of a frame-rate-scaled interval, e.g.
			// 2000 at 60 fps, rounded to a whole number of frames, at least one.
			if (base.inited && this.tick++ % Mathf.Max(1, Mathf.RoundToInt(2000f * Time.deltaTime * 60f)) == 0 && base.car.RPM > 0f && this.modifier > 0.1f)
			{
				// Wear is proportional to car RPM on each qualifying frame.
				base.modifier -= base.car.RPM * 3E-07f;
			}
		}

		public override void SetProp(VProp newProp)
		{
			try
			{
				// Any exception from the base SetProp is swallowed.
				base.SetProp(newProp);
			}
			catch
			{
			}
		}

		public override VProp GetProp()
		{
			VProp prop = base.GetProp();
			return prop;
		}

		public override string GetDetailedInfo(string str)
		{
			string id = "rear";
			id = ((!this.vertical) ? id : "vertical");
			// Side skirt takes priority over vertical, which takes priority over rear.
			id = ((!this.sideSkirt) ? id : "skirt");
			str = str.Replace("[mufflertype]", base.GetLabelForDetailedInfo($"mufflertype.{id}"));
			// E.g. a rate of 1.15 shows "15%", and a rate of exactly 1 shows "-".
			str = str.Replace("[performance]", (performanceRate == 1f) ? "-" : $"{(performanceRate - 1f) * 100f:F0}%");
			return str;
		}

		protected override Compatibility InternalCheckCompatibility(VComp comp)
		{
			if (comp.Id == VComponent.ExhaustMidpipe)
			{
				ExhaustMidpipe exhaustMidpipe = (ExhaustMidpipe)comp;
				if (exhaustMidpipe.CheckFit(base.name, this.brand.ToString()))
				{
					return Compatibility.Compatible;
				}
				return Compatibility.Midpipe;
			}
			return Compatibility.Incompatible;
		}
	}
}
