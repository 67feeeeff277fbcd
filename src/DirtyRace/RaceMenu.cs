/*
 * Puts this menu in the game's menu handling while it is enabled: it subscribes to UI events,
 * registers the menu-button handler and increments MenuRefCount, and OnDisable undoes all three
 * and restores the sfx volume from Profile. Pressing the menu button raises a "Hide" UI event
 * carrying this object's name.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace {
public class RaceMenu : MonoBehaviour
{
    private void OnEnable()
    {
        GM.OnUIEvent += ProcessUIEvent;
        GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
        GM.Instance.MenuRefCount++;
    }

    private void OnDisable()
    {            
        GM.OnUIEvent -= ProcessUIEvent;        
        GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
        GM.Instance.MenuRefCount--;

        // Don't muffle sounds in the race menu
        AudioManager.Instance.ChangeSfxVolume(Profile.sfxVolume);
    }

    public void ProcessUIEvent(string eventName, string data)
    {
        switch (eventName) {
            case "MainMenu":
                GM.Instance.ShowWindow("MainMenu");
                break;

            case "CloseMenu":
                GM.Instance.HideWindow(name);
                break;
        }
    }

    private void OnMenuButtonDown()
    {
        GM.Instance.Event(GameEventType.UI, "Hide", gameObject.name);
    }
}
}
