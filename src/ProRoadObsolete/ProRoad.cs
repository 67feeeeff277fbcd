/*
 * Defines MPoint, which holds a vertex position, normal and UV together with member-wise equality,
 * plus an empty sealed TerrainModifier.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace JALVIVIK.ProRoadObsolete
{
    internal class MPoint
    {
        public Vector3 vertex;
        public Vector3 normal;
        public Vector2 uv;

        public MPoint(Vector3 vertex, Vector3 normal, Vector2 uv)
        {
            this.vertex = vertex;
            this.normal = normal;
            this.uv = uv;
        }

        public bool Equals(MPoint other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return other.vertex == vertex && other.normal == normal && other.uv == uv;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires an exact type match, so an instance of a derived type never equals an
            // MPoint.
            if (obj.GetType() != typeof (MPoint)) return false;
            return Equals((MPoint)obj);
        }

        #pragma warning disable 659
        public override int GetHashCode()
        {
            // Hashes only the position, summed and truncated, so normal and UV do not affect it.
            // Example: (0.4, 0.3, 0.2) sums to 0.9 and hashes to 0.
            return (int)(vertex.x + vertex.y + vertex.z);
        }
    }

    public sealed class TerrainModifier
    {
	}
}
