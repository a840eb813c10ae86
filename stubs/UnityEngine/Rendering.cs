// Stand-in for Unity's rendering components: nothing is drawn; meshes keep their vertices,
// triangles and computed normals, materials keep their colours and floats, and
// Renderer.material is the renderer's own copy.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors;
        private readonly Dictionary<string, float> floats;

        internal Material(Material source)
        {
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
        }

        internal Material()
        {
            colors = new Dictionary<string, Color>();
            floats = new Dictionary<string, float>();
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public void SetColor(string name, Color value) => colors[name] = value;

        public Color GetColor(string name) => colors.TryGetValue(name, out var value) ? value : Color.white;

        public void SetFloat(string name, float value) => floats[name] = value;
    }

    public class Renderer : Component
    {
        private Material own;

        /// <summary>
        /// The renderer's own material; a clone of the object gets a copy of it.
        /// </summary>
        public Material material => own ??= new Material();
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; private set; } = new Vector3[0];
        public int[] triangles { get; private set; } = new int[0];
        public Vector3[] normals { get; private set; } = new Vector3[0];

        public void Clear()
        {
            vertices = new Vector3[0];
            triangles = new int[0];
            normals = new Vector3[0];
        }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();

        public void SetTriangles(List<int> inTriangles, int submesh) => triangles = inTriangles.ToArray();

        /// <summary>
        /// Each vertex gets the normalised sum of the normals of the triangles that use it.
        /// </summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[vertices.Length];
            for (var i = 0; i + 2 < triangles.Length; i += 3)
            {
                var a = vertices[triangles[i]];
                var normal = Vector3.Cross(vertices[triangles[i + 1]] - a, vertices[triangles[i + 2]] - a).normalized;
                for (var k = 0; k < 3; k++)
                    sums[triangles[i + k]] += normal;
            }
            for (var i = 0; i < sums.Length; i++)
                sums[i] = sums[i].normalized;
            normals = sums;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor;
    }

    public class Light : Behaviour
    {
    }

    public class ParticleSystem : Component
    {
        public Color startColor;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
    }
}
