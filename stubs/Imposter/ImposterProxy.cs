// Stand-in for the imposter asset's ImposterProxy: the component that owns an imposter texture.
// The game only names the type.
using UnityEngine;

public class ImposterProxy : MonoBehaviour
{
}
