/*
 * Shows the player's balance as localized currency. It refreshes on enable and whenever a
 * "Balance" game event arrives.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    [RequireComponent(typeof(RectTransform))]
    public class DriverCashHUD : MonoBehaviour
    {
        public Text balance;
        public Driver driver;  

        void Awake()
        {
            driver = GM.Instance.Player;
        }
        void OnEnable()
        {
            GM.OnGameEvent += UpdateBalance;

            // The player is re-read on each enable, so the display follows whichever driver
            // GM.Instance.Player is at that moment.
            driver = GM.Instance.Player;
            UpdateBalance();
        }
        void OnDisable()
        {
            GM.OnGameEvent -= UpdateBalance;
        }
        void UpdateBalance(string eventName, string data)
        {
            if (eventName == "Balance")
            {
                UpdateBalance();
            }
        }
        void UpdateBalance()
        {
            balance.text = I18n.Currency(driver.Balance, true);
        }
    }
}
