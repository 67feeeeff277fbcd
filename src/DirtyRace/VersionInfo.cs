/*
 * Puts GM's version number into this object's LocalizedText as its parameter and refreshes the
 * text once on Awake.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class VersionInfo : MonoBehaviour
    {
        private LocalizedText versionText;

        private void Awake()
        {
            versionText = gameObject.GetComponent<LocalizedText>();
            if(versionText == null) 
            {
                Debug.LogError("LocalizedText not found");
                return;
            }

            versionText.param = GM.VersionNumber;
            versionText.UpdateText();
        }
    }
}
