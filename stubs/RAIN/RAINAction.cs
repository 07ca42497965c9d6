// Stand-in for RAIN's behaviour trees and actions (RAIN.BehaviorTrees, RAIN.Action): BTAsset, BTNode, RAINAction, RAINDecision and their attributes.
using System.Collections.Generic;
using RAIN.Core;

namespace RAIN.BehaviorTrees
{
    /// <summary>
    /// A node of a behaviour tree. Run starts the node when it is not running, executes it once,
    /// and stops it when the result is no longer RUNNING.
    /// </summary>
    /// <summary>
    /// A behaviour tree as the engine keeps it: an asset shared by the agents that run it. Each
    /// mind runs its own copy of the tree.
    /// </summary>
    public class BTAsset : UnityEngine.ScriptableObject
    {
        /// <summary>Stand-in API: the tree's root, which the engine would read from the tree file.</summary>
        public BTNode Root;
    }

    public class BTNode
    {
        bool _running;

        public virtual void Start(AI ai) { }
        public virtual RAIN.Action.RAINAction.ActionResult Execute(AI ai) { return RAIN.Action.RAINAction.ActionResult.SUCCESS; }
        public virtual void Stop(AI ai) { }

        public RAIN.Action.RAINAction.ActionResult Run(AI ai)
        {
            if (!_running)
            {
                _running = true;
                Start(ai);
            }
            var result = Execute(ai);
            if (result != RAIN.Action.RAINAction.ActionResult.RUNNING)
            {
                _running = false;
                Stop(ai);
            }
            return result;
        }

        /// <summary>A copy of the node (and of its children) for one agent to run.</summary>
        internal virtual BTNode CloneTree()
        {
            var copy = (BTNode)MemberwiseClone();
            copy._running = false;
            return copy;
        }

        /// <summary>Stops the node if it is still running (a parent ended first, or the mind was reset).</summary>
        public void Abort(AI ai)
        {
            if (!_running) return;
            _running = false;
            Stop(ai);
        }
    }
}

namespace RAIN.Action
{
    using RAIN.BehaviorTrees;

    public class RAINAction : BTNode
    {
        public enum ActionResult { NONE, RUNNING, SUCCESS, FAILURE }

        /// <summary>The name the tree gives the node.</summary>
        public string ActionName { get; set; }
    }

    /// <summary>An action with children; Stop also stops any child still running.</summary>
    public class RAINDecision : RAINAction
    {
        protected List<BTNode> _children = new List<BTNode>();

        /// <summary>Stand-in API: builds the tree that the engine's tree asset would hold.</summary>
        public RAINDecision AddChild(BTNode child)
        {
            _children.Add(child);
            return this;
        }

        public override void Stop(AI ai)
        {
            foreach (BTNode child in _children) child.Abort(ai);
        }

        internal override BTNode CloneTree()
        {
            var copy = (RAINDecision)base.CloneTree();
            copy._children = _children.ConvertAll(c => c.CloneTree());
            return copy;
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class RAINActionAttribute : System.Attribute
    {
        public RAINActionAttribute() { }
        public RAINActionAttribute(string actionName) { ActionName = actionName; }
        public string ActionName { get; private set; }
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class RAINDecisionAttribute : System.Attribute
    {
        public RAINDecisionAttribute() { }
        public RAINDecisionAttribute(string decisionName) { DecisionName = decisionName; }
        public string DecisionName { get; private set; }
    }
}
