using System;
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.SurfaceMap
{
    /// <summary>
    /// Quadtree node over the x/z plane holding triangles tagged with a surface type. Only leaves
    /// keep triangles; inner nodes drop theirs once split.
    /// </summary>
    public class SurfaceMapNode
    {
        public static int idCounter = 0;
        public int id;                                                                                 // this id is need for serializing and deserializing the map
        private const int maxDepth = 8;                                                                 // maximum depth used when splitting the maps
        private const int maxTriangles = 24;                                                            // maximum number of triangles in a node before splitting

        private byte[] data = new byte[4];                                                              // byte conversion buffer
        private int currentDepth;                                                                       // depth of quadtree

        public SurfaceMapNode NW;                                                                       // pointer to NW child node
        public SurfaceMapNode NE;                                                                       // pointer to NE child node
        public SurfaceMapNode SW;                                                                       // pointer to SW child node
        public SurfaceMapNode SE;                                                                       // pointer to SE child node

        public int NWid;                                                                                // used for deserializing map data
        public int NEid;                                                                                // used for deserializing map data
        public int SWid;                                                                                // used for deserializing map data
        public int SEid;                                                                                // used for deserializing map data

        private Bounds bounds;                                                                          // AABB of triangles in node
        private List<Vector3> vertices = new List<Vector3>();                                           // set of triangles in node
        private List<SurfaceType> surfaceTypes = new List<SurfaceType>();                               // triangle surface types

        public SurfaceMapNode()
        {
            currentDepth = 0;
            // The parameterless constructor restarts numbering, so each new root gets id 1 and
            // children count up from 2.
            idCounter = 1;
            id = idCounter++;
        }

        public SurfaceMapNode(int depth, Bounds bounds)
        {
            currentDepth = depth;
            this.bounds = bounds;
            id = idCounter++;
        }

        public SurfaceMapNode(ref byte[] data, ref int offset)
        {
            Deserialize(ref data, ref offset);
            // Keeps later-built nodes from reusing ids read from the file. With id equal to
            // idCounter the counter is also moved past it.
            if (id >= idCounter)
                idCounter = id+1;
        }

        public int triangles
        {
            get
            {
                // vertices is set to null on inner nodes after a split, which reads as zero
                // triangles.
                return vertices != null ? vertices.Count / 3 : 0;
            }
        }

        public SurfaceType GetSurfaceType(Vector3 position, SurfaceType defaultType)
        {
            // Triangles are stored flat at y = 0, so the query point is flattened to match.
            position.y = 0;

            // A node with triangles is treated as a leaf: its own list is searched and children
            // are not visited.
            if (triangles != 0)
            {
                for (int i = 0; i < vertices.Count; i += 3)
                {
                    if (IsPointInTriangle(position, vertices[i], vertices[i + 1], vertices[i + 2]))
                    {
                        // Triangle n starts at vertex 3n, so its type is at index i / 3.
                        return surfaceTypes[i / 3];
                    }
                }
                // If no surface found use default surface type
                return defaultType;
            }

            // Only the first child whose bounds contain the point is searched; if it holds no
            // matching triangle the default is returned without trying overlapping siblings.
            if (NW != null && NW.bounds.Contains(position))
            {
                return NW.GetSurfaceType(position, defaultType);
            }
            else if (NE != null && NE.bounds.Contains(position))
            {
                return NE.GetSurfaceType(position, defaultType);
            }
            else if (SW != null && SW.bounds.Contains(position))
            {
                return SW.GetSurfaceType(position, defaultType);
            }
            else if (SE != null && SE.bounds.Contains(position))
            {
                return SE.GetSurfaceType(position, defaultType);
            }

            return defaultType;
        }

        /// <summary>
        /// Splits current node into 4 child nodes (NW, NE, SW, SE), offset contains the largest 
        /// x and z values in the node AABB.
        /// </summary>
        public void InitNode()
        {
            // Each child is centred halfway between this node's centre and a corner, with
            // half-size equal to this node's extents. Example: bounds from 0 to 8 give NW centred
            // at 2 with size 8, covering -2 to 6.
            Vector3 offset = bounds.max;
            Vector3 min = bounds.min;
            Vector3 center = bounds.center;
            // This centre keeps min + center halved in y too, while NE and SW use y = 0.
            Bounds NWBounds = new Bounds((min + center) / 2, bounds.extents);
            Bounds NEBounds = new Bounds(new Vector3((offset.x + center.x) / 2, 0, (min.z + center.z) / 2), bounds.extents);
            Bounds SWBounds = new Bounds(new Vector3((min.x + center.x) / 2, 0, (offset.z + center.z) / 2), bounds.extents);
            Bounds SEBounds = new Bounds((offset + center) / 2, bounds.extents);

            NW = new SurfaceMapNode(currentDepth + 1, NWBounds);
            NE = new SurfaceMapNode(currentDepth + 1, NEBounds);
            SW = new SurfaceMapNode(currentDepth + 1, SWBounds);
            SE = new SurfaceMapNode(currentDepth + 1, SEBounds);

            // A triangle may overlap several children and is then copied into each.
            for (int i = 0; i < vertices.Count; i += 3)
            {
                Vector3 v1 = vertices[i];     // 1st point of triangle 
                Vector3 v2 = vertices[i+1];   // 2nd point of triangle
                Vector3 v3 = vertices[i+2];   // 3rd point of triangle

                if (SW.Intersection(v1, v2, v3))
                {
                    SW.AddTriangle(v1, v2, v3, surfaceTypes[i / 3]);
                }
                if (SE.Intersection(v1, v2, v3))
                {
                    SE.AddTriangle(v1, v2, v3, surfaceTypes[i / 3]);
                }
                if (NW.Intersection(v1, v2, v3))
                {
                    NW.AddTriangle(v1, v2, v3, surfaceTypes[i / 3]);
                }
                if (NE.Intersection(v1, v2, v3))
                {
                    NE.AddTriangle(v1, v2, v3, surfaceTypes[i / 3]);
                }
            }

            // Quick optimisation to avoid copy of full list if child has same number of triangles, clear parent list is object has been copied to 4 children
            int overlap = 0;
            // Counts children that received every triangle of this node.
            if (NW.triangles == triangles) overlap++;
            if (NE.triangles == triangles) overlap++;
            if (SW.triangles == triangles) overlap++;
            if (SE.triangles == triangles) overlap++;
            // If two or more children got all triangles, all children are emptied; they are then
            // set to null below and this node keeps its own triangles as a leaf.
            if (overlap > 1)
            {
                NW.DropVertices();
                SW.DropVertices();
                NE.DropVertices();
                SE.DropVertices();
            }

            if (NW.triangles == 0)
            {
                NW = null;
            }
            else
            {
                // Split further only below maxDepth and when a child holds more than maxTriangles,
                // here 24.
                if (currentDepth < maxDepth && NW.triangles > maxTriangles)
                {
                    NW.InitNode();
                }
            }
            if (NE.triangles == 0)
            {
                NE = null;
            }
            else
            {
                if (currentDepth < maxDepth && NE.triangles > maxTriangles)
                {
                    NE.InitNode();
                }
            }
            if (SW.triangles == 0)
            {
                SW = null;
            }
            else
            {
                if (currentDepth < maxDepth && SW.triangles > maxTriangles)
                {
                    SW.InitNode();
                }
            }
            if (SE.triangles == 0)
            {
                SE = null;
            } 
            else
            {
                if (currentDepth < maxDepth && SE.triangles > maxTriangles)
                {
                    SE.InitNode();
                }
            }

            // Triangles stay on this node only when no child survived, so lookup treats it as a
            // leaf.
            if (SW != null || SE != null || NW != null || NE != null)
            {
                // Clear current vertices
                vertices = null;
                surfaceTypes = null;
            }
        }

        /// <summary>
        /// Add triangle to node, will update bounds if specified.
        /// </summary>
        /// <param name="a"> 1st corner of triangle</param>
        /// <param name="b"> 2nd corner of triangle</param>
        /// <param name="c"> 3rd corner of triangle</param>
        /// <param name="updateBounds">should AABB be updated</param>
        public void AddTriangle(Vector3 a, Vector3 b, Vector3 c, SurfaceType type, bool updateBounds = false)
        {
            if (updateBounds)
            {
                // Default Bounds have zero extents, so the first vertex sets the centre instead of
                // stretching the box out to include the origin.
                if (bounds.extents == Vector3.zero) // if extents is 0 the assume bounds hasn't been init correctly yet
                    bounds.center = a;
                else
                    bounds.Encapsulate(a);
                bounds.Encapsulate(b);
                bounds.Encapsulate(c);
            }

            vertices.Add(a);
            vertices.Add(b);
            vertices.Add(c);
            surfaceTypes.Add(type);
        }

        public void DropVertices()
        {
            // Clears only the vertices; surfaceTypes keeps its entries.
            vertices.Clear();
        }

        /// <summary>
        /// Convert node to byte data so it can be stored as file, file is never supposed to be read or inspected 
        /// by a user so it can be an opaque file format.
        /// </summary>
        /// <returns> node as byte array</returns>
        public byte[] Serialize()
        {
            // Layout: size, id and depth as ints, centre x/z and extents x/z as floats, four child
            // ids, then per triangle six floats and one byte.
            List<byte> output = new List<byte>();

            // Order of map is as following:
            // - Size of data to read, will be used to calculate number of triangles
            // - Node Id, used to build tree when deserialising
            // - Depth, used to determine max depth, could be used to optmize serialising when still generating map
            // - Bounds of node, centre x,z and extent x,z

            int headerSize = 8 * 4 + 2 * 4;
            // Header is 40 bytes; each triangle adds 25 bytes (six 4-byte floats plus one type
            // byte). Example: 3 triangles give 40 + 75 = 115.
            int totalSize = headerSize + triangles * (6 * 4 + 1);
            AddInt(ref output, totalSize);
            AddInt(ref output, id);
            AddInt(ref output, currentDepth);
            AddFloat(ref output, bounds.center.x);
            AddFloat(ref output, bounds.center.z);
            AddFloat(ref output, bounds.extents.x);
            AddFloat(ref output, bounds.extents.z);


            // Children are written by id, with 0 for none; the loader relinks them by matching
            // ids.
            AddInt(ref output, NW != null ? NW.id : 0);
            AddInt(ref output, NE != null ? NE.id : 0);
            AddInt(ref output, SW != null ? SW.id : 0);
            AddInt(ref output, SE != null ? SE.id : 0);

            if (vertices != null)
            {
                for (int i = 0; i < vertices.Count; i += 3)
                {
                    AddFloat(ref output, vertices[i].x);
                    AddFloat(ref output, vertices[i].z);
                    AddFloat(ref output, vertices[i + 1].x);
                    AddFloat(ref output, vertices[i + 1].z);
                    AddFloat(ref output, vertices[i + 2].x);
                    AddFloat(ref output, vertices[i + 2].z);
                    // Surface type is stored as one byte, so its value must fit in 0 to 255.
                    output.Add((byte)surfaceTypes[i / 3]);
                }
            }
            return output.ToArray();
        }

        /// <summary>
        /// Convert byte array into a map node
        /// </summary>
        /// <param name="buffer">serialised node</param>
        /// <param name="offset">current reading position</param>
        public void Deserialize(ref byte[] buffer, ref int offset)
        {
            int size = GetInt(ref buffer, ref offset);
            id = GetInt(ref buffer, ref offset);
            currentDepth = GetInt(ref buffer, ref offset);

            int headerSize = 8 * 4 + 2 * 4;
            // Reverses the size formula: (115 - 40) / 25 = 3 triangles. The header's own size
            // field is counted in the 40.
            int numTriangles = (size - headerSize) / (6 * 4 + 1);

            float x = GetFloat(ref buffer, ref offset);
            float z = GetFloat(ref buffer, ref offset);
            // Only x/z are stored, so y is rebuilt as 0 for centre, extents and vertices.
            bounds.center = new Vector3(x, 0, z);
            x = GetFloat(ref buffer, ref offset);
            z = GetFloat(ref buffer, ref offset);
            bounds.extents = new Vector3(x, 0, z);

            NWid = GetInt(ref buffer, ref offset);
            NEid = GetInt(ref buffer, ref offset);
            SWid = GetInt(ref buffer, ref offset);
            SEid = GetInt(ref buffer, ref offset);

            for (int i = 0; i < numTriangles; i++)
            {
                x = GetFloat(ref buffer, ref offset);
                z = GetFloat(ref buffer, ref offset);
                vertices.Add(new Vector3(x, 0, z));
                x = GetFloat(ref buffer, ref offset);
                z = GetFloat(ref buffer, ref offset);
                vertices.Add(new Vector3(x, 0, z));
                x = GetFloat(ref buffer, ref offset);
                z = GetFloat(ref buffer, ref offset);
                vertices.Add(new Vector3(x, 0, z));
                // The type byte is read without advancing through GetInt, so the offset is moved
                // by hand.
                surfaceTypes.Add((SurfaceType)buffer[offset]);
                offset++;
            }
        }

        private void AddInt(ref List<byte> buffer, int n)
        {
            byte[] tmp = BitConverter.GetBytes(n);
            // The file is always little-endian; big-endian hosts reverse bytes on write and read.
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(tmp);
            buffer.AddRange(tmp);
        }

        private void AddFloat(ref List<byte> buffer, float n)
        {
            byte[] tmp = BitConverter.GetBytes(n);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(tmp);
            buffer.AddRange(tmp);
        }

        private int GetInt(ref byte[] buffer, ref int offset)
        {
            // Reuses the 4-byte member buffer, so calls on one node must not overlap.
            Array.Copy(buffer, offset, data, 0, 4);
            offset += 4;
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(data);
            return BitConverter.ToInt32(data, 0);
        }

        private float GetFloat(ref byte[] buffer, ref int offset)
        {
            Array.Copy(buffer, offset, data, 0, 4);
            offset += 4;
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(data);
            return BitConverter.ToSingle(data, 0);
        }

        public void Visualise()
        {

            if (vertices != null)
            {
                Color c = Color.cyan;
                Vector3 offset = bounds.max;
                Vector3 min = bounds.min;
                Debug.DrawLine(new Vector3(offset.x, 0, offset.z), new Vector3(offset.x, 0, min.z), c, 8);
                Debug.DrawLine(new Vector3(offset.x, 0, min.z), new Vector3(min.x, 0, min.z), c, 8);
                Debug.DrawLine(new Vector3(min.x, 0, min.z), new Vector3(min.x, 0, offset.z), c, 8);
                Debug.DrawLine(new Vector3(min.x, 0, offset.z), new Vector3(offset.x, 0, offset.z), c, 8);

                for (int i = 0; i < vertices.Count; i += 3)
                {
                    c = Color.magenta;
                    SurfaceType st = surfaceTypes[i / 3];
                    if (!Enum.IsDefined(typeof(SurfaceType), st))
                    {
                        c = Color.red;
                    }
                    else if (st == SurfaceType.RACETARMAC)
                    {
                        c = Color.blue;
                    }
                    else if (st == SurfaceType.GRAVEL)
                    {
                        c = Color.yellow;
                    }
                    else if (st == SurfaceType.DIRT)
                    {
                        c = Color.green;
                    }
                    Debug.DrawLine(vertices[i], vertices[i + 1], c, 6f);
                    Debug.DrawLine(vertices[i + 1], vertices[i + 2], c, 6f);
                    Debug.DrawLine(vertices[i + 2], vertices[i], c, 6f);
                }
            }
        }

        public override string ToString()
        {
            return string.Format("depth: {1}, triangles: {0}", triangles, currentDepth);
        }

        /// <summary>
        /// Tests the triangle against this node's square, split along its diagonal into two
        /// triangles.
        /// </summary>
        private bool Intersection(Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 offset = bounds.max;
            Vector3 min = bounds.min;

            if (TriangleTriangleIntersection(a, b, c,
                min, new Vector3(offset.x, 0, min.z), offset))
            {
                return true;
            }

            if (TriangleTriangleIntersection(a, b, c,
                min, offset, new Vector3(min.x, 0, offset.z)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check if a point lies inside a 2D triangle
        /// </summary>
        /// <param name="point">point to check</param>
        /// <param name="p0">1st vertex of triangle</param>
        /// <param name="p1">2nd vertex of triangle</param>
        /// <param name="p2">3rd vertex of triangle</param>
        /// <returns>true if point lies in the given triangle</returns>
        private bool IsPointInTriangle(Vector3 point, Vector3 p0, Vector3 p1, Vector3 p2)
        {
            bool b1, b2, b3;

            // Each sign gives the side of one edge the point lies on; the point is inside when all
            // three agree. A point exactly on an edge gives 0, which counts as non-negative.
            b1 = Sign(point, p0, p1) < 0.0f;
            b2 = Sign(point, p1, p2) < 0.0f;
            b3 = Sign(point, p2, p0) < 0.0f;

            return ((b1 == b2) && (b2 == b3));
        }

        private float Sign(Vector3 p1, Vector3 p2, Vector3 p3)
        {
            return (p1.x - p3.x) * (p2.z - p3.z) - (p2.x - p3.x) * (p1.z - p3.z);
        }

        private bool TriangleTriangleIntersection(Vector3 a, Vector3 b, Vector3 c, // tri 1
            Vector3 p, Vector3 q, Vector3 r) // tri 2
        {
            if (LineSegmentIntersection(a, b, p, q)) return true;
            if (LineSegmentIntersection(a, b, q, r)) return true;
            if (LineSegmentIntersection(a, b, r, p)) return true;
            if (LineSegmentIntersection(b, c, p, q)) return true;
            if (LineSegmentIntersection(b, c, q, r)) return true;
            if (LineSegmentIntersection(b, c, r, p)) return true;
            if (LineSegmentIntersection(c, a, p, q)) return true;
            if (LineSegmentIntersection(c, a, q, r)) return true;
            if (LineSegmentIntersection(c, a, r, p)) return true;
            // Edge tests miss one triangle lying wholly inside the other, so one vertex of each is
            // tested for containment.
            if (IsPointInTriangle(a, p, q, r)) return true;
            if (IsPointInTriangle(p, a, b, c)) return true;
            return false;
        }

        private bool LineSegmentIntersection(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4)
        {
            // A = P2 − P1
            // B = P3 − P4
            // C = P1 − P3
            // If either ua or ub lie outside the range [0,1] then the line segments do not 
            // intersect. When computing the value of ua or ub also compute the value of 
            // den (= Bx Ay − By Ax). If den is equal to zero then the lines are parallel. 
            // If den and the numerator are equal to zero then the lines are coincident.

            Vector3 a = p2 - p1;
            Vector3 b = p3 - p4;
            float den = a.z * b.x - a.x * b.z;
            // Parallel or coincident segments are reported as not crossing.
            if (den == 0)
                return false;
            Vector3 c = p1 - p3;
            float ua = b.z * c.x - b.x * c.z;
            float ub = a.x * c.z - a.z * c.x;
            // The ua/den and ub/den ratios must lie in [0,1]; comparing against den with its sign
            // avoids the division.
            if (den > 0)
            {
                if (ua < 0 || ua > den)
                    return false;
            }
            else
            {
                if (ua > 0 || ua < den)
                    return false;
            }
            if (den > 0)
            {
                if (ub < 0 || ub > den)
                    return false;
            }
            else
            {
                if (ub > 0 || ub < den)
                    return false;
            }
            return true;
        }
    }
}
