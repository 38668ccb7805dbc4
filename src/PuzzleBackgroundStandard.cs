/*
 * Draws the backdrop as a child quad with its own material copy, created on first use, and pushes
 * colour and alpha into that material whenever either property is set. Apply builds first, so
 * setting Alpha or Color before Awake still finds a renderer.
 */
using UnityEngine;

/// <summary>
/// The paper backdrop behind a puzzle: a large quad in front of the camera it belongs to, faded
/// through Alpha and switched off altogether at 0.
/// </summary>
public class PuzzleBackgroundStandard : MonoBehaviour
{
	private const float DISTANCE = 200f;
	private const float SIZE = 2000f;

	[SerializeField] private Color _color = new Color(0.953f, 0.945f, 0.941f, 1f);

	private MeshRenderer _renderer;
	private Material _material;
	private int _alphaId;
	private float _alpha = 1f;

	public float Alpha
	{
		get { return _alpha; }
		set
		{
			_alpha = Mathf.Clamp01(value);
			Apply();
		}
	}

	public Color Color
	{
		get { return _color; }
		set
		{
			_color = value;
			Apply();
		}
	}

	private void Awake()
	{
		Build();
		Apply();
	}

	private void Build()
	{
		if (_renderer != null)
		{
			return;
		}

		_alphaId = Shader.PropertyToID("_Alpha");

		GameObject quad = new GameObject("Background");
		quad.layer = gameObject.layer;
		quad.transform.SetParent(transform, false);
		quad.transform.localPosition = new Vector3(0f, 0f, DISTANCE);
		quad.transform.localScale = new Vector3(SIZE, SIZE, 1f);

		Mesh mesh = new Mesh();
		mesh.vertices = new Vector3[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(-0.5f, 0.5f, 0) };
		// Clockwise winding seen from the parent's origin, so the quad's front face looks back
		// toward it.
		mesh.triangles = new int[] { 2, 1, 0, 3, 2, 0 };
		mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
		mesh.normals = new Vector3[] { Vector3.back, Vector3.back, Vector3.back, Vector3.back };

		quad.AddComponent<MeshFilter>().mesh = mesh;
		_renderer = quad.AddComponent<MeshRenderer>();

		Material source = Resources.Load<Material>("Materials/PuzzleBackground");
		// The copy keeps alpha changes off the shared asset; Unlit/Color is used when the resource
		// is missing.
		_material = source != null ? new Material(source) : new Material(Shader.Find("Unlit/Color"));
		_renderer.sharedMaterial = _material;
	}

	private void Apply()
	{
		Build();

		// Alpha scales the colour's own alpha: colour alpha 1 with Alpha 0.5 gives 0.5.
		_material.color = new Color(_color.r, _color.g, _color.b, _color.a * _alpha);
		_material.SetFloat(_alphaId, _alpha);
		// Because the setter clamps, any value at or below 0 hides the quad.
		_renderer.enabled = _alpha > 0f;
	}
}
