/*
 * Lays out one catalog page of shop items as a vertical list, adding a group header whenever the
 * group changes. InitPage runs first: it sets the page title from a brand sprite or a localized
 * text, resets the cursor and remaining height from the items field, and measures row and header
 * heights once. The caller then pairs HasSpaceForItem with AddItem. Both compare the item's group
 * (its category with withIcons, its type without) against lastCategory, so a header is counted and
 * placed only where the group changes. Each placement moves the cursor down and uses up remaining
 * height.
 */
using JALVIVIK.Vehicle;
using static JALVIVIK.DirtyRace.Shop;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class CatalogPageItems : CatalogPage
    {
        public Image imageHeader;
        public LocalizedText titleHeader;

        [Header("Header sprite references")]
        public Sprite headerWalea;
        public Sprite headerWanja;
        public Sprite headerButhanbang;
        public Sprite headerJingu;
        public Sprite headerNarnoo;
        public Sprite headerMagura;
        public Sprite headerPanania;
        public Sprite headerEuroa;
        public Sprite headerCamira;
        public Sprite headerKanji;
        public Sprite headerBurnu;

        [Header("Category sprite references")]
        public Sprite categoryCooling;
        public Sprite categoryElectric;
        public Sprite categoryMotorElectric;
        public Sprite categoryInterior;
        public Sprite categoryEngine;
        public Sprite categoryBrake;
        public Sprite categoryFilter;
        public Sprite categorySuspension;
        public Sprite categoryDrive;
        public Sprite categorySwaybar;
        public Sprite categoryBattery;
        public Sprite categoryGear;
        public Sprite categoryExhaust;
        public Sprite categorySupercharger;
        public Sprite categorySteering;
        public Sprite categoryWing;
        public Sprite categoryCarburetor;
        public Sprite categoryRim;
        public Sprite categoryTire;
        public Sprite categoryWheel;
        
        /// <summary>
        /// Anchored position where the next header or line item goes; y only decreases while a page
        /// is being filled.
        /// </summary>
        private Vector2 pos = Vector2.zero;
        /// <summary>
        /// Height left in the items field. InitPage sets it, and AddItem subtracts each header and
        /// line it places.
        /// </summary>
        private float remainingSpace;
        
        /// <summary>
        /// A value of -1 means the heights are not yet measured. InitPage measures them on its
        /// first call, and the static values then serve every instance. CatalogPageSearch also
        /// reads lineHeight to space its result rows.
        /// </summary>
        public static float lineHeight = -1f;
        private static float headerHeightWithIcons;
        private static float headerHeight;
        
        /// <summary>
        /// Name of the group of the last item placed: a category name or a type name, depending on
        /// the withIcons mode. A header is due when the next item's group name differs.
        /// </summary>
        private string lastCategory;

        private void OnEnable()
        {
        }
        
        public bool HasSpaceForItem(ShopItem item, bool withIcons = false)
        {
            // An item needs one line height, plus a header height if it starts a new group.
            // Example: with lineHeight 40, headerHeight 30 and remainingSpace 60, an item in the
            // current group needs 40 and fits, while one in a new group needs 70 and does not.
            float heightNeeded = lineHeight;
            if (withIcons)
            {
                if (lastCategory != item.category.ToString())
                {
                    heightNeeded += headerHeightWithIcons;
                }
            }
            else
            {
                if (lastCategory != item.type.ToString())
                {
                    heightNeeded += headerHeight;
                }
            }
            
            // An exact fit counts as space, since the comparison is inclusive.
            if (remainingSpace >= heightNeeded)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Must be called with the same withIcons value as the matching HasSpaceForItem check, so
        /// the header placed matches the height that was checked. It does no space check of its
        /// own.
        /// </summary>
        public void AddItem(ShopItem item, bool withIcons = false)
        {
            // If header is neccessary, add it
            RectTransform rt;
            
            if (withIcons)
            {
                if (lastCategory != item.category.ToString())
                {
                    GameObject lineHeader = GetObject("LineHeaderWithIcons", transform);
                    
                    rt = lineHeader.GetComponent<RectTransform>();
                    rt.anchoredPosition = pos;
                    // The header goes at the current cursor. The cursor and remaining space then
                    // drop by the measured header height, so the line item lands below it.
                    pos.y -= headerHeightWithIcons;
                    remainingSpace -= headerHeightWithIcons;
                    
                    // Set header text
                    LocalizedText[] texts = lineHeader.GetComponentsInChildren<LocalizedText>();
                    foreach (LocalizedText t in texts)
                    {
                        if (t.name == "Text_Header")
                        {
                            t.Key = "vcomp.category." + item.category;
                        }
                    }
                                        
                    // Set category icon
                    Image[] images = lineHeader.GetComponentsInChildren<Image>();
                    foreach (Image i in images)
                    {
                        if (i.name == "Image_Parts")
                        {
                            UpdateCategoryImage(i, item.category);
                        }
                    }
                    
                }
                
                // Updated even when no header was added, so later items in the same category skip
                // the header.
                lastCategory = item.category.ToString();
            }
            else
            {
                if (lastCategory != item.type.ToString())
                {
                    GameObject lineHeader = GetObject("LineHeader", transform);
                    
                    rt = lineHeader.GetComponent<RectTransform>();
                    rt.anchoredPosition = pos;
                    pos.y -= headerHeight;
                    remainingSpace -= headerHeight;
                    
                    // Set header text
                    LocalizedText[] texts = lineHeader.GetComponentsInChildren<LocalizedText>();
                    foreach (LocalizedText t in texts)
                    {
                        if (t.name == "Text_Header")
                        {
                            // Without icons, the header is keyed by the item's type under the
                            // "vcomp.id." prefix instead of by category.
                            t.Key = "vcomp.id." + item.type;
                        }
                    }
                }
                
                lastCategory = item.type.ToString();
            }

            // Setup the line item
            GameObject lineItem = GetObject("LineItem", transform);

            // Set info texts
            Text[] lineTexts = lineItem.GetComponentsInChildren<Text>();
            // Each text child is matched by name. The continue statements skip the remaining name
            // checks once one matches, and children with other names are left unchanged.
            foreach (Text t in lineTexts)
            {
                if (t.name == "Text_ProductID")
                {
                    t.text = item.productID;
                    continue;
                }                   
                if (t.name == "Text_Name")
                {
                    t.text = item.localizedFullName;
                    continue;
                }                   
                if (t.name == "Text_Description")
                {
                    t.text = item.detailedInfo;
                    continue;
                }                   
                if (t.name == "Text_Weight")
                {
                    t.text = "common.shop.kg".i18n(item.mass);                                        
                    continue;
                }         
                if (t.name == "Text_Unit")
                {
                    t.text = "common.shop.unit".i18n(item.space);                                        
                    continue;
                }                  
                if (t.name == "Text_Price")
                {
                    // The price shown is the item's selling price at this catalog's price factor,
                    // formatted as currency.
                    t.text = I18n.Currency(item.GetSellingPrice(catalog.priceFactor), true);
                    continue;
                }
            }

            // Set position
            rt = lineItem.GetComponent<RectTransform>();
            rt.anchoredPosition = pos;
            // Each line item moves the cursor down one line height. With lineHeight 40, a field
            // starting at y 0 and a 30-high header, three items in one group sit at y -30, -70 and
            // -110.
            pos.y -= lineHeight;
            remainingSpace -= lineHeight;

            // Set data
            ButtonHelper helper = lineItem.GetComponentInChildren<ButtonHelper>();
            // The product ID is stored in the line's ButtonHelper data.
            helper.data = item.productID;
        }
        
        /// <summary>
        /// lastCategory is the group of the last item on the previous page. Passing it lets a group
        /// that continues onto this page start without a repeated header; a different value forces
        /// a header on the first item.
        /// </summary>
        public void InitPage(string header, string lastCategory)
        {
            // Store last category
            this.lastCategory = lastCategory;
                                    
            // Set title and image
            titleHeader.enabled = false;
            imageHeader.enabled = true;            
            // header is compared with brand names; Euroa1 and Euroa2 share one sprite.
            if (header == Brand.Walea.ToString())
            {
                imageHeader.sprite = headerWalea;
            }
            else if (header == Brand.Wanja.ToString())
            {
                imageHeader.sprite = headerWanja;
            }
            else if (header == Brand.Buthanbang.ToString())
            {
                imageHeader.sprite = headerButhanbang;
            }
            else if (header == Brand.Narnoo.ToString())
            {
                imageHeader.sprite = headerNarnoo;
            }
            else if (header == Brand.Jingu.ToString())
            {
                imageHeader.sprite = headerJingu;
            }
            else if (header == Brand.Magura.ToString())
            {
                imageHeader.sprite = headerMagura;
            }
            else if (header == Brand.Panania.ToString())
            {
                imageHeader.sprite = headerPanania;
            }
            else if (header == Brand.Euroa1.ToString() || header == Brand.Euroa2.ToString())
            {
                imageHeader.sprite = headerEuroa;
            }
            else if (header == Brand.Burnu.ToString())
            {
                imageHeader.sprite = headerBurnu;
            }
            else if (header == Brand.Camira.ToString())
            {
                imageHeader.sprite = headerCamira;
            }
            else if (header == Brand.Kanji.ToString())
            {
                imageHeader.sprite = headerKanji;
            }
            else
            {
                // Any other header hides the image and shows a localized title instead. Brand.None
                // maps to the generic parts key, and any other value is used as a category name.
                imageHeader.enabled = false;
                titleHeader.enabled = true;
                if (header == Brand.None.ToString())
                {
                    titleHeader.Key = "common.shop.genericparts";
                }
                else
                {
                    titleHeader.Key = "vcomp.category." + header;
                }
            }
            
            // Resizes the image to its sprite even when it was just hidden.
            imageHeader.SetNativeSize();

            // Reset position
            remainingSpace = GetHeight("Items_Field");
            // The cursor and height budget both come from the items field, so each page starts at
            // the top with the full height.
            pos = GetPostition("Items_Field");

            // Measure line and header heights once
            if (lineHeight == -1)
            {
                // Each measuring object is fetched, read for its height and destroyed. Unity's
                // Destroy takes effect at the end of the frame, not immediately.
                GameObject obj = GetObject("LineItem", transform);
                RectTransform rt = obj.GetComponent<RectTransform>();
                lineHeight = rt.sizeDelta.y;
                Destroy(obj);

                obj = GetObject("LineHeaderWithIcons", transform);
                rt = obj.GetComponent<RectTransform>();
                headerHeightWithIcons = rt.sizeDelta.y;
                Destroy(obj);
                
                obj = GetObject("LineHeader", transform);
                rt = obj.GetComponent<RectTransform>();
                headerHeight = rt.sizeDelta.y;
                Destroy(obj);
            }
        }

        /// <summary>
        /// Same mapping as on the category page: categories without a case keep the current sprite,
        /// and the image is then resized to its sprite's native size.
        /// </summary>
        private void UpdateCategoryImage(Image image, Category category)
        {
            switch (category)
            {
                case Category.Cooling:
                    image.sprite = categoryCooling;
                    break;
                case Category.Electric:
                    image.sprite = categoryElectric;
                    break;
                case Category.MotorElectric:
                    image.sprite = categoryMotorElectric;
                    break;
                case Category.Interior:
                    image.sprite = categoryInterior;
                    break;
                case Category.Engine:
                    image.sprite = categoryEngine;
                    break;
                case Category.Brake:
                    image.sprite = categoryBrake;
                    break;
                case Category.Filter:
                    image.sprite = categoryFilter;
                    break;
                case Category.Suspension:
                    image.sprite = categorySuspension;
                    break;
                case Category.Drive:
                    image.sprite = categoryDrive;
                    break;
                case Category.Swaybar:
                    image.sprite = categorySwaybar;
                    break;
                case Category.Battery:
                    image.sprite = categoryBattery;
                    break;
                case Category.Gear:
                    image.sprite = categoryGear;
                    break;
                case Category.Exhaust:
                    image.sprite = categoryExhaust;
                    break;
                case Category.Supercharger:
                    image.sprite = categorySupercharger;
                    break;
                case Category.Steering:
                    image.sprite = categorySteering;
                    break;
                case Category.Wing:
                    image.sprite = categoryWing;
                    break;
                case Category.Carburetor:
                    image.sprite = categoryCarburetor;
                    break;
                case Category.Rim:
                    image.sprite = categoryRim;
                    break;
                case Category.Tire:
                    image.sprite = categoryTire;
                    break;
                case Category.Wheel:
                    image.sprite = categoryWheel;
                    break;
                default:
                    break;
            }
            image.SetNativeSize();
        }
    }
}
