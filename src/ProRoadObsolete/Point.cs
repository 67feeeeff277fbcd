/*
 * Declares an empty internal Point class in the obsolete namespace.
 */
using UnityEngine;
using UnityEngine.Serialization;

#pragma warning disable 0618

namespace JALVIVIK.ProRoadObsolete
{
    internal class Point
    {
    }
}
