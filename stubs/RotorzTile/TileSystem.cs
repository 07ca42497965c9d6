// Stand-in for Rotorz Tile System (Rotorz.Tile): TileSystem holding TileData on a grid of rows and columns, Brush, Tileset.
using UnityEngine;

namespace Rotorz.Tile
{
    /// <summary>A grid of rows × columns; each cell holds a tile or nothing.</summary>
    public class TileSystem : MonoBehaviour
    {
        TileData[,] _tiles = new TileData[0, 0];

        public int RowCount { get { return _tiles.GetLength(0); } }
        public int ColumnCount { get { return _tiles.GetLength(1); } }

        /// <summary>Makes an empty grid of the given size (what the editor does when the system is built).</summary>
        public void CreateSystem(int rows, int columns)
        {
            _tiles = new TileData[rows, columns];
        }

        public bool InBounds(int row, int column)
        {
            return row >= 0 && column >= 0 && row < RowCount && column < ColumnCount;
        }

        /// <summary>The tile at the cell, or null when the cell is empty or outside the grid.</summary>
        public TileData GetTile(int row, int column)
        {
            return InBounds(row, column) ? _tiles[row, column] : null;
        }

        /// <summary>Puts a tile in the cell (null empties it); cells outside the grid are ignored.</summary>
        public void SetTile(int row, int column, TileData tile)
        {
            if (InBounds(row, column)) _tiles[row, column] = tile;
        }

        /// <summary>True when the cell holds a tile flagged solid.</summary>
        public bool IsSolid(int row, int column)
        {
            TileData tile = GetTile(row, column);
            return tile != null && tile.solidFlag;
        }
    }

    /// <summary>What a cell holds: the brush and tileset it came from, its tile index, its solid flag.</summary>
    public class TileData
    {
        public Brush brush;
        public Tileset tileset;
        public int tilesetIndex = -1;
        public bool solidFlag;
    }

    public class Brush : ScriptableObject { }

    public class Tileset : ScriptableObject { }
}
