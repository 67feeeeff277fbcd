/*
 * Backs one newspaper advert entry: it holds the UI elements the entry shows, passes a click on to
 * the NewspaperUI found at or above it along with the entry's id, and sizes a highlight image to
 * cover the description's width and the given height plus the price row.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class AdvertTemplate : MonoBehaviour
    {
        public enum AdType
        {
            Car,
            Part
        }

        private AdType          type;
        public  string          id;
        private NewspaperUI     newUI;
        public  Text            imgText;
        public  Image           carPhoto;
        public  Text            carName;
        public  Text            description;
        public  Text            price;
        public  Image           separator;
        public  Image           favorite;
        public  Image           highlight;
        
        public AdType Type
        {
            set
            {
                type = value;
            }
        }

        /// <summary>
        /// Unity awake method
        /// </summary>
        void Awake()
        {
            newUI = gameObject.GetComponentInParent<NewspaperUI>();
        }

        /// <summary>
        /// Called when this template item is clicked
        /// </summary>
        public void SelectItem()
        {
            // Clicks do nothing when Awake found no NewspaperUI.
            if (newUI != null)
                newUI.SelectItem(id);
        }

        /// <summary>
        /// Set the Highlight height
        /// </summary>
        /// <param name="height"></param>
        public void SetHighlightHeight(float height)
        {
            if (highlight != null && description != null && price != null)
            {
                // Example: height 40 with a price rect 20 high gives a highlight 60 high, as wide
                // as the description.
                highlight.rectTransform.sizeDelta = new Vector2(description.rectTransform.rect.width, height + price.rectTransform.rect.height);
            }
        }
    }
}
