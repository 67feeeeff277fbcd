/*
 * Builds a ribbon mesh for one skid trail from pairs of points added one call at a time. Each new
 * pair is joined to the previous pair by two triangles. Awake adds a MeshFilter, and a
 * MeshRenderer using the "Materials/Skidmark" resource material, and the component destroys its
 * own Mesh on destroy. Vertex colours fade the ends: the first pair is clear and later pairs are
 * white until Close makes the last pair clear. Close destroys short trails, and otherwise keeps
 * the mesh and empties the working lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class Skidmark : MonoBehaviour
    {
        private Mesh mesh;
        private MeshFilter meshFilter;

        private List<Vector3> vertices = new List<Vector3>();
        private List<int> triangles = new List<int>();
        private List<Color32> colors = new List<Color32>();
        private List<Vector2> uvs = new List<Vector2>();

        private void Awake()
        {
            meshFilter = gameObject.AddComponent<MeshFilter>();
            MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
            meshRenderer.material = Resources.Load<Material>("Materials/Skidmark");
            mesh = new Mesh();
        }

        private void OnDestroy()
        {
            if (mesh != null)
            {
                Destroy(mesh);
            }
        }

        public void AddPoints(Vector3 p0, Vector3 p1, float width)
        {
            vertices.Add(p0);
            vertices.Add(p1);

            // Scale from travelled distance to V texture coordinate. Example: width 20 gives 0.1.
            float v = width / 100 / 2;
            // Counted after adding, so i - 4 and i - 3 are the previous pair and i - 2 and i - 1
            // the new pair.
            int i = vertices.Count;

            if (i > 2)
            {
                colors.Add(Color.white);
                colors.Add(Color.white);

                var n = p0 - vertices[i - 4];
                var a = uvs[uvs.Count - 2];
                var b = uvs[uvs.Count - 1];
                // Both new UVs advance by the same amount, based on p0's travel only. U stays 0 on
                // the p0 edge and 1 on the p1 edge.
                float l = n.magnitude * v;
                uvs.Add(new Vector2(a.x, a.y + l));
                n = p1 - vertices[i - 3];
                uvs.Add(new Vector2(b.x, b.y + l));

                // Example: on the second call i is 4, giving triangles (2,0,1) and (1,3,2).
                triangles.Add(i - 2);
                triangles.Add(i - 4);
                triangles.Add(i - 3);

                triangles.Add(i - 3);
                triangles.Add(i - 1);
                triangles.Add(i - 2);
            }
            else
            {
                uvs.Add(Vector2.zero);
                uvs.Add(new Vector2(1.0f, 0));

                colors.Add(Color.clear);
                colors.Add(Color.clear);
            }

            mesh.SetVertices(vertices);
            mesh.SetUVs(0, uvs);
            mesh.SetTriangles(triangles, 0);
            mesh.SetColors(colors);

            mesh.name = "Skidmark";

            meshFilter.mesh = mesh;
        }

        public void Close()
        {
            // Fewer than 8 colours means fewer than 4 point pairs; such trails are destroyed
            // instead of kept.
            if (colors.Count < 8)
            {
                Destroy(gameObject);
            }
            else
            {
                colors[colors.Count - 1] = Color.clear;
                colors[colors.Count - 2] = Color.clear;

                mesh.SetColors(colors);
                mesh.RecalculateBounds();
                meshFilter.mesh = mesh;

                // Trails of 4 or 5 pairs are moved to sibling index 200, which changes when
                // SkidmarkManager, removing child 0 first, reaches them.
                if (colors.Count < 12)
                {
                    transform.SetSiblingIndex(200);
                }

                // The lists are emptied, but the mesh already assigned keeps the finished trail.
                vertices.Clear();
                triangles.Clear();
                colors.Clear();
                uvs.Clear();
            }
        }
    }
}
