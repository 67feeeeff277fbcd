/*
 * Builds a grid of category buttons for the catalog's category page, then labels each button with
 * its page range. Init goes through the category list in order. It places one button per category,
 * left to right from the first-item position, and starts a new row after itemsPerRow buttons. Each
 * button gets an icon and a localized title. The buttons are kept in the same order, so SetPages,
 * called afterwards with an index into that order, writes the page text and stores the first page
 * number in the button's ButtonHelper data.
 */
using System.Collections.Generic;
using static JALVIVIK.DirtyRace.Shop;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class CatalogPageCategories : CatalogPage
    {
        /// <summary>
        /// One sprite per Category value. UpdateCategoryImage chooses among them, and a category
        /// without a matching case keeps the sprite the Image already has.
        /// </summary>
        [Header("Sprite references")]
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
        /// Number of buttons per row before Init wraps. With zero or a negative value the counter
        /// in Init never matches, so every button stays on one row.
        /// </summary>
        public int itemsPerRow = 5;

        /// <summary>
        /// Buttons created by Init, in category order. Each Init call appends to this list, and
        /// SetPages indexes into it.
        /// </summary>
        private List<GameObject> buttons = new List<GameObject>();
        
        private void OnEnable()
        {
        }

        public void Init(List<Category> categories)
        {
            // Starting anchored position for the first button; pos then moves across and down as
            // buttons are placed.
            Vector2 pos = GetPostition("CategorySelector_Item_First");
            int added = 0;
            foreach (var category in categories)
            {
                
                GameObject obj = GetObject("CategorySelector_Item", transform);
                obj.SetActive(true);
                buttons.Add(obj);

                // Set position
                RectTransform r1 = obj.GetComponent<RectTransform>();
                // Each button goes at the running pos. Spacing below comes from this button's own
                // size, so the layout assumes all buttons share one size.
                r1.anchoredPosition = pos;
                
                // Set icon
                Image[] images = obj.GetComponentsInChildren<Image>();
                foreach (Image i in images)
                {
                    if (i.name == "Icon_Category")
                    {
                        UpdateCategoryImage(i, category);
                    }
                }
                
                // Set main header
                Text[] texts = obj.GetComponentsInChildren<Text>();
                foreach (Text t in texts)
                {
                    // Both title texts receive the same localized string, built from the key
                    // prefix plus the enum name. For example, Category.Brake gives the key
                    // "vcomp.category.Brake" before translation.
                    if (t.name == "Text_CategoryTitle" || t.name == "Text_Name")
                    {
                        t.text = string.Format("vcomp.category.{0}", category.ToString()).i18n();
                    }
                }
                
                // Add position
                pos.x += r1.sizeDelta.x;
                
                // Check split to next row
                if (++added == itemsPerRow)
                {
                    // After itemsPerRow buttons, x has advanced by width times itemsPerRow, so
                    // subtracting that returns to the first column. With width 100 and 5 per row,
                    // x moves back by 500 and y moves down one button height.
                    pos.x -= r1.sizeDelta.x * itemsPerRow;
                    pos.y -= r1.sizeDelta.y;
                    added = 0;
                }
            }
        }

        public void SetPages(int index, int firstPage, string pages)
        {
            // Indexes outside the buttons list are ignored, so a call before Init, or with too
            // large an index, changes nothing.
            if (index < 0 || index >= buttons.Count)
            {
                return;
            }
            
            GameObject obj = buttons[index];
            
            // Set pages text
            Text[] texts = obj.GetComponentsInChildren<Text>();
            foreach (Text t in texts)
            {
                if (t.name == "Text_PageNum")
                {
                    t.text = pages;
                }
            }
            
            // Configure data
            ButtonHelper helper = obj.GetComponentInChildren<ButtonHelper>();
            if (helper != null)
            {
                // The first page number is stored as a string in the button's data. A button
                // without a ButtonHelper only gets its text updated.
                helper.data = firstPage.ToString();
            }
        }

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
            // Runs for every category, including those that fall to the default case and keep
            // their current sprite, so the Image is always sized to whatever sprite it holds.
            image.SetNativeSize();
        }
    }
}
