using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// This is an extention method that basically adds extra features to existing behaviours that you can
/// use anywhere in your code basically.
/// </summary>
public static class StructureViewExtensions
{
    /// <summary>
    /// This creates a new trigger collider component in our GameObject
    /// </summary>
    public static BoxCollider CreateFingerCollider(this GameObject gameObject, Vector3 size)
    {
        // The collider sits centred on the object's pivot, and as a trigger it catches finger
        // raycasts without pushing physics bodies around.
        BoxCollider bc = gameObject.AddComponent<BoxCollider>();
        bc.center = new Vector3(0f, 0f, 0f);
        bc.size = size;
        bc.isTrigger = true;

        return bc;
    }


    /// <summary>
    /// This adds the gesture forward events component, or reuses the existing one,
    /// so the finger gestures get sent to the target
    /// </summary>
    public static void AddGestureForwardEvents(this IEnumerable<Collider> fromList, GameObject to, bool canTap = true, bool canDrag = true, bool canLongPress = true, bool canHoldPress = true)
    {
        foreach (Collider collider in fromList)
        {
            collider.AddGestureForwardEvents(to, canTap, canDrag, canLongPress, canHoldPress);
        }
    }

    /// <summary>
    /// Only one GestureForwardEvents is kept per GameObject, so a second call overwrites the target
    /// and all four flags of the first rather than adding to them.
    /// </summary>
    public static void AddGestureForwardEvents(this Component addTo, GameObject to, bool canTap = true, bool canDrag = true, bool canLongPress = true, bool canHoldPress = true)
    {
        var forwardEvents = addTo.gameObject.GetComponent<GestureForwardEvents>();
        if (!forwardEvents)
        {
            forwardEvents = addTo.gameObject.AddComponent<GestureForwardEvents>();
        }
        forwardEvents.target = to;
        forwardEvents.onFingerTap = canTap;
        forwardEvents.onFingerDrag = canDrag;
        forwardEvents.onFingerLongPress = canLongPress;
        forwardEvents.onFingerHoldPress = canHoldPress;

    }

    /// <summary>
    /// This allows you to enable and disable set of colliders in the GameView
    /// </summary>
    public static void SetEnabled(this IEnumerable<Collider> colliders, bool enabled)
    {
        foreach (Collider collider in colliders)
        {
            collider.SetEnabled(enabled);
        }
    }

    public static void SetEnabled(this Collider collider, bool enabled)
    {
        collider.enabled = enabled;
    }



    public static void SetLayer(this IEnumerable<Collider> colliders, int layer)
    {
        foreach (Collider collider in colliders)
        {
            collider.SetLayer(layer);
        }
    }

    public static void SetLayer(this Collider collider, int layer)
    {
        collider.gameObject.layer = layer;
    }



    /// <summary>
    /// This is used to get the pathfinding collider structure that sets the walkable areas
    /// We use linq to reduce the amount of foreach loops
    /// </summary>
    public static IEnumerable<Collider> GetPathFindingColliders(this GameObject gameObject)
    {
        return gameObject.GetComponentsByName<Collider>("Collider");
    }

    public static IEnumerable<Collider> GetPathFindingColliders(this Transform transform)
    {
        return transform.GetComponentsByName<Collider>("Collider");
    }





    /// <summary>
    /// Gets the colliders from the touch objects, we can get all the colliders
    /// and then dump it here to use with the structure view
    /// </summary>
    public static IEnumerable<Collider> GetTouchColliders(this GameObject gameObject)
    {
        return gameObject.GetComponentsByName<Collider>("Touch");
    }

    public static IEnumerable<Collider> GetTouchColliders(this Transform transform)
    {
        return transform.GetComponentsByName<Collider>("Touch");
    }




    /// <summary>
    /// Gets the physical object colliders
    /// </summary>
    public static IEnumerable<Collider> GetPhysicalObjectColliders(this GameObject gameObject)
    {
        return gameObject.GetComponentsByName<Collider>("PhysicalObject");
    }

    public static IEnumerable<Collider> GetPhysicalObjectColliders(this Transform transform)
    {
        return transform.GetComponentsByName<Collider>("PhysicalObject");
    }





    /// <summary>
    /// Gets podium touch colliders
    /// </summary>
    public static IEnumerable<Collider> GetPodiumColliders(this GameObject gameObject)
    {
        return gameObject.GetComponentsByName<Collider>("Podium");
    }

    public static IEnumerable<Collider> GetPodiumColliders(this Transform transform)
    {
        return transform.GetComponentsByName<Collider>("Podium");
    }



