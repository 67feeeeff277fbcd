/*
 * One slot in a parking house, holding its id, current and last car names, type and availability,
 * with VProp conversion used by ParkingManager's Save and Load.
 */
using System;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public class ParkingPlace
	{
		public string id;
		public string car;
		public string lastCar;
		
		public PlaceType placeType;
		
		public bool available;

		#region Methods
		#region Public

        public bool IsEmpty
		{
			get { return string.IsNullOrEmpty(car); }
		}
		
		/// <summary>
		/// Every type except STORAGE can hold a car.
		/// </summary>
		public bool IsPossibleParking
		{
			get { return placeType != PlaceType.STORAGE; }
		}

        public VProp GetProp()
        {
            var prop = new VProp();
			
			prop.SetString("id", id);
			prop.SetString("placeType", placeType.ToString());
			prop.SetBool("available", available);
			prop.SetString("car", car);
			prop.SetString("lastCar", lastCar);

			return prop;
        }

        public void SetProp(VProp prop)
        {
				 	 
			try
			{
				// A missing or unknown placeType makes Enum.Parse throw, and then available, car
				// and lastCar keep their current values.
				placeType = (PlaceType)Enum.Parse(typeof(PlaceType), prop.GetString("placeType", string.Empty));
				
				available = prop.GetBool("available", available);
				car = prop.GetString("car", car);
				lastCar = prop.GetString("lastCar", lastCar);
			}		
			catch 
			{
				
			}    	
        }

		#endregion
		#endregion

	}
}
