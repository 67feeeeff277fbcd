/*
 * Empty component that requires a MeshFilter on its GameObject.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class FinalizeRoad : MonoBehaviour
{
}
