/*
 * Float extension: HasValue is true only for finite numbers, neither NaN nor infinite.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public static class ExtensionHelper
    {
        public static bool HasValue(this float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }
    } 
}
