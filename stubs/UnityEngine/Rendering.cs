// Stand-in for the engine's rendering objects (UnityEngine): Camera, Renderer, Material, Shader, Mesh hold values; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum SkinQuality { Auto = 0, Bone1 = 1, Bone2 = 2, Bone4 = 4 }
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> s_cameras = new List<Camera>();
        public Camera() { s_cameras.Add(this); }

        static IEnumerable<Camera> Live { get { s_cameras.RemoveAll(c => c.m_destroyed); return s_cameras.Where(c => c.m_gameObject != null && !c.m_gameObject.m_isAsset && c.isActiveAndEnabled); } }
        public static Camera main { get { return Live.FirstOrDefault(c => c.CompareTag("MainCamera")); } }
        public static Camera current { get { return main; } }
        public static Camera[] allCameras { get { return Live.ToArray(); } }
        public static int allCamerasCount { get { return Live.Count(); } }

        public float depth { get; set; }
        public float fieldOfView { get; set; } = 60f;
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; }
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } set { } }
        public int cullingMask { get; set; } = -1;
        public int eventMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight); } set { } }
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : (int)(rect.width * Screen.width); } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : (int)(rect.height * Screen.height); } }
        public bool useOcclusionCulling { get; set; } = true;
        public bool allowHDR { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }
        public Matrix4x4 worldToCameraMatrix { get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix; } }
        public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (!orthographic) return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
                float h = orthographicSize, w = h * aspect;
                return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
            }
            set { }
        }
        public void Render() { }
        public void ResetAspect() { }
        public void CopyFrom(Camera other) { depth = other.depth; fieldOfView = other.fieldOfView; orthographicSize = other.orthographicSize; orthographic = other.orthographic; cullingMask = other.cullingMask; clearFlags = other.clearFlags; backgroundColor = other.backgroundColor; rect = other.rect; }

        // Projections with the camera's real matrices (viewport: 0..1, screen: pixels, z: distance along view).
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float hy = orthographic ? orthographicSize : l.z * Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f), hx = hy * aspect;
            return new Vector3(hx != 0f ? l.x / hx * 0.5f + 0.5f : 0.5f, hy != 0f ? l.y / hy * 0.5f + 0.5f : 0.5f, l.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            float hy = orthographic ? orthographicSize : p.z * Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f), hx = hy * aspect;
            return transform.position + transform.rotation * new Vector3((2f * p.x - 1f) * hx, (2f * p.y - 1f) * hy, p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p) { Vector3 v = WorldToViewportPoint(p); return new Vector3(v.x * pixelWidth + pixelRect.x, v.y * pixelHeight + pixelRect.y, v.z); }
        public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(ScreenToViewportPoint(p)); }
        public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3((p.x - pixelRect.x) / Mathf.Max(1, pixelWidth), (p.y - pixelRect.y) / Mathf.Max(1, pixelHeight), p.z); }
        public Vector3 ViewportToScreenPoint(Vector3 p) { return new Vector3(p.x * pixelWidth + pixelRect.x, p.y * pixelHeight + pixelRect.y, p.z); }
        public Ray ViewportPointToRay(Vector3 p)
        {
            Vector3 a = ViewportToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), b = ViewportToWorldPoint(new Vector3(p.x, p.y, nearClipPlane + 1f));
            return new Ray(a, b - a);
        }
        public Ray ScreenPointToRay(Vector3 p) { return ViewportPointToRay(ScreenToViewportPoint(p)); }
    }
    [Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2 }

    public class Renderer : Component
    {
        bool m_enabled = true;
        public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
        public bool isVisible { get { return m_enabled && gameObject.activeInHierarchy; } }
        Material[] m_materials = new Material[0];
        public Material[] sharedMaterials { get { return m_materials; } set { m_materials = value ?? new Material[0]; } }
        public Material[] materials { get { return m_materials; } set { m_materials = value ?? new Material[0]; } }
        public Material sharedMaterial { get { return m_materials.Length > 0 ? m_materials[0] : null; } set { if (m_materials.Length == 0) m_materials = new Material[1]; m_materials[0] = value; } }
        public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool receiveShadows { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool castShadows { get; set; } = true;
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
        MaterialPropertyBlock m_block;
        public void SetPropertyBlock(MaterialPropertyBlock properties) { m_block = properties; }
        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.CopyFrom(m_block); }
    }
    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                Mesh m = GetComponent<MeshFilter>()?.sharedMesh;
                if (m == null) return base.bounds;
                Bounds lb = m.bounds, b = new Bounds(transform.TransformPoint(lb.center), Vector3.zero);
                for (int i = 0; i < 8; i++) b.Encapsulate(transform.TransformPoint(lb.center + Vector3.Scale(lb.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }
    }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public SkinQuality quality { get; set; }
        public bool updateWhenOffscreen { get; set; }
        public Bounds localBounds { get; set; }
        public float GetBlendShapeWeight(int index) { return m_weights.TryGetValue(index, out float w) ? w : 0f; }
        public void SetBlendShapeWeight(int index, float value) { m_weights[index] = value; }
        readonly Dictionary<int, float> m_weights = new Dictionary<int, float>();
        public void BakeMesh(Mesh mesh) { if (sharedMesh != null) mesh.CopyFrom(sharedMesh); }
    }
    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get { return sharedMesh ?? (sharedMesh = new Mesh()); } set { sharedMesh = value; } }
    }

    public struct BoneWeight
    {
        public float weight0, weight1, weight2, weight3;
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public int[] triangles { get; set; } = new int[0];
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        public int vertexCount { get { return vertices.Length; } }
        public int subMeshCount { get; set; } = 1;
        public int blendShapeCount { get { return 0; } }
        public Bounds bounds { get; set; }
        public bool isReadable { get { return true; } }
        readonly Dictionary<int, int[]> m_sub = new Dictionary<int, int[]>();
        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; uv2 = new Vector2[0]; colors = new Color[0]; triangles = new int[0]; m_sub.Clear(); }
        public void Clear(bool keepVertexLayout) { Clear(); }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals() { normals = new Vector3[vertices.Length]; }
        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }
        public int[] GetTriangles(int submesh) { return m_sub.TryGetValue(submesh, out int[] t) ? t : submesh == 0 ? triangles : new int[0]; }
        public int[] GetIndices(int submesh) { return GetTriangles(submesh); }
        public void SetTriangles(int[] tris, int submesh) { m_sub[submesh] = tris; if (submesh == 0) triangles = tris; }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) { SetTriangles(indices, submesh); }
        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); else uv2 = uvs.ToArray(); }
        internal void CopyFrom(Mesh o) { vertices = (Vector3[])o.vertices.Clone(); normals = (Vector3[])o.normals.Clone(); uv = (Vector2[])o.uv.Clone(); triangles = (int[])o.triangles.Clone(); bounds = o.bounds; }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static int PropertyToID(string name) { lock (s_ids) { if (!s_ids.TryGetValue(name, out int id)) s_ids[name] = id = s_ids.Count + 1; return id; } }
        internal static string NameOf(int id) { lock (s_ids) return s_ids.FirstOrDefault(kv => kv.Value == id).Key; }
        public static void WarmupAllShaders() { }
        public static void EnableKeyword(string keyword) { }
        public static void DisableKeyword(string keyword) { }
        public static void SetGlobalFloat(string name, float value) { }
        public static void SetGlobalColor(string name, Color value) { }
        public static void SetGlobalTexture(string name, Texture value) { }
        public bool isSupported { get { return true; } }
        public int renderQueue { get { return 2000; } }
        public int maximumLOD { get; set; }
    }
    public sealed class ShaderVariantCollection : Object
    {
        public bool isWarmedUp { get; private set; }
        public int shaderCount { get { return 0; } }
        public int variantCount { get { return 0; } }
        public void WarmUp() { isWarmedUp = true; }
    }

    // Property values by name: what materials and property blocks hold.
    public class PropertyValues
    {
        internal readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
        internal T Get<T>(string name, T fallback) { return m_values.TryGetValue(name, out object v) && v is T t ? t : fallback; }
        internal void CopyValuesFrom(PropertyValues o) { m_values.Clear(); if (o != null) foreach (var kv in o.m_values) m_values[kv.Key] = kv.Value; }
    }

    public class Material : Object
    {
        readonly PropertyValues m_props = new PropertyValues();
        readonly HashSet<string> m_keywords = new HashSet<string>();
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source) { shader = source.shader; name = source.name; m_props.CopyValuesFrom(source.m_props); renderQueue = source.renderQueue; }
        public Material(string contents) { shader = new Shader { name = contents }; }
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public int passCount { get { return 1; } }
        public string[] shaderKeywords { get { return m_keywords.ToArray(); } set { m_keywords.Clear(); foreach (string k in value) m_keywords.Add(k); } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return m_props.Get("_MainTex_ST", Vector2.one); } set { SetTextureScale("_MainTex", value); } }

        public bool HasProperty(string name) { return m_props.m_values.ContainsKey(name) || name == "_Color" || name == "_MainTex"; }
        public bool HasProperty(int id) { return HasProperty(Shader.NameOf(id) ?? ""); }
        public void SetColor(string name, Color value) { m_props.m_values[name] = value; }
        public void SetColor(int id, Color value) { SetColor(Shader.NameOf(id), value); }
        public Color GetColor(string name) { return m_props.Get(name, Color.white); }
        public Color GetColor(int id) { return GetColor(Shader.NameOf(id)); }
        public void SetFloat(string name, float value) { m_props.m_values[name] = value; }
        public void SetFloat(int id, float value) { SetFloat(Shader.NameOf(id), value); }
        public float GetFloat(string name) { return m_props.Get(name, 0f); }
        public float GetFloat(int id) { return GetFloat(Shader.NameOf(id)); }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public void SetVector(string name, Vector4 value) { m_props.m_values[name] = value; }
        public void SetVector(int id, Vector4 value) { SetVector(Shader.NameOf(id), value); }
        public Vector4 GetVector(string name) { return m_props.Get(name, Vector4.zero); }
        public void SetMatrix(string name, Matrix4x4 value) { m_props.m_values[name] = value; }
        public void SetTexture(string name, Texture value) { m_props.m_values[name] = value; }
        public void SetTexture(int id, Texture value) { SetTexture(Shader.NameOf(id), value); }
        public Texture GetTexture(string name) { return m_props.Get<Texture>(name, null); }
        public Texture GetTexture(int id) { return GetTexture(Shader.NameOf(id)); }
        public void SetTextureOffset(string name, Vector2 value) { m_props.m_values[name + "_Offset"] = value; }
        public Vector2 GetTextureOffset(string name) { return m_props.Get(name + "_Offset", Vector2.zero); }
        public void SetTextureScale(string name, Vector2 value) { m_props.m_values[name + "_ST"] = value; }
        public Vector2 GetTextureScale(string name) { return m_props.Get(name + "_ST", Vector2.one); }
        public void EnableKeyword(string keyword) { m_keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_keywords.Contains(keyword); }
        public void CopyPropertiesFromMaterial(Material mat) { m_props.CopyValuesFrom(mat.m_props); }
        public bool SetPass(int pass) { return true; }
    }

    public sealed class MaterialPropertyBlock
    {
        readonly PropertyValues m_props = new PropertyValues();
        public bool isEmpty { get { return m_props.m_values.Count == 0; } }
        public void Clear() { m_props.m_values.Clear(); }
        internal void CopyFrom(MaterialPropertyBlock o) { m_props.CopyValuesFrom(o?.m_props); }
        public void SetFloat(string name, float value) { m_props.m_values[name] = value; }
        public void SetFloat(int id, float value) { SetFloat(Shader.NameOf(id), value); }
        public float GetFloat(string name) { return m_props.Get(name, 0f); }
        public void SetColor(string name, Color value) { m_props.m_values[name] = value; }
        public void SetColor(int id, Color value) { SetColor(Shader.NameOf(id), value); }
        public Color GetColor(string name) { return m_props.Get(name, Color.white); }
        public void SetVector(string name, Vector4 value) { m_props.m_values[name] = value; }
        public void SetVector(int id, Vector4 value) { SetVector(Shader.NameOf(id), value); }
        public Vector4 GetVector(string name) { return m_props.Get(name, Vector4.zero); }
        public void SetTexture(string name, Texture value) { m_props.m_values[name] = value; }
        public void SetTexture(int id, Texture value) { SetTexture(Shader.NameOf(id), value); }
        public Texture GetTexture(string name) { return m_props.Get<Texture>(name, null); }
        public void SetMatrix(string name, Matrix4x4 value) { m_props.m_values[name] = value; }
    }

    // Graphics: Blit copies pixels between textures (no shader runs); nothing else is drawn.
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { Copy(source, dest ?? RenderTexture.active); }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { Copy(source, dest ?? RenderTexture.active); }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { Copy(source, dest ?? RenderTexture.active); }
        public static void Blit(Texture source, Material mat) { Copy(source, RenderTexture.active); }
        static void Copy(Texture s, Texture d)
        {
            if (s == null || d == null || d.width == 0 || d.height == 0 || s.width == 0 || s.height == 0) return;
            for (int y = 0; y < d.height; y++)
                for (int x = 0; x < d.width; x++)
                    d.m_pixels[y * d.width + x] = s.m_pixels[(y * s.height / d.height) * s.width + x * s.width / d.width];
        }
        public static void SetRenderTarget(RenderTexture rt) { RenderTexture.active = rt; }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
        public static void DrawTexture(Rect screenRect, Texture texture) { }
        public static void CopyTexture(Texture src, Texture dst) { Copy(src, dst); }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { Clear(clearDepth, clearColor, backgroundColor, 1f); }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
        {
            RenderTexture rt = RenderTexture.active;
            if (clearColor && rt != null) for (int i = 0; i < rt.m_pixels.Length; i++) rt.m_pixels[i] = backgroundColor;
        }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void LoadPixelMatrix() { }
        public static void IssuePluginEvent(IntPtr callback, int eventID) { }
        public static void Flush() { }
        public static bool sRGBWrite { get; set; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawIcon(Vector3 center, string name) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum GraphicsDeviceType { OpenGL2 = 0, Direct3D9 = 1, Direct3D11 = 2, Null = 4, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Vulkan = 21 }
}
