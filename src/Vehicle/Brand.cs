/*
 * Sixteen brand values; None is 0, the default for unset fields.
 */
namespace JALVIVIK.Vehicle
{
	public enum Brand
	{
		None,
		Walea,
		MuscleCar,
		SmallCar,
		Buthanbang,
		Narnoo,
		Wanja,
		Jingu,
		Magura,
		Burnu,
		Euroa1,
		Euroa2,
		NicoOil,
		Panania,
		Camira,
		Kanji
	}
}
