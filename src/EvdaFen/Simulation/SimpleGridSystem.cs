/*
 * Stores grid occupancy as a flat bool array by overriding GridSystem's per-cell IsOccupied and
 * SetOccupied. The area methods in GridSystem call these once for each cell they break a footprint
 * into. Cells outside 0 to MaxX-1 by 0 to MaxZ-1 read as occupied, and writes to them are dropped.
 */
using GridFramework.Vectors;
using UnityEngine;
using Vectrosity;

namespace EvdaFen.Simulation
{
    /// <summary>
    /// 此类脱离Grid Framework，实现GridSystem
    /// </summary>
    public class SimpleGridSystem : GridSystem
    {

        /// <summary>
        /// Read only in Awake, so changing them later does not resize the array.
        /// </summary>
        public int MaxX;
        public int MaxZ;

        /// <summary>
        ///  occupied matrix will contain MaxLayers of  multiple MaxX*MaxZ  smaller matrix
        ///  accessed by [layer * (MaxX * MaxZ) + x * (MaxZ) + z]
        ///    
        ///            1  2     3  4     5  6     7  8           |--y
        ///    Matrix  9  10    11 12    13 14    15 16          z
        ///            
        ///             16*16     16*16    16*16    16*16                           
        ///    ________________________________________________________________________x
        ///  
        /// </summary>
        private bool[] _occupiedMatrix;

        protected override void Awake()
        {
            base.Awake();

            // MaxLayers blocks of MaxX * MaxZ cells, one block per layer.
            if (_occupiedMatrix == null)
                _occupiedMatrix = new bool[MaxX * MaxZ * MaxLayers];
        }

        public override bool IsOccupied(int x, int z, int layer)
        {
            if (!InBounds(x, z))
                //boundary checking
            {
                // Out-of-range cells count as occupied, so a footprint hanging off the grid
                // reports an intersection.
                return true;
            }
            // Example: MaxX 16, MaxZ 16, layer 1, x 2, z 3 gives 256 + 32 + 3 = 291.
            return _occupiedMatrix[layer * (MaxX * MaxZ) + x * (MaxZ) + z];
        }
        private bool InBounds(int x, int z)
        {
            return (x >= 0 && x < MaxX && z >= 0 && z < MaxZ);
        }
        public override void SetOccupied(int x, int z, int layer, bool isOccupied, int occupiedType)
        {
            if (!InBounds(x, z))
            {
                return;
            }
            _occupiedMatrix[layer * (MaxX * MaxZ) + x * (MaxZ) + z] = isOccupied;
        }

        public static new SimpleGridSystem Instance
        {
            get
            {
                // Null when the singleton is a plain GridSystem rather than this subclass.
                return GridSystem.Instance as SimpleGridSystem;
            }
        }
    }
}
