/*
 * Anti-roll bar part whose effective Power is its stiffness times the wear modifier.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class AntiRollBar : VComp
	{
		public static float MaxAntirollValue = 7f;

		public bool isFront;

		public float antiRollValue = 1.3f;

		public float Power
		{
			get
			{
				return antiRollValue * modifier;
			}
		}

		public AntiRollBar() { }

		public override void Init()
		{
			base.Init();
			antiRollValue = Mathf.Clamp(antiRollValue, 1f, MaxAntirollValue);
		}

		public override string GetDetailedInfo (string str)
		{
			// Displayed as the value times ten, rounded, so 1.3 reads 13; Init clamps the value to
			// 1–7.
			str = str.Replace("[diameter]", Mathf.Round(antiRollValue * 10).ToString());
			return str;
		}
	}
}
