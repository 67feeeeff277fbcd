/*
 * Decides which shop items a catalog offers: the abstract base declares a per-item test, and the
 * two concrete filters accept or reject by category and by words in the item's properties. Catalog
 * adds one by type name and passes it to shop queries and the search page.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public abstract class CatalogFilter : MonoBehaviour
    {
        public abstract bool IsValid(ShopItem item);
    }

    public class CatalogFilterBurnuNoordu : CatalogFilter
    {
        /// <summary>
        /// Accepts tires and wheels whose properties contain street or offroad and rims containing
        /// steel; every other category is rejected.
        /// </summary>
        public override bool IsValid(ShopItem item)
        {
            if (item.category == Shop.Category.Tire)
            {
                if (item.properties.Contains("street") || item.properties.Contains("offroad"))
                {
                    return true;
                }
            }
            else if (item.category == Shop.Category.Wheel)
            {
                if (item.properties.Contains("street") || item.properties.Contains("offroad"))
                {
                    return true;
                }
            }
            else if (item.category == Shop.Category.Rim)
            {
                if (item.properties.Contains("steel"))
                {
                    return true;
                }
            }

            return false;
        }
    }

    public class CatalogFilterBurnuYanagin : CatalogFilter
    {
        /// <summary>
        /// Accepts tires and wheels without offroad in their properties and every rim; any other
        /// category is rejected.
        /// </summary>
        public override bool IsValid(ShopItem item)
        {
            if (item.category == Shop.Category.Tire)
            {
                if (!item.properties.Contains("offroad"))
                {
                    return true;
                }
            }
            else if (item.category == Shop.Category.Wheel)
            {
                if (!item.properties.Contains("offroad"))
                {
                    return true;
                }
            }
            else if (item.category == Shop.Category.Rim)
            {
                return true;
            }

            return false;
        }
    }
}
