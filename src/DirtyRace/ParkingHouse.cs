/*
 * Models one parking house: place slots with ids "{id}_{index}", an ownership flag copied onto
 * every place, a petrol can capped by canVolume and, when a place has STORAGE type, a parts store.
 * The store exists twice: as the live VComp list and as the comma-separated serial string in
 * storage, which GetProp persists. LoadStore turns the string into loaded parts, TransferCargo and
 * AddItemsToStorage append cargo entries to the string, and UpdateStorageList rewrites the string
 * from the list. The store methods do nothing, or return null, unless HasStorage is true.
 */
using UnityEngine;
using System.Collections.Generic;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public class ParkingHouse
	{
		public string id;
		public float   petrolInCan;
		public float   canVolume;		
		
		public float price;
		public string storage = string.Empty;
		bool available;
		
		public List<VComp> store = new List<VComp>();
		public List<ParkingPlace> places = new List<ParkingPlace>();

		/// <summary>
		/// Places are built before Available is assigned, so the setter below then copies the
		/// ownership flag onto every new place. For example, id "garage" with 3 places yields
		/// garage_0, garage_1 and garage_2, all of the given type.
		/// </summary>
		public ParkingHouse(string id, int places, PlaceType type, bool available, float price, float fuelLimit)
		{
			// Add parking places
			for (int i = 0; i < places; i++)
			{
				ParkingPlace place = new ParkingPlace();
				place.id = string.Format("{0}_{1}", id, i);
				place.placeType = type;
				place.available = this.available;
				this.places.Add(place);
			}
 
			this.id = id;
			this.price = price;
			this.Available = available;
			this.canVolume = fuelLimit;
		}
		
		/// <summary>
		/// Setting ownership also sets availability on each place, overriding per-place changes
		/// such as the skill check in ParkingManager.Validate until that runs again.
		/// </summary>
		public bool Available
		{
			set
			{
			    available = value;
				
				foreach(var place in places) {
			    	place.available = value;
				}
			}
			get
			{
			    return this.available;
			}
		}
		
		/// <summary>
		/// True when any place has STORAGE type; among the houses ParkingManager.Reset creates,
		/// only garage has one, after garage_1 is retyped.
		/// </summary>
		public bool HasStorage() 
		{
			foreach(var place in places) 
			{
				if (place.placeType == PlaceType.STORAGE) return true;
			}
			
			return false;
		}	
		
		public VProp GetProp()
		{
			var prop = new VProp();
			
			prop.SetString("id", id);
			prop.SetFloat("price", price);
			prop.SetBool("available", Available);
			prop.SetFloat("petrolInCan", petrolInCan);
			prop.SetFloat("canVolume", canVolume);
			prop.SetString("storage", storage);

			return prop;
		}

		/// <summary>
		/// Writes the backing field, not Available, so place flags come from each place's own saved
		/// data. If any read throws, the fields not yet assigned keep their current values.
		/// </summary>
		public void SetProp(VProp prop)
		{
			try
			{
				price = prop.GetFloat("price", price);
				available = prop.GetBool("available", available);
				petrolInCan = prop.GetFloat("petrolInCan", petrolInCan);
				canVolume = prop.GetFloat("canVolume", canVolume);
				storage = prop.GetString("storage", storage);
			}
			catch 
			{
				
			}
		}

		/// <summary>
		/// Linear search that returns the first stored part with this serial, or null when none
		/// matches or the house has no storage place.
		/// </summary>
		public VComp GetItemFromStore(int serial)
		{
			if(HasStorage()) 
			{
				foreach(var item in store)
				{
					if(item.serial == serial)
					{
						return item;
					}
				}
			}
			
			return null;
		}

		// Get first part bye a name
		public VComp GetItemFromStore(string name)
		{
			if( HasStorage() ) 
			{
				foreach( var item in store )
				{
					if( item.name == name )
					{
						return item;
					}
				}
			}
			
			return null;
		}

		/// <summary>
		/// Iterates comp.Parts, which the Root check shows includes comp itself. Parts already
		/// stored under the same serial are skipped. Only the root is hidden and reparented under
		/// the storage transform, keeping its local transform because worldPositionStays is false,
		/// while every new part is saved and listed.
		/// </summary>
		public void AddItemToStore(Transform storage, VComp comp)
		{
			if (HasStorage())
			{				
				foreach (VComp part in comp.Parts)
				{
					VComp item = GetItemFromStore(part.serial);
					if (item == null)
					{
						if (comp.serial == part.serial) // Root
						{
							part.gameObject.SetActive(false);
							part.transform.SetParent(storage, false);
						}

						VFactory.Instance.Save(part, false);
						store.Add(part);
					}
				}
			}
		}

		// Rebrowse the current scene and save the state of storage slot
		public void UpdateItemsFromStorage(Transform storage)
		{
			// Rebuilds the list from every VComp under the transform, inactive ones included; a
			// null transform leaves the store empty.
			if (HasStorage()) 
			{
				store.Clear();
				
				if(storage != null)
				{
					VComp[] components = storage.gameObject.GetComponentsInChildren<VComp>(true);
					foreach (var comp in components)
					{
						store.Add(comp);
					}
				}
			}
		}
	
		/// <summary>
		/// Removes each sub-part and then the component itself from the list; the part is destroyed
		/// through VFactory by its serial only when destroy is set.
		/// </summary>
		public void RemoveItemFromStore(VComp comp, bool destroy = false)
		{
			if(HasStorage()) 
			{
				foreach (VComp part in comp.Parts) 
				{
                    store.Remove(part);
				}
				store.Remove(comp);
				if (destroy) // Only delete cars
				{
					VFactory.Instance.DestroyPart(comp.serial, true);
				}
			}
		}
		
		
		/// <summary>
		/// Destroys every listed part, then empties both the list and the serial string, so neither
		/// refers to destroyed parts.
		/// </summary>
		public void RemoveAllItemsFromStorage()
		{
			if(HasStorage()) 
			{
				foreach(var item in store)
				{
					VFactory.Instance.DestroyPart(item.serial, true);
				}		
				
				store.Clear();
				storage = string.Empty;
			}
		}

		/// <summary>
		/// Appends entries to the comma-separated string: with storage empty and items {"12","15"}
		/// the result is "12,15", and a further {"7"} gives "12,15,7". The list is not touched;
		/// LoadStore reads the string later.
		/// </summary>
		public void AddItemsToStorage(string[] items)
		{
			if (HasStorage())
			{
				foreach (var item in items)
				{
					if (string.IsNullOrEmpty(storage))
						storage += item;
					else
						storage += "," + item;
				}
			}
		}
		
		/// <summary>
		/// Returns a new array filtered by component id, where All keeps every item; returns null
		/// rather than an empty array when the house has no storage place.
		/// </summary>
		public VComp[] GetStoreItems(VComponent componentId = VComponent.All)
		{
			if (HasStorage()) 
			{				
				List<VComp> _items = new List<VComp>();
				
				foreach (var comp in store)
				{
					if (componentId == VComponent.All || comp.Id == componentId)
					{
						_items.Add(comp);
					}
				}
				
				return _items.ToArray();
			}

			return null;
		}

		/// <summary>
		/// Each entry must parse as an int serial that VFactory validates; other entries, such as x
		/// in "12,x,15", are skipped. A loaded part whose parent serial no longer validates is
		/// destroyed and dropped. Root parts go under parent and are hidden, every part including
		/// children is listed, and an exception skips only its own entry.
		/// </summary>
		public void LoadStore(Transform parent)
		{
			if (HasStorage()) 
			{
				store.Clear();
				
				if( string.IsNullOrEmpty(storage) )
				{
					return;
				}
				
				string[] components = storage.Split(',');
				foreach (var p in components)
				{
					try
					{
						if(!string.IsNullOrEmpty(p))
						{
							VComp comp = null;
							int id = 0;
							
							if (int.TryParse(p, out id) && VFactory.Instance.ValidatePart(id))
							{
								comp = VFactory.Instance.Load(id);
								if(comp.parentSerial != 0)
								{
									if(! VFactory.Instance.ValidatePart(comp.parentSerial) )
									{
										VFactory.Instance.DestroyPart(comp.serial, false);
										comp = null;
									}
								}
							}
							
							if (comp != null)
							{
								foreach (var pp in comp.Parts) 
								{
									if (pp.parentSerial == 0) // Root
									{
										if (parent != null)
										{
											pp.transform.SetParent(parent, false);
										}

										pp.gameObject.SetActive(false);
									}
									
									store.Add(pp);
								}
							}
						}
					}
					catch (System.Exception)
					{
                        
					}
				}
				
				// Rewrites the string from the loaded list, so skipped or destroyed entries drop
				// out of what is saved.
				UpdateStorageList();
			}
		}
		
		
		
		/// <summary>
		/// Empties the car body's cargo and the avatar's Cargo component into the storage string.
		/// The car's weight is recomputed and the car saved, and the driver's cargo is saved. The
		/// dialog is shown once if either source yielded items.
		/// </summary>
		public void TransferCargo()
		{
			Driver driver = GM.Instance.Player;
            if (!HasStorage() || driver == null)
            {
                return;
            }

            bool dialog = false;
			
			if (driver.car != null)
			{
				Body body = (Body)driver.car.Get("Body", "Root");
                if (body != null && body.cargoMass != 0)
                {
                    string[] items = body.GetContent();
                    body.ClearCargo();

                    driver.car.SetWeight(true);
                    VFactory.Instance.Save(driver.car, true);

                    if (items != null && items.Length > 0)
                    {
                        dialog = true;
                        AddItemsToStorage(items);
                    }
                }
            }

            Cargo cargo = (Cargo)VFactory.FindComponent("Cargo", driver.Avatar.transform);
            if (cargo != null && cargo.cargoMass != 0)
			{
				string[] items = cargo.GetContent();
				cargo.ClearCargo();
				driver.SaveCargo();

                if (items != null && items.Length > 0)
                {
                    dialog = true;
                    AddItemsToStorage(items);
                }
			}

            if (dialog)
            	GM.Instance.Dialog("Charlie", "cargo_added_to_storage", play: true);
		}
		
		/// <summary>
		/// Clears the string first, even for a house without storage, then lists the serial of each
		/// non-null part with a nonzero serial and saves that part; a store with serials 12 and 15
		/// yields "12,15".
		/// </summary>
		public void UpdateStorageList()
		{
			storage = string.Empty;
			
			if(HasStorage()) 
			{
				foreach(var comp in store)
				{
					if (comp != null && comp.serial != 0)
					{
						if( storage.Length > 0 )
							storage += ",";
						
						storage += comp.serial;
						
						VFactory.Instance.Save(comp, false);
					}
				}
			}
		}
	}
}
