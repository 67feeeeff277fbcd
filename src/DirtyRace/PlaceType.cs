/*
 * Four place kinds, numbered from PARKING at 0 to TEMP_PARKING at 3.
 */
namespace JALVIVIK.DirtyRace
{
	public enum PlaceType
	{
		PARKING,
		STORAGE,
		MECHANIC,
		TEMP_PARKING
	}
}
