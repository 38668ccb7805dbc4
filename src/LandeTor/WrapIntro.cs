/*
 * Builds six triangle meshes at runtime and animates them from a single time value. Build runs
 * once, on first use, and gives each triangle a placed parent object plus a mesh child. Apply
 * turns _time into each triangle's visibility and rotation, and Update advances _time while
 * Playing. Init must come first, because the layer it reads is stamped on every object Build
 * creates.
 */
using UnityEngine;

namespace LandeTor
{
	/// <summary>
	/// The paper hexagon of the intro: six triangles that fold flat one after another to close
	/// the wrap. PlayFromStart runs the fold from the open state; GotoEnd shows it closed.
	/// </summary>
	public class WrapIntro : MonoBehaviour
	{
		private const int SEGMENTS = 6;
		private const float SEGMENT_TIME = 0.3f;
		private const float STAGGER = 0.15f;

		private Transform[] _segments;
		private Transform[] _meshes;
		private Material _material;
		private int _layer;
		private float _time;

		public bool Playing { get; private set; }
		/// <summary>
		/// 0.15 × 5 + 0.3 = 1.05 seconds: the last triangle starts turning at 0.75 s and ends at
		/// 1.05 s.
		/// </summary>
		public float Duration { get { return STAGGER * (SEGMENTS - 1) + SEGMENT_TIME; } }
		public float Progress { get { return Mathf.Clamp01(_time / Duration); } }

		public void Init(string layerName)
		{
			// Set before Build, since each created object takes this layer.
			_layer = LayerMask.NameToLayer(layerName);
			Build();
			SetLayer(transform);
		}

		public void PlayFromStart()
		{
			// Builds only on the first call; later calls reuse the same triangles.
			Build();
			_time = 0f;
			Playing = true;
			Apply();
			AbstractSingleton<SoundProxy>.Instance.PlayRandomSoundOnce(Sounds.PAPER_FOLDS, 0.4f);
		}

		public void GotoEnd()
		{
			Build();
			// With _time at Duration, every t clamps to 1, so all triangles show flat.
			_time = Duration;
			Playing = false;
			Apply();
		}

		private void Update()
		{
			if (!Playing)
			{
				return;
			}

			_time += Time.deltaTime;
			if (_time >= Duration)
			{
				// Clamped so the last frame applies exactly the end pose.
				_time = Duration;
				Playing = false;
			}
			Apply();
		}

		/// <summary>
		/// Each triangle turns from face-away (180 degrees) to flat over SEGMENT_TIME, starting
		/// STAGGER after the one before it, and is hidden until its turn starts.
		/// </summary>
		private void Apply()
		{
			for (int i = 0; i < SEGMENTS; i++)
			{
				// Example: at _time 0.45, triangle 2 started at 0.3, so t = 0.15 / 0.3 = 0.5.
				float t = Mathf.Clamp01((_time - i * STAGGER) / SEGMENT_TIME);
				// Smoothstep: it starts and ends with zero speed; t = 0.5 gives 0.5, which is a 90
				// degree turn.
				float eased = t * t * (3f - 2f * t);
				// At _time 0 even triangle 0 is hidden, because the test is strictly greater.
				_segments[i].gameObject.SetActive(_time >= Duration || _time > i * STAGGER);
				_meshes[i].localRotation = Quaternion.AngleAxis(180f * (1f - eased), Vector3.up);
			}
		}

		private void Build()
		{
			if (_segments != null)
			{
				return;
			}

			string matName = AbstractSingleton<SaveLoadManager>.Instance.GetLowPowerMode() ? "ScorePaperPrelitMenu" : "ScorePaperMenu";
			Material source = Resources.Load<Material>("Materials/" + matName);
			// A per-instance copy of the loaded material; if the resource is missing, the
			// renderers get null.
			_material = source != null ? new Material(source) : null;

			_segments = new Transform[SEGMENTS];
			_meshes = new Transform[SEGMENTS];
			for (int i = 0; i < SEGMENTS; i++)
			{
				BuildSegment(i);
			}
		}

		private void BuildSegment(int segment)
		{
			GameObject segmentObject = new GameObject("Triangle " + segment);
			segmentObject.layer = _layer;
			Transform trans = segmentObject.transform;
			trans.SetParent(transform, false);

			// Segments sit 60 degrees apart around a hexagon of radius 1, as FinalWrap's do.
			float angle = 240f - 60f * segment;
			trans.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);
			trans.localPosition = Quaternion.AngleAxis(-60f * segment, Vector3.forward) * new Vector3(0f, 1f, 0f);

			Vector3 rightVert = new Vector3(TriangleUtils.EQ_TRI_HEIGHT, 0.5f, 0f);
			Vector3[] verts =
			{
				Vector3.zero,
				new Vector3(0f, 1f, 0f),
				rightVert
			};

			Vector2[] uvs = new Vector2[3];
			for (int i = 0; i < 3; i++)
			{
				// The UVs are vertex positions in the hexagon's own space, so one texture runs on
				// across all six triangles.
				Vector3 hexPos = trans.localRotation * verts[i] + trans.localPosition;
				uvs[i] = new Vector2(hexPos.x, hexPos.y);
			}

			Mesh mesh = new Mesh();
			mesh.vertices = verts;
			mesh.triangles = new int[] { 0, 1, 2 };
			mesh.uv = uvs;
			mesh.normals = new Vector3[] { Vector3.back, Vector3.back, Vector3.back };

			GameObject meshObject = new GameObject("Mesh");
			meshObject.layer = _layer;
			// The mesh is a child so Apply can spin it about Y while the parent keeps its place in
			// the hexagon.
			meshObject.transform.SetParent(trans, false);
			meshObject.AddComponent<MeshFilter>().mesh = mesh;
			MeshRenderer renderer = meshObject.AddComponent<MeshRenderer>();
			renderer.sharedMaterial = _material;

			_segments[segment] = trans;
			_meshes[segment] = meshObject.transform;
		}

		private void SetLayer(Transform t)
		{
			// Recurses through every child so the whole hierarchy ends on the chosen layer.
			t.gameObject.layer = _layer;
			for (int i = 0; i < t.childCount; i++)
			{
				SetLayer(t.GetChild(i));
			}
		}
	}
}
