/*
 * Declares an empty edit-mode ObjPlacer component and a serializable ObjPlacerLayer with a source
 * object, density, vertical offset range and a scale defaulting to 1.
 */
using UnityEngine;
using System;

#pragma warning disable 0618

namespace JALVIVIK.ProRoadObsolete
{
    [ExecuteInEditMode]
    [SelectionBase]
    public class ObjPlacer : MonoBehaviour
    {
		// nothing to do here
	}

    [Serializable]
    public class ObjPlacerLayer
    {
        public GameObject sourceObject;
        [Tooltip("object / 10000 m²")]
        public int density;
        public float offsetYmin;
        public float offsetYmax;
        public float scale = 1f;
    }
}
