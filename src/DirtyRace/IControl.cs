/*
 * Internal interface pairing an input-processing call with a profile setter keyed by name.
 */
namespace JALVIVIK.DirtyRace
{
	internal interface IControl
	{
		void ProcessInput();

		void SetProfile(string name);
	}
}
