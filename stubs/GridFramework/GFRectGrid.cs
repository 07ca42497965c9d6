// Stand-in for Grid Framework's rectangular grid GFRectGrid and BoolVector3 (GridFramework.Vectors): grid and world coordinate math.
using GridFramework.Vectors;
using UnityEngine;

/// <summary>
/// A rectangular grid whose origin is the object's position and whose cells are spacing wide;
/// grid coordinates count cells from the origin along the world axes.
/// </summary>
public class GFRectGrid : MonoBehaviour
{
    public Vector3 spacing = Vector3.one;
    public Vector3 renderFrom = Vector3.zero;
    public Vector3 renderTo = new Vector3(3f, 3f, 3f);

    Vector3 Origin { get { return transform.position; } }

    internal Vector3 WorldToGrid(Vector3 world)
    {
        Vector3 d = world - Origin;
        return new Vector3(d.x / spacing.x, d.y / spacing.y, d.z / spacing.z);
    }

    internal Vector3 GridToWorld(Vector3 grid)
    {
        return Origin + new Vector3(grid.x * spacing.x, grid.y * spacing.y, grid.z * spacing.z);
    }

    /// <summary>Grid coordinates of the centre of the box holding the point (each axis k + 0.5).</summary>
    public Vector3 NearestBoxG(Vector3 world)
    {
        Vector3 g = WorldToGrid(world);
        return new Vector3(Mathf.Floor(g.x) + 0.5f, Mathf.Floor(g.y) + 0.5f, Mathf.Floor(g.z) + 0.5f);
    }

    /// <summary>
    /// Snaps a position so an object of the given size fills whole cells: on an axis where the size
    /// is an odd number of cells the position goes to a box centre, where it is even to a grid line.
    /// Ignored axes keep their value.
    /// </summary>
    public Vector3 AlignVector3(Vector3 position, Vector3 scale, BoolVector3 ignoreAxis)
    {
        Vector3 g = WorldToGrid(position);
        for (int i = 0; i < 3; i++)
        {
            if (ignoreAxis[i]) continue;
            int cells = Mathf.Max(1, Mathf.RoundToInt(scale[i] / spacing[i]));
            g[i] = cells % 2 == 0 ? Mathf.Round(g[i]) : Mathf.Floor(g[i]) + 0.5f;
        }
        Vector3 aligned = GridToWorld(g);
        for (int i = 0; i < 3; i++)
            if (ignoreAxis[i]) aligned[i] = position[i];
        return aligned;
    }

    /// <summary>
    /// End points of the grid lines between two grid points (pairs: start, end), for a line
    /// drawer; axes where from and to are equal get no lines of their own.
    /// </summary>
    public Vector3[] GetVectrosityPoints(Vector3 from, Vector3 to)
    {
        var points = new System.Collections.Generic.List<Vector3>();
        for (int axis = 0; axis < 3; axis++)
        {
            if (Mathf.Approximately(from[axis], to[axis])) continue;
            int a = (axis + 1) % 3, b = (axis + 2) % 3;
            for (float u = Mathf.Ceil(Mathf.Min(from[a], to[a])); u <= Mathf.Max(from[a], to[a]); u++)
                for (float v = Mathf.Ceil(Mathf.Min(from[b], to[b])); v <= Mathf.Max(from[b], to[b]); v++)
                {
                    Vector3 s = Vector3.zero, e = Vector3.zero;
                    s[axis] = from[axis]; e[axis] = to[axis];
                    s[a] = u; e[a] = u;
                    s[b] = v; e[b] = v;
                    points.Add(GridToWorld(s));
                    points.Add(GridToWorld(e));
                }
        }
        return points.ToArray();
    }
}

namespace GridFramework.Vectors
{
    /// <summary>Three flags, one for each axis.</summary>
    public struct BoolVector3
    {
        public bool x, y, z;

        public BoolVector3(bool x, bool y, bool z) { this.x = x; this.y = y; this.z = z; }

        public bool this[int index] { get { return index == 0 ? x : index == 1 ? y : z; } }
    }
}
