/*
 * Two track types: CIRCUIT at 0, the default, and STAGE at 1.
 */
namespace JALVIVIK.Vehicle
{
	public enum TrackType
	{
		CIRCUIT,
		STAGE
	}
}
