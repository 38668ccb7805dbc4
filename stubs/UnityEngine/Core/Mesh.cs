// Stand-in for UnityEngine.Mesh: vertex data as plain arrays, bounds and normals computed, CombineMeshes concatenating.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    // One submesh; the arrays are copied in and out, as Unity's are.
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector4[] m_Tangents = new Vector4[0];
        private Vector2[] m_Uv = new Vector2[0];
        private Vector2[] m_Uv2 = new Vector2[0];
        private Color[] m_Colors = new Color[0];
        private int[] m_Triangles = new int[0];

        public Bounds bounds { get; set; }
        public int vertexCount { get { return m_Vertices.Length; } }
        public Vector3[] vertices { get { return Copy(m_Vertices); } set { m_Vertices = Copy(value); } }
        public Vector3[] normals { get { return Copy(m_Normals); } set { m_Normals = Copy(value); } }
        public Vector4[] tangents { get { return Copy(m_Tangents); } set { m_Tangents = Copy(value); } }
        public Vector2[] uv { get { return Copy(m_Uv); } set { m_Uv = Copy(value); } }
        public Vector2[] uv2 { get { return Copy(m_Uv2); } set { m_Uv2 = Copy(value); } }
        public Color[] colors { get { return Copy(m_Colors); } set { m_Colors = Copy(value); } }
        /// <summary>
        /// Assigning triangles neither checks indices against vertexCount nor recalculates bounds,
        /// both of which Unity does.
        /// </summary>
        public int[] triangles { get { return Copy(m_Triangles); } set { m_Triangles = Copy(value); } }
        public void Clear() { Clear(true); }

        private static T[] Copy<T>(T[] a)
        {
            return a == null ? new T[0] : (T[])a.Clone();
        }

        /// <summary>
        /// keepVertexLayout is ignored.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Tangents = new Vector4[0];
            m_Uv = new Vector2[0];
            m_Uv2 = new Vector2[0];
            m_Colors = new Color[0];
            m_Triangles = new int[0];
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            Vector3 min = m_Vertices.Length > 0 ? m_Vertices[0] : Vector3.zero, max = min;
            foreach (Vector3 v in m_Vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += face;
                n[b] += face;
                n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        /// <summary>
        /// mergeSubMeshes is ignored, since every mesh here has one submesh; tangents are dropped,
        /// not combined, unlike Unity.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            List<Vector3> verts = new List<Vector3>(), norms = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>(), uvs2 = new List<Vector2>();
            List<Color> cols = new List<Color>();
            List<int> tris = new List<int>();
            bool hasN = false, hasUv = false, hasUv2 = false, hasC = false;
            foreach (CombineInstance ci in combine)
                if (ci.mesh != null)
                {
                    hasN |= ci.mesh.m_Normals.Length > 0;
                    hasUv |= ci.mesh.m_Uv.Length > 0;
                    hasUv2 |= ci.mesh.m_Uv2.Length > 0;
                    hasC |= ci.mesh.m_Colors.Length > 0;
                }
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null) continue;
                int offset = verts.Count, count = m.m_Vertices.Length;
                Matrix4x4 mx = useMatrices ? ci.transform : Matrix4x4.identity;
                foreach (Vector3 v in m.m_Vertices) verts.Add(mx.MultiplyPoint3x4(v));
                for (int i = 0; i < count; i++)
                {
                    if (hasN) norms.Add(i < m.m_Normals.Length ? mx.MultiplyVector(m.m_Normals[i]).normalized : Vector3.zero);
                    if (hasUv) uvs.Add(i < m.m_Uv.Length ? m.m_Uv[i] : Vector2.zero);
                    if (hasUv2) uvs2.Add(i < m.m_Uv2.Length ? m.m_Uv2[i] : Vector2.zero);
                    if (hasC) cols.Add(i < m.m_Colors.Length ? m.m_Colors[i] : Color.white);
                }
                foreach (int t in m.m_Triangles) tris.Add(t + offset);
            }
            m_Vertices = verts.ToArray();
            m_Normals = norms.ToArray();
            m_Tangents = new Vector4[0];
            m_Uv = uvs.ToArray();
            m_Uv2 = uvs2.ToArray();
            m_Colors = cols.ToArray();
            m_Triangles = tris.ToArray();
            RecalculateBounds();
        }
    }
}
