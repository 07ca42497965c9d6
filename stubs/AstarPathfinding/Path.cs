// Stand-in for the A* Pathfinding Project's paths and Seeker (Pathfinding): Path, ABPath, MultiTargetPath, PathLog, Seeker.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Pathfinding
{
    public enum PathLog { None, Normal, Heavy }

    public abstract class Path
    {
        public bool error;
        public string errorLog = string.Empty;
        public List<Vector3> vectorPath = new List<Vector3>();
        internal List<GraphNode> path = new List<GraphNode>();
        internal OnPathDelegate callback;
        readonly List<object> _claimed = new List<object>();

        internal abstract void Calculate(GridGraph graph);

        /// <summary>Marks the path as in use by o (kept for pooling; the stand-in does not pool).</summary>
        public void Claim(object o) { _claimed.Add(o); }

        public void Release(object o, bool silent = false) { _claimed.Remove(o); }

        public string DebugString(PathLog logMode)
        {
            if (logMode == PathLog.None) return string.Empty;
            var sb = new StringBuilder();
            sb.Append(error ? "Path Failed: " + errorLog : "Path Completed");
            sb.Append(" Path Length: ").Append(vectorPath.Count);
            if (logMode == PathLog.Heavy)
                foreach (Vector3 v in vectorPath) sb.Append(' ').Append(v);
            return sb.ToString();
        }

        protected void Fail(string message)
        {
            error = true;
            errorLog = message;
            vectorPath = new List<Vector3>();
            path = new List<GraphNode>();
        }
    }

    /// <summary>A path from startPoint to endPoint; ends on the walkable node nearest endPoint.</summary>
    public class ABPath : Path
    {
        public Vector3 startPoint, endPoint;
        public GraphNode startNode, endNode;

        internal static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null)
        {
            return new ABPath { startPoint = start, endPoint = end, callback = callback };
        }

        internal override void Calculate(GridGraph graph)
        {
            Search(graph, endPoint);
            if (callback != null) callback(this);
        }

        protected void Search(GridGraph graph, Vector3 target)
        {
            error = false;
            errorLog = string.Empty;
            endPoint = target;
            var start = graph.NearestNode(startPoint, true);
            var end = graph.NearestNode(target, true);
            startNode = start;
            endNode = end;
            if (start == null || end == null) { Fail("No walkable node near the start or the end"); return; }
            var nodes = graph.Search(start, end);
            if (nodes == null) { Fail("Path could not be found: no way from the start node to the end node"); return; }
            path = nodes;
            vectorPath = nodes.ConvertAll(n => ((GridNode)n).Center);
            vectorPath[0] = startPoint;
            if (graph.NearestNode(target, false) == end) vectorPath[vectorPath.Count - 1] = target;
        }
    }

    /// <summary>
    /// Paths from one start to several targets. For each target, the path holds that target's
    /// result while the target's callback runs; the last callback is called at the end.
    /// </summary>
    public class MultiTargetPath : ABPath
    {
        internal Vector3[] targetPoints;
        internal OnPathDelegate[] callbacks;

        public static MultiTargetPath Construct(Vector3 start, Vector3[] targets, OnPathDelegate[] callbackDelegates, OnPathDelegate callback = null)
        {
            return new MultiTargetPath { startPoint = start, targetPoints = targets, callbacks = callbackDelegates, callback = callback };
        }

        internal override void Calculate(GridGraph graph)
        {
            for (int i = 0; i < targetPoints.Length; i++)
            {
                Search(graph, targetPoints[i]);
                if (callbacks != null && i < callbacks.Length && callbacks[i] != null) callbacks[i](this);
            }
            if (callback != null) callback(this);
        }
    }
}

/// <summary>The component that asks the scene's AstarPath for paths for its object.</summary>
public class Seeker : MonoBehaviour
{
    Pathfinding.Path _current;
    bool _busy;

    /// <summary>True when no path of this seeker is being computed.</summary>
    public bool IsDone() { return !_busy; }

    public Pathfinding.Path StartPath(Vector3 start, Vector3 end, Pathfinding.OnPathDelegate callback = null)
    {
        var p = Pathfinding.ABPath.Construct(start, end, callback);
        _current = p;
        _busy = true;
        try { AstarPath.StartPath(p); }
        finally { _busy = false; }
        return p;
    }
}
