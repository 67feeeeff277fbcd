using UnityEngine;
using UnityEngine.Serialization;

#pragma warning disable 0618

namespace JALVIVIK.ProRoadObsolete
{
    public class Marker : MonoBehaviour
    {
        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old field names.
        /// </summary>
        [FormerlySerializedAs("_start")]
        [SerializeField]
        [HideInInspector]
        bool m_start = false;

        [FormerlySerializedAs("_end")]
        [SerializeField]
        [HideInInspector]
        bool m_end = false;

        [HideInInspector]
        public bool overrideTerrainHeight;

        [SerializeField]
        float m_heightOffset;

        [HideInInspector]
        public float height;

        /// <summary>
        /// The resolution of the bicubic grid per-meter (will be multiplied by path length).
        /// </summary>
        [HideInInspector]
        public int elevationResolution;

        [HideInInspector]
        public float leftTilt;

        /// <summary>
        /// Determines the tilt angle for the marker's right side (used for banking).
        /// </summary>
        [HideInInspector]
        public float rightTilt;

        // there's no segments between two straights
        public bool straight {
            // A marker is straight when it is flagged as either start or end.
            get { return (m_start || m_end); }
        }

        public bool start {
            get { 
                return m_start; 
            }
            // Start and end exclude each other: setting one always clears the other, even when set
            // to false.
            set {
                m_start = value;
                m_end = false;
            }
        }

        public bool end {
            get { 
                return m_end; 
            }
            set {
                m_end = value;
                m_start = false;    
            }
        }

        public float heightOffset {
            get {
                return m_heightOffset;
            }
            set {
                m_heightOffset = value;
            }
        }
    }
}
