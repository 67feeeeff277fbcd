/*
 * Component exposing one Text reference, categoryName, for a label.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class AdvPartsCategory : MonoBehaviour
    {
        public Text categoryName;
    }
}
