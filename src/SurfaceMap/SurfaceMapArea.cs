/*
 * Empty marker component that also runs in edit mode and is preferred when selecting in the scene
 * view.
 */
using UnityEngine;

namespace JALVIVIK.SurfaceMap
{
    [ExecuteInEditMode]
    [SelectionBase]
    public class SurfaceMapArea : MonoBehaviour
    {
        
    }
}
