/*
 * Binds a SkinnedMeshRenderer's bones by name to transforms held in SolvavoRootComponent bone maps
 * and pushes them to the renderer; boneNames, bones and bonePoses are parallel arrays.
 * Context-menu tools edit the renderer's mesh or rotate bones toward stored poses. With DoBake
 * set, LateUpdate bakes the skinned pose every frame, subdivides and smooths it through
 * MeshHelper, and shows it through a MeshFilter and MeshRenderer on the same object.
 */
using EvdaFen.Solvavo;
using System.Collections.Generic;
using UnityEngine;
using EvdaFen;
using System.Linq;

public class SkinBindComponent : MonoBehaviour
{
    #region Inspector Variables

    /// <summary>
    ///   <para>The name of the bones referenced by THIS skin mesh renderer.</para>
    /// </summary>
    public string[] boneNames;

    /// <summary>
    /// SetPose reads this at the same index as boneNames, so it needs at least that many entries.
    /// </summary>
    public Matrix4x4[] bonePoses;

    /// <summary>
    ///   <para>The bones used to skin the mesh.</para>
    /// </summary>
    public Transform[] bones;
    public Vector3[] ref_vertices;
    public Vector3[] ref_normals;
    public float SmoothingAngle = 90f;
    public int SubDivideLevel = 5;

    public bool DoBake = false;
    public bool Laplacian = false;
    /// <summary>
    /// Mesh shown by the previous bake. It is destroyed when the next bake replaces it, so
    /// per-frame meshes do not pile up.
    /// </summary>
    private Mesh lastBakedMesh;

    #endregion

    #region Public Methods

    /// <summary>
    /// Unity's bool conversion treats null and destroyed transforms as false, so bones [A, null, B]
    /// gives [1]. A null array gives an empty result.
    /// </summary>
    public int[] GetUnappliedBones()
    {
        // enumarate bone that has not been applied to the renderer
        return bones == null
                ? new int[0]
                : bones.Select((x, index) => x ? -1 : index).Where(index => index >= 0).ToArray();
    }


    /// <summary>
    /// If the length differs from boneNames, bones is replaced by an empty array, dropping every
    /// existing binding. Only empty slots are searched, and the search goes through all sources
    /// without stopping, so a later root holding the same name overwrites an earlier match. The
    /// renderer is updated only when something changed.
    /// </summary>
    public void ApplySkinBind(IEnumerable<SolvavoRootComponent> boneSources)
    {
        bool dirty = false;
        var count = (boneNames == null) ? 0 : boneNames.Length;
        if (bones == null || bones.Length != count)
        {
            bones = new Transform[count];
            dirty = true;
        }

        for (int i = 0; i < bones.Length; ++i)
        {
            if (bones[i])
                continue;
            foreach (var root in boneSources)
            {
                Transform bone;
                if (root.Bones.TryGetValue(boneNames[i], out bone))
                {
                    bones[i] = bone;
                    dirty = true;
                }
            }
        }


        if (dirty)
            UpdateSkinMeshRenderer();
    }


    /// <summary>
    /// Forces four-bone skinning. Without a SkinnedMeshRenderer on this object, it only logs an
    /// error.
    /// </summary>
    [ContextMenu("Update Skin Mesh Renderer")]
    public void UpdateSkinMeshRenderer()
    {
        SkinnedMeshRenderer smr = this.GetComponent<SkinnedMeshRenderer>();
        if (smr)
        {
            smr.bones = this.bones;
            smr.quality = SkinQuality.Bone4; //을 aplly시에 넣어주어 4bone skinning 적용하기
        }
        else
            EvdaFenDebugTrace.TaggedError(GetType().Name, "Unable to apply: Cannot find the skinned mesh renderer!!!!");
    }

    /// <summary>
    /// Clears every binding, reusing the array when its length already matches boneNames, and
    /// always pushes the empty bindings to the renderer.
    /// </summary>
    public void ResetSkinBind()
    {
        var count = (boneNames == null) ? 0 : boneNames.Length;
        if (bones == null || bones.Length != count)
        {
            bones = new Transform[count];
        }
        else
        {
            for (int i = 0; i < bones.Length; ++i)
            {
                bones[i] = null;
            }
        }

        UpdateSkinMeshRenderer();
    }


