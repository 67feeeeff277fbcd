using JALVIVIK.SurfaceMap;
using UnityEngine;
using Xunit;

namespace Tests.World
{
	/// <summary>SurfaceMap reads its map file at Start and answers the surface under a point.</summary>
	public class SurfaceMapTests : EngineTest
	{
		[Fact]
		public void SurfaceMapAnswersTheSurfaceUnderAPointAndTheDefaultOutsideIt()
		{
			SurfaceMap map = new GameObject("SurfaceMap").AddComponent<SurfaceMap>();
			map.surfaceMap = Resources.Load<TextAsset>("SurfaceMaps/Plain");
			map.defaultSurface = SurfaceType.SNOW;
			SurfaceMap empty = new GameObject("Empty").AddComponent<SurfaceMap>();
			EngineLoop.Step(0.02f);

			// Four 25 m wide strips across the 100 m square: grass, tarmac, gravel, sand.
			Assert.Equal(SurfaceType.GRASS, map.GetSurfaceType(new Vector3(10, 0, 90)));
			Assert.Equal(SurfaceType.TARMAC, map.GetSurfaceType(new Vector3(30, 40, 60)));
			Assert.Equal(SurfaceType.GRAVEL, map.GetSurfaceType(new Vector3(60, 0, 10)));
			Assert.Equal(SurfaceType.SAND, map.GetSurfaceType(new Vector3(90, 0, 90)));
			Assert.Equal(SurfaceType.SNOW, map.GetSurfaceType(new Vector3(150, 0, 50)));
			Assert.Equal(SurfaceType.DIRT, empty.GetSurfaceType(new Vector3(30, 0, 60)));
		}
	}
}
