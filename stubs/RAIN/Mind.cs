// Stand-in for RAIN's minds (RAIN.Minds): RAINMind and BasicMind, which runs its behaviour tree each frame.
using RAIN.Action;
using RAIN.BehaviorTrees;
using RAIN.Core;

namespace RAIN.Minds
{
    [System.Serializable]
    public class RAINMind
    {
        public AI AI { get; internal set; }
        public virtual RAINAction.ActionResult Think() { return RAINAction.ActionResult.NONE; }
    }

    /// <summary>
    /// Runs its own copy of the tree asset, the root once a frame; when the root finishes, the
    /// next frame starts it again, as a tree repeats.
    /// </summary>
    [System.Serializable]
    public class BasicMind : RAINMind
    {
        public BTAsset BehaviorTree;
        BTNode _root;
        BTAsset _rootFrom;

        public override RAINAction.ActionResult Think()
        {
            if (BehaviorTree == null || BehaviorTree.Root == null) return RAINAction.ActionResult.NONE;
            if (_root == null || _rootFrom != BehaviorTree)
            {
                _root = BehaviorTree.Root.CloneTree();
                _rootFrom = BehaviorTree;
            }
            return _root.Run(AI);
        }

        /// <summary>Stops the running tree so the next frame starts from the root.</summary>
        public void ResetBehavior()
        {
            if (_root != null) _root.Abort(AI);
        }
    }
}
