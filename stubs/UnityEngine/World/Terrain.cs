// Stand-in for the Unity engine's Terrain and TerrainData. There is no heightmap: a terrain is flat,
// so SampleHeight answers 0 (the height above the terrain's own position), and 0 as well without
// terrain data.
using System.Collections.Generic;

namespace UnityEngine
{
	public class TerrainData : Object
	{
		public Vector3 size;
	}

	public class Terrain : Behaviour
	{
		public TerrainData terrainData;
		public float basemapDistance = 1000f;

		/// <summary>The enabled terrains on active game objects.</summary>
		public static Terrain[] activeTerrains
		{
			get
			{
				List<Terrain> found = new List<Terrain>();
				foreach (Terrain t in FindObjectsOfType<Terrain>())
				{
					if (t.isActiveAndEnabled) found.Add(t);
				}
				return found.ToArray();
			}
		}

		public float SampleHeight(Vector3 worldPosition)
		{
			return 0f;
		}
	}
}
