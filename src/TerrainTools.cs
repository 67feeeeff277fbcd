using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK
{
	/// <summary>
	/// Ground lookups on the active terrains, for code that has no car at hand.
	/// </summary>
	public static class TerrainTools
	{
		public static float GetGroundHeight(Vector3 pos)
		{
			return CarLogic.GetGroundHeight(pos);
		}

		public static Vector3 GetGroundPosition(Vector3 pos)
		{
			return new Vector3(pos.x, GetGroundHeight(pos), pos.z);
		}
	}
}
