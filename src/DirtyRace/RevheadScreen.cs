using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Destroys its own GameObject rather than hiding it, so closing cannot be undone.
    /// </summary>
    public class RevheadScreen : MonoBehaviour
    {
        /// <summary>
        /// Close
        /// </summary>
        public void Close()
        {
            Object.Destroy(gameObject);
        }
    } // Class RevheadScreen
} // Namespace JALVIVIK.DirtyRace
