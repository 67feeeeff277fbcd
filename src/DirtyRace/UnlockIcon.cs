/*
 * Shows whether a track is unlocked when this icon is enabled, by searching the race manager's
 * available races for this track. The lock image among the direct children is shown only when no
 * match is found, and the other child images fade to 25% alpha while locked.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class UnlockIcon : MonoBehaviour
    {
        public string track;
        public Race.Mode raceMode;

        private void OnEnable()
        {
            RaceResult[] races = RaceManager.Instance.GetAvailableRaces(false);
            bool locked = true;
            foreach(RaceResult r in races)
            {
                if(track == r.trackID){
                    // A raceMode of RACE counts any available mode of the track as unlocking it;
                    // any other value needs the same mode.
                    if(raceMode == Race.Mode.RACE || raceMode == r.mode)
                    {
                        locked = false;
                        break;
                    }
                }
            }

            foreach (Transform child in transform) {
                Image image = child.gameObject.GetComponent<Image>();
                if(image != null)
                {
                    // Only direct children with an Image are handled; the lock image is recognised
                    // by its GameObject name.
                    if(image.name == "Image_lock")
                    {
                        child.gameObject.SetActive(locked);
                        image.color = Color.white;
                    }
                    else if(locked)
                    {
                        image.color = new Color(1,1,1, 0.25f);
                    }
                    else
                    {
                        image.color = Color.white;
                    }
                }
            }
        }
    }
}
