/*
 * Loads a quadtree of surface triangles from a binary map asset at start-up and answers
 * surface-type lookups for world positions. Start reads node records one after another from the
 * shared byte offset, and the first record becomes the root. Each node's nonzero child ids are
 * remembered against it, and a later node with a matching id is hooked into that slot.
 * GetSurfaceType walks the tree, or returns defaultSurface when nothing is loaded.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.SurfaceMap
{
    public class SurfaceMap : MonoBehaviour
    {
        public TextAsset surfaceMap;                                                                    //! map file to load and use
        public SurfaceType defaultSurface = SurfaceType.DIRT;                                           //! surface type used when surface type is not found

        private SurfaceMapNode quadTree;                                                                // quadtree data structure used to store the map

        private void Start()
        {
            if (surfaceMap == null)
            {
                return;
            }

            byte[] data = surfaceMap.bytes;
            // Each dictionary maps a child id not yet read to the parent that named it, one per
            // quadrant so the child lands in the right slot.
            Dictionary<int, SurfaceMapNode> tmpNWNodes = new Dictionary<int, SurfaceMapNode>();
            Dictionary<int, SurfaceMapNode> tmpNENodes = new Dictionary<int, SurfaceMapNode>();
            Dictionary<int, SurfaceMapNode> tmpSWNodes = new Dictionary<int, SurfaceMapNode>();
            Dictionary<int, SurfaceMapNode> tmpSENodes = new Dictionary<int, SurfaceMapNode>();

            int startTime = System.Environment.TickCount;
            int offset = 0;
            while (offset < data.Length)
            {
                // The constructor reads one whole node record and advances offset past it.
                SurfaceMapNode node = new SurfaceMapNode(ref data, ref offset);
                if (quadTree == null)
                {
                    quadTree = node;
                }
                else
                {
                    // A node is linked only if its parent came earlier, so parents must precede
                    // children in the file; filled entries are removed.
                    if (tmpNWNodes.ContainsKey(node.id))
                    {
                        tmpNWNodes[node.id].NW = node;
                        tmpNWNodes.Remove(node.id);
                    }
                    if (tmpNENodes.ContainsKey(node.id))
                    {
                        tmpNENodes[node.id].NE = node;
                        tmpNENodes.Remove(node.id);
                    }
                    if (tmpSWNodes.ContainsKey(node.id))
                    {
                        tmpSWNodes[node.id].SW = node;
                        tmpSWNodes.Remove(node.id);
                    }
                    if (tmpSENodes.ContainsKey(node.id))
                    {
                        tmpSENodes[node.id].SE = node;
                        tmpSENodes.Remove(node.id);
                    }
                }

                // Id 0 marks an absent child; registering an id again replaces the earlier parent.
                if (node.NWid != 0)
                {
                    tmpNWNodes[node.NWid] = node;
                }
                if (node.NEid != 0)
                {
                    tmpNENodes[node.NEid] = node;
                }
                if (node.SWid != 0)
                {
                    tmpSWNodes[node.SWid] = node;
                }
                if (node.SEid != 0)
                {
                    tmpSENodes[node.SEid] = node;
                }
            }
        }

        public SurfaceType GetSurfaceType(Vector3 position)
        {
            if (quadTree != null)
            {
                return quadTree.GetSurfaceType(position, defaultSurface);
            }

            return defaultSurface;
        }
    }
}
