/*
 * Declares an empty component whose RequireComponent attributes make Unity add a MeshFilter and
 * MeshRenderer alongside it.
 */
using UnityEngine;

#pragma warning disable 0618 // ignore obsolete warnings

namespace JALVIVIK.ProRoadObsolete
{
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class Decal : MonoBehaviour
    {
    }
}
