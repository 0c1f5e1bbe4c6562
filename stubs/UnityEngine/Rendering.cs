// Stand-in for the Unity engine: meshes, materials, textures, renderers, lights and cameras.
// Nothing is drawn; what the scripts hand the renderer is recorded, so it can be read back.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Bilinear }
    public enum RenderTextureFormat { Default, DefaultHDR }
    public enum RenderTextureReadWrite { Default }
    public enum LightType { Point }
    public enum LightShadows { None }
    public enum LightRenderMode { Auto, ForceVertex }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The new size applies at once and fullscreen is ignored; Unity switches resolution
            // only when the current frame ends.
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class SystemInfo
    {
        // The stand-in's device takes every format.
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return true; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        int[] _triangles = new int[0];
        Vector2[] _uv;
        Color[] _colors;
        Vector3[] _normals;
        Bounds _bounds;

        public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } set { _vertices = (Vector3[])value.Clone(); } }
        public int[] triangles { get { return (int[])_triangles.Clone(); } set { _triangles = (int[])value.Clone(); } }
        public Vector2[] uv { set { _uv = (Vector2[])value.Clone(); } }

        public void SetVertices(List<Vector3> v) { _vertices = v.ToArray(); }
        public void SetColors(List<Color> c) { _colors = c.ToArray(); }
        /// <summary>
        /// The channel is ignored, so any channel overwrites the one UV set; Unity keeps a separate
        /// set per channel.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { _uv = uvs.ToArray(); }

        public void SetTriangles(List<int> t, int submesh, bool calculateBounds)
        {
            // The submesh index is ignored and the whole triangle list is replaced; Unity sets
            // only the given submesh.
            _triangles = t.ToArray();
            if (calculateBounds) RecalculateBounds();
        }

        // Each vertex gets the sum of its faces' normals, normalized.
        public void RecalculateNormals()
        {
            _normals = new Vector3[_vertices.Length];
            for (int i = 0; i + 2 < _triangles.Length; i += 3)
            {
                Vector3 a = _vertices[_triangles[i]];
                Vector3 e1 = _vertices[_triangles[i + 1]] - a, e2 = _vertices[_triangles[i + 2]] - a;
                var n = new Vector3(e1.y * e2.z - e1.z * e2.y, e1.z * e2.x - e1.x * e2.z, e1.x * e2.y - e1.y * e2.x);
                for (int k = 0; k < 3; k++) _normals[_triangles[i + k]] += n;
            }
            for (int i = 0; i < _normals.Length; i++) _normals[i].Normalize();
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { _bounds = new Bounds(); return; }
            Vector3 lo = _vertices[0], hi = _vertices[0];
            foreach (var v in _vertices)
            {
                lo = new Vector3(Mathf.Min(lo.x, v.x), Mathf.Min(lo.y, v.y), Mathf.Min(lo.z, v.z));
                hi = new Vector3(Mathf.Max(hi.x, v.x), Mathf.Max(hi.y, v.y), Mathf.Max(hi.z, v.z));
            }
            _bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }
    }

    /// Shaders are found by the name their .shader file declares, in the files beside the program.
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> _found = new Dictionary<string, Shader>();
        static readonly Dictionary<string, object> _globals = new Dictionary<string, object>();
        static readonly Regex Header = new Regex(@"^\s*Shader\s+""([^""]+)""", RegexOptions.Multiline);

        public static Shader Find(string name)
        {
            if (_found.TryGetValue(name, out var s) && s != null) return s;
            foreach (var file in Directory.EnumerateFiles(System.AppContext.BaseDirectory, "*.shader", SearchOption.AllDirectories))
            {
                var m = Header.Match(File.ReadAllText(file));
                if (m.Success && m.Groups[1].Value == name) return _found[name] = new Shader { name = name };
            }
            return null;
        }

        public static void SetGlobalTexture(string name, Texture t) { _globals[name] = t; }
        public static void SetGlobalFloat(string name, float f) { _globals[name] = f; }
        public static Texture GetGlobalTexture(string name) { return _globals.TryGetValue(name, out var v) ? v as Texture : null; }
        public static float GetGlobalFloat(string name) { return _globals.TryGetValue(name, out var v) && v is float f ? f : 0f; }
        internal static void ClearGlobals() { _globals.Clear(); }
    }

    public class Material : Object
    {
        readonly Shader _shader;
        readonly Dictionary<string, object> _props = new Dictionary<string, object>();

        public Material(Shader shader) { _shader = shader; }
        public Material(Material source) : this(source._shader)
        {
            foreach (var kv in source._props) _props[kv.Key] = kv.Value;
        }

        public void SetColor(string n, Color c) { _props[n] = c; }
        public void SetFloat(string n, float f) { _props[n] = f; }
        public void SetTexture(string n, Texture t) { _props[n] = t; }
        public void SetVector(string n, Vector4 v) { _props[n] = v; }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetColor(string n, Color c) { values[n] = c; }
        public void SetFloat(string n, float f) { values[n] = f; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        Color32[] _pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color32[width * height];
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != width * height) throw new System.ArgumentException("SetPixels32 needs width * height colours");
            _pixels = (Color32[])colors.Clone();
        }

        // There is no GPU copy to update.
        public void Apply(bool updateMipmaps) { }
    }

    public sealed class RenderTexture : Texture
    {
        public bool useMipMap { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            this.width = width;
            this.height = height;
        }

        // Nothing is drawn, so there is no GPU memory to allocate or free.
        public bool Create() { return true; }
        public void Release() { }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class MeshRenderer : Component
    {
        MaterialPropertyBlock _block;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; }

        /// The block's values are copied, as the engine does.
        public void SetPropertyBlock(MaterialPropertyBlock block)
        {
            _block = new MaterialPropertyBlock();
            foreach (var kv in block.values) _block.values[kv.Key] = kv.Value;
        }
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; }
        public Color color { get; set; }
        public LightShadows shadows { get; set; }
        public LightRenderMode renderMode { get; set; }
        public float range { get; set; }
        public float intensity { get; set; }
    }

    public sealed class Camera : Behaviour
    {
        readonly Dictionary<CameraEvent, List<CommandBuffer>> _buffers = new Dictionary<CameraEvent, List<CommandBuffer>>();

        /// The first enabled camera, on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (var go in Engine.Objects)
                {
                    var c = go.GetComponent<Camera>();
                    if (c != null && c.enabled && go.activeInHierarchy && go.tag == "MainCamera") return c;
                }
                return null;
            }
        }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (!_buffers.TryGetValue(evt, out var list)) _buffers[evt] = list = new List<CommandBuffer>();
            list.Add(buffer);
        }

        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (_buffers.TryGetValue(evt, out var list)) list.Remove(buffer);
        }

        public CommandBuffer[] GetCommandBuffers(CameraEvent evt)
        {
            return _buffers.TryGetValue(evt, out var list) ? list.ToArray() : new CommandBuffer[0];
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off }
    public enum LightProbeUsage { Off }
    public enum CameraEvent { AfterSkybox }
    public enum BuiltinRenderTextureType { CameraTarget }

    /// Records the commands a camera would run; nothing runs them here.
    public sealed class CommandBuffer
    {
        // Each recorded command is counted at this many bytes.
        const int CommandBytes = 16;
        readonly List<string> _commands = new List<string>();

        public string name { get; set; }
        /// <summary>
        /// Unity reports the buffer's real encoded size, so these byte counts will not match
        /// Unity's.
        /// </summary>
        public int sizeInBytes { get { return _commands.Count * CommandBytes; } }

        public void Clear() { _commands.Clear(); }
        public void Release() { _commands.Clear(); }
        public void Blit(BuiltinRenderTextureType source, RenderTexture dest) { _commands.Add("Blit " + source + " " + dest.name); }
        public void SetGlobalTexture(string name, RenderTexture tex) { _commands.Add("SetGlobalTexture " + name + " " + tex.name); }
    }
}