    [ContextMenu("Save Vertices And Normals")]
    public void SaveVerticesAndNormals()
    {
        SkinnedMeshRenderer smr = this.GetComponent<SkinnedMeshRenderer>();
        if (smr)
        {
            Mesh mesh = smr.sharedMesh;
            Vector3[] vertices = mesh.vertices;
            Vector3[] normals = mesh.normals;
        }
    }

    /// <summary>
    /// Pushes each vertex 0.005 units along its normal in the shared mesh asset, so repeated calls
    /// accumulate. Normals are not recomputed, so Make Thin undoes this up to float rounding. It
    /// expects one normal per vertex.
    /// </summary>
    [ContextMenu("Make Fat")]
    public void MakeFatMesh()
    {
        SkinnedMeshRenderer smr = this.GetComponent<SkinnedMeshRenderer>();
        if (smr)
        {
            Mesh mesh = smr.sharedMesh;
            Vector3[] vertices = mesh.vertices;
            Vector3[] normals = mesh.normals;

            for (int i = 0; i < vertices.Length; ++i)
            {
                vertices[i] = vertices[i] + 0.005f * normals[i];
            }

            mesh.vertices = vertices;
        }
    }


    [ContextMenu("Make Thin")]
    public void MakeThinMesh()
    {
        SkinnedMeshRenderer smr = this.GetComponent<SkinnedMeshRenderer>();
        if (smr)
        {
            Mesh mesh = smr.sharedMesh;
            Vector3[] vertices = mesh.vertices;
            Vector3[] normals = mesh.normals;

            for (int i = 0; i < vertices.Length; ++i)
            {
                vertices[i] = vertices[i] - 0.005f * normals[i];
            }

            mesh.vertices = vertices;
        }
    }


    /// <summary>
    /// Sets only rotation: it inverts the parent's world matrix and the stored pose, multiplies
    /// them, and reads the rotation from the product. Position and scale stay as they are. Unbound
    /// slots are skipped, and a bound bone needs a parent.
    /// </summary>
    [ContextMenu("Set Pose")]
    public void SetPose()
    {
        SkinnedMeshRenderer smr = this.GetComponent<SkinnedMeshRenderer>();
        if (smr && this.bones != null)
        {
            Mesh mesh = smr.sharedMesh;

            for (int i = 0; i < boneNames.Length; ++i)
            {
                var n = boneNames[i];
                var pose = bonePoses[i];
                var b = bones[i];

                if (b)
                {
                    var t = b.parent;
                    var matParentTransform = t.localToWorldMatrix;

                    var matCurrentTransform = Matrix4x4.TRS(b.localPosition, b.localRotation, b.localScale);
                    var mat_to_be_worldspace = matParentTransform.inverse * pose.inverse;

                    var euler_angles = QuaternionFromMatrix(mat_to_be_worldspace);

                    b.localRotation = euler_angles;
                }
            }
        }
    }


    //LookRotation의 입장에서는 단위벡터라는 가정이 있기 때문에, NAN이 튀어나올 수 있다.     

    private Quaternion QuaternionFromMatrix(Matrix4x4 m)
    {
        // Uses column 2 as forward and column 1 as up, ignoring column 0 and the translation.
        return Quaternion.LookRotation(m.GetColumn(2), m.GetColumn(1));
    }


    private Vector3 PosFromMatrix(Matrix4x4 m)
    {
        // Column 3 holds the translation; the implicit Vector4-to-Vector3 conversion drops w.
        return m.GetColumn(3);
    }


