/*
 * An empty MonoBehaviour component with no fields or methods.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class RevheadProfiler : MonoBehaviour
	{
	}
}
