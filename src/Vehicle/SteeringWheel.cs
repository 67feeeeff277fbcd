/*
 * Holds a steering-wheel angle in degrees and turns the SteeringWheelCenter transform around its
 * local z axis to match. The angle is applied once Init has run.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{

	public class SteeringWheel : VComp
	{

		public enum SteeringWheelMaterial
		{
			plastic,
			leather,
			polishedWood
		}

		public SteeringWheelMaterial material;
		public float SteeringWheelAngle
		{
			set
			{
				// The transform is only touched when the angle actually changes.
				if (value != steeringWheelAngle)
				{
					steeringWheelAngle = value;
					RotateSteeringWheel();
				}
			}
		}
		private float steeringWheelAngle;

		public Transform SteeringWheelCenter;

		public override void Init()
		{
			base.Init();
			// Applies any angle that was set before init, since RotateSteeringWheel ignored it
			// then.
			RotateSteeringWheel();
		}

		private void RotateSteeringWheel()
		{
			if (!inited || SteeringWheelCenter == null)
				return;

			SteeringWheelCenter.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, steeringWheelAngle));
		}


		public override string GetDetailedInfo(string str)
		{
			// The label key is built from the enum name, e.g. "material.leather".
			str = str.Replace("[material]", GetLabelForDetailedInfo(string.Format("material.{0}", material.ToString())));

			return str;
		}
	}
}
