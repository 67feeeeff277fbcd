/*
 * Runs a shop visit as a game mode. StartGame picks the configured shop whose ID matches shopID
 * and shows its interior, seller avatar, camera and greeting. ExitGame undoes this and returns the
 * player's car to the shop's exit point. Between the two, UI events open the catalog and cart UI,
 * show info dialogs or leave the shop, and the menu button goes to the cart's exit confirmation.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Shop game mode for buying items
    /// </summary>
    public class ShopMode : Game
    {
        public ShopProperties[] shops;
        public string shopID;

        /// <summary>
        /// Index into shops of the running shop, or -1 before StartGame or when no ID matched.
        /// </summary>
        int activeShop = -1;

        GameObject sellerObj;
        string localizedSellerName;

        Catalog catalog;
        ShoppingCart shoppingCart;

        /// <summary>
        /// Game mode starting point
        /// </summary>
        public override void StartGame()
        {
            base.StartGame();
            GM.Instance.DialogClear();

            GM.OnUIEvent += ProcessUIEvent;

            // Find active shop
            for (int cnt = 0; cnt < shops.Length; cnt++)
            {
                // The first shop with a matching ID wins, and its exit point becomes the car
                // position for this mode.
                if (shops[cnt].ID == shopID)
                {
                    activeShop = cnt;
                    this.carPosition = shops[cnt].exitCarPosition;
                    break;
                }
            }

            if (activeShop == -1)
            {
                // There is no shop defined -> go to menu
                GM.Instance.Event(GameEventType.UI, "shop_leave");
                // Returning here skips the avatar, interior, camera and menu handler setup, and
                // the activeShop checks in ExitGame then leave the car position and interior
                // alone.
                return;
            }

            localizedSellerName = I18nExtension.i18n(string.Format("drivers.{0}.name", shops[activeShop].seller));

            // add seller avatar into the shop
            AddSellerAvatar(localizedSellerName);

            // Set shop visible
            if (shops[activeShop].interior != null)
            {
                shops[activeShop].interior.SetActive(true);
            }

            CameraManager.Instance.SetCamera(shops[activeShop].ID);

            // The dialog key is the seller ID followed by "_shop". This is the same greeting that
            // the info events show again.
            GM.Instance.Dialog(localizedSellerName, shops[activeShop].seller + "_shop");
            GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
        }

        /// <summary>
        /// Game mode exit
        /// </summary>
        public override void ExitGame()
        {
            base.ExitGame();

            GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);

            // Move the player car back to parking lot
            if (gameCtrl.ActiveMode == GameController.Mode.DRIVE)
            {
                // This runs only when the active mode is DRIVE. The car is moved to the shop's
                // exit point if a shop was active, and it is given back to player control.
                Vehicle.CarLogic car = (Vehicle.CarLogic)this.player.car;
                if (null != car)
                {
                    if (activeShop >= 0)
                    {
                        car.SetPosition(shops[activeShop].exitCarPosition.position, shops[activeShop].exitCarPosition.rotation);
                    }
                    GM.Instance.Player.AI = Vehicle.AIMode.Player;
                }
            }
            if (sellerObj != null)
            {
                Destroy(sellerObj);
            }
            if (activeShop >= 0 && shops[activeShop].interior != null)
            {
                shops[activeShop].interior.SetActive(false);
            }
        }

        void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
        }


        public float[] OpenTimeOfShop(string shopID)
        {
            float[] time = new float[2];
            if (shops != null)
            {
                // The loop does not stop at a match, so with duplicate IDs the last shop's hours
                // win. An unknown ID returns 0 for both, and no time falls within that range.
                foreach (ShopProperties shop in shops)
                {
                    if (shop.ID == shopID)
                    {
                        time[0] = shop.openingTime;
                        time[1] = shop.closingTime;
                    }
                }
            }

            return time;
        }

        public void ProcessUIEvent(string eventName, string data)
        {
            switch (eventName)
            {
                // shop events
                case "shop_begin_purchase_parts":
                {
                        // Each catalog event builds the shop UI and then has the seller name the
                        // chosen catalog. The euroa and wheel variants also send a UI event that
                        // names the catalog page.
                        CreateShopUI();

                        GM.Instance.Dialog(localizedSellerName, "shop_catalog_parts");
				        break;
                }
                case "shop_begin_purchase_tire":
                {
                        CreateShopUI();

                        GM.Instance.Dialog(localizedSellerName, "shop_catalog_tire");
				        break;
                }
                case "shop_begin_purchase_euroa":
                {
                        CreateShopUI();
                 
                        GM.Instance.Dialog(localizedSellerName, "shop_catalog_euroa");
                        GM.Instance.Event(GameEventType.UI, "catalog_euroa");

                        break;
                }
                case "shop_begin_purchase_wheel":
                {
                        CreateShopUI();
                     
                        GM.Instance.Dialog(localizedSellerName, "shop_catalog_wheel");
                        GM.Instance.Event(GameEventType.UI, "catalog_wheels");

                        break;
                }
                case "shop_info_tire":
                case "shop_info_slick":
                case "shop_info_offroad":
                case "shop_info_tune":
                {
                        // Shows the info text, then shows the seller's shop greeting again.
                        GM.Instance.Dialog(localizedSellerName, eventName);
                        GM.Instance.Dialog(localizedSellerName, shops[activeShop].seller + "_shop");
				        break;
                }
                case "shop_leave":
                case "shop_leave_msg":
                {
                    if (eventName == "shop_leave_msg")
                    {
						// The message variant ends with the exit dialog, whatever data came with
						// it.
						data = "shop_exit";
                    }

					// The UI is destroyed before the switch to drive mode. The closing dialog, if
					// data names one, is shown after the switch.
					DestroyShopUI();
                    gameCtrl.SwitchMode(GameController.Mode.DRIVE);

					if (!string.IsNullOrEmpty(data))
					{
                        GM.Instance.Dialog(localizedSellerName, data);
					}
				    break;
                }
            }
        }

        /// <summary>
        /// Create shopping cart UI
        /// </summary>
        void CreateShopUI()
        {
            // Without a Catalog in the created UI, setup stops before the cart is looked up.
            // Without a ShoppingCart, the cart keeps its defaults.
            GameObject ui = GM.Instance.CreateUI("ShopUI", 200);

            // init catalog's branch tabs from shop properties
            this.catalog = ui.GetComponentInChildren<Catalog>();
            if(this.catalog == null)
            {
				return;
            }
            this.catalog.Init(shops[activeShop]);

            // init shopping cart from shop properties
            this.shoppingCart = ui.GetComponentInChildren<ShoppingCart>();
			if (this.shoppingCart == null)
			{
				return;
			}
            // The seller name is rebuilt from the same localization key that StartGame used.
            this.shoppingCart.Init(shops[activeShop].priceFactor, I18nExtension.i18n(string.Format("drivers.{0}.name", shops[activeShop].seller)));
        }

        void DestroyShopUI()
        {
            GM.Instance.DestroyUI("ShopUI");
        }

        /// <summary>
        /// Add seller avatar into game mode
        /// </summary>
        public void AddSellerAvatar(string sellerName)
        {
			string path = "Avatar/Racers/" + shops[activeShop].seller;
			try
			{
				// Instantiating a resource that failed to load throws, and the empty catch below
				// absorbs it, so the shop runs on without an avatar.
				sellerObj = Object.Instantiate(Resources.Load<GameObject>(path)) as GameObject;
                if(null == sellerObj)
                {
                    return;
				}

				// The avatar is parented without keeping its world position. Its world position
				// and rotation are then set from the seller point and its scale reset, so it
				// stands at the marker whatever this object's transform is.
				sellerObj.transform.SetParent(transform, false);
				sellerObj.transform.position = shops[activeShop].sellerPosition.position;
				sellerObj.transform.rotation = shops[activeShop].sellerPosition.rotation;
				sellerObj.transform.localScale = Vector3.one;

				// Modify seller name
				Avatar.LocoAvatar avatar = sellerObj.GetComponentInChildren<Avatar.LocoAvatar>();
                if (null == avatar)
                {
                    Destroy(sellerObj);
                    return;
                }
				avatar.name = sellerName;
			}
			catch (System.Exception)
			{
			}
        }

        void OnMenuButtonDown()
        {
            if (shoppingCart)
            {
                shoppingCart.Exit();
            }
        }
    }
}
