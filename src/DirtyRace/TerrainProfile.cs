using UnityEngine;

namespace JALVIVIK.DirtyRace {
    public class TerrainProfile : MonoBehaviour {
        /// <summary>
        /// Base map distance per quality level, from 120 up to 1200.
        /// </summary>
        [Header("BaseMapDistance")]
        public float fastestBMD = 120;//最快 性能与音质最低
        public float fastBMD = 200;//很快 音质较低
        public float simpleBMD = 300;//简约
        public float goodBMD = 400;//精美
        public float beautifulBMD = 600;//很美
        public float fantasticBMD = 1200;//震撼
    }
}
