using UnityEngine;
using DG.Tweening;

/// <summary>
/// Shows one rank sticker: a quad with the rank's texture on the sticker front and back
/// materials, recoloured when its rank list remaps colours. A rank not held shows as a faint
/// outline (see SetHasRank). As a button it reports its index, page and held state when pressed through its
/// collider.
/// </summary>
public class RankDisplayButton : MonoBehaviour
{
	public delegate void RankButtonEvent(int index, RankPage page, bool hasRank);
	public event RankButtonEvent EventButtonPressed;

	private const float STICKER_SIZE = 100f;
	private const float NOT_HELD_ALPHA = 0.25f;

	[SerializeField] private MeshRenderer _renderer;

	private Material _frontMaterial;
	private Material _backMaterial;
	private BoxCollider2D _collider;
	private int _shaderIdAlpha;
	private bool _isButton;
	private bool _pressed;

	public RankEntry Rank { get; private set; }
	public RankPage Page { get; private set; }
	public int Index { get; private set; }
	public bool HasRank { get; private set; }
	public bool IsBlank { get; private set; }

	/// <summary>
	/// isButton makes the sticker pressable; flat lays it flat instead of slightly curled; popIn
	/// grows it from nothing.
	/// </summary>
	public void InitSticker(int index, RankEntry rank, RankPage page, bool isButton = true, bool flat = false, bool popIn = false)
	{
		Index = index;
		Rank = rank;
		Page = page;
		IsBlank = false;
		HasRank = true;

		Build();
		SetMaterials(rank, page);
		SetCurl(flat);
		SetButton(isButton);

		_renderer.enabled = true;
		ApplyAlpha();

		if (popIn)
		{
			Transform t = _renderer.transform;
			Vector3 scale = t.localScale;
			t.DOKill();
			t.localScale = Vector3.zero;
			t.DOScale(scale, 0.3f).SetEase(Ease.OutBack);
		}
	}

	/// <summary>
	/// A sticker with no rank: the outline only, pressable only when isButton is set.
	/// </summary>
	public void InitBlankSticker(bool isButton = false)
	{
		Build();
		Rank = new RankEntry();
		IsBlank = true;
		HasRank = false;
		_frontMaterial.mainTexture = null;
		_backMaterial.mainTexture = null;
		SetButton(isButton);
		_renderer.enabled = true;
		ApplyAlpha();
	}

	public void SetHasRank(bool hasRank)
	{
		HasRank = hasRank;
		if (_renderer != null)
		{
			ApplyAlpha();
		}
	}

	/// <summary>
	/// The sticker's world scale along x, which a flying sticker takes on to land here.
	/// </summary>
	public float GetGlobalScale()
	{
		return transform.lossyScale.x;
	}

	private void Build()
	{
		if (_frontMaterial != null)
		{
			return;
		}

		_shaderIdAlpha = Shader.PropertyToID("_Alpha");
		_frontMaterial = new Material(Resources.Load<Material>("Materials/Sticker_BlendCurlFrontRGB"));
		_backMaterial = new Material(Resources.Load<Material>("Materials/Sticker_BlendCurlBackRGB"));

		if (_renderer == null)
		{
			GameObject quad = new GameObject("Sticker");
			quad.layer = gameObject.layer;
			quad.transform.SetParent(transform, false);
			quad.transform.localScale = new Vector3(STICKER_SIZE, STICKER_SIZE, STICKER_SIZE);

			MeshFilter filter = quad.AddComponent<MeshFilter>();
			filter.mesh = CreateQuad();
			_renderer = quad.AddComponent<MeshRenderer>();
		}

		_renderer.materials = new Material[] { _frontMaterial, _backMaterial };
	}

	private static Mesh CreateQuad()
	{
		Mesh mesh = new Mesh();
		mesh.vertices = new Vector3[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(-0.5f, 0.5f, 0) };
		mesh.triangles = new int[] { 2, 1, 0, 3, 2, 0 };
		mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
		mesh.normals = new Vector3[] { Vector3.back, Vector3.back, Vector3.back, Vector3.back };
		return mesh;
	}

	private void SetMaterials(RankEntry rank, RankPage page)
	{
		RankListObject rankList = AbstractSingleton<SaveLoadManager>.Instance.GetRankList(page);
		if (rankList != null && rankList.RemapColor)
		{
			RankHelper.SetColour(_frontMaterial, rankList.ColorMap);
			RankHelper.SetColour(_backMaterial, rankList.ColorMap);
		}

		_frontMaterial.mainTexture = rank.Texture;
		_backMaterial.mainTexture = rank.Texture;
	}

	private void SetCurl(bool flat)
	{
		// The same curl values SimpleStickerCurl drives; a flat sticker has no curled corner.
		float radius = flat ? 0f : 0.2f;
		float start = flat ? 1f : 0.75f;
		_frontMaterial.SetFloat("_Radius1", radius);
		_frontMaterial.SetFloat("_AffectedStart1", start);
		_backMaterial.SetFloat("_Radius1", radius);
		_backMaterial.SetFloat("_AffectedStart1", start);
	}

	private void SetButton(bool isButton)
	{
		_isButton = isButton;

		if (isButton && _collider == null)
		{
			_collider = gameObject.AddComponent<BoxCollider2D>();
			_collider.size = new Vector2(STICKER_SIZE, STICKER_SIZE);
		}

		if (_collider != null)
		{
			_collider.enabled = isButton;
		}
	}

	private void ApplyAlpha()
	{
		float alpha = HasRank ? 1f : NOT_HELD_ALPHA;
		_frontMaterial.SetFloat(_shaderIdAlpha, alpha);
		_backMaterial.SetFloat(_shaderIdAlpha, alpha);
	}

	private void OnMouseDown()
	{
		_pressed = _isButton;
	}

	private void OnMouseUpAsButton()
	{
		if (!_pressed)
		{
			return;
		}

		_pressed = false;

		if (EventButtonPressed != null)
		{
			EventButtonPressed(Index, Page, HasRank);
		}
	}
}
