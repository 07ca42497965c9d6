using System.Collections.Generic;
using DG.Tweening;
using PathologicalGames;
using Pathfinding;
using RAIN.Action;
using RAIN.BehaviorTrees;
using RAIN.Core;
using RAIN.Minds;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class AddonsTests
    {
        class RecordingAction : RAINAction
        {
            public readonly List<string> Log = new List<string>();
            int _left;
            public override void Start(AI ai) { _left = 2; Log.Add("Start"); }
            public override ActionResult Execute(AI ai) { Log.Add("Execute"); return _left-- > 0 ? ActionResult.RUNNING : ActionResult.SUCCESS; }
            public override void Stop(AI ai) { Log.Add("Stop"); }
        }

        [Fact]
        public void TweenSequenceReachesEndValuesInOrderAndCallsBackOnce()
        {
            EngineHost.Reset();
            var box = new GameObject("box").transform;
            var log = new List<string>();
            int completed = 0;
            DOTween.Sequence()
                .Append(box.DOLocalMove(new Vector3(1f, 0f, 0f), 0.5f).SetEase(Ease.Linear))
                .AppendCallback(() => log.Add("moved " + box.localPosition.x + " scale " + box.localScale.x))
                .Append(box.DOScale(2f, 0.5f))
                .AppendCallback(() => log.Add("scaled " + box.localScale.x))
                .OnComplete(() => completed++);
            EngineHost.RunFrames(5, 0.05f);
            Assert.Equal(0.5f, box.localPosition.x, 3);
            EngineHost.RunFrames(40, 0.05f);
            Assert.Equal(new[] { "moved 1 scale 1", "scaled 2" }, log);
            Assert.Equal(1, completed);
            Assert.Equal(new Vector3(1f, 0f, 0f), box.localPosition);
            Assert.Equal(new Vector3(2f, 2f, 2f), box.localScale);
            Assert.False(DOTween.IsTweening(box));
        }

        [Fact]
        public void RainActionRunsStartExecuteStopInOrderFromTheMind()
        {
            EngineHost.Reset();
            var body = new GameObject("customer");
            var rig = new GameObject("AI").AddComponent<AIRig>();
            rig.transform.SetParent(body.transform, false);
            var action = new RecordingAction();
            var tree = ScriptableObject.CreateInstance<BTAsset>();
            tree.Root = action;     // the mind runs its own copy, which writes to the same log
            rig.AI.Body = body;
            ((BasicMind)rig.AI.Mind).BehaviorTree = tree;
            EngineHost.RunFrames(3, 0.1f);
            Assert.Equal(new[] { "Start", "Execute", "Execute", "Execute", "Stop" }, action.Log);
            // The tree starts again on the next frame; a reset stops the running action.
            action.Log.Clear();
            EngineHost.RunFrame(0.1f);
            ((BasicMind)rig.AI.Mind).ResetBehavior();
            Assert.Equal(new[] { "Start", "Execute", "Stop" }, action.Log);
            rig.AI.IsActive = false;
            action.Log.Clear();
            EngineHost.RunFrames(2, 0.1f);
            Assert.Empty(action.Log);
        }

        [Fact]
        public void GridPathGoesAroundAWall()
        {
            EngineHost.Reset();
            var astar = new GameObject("A*").AddComponent<AstarPath>();
            astar.astarData.Awake();
            var graph = astar.astarData.gridGraph;
            graph.Width = graph.Depth = 5;
            graph.center = new Vector3(2.5f, 0f, 2.5f);
            graph.UpdateSizeFromWidthDepth();
            astar.Scan();
            // A wall on x 2..3, z 0..4, as a furniture's colliders mark it.
            astar.UpdateGraphs(new GraphUpdateObject { bounds = new Bounds(new Vector3(2.5f, 0f, 2f), new Vector3(0.9f, 1f, 3.9f)), updatePhysics = false, modifyWalkability = true, setWalkability = false });
            astar.FlushGraphUpdates();
            Path found = null;
            new GameObject("walker").AddComponent<Seeker>().StartPath(new Vector3(0.5f, 0f, 0.5f), new Vector3(4.5f, 0f, 0.5f), p => found = p);
            Assert.False(found.error);
            Assert.Equal(new Vector3(4.5f, 0f, 0.5f), found.vectorPath[found.vectorPath.Count - 1]);
            Assert.Contains(found.vectorPath, v => v.z > 4f);
            Assert.DoesNotContain(found.vectorPath, v => v.x > 2f && v.x < 3f && v.z < 4f);
            for (int x = 0; x < 5; x++) astar.GetNearest(new Vector3(x + 0.5f, 0f, 2.5f)).node.Walkable = false;
            Path blocked = null;
            Object.FindObjectOfType<Seeker>().StartPath(new Vector3(0.5f, 0f, 0.5f), new Vector3(4.5f, 0f, 4.5f), p => blocked = p);
            Assert.True(blocked.error);
        }

        [Fact]
        public void SpawnPoolReusesADespawnedObject()
        {
            EngineHost.Reset();
            var pool = new GameObject("SpawnPool (Character)").AddComponent<SpawnPool>();
            var prefab = new GameObject("CharacterComponent");
            pool.CreatePrefabPool(new PrefabPool(prefab.transform));
            var elsewhere = new GameObject("scene").transform;
            Assert.Same(pool, PoolManager.Pools["SpawnPool (Character)"]);
            Transform first = pool.Spawn("CharacterComponent");
            first.SetParent(elsewhere, false);
            pool.Despawn(first, pool.transform);
            Assert.False(first.gameObject.activeSelf);
            Assert.Same(pool.transform, first.parent);
            Transform again = pool.Spawn("CharacterComponent");
            Transform second = pool.Spawn("CharacterComponent");
            Assert.Same(first, again);
            Assert.True(again.gameObject.activeSelf);
            Assert.NotSame(first, second);
        }
    }
}
