using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// A parts-ad line; a click sends its id to the NewspaperUI above it.
    /// </summary>
    public class AdvParts : MonoBehaviour
    {
        public string  id;
        private NewspaperUI     newUI;
        public Text             description;
        public Text             price;
        public Image            separator;

        /// <summary>
        /// Unity awake method
        /// </summary>
        void Awake()
        {
            newUI = gameObject.GetComponentInParent<NewspaperUI>();
        }

        /// <summary>
        /// Called when this parts item is clicked
        /// </summary>
        public void SelectItem()
        {
            // Ignored when there is no NewspaperUI above this item.
            if(newUI != null)
                newUI.SelectItem(id);
        }
    }
}
