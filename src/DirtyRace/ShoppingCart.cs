/*
 * Shows the shopping cart, keeps its product lines and counts, and carries out the purchase. Add
 * and remove UI events edit the list of ShoppingCartItem entries by product ID. Each change calls
 * RefreshUI, which rebuilds every row, adds up total price, mass and space, and colors the totals
 * by whether the balance and remaining cargo cover them. Buy reuses the totals from the last
 * refresh, checks them, creates each bought part and stores it in the car body or, on foot, in the
 * avatar's cargo, then charges the player. Until Init runs, prices use factor 1.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Shopping cart popup UI
    /// </summary>
    public class ShoppingCart : MonoBehaviour
    {
        /// <summary>
        /// Text fields used in popup
        /// </summary>
		public Transform itemsContainter;
        /// <summary>
        /// Holds the hidden prototype rows that GetObject clones by name.
        /// </summary>
        public Transform templates;
        /// <summary>
        /// A single detail row that is shown in place of the hovered line instead of a clone.
        /// </summary>
        public GameObject details;

		public Text balance;
        public Text capacity;
        public Text totalText;
        public Text totalWeightText;

		/// <summary>
		/// Vertical step between rows: each row is placed this far below the one before it.
		/// </summary>
		public float rowHeight = 66f;

		float priceFactor = 1.0f;		// price multiplier for exchange rate defined by shop - e.g. gas station may have higher prices
        List<ShoppingCartItem> cart = new List<ShoppingCartItem>();
		string sellerName;
        float totalPrice;
		float totalWeight;
        float totalSpace;

        /// <summary>
        /// Index of the hovered cart line, or -1 for none. It is reset whenever a line is removed,
        /// since later indices shift.
        /// </summary>
        int selectedIndex = -1;

        Driver player;
        Vehicle.CarLogic car;
        /// <summary>
        /// Purchases go to body when the player has a car and otherwise to pCargo, which is found
        /// on the avatar. The code tests body first each time it picks between them.
        /// </summary>
        Vehicle.Body body;
        Vehicle.Cargo pCargo;

        /// <summary>
        /// Remaining mass and space in the destination. RefreshUI computes them and Buy reads them.
        /// </summary>
        float massCapacity;
        float spaceCapacity;

        Outline weightOutline;
        Outline priceOutline;

        Color greenColor = new Color(64.0f / 255.0f, 252.0f / 255.0f, 143.0f / 255.0f, 1.0f);
        Color redColor = new Color(252.0f / 255.0f, 64.0f / 255.0f, 64.0f / 255.0f, 1.0f);

        /// <summary>
        /// Each time the popup is enabled, this picks the purchase destination and redraws the
        /// cart. The templates are hidden first so that the prototypes do not appear as rows.
        /// </summary>
        void OnEnable()
        {
			// Hide templates
            templates.gameObject.SetActive(false);

            player = GM.Instance.Player;
            if (player != null)
            {
                car = player.car;
                if (car != null)
                {
                    body = (Vehicle.Body)car.Get("Body", "Root");
                }
                else
                {
                    body = null;
                    pCargo = (Vehicle.Cargo)Vehicle.VFactory.FindComponent("Cargo", this.player.Avatar.transform);
                    if (pCargo == null)
                    {
                        // On foot without a cargo component, setup stops here, and the cart then
                        // neither subscribes to UI events nor draws.
                        return;
                    }
                }
            }

            // add outline component to price fields
			if(totalText != null) priceOutline = totalText.GetComponent<Outline>();
            if (totalWeightText != null) weightOutline = totalWeightText.GetComponent<Outline>();

			GM.OnUIEvent += ProcessUIEvent;

            RefreshUI();
        }

        void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
        }

        /// <summary>
        /// Init ShoppingCart instance
        /// </summary>
        /// <param name="priceFactor"></param>
        /// <param name="sellerName"></param>
        public void Init(float priceFactor, string sellerName)
        {
            this.priceFactor = priceFactor;
			this.sellerName = sellerName;
        }

		/// <summary>
		/// Handler of UI events
		/// </summary>
		/// <param name="eventName"></param>
		/// <param name="data"></param>
		void ProcessUIEvent(string eventName, string data)
		{
			if (eventName == "shop_exit_yes")
			{
                AudioManager.Instance.PlaySound("sfx.ui.onClick");
                // Leaving is handed to the shop mode through "shop_leave", with "shop_exit" as the
                // closing dialog key.
                GM.Instance.Event(GameEventType.UI, "shop_leave", "shop_exit");
			}
			if (eventName == "shop_clear_all")
			{
                AudioManager.Instance.PlaySound("sfx.ui.onClick");
                cart.Clear();
                RefreshUI();
			}
			if (eventName == "add_to_shoppingcart")
			{
				// If the cart already has a line for this product, only its count goes up, so each
				// product ID appears at most once.
				foreach (ShoppingCartItem item in cart)
				{
					if (item.item.productID == data)
					{
						item.count++;
						RefreshUI();
						return;
					}
				}

				ShoppingCartItem shopItem = new ShoppingCartItem(data);
                // An unknown product ID gives a cart item with no product. That item is dropped,
                // but the UI still refreshes.
                if (shopItem.item != null)
                {
                    cart.Add(shopItem);
                }

				RefreshUI();
			}
			if (eventName == "remove_from_shoppingcart")
			{
				foreach (ShoppingCartItem item in cart)
				{
					if (item.item.productID == data)
					{
						item.count--;

                        // At zero the line is removed and the hover selection cleared, because
                        // removal shifts the indices of later lines.
                        if (item.count <= 0)
                        {
                            selectedIndex = -1;
                            cart.Remove(item);
                        }
						RefreshUI();
						// Returning right after the change means the foreach does not go on over a
						// list that was just modified, which would throw.
						return;
					}
				}
			}
		}

        void RefreshUI()
        {
            // Cleanup
            for (int cnt = itemsContainter.childCount - 1; cnt >= 0; cnt--)
            {
                // Only clones named "Item" are destroyed. Other children, such as the
                // "Items_First" marker, stay.
                Transform ch = itemsContainter.GetChild(cnt);
                if (ch.name == "Item")
                {
                    GameObject.Destroy(ch.gameObject);
                }
            }

            // Rows start at the marker's anchored position and move down by rowHeight. With the
            // marker at y -10 and rowHeight 66, three lines sit at -10, -76 and -142, which leaves
            // position.y at -208.
            Vector2 position = GetPostition("Items_First", itemsContainter);

			balance.text = I18n.Currency(GM.Instance.Player.Balance);

            details.SetActive(false);
			totalPrice = 0;
			totalWeight = 0;
            totalSpace = 0;
            for (int cnt = 0; cnt < cart.Count; cnt++)
            {
                GameObject cartItem;
                // The hovered line reuses the detail row and passes its product ID to every
                // ButtonHelper in it, so those buttons act on that product.
                if (selectedIndex == cnt)
                {
                    cartItem = details;
                    cartItem.SetActive(true);

                    ButtonHelper[] buttonHelpers = cartItem.GetComponentsInChildren<ButtonHelper>();
                    foreach (ButtonHelper buttonHelper in buttonHelpers)
                    {
                        buttonHelper.data = cart[cnt].item.productID;
                    }
                }
                else
                {
                    cartItem = GetObject("Item", itemsContainter);
                }

                RectTransform rect = cartItem.GetComponent<RectTransform>();

                rect.anchoredPosition = position;
                position.y -= rowHeight;

                totalWeight += cart[cnt].item.mass * cart[cnt].count;
                totalSpace += cart[cnt].item.space * cart[cnt].count;
                // The unit price is rounded before it is multiplied by the count: a unit price of
                // 132 becomes 135, so three pieces cost 405.
                float sell_price = cart[cnt].item.GetSellingPrice(this.priceFactor) * cart[cnt].count;
                totalPrice += sell_price;

                Text[] texts = cartItem.GetComponentsInChildren<Text>();
                foreach (Text t in texts)
                {
                    if (t.name == "SumItem_PieceNumber")
                    {
                        t.text = string.Format("{0}x", cart[cnt].count);
                    }
                    if (t.name == "SumItem_Name")
                    {
                        t.text = cart[cnt].item.localizedFullName;
                    }
                    if (t.name == "SumItem_Price")
                    {
                        t.text = I18n.Currency(sell_price);
                    }
                    if (t.name == "SumItem_Weight")
                    {
                        t.text = I18nExtension.i18n("common.shop.kg", cart[cnt].item.mass * cart[cnt].count);
                    }
                    if (t.name == "SumItem_Unit")
                    {
                        t.text = I18nExtension.i18n("common.shop.unit", cart[cnt].item.space * cart[cnt].count);
                    }
                }
				
				CartItemHelper helper = cartItem.GetComponentInChildren<CartItemHelper>();
                if (helper)
                {
                    // Each row's helper is given this cart and the row's line index.
                    helper.cart = this;
                    helper.index = cnt;
                }
            }


            // Check cart items total weight and if cargo companion was found for player's avatar
            massCapacity = body != null ? (body.cargoMassCapacity - body.cargoMass) : (pCargo.cargoMassCapacity - pCargo.cargoMass);
            // Remaining mass above and remaining space here are the destination's capacity minus
            // what it already carries. The cart totals are compared against them below and in Buy.
            spaceCapacity = body != null ? (body.cargoSpaceCapacity - body.cargoSpaceUsed) : (pCargo.cargoSpaceCapacity - pCargo.cargoSpaceUsed);

            if (capacity != null)
            {
                capacity.text = string.Format("{0} / {1}", I18nExtension.i18n("common.shop.kg", massCapacity), I18nExtension.i18n("common.shop.unit", spaceCapacity));
            }

            // Color refresh and input method for each case
            if (totalText != null)
            {
                totalText.text = I18n.Currency(totalPrice);
                // The total turns green when the balance covers it and red otherwise, and the
                // outline takes the same hue at alpha 0.25.
                if (totalPrice <= player.Balance)
                {
                    totalText.color = greenColor;
                    if (priceOutline != null)
                    {
                        Color newOutline = greenColor;
                        newOutline.a = 0.25f;
                        priceOutline.effectColor = newOutline;
                    }
                }
                else
                {
                    totalText.color = redColor;
                    if (priceOutline != null)
                    {
                        Color newOutline = redColor;
                        newOutline.a = 0.25f;
                        priceOutline.effectColor = newOutline;
                    }
                }
            }
            if (totalWeightText != null)
            {
                totalWeightText.text = string.Format("{0} / {1}", I18nExtension.i18n("common.shop.kg", totalWeight), I18nExtension.i18n("common.shop.unit", totalSpace));

                // Mass and space must both fit for green. If either one is over the remaining
                // capacity, the text turns red.
                if (totalWeight <= massCapacity && totalSpace <= spaceCapacity)
                {
                    totalWeightText.color = greenColor;
                    if (weightOutline != null)
                    {
                        Color newOutline = greenColor;
                        newOutline.a = 0.25f;
                        weightOutline.effectColor = newOutline;
                    }
                }
                else
                {
                    totalWeightText.color = redColor;
                    if (weightOutline != null)
                    {
                        Color newOutline = redColor;
                        newOutline.a = 0.25f;
                        weightOutline.effectColor = newOutline;
                    }
                }
            }


            RectTransform lRect = itemsContainter.GetComponent<RectTransform>();
            // The container grows to fit all rows: with position.y at -208, the height becomes
            // 223.
            lRect.sizeDelta = new Vector2(0, Mathf.Abs(position.y) + 15);

        }

        /// <summary>
        /// Create new instance of gameobject with given name from shop instance.
        /// </summary>
        /// <param name="objName"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public GameObject GetObject(string objName, Transform parent)
        {
            foreach (Transform t in templates)
            {
                if (t.name == objName)
                {
                    // Instantiate adds a "(Clone)" suffix, so the name is restored to let
                    // RefreshUI find and delete these rows.
                    GameObject obj = Instantiate(t.gameObject) as GameObject;
                    obj.name = objName;
                    obj.transform.SetParent(parent, false);

                    obj.SetActive(true);
                    return obj;
                }
            }
            return null;
        }

        /// <summary>
        /// Get local position for named gameobject
        /// </summary>
        /// <param name="objName"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public Vector2 GetPostition(string objName, Transform parent = null)
        {
            Transform tr;
            if (parent != null)
            {
                // Transform.Find looks up a child by name or path under the given transform, not
                // in the whole scene.
                tr = parent.Find(objName);
            }
            else
            {
                tr = transform.Find(objName);
            }

            if (tr == null)
            {
                // A missing object and one without a RectTransform both give the origin.
                return Vector2.zero;
            }


            RectTransform rect = tr.gameObject.GetComponent<RectTransform>();
            if (rect == null)
            {
                return Vector2.zero;
            }

            return rect.anchoredPosition;
        }

        /// <summary>
        /// User wants to purchase selected items. Check if player has enough balance to afford purchase. If yes
        /// add bought item to cargo companion and update cargo capacity
        /// </summary>
        public void Buy()
        {
            if (player != null)
            {
                // The checks run in order: balance, then mass, then space. The first failure shows
                // a seller dialog and returns, so the shop stays open.
                GM.Instance.DialogClear();
                if (body == null && pCargo == null) return;
                // This uses the totals from the last RefreshUI, not a fresh sum over the cart.
                if (GM.Instance.Player.Balance < this.totalPrice)
                {
                    GM.Instance.Dialog(sellerName, "shop_unsufficient");
                    return;
                }

                if (massCapacity < this.totalWeight)
                {
                    // The dialog keys differ between loading into a car and carrying on foot.
                    if (body != null)
                    {
                        GM.Instance.Dialog(this.sellerName, "shop_weightoverload");
                    }
                    else
                    {
                        GM.Instance.Dialog(this.sellerName, "shop_walkmode_weightoverload");
                    }
                    return;
                }

                if (spaceCapacity < totalSpace)
                {
                    if (body != null)
                    {
                        GM.Instance.Dialog(this.sellerName, "shop_spaceoverload");
                    }
                    else
                    {
                        GM.Instance.Dialog(this.sellerName, "shop_walkmode_spaceoverload");
                    }
                    return;
                }


                foreach (ShoppingCartItem item in cart)
                {
                    ShopItem sitem = item.item;

                    // One object is created per unit, either from the blueprint or by type, name
                    // and brand. Every non-null entry in its Parts is recorded by serial in the
                    // destination and saved.
                    for (int cnt = 0; cnt < item.count; cnt++)
                    {
                        Vehicle.VComp vcomp = null;
                        string name = sitem.name;
                        if (sitem.blueprint)
                        {
                            // create new instance from blueprint
                            vcomp = Vehicle.VFactory.Instance.LoadFromBlueprint(name);
                        }
                        else
                        {
                            string sBrand = sitem.brand.ToString();
                            string sType = sitem.type.ToString();
                            vcomp = Vehicle.VFactory.Instance.CreatePart(sType, name, sBrand);
                        }

                        if (vcomp != null)
                        {
                            foreach (Vehicle.VComp part in vcomp.Parts)
                            {
                                // add items to cargo or body depending on active mode
                                if (part != null)
                                {
                                    if (body != null)
                                    {
                                        body.AddItem(part.serial.ToString());
                                    }
                                    else
                                    {
                                        pCargo.AddItem(part.serial.ToString());
                                    }

                                    Vehicle.VFactory.Instance.Save(part, false);
                                }
                            }

                            // The created object is destroyed once its parts are recorded and
                            // saved.
                            Destroy(vcomp.gameObject);
                        }
                    }
                }

                // update cargo capacity
                if (body != null)
                {
                    // Used mass and space grow by the cart totals, not by the created parts. The
                    // car's weight is then recomputed and the car saved, or, on foot, the cargo
                    // and profile are saved.
                    body.cargoMass += this.totalWeight;
                    body.cargoSpaceUsed += this.totalSpace;
                    car.SetWeight();
                    Vehicle.VFactory.Instance.Save(car, true);
                }
                else
                {
                    pCargo.cargoMass += this.totalWeight;
                    pCargo.cargoSpaceUsed += this.totalSpace;

                    player.SaveCargo();
                    Profile.Instance.Save(-1);
                }

                // The balance is charged last, after all parts are stored.
                GM.Instance.Player.Balance -= totalPrice;

            }
            // This line is also reached when there is no player. A zero total ends with the plain
            // exit dialog instead of the purchase one.
            GM.Instance.Event(GameEventType.UI, "shop_leave", this.totalPrice > 0 ? "shop_buy" : "shop_exit");
        }

        /// <summary>
        /// Confirm action that shopping cart should be cleared
        /// </summary>
        public void ClearAll()
		{
			// The cart is actually cleared only when the "shop_clear_all" event arrives, and an
			// empty cart asks nothing.
			if (cart.Count == 0) return;

			GM.Instance.Dialog(sellerName, "shop_sure_clear_all");
		}

        /// <summary>
        /// Confirm action and leave the shop. NO_BUY end message is called in next step if nothing is shopped
        /// </summary>
        public void Exit()
        {
			GM.Instance.DialogClear();

			// A non-empty cart asks for confirmation first. An empty one raises "shop_exit_yes" at
			// once, and ProcessUIEvent above turns that into leaving the shop.
			if (this.cart.Count != 0)
			{
				GM.Instance.Dialog(sellerName, "shop_sure_exit");
				return;
			}

			GM.Instance.Event(GameEventType.UI, "shop_exit_yes");
        }

		#region input handlers to control cart item content depending on hover

        /// <summary>
        /// Show the details of the cart item while the mouse is placed over it.
        /// </summary>
        /// <param name="index"></param>
		public void OnItemEnter(int index)
        {
            // Hovering redraws the whole cart so that the detail row takes the hovered line's
            // place.
            selectedIndex = index;
            RefreshUI();
        }

        /// <summary>
        /// Run when the mouse leaves the cart item.
        /// </summary>
        /// <param name="index"></param>
		public void OnItemExit(int index)
        {
            // The index argument is not used: leaving any line clears the selection.
            selectedIndex = -1;
            RefreshUI();
        }
        #endregion
    }
}
