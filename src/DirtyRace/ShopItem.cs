/*
 * Builds a shop product record, prices it for a shop and orders products for display. The record
 * comes either from localized blueprint keys or from a loaded component prefab. ShopItem gathers
 * mass, space, price, brand and category, plus tire type or rim material as extra properties, and
 * it loads and then destroys a temporary component when it needs one. GetSellingPrice applies a
 * shop's price factor with tiered rounding. ShopItemComparer sorts by category, type, localized
 * name or product ID, using the same fields.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;


namespace JALVIVIK.DirtyRace
{
	/// <summary>
	/// Shop product representation
	/// </summary>
	public class ShopItem
	{
		public List<string> properties = new List<string>();
        public string name;
        public string productID;
        public Vehicle.Brand brand;
        public Vehicle.VComponent type;
        public float mass;
        public float space;
        public float price;
        public string localizedName;
        public string detailedInfo;
		public Shop.Category category;
		public bool blueprint;

		/// <summary>
		/// Create new ShopItem with given blueprint. If blueprint is false, source=vcomptype/vcomp
		/// </summary>
		/// <param name="source"></param>
		/// <param name="blueprint"></param>
		public ShopItem(string source, bool blueprint)
		{
			this.blueprint = blueprint;
            if (blueprint)
            {
                this.name = source;

                string prefix = string.Format("products.{0}", source);
                this.productID = I18nExtension.i18n(prefix + ".productid");

                string temp = I18nExtension.i18n(prefix + ".weight");
                // A value that fails to parse leaves the field at 0. Parsing uses the invariant
                // culture, so a dot is the decimal separator.
                float.TryParse(temp, NumberStyles.Float, CultureInfo.InvariantCulture, out this.mass);

                temp = I18nExtension.i18n(prefix + ".space");
                float.TryParse(temp, NumberStyles.Float, CultureInfo.InvariantCulture, out this.space);

                temp = I18nExtension.i18n(prefix + ".price");
                float.TryParse(temp, NumberStyles.Float, CultureInfo.InvariantCulture, out this.price);

                temp = I18nExtension.i18n(prefix + ".brand");
                // Enum.Parse throws if the text is not an enum member name, and the category below
                // is parsed the same way, so a blueprint needs both keys set.
                this.brand = (Vehicle.Brand)System.Enum.Parse(typeof(Vehicle.Brand), temp);

                temp = I18nExtension.i18n(prefix + ".category");
				this.category = (Shop.Category)System.Enum.Parse(typeof(Shop.Category), temp);

				if (this.category == Shop.Category.Wheel)
				{
                    // Wheels are built from the blueprint only to read the tire type and rim
                    // material, and the temporary object is then destroyed.
                    Vehicle.VComp comp = Vehicle.VFactory.Instance.LoadFromBlueprint(this.name);

					Vehicle.Tire tire = (Vehicle.Tire)Vehicle.VFactory.FindComponent("Tire", comp.transform);
					if (tire) properties.Add(tire.Type.ToString());

                    Vehicle.Rim rim = comp.GetComponent<Vehicle.Rim>();
					if (rim) properties.Add(rim.rimMaterial.ToString());

					GameObject.Destroy(comp.gameObject);
				}
            }
			else
			{
				// Source has the form "type/name": the first part is the component type and the
				// second the prefab name. If no prefab loads, the remaining fields keep their
				// defaults and name stays null.
				string[] words = source.Split('/');
				Vehicle.VComp comp = Vehicle.VFactory.LoadPrefab(words[1], words[0]);
				if (comp != null)
				{
                    this.name = words[1];

					this.productID = comp.productID;
					this.brand = comp.Brand;
					this.type = comp.Id;
					this.mass = comp.mass;
					this.space = comp.requiredSpace;
					this.price = comp.price;

                    this.localizedName = I18nExtension.i18n(string.Format("vcomp.name." + this.name));
					this.detailedInfo = comp.GetDetailedInfo(I18nExtension.i18n("vcomp.info." + this.type.ToString()));

					this.category = Shop.GetCategoryForType(this.type);
					
					if (this.type == Vehicle.VComponent.Rim)
					{
                        Vehicle.Rim rim = (Vehicle.Rim)comp;
						properties.Add(rim.rimMaterial.ToString());
					}

					if (this.type == Vehicle.VComponent.Tire)
					{
                        Vehicle.Tire tire = (Vehicle.Tire)comp;
						properties.Add(tire.Type.ToString());
					}

					GameObject.Destroy(comp.gameObject);
				}
			}
		}

        /// <summary>
        /// Puts the localized brand name and a space in front of the component name unless the
        /// brand is None. Cart rows show this name and the comparer sorts by it.
        /// </summary>
        public string localizedFullName
        {
            get
            {
                if (brand == Vehicle.Brand.None)
                {
                    return I18nExtension.i18n(string.Format("vcomp.name." + this.name));
                }
                else
                {
                    return I18nExtension.i18n("vcomp.brand." + this.brand) + " " + I18nExtension.i18n(string.Format("vcomp.name." + this.name));
                }
            }
        }

		/// <summary>
		/// Round up selling price by selling price factor
		/// </summary>
		/// <param name="priceFactor"></param>
		/// <returns></returns>
        public float GetSellingPrice(float priceFactor)
        {
            // Rounding is per unit and the step grows with the price: whole units below 100, then
            // multiples of 5, 10, 50 and finally 100. A price of 120 with factor 1.1 gives 132,
            // which rounds up to 135. A price of 950 gives 1045, which rounds up to 1050.
            float sellingPrice = this.price * priceFactor;
            // round up to avoid fractional price
            if (sellingPrice < 100f) { sellingPrice = Mathf.Ceil(sellingPrice); }
            else if (sellingPrice < 500f) { sellingPrice = Mathf.Ceil(sellingPrice / 5f) * 5f; }
            else if (sellingPrice < 1000f) { sellingPrice = Mathf.Ceil(sellingPrice / 10f) * 10f; }
            else if (sellingPrice < 5000f) { sellingPrice = Mathf.Ceil(sellingPrice / 50f) * 50f; }
            else { sellingPrice = Mathf.Ceil(sellingPrice / 100f) * 100f; }

            return sellingPrice;
        }
	}

    /// <summary>
    /// Sort shop items in shopping cart
    /// </summary>
    class ShopItemComparer : IComparer<ShopItem>
    {
        Shop.OrderBy orderBy;
        public ShopItemComparer(Shop.OrderBy orderBy)
        {
            this.orderBy = orderBy;
        }

        /// <summary>
        /// CATEGORY compares by category, then component type, then localized full name. TYPE skips
        /// the category step, and any other mode compares product IDs only. Enum values are
        /// subtracted, so the order follows the enums' declared values.
        /// </summary>
        public int Compare(ShopItem a, ShopItem b)
        {
            if (orderBy == Shop.OrderBy.CATEGORY)
            {
                if (a.category != b.category)
                {
                    return a.category - b.category;
                }
                else if (a.type != b.type)
                {
                    return a.type - b.type;
                }
                else
                {
                    return a.localizedFullName.CompareTo(b.localizedFullName);
                }
            }
            else if (orderBy == Shop.OrderBy.TYPE)
            {
                if (a.type != b.type)
                {
                    return a.type - b.type;
                }
                else
                {
                    return a.localizedFullName.CompareTo(b.localizedFullName);
                }
            }
            return a.productID.CompareTo(b.productID);
        }
    }
}
