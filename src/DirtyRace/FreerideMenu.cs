/*
 * Keeps the free-ride menu connected to global UI events and the menu button only while the menu
 * is enabled, and counts it in GM's open-menu count. It also answers the quit popup: it saves and
 * quits, or just closes the popup.
 */
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class FreerideMenu : MonoBehaviour
    {
        void OnEnable()
        {
            // Delegates compare equal by target and method, so the new GameEvent created in
            // OnDisable removes this subscription.
            GM.OnUIEvent += new GM.GameEvent(ProcessUIEvent);
            GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
            GM.Instance.MenuRefCount++;
        }

        void OnDisable()
        {
            GM.OnUIEvent -= new GM.GameEvent(ProcessUIEvent);
            GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
            GM.Instance.MenuRefCount--;
            // Sets sound-effect volume back to the profile's value when the menu closes.
            AudioManager.Instance.ChangeSfxVolume(Profile.sfxVolume);
        }

        public void ProcessUIEvent(string eventName, string data)
        {
            if (eventName == "common.quit.text")
            {
                if (data == "common.quit.yes")
                {
                    // The profile is saved before Application.Quit is called.
                    Profile.Instance.Save(-1);
                    Application.Quit();
                }
                else if (data == "common.quit.no" || data == "MenuButton")
                {
                    GM.Instance.HidePopup();
                }
            }
        }

        private void OnMenuButtonDown()
        {
            GM.Instance.Event(GameEventType.UI, "Hide", "FreerideMenu", 0.0f);
        }
    }
}
