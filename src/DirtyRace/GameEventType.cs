/*
 * Game event categories; ERROR is -1, so GAME through UI are numbered 0 to 3.
 */
namespace JALVIVIK.DirtyRace
{
	public enum GameEventType
	{
		ERROR = -1,
		GAME,
		RACE,
		CAR,
		UI
	}
}
