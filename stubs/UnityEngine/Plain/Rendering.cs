// Stand-in for UnityEngine (Unity engine): cameras, renderers, materials, shaders, textures, sprites, meshes and lights; nothing is drawn.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit, Forward, DeferredLighting, DeferredShading }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3 }
    public enum MotionVectorGenerationMode { Camera, Object, ForceNoMotion }
    public enum LineAlignment { View, TransformZ }
    public enum LineTextureMode { Stretch, Tile }
    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }
    public enum LODFadeMode { None, CrossFade, SpeedTree }

    public sealed class Camera : Behaviour
    {
        private static List<Camera> Live()
        {
            return new List<Camera>(FindObjectsOfType<Camera>()).FindAll(c => c.enabled);
        }

        public static Camera main
        {
            get
            {
                List<Camera> live = Live();
                // If no enabled camera is tagged MainCamera, this falls back to the first enabled
                // one, where Unity returns null.
                return live.Find(c => c.gameObject.tag == "MainCamera") ?? (live.Count > 0 ? live[0] : null);
            }
        }

        public static Camera[] allCameras { get { return Live().ToArray(); } }
        public static int allCamerasCount { get { return Live().Count; } }

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; }
        public bool useOcclusionCulling { get; set; } = true;
        public bool useJitteredProjectionMatrixForTransparentRendering { get; set; }

        public Rect pixelRect
        {
            get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
        }

        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }

        private float aspectSet;

        public float aspect
        {
            get { return aspectSet > 0f ? aspectSet : pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; }
            set { aspectSet = value; }
        }

        public void ResetAspect()
        {
            aspectSet = 0f;
        }

        /// <summary>
        /// This renders nothing, unlike Unity, which draws into targetTexture or to the screen.
        /// </summary>
        public void Render()
        {
        }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
        }

        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
        }

        // A simple pinhole (or orthographic) projection from the camera's transform; z is the depth.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = orthographic ? orthographicSize : local.z * Mathf.Sin(fieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Cos(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (halfHeight == 0f)
            {
                return new Vector3(0.5f, 0.5f, local.z);
            }
            return new Vector3(0.5f + local.x / (halfHeight * aspect) * 0.5f, 0.5f + local.y / halfHeight * 0.5f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            Rect r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }
    }

    public class Renderer : Component
    {
        [SerializeField] private Material[] m_Materials = new Material[0];
        private bool instanced;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { sharedMaterials = new[] { value }; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set
            {
                m_Materials = value != null ? (Material[])value.Clone() : new Material[0];
                instanced = false;
            }
        }

        // As in Unity, reading material(s) gives this renderer its own copies of the shared materials.
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    for (int i = 0; i < m_Materials.Length; i++)
                    {
                        m_Materials[i] = m_Materials[i] != null ? new Material(m_Materials[i]) : null;
                    }
                    instanced = true;
                }
                return (Material[])m_Materials.Clone();
            }
            set
            {
                sharedMaterials = value;
                instanced = true;
            }
        }

        public Material material
        {
            get
            {
                Material[] m = materials;
                return m.Length > 0 ? m[0] : null;
            }
            set { materials = new[] { value }; }
        }

        private MaterialPropertyBlock block;

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.CopyFrom(block);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = new MaterialPropertyBlock();
            block.CopyFrom(properties);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];

        public LineAlignment alignment { get; set; }
        public LineTextureMode textureMode { get; set; }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public bool loop { get; set; }
        public bool useWorldSpace { get; set; } = true;
        public int numCornerVertices { get; set; }

        public int positionCount
        {
            get { return positions.Length; }
            set { System.Array.Resize(ref positions, value); }
        }

        public void SetPositions(Vector3[] points)
        {
            System.Array.Copy(points, positions, System.Math.Min(points.Length, positions.Length));
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            // This hands back the shared mesh itself, so edits made through mesh reach every
            // filter that shares it, where Unity gives this filter its own copy.
            get { return sharedMesh ?? (sharedMesh = new Mesh()); }
            set { sharedMesh = value; }
        }
    }

    public sealed class Mesh : Object
    {
        /// <summary>
        /// The arrays are handed out as they are stored, so editing one changes the mesh, where
        /// Unity's getters return copies.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];

        public void SetVertices(List<Vector3> inVertices)
        {
            vertices = inVertices.ToArray();
        }

        /// <summary>
        /// topology and submesh are ignored and the indices replace triangles, where Unity keeps
        /// the indices per submesh along with their topology.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true)
        {
            triangles = indices;
        }

        public void RecalculateBounds()
        {
        }

        public void UploadMeshData(bool markNoLongerReadable)
        {
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        private Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            values = new Dictionary<int, object>(source.values);
            keywords = new HashSet<string>(source.keywords);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture(Shader.PropertyToID("_MainTex"), value); }
        }

        private T Get<T>(int id)
        {
            object v;
            return values.TryGetValue(id, out v) && v is T ? (T)v : default(T);
        }

        /// <summary>
        /// This is true only once a value has been set on this material, where Unity answers from
        /// the shader's properties.
        /// </summary>
        public bool HasProperty(int nameID) { return values.ContainsKey(nameID); }
        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
        public void SetColor(int nameID, Color value) { values[nameID] = value; }
        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        /// <summary>
        /// A property that was never set gives default(Color) here, where Unity gives the shader's
        /// default value.
        /// </summary>
        public Color GetColor(int nameID) { return Get<Color>(nameID); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public void SetFloat(int nameID, float value) { values[nameID] = value; }
        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public float GetFloat(int nameID) { return Get<float>(nameID); }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public void SetTexture(int nameID, Texture value) { values[nameID] = value; }
        public Texture GetTexture(int nameID) { return Get<Texture>(nameID); }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public void SetVector(int nameID, Vector4 value) { values[nameID] = value; }
        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            values.Clear();
            if (other != null)
            {
                foreach (KeyValuePair<int, object> pair in other.values)
                {
                    values[pair.Key] = pair.Value;
                }
            }
        }

        public void SetColor(int nameID, Color value) { values[nameID] = value; }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                int id;
                if (!ids.TryGetValue(name, out id))
                {
                    id = ids.Count + 1;
                    ids[name] = id;
                }
                return id;
            }
        }

        /// <summary>
        /// The global setters store nothing here, unlike Unity, which makes the value visible to
        /// every shader.
        /// </summary>
        public static void SetGlobalFloat(int nameID, float value) { }
        public static void SetGlobalFloat(string name, float value) { }
        public static void SetGlobalVector(int nameID, Vector4 value) { }
        public static void SetGlobalVector(string name, Vector4 value) { }
        public static void SetGlobalColor(int nameID, Color value) { }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public sealed class Cubemap : Texture
    {
    }

    public sealed class RenderTexture : Texture
    {
        /// <summary>
        /// depth, format and readWrite are ignored and only the size is kept, where Unity keeps all
        /// of them.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            this.width = width;
            this.height = height;
        }

        public bool autoGenerateMips { get; set; } = true;

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            return new RenderTexture(width, height, depthBuffer, format, RenderTextureReadWrite.Default);
        }

        /// <summary>
        /// Nothing is pooled here: GetTemporary always builds a new texture and this method
        /// releases nothing, where Unity reuses released textures.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp)
        {
        }

        public void Release()
        {
        }
    }

    public sealed class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            // Only the texture's name is kept here, and rect, pivot and pixelsPerUnit are dropped,
            // where Unity's sprite keeps them.
            return new Sprite { name = texture != null ? texture.name : "" };
        }
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public Texture cookie { get; set; }
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
    }

    public sealed class ReflectionProbe : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;

        public int RenderProbe()
        {
            // This always returns 0, where Unity returns an id for the render it starts.
            return 0;
        }
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public float fadeTransitionWidth;
    }

    public class LODGroup : Component
    {
        private LOD[] lods = new LOD[0];

        public LODFadeMode fadeMode { get; set; }

        public LOD[] GetLODs()
        {
            return (LOD[])lods.Clone();
        }

        public void SetLODs(LOD[] scriptingLODs)
        {
            lods = (LOD[])scriptingLODs.Clone();
        }
    }

    public sealed class RenderSettings : Object
    {
        public static AmbientMode ambientMode { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static Cubemap customReflection { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
    }

    public static class Graphics
    {
        /// <summary>
        /// This is empty, so dest is left unchanged, where Unity draws source into it through mat.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    public static class ScreenCapture
    {
        /// <summary>
        /// Nothing is rendered, so the picture is a blank (black) PNG of the screen's size times
        /// superSize, written at once; the console names it, as nothing is shown.
        /// </summary>
        public static void CaptureScreenshot(string filename, int superSize)
        {
            // A superSize of 0 or less is treated as 1, so the picture is never smaller than the
            // screen.
            int scale = Mathf.Max(1, superSize);
            int width = Screen.width * scale, height = Screen.height * scale;
            // Rows of filter byte 0 and RGB pixels, in a zlib stream: header, deflate, Adler-32.
            var raw = new byte[height * (1 + width * 3)];
            // For a 4 × 2 capture, raw holds 2 rows of 1 + 4 × 3 bytes, 26 bytes in all, and every
            // one of them is zero, which gives black.
            var idat = new MemoryStream();
            idat.WriteByte(0x78);
            idat.WriteByte(0x01);
            using (var deflate = new DeflateStream(idat, CompressionMode.Compress, true))
                deflate.Write(raw, 0, raw.Length);
            uint a = 1, b = 0;
            foreach (byte x in raw)
            {
                a = (a + x) % 65521;
                b = (b + a) % 65521;
            }
            // The zlib trailer puts b in the high 16 bits and a in the low 16 bits, and writes the
            // most significant byte first.
            WriteBigEndian(idat, b << 16 | a);
            var ihdr = new MemoryStream();
            WriteBigEndian(ihdr, (uint)width);
            WriteBigEndian(ihdr, (uint)height);
            ihdr.Write(new byte[] { 8, 2, 0, 0, 0 }, 0, 5);
            using (var file = File.Create(filename))
            {
                file.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                WriteChunk(file, "IHDR", ihdr.ToArray());
                WriteChunk(file, "IDAT", idat.ToArray());
                WriteChunk(file, "IEND", new byte[0]);
            }
            Debug.Log("Screen capture: " + filename);
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            // The CRC covers the four type bytes and the data but not the length, which is written
            // ahead of them.
            var chunk = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 0);
            data.CopyTo(chunk, 4);
            uint crc = 0xFFFFFFFF;
            foreach (byte x in chunk)
            {
                crc ^= x;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            WriteBigEndian(stream, (uint)data.Length);
            stream.Write(chunk, 0, chunk.Length);
            WriteBigEndian(stream, ~crc);
        }

        private static void WriteBigEndian(Stream stream, uint value)
        {
            stream.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
        }
    }
}
