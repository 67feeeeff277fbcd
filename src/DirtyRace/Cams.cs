/*
 * Holds the scene's camera sets. Awake deactivates every child camera of each set, so none start
 * active. GetCameraSet finds a set by name with a "Set_" prefix.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class Cams : MonoBehaviour
    {
        public GameObject[] CameraSets;        

        void Awake()
        {     
            foreach(var cameraSet in CameraSets)
            {
                foreach(Transform child in cameraSet.transform)
                {
                    child.gameObject.SetActive(false);
                }
            }
        }

		/// <summary>
		/// For example, "Race" matches the object named "Set_Race". The first match is returned;
		/// null, an empty name or no match returns null.
		/// </summary>
		public GameObject GetCameraSet(string name)
		{
            if (name != null && name.Length > 0)
            {
                foreach (var cameraSet in CameraSets)
					{
                    string nameTest = "Set_" + name;
					
					if(cameraSet != null && cameraSet.name == nameTest)
					{
						return cameraSet;
					}
				}
			}

			return null;
		}
	}
}
