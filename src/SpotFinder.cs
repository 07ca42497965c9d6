using Pathfinding;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Determines which of a set of spots can be reached by pathfinding from a given position
/// </summary>
/// <typeparam name="T">The type of spots managed by the instance</typeparam>
public class SpotFinder<T>
{
	/// <summary>
	/// A method that returns the position of the specified spot in world-space
	/// </summary>
	/// <param name="t">A spot</param>
	public delegate Vector3 GetPositionDelegate(T t);
	public delegate void OnCompleteDelegate(SpotFinder<T> sender);

	public event OnCompleteDelegate OnComplete;

	MultiTargetPath multiTargetPath;
	int spotCount;
	int completed;
	GetPositionDelegate getPosition;
	bool reentranceCheck;

	public SpotFinder(Vector3 position, IList<T> spots, GetPositionDelegate getPosition)
	{
		// Counts every spot, including ones rejected in Setup, so IsDone and the completion check
		// compare against the full list.
		this.spotCount = spots.Count;
		this.getPosition = getPosition;
		this.ValidSpots = new List<T>();
		Setup(position, spots);
	}

	/// <summary>
	/// Returns true if all spot paths have been calculated
	/// </summary>
	public bool IsDone
	{
		get
		{
			return completed == spotCount;
		}
	}

    /// <summary>
    /// Returns the valid spots after the search is complete
    /// </summary>
	public IList<T> ValidSpots { get; private set; }

    private void Setup(Vector3 position, IList<T> spots)
	{
        var targetList = new List<Vector3>();
        var callbackList = new List<OnPathDelegate>();

        // there's no sensible way to get the path between 2 arbitrary points in 3-space, so a multi target
        // path is used and each spot is checked against the node it ends on

        for (int i = 0; i < spotCount; i++)
        {
            var spot = spots[i];
            Vector3 spotPosition = getPosition(spot);

            var nearest = AstarPath.active.GetNearest(spotPosition).node;
            Int3 intSpotPosition = (Int3)spotPosition;

            // A spot is rejected without a path when it has a negative x or z, when its nearest
            // node is unwalkable, or when it lies more than 400 Int3 units from that node on x or
            // z. A rejected spot counts as completed at once.
            if (spotPosition.x < 0 || spotPosition.z < 0 || !nearest.Walkable
                || intSpotPosition.x > nearest.position.x + 400
                || intSpotPosition.x < nearest.position.x - 400
                || intSpotPosition.z > nearest.position.z + 400
                || intSpotPosition.z < nearest.position.z - 400)
            {
                completed++;
            }
            else
            {
                targetList.Add(spotPosition);
                callbackList.Add(path => OnPathComplete(path, spot));
            }
        }

        // When every spot is rejected, multiTargetPath stays null and StartSearch raises
        // OnComplete directly.
        if (targetList.Count > 0)
        {
            multiTargetPath = MultiTargetPath.Construct(position, targetList.ToArray(), callbackList.ToArray(), null);
        }
	}

    /// <summary>
    /// Starts the search if the search hasn't already started
    /// </summary>
    public void StartSearch()
    {
        // A second call is logged and ignored, so the path is never queued twice and OnComplete is
        // never raised twice.
        if (reentranceCheck)
        {
            Debug.LogException(new InvalidOperationException("StartSearch called more than once"));
            return;
        }
        reentranceCheck = true;

		if (multiTargetPath != null)
		{	
			AstarPath.StartPath(multiTargetPath, false);
		}
		else
		{
			// no valid targets, just raise complete
			RaiseOnComplete();
		}
    }

    /// <summary>
    /// Raises the OnComplete event
    /// </summary>
	private void RaiseOnComplete()
	{
        // cleanup...
        multiTargetPath = null;
	    // After this, OnPathComplete cannot call getPosition, so completion must come only after
	    // the last callback.
	    getPosition = null;

		OnCompleteDelegate handler = OnComplete;
		if (handler != null)
		{
			handler(this);
		}
	}

    /// <summary>
    /// This method is called when a spot's path has been calculated
    /// </summary>
	void OnPathComplete(Path path, T spot)
	{
		// A null spot still returns before the completion count is increased.
		if (spot == null) { return; }

        ABPath abPath = (ABPath) path;

		// stop testing invalid spots
        if (!abPath.error)
		{
		    try
		    {
		        GraphNode node = abPath.endNode;
		        Int3 intSpotPosition = (Int3) getPosition(spot);
		        // The path may end on the nearest reachable node instead of the spot. This applies
		        // the same 400-unit window as Setup so that spots far from that node are rejected.
		        if (node.Walkable
		            && intSpotPosition.x <= node.position.x + 400
		            && intSpotPosition.x >= node.position.x - 400
		            && intSpotPosition.z <= node.position.z + 400
		            && intSpotPosition.z >= node.position.z - 400)
		        {
		            ValidSpots.Add(spot);
		        }
		    }
		    catch (Exception e)
		    {
                // Exceptions are logged rather than thrown, so the counter below still advances
                // and OnComplete can still be raised.
                Debug.LogException(e);
		    }
		}

		completed += 1;

		// check to see if the spot finder is done
        if (completed == spotCount)
        {
            RaiseOnComplete();
        }
	}
}
