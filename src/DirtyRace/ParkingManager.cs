/*
 * Singleton that keeps the player's cars assigned to places across eight fixed parking houses and
 * reacts to GM events. Reset builds the houses, Validate reconciles places with the player's car
 * list, and the Move methods place cars. Placement scans houses in list order, so garage is
 * checked first. Entering a parkhouse moves cargo and fuel into an owned house or offers it for
 * sale, and the purchase answer reuses activeParkingHouse from that event. Load and Save store
 * each house and place as a serialized VProp under keys built from the profile id.
 */
using UnityEngine;
using System.Collections.Generic;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public sealed class ParkingManager
	{
		public string activeParkingHouse;
		public CarLogic selectedCar;
		
		/// <summary>
		/// Created when the type is initialized; the private constructor then subscribes to the
		/// static GM events.
		/// </summary>
		private static readonly ParkingManager instance = new ParkingManager();
		
		List<ParkingHouse> parkings = new List<ParkingHouse>();
		

		private ParkingManager()
		{	
			GM.OnUIEvent += ProcessUIEvent;
			GM.OnGameEvent += ProcessGameEvents;
			
			// Validate returns early while GM has no player or car list, so at this point it may
			// only build the houses.
			Reset();
			Validate(true);
		}

		~ParkingManager()
		{
			GM.OnUIEvent -= ProcessUIEvent;
			GM.OnGameEvent -= ProcessGameEvents;			
		}
		
		public static ParkingManager Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Counts owned PARKING places only, so mechanic, storage and motel places are excluded.
		/// With only garage owned this is 9 (garage_2 to garage_10), or 8 once Validate has made
		/// garage_10 unavailable for a player who is not REVHEAD.
		/// </summary>
		public int MaxNumberOfCars
		{
			get
			{
				int count = 0;
				foreach (var parking in parkings)
				{
					foreach (var place in parking.places)
					{
						if (place.placeType == PlaceType.PARKING && place.available)
						{
							count++;
						}
					}
				}
				
				return count;
			}
		}
		
		public void Reset()
		{
			parkings.Clear();
			
			// Arguments are id, place count, type, owned, price and can volume. List order
			// matters: MoveCarToGarage uses parkings[0].places[0], which is garage_0, and every
			// placement scan starts with garage.
			parkings.Add(new ParkingHouse("garage", 11, PlaceType.PARKING, true, 	0, 		20));
			parkings.Add(new ParkingHouse("medium_a", 4, PlaceType.PARKING, false, 	60000, 	30));
			parkings.Add(new ParkingHouse("large_a", 6, PlaceType.PARKING, false, 	100000, 40));
			parkings.Add(new ParkingHouse("small_a", 2, PlaceType.PARKING, false, 	20000, 	20));
			
			parkings.Add(new ParkingHouse("medium_b", 4, PlaceType.PARKING, false, 	60000, 	30));
			parkings.Add(new ParkingHouse("small_b", 2, PlaceType.PARKING, false, 	20000, 	20));
			parkings.Add(new ParkingHouse("large_b", 6, PlaceType.PARKING, false, 	100000, 40));
			
			parkings.Add(new ParkingHouse("motel", 1, PlaceType.TEMP_PARKING, true, 0, 	0));
			
						
			// Charlie store items
			SetPlaceType("garage_0", PlaceType.MECHANIC);
			// garage_1 becomes STORAGE, which makes garage the only house where HasStorage is true
			// and keeps cars off that place; garage_0 is the MECHANIC place that
			// IsMechanicSlotFree checks.
			SetPlaceType("garage_1", PlaceType.STORAGE);
			
			// By default all possible places in the key places are busy
			// We need to move in better place active car and all cars from carlist
			Validate(true);
		}
		
		private void ProcessGameEvents(string eventName, string data)
		{
			switch(eventName) 
			{
				// Entering outside a race sets the car to AIMode.Stop; the refusing branches below
				// set it back to Player.
				case "EnteringParkhouse":
					if (GM.Instance.Player != null && GM.Instance.Player.car != null && !RaceManager.Instance.IsRacing)
					{
						GM.Instance.Player.AI = AIMode.Stop;
					}
					
					// "the_garage" maps to house "garage": cargo is unloaded first, then entry
					// goes ahead only on foot or while the mechanic place is empty.
					if (data == "the_garage")
					{
                        Driver player = GM.Instance.Player;
                        ParkingHouse garage = GetParkingHouse("garage");
                        if (player == null || garage == null)
                        {
                            break;
                        }

                        garage.TransferCargo();
                        
						// If car is damaged and there is no free mechanic places we cancel entering.
						CarLogic car = player.car;
						if (car == null || (car != null && IsMechanicSlotFree("garage")))
						{
							activeParkingHouse = "garage";
							GM.Instance.Event(GameEventType.GAME, "Garage");
						}
						else
						{
							GM.Instance.Player.AI = AIMode.Player;
						}
					}
					else
					{
						// Set before the ownership check because the answer to the buy dialog,
						// handled in ProcessUIEvent, reads it.
						activeParkingHouse = data;
						if (IsParkingHouseAvailable(activeParkingHouse))
						{
                            ParkingHouse parking = GetParkingHouse(activeParkingHouse);
                            if (parking != null)
                            {
                                parking.TransferCargo();
                            }

							TransferFuel(data);
							GM.Instance.gameController.SwitchMode(GameController.Mode.PARKING);
						}
						else if (!RaceManager.Instance.IsRacing)
						{
							float price = GetParkingHousePrice(activeParkingHouse);
							GM.Instance.DialogWithParam<float>("Charlie", "buy_parkhouse", price);
						}
					}
					break;
			}
			
		}
		
		private void ProcessUIEvent(string eventName, string data)
		{
			switch(eventName) 
			{
				// Buys activeParkingHouse, the one set by the last EnteringParkhouse event; the
				// price is checked against Profile.balance and deducted from the player's Balance.
				case "answer_buy_parkhouse":
					float price = GetParkingHousePrice(activeParkingHouse);
					if (Profile.balance >= price) 
					{
						BuyParkingHouse(activeParkingHouse);
						GM.Instance.Player.Balance -= price;
						
						GM.Instance.Dialog("Charlie", "parkhouse_purchased");
						GM.Instance.gameController.SwitchMode(GameController.Mode.PARKING);
					}
					else
					{
						GM.Instance.Dialog("Charlie", "buy_parkhouse_no_money");
						GM.Instance.Player.AI = AIMode.Player;
					}
					break;
				
				case "answer_reject_to_buy_parkhouse":
					GM.Instance.Player.AI = AIMode.Player;
					break;
			}
		}

		public ParkingHouse GetParkingHouse(string id)
		{
			foreach(var parking in parkings)
			{
				if (parking.id == id)
				{
					return parking;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// True if garage has any available, empty PARKING or MECHANIC place; its STORAGE place is
		/// ignored.
		/// </summary>
		public bool HasFreeParkingAtCharlie()
		{
			ParkingHouse parkingHouse = GetParkingHouse("garage");
			
			foreach (var place in parkingHouse.places)	
			{
                if (place.placeType != PlaceType.PARKING && place.placeType != PlaceType.MECHANIC)
                {
                    continue;
                }

                if (place.available && string.IsNullOrEmpty(place.car))
                {
                    return true;
                }
			}
			
			return false;
		}

		/// <summary>
		/// Clears the car everywhere, then prefers the place that last held it if that place is
		/// empty, not storage and, with parkingOnly, of PARKING type; its availability is not
		/// checked. Otherwise it takes the first available, empty, non-storage place in list order.
		/// If nothing fits, the car stays unplaced.
		/// </summary>
		public void MoveCarToNextFreeParkingPlace(string car, bool parkingOnly = true)
		{
			// Remember the place that last held this car, since removal clears it
			string lastPlaceId = null;
			foreach (var parking in parkings)
			{
				foreach (var place in parking.places)
				{
					// Only the first match is kept when several places name the car as lastCar.
					if (lastPlaceId == null && place.lastCar == car)
					{
						lastPlaceId = place.id;
					}
				}
			}
			
			// Remove car from any position in any parking house
			RemoveCar(car);
			
			// Find last parking house if presents
			foreach (var parking in parkings)
			{
				foreach (var place in parking.places)	
				{
					if (lastPlaceId != null && place.id == lastPlaceId)
					{
						if (place.IsEmpty && place.IsPossibleParking)
						{
							if (!parkingOnly || place.placeType == PlaceType.PARKING)
							{
								place.car = car;
								place.lastCar = car;
								Dump();
								return;
							}
						}
					}
				}
			}
			
			
			// This fallback does not record lastCar on the chosen place.
			foreach (var parking in parkings)
			{
				foreach (var place in parking.places)	
				{
					if (place.IsPossibleParking && place.available && place.IsEmpty)
					{
						if (!parkingOnly || place.placeType == PlaceType.PARKING)
						{
							place.car = car;
							Dump();
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears the car, puts it on garage_0 (the mechanic place after Reset) without checking
		/// availability, and sends the car that held that place to the next free PARKING place.
		/// </summary>
		public void MoveCarToGarage(string car)
		{
			RemoveCar(car);
			string _carOnTheFirstPlace = null;

			if (!string.IsNullOrEmpty(parkings[0].places[0].car))
			{
				_carOnTheFirstPlace = parkings[0].places[0].car;
			}

			if (_carOnTheFirstPlace == car)
			{
				return;
			}
			
			// Remove regardless
			foreach (var parking in parkings)
			{
				foreach (var place in parking.places)	
				{
					if (place.car == car)
					{
						place.car = null;
					}
				}
			}
			
			// Move to first car
			parkings[0].places[0].car = car;
			
			// Move busy car to other place
			if (!string.IsNullOrEmpty(_carOnTheFirstPlace))
			{
				MoveCarToNextFreeParkingPlace(_carOnTheFirstPlace);
			}
		}

		/// <summary>
		/// Storage places lose car and lastCar, cars missing from the list are cleared, garage_10
		/// is available only to a REVHEAD player, and duplicate placements keep the first in list
		/// order. A listed car with no place is parked at the next free place, except the active
		/// car, which goes to garage_0 only when init is true. For example, a car on both garage_2
		/// and medium_a_0 is cleared from medium_a_0.
		/// </summary>
		public void Validate(bool init = false)
		{
			if (GM.Instance == null || GM.Instance.Player == null || GM.Instance.Player.CarList == null)
			{
				return;
			}
			
			// 1. Remove cars that don't exist in carlist
			// 2. Check if a place is possible
			// 3. Some places may not be avaialable because of some reasons
			foreach (var parking in parkings)
			{
				foreach (var place in parking.places)	
				{
					if (!place.IsPossibleParking)
					{
						place.car = null;
						place.lastCar = null;
						continue;
					}
					
					if (!place.IsEmpty)
					{
						if (!GM.Instance.Player.CarList.Contains(place.car))
						{
							place.car = null;
						}
					}
					// This overrides the flag the house's Available setter gave the place,
					// including after a purchase or a load.
					if (place.id == "garage_10") // Workshop only for mechanics
					{
						place.available = GM.Instance.Player.Skill == Driver.Skills.REVHEAD;
					}
				}
			}
			
			// Check for individual car
			foreach (var car in GM.Instance.Player.CarList)
			{
				bool exist = false;
				
				foreach (var parking in parkings)
				{
					foreach (var place in parking.places)	
					{
						if (place.car == car)
						{
							if (exist) // Check double places
							{
								place.car = null;								
							}
							
							exist = true;
						}
					}
				}
				
				
				if (!exist) // Car in carlist not exist in any parking house
				{
					if (GM.Instance.Player.car == null || GM.Instance.Player.car.name != car)
					{
						MoveCarToNextFreeParkingPlace(car);
					}
					else // Player car
					{
						// On later validations an unplaced active car is left without a place.
						if (init) // First time
						{
							MoveCarToGarage(car);
						}
					}
				}
			}
			
			Dump();
		}
		
		/// <summary>
		/// Index counts PARKING places only, but the id uses the raw place position: garage with
		/// index 0 returns garage_2, because garage_0 and garage_1 are mechanic and storage.
		/// Returns an empty string when the index is out of range or the house is unknown.
		/// </summary>
		public string GetParkingPlaceIdForIndex(string id, int index)
		{
			int jcounter = 0;
			
			foreach (var parking in parkings)
			{
				if (parking.id == id)
				{
					for (int i = 0; i < parking.places.Count; i++)
					{
						if (parking.places[i].placeType == PlaceType.PARKING)
						{
							if (jcounter == index)
							{
								return string.Format("{0}_{1}", id, i.ToString());
							}
							
							jcounter++;
						}
					}
				}
			}
			
			return string.Empty;
		}

		/// <summary>
		/// Counts PARKING places only, 9 for garage; -1 separates an unknown house from one that
		/// has no parking places.
		/// </summary>
		public int GetParkingPlaceCount(string id)
		{
			foreach (var parking in parkings)
			{
				if (parking.id == id)
				{
					int counter = 0;
					
					foreach (var place in parking.places)
					{
						if (place.placeType == PlaceType.PARKING)
						{
							counter++;
						}
					}
					
					return counter;
				}
			}
			
			return -1;
		}
		
		public bool GetPlaceIsAvailable(string id)
		{
			foreach (var parking in parkings)
			{
				foreach (var place in parking.places)
				{
					if (id == place.id)
					{
						return place.available;
					}
				}
			}
			
			return false;	
		}
		
		public string GetCarForPlace(string id) {
			foreach (var parking in parkings)
			{
				foreach (var place in parking.places)
				{
					if (id == place.id)
					{
						return place.car;
					}
				}
			}
			
			return null;	
		}
		
		/// <summary>
		/// Clears the car everywhere, then takes the first empty PARKING or TEMP_PARKING place in
		/// that house, ignoring availability and recording lastCar. If the house is full, the car
		/// ends up with no place.
		/// </summary>
		public void MoveCar(string car, string parkingHouse)
		{
			RemoveCar(car);
			
			foreach (var parking in parkings)
			{
				if (parking.id == parkingHouse)
				{
					foreach (var place in parking.places)
					{
						if (place.IsEmpty && place.IsPossibleParking)
						{
							if (place.placeType == PlaceType.PARKING || place.placeType == PlaceType.TEMP_PARKING)
							{
								place.car = car;
								place.lastCar = car;
								return;
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Any empty, non-storage place counts, MECHANIC included, and availability is not checked.
		/// </summary>
		public bool HasFreeSpaceIn(string parkingHouse)
		{
			foreach (var parking in parkings)
			{
				if (parking.id == parkingHouse)
				{
					foreach (var place in parking.places)
					{
						if (place.IsEmpty && place.IsPossibleParking)
						{
							return true;
						}
					}
				}
			}
			
			return false;
		}

		/// <summary>
		/// Reports only the first MECHANIC place of the house; false for a house without one or for
		/// an unknown id.
		/// </summary>
		public bool IsMechanicSlotFree(string id)
		{
			foreach (var parking in parkings)
			{
				if (parking.id == id)
				{
					foreach (var place in parking.places)
					{
						if (place.placeType == PlaceType.MECHANIC)
						{
							return place.IsEmpty;
						}
					}
				}
			}
			
			// should not happen
			return false;
		}
		
		/// <summary>
		/// Clears lastCar too, which is why MoveCarToNextFreeParkingPlace reads it beforehand; each
		/// call raises the refresh_parking UI event.
		/// </summary>
		public void RemoveCar(string car)
		{
			foreach (var parking in parkings)
			{
				foreach (var place in parking.places)	
				{
					if (place.car == car)
					{
						place.car = null;
					}
					if (place.lastCar == car)
					{
						place.lastCar = null;
					}
				}
			}
			
			GM.Instance.Event(GameEventType.UI, "refresh_parking");
		}

		public bool IsParkingHouseAvailable(string id)
		{
			foreach(var parking in parkings)
			{
				if (parking.id == id) 
				{
					return parking.Available;
				}
			}
			
			return false;
		}

		public float GetParkingHousePrice(string id)
		{
			foreach(var parking in parkings)
			{
				if (parking.id == id) 
				{
					return parking.price;
				}
			}
			
			return 0;
		}
		
		/// <summary>
		/// Uses the Available setter, so every place of the house becomes available too; the price
		/// is charged by the caller.
		/// </summary>
		public void BuyParkingHouse(string id)
		{
			foreach(var parking in parkings)
			{
				if (parking.id == id) 
				{
					parking.Available = true;
					return;
				}
			}
		}
		
		/// <summary>
		/// For garage this is the player's current car; other houses return the public selectedCar
		/// field.
		/// </summary>
		public CarLogic GetSelectedCar(string id)
		{
            if (id == "garage")
            {
                Driver driver = GM.Instance.Player;
                if (driver == null || driver.car == null)
                {
                    return null;
                }
                return driver.car;
            }

            return selectedCar;
		}
		
		// Fuel tank
		public void SetFuel(string id, float amount)
		{
			// Clamps to the can: with canVolume 20, SetFuel(id, 25) stores 20.
			foreach (var parking in parkings)
			{
				if (parking.id == id) 
				{
					parking.petrolInCan = Mathf.Min(amount, parking.canVolume);
				}
			}
		}
		
		public float GetFuel(string id)
		{
			foreach (var parking in parkings)
			{
				if (parking.id == id) 
				{
					return parking.petrolInCan;
				}
			}
			return 0;
		}
		
		/// <summary>
		/// Adds with the same cap: petrolInCan 15 plus 10 in garage gives 20.
		/// </summary>
		public void AddFuel(string id, float amount)
		{
			foreach (var parking in parkings)
			{
				if (parking.id == id) 
				{
					parking.petrolInCan = Mathf.Min(parking.petrolInCan + amount, parking.canVolume);
				}
			}
		}
		
		public void RemoveFuel(string id, float amount)
		{
			foreach (var parking in parkings)
			{
				if (parking.id == id) 
				{
					parking.petrolInCan -= amount;
				}
			}
		}

		public float GetFuelLimit(string id)
		{
			foreach (var parking in parkings)
			{
				if (parking.id == id) 
				{
					return parking.canVolume;
				}
			}
			
			return 0;
		}
		
		/// <summary>
		/// Empties the avatar's Fuel component into the house can, calls Init so the component
		/// reflects zero, saves the driver's cargo and reports the can's new total, which AddFuel
		/// may have capped.
		/// </summary>
		public void TransferFuel(string id)
		{
			Driver driver = GM.Instance.Player;
			if (driver != null)
			{
				Fuel fuel = (Fuel)VFactory.FindComponent("Fuel", driver.Avatar.transform);
				if (fuel != null && fuel.Amount != 0)
				{
					AddFuel(id, fuel.Amount);
					fuel.Amount = 0;
					fuel.Init();//update
					
					driver.SaveCargo();
				
					GM.Instance.DialogWithParam<string>(GM.Instance.Player.Name, "fuel_transferred", I18n.Number(GetFuel(id), true));
				}					
			}
		}
		
		/// <summary>
		/// Null both for an unknown id and for a house without a storage place.
		/// </summary>
		public string GetStorage(string id) 
		{
			foreach(var parking in parkings)
			{
				if (parking.id == id && parking.HasStorage()) 
				{
					return parking.storage;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// An unknown id reports MECHANIC.
		/// </summary>
		public PlaceType GetPlaceType(string id)
		{
			foreach(var parking in parkings)
			{
				foreach(var place in parking.places)
				{
					if (place.id == id)
					{
						return place.placeType;
					}
				}
			}

			return PlaceType.MECHANIC;
		}
		
		public void SetPlaceType(string id, PlaceType type)
		{
			foreach(var parking in parkings)
			{
				foreach(var place in parking.places)
				{
					if (place.id == id)
					{
						place.placeType = type;
						return;
					}
				}
			}
		}
		
		/// <summary>
		/// Builds a text listing of the active car, the car list and every place of owned houses,
		/// with *** marking empty places.
		/// </summary>
		public void Dump()
		{
			string s = "<color=lime>**** Parking places dump ****</color>\n";
			
			if (GM.Instance.Player != null)
			{
				if (GM.Instance.Player.car != null)
				{
					s += string.Format("ActiveCar: <color=orange>{0}</color>\n", GM.Instance.Player.car.name);
				}
				if (GM.Instance.Player.CarList != null)
				{
					s += "Carlist: ";
					foreach (var car in GM.Instance.Player.CarList)
					{
						s += car + ",";
					}
					s += "\n";
				}
			}

			foreach (var parking in parkings)
			{
				if (parking.Available) 
				{
					foreach (var place in parking.places)
					{
						s += string.Format("{0}(storage: {1}): placeType {2}, car: {3}\n", 
							place.id, 
							parking.HasStorage(), 
							place.placeType.ToString(), 
							place.IsEmpty ? "***" : place.car 
						);
					}	
				}
			}
		}
		
		/// <summary>
		/// initialization stays true only if no house or place had saved data, so Validate treats
		/// the load as a first run and puts the active car on garage_0. Entries that fail to
		/// deserialize keep their values from Reset.
		/// </summary>
		public void Load(string profileId)
		{
			SaveManager saver = Profile.Instance.saveManager;
			bool initialization = true;
		
			foreach(var parking in parkings)
			{
				var data = saver.GetByteArray(string.Format("{0}.parking.{1}", profileId, parking.id));
				if (data !=null && data.Length > 0 )
				{
					initialization = false;
					VProp prop = new VProp();
					if (prop.Deserialize(data))
					{
						parking.SetProp(prop);
					}	
				}
				
				foreach(var place in parking.places)
				{
					 data = saver.GetByteArray(string.Format("{0}.place.{1}", profileId, place.id));
					if (data != null && data.Length > 0)
					{
						initialization = false;
						VProp prop = new VProp();
						if (prop.Deserialize(data))
						{
							place.SetProp(prop);
						}	
					}
				}
			}
			
			Validate(initialization);
		}
		
		/// <summary>
		/// Writes every house and place, using the same key formats Load reads.
		/// </summary>
		public void Save(string profileId)
		{
            SaveManager saver = Profile.Instance.saveManager;
			
			foreach(var parking in parkings)
			{
				VProp prop = parking.GetProp();
				string key = string.Format("{0}.parking.{1}", profileId, parking.id);
				saver.SetByteArray(key, prop.Serialize());
				
				foreach(var place in parking.places)
				{
					VProp _prop = place.GetProp();
                    key = string.Format("{0}.place.{1}", profileId, place.id);
					saver.SetByteArray(key, _prop.Serialize());
				}
			}
		}
	}
}
