/*
 * Draws yellow editor gizmos for the renderers listed on the attached SolvavoRootComponent. Each
 * renderer's own box is drawn first, and then one box that encloses all of them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class ShowBoundingBox : MonoBehaviour
{

    public ShowBoundingBox()
    {
    }

    private void OnDrawGizmos()
    {

        Gizmos.color = Color.yellow;

        var solvavo = GetComponent<SolvavoRootComponent>();
        if (solvavo != null)
        {
            // Union merges the plain and skinned renderer lists and drops any renderer that
            // appears in both, so none is drawn twice.
            var meshes = solvavo.MeshRenderers.Cast<Renderer>().Union(solvavo.SkinnedMeshRenderers).ToArray();
            if (meshes != null && meshes.Length > 0)
            {
                Bounds bounds = meshes[0].bounds;
                Gizmos.DrawWireCube(meshes[0].bounds.center, meshes[0].bounds.size);

                // The running total starts from the first renderer, so the loop begins at index 1.
                Bounds totalBounds = meshes[0].bounds;
                for (int i = 1; i < meshes.Length; i++)
                {
                    Gizmos.DrawWireCube(meshes[i].bounds.center, meshes[i].bounds.size);
                    totalBounds.Encapsulate(meshes[i].bounds);
                }
                Gizmos.DrawWireCube(totalBounds.center, totalBounds.size);
            }
        }
    }
}
