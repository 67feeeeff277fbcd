/*
 * Builds a repair job around a randomly generated car. The constructor picks a blueprint, spawns
 * and damages the car, makes it the player's active car, creates a header UI and chooses a
 * customer name. Set then reads the job's text, fee, bonus and part lists from localisation keys
 * under "job.<id>", damages the listed parts, works out a budget and swaps the player's balance
 * for it. IsAvailableForCar tests a job id against the generated car, IsFinished checks the listed
 * parts and the wheels, and Done or Cancel put back the saved balance and remove the header.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using JALVIVIK;
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace {
	/// <summary>
	/// Jobs for Player
	/// </summary>
	public class Job {
		/// <summary>
		/// Recent blueprints, shared by every Job instance; CreateRandomCar rerolls while its pick
		/// is in here and trims the queue to lastCarsLimit entries.
		/// </summary>
		private static Queue<string> lastCars = new Queue<string>();

		#region Variables

		/// <summary>
		/// In normal mode this list and npcCars are pooled into one index range; in npc mode only
		/// npcCars is used.
		/// </summary>
		public static string[] cars = {
			"Buthanbang", "Buthanbang_SE", "Buthanbang_69BlackRestored", "Buthanbang_75WhiteRestored", "Buthanbang_79Restored", "Buthanbang_SERestored", "Buthanbang_pickup_new",
			"Walea", "Walea_75", "Walea_76", "Walea_77V6", "WaleaV6_Sport_new", "Walea_pickup_new",
			"Wanja", "Wanja_SE", "Wanja_84Restored", "Wanja_82", "Wanja_75_new", "Wanja_SE_new", "Wanja_SE84_new", "Wanja_pickup_new",
			"Narnoo", "Narnoo_SE", "Narnoo_SE_new", "Narnoo_88_new", "Narnoo_Road_new", "Narnoo_BigBlock",
			"Magura", "Magura_new", "Magura_new2", "Magura_new3",
			"Jingu", "Jingu_57Restored", "Jingu_DeLuxeRestored", "Jingu_57WhiteRestored",
			"Panania", "Panania_S", "Panania_new", "Panania_new2", "Panania_Base_new", "Panania_S_new", "Panania_S_new2",
			"Camira", "Camira_SE", "Camira_new", "Camira_new2", "Camira_SE_new", "Camira_SE_new2",
			"Kanji", "Kanji_SE", "Kanji_new", "Kanji_new2", "Kanji_SE_new", "Kanji_SE_new2"
		};

		public static string[] npcCars = {
			"Panania_yuki_r",
			"Magura_isabella_r",
			"Buthanbang_pickup_riley_d",
			"Camira_jerry_d",
			"Kanji_paige_r",
			"MaguraDrag_Henry",
			"Buthanbang_SE_Offroad",
			"Narnoo_Extreme",
			"WanjaNpc5_pickup_SE84_d",
			"Camira_jerry_r",
			"Buthanbang_pickup_layla_d",
		};

		/// <summary>
		/// Newspaper ad ids whose prices GetRequiredBudget adds to the budget; AddComponents fills
		/// it for replaced parts, skipping duplicates.
		/// </summary>
		public List<string> requiredAds;

		private string id;
		private List<string> components;

		// Data
		public string text;
		public string hint;
		
		private CarLogic car;

		/// <summary>
		/// Money handed to the player by Set; it is computed by GetRequiredBudget and rounded to a
		/// multiple of 10.
		/// </summary>
		public float budget;
		public float workfee;
		public float bonus;

		// Player
		private Driver player;
		private string playerCar;
		/// <summary>
		/// The player's balance from before Set replaced it with the budget; Done and Cancel write
		/// it back.
		/// </summary>
		private float playerBalance;
		
		private string customer;
		private JobHeader header;
		private bool npcmode;
		/// <summary>
		/// Blueprint name of the generated car without the GeneratedCarID suffix; it is used for
		/// the customer lookup and for excluded_cars matching.
		/// </summary>
		private string blueprint;
		private int lastCarsLimit;

		#endregion

		#region Init

		public Job(Transform tr) {
			// 90% of the shorter list, truncated: with 54 cars and 11 npcCars this is (int)9.9 =
			// 9. At most 9 blueprints are remembered, so at least 2 npc blueprints stay free and
			// the npc-mode reroll loop can end.
			lastCarsLimit = (int)(Mathf.Min(cars.Length, npcCars.Length) * 0.9f);
			// Range(0, 3) returns 0, 1 or 2, so npc mode is chosen one time in three.
			npcmode = UnityEngine.Random.Range(0, 3) < 1;
			this.player = GM.Instance.Player;
			if (player.car != null) {
				playerCar = player.car.Name;
            }
            else {
				playerCar = string.Empty;
            }
			components = new List<string>();
			// npcmode and lastCarsLimit must be set before this call, and the blueprint it sets is
			// needed by the customer lookup below.
			car = CreateRandomCar();
			if (car != null) {
				GM.Instance.Player.SetActiveCar(car.Name, false, tr.position, tr.rotation, true);
				GM.Instance.Event(GameEventType.CAR, "Changed");
				string path = "Prefabs/UI/JobHeader";
				GameObject header_go = (GameObject)GameObject.Instantiate(Resources.Load<GameObject>(path));
				header = header_go.GetComponent<JobHeader>();
				customer = string.Empty;
				// Matches the blueprint against each driver's localised race, drag and offroad
				// car; if several drivers match, the last one wins.
				foreach (string drivername in GM.Instance.driverNames) {
					if ((("drivers." + drivername + ".car_race").i18n() == blueprint)  ||
							(("drivers." + drivername + ".car_drag").i18n() == blueprint) ||
							(("drivers." + drivername + ".car_offroad").i18n() == blueprint)) {
						customer = ("drivers." + drivername + ".name").i18n();
					}
				}
				// If no driver owns this blueprint, a random first name from the names array is
				// used.
				if (string.IsNullOrEmpty(customer)) {
					customer = names[UnityEngine.Random.Range(0, names.Length)];
                }
				requiredAds = new List<string>();
			}
        }

		string[] names = new string[] {
			"Oliver", "William", "Noah", "Jack", "James", "Lucas", "Thomas",
			"Alexander", "Ethan", "Liam", "Max", "Jacob", "Cooper", "Isaac",
			"Lachlan", "Harrison", "Joshua", "Samuel", "Benjamin", "Mason",
			"Henry", "Charlie", "Ryan", "Jayden", "Daniel", "Oscar", "Harry",
			"Hunter", "Leo", "Xavier", "Elijah", "Sebastian", "Archie", "George",
			"Jackson", "Levi", "Logan", "Aiden", "Nicholas", "Flynn",
			"Olivia", "Charlotte", "Mia", "Ava", "Chloe", "Amelia", "Sophie",
			"Emily", "Ruby", "Ella", "Grace", "Zoe", "Sienna", "Isabella",
			"Matilda", "Scarlett", "Evie", "Ivy", "Zara", "Isla"
		};

		#endregion

		#region Properties

		public string Id { get { return id; } }

		public CarLogic Car { get { return car; } }

		#endregion

		#region Randomize

		public CarLogic CreateRandomCar() {
			CarLogic car = null;
			PresetCar preset;
			if (npcmode) {
				int random = UnityEngine.Random.Range(0, npcCars.Length);
				blueprint = npcCars[random];
				while (lastCars.Contains(blueprint)) {
					random = UnityEngine.Random.Range(0, npcCars.Length);
					blueprint = npcCars[random];
				}
				preset = PresetCar.PERFECT;
            }
            else {
				// One roll covers both lists: 0 to 53 index cars, and 54 to 64 map to
				// npcCars[random - 54]; for example, 56 gives npcCars[2].
				int random = UnityEngine.Random.Range(0, cars.Length + npcCars.Length);
				if (random < cars.Length) {
					blueprint = cars[random];
				}
				else {
					blueprint = npcCars[random - cars.Length];
				}
				while (lastCars.Contains(blueprint)) {
					random = UnityEngine.Random.Range(0, cars.Length + npcCars.Length);
					if (random < cars.Length) {
						blueprint = cars[random];
					}
					else {
						blueprint = npcCars[random - cars.Length];
					}
				}
				preset = PresetCar.GOOD;
			}
			// The spawned car is named blueprint plus GeneratedCarID; the plain blueprint is what
			// goes into the history queue.
			car = GM.Instance.GetCar(blueprint + GM.Instance.GeneratedCarID, blueprint, Vector3.zero, default(Quaternion));
			lastCars.Enqueue(blueprint);
			// After the enqueue the count can be one over the limit, so one dequeue is enough to
			// restore the cap.
			if (lastCars.Count > lastCarsLimit) lastCars.Dequeue();
			float min = 1.0f;
			float max = 1.0f;
			float intactChance = 0;
			float minorDamageChance = 0;
			float majorDamageChance = 0;
			bool random_for_player = true;
			switch (preset) {
				case PresetCar.WRECK:
					min = 0.2f;
					max = 0.6f;
					random_for_player = false;
					majorDamageChance = 1.0f;
					minorDamageChance = 1.0f;
					intactChance = 1.0f;
					break;

				case PresetCar.BAD:
					min = 0.6f;
					max = 0.85f;
					random_for_player = true;
					majorDamageChance = 0.8f;
					minorDamageChance = 0.7f;
					intactChance = 0.5f;
					break;

				case PresetCar.GOOD:
					min = 0.8f;
					max = 1.0f;
					random_for_player = true;
					majorDamageChance = 0.5f;
					minorDamageChance = 0.2f;
					intactChance = 0.1f;
					break;

				case PresetCar.PERFECT:
					min = 0.95f;
					max = 1.0f;
					random_for_player = true;
					majorDamageChance = 0.3f;
					minorDamageChance = 0.05f;
					intactChance = 0.0f;
					break;
			}
			car.Randomize(min, max, random_for_player, majorDamageChance, minorDamageChance, intactChance);
			return car;
        }

		#endregion

		#region Load & Set

		/// <summary>
		/// Load Job from definition by jobid, sets all problems for car
		/// </summary>
		public bool Set(string jobid) {
			// Cleared first so that calling Set again does not add to the previous job's parts.
			components.Clear();
			id = "job." + jobid;
			// An empty id or a missing ".text" key returns false before the budget or balance is
			// touched.
			if (jobid.Length > 0 && I18n.Instance.ContainsKey(id + ".text")) {
				text = (id + ".text").i18n().Trim();
				hint = (id + ".hint").i18n().Trim();
				hint = hint.escape();
				// On a parse failure TryParse writes 0, so a missing or malformed fee or bonus
				// counts as zero.
				float.TryParse((id + ".workfee").i18n().Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out workfee);
				float.TryParse((id + ".bonus").i18n().Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out bonus);
				if (header.customer != null) {
					header.customer.text = customer;
				}
				if (header.problem != null) {
					header.problem.text = text;
				}
				if (header.car != null) {
					header.car.text = ("vcomp.brand." + car.carBrand).i18n();
				}
				if (car != null) {
					requiredAds.Clear();
					string sequence = string.Empty;
					string[] parts = null;
					// Parts under ".fix" are damaged to just above their repairable limit; parts
					// under ".replace" are damaged almost to maxDamage and also need an ad.
					if (I18n.Instance.ContainsKey(id + ".fix")) {
						// Blown part(s)
						sequence = (id + ".fix").i18n().Trim();
						parts = sequence.Split(',');
						AddComponents(parts, false);
					}
					if (I18n.Instance.ContainsKey(id + ".replace")) {
						// Broken part(s)
						sequence = (id + ".replace").i18n().Trim();
						parts = sequence.Split(',');
						AddComponents(parts, true);
					}
					// If none of the listed parts exist on this car, the job is refused and the
					// player's balance is left alone.
					if (components.Count == 0) {
						return false;
					}
					// Must come after AddComponents, because the budget reads the new damage
					// modifiers and the requiredAds that AddComponents filled.
					budget = GetRequiredBudget();
					// The balance is saved before it is overwritten, so Done and Cancel can
					// restore it.
					playerBalance = player.Balance;
					player.SetBalance(budget);
					GM.Instance.Event(GameEventType.CAR, "Changed");
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Reads a comma-separated list from the ".ad" key and adds each trimmed id to requiredAds;
		/// a missing or blank key adds nothing.
		/// </summary>
		private void AddRequiredAds() {
			if (I18n.Instance.ContainsKey(id + ".ad")) {
				string ads = (id + ".ad").i18n().Trim();
				if (ads.Length > 0) {
					string[] ad_list = ads.Split(',');
					if (ad_list != null && ad_list.Length > 0) {
						foreach (string ad in ad_list) {
							requiredAds.Add(ad.Trim());
						}
					}
				}
			}
		}

		/// <summary>
		/// Puts each resolvable part into its job state. Water and oil are filled, ignition timing
		/// is set to 0.6, and fuel is set to Reservoir minus 2.5. Other parts get maxDamage - 0.1
		/// when broken or maxRepairDamage + 0.01 when only to be fixed; for example, with maxDamage
		/// 1.0 and maxRepairDamage 0.7 this gives 0.9 or 0.71. Names that do not resolve are
		/// skipped.
		/// </summary>
		private void AddComponents(string[] list, bool brokenFlag) {
			foreach (string item in list) {
				VComp comp = GetVComp(item);
				if (comp != null) {
					if (comp.Id == VComponent.Water) {
						//Full water tank for locates trouble
						Water water = (Water)comp;
						if (water != null) {
							water.Amount = 1.0f;
						}
					}
					else if (comp.Id == VComponent.Oil) {
						//Full oil tank for locates trouble
						Oil oil = (Oil)comp;
						if (oil != null) {
							oil.Amount = 1.0f;
							oil.Modifier = oil.maxDamage;
						}
					}
					else if (comp.Id == VComponent.Ignition) {
						Ignition ignition = (Ignition)comp;
						if (ignition != null) {
							ignition.Timing = 0.6f;
							ignition.Modifier = brokenFlag ? comp.maxDamage - 0.1f : comp.maxRepairDamage + 0.01f;
						}
					}
					else if (comp.Id == VComponent.Fuel) {
						// Empty fuel tank for locates trouble
						Fuel fuel = (Fuel)comp;
						if (fuel != null) {
							fuel.Amount = fuel.Reservoir - 2.5f;
						}
					}
					else {
						// Only this generic branch clamps the damage to the range 0 to 1; the
						// ignition branch uses the same formula without clamping.
						float damage = brokenFlag ? comp.maxDamage - 0.1f : comp.maxRepairDamage + 0.01f;
						damage = Mathf.Clamp01(damage);
						comp.Modifier = damage;
					}
					// The trimmed name is stored so that IsFinished, Contains and
					// GetRequiredBudget can resolve the part again later.
					components.Add(item.Trim());
					if (brokenFlag && comp.Id != VComponent.Oil) {
						Ad ad = GM.Instance.Newspaper.Get(comp, 1.0f);
						if (ad != null) {
							if (!requiredAds.Contains(ad.id)) {
								requiredAds.Add(ad.id);
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// "Parent.Name" resolves as car.Get(Name, Parent); for example, "SuspensionMountFL.Brake"
		/// becomes Get("Brake", "SuspensionMountFL"). Any other shape, including more than one dot,
		/// looks up the whole string under "Root".
		/// </summary>
		private VComp GetVComp(string fullname) {
			if (car == null) return null;
			VComp comp = null;
			string[] parts = fullname.Split('.');
			if (parts.Length == 2) {
				comp = car.Get(parts[1].Trim(), parts[0].Trim());
			}
			else {
				comp = car.Get(fullname.Trim(), "Root");
			}
			return comp;
        }

		#endregion

		#region Check

		/// <summary>
		/// Check if the job is finished by checking if all components are valid
		/// </summary>
		/// <returns></returns>
		public bool IsFinished() {
			Driver driver = GM.Instance.Player;
			bool wheelsMounted = true;
			
			// Check if all wheels are mounted
			string[] wheelPositions = new string[] {
				"SuspensionMountFL",
				"SuspensionMountFR",
				"SuspensionMountRL",
				"SuspensionMountRR"
			};
			// A job is never finished while any of the four mounts lacks a rim or a tire.
			foreach (string position in wheelPositions) {
				Rim rim = (Rim)car.Get("Rim", position);
				Tire tire = (Tire)car.Get("Tire", position);
				if (rim == null || tire == null) {
					wheelsMounted = false;
				}
			}
			
			// Check if all other components are valid
			// (some need to be checked after the wheels - namely the brakes)
			int good = 0;
			// Parts that no longer resolve are not counted, so removing one outright keeps the job
			// unfinished; a good part with missing subparts shows a dialog on every check.
			foreach (string item in components) {
				VComp comp = GetVComp(item);
				if (comp != null) {
					if (comp.IsGood()) {
						if (!comp.IsMissingAnyPart()) {
							good++;
                        }
                        else {
							GM.Instance.DialogWithParam("Charlie", "job_missed_subparts", comp.name);
                        }
					}
				}
			}
			
			// Check if all required components for the job are valid and the wheels are updated
			return ((good == components.Count) && wheelsMounted);
        }

		/// <summary>
		/// Complete the job; restore player's balance and pay workfee
		/// </summary>
		public void Done(bool success) {
			// Captures what is left of the job budget before the saved balance is put back. For
			// example, with a budget of 500, 320 spent and a saved balance of 1000, success gives
			// 1000 + 180, plus any bonus.
			float budget = player.Balance;
			player.DeleteCar();
			player.SetBalance(playerBalance);
			GM.Instance.Event(GameEventType.CAR, "Changed");
			RemoveHeader();
			// On failure the leftover budget is dropped and only the saved balance is restored.
			if (success) {
				player.Balance += budget;
				if (bonus > 0) {
					GM.Instance.DialogWithParam<float>("Charlie", "job_bonus_paid", bonus);
					player.Balance += bonus;
				}
			}
		}

		/// <summary>
		/// Cancel the job; remove player's car
		/// </summary>
		public void Cancel() {
			// Removes the job car from both the player and GM, restores the saved balance and pays
			// nothing.
			Driver player = GM.Instance.Player;
			player.RemoveCar(car.Name);
			GM.Instance.RemoveCar(car.Name);
			player.SetBalance(playerBalance);
			RemoveHeader();
        }

		/// <summary>
		/// The header is nulled after it is destroyed, so a second call does nothing.
		/// </summary>
		private void RemoveHeader() {
			if (header != null) {
				GameObject.DestroyImmediate(header.gameObject);
				header = null;
			}
		}

		#endregion
        
        #region Helpers

        /// <summary>
        /// Returns true, if comp is specified job's subpart part intentionally
        /// (e.g. comp is a Rim for a job's Brake component - Replace: Brake.Rim)
        /// </summary>
        /// <param name="comp"></param>
        /// <returns></returns>
        public bool Contains(VComp comp) {
			// Suffix match on the stored names, so "SuspensionMountFL.Brake" matches a Brake. A
			// Rim also counts for any brake job and a DriveBelt for any generator job.
			bool valid = false;

			foreach (string component in components) {
				if (component.EndsWith(VComponent.Brake.ToString()) && comp.Id == VComponent.Rim)
					valid = true;
				if (component.EndsWith(VComponent.Generator.ToString()) && comp.Id == VComponent.DriveBelt)
					valid = true;
				if (component.EndsWith(comp.Id.ToString()))
					valid = true;
			}
                
			return valid;
		}

		/// <summary>
		/// Rejects the job if it has no text, if its ".npc" flag ("1" or otherwise) differs from
		/// npcmode, if the blueprint is excluded, or if a listed part is absent or unsuitable on
		/// the generated car.
		/// </summary>
		public bool IsAvailableForCar(string jobid) {
			string key = string.Format("job.{0}.text", jobid);
			if (jobid.Length == 0 || !I18n.Instance.ContainsKey(key)) {
				return false;
			}
			key = string.Format("job.{0}.npc", jobid);
			bool jobMatchesOpponentsCar = false;
			if (I18n.Instance.ContainsKey(key)) {
				jobMatchesOpponentsCar = (key.i18n() == "1");
			}
			if (npcmode != jobMatchesOpponentsCar) {
				return false;
			}
			key = string.Format("job.{0}.excluded_cars", jobid);
			if (I18n.Instance.ContainsKey(key)) {
				string sequence = (key).i18n().Trim();
				//Split this sequence
				string[] exceptions = sequence.Split(',');
				// Uses the blueprint, since the car name carries the appended GeneratedCarID,
				// e.g. car "Walea_7512" has blueprint "Walea_75".
				string carname = blueprint;
				if (Array.IndexOf(exceptions, carname) != -1) {
					return false;
				}
			}
			if (car != null) {
				key = string.Format("job.{0}.fix", jobid);
				if (I18n.Instance.ContainsKey(key)) {
					string sequence = (key).i18n().Trim();
					string[] items = sequence.Split(',');
					foreach (string item in items) {
						if (GetVComp(item) == null) {
							return false;
						}
						// Only a bare "Fuel" entry is checked. The parking house must hold more
						// than the 2.5 that AddComponents drains from the tank.
						if (item == "Fuel") {
							Fuel fuel = (Fuel)GetVComp(item);
							if (fuel != null) {
								float current = ParkingManager.Instance.GetFuel(ParkingManager.Instance.activeParkingHouse);
								float max = 2.5f;
								if (current <= max) {
									// not enough fuel for the job
									return false;
								}
							}
						}
					}
				}
				key = string.Format("job.{0}.replace", jobid);
				if (I18n.Instance.ContainsKey(key)) {
					string sequence = (key).i18n().Trim();
					string[] items = sequence.Split(',');
					foreach (string item in items) {
						VComp itemToReplace = GetVComp(item);
						if (itemToReplace == null) {
							return false;
						}
						// Parts of brand Euroa1 or Euroa2 make a replace job unavailable.
						if (itemToReplace.Brand == Brand.Euroa1 || itemToReplace.Brand == Brand.Euroa2) {
							// Missing part
							return false;
						}
						else {
							if (itemToReplace.Id == VComponent.Tire) {
								string radius = string.Empty;
								foreach (Tire tire in car.tires) {
									// The first tire's name becomes the reference; any tire with a
									// different name or of drag type makes the job unavailable.
									radius = string.IsNullOrEmpty(radius) ? tire.name : radius;
									if (tire.name != radius || tire.Type == Tire.TireType.drag) {
										// Missing part
										return false;
                                    }
                                }
                            }
                        }
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Oil costs motor.maxOilAmount × price. Other parts damaged past maxRepairDamage add their
		/// RepairCost. Each required ad adds its price plus a markup when 0 &lt; modifier &lt; 1:
		/// for price 100 and modifier 0.8, that is (125 - 100) × 1.1 = 27.5.
		/// </summary>
		private float GetRequiredBudget() {
			float total = 0.0f;
			List<VComp> partsToRepair = new List<VComp>();
			foreach (string item in components) {
				VComp comp = GetVComp(item);
				if (comp != null) {
					if (comp.Id == VComponent.Oil) {
						Motor motor = (Motor)car.Get("Motor", "Root");
						if (motor != null) {
							total += motor.maxOilAmount * comp.price;
							continue;
						}
					}
					if (comp.maxRepairDamage < comp.Modifier) {
						total += comp.RepairCost;
					}
					else {
						partsToRepair.Add(comp);
					}
				}
			}
			foreach (string ad_id in requiredAds) {
				if (GM.Instance.Newspaper != null) {
					Ad ad = GM.Instance.Newspaper.Get(ad_id);
					if (ad != null) {
						float buyerBonus = 0;
						if (ad.modifier < 1.0f && ad.modifier > 0.0f) {
							buyerBonus = ((ad.price / ad.modifier) - ad.price) * 1.1f;
						}
						total += ad.price + buyerBonus;
					}
				}
			}
			// Rounds to the nearest 10: a total of 427.5 plus a workfee of 50 gives 47.75, then
			// 48, then 480. Mathf.Round sends exact halves to the even number, so 45 becomes 40.
			float budget = Mathf.Round((total + workfee) / 10.0f) * 10.0f;
            return budget;
        }

        #endregion
    }
}
