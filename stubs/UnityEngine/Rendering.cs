// Stand-in for Unity's rendering components (Unity itself is not part of this project).
// Nothing is rendered: meshes, materials and lights keep their values, Graphics.DrawMesh and
// TextMesh keep the last frame's draws for the host to show.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_materials = new Material[0];
        public bool enabled { get; set; } = true;
        public bool castShadows { get; set; }
        public bool receiveShadows { get; set; }
        public Material sharedMaterial
        {
            get { return m_materials.Length > 0 ? m_materials[0] : null; }
            set { if (m_materials.Length == 0) m_materials = new Material[1]; m_materials[0] = value; }
        }
        /// <summary>
        /// This returns the shared material itself, unlike Unity, where reading renderer.material
        /// gives this renderer its own copy.
        /// </summary>
        public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
        public Material[] sharedMaterials { get { return (Material[])m_materials.Clone(); } set { m_materials = (Material[])value.Clone(); } }
        public Material[] materials { get { return sharedMaterials; } set { sharedMaterials = value; } }
        /// <summary>
        /// The bounds are a zero-size box at the object's position, unlike Unity, whose bounds
        /// enclose the rendered mesh in world space.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
    }

    public class MeshFilter : Component
    {
        Mesh m_mesh;
        /// <summary>
        /// The stored mesh is returned uncopied, and an empty mesh is made when none is set, so
        /// sharedMesh is never null here; in Unity, sharedMesh stays null and mesh copies a shared
        /// mesh.
        /// </summary>
        public Mesh mesh { get { return m_mesh ?? (m_mesh = new Mesh()); } set { m_mesh = value; } }
        public Mesh sharedMesh { get { return mesh; } set { m_mesh = value; } }
    }

    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }

    public class Mesh : Object
    {
        int[][] m_subMeshes = { new int[0] };
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        public int[] triangles { get { return m_subMeshes.SelectMany(t => t).ToArray(); } set { m_subMeshes = new[] { (int[])value.Clone() }; } }
        public int subMeshCount
        {
            get { return m_subMeshes.Length; }
            set { Array.Resize(ref m_subMeshes, value); for (int i = 0; i < value; i++) if (m_subMeshes[i] == null) m_subMeshes[i] = new int[0]; }
        }
        public Bounds bounds
        {
            get
            {
                if (vertices.Length == 0) return new Bounds();
                Vector3 lo = vertices[0], hi = vertices[0];
                foreach (Vector3 v in vertices) { lo = Vector3.Min(lo, v); hi = Vector3.Max(hi, v); }
                return new Bounds((lo + hi) * 0.5f, hi - lo);
            }
        }
        /// <summary>
        /// Tangents, uv2, bone weights and bind poses are left untouched, unlike Unity's Clear,
        /// which drops all vertex data.
        /// </summary>
        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; m_subMeshes = new[] { new int[0] }; }
        public int[] GetTriangles(int sub) { return (int[])m_subMeshes[sub].Clone(); }
        /// <summary>
        /// An index past the last submesh grows subMeshCount, unlike Unity, which logs an error.
        /// </summary>
        public void SetTriangles(int[] tris, int sub) { if (sub >= m_subMeshes.Length) subMeshCount = sub + 1; m_subMeshes[sub] = (int[])tris.Clone(); }
        public void SetTriangleStrip(int[] strip, int sub)
        {
            List<int> tris = new List<int>();
            for (int i = 0; i + 2 < strip.Length; i++)
            {
                if (i % 2 == 0) tris.AddRange(new[] { strip[i], strip[i + 1], strip[i + 2] });
                else tris.AddRange(new[] { strip[i + 1], strip[i], strip[i + 2] });
            }
            SetTriangles(tris.ToArray(), sub);
        }
        public void RecalculateBounds() { }
        /// <summary>
        /// Normals are left as they are, unlike Unity, which computes them from the triangles.
        /// </summary>
        public void RecalculateNormals() { }
    }

    public static class Graphics
    {
        /// <summary>One DrawMesh call of the current frame.</summary>
        public sealed class Draw
        {
            public Mesh mesh; public Matrix4x4 matrix; public Material material; public int layer; public Camera camera; public int subMesh;
        }
        internal static readonly List<Draw> s_draws = new List<Draw>();
        /// <summary>The meshes drawn in the current frame.</summary>
        public static IList<Draw> Draws { get { return s_draws.AsReadOnly(); } }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int subMesh, MaterialPropertyBlock properties)
        {
            // The call is only recorded and the property block is dropped.
            s_draws.Add(new Draw { mesh = mesh, matrix = matrix, material = material, layer = layer, camera = camera, subMesh = subMesh });
        }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
        {
            DrawMesh(mesh, matrix, material, layer, null, 0, null);
        }
        /// <summary>Copies a texture into a render target; nothing renders here, so it does nothing.</summary>
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawIcon(Vector3 center, string name) { }
        public static void DrawLine(Vector3 a, Vector3 b) { }
        public static void DrawWireSphere(Vector3 c, float r) { }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextAlignment { Left, Center, Right }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
        public float characterSize { get; set; } = 1f;
        public float lineSpacing { get; set; } = 1f;
        public int fontSize { get; set; }
    }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    /// <summary>Only measuring: the size of a text in its font (placeholder metrics).</summary>
    public class GUIStyle
    {
        public Font font { get; set; }
        public Vector2 CalcSize(GUIContent content)
        {
            Font f = font ?? new Font();
            string[] lines = (content.text ?? "").Split('\n');
            float w = 0;
            foreach (string line in lines) w = Math.Max(w, line.Sum(c => f.Advance(c)));
            return new Vector2(w, lines.Length * f.size);
        }
    }

    public enum LightType { Spot, Directional, Point }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public LightType type { get; set; } = LightType.Point;
        public float range { get; set; } = 10f;
    }

    /// <summary>Inert: counts the particles it was asked to emit.</summary>
    public class ParticleEmitter : Component
    {
        public bool emit { get; set; }
        public bool enabled { get; set; } = true;
        public float minEmission { get; set; }
        public float maxEmission { get; set; }
        public float minSize { get; set; } = 0.1f;
        public float maxSize { get; set; } = 0.1f;
        public float minEnergy { get; set; } = 1f;
        public float maxEnergy { get; set; } = 1f;
        public int particleCount { get; private set; }
        /// <summary>
        /// This adds minEmission truncated to an int, where Unity emits a random count between
        /// minEmission and maxEmission.
        /// </summary>
        public void Emit() { particleCount += (int)minEmission; }
        public void Emit(int count) { particleCount += count; }
        public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color) { particleCount++; }
        public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color, float rotation, float angularVelocity) { particleCount++; }
        public void Simulate(float t) { }
        public void ClearParticles() { particleCount = 0; }
    }
}
