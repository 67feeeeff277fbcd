/*
 * Newspaper loads listings from a config resource, plus the files it includes, into one list of Ad
 * objects. Each entry's fields come from IniParser data keyed "file.id.field". Randomize shuffles
 * that list, resets each ad's state for a new issue and moves the ads required by the current job
 * or mission to the front. Lookups, filtered listing, buying, expiring and car wear all work on
 * this shared list. The constructor runs ParseConfig and then Randomize, so a new instance is
 * shuffled from the start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using JALVIVIK.Vehicle;
using System.Globalization;

namespace JALVIVIK.DirtyRace
{
	public class Newspaper
	{
		/// <summary>
		/// Holds Time.time from the last Randomize.
		/// </summary>
		public float lastRefresh;
		/// <summary>
		/// Randomize redraws this to a value in 0 to 5 that differs from the previous one.
		/// </summary>
		public int nextIssue; // server side
		List<Ad> ads;
		public int activePage; // client side
		/// <summary>
		/// Counts parsed entries per category. An entry is counted before its price is parsed, so
		/// it stays counted even if it then fails and is not added.
		/// </summary>
		Dictionary<Ad.Category, int > itemsPerCategory = new Dictionary<Ad.Category, int>();
		string dataPath = "Localization/Common/data_";
		/// <summary>
		/// Counts the ads hidden by ExpireOneItem since the last Randomize, which resets it to 0.
		/// </summary>
		public int expiredItems; 

		public Newspaper(string configFile)
		{
			this.ads = new List<Ad>();
			
			this.itemsPerCategory.Clear();

			this.ParseConfig( configFile, true );

			this.Randomize();
		}

		~Newspaper()
		{
			this.ads.Clear();
			this.ads = null;
		}

	    /// <summary>
	    /// Included files are parsed with clearData false, so their ads are appended to the list.
	    /// oldCount is taken after the includes, so the result only reports whether every key of
	    /// this file became an ad.
	    /// </summary>
	    public bool ParseConfig(string configFile, bool clearData = true )
		{
				if (configFile == null || configFile.Length == 0)
				{
					return false;
				}

				if (clearData)
				{
					this.ads.Clear();
				}	
		
				//We have not loaded that resource yet
				if (!I18n.Instance.HasResource( configFile ))
				{
					if (!I18n.Instance.AddResource( configFile ))
					{
						return false;
					}
				}			

				//included files
				string includesKey = string.Format("common.includes.{0}",configFile);
				if (I18n.Instance.ContainsKey(includesKey))
				{	
					string includes     = I18n.Instance.Get(includesKey);
					string[] includedFiles = includes.Split(',');
					foreach (string includedFile in includedFiles) //parse all includes recursively
					{ 
						if (includedFile.Length > 0)
						{
							ParseConfig(includedFile.Trim(), false);
						}
					}
				}

				Dictionary<string, string> parsedData = new Dictionary<string, string>();
				IniParser.Parse(ref parsedData, dataPath+configFile, configFile); 

				string[] ids = I18n.Instance.Keys(configFile);
			
				int totalSubKeys = ids.Length; 
				int oldCount = this.ads.Count;
				foreach (string id in ids)
				{
					// For example, file "cars" with id "x1" gives the channel "cars.x1", whose
					// price is read from "cars.x1.price".
					string channel = configFile+"."+id; // as the file id.id
					try
					{					
						Ad ad = new Ad();
						ad.id = channel;	
						
						// blueprint id
						string items = Get(ref parsedData, channel, "blueprint");
						if (!string.IsNullOrEmpty(items))
						{
							string[] bp = items.Split(',');
							ad.blueprints = bp;
						}

						// items
						items = string.Empty;
						items = Get(ref parsedData, channel, "items");
						if (!string.IsNullOrEmpty(items))
						{
							string[] itm = items.Split(',');
							ad.items = itm;
						}
						
						// Only the keys are stored here; Ad resolves them when Title or Text is
						// read.
						ad.Title = string.Format("{0}.title", channel );
						ad.Text = string.Format("{0}.text", channel );
												
						ad.category = Get(ref parsedData, channel ,"category").ToEnum<Ad.Category>();
						if(!itemsPerCategory.ContainsKey(ad.category))
							itemsPerCategory[ad.category] = 0;

						itemsPerCategory[ad.category]++;

						ad.brand = Get(ref parsedData, channel ,"brand");
						ad.model = Get(ref parsedData, channel ,"model");
						
						// Price is required: a missing price yields an empty string, float.Parse
						// throws on it and the catch below drops the entry.
						ad.price = float.Parse(Get(ref parsedData, channel ,"price").ToString(), CultureInfo.InvariantCulture);
						ad.status = Ad.Status.Available;
						ad.modifier = 1f;
						
						// Modifier is optional and stays 1 when absent.
						items = Get(ref parsedData, channel, "modifier");
						if (!string.IsNullOrEmpty(items))
						{
							ad.modifier = float.Parse(items, CultureInfo.InvariantCulture);
						}
						
						//image
						ad.image = string.Empty;
						items = Get(ref parsedData, channel, "image");
						if (!string.IsNullOrEmpty(items))
						{
							ad.image = items;
						}
						this.ads.Add(ad);				
						
					}
					catch(Exception)
					{
			
					}
				}	
				// For example, 5 keys with 4 ads added returns false.
				return (this.ads.Count-oldCount)==totalSubKeys;
		}

		/// <summary>
		/// Returns the first ad whose modifier is at least the threshold and whose items hold the
		/// component's name and whose brand matches. If none matches, it retries once with 0. That
		/// retry ends the recursion, because 0 is not greater than 0.
		/// </summary>
		public Ad Get(VComp comp, float modifier = 1.0f)
		{
			foreach(Ad ad in this.ads)
			{
				if(ad.modifier >= modifier)
				{
					foreach(string name in ad.items)
					{
						if(comp.name == name) //name of the gameobject
						{							
							if(comp.Brand.ToString() == ad.brand)//compare brand to ad
							{
								return ad;
							}
						}
					}
				}
			}

			//don't find any, try lowering the modifier
			if( modifier > 0.0f )
			{
				return Get(comp, 0.0f );
			}

			return null;
		}

		/// <summary>
		/// Linear search that returns the first ad with this id, or null.
		/// </summary>
		public Ad Get(string id)
		{
			if(this.ads == null)
			return null;
			
			foreach(Ad ad in ads)
			{
				if(ad.id == id)
				{
					return ad;
				}
			}
			return null;
		}
	
		/// <summary>
		/// Returns null when asked for 0 ads, and -1 means no limit. The result follows list order,
		/// filtered by category and IsValidToUse, so it can be empty. IsValidToUse can change an
		/// ad's status as it goes.
		/// </summary>
		public Ad[] GetAds( Ad.Category category = Ad.Category.Any, int numberOfAds = -1 )
		{		
			if(this.ads == null || numberOfAds == 0)
				return null;

			if(numberOfAds == -1)
			numberOfAds = ads.Count;

			List<Ad> newAds = new List<Ad>();
			
			if(newAds.Count < numberOfAds)
			{
				foreach(Ad ad in ads)
				{
					if(category != Ad.Category.Any)
					{
						if(category != ad.category)
							continue;
					}

					if(!newAds.Contains(ad) && IsValidToUse(ad))
					{
						newAds.Add(ad);
						if(newAds.Count == numberOfAds)
							break;
					}
				}
			}

			return newAds.ToArray();
		}


		/// <summary>
		/// Outside play mode every ad counts as valid. Car ads already NotAvailable are rejected. A
		/// car ad the player already owns is set to NotAvailable unless it is Sold, and Randomize
		/// is the step that sets it back to Available.
		/// </summary>
		public bool IsValidToUse(Ad a)
		{
			if(!Application.isPlaying) //qa
				return true;
	
			if(a.category == Ad.Category.Newcar || a.category == Ad.Category.Usedcar)
			{
				if(a.status == Ad.Status.NotAvailable)
					return false;

				foreach(string name in a.items)
				{
					if(GM.Instance.Player.HasCar(name) && a.status != Ad.Status.Sold)
					{
						a.status = Ad.Status.NotAvailable;
						return false;
					}
				}		
			}
			
			return true;
		}

		public void Randomize()
		{
			this.lastRefresh = Time.time;
			this.expiredItems = 0;

			//get new nextIssue for all clients
			int issue = nextIssue;
			// UnityEngine.Random.Range with ints excludes its maximum, so the draws are 0 to 5,
			// repeated until they differ from the previous issue.
			while(issue == nextIssue)
			{
				nextIssue = UnityEngine.Random.Range(0, 6);
			}
				
			// randomize the order of the ads
			var rndArr = GetRandomNumber(0, this.ads.Count-1, this.ads.Count);
			if( rndArr == null)
			{
				return;
			}
			List<Ad> newAds = new List<Ad>();
			foreach( int i in rndArr )
			{
				newAds.Add(ads[i]);
			}

			
			foreach(Ad ad in newAds)
			{
				ad.favorite = false;
				ad.inNewspaper = false;
				ad.status = Ad.Status.Available;	
		
				//used cars already taken
				if(ad.category == Ad.Category.Usedcar)
				{
					if(ad.counter > 0)
						ad.counter--;

					if(ad.counter > 0)
						ad.status = Ad.Status.NotAvailable;
				}
				else
				{
					ad.counter = 0;
				}
			}
			this.ads = newAds;
			
			//move required ads to top of the list
			List<string> requiredAds = new List<string>();
		
			if(GM.Instance != null && GM.Instance.Player != null)
			{
				Job job = GM.Instance.Player.job;
				if(job != null)	requiredAds.AddRange(job.requiredAds);
			}
			
			Mission m = MissionControl.Instance.Mission;
			if(m != null)
			{
				requiredAds.AddRange(m.requiredCars);
				requiredAds.AddRange(m.requiredParts);
			}
			
			// Each required ad is moved to index 0 in turn, so the last id processed ends up
			// first. For example, [a, b] gives b, a, and then the rest.
			foreach (string adId in requiredAds)
			{
				Ad ad = this.Get(adId);
				if(ad != null)
				{
					// find it 
					int pos = newAds.IndexOf(ad); 
					if(pos != -1)
					{
						newAds.RemoveAt(pos); //pull it out and  
						newAds.Insert(0, ad); //put as first item in the list
					}
				}
			}
			this.ads = newAds;
		
		}

		/// <summary>
		/// The count is capped at the size of the range. The values min to min+count-1 are drawn
		/// without replacement, which gives a shuffle of them. For example, (0, 9, 3) gives some
		/// order of 0, 1 and 2.
		/// </summary>
		public int[] GetRandomNumber( int min, int max, int numberOfItems)
		{
			if(max+1-min < numberOfItems)
				numberOfItems = max+1-min;	
			
			if(numberOfItems < 1) return null;
				
			int[] ret = new int[numberOfItems];
			List<int> rangeN = new List<int>();
			for(int i=0;i<numberOfItems;i++)
			{
				rangeN.Add(min+i);
			}
			for(int i=0;i<numberOfItems;i++)
			{
				int random = rangeN[UnityEngine.Random.Range(0, rangeN.Count)];
				ret[i] = random;
				// The values are distinct, so removing by value drops exactly the one just drawn.
				rangeN.Remove(random);
			}
			return ret;
		}
	
		/// <summary>
		/// Checks run in this order: mission rule, parking space or car limit for car ads, sold,
		/// expired, then balance. The first failure plays the fail sound and returns. On success
		/// the ad is only marked Sold and the "newspaper_buy_ad" event is sent.
		/// </summary>
		public void BuyItem(string id)
		{
			Ad ad = this.Get(id);
			 if(ad != null)
			 {
				 
			 	Mission m = MissionControl.Instance.Mission;
				if(m != null && !m.AllowToBuy(ad, true)) //action forbidden by mission rule
				{
					AudioManager.Instance.PlaySound("sfx.ui.fail");
					return;
				}
				if(ad.category == Ad.Category.Usedcar || ad.category == Ad.Category.Newcar)
				{
					if(!ParkingManager.Instance.HasFreeParkingAtCharlie() || GM.Instance.Player.CarList.Count >= GM.Instance.Player.maxNumberOfCars)
					{
						SendAnalyticsEvent(ad, false, string.Format("no_more_parkingplace")); 
						AudioManager.Instance.PlaySound("sfx.ui.fail");
						GM.Instance.Dialog(GM.Instance.Player.Name , "max_cars_owned" , true , 0);
						return;
					}
				}
				
				if(ad.status == Ad.Status.Sold)
				{
					SendAnalyticsEvent(ad, false, string.Format("soldout")); 
					AudioManager.Instance.PlaySound("sfx.ui.fail");
					GM.Instance.Dialog("drivers.charlie.name".i18n(), "item_soldout", true, 0 );
						return;
				}
				else if(ad.status == Ad.Status.ExpiredHidden || ad.status == Ad.Status.Expired)
				{
					// A hidden expiry becomes a visible Expired once someone tries to buy the ad.
					ad.status = Ad.Status.Expired;
					SendAnalyticsEvent(ad, false, string.Format("expired")); 
					AudioManager.Instance.PlaySound("sfx.ui.fail");
					GM.Instance.Dialog("drivers.seller.name".i18n(), "item_expired", true, 0 );
						return;
				}
				else if(ad.price > GM.Instance.Player.Balance)
				{
					SendAnalyticsEvent(ad, false, string.Format("not_enough_money")); 
					AudioManager.Instance.PlaySound("sfx.ui.fail");

					GM.Instance.Message("message.unsufficient", 0);
						return;
				}
				
				SendAnalyticsEvent(ad, true, ""); 
				ad.status = Ad.Status.Sold;
				
				// send buy event
				GM.Instance.Event(GameEventType.UI, "newspaper_buy_ad", id, 0);

			 }
		}

		/// <summary>
		/// Draws random ads and skips those required by the job or the mission. The first drawn ad
		/// that is in the newspaper and Available becomes ExpiredHidden. It does nothing when the
		/// list is empty or expiredItems has reached the ad count or 150.
		/// </summary>
		public void ExpireOneItem()
		{
			if(this.ads == null || this.ads.Count == 0 || this.ads.Count == expiredItems || expiredItems >= 150) return;

			int up = 0;
			while(true)
			{
				// The post-increment allows exactly 500 draws before giving up.
				if(up++ == 500) return;
				Ad ad = ads[UnityEngine.Random.Range(0, ads.Count)];
				Job job = GM.Instance.Player.job;
				if(job != null && job.requiredAds.Contains(ad.id))
				{
					continue;
				}
				else
				{
					Mission m = MissionControl.Instance.Mission;
					if(m != null)
					{
						if(Array.IndexOf(m.requiredCars, ad.id) >= 0 || Array.IndexOf(m.requiredParts, ad.id) >= 0)
						{
							continue;
						}
					}
				}

				if(ad.inNewspaper)
				{
					if(ad.status == Ad.Status.Available)
					{
						ad.status = Ad.Status.ExpiredHidden;
						expiredItems++;
						return;
					}
				}
			}
		}

		/// <summary>
		/// fullyDamaged becomes true if any part's Modifier is below its maxDamage. Each part then
		/// gets its fluid or charge changed, may be skipped from wear, and otherwise loses some
		/// Modifier. The car is saved once, after every part is done.
		/// </summary>
		public void ModifyCar(CarLogic car)
		{
			bool fullyDamaged = false;
			foreach(VComp comp in car.parts)
			{
				if(comp.Modifier < comp.maxDamage)
				{
					fullyDamaged = true;
				}
			}
			
			foreach(VComp comp in car.parts)
			{
				if(comp.Id == VComponent.Fuel)
				{
					Fuel fuel = (comp as Fuel);
					// Fuel is set to between 5% and 50% of its maximum.
					fuel.Amount = UnityEngine.Random.Range(fuel.maxAmount*0.05f, fuel.maxAmount*0.5f);
				}
				else if(comp.Id == VComponent.Oil)
				{
					Oil oil = (comp as Oil);
					oil.Amount = oil.Amount - UnityEngine.Random.Range(0, oil.MaxAmount*0.1f);
				}
				else if(comp.Id == VComponent.Water)
				{
					Water water = (comp as Water);
					water.Amount = water.Amount - UnityEngine.Random.Range(0, water.maxAmount*0.1f);
				}
				else if(comp.Id == VComponent.Battery)
				{
					Battery battery = (comp as Battery);
					battery.ChargeLevel = battery.ChargeLevel - UnityEngine.Random.Range(0, 0.1f);
				}
					
				if(comp.Id == VComponent.Stats
					|| comp.Id == VComponent.Mirror
					|| comp.Id == VComponent.Frame
					|| comp.Id == VComponent.Numberplate
					|| comp.Id == VComponent.Fuel
					|| comp.Id == VComponent.Water
					|| comp.Id == VComponent.Bumper 
					|| comp.Id == VComponent.Window 
					|| comp.Id == VComponent.Body )
				{
					continue;
				}

				//40% they are not used
				if(UnityEngine.Random.Range(0, 10) <= 3)
				{
					continue;
				}
			
				float before = comp.Modifier;
				
				if(fullyDamaged)
				{
					float offset2 = UnityEngine.Random.Range(0, 0.2f);
					if(offset2 >= 0.97f)
					{	
						comp.Modifier = UnityEngine.Random.Range(0, comp.maxDamage);
					}
					else
					{
						// The part loses up to 0.2 with no lower bound.
						comp.Modifier = before - offset2;
					}
				}
				else
				{
					//up to 10% damage
					float offset1 = UnityEngine.Random.Range(0, 0.1f);
					// The loss is up to 0.1, with a floor of maxDamage+0.05, and the value is
					// never raised. For example, 0.6 with maxDamage 0.3 and offset 0.08 gives
					// 0.52, while 0.32 would be floored to 0.35 and is then kept at 0.32.
					comp.Modifier = Mathf.Max(before-offset1, comp.maxDamage+0.05f);
					if(comp.Modifier > before)
					{
						comp.Modifier = before;
					}
				}

			}
			VFactory.Instance.Save(car, false); //inform server
			
		}
		
		void SendAnalyticsEvent(Ad ad, bool success, string reason = "")
		{
		}
	
		/// <summary>
		/// Returns the trimmed value of "prefix.postfix", or an empty string when missing, which is
		/// why callers test IsNullOrEmpty.
		/// </summary>
		string Get(ref Dictionary<string, string> dict, string keyPrefix, string keyPostfix)
		{
			string key = string.Format("{0}.{1}", keyPrefix, keyPostfix);
			if (dict.ContainsKey(key))
			{
				return dict[key].Trim();
			}
			return string.Empty;
		}


	}
}
