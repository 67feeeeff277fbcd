namespace JALVIVIK.DirtyRace
{
	public enum Language
	{
		/// <summary>
		/// NONE is -1, outside the explicit 0 to 21 range of real languages.
		/// </summary>
		NONE = -1,
		ENG = 0,
		AUS = 1,
		HUN = 2,
		DAN = 3,
		TUR = 4,
		UKR = 5,
		CZE = 6,
		ROM = 7,
		FRA = 8,
		GER = 9,
		ESP = 10,
		RUS = 11,
		POL = 12,
		BRA = 13,
		NED = 14,
		Italian = 15,
		Spanish_LA = 16,
		Simplified_Chinese = 17,
		Traditional_Chinese = 18,
		Korean = 19,
		Swedish = 20,
		Norwegian = 21
	}
}
