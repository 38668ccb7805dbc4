using UnityEngine;
using UnityEngine.EventSystems;

namespace LandeTor
{
	/// <summary>
	/// One tappable colour (or texture) of a palette bar. It draws a quad of its colour the size of
	/// its rect, can show a selection corner, and reports taps with its one-based colour index.
	/// </summary>
	[RequireComponent(typeof(RectTransform), typeof(BoxCollider2D))]
	public class ColorSlot : MonoBehaviour, IPointerClickHandler
	{
		public delegate void ColorSlotEvent(int colorIndex);

		public event ColorSlotEvent EventButtonPressed;

		private const float FRONT_Z = -20f;
		private const float MIDDLE_Z = 0f;
		private const float BACK_Z = 20f;
		private const float CORNER_SIZE = 0.18f;

		private MeshRenderer _quad;
		private Transform _selectionCorner;

		private Material _material;
		private PaletteTextureEntry _textureEntry;
		private bool _usesTexture;
		private bool _wide;
		private bool _inputsBlocked;

		public int ColorIndex { get; private set; }
		public int SlotNumber { get; private set; }
		public Color Color { get; private set; }
		public bool Selected { get; private set; }

		public Material SlotMaterial
		{
			get
			{
				EnsureParts();
				return _material;
			}
		}

		private void Awake()
		{
			// A slot cloned from another arrives holding the original's material; it draws its own colour.
			_material = null;
			EnsureParts();
		}

		/// <summary>
		/// The quad and corner are found by name among the slot's own children, so a slot cloned
		/// from another uses its own copies.
		/// </summary>
		private void EnsureParts()
		{
			if (_quad == null || _quad.transform.parent != transform)
			{
				Transform found = transform.Find("Quad");
				_quad = found != null ? found.GetComponent<MeshRenderer>() : null;
				_material = null;
			}
			if (_quad == null)
			{
				GameObject quadObject = new GameObject("Quad");
				quadObject.layer = gameObject.layer;
				quadObject.transform.SetParent(transform, false);
				quadObject.AddComponent<MeshFilter>().sharedMesh = CreateQuad();
				_quad = quadObject.AddComponent<MeshRenderer>();
			}

			if (_material == null)
			{
				Material template = Resources.Load<Material>("Materials/ColorSlot");
				_material = template != null ? new Material(template) : new Material(Shader.Find("Unlit/Color"));
				_material.color = Color;
				_quad.sharedMaterial = _material;
			}

			if (_selectionCorner == null || _selectionCorner.parent != transform)
			{
				_selectionCorner = transform.Find("SelectionCorner");
			}
			if (_selectionCorner == null)
			{
				GameObject corner = new GameObject("SelectionCorner");
				corner.layer = gameObject.layer;
				corner.transform.SetParent(transform, false);
				corner.AddComponent<MeshFilter>().sharedMesh = CreateQuad();
				MeshRenderer cornerRenderer = corner.AddComponent<MeshRenderer>();
				cornerRenderer.sharedMaterial = Resources.Load<Material>("Materials/SelectionCorner");
				_selectionCorner = corner.transform;
			}
			_selectionCorner.gameObject.SetActive(Selected);
		}

		/// <summary>
		/// Shows a flat colour. Slot number and colour index are one-based.
		/// </summary>
		public void InitColor(Color color, Vector2 size, int slotNumber, int colorIndex, bool wide)
		{
			EnsureParts();
			_usesTexture = false;
			Color = color;
			SlotNumber = slotNumber;
			ColorIndex = colorIndex;
			_wide = wide;

			_material.color = color;
			_material.mainTexture = null;
			SetSize(size);
		}

		/// <summary>
		/// Shows a palette texture. A slot in the wide layout sits in a panel turned by 90 degrees,
		/// so the texture's scale axes are swapped to keep it upright.
		/// </summary>
		public void InitTexture(PaletteTextureEntry texture, Vector2 size, int slotNumber, int colorIndex, bool wide, bool active)
		{
			EnsureParts();
			_usesTexture = true;
			_textureEntry = texture;
			Color = texture.EdgeColor;
			SlotNumber = slotNumber;
			ColorIndex = colorIndex;
			_wide = wide;

			_material.color = Color.white;
			_material.mainTexture = texture.Texture;
			SetSize(size);
			UpdateTextureScaleY(active);
		}

		/// <summary>
		/// A full-height slot uses the texture's own scale; the shorter slot of the notched layout
		/// uses its notched-screen vertical scale, when it has one.
		/// </summary>
		public void UpdateTextureScaleY(bool active)
		{
			if (!_usesTexture)
			{
				return;
			}

			Vector2 scale = _textureEntry.ScaleInPalette != Vector2.zero ? _textureEntry.ScaleInPalette : _textureEntry.TextureScale;
			if (!active && _textureEntry.IPhoneXTextureScaleY > 0f)
			{
				scale.y = _textureEntry.IPhoneXTextureScaleY;
			}
			if (_wide)
			{
				scale = new Vector2(scale.y, scale.x);
			}
			_material.mainTextureScale = scale;
		}

		public void SetToFront()
		{
			SetDepth(FRONT_Z);
		}

		public void SetToMiddle()
		{
			SetDepth(MIDDLE_Z);
		}

		public void SetToBack()
		{
			SetDepth(BACK_Z);
		}

		/// <summary>
		/// Marks the slot as the active colour; the corner marker shows only when asked for.
		/// </summary>
		public void SetSelected(bool selected, bool showCorner)
		{
			EnsureParts();
			Selected = selected;
			_selectionCorner.gameObject.SetActive(selected && showCorner);
		}

		public void ToggleInputsBlocked(bool blocked)
		{
			_inputsBlocked = blocked;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			Press();
		}

		/// <summary>
		/// A tap: reported unless blocked here or UI input is not allowed.
		/// </summary>
		public void Press()
		{
			if (_inputsBlocked || !isActiveAndEnabled || !AbstractSingleton<InputManager>.Instance.InputAllowed(InputType.UI))
			{
				return;
			}

			if (EventButtonPressed != null)
			{
				EventButtonPressed(ColorIndex);
			}
		}

		/// <summary>
		/// Sizes the rect, the tap area and the drawn quad together.
		/// </summary>
		public void SetSize(Vector2 size)
		{
			EnsureParts();
			RectTransform rect = GetComponent<RectTransform>();
			rect.sizeDelta = size;

			BoxCollider2D boxCollider = GetComponent<BoxCollider2D>();
			if (boxCollider != null)
			{
				boxCollider.size = size;
			}

			_quad.transform.localScale = new Vector3(size.x, size.y, 1f);

			// The marker sits in the slot's top right corner as seen on screen; in the turned wide
			// panel that is the rect's bottom right.
			float corner = Mathf.Min(size.x, size.y) * CORNER_SIZE;
			_selectionCorner.localScale = new Vector3(corner, corner, 1f);
			_selectionCorner.localPosition = new Vector3(size.x * 0.5f - corner * 0.5f, (_wide ? -1f : 1f) * (size.y * 0.5f - corner * 0.5f), -1f);
		}

		private void SetDepth(float z)
		{
			Vector3 position = transform.localPosition;
			transform.localPosition = new Vector3(position.x, position.y, z);
		}

		private static Mesh CreateQuad()
		{
			Mesh mesh = new Mesh();
			mesh.vertices = new Vector3[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(0.5f, 0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f) };
			mesh.uv = new Vector2[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(0f, 1f) };
			mesh.triangles = new int[] { 0, 2, 1, 0, 3, 2 };
			mesh.RecalculateBounds();
			return mesh;
		}
	}
}
