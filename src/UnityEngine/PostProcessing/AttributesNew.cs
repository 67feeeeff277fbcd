using UnityEngine;

namespace UnityEngine.PostProcessing
{
    public sealed class GetSetAttribute : PropertyAttribute
    {
        public readonly string name;
        public bool dirty;

        /// <summary>
        /// name holds the member name the attribute refers to; dirty starts false.
        /// </summary>
        public GetSetAttribute(string name)
        {
            this.name = name;
        }
    }

    // Used for custom min values in FloatParameters (usually for scales or anything than can have negative values)
    public sealed class MinAttribute : PropertyAttribute
    {
        public readonly float min;

        /// <summary>
        /// min is the lower bound the editor applies to the field.
        /// </summary>
        public MinAttribute(float min)
        {
            this.min = min;
        }
    }

    // Add this to a Vector4Parameter to display it as a colored wheel in the editor
    public sealed class TrackballAttribute : PropertyAttribute
    {
        public readonly string method;
        /// <summary>
        /// method holds the name passed to the trackball display.
        /// </summary>
        public TrackballAttribute(string method)
        {
            this.method = method;
        }
    }

    // Add this to the top-most Vector4Parameter of a group of wheel params
    // Display the rest of them manually from the parent class though indent those that don't have this attribute
    public sealed class TrackballGroupAttribute : PropertyAttribute
    {
        public TrackballGroupAttribute()
        {
        }
    }
}
