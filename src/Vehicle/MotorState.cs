/*
 * Four motor states: None at 0, then Start, Idle and Stop.
 */
namespace JALVIVIK.Vehicle
{
	public enum MotorState
	{
		None,
		Start,
		Idle,
		Stop
	}
}
