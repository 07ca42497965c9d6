/*
 * Holds one search request: the requester, the start point, and the candidate destination
 * transforms that the executor passes to a spot finder as one search.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathfindingTask<TPathOriginator> {

    public PathfindingTask(TPathOriginator pathOriginator, Vector3 origin, IList<Transform> destinations) {
        PathOriginator = pathOriginator;
        Origin = origin;
        Destinations = destinations;
    }

    public TPathOriginator PathOriginator { get; private set; }

    public Vector3 Origin { get; private set; }

    public IList<Transform> Destinations { get; private set; }

}
