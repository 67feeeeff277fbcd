/*
 * Declares DemolitionTool, a MonoBehaviour with no fields or methods.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class DemolitionTool : MonoBehaviour 
	{
	}
}
