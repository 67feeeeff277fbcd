/*
 * Declares an empty sealed TerrainModifier class with obsolete-use warnings turned off.
 */
using UnityEngine;

#pragma warning disable 0618 // ignore obsolete warnings

namespace JALVIVIK.ProRoad
{
	public sealed class TerrainModifier {
	}
}
