/*
 * Nine surface types, numbered from TARMAC at 0 to SALTLAKE at 8.
 */
namespace JALVIVIK.SurfaceMap
{
	public enum SurfaceType
	{
		TARMAC,
		RACETARMAC,
		GRAVEL,
		DIRT,
		MUD,
		SNOW,
		SAND,
		GRASS,
		SALTLAKE
	}
}
