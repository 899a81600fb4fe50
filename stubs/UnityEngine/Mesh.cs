// Stand-in for the Unity engine: meshes, renderers, materials, shaders and GL. They keep what
// they are given and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed class Mesh : Object
    {
        Vector3[] _punten = Array.Empty<Vector3>();
        Color[] _kleuren = Array.Empty<Color>();
        int[] _indices = Array.Empty<int>();
        MeshTopology _topologie;

        public IndexFormat indexFormat { get; set; }
        public int vertexCount => _punten.Length;
        public Vector3[] vertices { get => (Vector3[])_punten.Clone(); set => _punten = (Vector3[])value.Clone(); }
        public Color[] colors { get => (Color[])_kleuren.Clone(); set => _kleuren = (Color[])value.Clone(); }

        public void Clear() { _punten = Array.Empty<Vector3>(); _kleuren = Array.Empty<Color>(); _indices = Array.Empty<int>(); }
        public void MarkDynamic() { }
        /// <summary>
        /// Empty in this stub, so no bounds are ever computed; Unity recomputes the mesh bounds
        /// from its vertices.
        /// </summary>
        public void RecalculateBounds() { }
        public void SetVertices(List<Vector3> inVertices) => _punten = inVertices.ToArray();
        public void SetColors(List<Color> inColors) => _kleuren = inColors.ToArray();
        public void SetColors(List<Color32> inColors) => _kleuren = inColors.ConvertAll(c => (Color)c).ToArray();

        public void SetTriangles(List<int> triangles, int submesh) => SetIndices(triangles, MeshTopology.Triangles, submesh);

        /// <summary>
        /// submesh and calculateBounds are ignored and only the last index list set is kept,
        /// whereas Unity keeps one list per submesh and checks each index against the vertex count.
        /// </summary>
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            _indices = indices.ConvertAll(i => i + baseVertex).ToArray();
            _topologie = topology;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
        public int sortingOrder { get; set; }
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        // Nothing is drawn, so no camera ever sees a renderer.
        public bool isVisible => false;
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class Material : Object
    {
        readonly Dictionary<string, float> _getallen = new Dictionary<string, float>();

        public Material(Shader shader) { this.shader = shader; }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public void SetFloat(string name, float value) => _getallen[name] = value;
        /// <summary>
        /// Always true here and nothing is bound; Unity activates the pass for GL drawing and
        /// returns false when the shader cannot run it.
        /// </summary>
        public bool SetPass(int pass) => true;
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        static readonly Dictionary<int, Vector4> _globaal = new Dictionary<int, Vector4>();

        // The project holds no compiled shaders.
        public static Shader Find(string name) => null;

        public static int PropertyToID(string name)
        {
            lock (_ids)
            {
                if (!_ids.TryGetValue(name, out int id)) _ids[name] = id = _ids.Count + 1;
                return id;
            }
        }

        public static void SetGlobalVector(int nameID, Vector4 value) => _globaal[nameID] = value;
    }

    // Immediate-mode drawing: nothing is drawn; Clear fills the active render texture.
    public static class GL
    {
        public const int TRIANGLES = 4, QUADS = 7;
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex3(float x, float y, float z) { }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            if (clearColor && RenderTexture.active != null) RenderTexture.active._vulling = backgroundColor;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum CompareFunction { Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace Unity.Profiling
{
    public enum ProfilerCategory { Render = 1 }

    // No profiler runs here: every recorder is invalid.
    public struct ProfilerRecorder : System.IDisposable
    {
        public static ProfilerRecorder StartNew(ProfilerCategory category, string statName, int capacity = 1) => default;
        public bool Valid => false;
        public long LastValue => 0;
        public void Dispose() { }
    }
}
