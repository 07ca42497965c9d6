// Stand-in for the A* Pathfinding Project's GraphNode, GridNode and Int3 (Pathfinding).
using UnityEngine;

namespace Pathfinding
{
    public abstract class GraphNode
    {
        /// <summary>
        /// Walkable is a plain field in this stub, while the library keeps it as a property over
        /// packed node flags.
        /// </summary>
        public bool Walkable = true;
        public Int3 position;
    }

    public class GridNode : GraphNode
    {
        internal readonly int x, z;
        internal readonly Vector3 Center;

        internal GridNode(GridGraph graph, int x, int z)
        {
            this.x = x;
            this.z = z;
            Center = graph.NodeCenter(x, z);
            position = (Int3)Center;
        }
    }

    /// <summary>A position in integer millimetres (1 world unit = 1000).</summary>
    public struct Int3
    {
        public const int Precision = 1000;
        public int x, y, z;

        public Int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }

        public static explicit operator Int3(Vector3 v)
        {
            return new Int3(Mathf.RoundToInt(v.x * Precision), Mathf.RoundToInt(v.y * Precision), Mathf.RoundToInt(v.z * Precision));
        }

        public static explicit operator Vector3(Int3 i)
        {
            return new Vector3(i.x / (float)Precision, i.y / (float)Precision, i.z / (float)Precision);
        }
    }
}
