using UnityEngine;

/// <summary>
/// Select an avatar to display in the menu
/// </summary>

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Shows the avatar that matches the profile gender while this object is active.
    /// </summary>
    public class SelectAvatar : MonoBehaviour
    {
        public GameObject maleAvatar;
        public GameObject femaleAvatar;

        /// <summary>
        /// Unity awake method
        /// </summary>
        private void Awake()
        {
            // Avatar init
            if (maleAvatar)
            {
                // Input is turned off so the menu avatar only plays animation and does not react
                // to player controls.
                JALVIVIK.Avatar.LocoAvatar locoAvatar = maleAvatar.GetComponentInChildren<JALVIVIK.Avatar.LocoAvatar>();
                if (locoAvatar)
                {
                    // Just needed animation for this one
                    locoAvatar.isProcessInput = false;
                }
            }

            if (femaleAvatar)
            {
                JALVIVIK.Avatar.LocoAvatar locoAvatar = femaleAvatar.GetComponentInChildren<JALVIVIK.Avatar.LocoAvatar>();
                if (locoAvatar)
                {
                    // Just needed animation for this one
                    locoAvatar.isProcessInput = false;
                }
            }            
        }

        /// <summary>
        /// Unity enable method
        /// </summary>
        private void OnEnable()
        {
            // Any gender other than Male shows the female avatar.
            if (Profile.gender == Gender.Male)
            {
                if (maleAvatar != null)
                {
                    maleAvatar.gameObject.SetActive(true);
                }
                if(femaleAvatar != null)
                {
                    femaleAvatar.gameObject.SetActive(false);
                }
            }
            else
            {
                if (maleAvatar != null)
                {
                    maleAvatar.gameObject.SetActive(false);
                }
                if (femaleAvatar != null)
                {
                    femaleAvatar.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Unity Disable method
        /// </summary>
        private void OnDisable()
        {
            // Hide avatars
            if (maleAvatar != null)
            {
                // Both avatars are hidden on disable, so neither stays visible once the menu is
                // closed.
                maleAvatar.gameObject.SetActive(false);
            }
            if (femaleAvatar != null)
            {
                femaleAvatar.gameObject.SetActive(false);
            }
        }
    } // Class SelectAvatar
} // Namespace JALVIVIK.DirtyRace
