// Tests of the shop simulation's rules through the project's classes: the queue of characters on a
// square (the register), and which spots around furniture a character can reach on the boutique grid.
using System.Collections.Generic;
using EvdaFen.Simulation;
using Pathfinding;
using RAIN.Core;
using Rotorz.Tile;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ShopTests
    {
        public ShopTests()
        {
            EngineHost.Reset();
            GridSystem.Instance = null;
        }

        static AI Character(string name)
        {
            return new AI { Body = new GameObject(name) };
        }

        [Fact]
        public void RegisterQueueServesHigherPriorityFirstThenArrivalOrder()
        {
            var gridObject = new GameObject("grid");
            var grid = gridObject.AddComponent<BaseGridSystem>();
            grid.Grid = gridObject.AddComponent<GFRectGrid>();
            grid.OccupiedMatrix = new GameObject("occupied").AddComponent<TileSystem>();
            grid.OccupiedMatrix.CreateSystem(6, 6);
            BaseGridSystem.Instance = grid;
            var register = new Vector3(2.5f, 0f, 2.5f);

            var served = new List<string>();
            var first = new GridQueueModule(Character("first"));
            var second = new GridQueueModule(Character("second"));
            var third = new GridQueueModule(Character("third"));
            var urgent = new GridQueueModule(Character("urgent"));

            first.RequestSquare(register, 5, () => served.Add("first"));
            second.RequestSquare(register, 0, () => served.Add("second"));
            third.RequestSquare(register, 0, () => served.Add("third"));
            urgent.RequestSquare(register, 3, () => served.Add("urgent"));
            Assert.Equal(new[] { "first" }, served);
            Assert.False(first.IsSquareEmpty(register));

            first.LeaveSquare();
            urgent.LeaveSquare();
            second.LeaveSquare();
            third.LeaveSquare();
            Assert.Equal(new[] { "first", "urgent", "second", "third" }, served);
            Assert.True(first.IsSquareEmpty(register));
        }

        [Fact]
        public void CharacterQueueKeepsArrivalOrderAmongEqualPriorities()
        {
            var queue = new CharacterQueue<string>();
            queue.Join("a", -1);
            queue.Join("b", 5);
            queue.Join("c", -1);
            queue.Join("d", 0);
            Assert.Equal("b", queue.RemoveFirst());
            Assert.Equal("d", queue.RemoveFirst());
            Assert.Equal("a", queue.RemoveFirst());
            Assert.Equal("c", queue.First());
            Assert.Throws<CharacterQueueException>(() => queue.Leave("a"));
        }

        // A 6 x 6 boutique grid with a row of furniture across it at x = 3 (the right side walled off).
        static void BoutiqueWithShelf()
        {
            var astar = new GameObject("pathfinder").AddComponent<AstarPath>();
            astar.astarData.Awake();
            var graph = astar.astarData.gridGraph;
            graph.nodeSize = 1f;
            graph.Width = 6;
            graph.Depth = 6;
            graph.center = new Vector3(3f, 0f, 3f);
            graph.UpdateSizeFromWidthDepth();
            astar.Scan();

            // A row of furniture across the boutique at x = 3 walls off the right side.
            var shelf = new GameObject("shelf");
            shelf.transform.position = new Vector3(3.5f, 0.5f, 3f);
            var box = shelf.AddComponent<BoxCollider>();
            box.size = new Vector3(1f, 1f, 6f);
            box.SetWalkability(false);
        }

        static Transform Spot(float x, float z)
        {
            var spot = new GameObject("spot").transform;
            spot.position = new Vector3(x, 0f, z);
            return spot;
        }

        [Fact]
        public void SpotFinderKeepsOnlySpotsReachableAroundOccupiedSquares()
        {
            BoutiqueWithShelf();
            var reachable = new Vector3(1.5f, 0f, 4.5f);
            var onFurniture = new Vector3(3.5f, 0f, 2.5f);
            var behindFurniture = new Vector3(5.5f, 0f, 2.5f);
            var outside = new Vector3(-1f, 0f, 2.5f);
            var finder = new SpotFinder<Vector3>(new Vector3(0.5f, 0f, 0.5f),
                new List<Vector3> { reachable, onFurniture, behindFurniture, outside }, p => p);
            bool completed = false;
            finder.OnComplete += sender => completed = true;
            finder.StartSearch();

            Assert.True(finder.IsDone);
            Assert.True(completed);
            Assert.Equal(new[] { reachable }, finder.ValidSpots);
        }
    
        [Fact]
        public void StaffTaskFailsOnlyWhenNoStaffMemberCanReachTheFurniture()
        {
            BoutiqueWithShelf();
            var executor = new PathfindingTaskExecutor<StaffTask, string>();
            var shelfSpots = new List<Transform> { Spot(2.5f, 1.5f), Spot(2.5f, 4.5f) };
            var onShelfSpots = new List<Transform> { Spot(3.5f, 1.5f) };
            var handled = new List<StaffTask>();
            PathfindingTaskExecutor<StaffTask, string>.OnCompleteDelegate markUnreachable = (task, results) =>
            {
                foreach (var result in results)
                    if (!result.Success) task.MarkUnreachable();
                handled.Add(task);
            };

            var stock = StaffTask.Create(HandleActionType.Stock, 7);
            stock.SetMaxUnreachableCount(2);
            var cleanUp = StaffTask.Create(HandleActionType.CleanUp, 8);
            cleanUp.SetMaxUnreachableCount(2);
            executor.EnqueueTask(stock, new[]
            {
                new PathfindingTask<string>("left", new Vector3(0.5f, 0f, 0.5f), shelfSpots),
                new PathfindingTask<string>("right", new Vector3(5.5f, 0f, 5.5f), shelfSpots),
            }, markUnreachable);
            executor.EnqueueTask(cleanUp, new[]
            {
                new PathfindingTask<string>("left", new Vector3(0.5f, 0f, 0.5f), onShelfSpots),
                new PathfindingTask<string>("right", new Vector3(5.5f, 0f, 5.5f), onShelfSpots),
            }, markUnreachable);

            Assert.Equal(new[] { stock, cleanUp }, handled);
            Assert.False(stock.Failed);
            Assert.True(cleanUp.Failed);
        }
    }
}
