/*
 * Serializable material entry with day and night colors; defaultColor is still serialized but
 * hidden in the Inspector.
 */
using System;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	[Serializable]
	public struct TOD_MaterialProperty
	{
		public Material material;

		public Color dayColor;

		public Color nightColor;

		[HideInInspector]
		public Color defaultColor;
	}
}
