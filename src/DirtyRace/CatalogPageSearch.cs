/*
 * Runs the catalog's product-number search. Typed input is limited to a letter, two digits, a dash
 * and further digits, and every change redraws the result list. OnEnable hooks the UI event and
 * the validator, draws results for the current text, and schedules an event that ProcessUIEvent
 * answers by focusing the input field. OnValueChanged adds or removes the dash at the fourth
 * character. RefreshUI then clears the results container, asks the shop to search with the filter
 * and the catalog's lists, and adds one row per result, spaced by the line height that
 * CatalogPageItems measured.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class CatalogPageSearch : CatalogPage
    {
        public RectTransform results;
        public InputField inputField;
        
        [HideInInspector]
        public CatalogFilter filter;

        /// <summary>
        /// Length of the text after the previous change, used to tell typing forward from deleting
        /// back at the dash position.
        /// </summary>
        private int lastLength = 0;
        
        private void OnEnable()
        {
            // Register events
            GM.OnUIEvent += ProcessUIEvent;

            // Register validator
            inputField.onValidateInput += delegate (string input, int charIndex, char addedChar) { return ValidateInput(input, charIndex, addedChar); };

            // Draws results for whatever text the field already holds when the page opens.
            RefreshUI(inputField.text);

            // Schedule activation
            GM.Instance.Event(GameEventType.UI, "catalog_input_activete", string.Empty, 0.1f);
        }

        private void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
        }
        
        public void ProcessUIEvent(string eventName, string data)
        {
            if (eventName == "catalog_input_activete")
            {
                // Unity's null check skips focusing if the input field has been destroyed.
                if (inputField)
                {
                    EventSystem.current.SetSelectedGameObject(inputField.gameObject);
                    inputField.OnPointerClick(new PointerEventData(EventSystem.current));
                }
            }
        }

        private char ValidateInput(string input, int charIndex, char addedChar)
        {
            // Each character is checked by position, giving IDs shaped like "A12-345": position 0
            // is a letter converted to uppercase, position 3 is a dash, and every other position
            // is a digit. Returning '\0' makes the InputField drop the character.
            if (charIndex == 0)
            {
                // 1: Has to be A-Z, convert to caps
                if ((addedChar >= 'a' && addedChar <= 'z') || (addedChar >= 'A' && addedChar <= 'Z'))
                {
                    return char.ToUpper(addedChar);
                }
            }
            else if (charIndex == 3)
            {
                // 4: Has to be dash -
                if (addedChar == '-')
                {
                    return addedChar;
                }
            }
            else
            {
                // Only numbers in the rest
                if (addedChar >= '0' && addedChar <= '9')
                {
                    return addedChar;
                }
            }
            
            // Ignore - everything else
            return '\0';
        }

        public void OnValueChanged(string str)
        {
            
            // Typing the third character, e.g. going from "A1" to "A12", appends the dash to give
            // "A12-". Deleting from "A12-" to "A12" instead cuts back to "A1", so a single
            // backspace removes both the dash and the digit before it.
            if (lastLength == 2 && str.Length == 3)
            {
                // Input forward - add a dash
                str += "-";
                inputField.text = str;
            }
            else if (lastLength == 4 && str.Length == 3)
            {
                // Delete back - remove dash and number
                str = str.Substring(0, 2);
                inputField.text = str;
            }
            // Records the length after any dash change, so the next call compares against the
            // adjusted text.
            lastLength = str.Length;
            RefreshUI(str);
        }

        private void RefreshUI(string str)
        {
            // Remove all items
            for (int i = results.gameObject.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(results.gameObject.transform.GetChild(i).gameObject);
            }

            // Get filtered results
            var list = GM.Instance.Shop.Search(str, 7, filter, ref catalog.brands, ref catalog.categories);

            // Add results
            for (int i = 0; i < list.Length; ++i)
            {
                AddItem(list[i], i);
            }
            
            // Focus on input again
            EventSystem.current.SetSelectedGameObject(inputField.gameObject);
            inputField.OnPointerClick(new PointerEventData(EventSystem.current));
        }

        public void AddItem(ShopItem item, int index)
        {
            GameObject lineItem = GetObject("LineItem", results);

            // Set info texts
            Text[] lineTexts = lineItem.GetComponentsInChildren<Text>();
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
                    t.text = I18n.Currency(item.GetSellingPrice(catalog.priceFactor), true);
                    continue;
                }
            }

            // Set position
            RectTransform rt = lineItem.GetComponent<RectTransform>();
            // Rows stack downward by index using CatalogPageItems.lineHeight. With a value of 40,
            // the third result (index 2) sits at y -80. The value is only meaningful after
            // CatalogPageItems.InitPage has measured it.
            rt.anchoredPosition = new Vector2(0, -CatalogPageItems.lineHeight * index);

            // Configure data
            ButtonHelper helper = lineItem.GetComponentInChildren<ButtonHelper>();
            helper.data = item.productID;
        }
    }
}
