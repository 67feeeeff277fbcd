/*
 * Shows or hides a shop sign mesh by the game clock and the opening hours that the linked ShopMode
 * holds for shopID. Awake reads the hours once. OnEnable then subscribes to game events and
 * applies the current clock, and each later "Time" event applies the rule again.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class ShopBoardToggle : MonoBehaviour
    {
        public enum BoardType
        {
            Open,
            Closed
        }

        public BoardType type = BoardType.Open;
        public string shopID = string.Empty;
        public ShopMode shopMode;
        public GameObject mesh;

        float openingTime;
        float closingTime;

        private void OnEnable()
        {
            GM.OnGameEvent += ProcessGameEvent;
            SetBoardVisibility(GM.Instance.Clock);
        }

        private void OnDisable()
        {
            GM.OnGameEvent -= ProcessGameEvent;
        }

        private void Awake()
        {
            if (shopMode != null)
            {
                if (!string.IsNullOrEmpty(shopID))
                {
                    float[] time = shopMode.OpenTimeOfShop(shopID);
                    openingTime = time[0];
                    closingTime = time[1];
                }
            }
        }

        public void ProcessGameEvent(string eventName, string data)
        {
            if (mesh == null || shopMode == null)
                return;

            if (eventName == "Time")
            {
                float time = 0f;
                if (float.TryParse(data, out time))
                {
                    SetBoardVisibility(time);
                }
            }
        }

        void SetBoardVisibility(float time)
        {
            // Hours form a half-open range: with 9 and 17, time 16.5 counts as open and 17 as
            // closed. If the hours were never loaded, both stay 0 and no time counts as open.
            bool isOpen = time >= openingTime && time < closingTime;
            // A Closed board is the inverse of an Open one and is shown only outside opening
            // hours.
            bool isActive = type == BoardType.Open ? isOpen : !isOpen;
            
            if (mesh != null && mesh.activeSelf != isActive)
            {
                GM.Instance.Event(GameEventType.GAME, "ResetShopBoard", base.name);

                mesh.SetActive(isActive);

                Rigidbody rb = base.gameObject.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    rb.isKinematic = !isActive;
                }
            }
        }
    }
}
