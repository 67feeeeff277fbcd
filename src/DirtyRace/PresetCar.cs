/*
 * Five preset car values: ANY is 0, then WRECK to PERFECT are 1 to 4.
 */
namespace JALVIVIK.DirtyRace
{
	public enum PresetCar
	{
		ANY,
		WRECK,
		BAD,
		GOOD,
		PERFECT
	}
}
