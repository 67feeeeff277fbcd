/*
 * Indexes flat quads for point lookup on the XZ plane, with every vertex's y forced to 0. Quads
 * are first added to one node with AddQuad, often with updateBounds so its box grows around them.
 * InitNode then splits that node into four quarter-size children, hands each quad to every child
 * it overlaps, and recurses into any child holding more than 24 quads. Check and GetQuad walk down
 * through a child whose box holds the point until they reach a node that still has quads, and test
 * those quads with a point-in-triangle check. Node ids come from one static counter shared by
 * every tree.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.ProRoad {
	public class QuadTreeNode {
		public static int idCounter = 0;
		private const int maxDepth = 8;
		private const int maxQuads = 24;

		public int id;
		private int currentDepth;

		public QuadTreeNode NW;
		public QuadTreeNode NE;
		public QuadTreeNode SW;
		public QuadTreeNode SE;

		public int NWid;
		public int NEid;
		public int SWid;
		public int SEid;

		public Bounds bounds;

		/// <summary>
		/// Four entries per quad in corner order a, b, c, d, alongside one caller-supplied index
		/// per quad in indices. InitNode sets this list to null once any child survives, so AddQuad
		/// must not be called on a node after it has been split.
		/// </summary>
		private List<Vector3> vertices = new List<Vector3>();
		private List<int> indices = new List<int>();

		public QuadTreeNode() {
			currentDepth = 0;
			idCounter = 1;
			id = idCounter++;
		}

		public QuadTreeNode(int depth, Bounds bounds) {
			currentDepth = depth;
			this.bounds = bounds;
			id = idCounter++;
		}

		/// <summary>
		/// Reads 0 for a node whose list InitNode has nulled, which is how Check and GetQuad tell
		/// an inner node from a leaf.
		/// </summary>
		public int quads {
			get { return (vertices != null ? vertices.Count / 4 : 0); }
		}

		public bool Check(Vector3 position) {
			position.y = 0;

			if (quads != 0) {
				for (int i = 0; i < vertices.Count; i += 4) {
					if (IsPointInQuad(position, vertices[i], vertices[i + 1], vertices[i + 2], vertices[i + 3])) {
						return true;
					}
				}

				return false;
			}

			// Only the first child in NW, NE, SW, SE order whose box contains the point is
			// searched, so a miss there returns false without trying a neighbour that shares the
			// edge.
			if (NW != null && NW.bounds.Contains(position)) {
				return NW.Check(position);
			}

			if (NE != null && NE.bounds.Contains(position)) {
				return NE.Check(position);
			}

			if (SW != null && SW.bounds.Contains(position)) {
				return SW.Check(position);
			}

			if (SE != null && SE.bounds.Contains(position)) {
				return SE.Check(position);
			}

			return false;
		}

		/// <summary>
		/// Works like Check, but reports the hit quad's corners and index through the ref
		/// arguments. They are overwritten for each quad tested, so after a false result from a
		/// leaf they hold the last quad tried.
		/// </summary>
		public bool GetQuad(Vector3 position, ref Vector3 a, ref Vector3 b, ref Vector3 c, ref Vector3 d, ref int index) {
			position.y = 0;

			if (quads != 0) {
				for (int i = 0; i < vertices.Count; i += 4) {
					a = vertices[i];
					b = vertices[i + 1];
					c = vertices[i + 2];
					d = vertices[i + 3];
					index = indices[i / 4];

					if (IsPointInQuad(position, a, b, c, d)) {
						return true;
					}
				}

				return false;
			}

			if (NW != null && NW.bounds.Contains(position)) {
				return NW.GetQuad(position, ref a, ref b, ref c, ref d, ref index);
			}

			if (NE != null && NE.bounds.Contains(position)) {
				return NE.GetQuad(position, ref a, ref b, ref c, ref d, ref index);
			}

			if (SW != null && SW.bounds.Contains(position)) {
				return SW.GetQuad(position, ref a, ref b, ref c, ref d, ref index);
			}

			if (SE != null && SE.bounds.Contains(position)) {
				return SE.GetQuad(position, ref a, ref b, ref c, ref d, ref index);
			}

			return false;
		}

		public void InitNode() {
			Vector3 max = bounds.max;
			Vector3 min = bounds.min;
			Vector3 center = bounds.center;

			// Unity's Bounds constructor takes a size, so passing the parent's extents makes each
			// child half as wide and deep. Example: a parent centred at the origin with size 8 by
			// 8 has extents 4, so NW is centred at (-2, 0, -2) with size 4 and spans -4 to 0 in x
			// and z.
			Bounds boundsNW = new Bounds((min + center) / 2f, bounds.extents);
			Bounds boundsNE = new Bounds(new Vector3((max.x + center.x) / 2, 0, (min.z + center.z) / 2), bounds.extents);
			Bounds boundsSW = new Bounds(new Vector3((min.x + center.x) / 2, 0, (max.z + center.z) / 2), bounds.extents);
			Bounds boundsSE = new Bounds((max + center) / 2f, bounds.extents);

			NW = new QuadTreeNode(currentDepth + 1, boundsNW);
			NE = new QuadTreeNode(currentDepth + 1, boundsNE);
			SW = new QuadTreeNode(currentDepth + 1, boundsSW);
			SE = new QuadTreeNode(currentDepth + 1, boundsSE);

			for (int i = 0; i < vertices.Count; i += 4) {
				Vector3 a = vertices[i];
				Vector3 b = vertices[i + 1];
				Vector3 c = vertices[i + 2];
				Vector3 d = vertices[i + 3];
				int index = indices[i / 4];

				// A quad goes to every child whose box touches either of its triangles (a,b,c) or
				// (a,c,d), the same split IsPointInQuad tests.
				if (SW.Intersection(a, b, c) || SW.Intersection(a, c, d)) {
					SW.AddQuad(a, b, c, d, index);
				}

				if (SE.Intersection(a, b, c) || SE.Intersection(a, c, d)) {
					SE.AddQuad(a, b, c, d, index);
				}

				if (NW.Intersection(a, b, c) || NW.Intersection(a, c, d)) {
					NW.AddQuad(a, b, c, d, index);
				}

				if (NE.Intersection(a, b, c) || NE.Intersection(a, c, d)) {
					NE.AddQuad(a, b, c, d, index);
				}
			}

			// Counts children that received all of this node's quads. If more than one did,
			// splitting does not narrow the search, so all four are emptied and then nulled below,
			// and this node keeps its quads as a leaf. Example: 30 quads that all land in both NW
			// and NE give ints = 2.
			int ints = 0;

			if (NW.quads == quads) {
				ints++;
			}

			if (NE.quads == quads) {
				ints++;
			}

			if (SW.quads == quads) {
				ints++;
			}

			if (SE.quads == quads) {
				ints++;
			}

			if (ints > 1) {
				NW.DropVertices();
				SW.DropVertices();
				NE.DropVertices();
				SE.DropVertices();
			}

			// A child splits again only while this node is shallower than maxDepth, so the deepest
			// nodes sit one level past it.
			if (NW.quads == 0) {
				NW = null;
			} else if (currentDepth < maxDepth && NW.quads > maxQuads) {
				NW.InitNode();
			}

			if (NE.quads == 0) {
				NE = null;
			} else if (currentDepth < maxDepth && NE.quads > maxQuads) {
				NE.InitNode();
			}

			if (SW.quads == 0) {
				SW = null;
			} else if (currentDepth < maxDepth && SW.quads > maxQuads) {
				SW.InitNode();
			}

			if (SE.quads == 0) {
				SE = null;
			} else if (currentDepth < maxDepth && SE.quads > maxQuads) {
				SE.InitNode();
			}

			if (SW != null || SE != null || NW != null || NE != null) {
				vertices = null;
			}
		}

		public void AddQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, int index, bool updateBounds = false) {
			a.y = 0;
			b.y = 0;
			c.y = 0;
			d.y = 0;

			if (updateBounds) {
				// A zero-extent box counts as unset, so the first quad recentres it on a instead
				// of stretching it from the old centre.
				if (bounds.extents == Vector3.zero) {
					bounds.center = a;
				} else {
					bounds.Encapsulate(a);
				}

				bounds.Encapsulate(b);
				bounds.Encapsulate(c);
				bounds.Encapsulate(d);
			}

			vertices.Add(a);
			vertices.Add(b);
			vertices.Add(c);
			vertices.Add(d);
			indices.Add(index);
		}

		public void DropVertices() {
			vertices.Clear();
		}

		/// <summary>
		/// Draws each cell whose list is still present in cyan for 8 seconds, and its quads for 6
		/// seconds in red at maxDepth, then blue, yellow and green for the three levels above, and
		/// magenta otherwise.
		/// </summary>
		public void Visualise(bool withChildren = false) {
			if (vertices != null) {
				Color color = Color.cyan;
				Vector3 max = bounds.max;
				Vector3 min = bounds.min;

				Debug.DrawLine(new Vector3(max.x, 0, max.z), new Vector3(max.x, 0, min.z), color, 8);
				Debug.DrawLine(new Vector3(max.x, 0, min.z), new Vector3(min.x, 0, min.z), color, 8);
				Debug.DrawLine(new Vector3(min.x, 0, min.z), new Vector3(min.x, 0, max.z), color, 8);
				Debug.DrawLine(new Vector3(min.x, 0, max.z), new Vector3(max.x, 0, max.z), color, 8);

				for (int i = 0; i < vertices.Count; i += 4) {
					color = Color.magenta;

					if (currentDepth == maxDepth) {
						color = Color.red;
					} else if (currentDepth == (maxDepth - 1)) {
						color = Color.blue;
					} else if (currentDepth == (maxDepth - 2)) {
						color = Color.yellow;
					} else if (currentDepth == (maxDepth - 3)) {
						color = Color.green;
					}

					Debug.DrawLine(vertices[i], vertices[i + 1], color, 6f);
					Debug.DrawLine(vertices[i + 1], vertices[i + 2], color, 6f);
					Debug.DrawLine(vertices[i + 2], vertices[i + 3], color, 6f);
					Debug.DrawLine(vertices[i + 3], vertices[i], color, 6f);
				}
			}

			if (withChildren) {
				if (NW != null) {
					NW.Visualise(true);
				}

				if (NE != null) {
					NE.Visualise(true);
				}

				if (SW != null) {
					SW.Visualise(true);
				}

				if (SE != null) {
					SE.Visualise(true);
				}
			}
		}

		public override string ToString() {
			return string.Format("depth: {1}, quads: {0}", quads, currentDepth);
		}

		#region Private methods
		/// <summary>
		/// Splits the cell into two triangles along its min-to-max diagonal and tests the given
		/// triangle against each one, using only x and z.
		/// </summary>
		private bool Intersection(Vector3 a, Vector3 b, Vector3 c) {
			Vector3 max = bounds.max;
			Vector3 min = bounds.min;

			if (TriangleTriangleIntersection(a, b, c, min, new Vector3(max.x, 0, min.z), max)
				|| TriangleTriangleIntersection(a, b, c, min, max, new Vector3(min.x, 0, max.z))) {
				return true;
			}

			return false;
		}

		private bool IsPointInQuad(Vector3 point, Vector3 a, Vector3 b, Vector3 c, Vector3 d) {
			if (IsPointInTriangle(point, a, b, c)) {
				return true;
			}

			if (IsPointInTriangle(point, a, c, d)) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// The point is inside when it lies on the same side of all three edges, so either winding
		/// works. A zero sign counts with the non-negative side.
		/// </summary>
		private bool IsPointInTriangle(Vector3 point, Vector3 p0, Vector3 p1, Vector3 p2) {
			bool b1, b2, b3;

			b1 = Sign(point, p0, p1) < 0.0f;
			b2 = Sign(point, p1, p2) < 0.0f;
			b3 = Sign(point, p2, p0) < 0.0f;

			return ((b1 == b2) && (b2 == b3));
		}

		/// <summary>
		/// Gives twice the signed XZ area of p1, p2, p3. Example: (1,0,0), (0,0,1), (0,0,0) gives
		/// 1·1 − 0·0 = 1.
		/// </summary>
		private float Sign(Vector3 p1, Vector3 p2, Vector3 p3) {
			return (p1.x - p3.x) * (p2.z - p3.z) - (p2.x - p3.x) * (p1.z - p3.z);
		}

		/// <summary>
		/// The nine edge tests catch crossing outlines, and the two containment tests catch one
		/// triangle lying wholly inside the other.
		/// </summary>
		private bool TriangleTriangleIntersection(Vector3 a, Vector3 b, Vector3 c, Vector3 p, Vector3 q, Vector3 r) {
			if (LineSegmentIntersection(a, b, p, q)) { return true; }
			if (LineSegmentIntersection(a, b, q, r)) { return true; }
			if (LineSegmentIntersection(a, b, r, p)) { return true; }

			if (LineSegmentIntersection(b, c, p, q)) { return true; }
			if (LineSegmentIntersection(b, c, q, r)) { return true; }
			if (LineSegmentIntersection(b, c, r, p)) { return true; }

			if (LineSegmentIntersection(c, a, p, q)) { return true; }
			if (LineSegmentIntersection(c, a, q, r)) { return true; }
			if (LineSegmentIntersection(c, a, r, p)) { return true; }

			if (IsPointInTriangle(a, p, q, r)) { return true; }
			if (IsPointInTriangle(p, a, b, c)) { return true; }

			return false;
		}

		/// <summary>
		/// Finds where the segments cross as fractions t/d and u/d, comparing against d without
		/// dividing, with branches for negative d. Parallel segments give d = 0 and count as not
		/// crossing. Example: (0,0)–(2,0) against (1,−1)–(1,1) in x,z gives d = 4, t = 2, u = 2, so
		/// both fractions are 0.5.
		/// </summary>
		private bool LineSegmentIntersection(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4) {
			Vector3 d1 = p2 - p1;
			Vector3 d2 = p3 - p4;
			float d = d1.z * d2.x - d1.x * d2.z;

			if (d == 0) {
				return false;
			}

			Vector3 d3 = p1 - p3;
			float t = d2.z * d3.x - d2.x * d3.z;
			float u = d1.x * d3.z - d1.z * d3.x;

			if (d > 0) {
				if (t < 0 || t > d) {
					return false;
				}
			} else {
				if (t > 0 || t < d) {
					return false;
				}
			}

			if (d > 0) {
				if (u < 0 || u > d) {
					return false;
				}
			} else {
				if (u > 0 || u < d) {
					return false;
				}
			}

			return true;
		}
		#endregion
	}
}
