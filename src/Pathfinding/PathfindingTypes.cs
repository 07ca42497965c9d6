/*
 * Pathfinding enums and delegates: collider shapes, graph debug views, node callbacks, and the
 * thread on which graph updates run.
 */
namespace Pathfinding
{
    public enum ColliderType
    {
        Sphere,
        Capsule,
        Ray,
    }

    public enum GraphDebugMode
    {
        Areas,
        G,
        H,
        F,
        Penalty,
        Connections,
        Tags,
    }

    public delegate void GraphNodeDelegate(GraphNode node);

    /// <summary>
    /// Returns a bool, unlike GraphNodeDelegate, so the caller can act on each node's result.
    /// </summary>
    public delegate bool GraphNodeDelegateCancelable(GraphNode node);

    public enum GraphUpdateThreading
    {
        UnityThread,
        SeparateThread,
        SeparateAndUnityInit,
    }
}
