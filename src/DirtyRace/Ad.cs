/*
 * Ad holds the data of one listing: its category, price, status, item and blueprint ids, brand and
 * model. Title and Text store localization keys and resolve them each time they are read, through
 * I18n. Format then fills the [brand], [type] and [name] placeholders with localized names built
 * from the brand, model, items or blueprints. It finally replaces every comma in the result with
 * "%2c".
 */
using JALVIVIK.Vehicle;
using System;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class Ad
	{
		public Category category;
		public string[] items;
		public string id;
		public string brand;
		public string model;
		string title;
		string text;
		public string image;
		public float price;
		public float modifier;
		public Status status;
		public int counter; // for the item to be available again
		public bool favorite;
		public string[] blueprints;
		public int strikethrough; // draw a <s></s> through the price on a specific index
		public bool inNewspaper; // is this item shown in the newspaper or inMarketplace

		public Ad()
		{
			this.items = new string[0];
			this.blueprints = new string[0];
			this.image = string.Empty;
			this.model = string.Empty;
			this.brand = string.Empty;
			this.modifier = 1f;
			this.status = Status.Available;
			this.counter = 0;
			this.favorite = false;
			// The default of -1 lies below any valid index.
			this.strikethrough = -1;
			this.inNewspaper = false;
		}

		public enum Category
		{
			Any,
			News,
			Newcar,
			Usedcar,
			Parts,
			Cooling,
			Electric,
			Interior,
			Engine,
			Filter,
			Suspension,
			Drive,
			Swaybar,
			Brake,
			Rim,
			Tire,
			Wheel,
			Gear,
			Exhaust
		}

		public enum Status
		{
			NotAvailable,
			Available,
			Sold,
			ExpiredHidden,
			Expired
		}

		public string Title
		{
			get
			{
				return Format(I18n.Instance.Get(title));
			}
			set
			{
				title = value;
			}
		}

		public string Text
		{
			get
			{
				// Text becomes empty when its key is missing, while Title always goes through
				// I18n.Get.
				if(!I18n.Instance.ContainsKey(text))
				{
					return string.Empty;
				}
				return Format(I18n.Instance.Get(text));
			}
			set
			{
				text = value;
			}
		}

		public override string ToString()
		{
			return string.Format("id:{0} category:{1} title:{2} image:{3} price:{4} text:{5}", this.id, this.category, this.Title, this.image, this.price, this.Text);
		}

		/// <summary>
		/// Placeholders are filled in a fixed order, and each lookup key is built from a field. For
		/// example, brand "x" turns "[brand] sale" into the text stored under "vcomp.brand.x".
		/// </summary>
		string Format( string ret )
		{	
			ret = ret.Trim();

			if( ret.Contains("[brand]") )
			{
				ret = ret.Replace("[brand]", I18n.Instance.Get(string.Format("vcomp.brand.{0}", this.brand)));
			}

			if( ret.Contains("[type]") )
			{
				ret = ret.Replace( "[type]", I18n.Instance.Get(string.Format("vcomp.id.{0}", this.model )));
			}

			if( ret.Contains("[name]") )
			{	
				//Cars using items
				if(this.category == Ad.Category.Newcar || this.category == Ad.Category.Usedcar)
				{
					// Car ads need at least one entry in items, because the first item names the
					// car.
					ret = ret.Replace( "[name]", I18n.Instance.Get(string.Format("vcomp.car.{0}", this.items[0] )));
				}
				//items are used to create cars
				else
				{
					// Ads with no items fall back to the first blueprint, so one of the two arrays
					// must be non-empty.
					string key = string.Format("vcomp.name.{0}", ((this.items.Length == 0) ? blueprints[0] : this.items[0]));
					ret = ret.Replace("[name]", I18n.Instance.Get(key));
				}
			}

			// Title and Text always pass through here, so neither ever returns a raw comma.
			return ret.Replace(",", "%2c");
		}
	}
}
