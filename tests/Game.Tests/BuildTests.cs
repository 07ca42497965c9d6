using System.Linq;
using EvdaFen.Simulation;
using Rotorz.Tile;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BuildTests
    {
        public BuildTests() { EngineHost.Reset(); GridSystem.Instance = null; }

        // A boutique grid of rows x columns squares of one unit, its origin at the object's position.
        static BasicGridSystem MakeGrid(int rows, int columns, Vector3 origin)
        {
            var go = new GameObject("Grid");
            go.transform.position = origin;
            var rectGrid = go.AddComponent<GFRectGrid>();
            var tiles = new GameObject("OccupiedMatrix").AddComponent<TileSystem>();
            tiles.CreateSystem(rows, columns);
            var grid = go.AddComponent<BasicGridSystem>();
            grid.Grid = rectGrid;
            grid.OccupiedMatrix = tiles;
            return grid;
        }

        static string Squares(GridSystem grid, Vector3 position, Vector3 scale)
        {
            return string.Join(" ", grid.BreakUpObstacle(position, scale).Select(s => s[0] + "," + s[1]));
        }

        [Fact]
        public void WorldPositionsAlignToWholeSquaresAndBreakUpIntoGridSquares()
        {
            var grid = MakeGrid(10, 10, Vector3.zero);
            // Even sizes snap to a grid line, odd sizes to a square centre; the height is kept.
            Assert.Equal(new Vector3(2f, 0.7f, 1.5f), grid.Align(new Vector3(2.2f, 0.7f, 1.3f), new Vector3(2, 0, 3)));
            Assert.Equal("1,0 1,1 1,2 2,0 2,1 2,2", Squares(grid, new Vector3(2f, 0, 1.5f), new Vector3(2, 0, 3)));

            // The same footprint on a grid moved by (10, 0, 4) lands on the same squares.
            EngineHost.Reset(); GridSystem.Instance = null;
            var moved = MakeGrid(10, 10, new Vector3(10, 0, 4));
            Assert.Equal("1,0 1,1 1,2 2,0 2,1 2,2", Squares(moved, new Vector3(12f, 0, 5.5f), new Vector3(2, 0, 3)));
        }

        [Fact]
        public void ARotatedFootprintOccupiesTheSwappedSquaresAndRefusesOverlaps()
        {
            var grid = MakeGrid(6, 6, Vector3.zero);
            var position = new Vector3(2.5f, 0, 2.5f);
            // A 1 x 3 piece turned a quarter covers 3 x 1 (what FurnitureService does for a rotated piece).
            var rotated = new Vector3(3, 0, 1);
            Assert.False(grid.IsOccupied(position, rotated));
            grid.SetOccupied(position, rotated, true);

            Assert.True(grid.IsOccupied(1, 2) && grid.IsOccupied(2, 2) && grid.IsOccupied(3, 2));
            Assert.False(grid.IsOccupied(2, 1));
            Assert.False(grid.IsOccupied(2, 3));
            // A second piece overlapping one square is refused; one beside it is not.
            Assert.True(grid.IsOccupied(new Vector3(3.5f, 0, 3.5f), new Vector3(1, 0, 3)));
            Assert.False(grid.IsOccupied(new Vector3(4.5f, 0, 3.5f), new Vector3(1, 0, 3)));
            // Squares off the grid count as occupied.
            Assert.True(grid.IsOccupied(new Vector3(5.5f, 0, 0.5f), new Vector3(2, 0, 1)));
        }

        [Fact]
        public void AMoveFreesTheOldSquaresThatTheNewPlaceDoesNotCover()
        {
            var grid = MakeGrid(6, 6, Vector3.zero);
            var scale = new Vector3(2, 0, 2);
            var from = new Vector3(2, 0, 2);
            var to = new Vector3(3, 0, 2);
            grid.SetOccupied(from, scale, true);

            grid.SetOccupied(from, scale, false);
            grid.SetOccupied(to, scale, true);

            Assert.False(grid.IsOccupied(1, 1));
            Assert.False(grid.IsOccupied(1, 2));
            Assert.True(grid.IsOccupied(2, 1) && grid.IsOccupied(2, 2) && grid.IsOccupied(3, 1) && grid.IsOccupied(3, 2));
            Assert.True(grid.OccupiedMatrix.GetTile(2, 1).solidFlag);
        }

        [Fact]
        public void BoutiqueLayersKeepTheirOwnSquaresAndAddedOccupancyCounts()
        {
            var go = new GameObject("BoutiqueGrid");
            var rectGrid = go.AddComponent<GFRectGrid>();
            var grid = go.AddComponent<BaseGridSystem>();
            grid.Grid = rectGrid;
            grid.OccupiedMatrix = new GameObject("Furniture").AddComponent<TileSystem>();
            grid.RugMatrix = new GameObject("Rugs").AddComponent<TileSystem>();
            grid.OccupiedMatrix.CreateSystem(4, 4);
            grid.RugMatrix.CreateSystem(4, 4);
            var position = new Vector3(1, 0, 1);
            var scale = new Vector3(2, 0, 2);

            grid.AddOccupied(position, scale, BaseGridSystem.RugLayer, 1);
            Assert.True(grid.IsOccupied(position, scale, BaseGridSystem.GridLayerForRug));
            // A rug leaves the furniture layer free; a layer without tiles counts as occupied.
            Assert.False(grid.IsOccupied(position, scale, BaseGridSystem.OccupiedLayer));
            Assert.True(grid.IsOccupied(0, 0, BaseGridSystem.ContainerLayer));

            grid.AddOccupied(position, scale, BaseGridSystem.RugLayer, 1);
            Assert.Equal(2, grid.RugMatrix.GetTile(0, 1).tilesetIndex);
            grid.SubtractOccupied(position, scale, BaseGridSystem.RugLayer, 1);
            Assert.Equal(1, grid.RugMatrix.GetTile(1, 1).tilesetIndex);
        }
    }
}
