// Stand-in for RAIN's minds (RAIN.Minds): RAINMind and BasicMind, which runs its behaviour tree each frame.
using RAIN.Action;
using RAIN.BehaviorTrees;
using RAIN.Core;

namespace RAIN.Minds
{
    public abstract class RAINMind
    {
        public AI AI { get; internal set; }
        public abstract RAINAction.ActionResult Think();
    }

    /// <summary>
    /// Runs the root of its tree once a frame; when the root finishes, the next frame starts it
    /// again, as a tree asset repeats.
    /// </summary>
    public class BasicMind : RAINMind
    {
        /// <summary>Stand-in API: the tree's root node, which the engine would load from the tree asset.</summary>
        public BTNode BehaviorRoot;

        public override RAINAction.ActionResult Think()
        {
            if (BehaviorRoot == null) return RAINAction.ActionResult.NONE;
            return BehaviorRoot.Run(AI);
        }

        /// <summary>Stops the running tree so the next frame starts from the root.</summary>
        public void ResetBehavior()
        {
            if (BehaviorRoot != null) BehaviorRoot.Abort(AI);
        }
    }
}
