/*
 * Caps its children: each frame, if there are more than maxCount, it destroys child 0; count
 * mirrors childCount.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class SkidmarkManager : MonoBehaviour
    {
        public int count;
        public int maxCount = 500;

        private void Update()
        {
            count = transform.childCount;
            if (transform.childCount > maxCount)
            {
                Destroy(transform.GetChild(0).gameObject);
            }
        }
    }
}
