using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Serializable so each shop can be set up in the inspector as an entry of ShopMode.shops.
    /// </summary>
    [System.Serializable]
    public class ShopProperties
    {
        /// <summary>
        /// It can be useful to use this id defined for specific shop for example 
        /// when there are shops defined for different S2B relationship.
        /// </summary>
        public string ID;

        /// <summary>
        /// This seller will be loaded into shop - name of folder where driver definition and avatar resides
        /// </summary>
        public string seller;
        /// <summary>
        /// Where the seller avatar is placed in the world.
        /// </summary>
        public Transform sellerPosition;
		/// <summary>
		/// Where the car stands while the shop is open and where it goes back on exit.
		/// </summary>
		public Transform exitCarPosition;

		/// <summary>
		/// Multiplies each base price before rounding; 1.1 means prices 10% above base.
		/// </summary>
		public float priceFactor = 1.1f;
		/// <summary>
		/// Hours are in the same units as the game clock; the shop counts as open from openingTime
		/// up to, but not including, closingTime.
		/// </summary>
		public float openingTime = 9f;
		public float closingTime = 17f;

        /// <summary>
        /// Filter for selecting items for a shop defined in shops.json
        /// </summary>
        public List<Vehicle.Brand> brands;

        /// <summary>
        /// Filter for selecting items for a shop defined in shops.json
        /// </summary>
        public List<Shop.Category> categories;

        /// <summary>
        /// Filter for selecting items for a shop defined in shops.json
        /// </summary>
        public string filter;

        /// <summary>
        /// When false - catalog page will list all products regardless brand
        /// </summary>
        public bool catalogBrandPages = true;

        /// <summary>
        /// Name of texture to show on cover page of catalog.
        /// </summary>
        public string catalogCover;

        /// <summary>
        /// This should point to a shop setup - show shelff with products and enable display volume.
        /// </summary>
        public GameObject interior;
    }
}
