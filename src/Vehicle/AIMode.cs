/*
 * Eight AI modes, with None at 0 as any unset field's default.
 */
namespace JALVIVIK.Vehicle
{
	public enum AIMode
	{
		None,
		Stop,
		Ready,
		Player,
		Race,
		Finish,
		Reset,
		Parking
	}
}
