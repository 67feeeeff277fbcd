/*
 * Vehicle modes None, Edit, Drive and All, numbered 0 to 3.
 */
namespace JALVIVIK.Vehicle
{
	public enum VMode
	{
		None,
		Edit,
		Drive,
		All
	}
}
