using UnityEngine;

namespace JALVIVIK.ProRoad
{
	//Add to selection avoids any child from being clickable if this terrain is selected
	[ExecuteInEditMode]
	[SelectionBase]
	public class ProRoad : MonoBehaviour
	{
	}
}