    /// <summary>
    /// LateUpdate runs after animation, so BakeMesh captures this frame's pose. Normals are
    /// recomputed after the mesh is assigned; the filter still sees them because it holds the same
    /// mesh reference. Only the first shared material is copied.
    /// </summary>
    public void LateUpdate()
    {
        if (DoBake)
        {
            SkinnedMeshRenderer smr = this.GetComponent<SkinnedMeshRenderer>();

            Mesh bakedMesh = smr ? new Mesh() : null;

            if (smr)
            {
                smr.BakeMesh(bakedMesh);

                Mesh newMesh = MeshHelper.DuplicateMesh(bakedMesh);
                MeshHelper.Subdivide(newMesh, SubDivideLevel);
                // The raw bake is only needed to make the duplicate, so it is destroyed right
                // away.
                Destroy(bakedMesh);


                bakedMesh = newMesh;

                int t = 1;
                for (int i = 0; i < t; ++i)
                {
                    // newMesh and bakedMesh are the same object here, so hcFilter receives the
                    // subdivided vertices as both its first and second argument.
                    if (Laplacian)
                        bakedMesh.vertices = MeshHelper.laplacianFilter(bakedMesh.vertices, bakedMesh.triangles);
                    else
                        bakedMesh.vertices = MeshHelper.hcFilter(
                            newMesh.vertices,
                            bakedMesh.vertices,
                            bakedMesh.triangles);
                }

                MeshFilter filter = GetComponent<MeshFilter>();
                if (!filter)
                {
                    filter = gameObject.AddComponent<MeshFilter>();
                }

                if (lastBakedMesh)
                    Destroy(lastBakedMesh);
                lastBakedMesh = bakedMesh;
                filter.sharedMesh = bakedMesh;


                MeshRenderer renderer = GetComponent<MeshRenderer>();
                if (!renderer)
                {
                    renderer = gameObject.AddComponent<MeshRenderer>();
                }

                renderer.sharedMaterial = smr.sharedMaterial;


                MeshHelper.RecalculateNormals(bakedMesh, SmoothingAngle);
            }
        }
    }


    [ContextMenu("Subdivide Mesh")]
    public void SubdivideMesh()
    {
        SkinnedMeshRenderer smr = this.GetComponent<SkinnedMeshRenderer>();
        Mesh bakedMesh = null;
        if (smr)
        {
            bakedMesh = smr.sharedMesh;

            Mesh newMesh = MeshHelper.DuplicateMesh(smr.sharedMesh);
            MeshHelper.Subdivide(newMesh, 2);
        }
    }

    /// <summary>
    /// Recalculates normals directly on the shared mesh asset, using a 60-degree angle.
    /// </summary>
    [ContextMenu("RecalculateNorm")]
    public void RecalNorms()
    {
        SkinnedMeshRenderer smr = this.GetComponent<SkinnedMeshRenderer>();
        if (smr)
        {
            MeshHelper.RecalculateNormals(smr.sharedMesh, 60);
        }
    }

    /// <summary>
    /// Smooths a duplicate and swaps it into the renderer, leaving the original asset unchanged.
    /// hcFilter's reference vertices come from that original, read before the swap.
    /// </summary>
    [ContextMenu("SmoothMesh")]
    public void SmoothMesh()
    {
        SkinnedMeshRenderer smr = this.GetComponent<SkinnedMeshRenderer>();
        if (smr)
        {
            Mesh newMesh = MeshHelper.DuplicateMesh(smr.sharedMesh);

            int t = 1;
            for (int i = 0; i < t; ++i)
            {
                if (Laplacian)
                    newMesh.vertices = MeshHelper.laplacianFilter(newMesh.vertices, newMesh.triangles);
                else
                    newMesh.vertices =
                        MeshHelper.hcFilter(smr.sharedMesh.vertices, newMesh.vertices, newMesh.triangles);
            }

            smr.sharedMesh = newMesh;
        }
    }


    /// <summary>
    /// Same duplicate-and-swap pattern, with tangents computed on the copy.
    /// </summary>
    [ContextMenu("RecalculateTangents")]
    public void RecalculateTangents()
    {
        SkinnedMeshRenderer smr = this.GetComponent<SkinnedMeshRenderer>();
        if (smr)
        {
            Mesh newMesh = MeshHelper.DuplicateMesh(smr.sharedMesh);
            MeshHelper.calculateMeshTangents(newMesh);
            smr.sharedMesh = newMesh;
        }
    }
    #endregion


}
