/*
 * Decides whether two controller descriptions refer to the same device, for matching saved keymaps
 * to connected controllers.
 */
using Rewired;

namespace JALVIVIK.DirtyRace
{
    public sealed partial class PlayerController : UnityEngine.MonoBehaviour
    {
        #region SAVE_AND_DELETE

        public static bool IsSameController(ControllerType typeA, string guidA, string nameA, ControllerType typeB, string guidB, string nameB)
        {
            if (typeA != typeB)
                return false;
            if (guidA != guidB)
                return false;
            // Since both GUIDs are equal by now, any GUID other than the emptyGUID placeholder is
            // enough to match. With the placeholder, the hardware names must also agree.
            if (guidA != ControllerData.emptyGUID || (guidA == ControllerData.emptyGUID && nameA == nameB))
                return true;
            return false;
        }
        #endregion // SAVE_AND_DELETE
    }
}
