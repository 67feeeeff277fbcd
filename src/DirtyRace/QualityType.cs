/*
 * Six quality levels, numbered from FASTEST at 0 to FANTASTIC at 5.
 */
namespace JALVIVIK.DirtyRace
{
	public enum QualityType
	{
		FASTEST,
		FAST,
		SIMPLE,
		GOOD,
		BEAUTIFUL,
		FANTASTIC
	}
}
