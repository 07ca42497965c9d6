// Stand-in for the engine's rendering objects (UnityEngine): Camera, Renderer, Material, Shader, Mesh hold values; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3 }
    public enum SkinQuality { Bone4 = 4 }

    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> s_cameras = new List<Camera>();
        public Camera() { s_cameras.Add(this); }

        static IEnumerable<Camera> Live { get { s_cameras.RemoveAll(c => c.m_destroyed); return s_cameras.Where(c => c.m_gameObject != null && !c.m_gameObject.m_isAsset && c.isActiveAndEnabled); } }
        public static Camera main { get { return Live.FirstOrDefault(c => c.CompareTag("MainCamera")); } }
        public static Camera[] allCameras { get { return Live.ToArray(); } }

        public float depth { get; set; }
        public float fieldOfView { get; set; } = 60f;
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; }
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        /// <summary>
        /// Setting aspect is ignored here, so it always follows the pixel size; in Unity an
        /// assigned aspect overrides that until ResetAspect is called.
        /// </summary>
        public float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } set { } }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight); } set { } }
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : (int)(rect.width * Screen.width); } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : (int)(rect.height * Screen.height); } }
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
        /// <summary>
        /// Renders nothing in this stub, unlike Unity, which draws the camera's view into its
        /// target.
        /// </summary>
        public void Render() { }

        // Projections from the camera's position, rotation and field of view (viewport: 0..1, screen: pixels, z: distance along view).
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
        public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3((p.x - pixelRect.x) / Mathf.Max(1, pixelWidth), (p.y - pixelRect.y) / Mathf.Max(1, pixelHeight), p.z); }
        public Ray ViewportPointToRay(Vector3 p)
        {
            Vector3 a = ViewportToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), b = ViewportToWorldPoint(new Vector3(p.x, p.y, nearClipPlane + 1f));
            return new Ray(a, b - a);
        }
        public Ray ScreenPointToRay(Vector3 p) { return ViewportPointToRay(ScreenToViewportPoint(p)); }
    }

    public class Renderer : Component
    {
        bool m_enabled = true;
        public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
        Material[] m_materials = new Material[0];
        public Material[] sharedMaterials { get { return m_materials; } set { m_materials = value ?? new Material[0]; } }
        public Material sharedMaterial { get { return m_materials.Length > 0 ? m_materials[0] : null; } set { if (m_materials.Length == 0) m_materials = new Material[1]; m_materials[0] = value; } }
        /// <summary>
        /// Returns the shared material itself here, while Unity's material getter makes and returns
        /// a copy owned by this renderer.
        /// </summary>
        public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
        public bool receiveShadows { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        /// <summary>
        /// A zero-size box at the transform's position here, not the world bounds of the drawn
        /// geometry as in Unity.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
        /// <summary>
        /// The block is ignored here; Unity applies its values when drawing this renderer.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties) { }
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
        public SkinQuality quality { get; set; }
        public bool updateWhenOffscreen { get; set; }
        /// <summary>
        /// Copies the unskinned shared mesh, whereas Unity bakes the current skinned pose into the
        /// mesh.
        /// </summary>
        public void BakeMesh(Mesh mesh) { if (sharedMesh != null) mesh.CopyFrom(sharedMesh); }
    }
    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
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
        public int[] triangles { get; set; } = new int[0];
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        public Bounds bounds { get; set; }
        public bool isReadable { get { return true; } }
        /// <summary>
        /// Leaves tangents, bone weights and bindposes in place here, whereas Unity's Clear removes
        /// all vertex data.
        /// </summary>
        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; uv2 = new Vector2[0]; colors = new Color[0]; triangles = new int[0]; }
        public void Clear(bool keepVertexLayout) { Clear(); }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        /// <summary>
        /// Fills with zero vectors in this stub instead of computing normals from the triangles as
        /// Unity does.
        /// </summary>
        public void RecalculateNormals() { normals = new Vector3[vertices.Length]; }
        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }
        internal void CopyFrom(Mesh o) { vertices = (Vector3[])o.vertices.Clone(); normals = (Vector3[])o.normals.Clone(); uv = (Vector2[])o.uv.Clone(); triangles = (int[])o.triangles.Clone(); bounds = o.bounds; }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always gives a new shader, even for an unknown name, where Unity returns null.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static void WarmupAllShaders() { }
    }
    public sealed class ShaderVariantCollection : Object
    {
        public bool isWarmedUp { get; private set; }
        public void WarmUp() { isWarmedUp = true; }
    }

    // Property values by name: what materials and property blocks hold.
    internal class PropertyValues
    {
        internal readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
        internal T Get<T>(string name, T fallback) { return m_values.TryGetValue(name, out object v) && v is T t ? t : fallback; }
    }

    public class Material : Object
    {
        readonly PropertyValues m_props = new PropertyValues();
        readonly HashSet<string> m_keywords = new HashSet<string>();
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        /// <summary>
        /// True for _Color and _MainTex on any shader, else only for names that were set; Unity
        /// asks the shader.
        /// </summary>
        public bool HasProperty(string name) { return m_props.m_values.ContainsKey(name) || name == "_Color" || name == "_MainTex"; }
        public void SetColor(string name, Color value) { m_props.m_values[name] = value; }
        public Color GetColor(string name) { return m_props.Get(name, Color.white); }
        public void SetFloat(string name, float value) { m_props.m_values[name] = value; }
        public void SetTexture(string name, Texture value) { m_props.m_values[name] = value; }
        public Texture GetTexture(string name) { return m_props.Get<Texture>(name, null); }
        public void SetTextureOffset(string name, Vector2 value) { m_props.m_values[name + "_Offset"] = value; }
        public void SetTextureScale(string name, Vector2 value) { m_props.m_values[name + "_ST"] = value; }
        public void EnableKeyword(string keyword) { m_keywords.Add(keyword); }
    }

    public sealed class MaterialPropertyBlock
    {
        readonly PropertyValues m_props = new PropertyValues();
        public void Clear() { m_props.m_values.Clear(); }
        public void SetFloat(string name, float value) { m_props.m_values[name] = value; }
        public void SetColor(string name, Color value) { m_props.m_values[name] = value; }
        public void SetVector(string name, Vector4 value) { m_props.m_values[name] = value; }
        public void SetTexture(string name, Texture value) { m_props.m_values[name] = value; }
        public Texture GetTexture(string name) { return m_props.Get<Texture>(name, null); }
    }

    // Graphics: Blit copies pixels between textures (no shader runs); nothing else is drawn.
    public static class Graphics
    {
        /// <summary>
        /// A null destination copies into the active render texture here, where Unity blits to the
        /// screen.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { Copy(source, dest ?? RenderTexture.active); }
        public static void Blit(Texture source, Material mat) { Copy(source, RenderTexture.active); }
        static void Copy(Texture s, Texture d)
        {
            if (s == null || d == null || d.width == 0 || d.height == 0 || s.width == 0 || s.height == 0) return;
            for (int y = 0; y < d.height; y++)
                for (int x = 0; x < d.width; x++)
                    d.m_pixels[y * d.width + x] = s.m_pixels[(y * s.height / d.height) * s.width + x * s.width / d.width];
        }
        public static void SetRenderTarget(RenderTexture rt) { RenderTexture.active = rt; }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { Clear(clearDepth, clearColor, backgroundColor, 1f); }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
        {
            RenderTexture rt = RenderTexture.active;
            if (clearColor && rt != null) for (int i = 0; i < rt.m_pixels.Length; i++) rt.m_pixels[i] = backgroundColor;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum GraphicsDeviceType { Null = 4 }
}
