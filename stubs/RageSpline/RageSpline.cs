// Stand-in for the RageSpline vector-outline plugin: closed outlines of straight segments built into a mesh, with the settings the game calls.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns the stored point loop into one mesh on the attached MeshFilter, and only does so when
/// RefreshMesh is called after the points or settings change. The loop is reversed to clockwise
/// unless AllowAntiClockwise is set. Each corner gets two vertices, offset either side by half the
/// outline width along a scaled mitre, and consecutive pairs form quads that close back on the
/// first point; a fill then adds a triangle fan. Every fill mode other than None gives the same
/// fan, every vertex takes the outline colour, and UV2Program sees each vertex last. With fewer
/// than two points the mesh is left empty.
/// </summary>
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class RageSpline : MonoBehaviour
{
    public enum Fill { None, Solid, Gradient, Landscape }
    public enum Corner { Default, Beak }
    public enum UVMapping { None, Fill, Outline }

    /// <summary>
    /// One vertex of the generated mesh, handed to UV2Program before it is stored.
    /// </summary>
    public struct RageVertex
    {
        public Vector3 position;
        public Vector2 uv1;
        public Vector2 uv2;
        public Color color;
    }

    public delegate RageVertex UV2ProgramDelegate(RageSpline spline, RageVertex vertex);

    public float maxBeakLength = 3f;
    public float antiAliasingWidth = 0.5f;
    public int VertexDensity = 1;
    public bool optimize = true;
    public Corner corners = Corner.Default;
    public UV2ProgramDelegate UV2Program;
    public bool AllowAntiClockwise;
    public bool FlattenZ;

    private readonly List<Vector3> _points = new List<Vector3>();
    private Fill _fill = Fill.Solid;
    private UVMapping _texturing1 = UVMapping.None;
    private Color _outlineColor1 = Color.black;
    private float _outlineWidth = 1f;

    public void SetFill(Fill fill) { _fill = fill; }
    public void SetTexturing1(UVMapping mapping) { _texturing1 = mapping; }
    public void SetOutlineColor1(Color color) { _outlineColor1 = color; }
    public void SetOutlineWidth(float width) { _outlineWidth = Mathf.Max(0f, width); }

    public void ClearPoints() { _points.Clear(); }
    public void AddPoint(Vector3 position) { _points.Add(FlattenZ ? new Vector3(position.x, position.y, 0f) : position); }

    /// <summary>
    /// Builds the outline of the closed point loop as a strip of quads centred on the line. Beak
    /// corners are mitred, with the mitre capped at maxBeakLength times the width. With a fill,
    /// the inside is fanned from the first point.
    /// </summary>
    public void RefreshMesh()
    {
        MeshFilter filter = GetComponent<MeshFilter>();
        if (filter == null)
            return;

        Mesh mesh = filter.sharedMesh;
        if (mesh == null)
        {
            mesh = new Mesh();
            filter.sharedMesh = mesh;
        }
        mesh.Clear();

        int count = _points.Count;
        if (count < 2)
            return;

        List<Vector3> points = new List<Vector3>(_points);
        if (!AllowAntiClockwise && SignedArea(points) > 0f)
            points.Reverse();

        List<RageVertex> vertices = new List<RageVertex>();
        List<int> triangles = new List<int>();
        float half = _outlineWidth * 0.5f;
        float travelled = 0f;

        for (int i = 0; i <= count; i++)
        {
            Vector3 p = points[i % count];
            Vector3 prev = points[(i - 1 + count) % count];
            Vector3 next = points[(i + 1) % count];
            Vector3 inDir = (p - prev).normalized;
            Vector3 outDir = (next - p).normalized;
            Vector3 inNormal = new Vector3(-inDir.y, inDir.x, 0f);
            Vector3 outNormal = new Vector3(-outDir.y, outDir.x, 0f);
            Vector3 miter = (inNormal + outNormal);
            float scale = 1f;
            if (miter.sqrMagnitude < 1e-6f)
            {
                miter = outNormal;
            }
            else
            {
                miter.Normalize();
                float dot = Vector3.Dot(miter, outNormal);
                scale = dot > 1e-3f ? 1f / dot : maxBeakLength;
                if (corners == Corner.Beak)
                    scale = Mathf.Min(scale, maxBeakLength);
                else
                    scale = Mathf.Min(scale, 1f);
            }

            if (i > 0)
                travelled += Vector3.Distance(prev, p);

            float u = _texturing1 == UVMapping.Outline && _outlineWidth > 0f ? travelled / _outlineWidth : 0f;
            vertices.Add(MakeVertex(p + miter * half * scale, new Vector2(u, 1f)));
            vertices.Add(MakeVertex(p - miter * half * scale, new Vector2(u, 0f)));

            if (i > 0)
            {
                int start = vertices.Count - 4;
                triangles.Add(start);
                triangles.Add(start + 2);
                triangles.Add(start + 1);
                triangles.Add(start + 1);
                triangles.Add(start + 2);
                triangles.Add(start + 3);
            }
        }

        if (_fill != Fill.None && count >= 3)
        {
            int fillStart = vertices.Count;
            for (int i = 0; i < count; i++)
                vertices.Add(MakeVertex(points[i], _texturing1 == UVMapping.Fill ? new Vector2(points[i].x, points[i].y) : Vector2.zero));
            for (int i = 1; i < count - 1; i++)
            {
                triangles.Add(fillStart);
                triangles.Add(fillStart + i);
                triangles.Add(fillStart + i + 1);
            }
        }

        Vector3[] positions = new Vector3[vertices.Count];
        Vector2[] uv = new Vector2[vertices.Count];
        Vector2[] uv2 = new Vector2[vertices.Count];
        Color[] colors = new Color[vertices.Count];
        for (int i = 0; i < vertices.Count; i++)
        {
            RageVertex v = vertices[i];
            if (UV2Program != null)
                v = UV2Program(this, v);
            positions[i] = v.position;
            uv[i] = v.uv1;
            uv2[i] = v.uv2;
            colors[i] = v.color;
        }

        mesh.vertices = positions;
        mesh.uv = uv;
        mesh.uv2 = uv2;
        mesh.colors = colors;
        mesh.triangles = triangles.ToArray();
        mesh.RecalculateBounds();
    }

    private RageVertex MakeVertex(Vector3 position, Vector2 uv)
    {
        RageVertex v = new RageVertex();
        v.position = FlattenZ ? new Vector3(position.x, position.y, 0f) : position;
        v.uv1 = uv;
        v.uv2 = Vector2.zero;
        v.color = _outlineColor1;
        return v;
    }

    private static float SignedArea(List<Vector3> points)
    {
        float area = 0f;
        for (int i = 0; i < points.Count; i++)
        {
            Vector3 a = points[i];
            Vector3 b = points[(i + 1) % points.Count];
            area += a.x * b.y - b.x * a.y;
        }
        return area * 0.5f;
    }
}
