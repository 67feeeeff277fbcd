/*
 * Relays pointer enter and exit on a UI element to its ShoppingCart as OnItemEnter and OnItemExit
 * calls carrying this element's index, with each direction gated by its own flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace JALVIVIK.DirtyRace
{
    public class CartItemHelper : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [HideInInspector]
        public int index;
        [HideInInspector]
        public ShoppingCart cart;

        public bool enterEvent = true;
        public bool exitEvent = true;

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            // With no cart assigned, or a destroyed one, Unity's object truth test fails and the
            // event is dropped.
            if (enterEvent && cart) { cart.OnItemEnter(index); }
        }
        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            if (exitEvent && cart) { cart.OnItemExit(index); }
        }
    }
}