    /// <summary>
    /// This is used to avoid changing the material and colour of the blob side mesh because
    /// we made it a child of our structures, so we need to filter it.
    /// </summary>
    public static IEnumerable<MeshRenderer> GetNonBlobRenderers(this GameObject gameObject)
    {
        // Only renderers whose GameObject is named exactly "Blob" are dropped, and the match is
        // case-sensitive, so a renamed blob mesh would get recoloured along with the structure.
        return gameObject.GetComponentsInChildren(typeof(MeshRenderer)).Where(x => x.name != "Blob").Cast<MeshRenderer>();
    }

    public static IEnumerable<MeshRenderer> GetNonBlobRenderers(this Transform transform)
    {
        return transform.GetComponentsInChildren(typeof(MeshRenderer)).Where(x => x.name != "Blob").Cast<MeshRenderer>();
    }


    /// <summary>
    /// This returns all the components with the given name, so we can filter it first, so that
    /// we don't worry about filtering in each scripts
    /// </summary>
    public static IEnumerable<T> GetComponentsByName<T>(this GameObject gameObject, string name) where T : Component
    {
        // Matching is on the exact GameObject name of each component, so renaming a child in the
        // prefab silently removes it from every lookup built on this.
        return gameObject.GetComponentsInChildren(typeof(T)).Where(x => x.name == name).Cast<T>();
    }

    public static IEnumerable<T> GetComponentsByName<T>(this Transform transform, string name) where T : Component
    {
        return transform.GetComponentsInChildren(typeof(T)).Where(x => x.name == name).Cast<T>();
    }


    /// <summary>
    /// This is become we will set and update all the walkability at once because
    /// each new collider will delete our non-walable ones, so we need to do them
    /// all, and then update our FloorView one more time
    /// </summary>
    public static void SetWalkability(this IEnumerable<Collider> colliders, bool isWalkable)
    {
        // Each collider is queued without flushing, and one flush runs at the end; an empty
        // sequence never flushes.
        bool any = false;
        foreach (Collider collider in colliders)
        {
            collider.SetWalkability(isWalkable, false);
            any = true;
        }
        // Nothing is flushed when no pathfinding graph is active, since each collider then
        // returned early without queuing anything.
        if (any && AstarPath.active) AstarPath.active.FlushGraphUpdates();

    }

    /// <summary>
    /// Only walkability inside the collider's world bounds is changed; physics is not rechecked and
    /// penalties are left as they are. With no active AstarPath the call does nothing.
    /// </summary>
    public static void SetWalkability(this Collider collider, bool isWalkable, bool flush = true)
    {
        if (!AstarPath.active) { return; }
        var graphToUpdate = new Pathfinding.GraphUpdateObject();
        graphToUpdate.bounds = collider.bounds;
        // With physics updates off, the flag set here is not undone by a collision check against
        // whatever is standing in those bounds.
        graphToUpdate.updatePhysics = false;
        graphToUpdate.resetPenaltyOnPhysics = false;
        graphToUpdate.modifyWalkability = true;
        graphToUpdate.setWalkability = isWalkable;
        AstarPath.active.UpdateGraphs(graphToUpdate);
        // Pass false when batching several colliders, so the graph is recalculated once instead of
        // once per collider.
        if (flush) AstarPath.active.FlushGraphUpdates();
    }



    /// <summary>
    /// This updates the graph for all the colliders at once, and then
    /// flushes the graph updates one more time
    /// </summary>
    public static void UpdateGraph(this IEnumerable<Collider> colliders)
    {
        bool any = false;
        foreach (Collider collider in colliders)
        {
            collider.UpdateGraph(false);
            any = true;
        }
        if (any && AstarPath.active) AstarPath.active.FlushGraphUpdates();

    }

    /// <summary>
    /// This rechecks the graph nodes around the collider against physics without forcing
    /// walkability.
    /// </summary>
    public static void UpdateGraph(this Collider collider, bool flush = true)
    {
        if (!AstarPath.active) { return; }
        var graphToUpdate = new Pathfinding.GraphUpdateObject();
        graphToUpdate.bounds = collider.bounds;
        // The bounds are grown by 2 units in total (1 on each side per axis), so a 4x4 footprint
        // updates a 6x6 area and the nodes at the edge are rechecked too.
        graphToUpdate.bounds.Expand(2f);
        graphToUpdate.updatePhysics = true;
        graphToUpdate.resetPenaltyOnPhysics = false;
        graphToUpdate.modifyWalkability = false;
        AstarPath.active.UpdateGraphs(graphToUpdate);
        if (flush) AstarPath.active.FlushGraphUpdates();
    }

}
