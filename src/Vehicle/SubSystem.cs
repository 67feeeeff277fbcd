/*
 * Vehicle subsystems: None is 0, then Hull through Instrument are 1 to 6.
 */
namespace JALVIVIK.Vehicle
{
	public enum SubSystem
	{
		None,
		Hull,
		Power,
		Drive,
		Electric,
		Cooling,
		Instrument
	}
}
