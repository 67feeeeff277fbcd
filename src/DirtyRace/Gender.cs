/*
 * Two gender values: Male is 0 and the default, Female is 1.
 */
namespace JALVIVIK.DirtyRace
{
	public enum Gender
	{
		Male,
		Female
	}
}
