using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Serialization;

#if UNITY_EDITOR
using UnityEditor;
using UnityEditor.SceneManagement;
#endif

#pragma warning disable 0618

namespace JALVIVIK.ProRoadObsolete
{
    [Serializable]
    public class ObjPlacerLineLayer
    {
		public GameObject sourceObject;
		public float offsetYmin=0; //old
		public float offsetYmax=0; //old
		public Vector3 rotation = Vector3.zero;
		public Vector3 scale = Vector3.one;
	}

    [ExecuteInEditMode]
    [SelectionBase]
    public class ObjPlacerLine : MonoBehaviour
	{
		public static string version = "ObjPlacerLine[Obsolete] v0.4.1";

        ///////////////
        // Variables //
        ///////////////

        [HideInInspector]
		public bool combineMeshes = false;

		[HideInInspector]
		public GameObject input;

		public List<ObjPlacerLineLayer> layers = new List<ObjPlacerLineLayer>();

		[TooltipAttribute("Empty string: random order")]
		public string pattern = string.Empty;
		public int count = 1;

		public bool align = true;

		[HideInInspector]
		public float offsetYmin = 0;
		[HideInInspector]
		public float offsetYmax=0;
		

        /// <summary> 
        /// <para> Required to be public so ObjPlacerLineEditor can access it, set [HideInInspector] as alternative. </para>
        /// <para> Holds all chains of biarc-chains as a list. </para>
        /// </summary>
        public List<BiarcInterpolation.Arc[]> biarcChain = new List<BiarcInterpolation.Arc[]>();

		
        public int randomSeed = 0;

        [SerializeField]
        private string m_assetPath = "Assets";

		public string assetPath{
			get {
				if (m_assetPath == null || !m_assetPath.StartsWith("Assets")) {
					m_assetPath = "Assets";
				}
				return m_assetPath;
			}
			set {
				m_assetPath = value;
				if (m_assetPath == null || !m_assetPath.StartsWith("Assets")) {
					m_assetPath = "Assets";
				}
			}
		}

        [SerializeField]
        private Transform m_markers;
        private Transform objects;

		public Transform markers{
			get {
				return m_markers;
			}
		}

		//old
		[HideInInspector]
		public Vector3 objectRotation = Vector3.zero;
		//old
		[HideInInspector]
		public Vector3 objectScale = Vector3.one;

        [HideInInspector]
        [SerializeField]
        private bool m_closed;
        public bool closed {
            get {
                return m_closed;
            }
            set {
                if (m_closed != value) {
                    transform.hasChanged = true;

                    m_closed = value;
                }
            }
        }

		//////////////////
        // Main methods //
        //////////////////

		void Awake() 
		{
			#region Init
			/////////////
            // Markers //
            /////////////
            m_markers = transform.Find("Markers");
            if (m_markers == null)
            {
                GameObject markersGameObject = new GameObject("Markers");
                m_markers = markersGameObject.transform;
                m_markers.SetParent(transform, false);
                m_markers.localPosition = Vector3.zero;
                m_markers.localScale = Vector3.one;
                m_markers.rotation = Quaternion.identity;
            }
            for (int i = 2 - markers.transform.childCount; i > 0; i--)
            {
                GameObject markerGameObject = new GameObject("Marker");
                markerGameObject.transform.SetParent(markers.transform, false);
                markerGameObject.transform.localPosition = Vector3.left * (10 * (i == 1 ? -1 : 1));
            }
			
			////////////
            // Output //
            ////////////

            objects = transform.Find("Objects");
            if (objects == null)
            {
                GameObject outputGameObject = new GameObject("Objects");
                objects = outputGameObject.transform;
                objects.SetParent(transform, false);
                objects.localPosition = Vector3.zero;
                objects.rotation = Quaternion.identity;
                objects.localScale = Vector3.one;
            }
			#endregion


			#region update-from-old-version
			if (layers.Count == 0 && input != null) {
				ObjPlacerLineLayer l0=new ObjPlacerLineLayer();
				l0.sourceObject = input;
				l0.rotation = objectRotation;
				l0.scale = objectScale;
				l0.offsetYmin = offsetYmin;
				l0.offsetYmax = offsetYmax;
				layers.Add(l0);
			}


			if (assetPath == null || !assetPath.StartsWith("Assets")) {
				assetPath = "Assets";
			}
			#endregion

		}
	}



	#region ProRoad-obsolete
	// OLD, was removed, but should remain to prevent missing references

	[ExecuteInEditMode]
	[SelectionBase]
	public class ProRoadObsolete : MonoBehaviour
	{
		// nothing to do here
	}

	#endregion
}
