using Pathfinding;
using UnityEngine;

/// <summary>
/// Tracks progress along a Seeker path, starting from the parent transform's position, and exposes
/// the current waypoint as TargetPoint. It moves nothing itself.
/// </summary>
public class AstarAI : MonoBehaviour
{
    public Vector3 TargetPosition;
    public Vector3 TargetPoint { get { return lastTargetPoint; } }
    private Vector3 lastTargetPoint;

    private Seeker seeker;

    /** The calculated path */
    public Path path;

    /** Distance at which a waypoint counts as reached */
    public float nextWaypointDistance = 0.1f;

    /** The waypoint we are currently moving towards */
    private int currentWaypointIndex = 0;

    public float repathRate = 0.5f;
    /// <summary>
    /// Starting far in the past makes the first Update request a path immediately. Reset restores
    /// this.
    /// </summary>
    private float lastRepath = -9999;

    private Transform tr;

    private void Awake()
    {
        seeker = GetComponent<Seeker>();

        //Cache some variables.
        // We want to move the transform parent, which is the actual representation of the agent,
        // and not this GameObject.
        tr = transform.parent;
    }

    public void Reset()
    {
        lastRepath = -9999;
        currentWaypointIndex = 0;
        lastTargetPoint = Vector3.zero;
        TargetPosition = Vector3.zero;
    }

    public void Start()
    {
    }

    public void OnPathComplete(Path p)
    {
        // The path is claimed before the error check so both branches can release it. The held
        // path is released only when a valid replacement arrives.
        p.Claim(this);
        if (!p.error)
        {
            if (path != null)
            {
                path.Release(this, false);
            }
            path = p;

            //Reset the waypoint counter
            currentWaypointIndex = 0;
        }
        else
        {
            p.Release(this, false);
            Debug.Log("Oh no, the target was not reachable: " + p.errorLog);
        }
    }

    // This update is called every frame
    public void Update()
    {
        if (Time.time - lastRepath > repathRate && seeker.IsDone())
        {
            // Pushing lastRepath half a rate into the future spaces requests 1.5 × repathRate
            // apart: 0.75 s with the default 0.5. IsDone keeps requests from overlapping.
            lastRepath = Time.time + repathRate * 0.5f;
            seeker.StartPath(tr.position, TargetPosition, OnPathComplete);
        }

        if (path == null || path.vectorPath == null || path.vectorPath.Count == 0)
            return;

        Vector3 currentPosition = tr.position;

        //In the situation where we only have a path with one point,
        //insert this object's position to make an effective two point path.
        if (path.vectorPath.Count == 1)
        {
            path.vectorPath.Insert(0, currentPosition);
        }

        //If we've gone past the end of the path, stay on the last point.
        if (currentWaypointIndex >= path.vectorPath.Count)
        {
            currentWaypointIndex = path.vectorPath.Count - 1;
        }

        //If we're at our second point (or trying to get to our first), move there.
        if (currentWaypointIndex <= 1)
        {
            // Index 0 is the start of the path, so the current target is always index 1 or later.
            currentWaypointIndex = 1;
        }

        lastTargetPoint = path.vectorPath[currentWaypointIndex];

        //If reached the current waypoint overshoot,
        //increment waypoint index and return (wait to get more input).
        if ((tr.position - path.vectorPath[currentWaypointIndex]).sqrMagnitude < nextWaypointDistance * nextWaypointDistance)
        {
            // The index may now equal Count. The clamp above corrects it next frame, before it is
            // read.
            currentWaypointIndex++;
            return;
        }

        //Skip waypoints that are already within reach on the XZ plane.
        while (true)
        {
            // The last waypoint is never skipped, so the agent always ends on the path's final
            // point.
            if (currentWaypointIndex < path.vectorPath.Count - 1)
            {
                float sqrDist = XZSqrMagnitude(path.vectorPath[currentWaypointIndex], currentPosition);
                if (sqrDist < nextWaypointDistance * nextWaypointDistance)
                {
                    ++currentWaypointIndex;
                    continue;
                }
            }
            break;
        }
    }

    /// <summary>
    /// Height is ignored, so waypoints above or below still count as reached.
    /// </summary>
    protected float XZSqrMagnitude(Vector3 a, Vector3 b)
    {
        float dx = b.x - a.x;
        float dz = b.z - a.z;
        return dx * dx + dz * dz;
    }

    public override string ToString()
    {
        return string.Format("[AstarAI: TargetPoint={0}, TargetPosition={1}, enabled={2}, currentWaypoint={3}, path={4}]", TargetPoint, TargetPosition, base.enabled, currentWaypointIndex, path != null ? path.DebugString(PathLog.Heavy) : "null");
    }
}
