/*
 * Collects one mesh piece's vertex positions, normals, triangle indices and UVs in separate lists,
 * all starting empty.
 */
using UnityEngine;
using System.Collections.Generic;

namespace JALVIVIK.ProRoadObsolete
{
    public class SubMesh
    {
        public List<Vector3> vertices = new List<Vector3>();
        public List<Vector3> normals = new List<Vector3>();
        public List<int> triangles = new List<int>();
        public List<Vector2> uvs = new List<Vector2>();
    }
}
