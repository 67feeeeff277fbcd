/*
 * Compatibility results; Incompatible is 0, so an unset value reads as Incompatible.
 */
namespace JALVIVIK.Vehicle
{
	public enum Compatibility
	{
		Incompatible,
		Compatible,
		Brand,
		Midpipe,
		Manifold,
		Distribution,
		Size
	}
}
