using UnityEngine;

/// <summary>
/// Builds simple meshes for icons drawn in 3D.
/// </summary>
public static class MeshHelper
{
	/// <summary>
	/// Adds a flat hexagon of radius 1, pointy at the top, coloured per vertex, facing -Z. It is
	/// made as a holder under parent with the mesh on a child scaled by scale; the child's renderer
	/// is returned, so callers can move the whole icon through renderer.transform.parent.
	/// </summary>
	public static MeshRenderer GenerateHexagon(Transform parent, int layer, Color color, float scale)
	{
		GameObject holder = new GameObject("Hexagon");
		holder.layer = layer;
		Transform holderTransform = holder.transform;
		holderTransform.SetParent(parent, false);
		holderTransform.localPosition = Vector3.zero;
		holderTransform.localRotation = Quaternion.identity;
		holderTransform.localScale = Vector3.one;

		GameObject meshObject = new GameObject("Mesh");
		meshObject.layer = layer;
		Transform meshTransform = meshObject.transform;
		meshTransform.SetParent(holderTransform, false);
		meshTransform.localPosition = Vector3.zero;
		meshTransform.localRotation = Quaternion.identity;
		meshTransform.localScale = new Vector3(scale, scale, scale);

		MeshFilter filter = meshObject.AddComponent<MeshFilter>();
		filter.mesh = CreateHexagonMesh(color);
		MeshRenderer renderer = meshObject.AddComponent<MeshRenderer>();
		renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		return renderer;
	}

	/// <summary>
	/// Centre vertex plus six corners starting at the top and going clockwise; UVs map the
	/// hexagon's bounding square onto 0..1.
	/// </summary>
	public static Mesh CreateHexagonMesh(Color color)
	{
		Vector3[] vertices = new Vector3[7];
		Vector2[] uvs = new Vector2[7];
		Vector3[] normals = new Vector3[7];
		Color[] colors = new Color[7];
		int[] triangles = new int[18];

		vertices[0] = Vector3.zero;
		for (int i = 0; i < 6; i++)
		{
			float angle = (90f - 60f * i) * Mathf.Deg2Rad;
			vertices[i + 1] = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
		}

		for (int i = 0; i < 7; i++)
		{
			uvs[i] = new Vector2(vertices[i].x * 0.5f + 0.5f, vertices[i].y * 0.5f + 0.5f);
			normals[i] = new Vector3(0f, 0f, -1f);
			colors[i] = color;
		}

		// Clockwise as seen from -Z, so the front faces the camera.
		for (int i = 0; i < 6; i++)
		{
			triangles[i * 3] = 0;
			triangles[i * 3 + 1] = i + 1;
			triangles[i * 3 + 2] = (i + 1) % 6 + 1;
		}

		Mesh mesh = new Mesh();
		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.normals = normals;
		mesh.colors = colors;
		mesh.triangles = triangles;
		mesh.RecalculateBounds();
		return mesh;
	}
}
