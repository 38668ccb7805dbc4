using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using KamiModel;
using UnityEngine;

/// <summary>
/// The visual puzzle: tiles, region outlines, builder grid lines and the hexagon a finished puzzle
/// wraps into, under one parent that flies between a level button and the play position.
///
/// Layout: PuzzleParent (placed by PuzzleLayout) holds the region outlines, drawn in screen-up
/// space, and a child turned 90 degrees that holds the tiles in tile space, where grid x runs up
/// the screen.
/// </summary>
public class PuzzleView : DependancyBehaviour
{
	/// <summary>
	/// Seconds the finished hexagon takes to fly onto its level button.
	/// </summary>
	public const float END_SCORE_LAND_TIME = 0.8f;

	private const float ENTER_TIME = 0.6f;
	private const float RETURN_TIME = 0.5f;
	private const float LAND_WAIT = 1.2f;
	private const float DROP_TIME = 0.5f;
	private const float DROP_DISTANCE = 150f;
	private const float MIN_ZOOM = 0.75f;
	private const float MAX_ZOOM = 3f;
	private const float WRAP_DEPTH = -0.1f;

	public delegate void PuzzleViewEvent();

	public event PuzzleViewEvent EventPuzzleCompleteLanded;

	private bool _isTemp;
	private bool _arMode;
	private bool _animatingIn;
	private bool _wrapPlaced;
	private bool _regionsStarted;

	private Transform _puzzleParent;
	private Transform _rotator;
	private PuzzleTilesView _tilesView;
	private PuzzleRegionsView _regionsView;
	private FinalWrap _finalWrap;
	private MeshRenderer _gridLines;

	private PaletteController _paletteController;
	private Camera _uiCamera;
	private PuzzleModel _puzzle;

	private Vector3 _playPosition;
	private Vector3 _playScale = Vector3.one;
	private Coroutine _landRoutine;

	public PaletteController ColorPalette
	{
		get { return _paletteController; }
	}

	public Camera Camera { get; private set; }

	/// <summary>
	/// Builds the view. A temp view (for screenshots) draws on the photo layer and has no region
	/// outlines, grid lines or wrap.
	/// </summary>
	public void Init(bool isTemp)
	{
		_isTemp = isTemp;

		_puzzleParent = new GameObject("PuzzleParent").transform;
		_puzzleParent.SetParent(transform, false);
		_playPosition = _puzzleParent.localPosition;
		_playScale = _puzzleParent.localScale;

		_rotator = new GameObject("TileSpace").transform;
		_rotator.SetParent(_puzzleParent, false);
		_rotator.localRotation = Quaternion.Euler(0f, 0f, 90f);

		// The tiles view bakes its own world transform into the combined tile mesh and turns that
		// mesh back by 90 degrees, so it is built at the origin turned by 90 degrees and only then
		// moved into place.
		GameObject tilesObject = new GameObject("PuzzleTiles");
		tilesObject.transform.position = Vector3.zero;
		tilesObject.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
		tilesObject.transform.localScale = Vector3.one;
		_tilesView = tilesObject.AddComponent<PuzzleTilesView>();
		_tilesView.Init(this, isTemp);
		tilesObject.transform.SetParent(_rotator, false);
		tilesObject.transform.localPosition = Vector3.zero;
		tilesObject.transform.localRotation = Quaternion.identity;
		tilesObject.transform.localScale = Vector3.one;

		if (!isTemp)
		{
			GameObject regionsObject = new GameObject("PuzzleRegions");
			regionsObject.layer = LayerMask.NameToLayer("PuzzleEdges");
			regionsObject.transform.SetParent(_puzzleParent, false);
			// Just in front of the tiles.
			regionsObject.transform.localPosition = new Vector3(0f, 0f, -0.05f);
			_regionsView = regionsObject.AddComponent<PuzzleRegionsView>();

			_gridLines = CreateGridLines();
			_gridLines.enabled = false;
		}
	}

	public void SetInfo(PaletteController paletteController, Camera camera, bool arMode)
	{
		if (_paletteController != null)
		{
			_paletteController.EventPaletteChanged -= HandlePaletteChanged;
			_paletteController.Release();
		}

		_paletteController = paletteController;
		_paletteController.Retain();
		_paletteController.EventPaletteChanged += HandlePaletteChanged;
		Camera = camera;
		SetARMode(arMode);

		_tilesView.SetPalette(paletteController);
	}

	public void SetUICamera(Camera uiCamera)
	{
		_uiCamera = uiCamera;
	}

	public void SetARMode(bool arMode)
	{
		_arMode = arMode;
		if (_paletteController != null)
		{
			_paletteController.ARMode = arMode;
		}
	}

	public Transform GetPuzzleParent()
	{
		return _puzzleParent;
	}

	public PuzzleTilesView GetTilesView()
	{
		return _tilesView;
	}

	public Transform GetTilesTransform()
	{
		return _tilesView.transform;
	}

	#region Puzzle

	/// <summary>
	/// Shows the given model. Temp views skip the region outlines.
	/// </summary>
	public void SetPuzzle(PuzzleModel puzzle, bool isTemp)
	{
		RemovePuzzle();

		_puzzle = puzzle;
		_puzzle.Retain();
		_wrapPlaced = false;
		if (_finalWrap != null)
		{
			_finalWrap.AnimEnd(false);
		}

		_tilesView.SetPuzzle(puzzle);

		if (_regionsView != null && !isTemp && !_isTemp)
		{
			if (!_regionsStarted)
			{
				_regionsStarted = true;
				_regionsView.Init(puzzle, _paletteController);
			}
			else
			{
				_regionsView.SetPuzzle(puzzle, _paletteController);
			}
		}
	}

	public void RemovePuzzle()
	{
		_tilesView.RemovePuzzle();

		if (_regionsView != null && _regionsStarted)
		{
			_regionsView.RemovePuzzle();
		}

		if (_puzzle != null)
		{
			_puzzle.Release();
			_puzzle = null;
		}
	}

	/// <summary>
	/// Clears every tile to transparent and lets go of the tiles' models.
	/// </summary>
	public void DisableTiles()
	{
		List<TileView> tiles = _tilesView.Tiles;
		if (tiles != null)
		{
			for (int i = 0; i < tiles.Count; i++)
			{
				tiles[i].EndView();
			}
		}
		_tilesView.SetFullMeshColorsDirty();
	}

	public void DestroyTiles()
	{
		RemovePuzzle();
		DisableTiles();
		_tilesView.ResetPools();
		if (_finalWrap != null)
		{
			_finalWrap.AnimEnd(false);
		}
	}

	public void HideTiles()
	{
		_tilesView.gameObject.SetActive(false);
	}

	public void ShowTiles()
	{
		_tilesView.gameObject.SetActive(true);
	}

	public void RefreshPaletteSettings()
	{
		_tilesView.RefreshPaletteSettings();
		RecolourTiles();
	}

	public void UpdateFullColorList()
	{
		_tilesView.UpdateFullColorList();
	}

	/// <summary>
	/// Low power mode changed: materials are reloaded and region outlines switched to match.
	/// </summary>
	public void GraphicsModeChanged()
	{
		if (_paletteController != null && _paletteController.GetPalette() != null)
		{
			_paletteController.SetPalette(_paletteController.GetPalette());
		}
		else
		{
			RefreshPaletteSettings();
		}

		if (_regionsView != null && _regionsStarted && _puzzle != null)
		{
			_regionsView.SetPuzzle(_puzzle, _paletteController);
			_puzzle.RefreshRegions();
		}
	}

	private void HandlePaletteChanged()
	{
		RefreshPaletteSettings();
	}

	private void RecolourTiles()
	{
		List<TileView> tiles = _tilesView.Tiles;
		if (tiles == null)
		{
			return;
		}
		for (int i = 0; i < tiles.Count; i++)
		{
			if (tiles[i].Tile != null)
			{
				tiles[i].RevertColor();
			}
		}
		_tilesView.SetFullMeshColorsDirty();
	}

	#endregion

	#region Showing and moving

	public void ToggleGridLines(bool enabled)
	{
		if (_gridLines != null)
		{
			_gridLines.enabled = enabled;
		}
	}

	public void TogglePuzzle(bool visible)
	{
		_puzzleParent.gameObject.SetActive(visible);
	}

	public bool IsAnimatingIn()
	{
		return _animatingIn;
	}

	/// <summary>
	/// Flies the puzzle up from a level button (a position in the UI camera's world, and a scale
	/// relative to the full puzzle) to its play position. A time multiplier of 0 places it at once.
	/// </summary>
	public void EnterPuzzle(Vector3 startPos, Vector3 buttonScale, float timeMult = 1f)
	{
		StopLanding();
		_puzzleParent.DOKill();
		TogglePuzzle(true);

		_playPosition = PuzzleLayout.GetPuzzlePosition();
		_playScale = PuzzleLayout.GetPuzzleScale();

		if (timeMult <= 0f)
		{
			_puzzleParent.localPosition = _playPosition;
			_puzzleParent.localScale = _playScale;
			_animatingIn = false;
			return;
		}

		Vector3 start = UIToPuzzleLocal(startPos);
		start.z = _playPosition.z;
		_puzzleParent.localPosition = start;
		_puzzleParent.localScale = Vector3.Scale(_playScale, buttonScale);

		_animatingIn = true;
		float time = ENTER_TIME * timeMult;
		_puzzleParent.DOScale(_playScale, time).SetEase(Ease.OutQuad);
		_puzzleParent.DOLocalMove(_playPosition, time).SetEase(Ease.OutQuad).OnComplete(() => _animatingIn = false);
	}

	/// <summary>
	/// Flies the puzzle back down onto its level button and hides it there. A blank puzzle has
	/// nothing to show on the button, so it is hidden straight away.
	/// </summary>
	public void ReturnPuzzle(Vector3 destPos, Vector3 destScale, LevelInfo levelInfo, float timeMult = 1f)
	{
		_puzzleParent.DOKill();
		_animatingIn = false;

		if (levelInfo == null || levelInfo.BlankLevel || timeMult <= 0f)
		{
			TogglePuzzle(false);
			return;
		}

		Vector3 dest = UIToPuzzleLocal(destPos);
		dest.z = _playPosition.z;

		float time = RETURN_TIME * timeMult;
		_puzzleParent.DOScale(Vector3.Scale(_playScale, destScale), time).SetEase(Ease.InOutQuad);
		_puzzleParent.DOLocalMove(dest, time).SetEase(Ease.InOutQuad).OnComplete(() => TogglePuzzle(false));
	}

	/// <summary>
	/// Builder pan and pinch: moves the puzzle by a world delta and scales it by a ratio, keeping
	/// the zoom within limits.
	/// </summary>
	public void MultitouchTransform(Vector3 delta, float scale)
	{
		if (float.IsNaN(scale) || float.IsInfinity(scale) || scale <= 0f)
		{
			scale = 1f;
		}

		_puzzleParent.DOKill();
		_puzzleParent.position += delta;

		float baseScale = Mathf.Abs(_playScale.x) > 0f ? _playScale.x : 1f;
		float zoom = Mathf.Clamp(_puzzleParent.localScale.x * scale / baseScale, MIN_ZOOM, MAX_ZOOM);
		_puzzleParent.localScale = new Vector3(_playScale.x * zoom, _playScale.y * zoom, _playScale.z);
	}

	/// <summary>
	/// After a pinch that left the puzzle smaller than its play size, it settles back.
	/// </summary>
	public void MultitouchEnd()
	{
		if (_puzzleParent.localScale.x < _playScale.x)
		{
			_puzzleParent.DOScale(_playScale, 0.3f).SetEase(Ease.OutQuad);
			_puzzleParent.DOLocalMove(_playPosition, 0.3f).SetEase(Ease.OutQuad);
		}
	}

	#endregion

	#region Input

	public bool GetWorldOnPuzzleForScreenspace(Vector2 screenSpace, ref Vector3 world, bool allowOverPuzzleOnly = false)
	{
		Vector3 hit;
		if (!RaycastPuzzle(screenSpace, out hit))
		{
			return false;
		}

		if (allowOverPuzzleOnly && !TriangleUtils.CheckLocalInBounds((Vector2)_tilesView.transform.InverseTransformPoint(hit)))
		{
			return false;
		}

		world = hit;
		return true;
	}

	/// <summary>
	/// The point under a screen position in tile space, as used by TriangleUtils.
	/// </summary>
	public bool GetLocalOnPuzzleForScreenspace(Vector2 screenSpace, ref Vector3 local, bool allowOverPuzzleOnly = false)
	{
		Vector3 hit;
		if (!RaycastPuzzle(screenSpace, out hit))
		{
			return false;
		}

		Vector3 tileLocal = _tilesView.transform.InverseTransformPoint(hit);
		if (allowOverPuzzleOnly && !TriangleUtils.CheckLocalInBounds((Vector2)tileLocal))
		{
			return false;
		}

		tileLocal.z = 0f;
		local = tileLocal;
		return true;
	}

	private bool RaycastPuzzle(Vector2 screenSpace, out Vector3 hit)
	{
		hit = Vector3.zero;
		if (Camera == null || !_puzzleParent.gameObject.activeInHierarchy)
		{
			return false;
		}

		Transform tiles = _tilesView.transform;
		Plane plane = new Plane(tiles.forward, tiles.position);
		Ray ray = Camera.ScreenPointToRay(new Vector3(screenSpace.x, screenSpace.y, 0f));
		float enter;
		if (!plane.Raycast(ray, out enter))
		{
			return false;
		}

		hit = ray.GetPoint(enter);
		return true;
	}

	/// <summary>
	/// Level buttons live in the UI camera's world. Their point on screen is carried onto the plane
	/// of the puzzle as the puzzle camera sees it, in the puzzle parent's parent space.
	/// </summary>
	private Vector3 UIToPuzzleLocal(Vector3 uiWorld)
	{
		Transform space = _puzzleParent.parent;
		Vector3 world = uiWorld;

		if (_uiCamera != null && Camera != null && _uiCamera != Camera)
		{
			Vector3 screen = _uiCamera.WorldToScreenPoint(uiWorld);
			Vector3 planePoint = space != null ? space.TransformPoint(_playPosition) : _playPosition;
			Plane plane = new Plane(Vector3.back, planePoint);
			Ray ray = Camera.ScreenPointToRay(new Vector3(screen.x, screen.y, 0f));
			float enter;
			if (plane.Raycast(ray, out enter))
			{
				world = ray.GetPoint(enter);
			}
		}

		return space != null ? space.InverseTransformPoint(world) : world;
	}

	/// <summary>
	/// A world scale in the UI camera's world made into the same size on screen in the puzzle
	/// camera's world, measured at the given puzzle-world point.
	/// </summary>
	private float UIToPuzzleScale(Vector3 uiWorld, float uiScale, Vector3 puzzleWorld)
	{
		if (_uiCamera == null || Camera == null || _uiCamera == Camera)
		{
			return uiScale;
		}

		Vector3 a = _uiCamera.WorldToScreenPoint(uiWorld);
		Vector3 b = _uiCamera.WorldToScreenPoint(uiWorld + Vector3.right * uiScale);
		float pixels = Vector3.Distance(new Vector3(a.x, a.y, 0f), new Vector3(b.x, b.y, 0f));

		Vector3 c = Camera.WorldToScreenPoint(puzzleWorld);
		Vector3 d = Camera.WorldToScreenPoint(puzzleWorld + Vector3.right);
		float pixelsPerUnit = Vector3.Distance(new Vector3(c.x, c.y, 0f), new Vector3(d.x, d.y, 0f));

		return pixelsPerUnit > 0f ? pixels / pixelsPerUnit : uiScale;
	}

	#endregion

	#region Wrap and landing

	/// <summary>
	/// A hexagon segment started folding; the wrap shows it.
	/// </summary>
	public void StartedFinalWrapTransition(Transition transition)
	{
		FinalWrap wrap = GetFinalWrap();
		if (wrap == null)
		{
			return;
		}

		if (!_wrapPlaced)
		{
			_wrapPlaced = true;
			PlaceWrap(wrap);
			wrap.AnimBegin();
		}

		wrap.AnimSegment(transition);
	}

	/// <summary>
	/// After the wrap has played (zoomTime), the hexagon rests while its sticker shows, then either
	/// flies onto the level's score icon or drops away, and the puzzle is hidden.
	/// </summary>
	public void DoLandScoreAnimation(float zoomTime, Vector3 localZoomPos, IScreenshotHoldable levelSelectButton, ScoreIcon levelScoreIcon, int badgeNumber, bool shouldLand)
	{
		StopLanding();
		_landRoutine = StartCoroutine(LandRoutine(zoomTime, localZoomPos, levelSelectButton, levelScoreIcon, badgeNumber, shouldLand));
	}

	private IEnumerator LandRoutine(float zoomTime, Vector3 localZoomPos, IScreenshotHoldable holder, ScoreIcon scoreIcon, int badgeNumber, bool shouldLand)
	{
		_tilesView.InformStartedWrap();

		FinalWrap wrap = GetFinalWrap();
		if (wrap != null && !_wrapPlaced)
		{
			_wrapPlaced = true;
			PlaceWrap(wrap, localZoomPos);
			wrap.AnimBegin();
		}

		yield return new WaitForSeconds(zoomTime);

		if (wrap != null)
		{
			wrap.AnimEnd(true);
			if (badgeNumber > 0)
			{
				wrap.StickerAnimate(BadgeStyle(badgeNumber));
			}
		}

		yield return new WaitForSeconds(LAND_WAIT);

		if (wrap != null)
		{
			Transform wrapTransform = wrap.transform;
			// Freed from the puzzle so it can fly while the puzzle is put away.
			wrapTransform.SetParent(null, true);

			if (shouldLand && scoreIcon != null)
			{
				Vector3 landPos = scoreIcon.GetLandPos();
				Vector3 target = UIToPuzzleWorld(landPos, wrapTransform.position.z);
				float landScale = UIToPuzzleScale(landPos, scoreIcon.GetLandScale().x, target);

				wrapTransform.DOMove(target, END_SCORE_LAND_TIME).SetEase(Ease.InOutQuad);
				wrapTransform.DOScale(new Vector3(landScale, landScale, landScale), END_SCORE_LAND_TIME).SetEase(Ease.InOutQuad);
				yield return new WaitForSeconds(END_SCORE_LAND_TIME);

				if (holder != null && holder.GetLevelInfo() != null)
				{
					ScoreHelper.SetScore(scoreIcon, holder.GetLevelInfo());
				}
			}
			else
			{
				wrapTransform.DOMove(wrapTransform.position + Vector3.down * DROP_DISTANCE, DROP_TIME).SetEase(Ease.InQuad);
				yield return new WaitForSeconds(DROP_TIME);
			}

			wrap.AnimEnd(false);
			wrapTransform.DOKill();
			PlaceWrap(wrap);
		}

		TogglePuzzle(false);
		_landRoutine = null;

		if (EventPuzzleCompleteLanded != null)
		{
			EventPuzzleCompleteLanded();
		}
	}

	private void StopLanding()
	{
		if (_landRoutine != null)
		{
			StopCoroutine(_landRoutine);
			_landRoutine = null;
			if (_finalWrap != null)
			{
				_finalWrap.transform.DOKill();
				_finalWrap.AnimEnd(false);
				PlaceWrap(_finalWrap);
			}
		}
	}

	private Vector3 UIToPuzzleWorld(Vector3 uiWorld, float z)
	{
		if (_uiCamera == null || Camera == null || _uiCamera == Camera)
		{
			return uiWorld;
		}

		Vector3 screen = _uiCamera.WorldToScreenPoint(uiWorld);
		Plane plane = new Plane(Vector3.back, new Vector3(0f, 0f, z));
		Ray ray = Camera.ScreenPointToRay(new Vector3(screen.x, screen.y, 0f));
		float enter;
		return plane.Raycast(ray, out enter) ? ray.GetPoint(enter) : uiWorld;
	}

	private static ScoreIconStyle BadgeStyle(int badgeNumber)
	{
		if (badgeNumber >= 3)
		{
			return ScoreIconStyle.Perfect;
		}
		return badgeNumber == 2 ? ScoreIconStyle.Okay : ScoreIconStyle.Fail;
	}

	private FinalWrap GetFinalWrap()
	{
		if (_isTemp)
		{
			return null;
		}

		if (_finalWrap == null)
		{
			GameObject wrapObject = new GameObject("FinalWrap");
			_finalWrap = wrapObject.AddComponent<FinalWrap>();
			PlaceWrap(_finalWrap);
			_finalWrap.AnimEnd(false);
		}
		return _finalWrap;
	}

	private void PlaceWrap(FinalWrap wrap)
	{
		Vector3 centre = _puzzle != null && _puzzle.ExitManager != null ? _puzzle.ExitManager.TileFinalZoom : Vector3.zero;
		PlaceWrap(wrap, centre);
	}

	/// <summary>
	/// The wrap's hexagon has corners at radius 1 pointing up; in tile space the six triangles
	/// round a grid corner have theirs along the grid axis, so it is turned by 30 degrees and
	/// scaled to a tile.
	/// </summary>
	private void PlaceWrap(FinalWrap wrap, Vector3 tileLocalCentre)
	{
		Transform wrapTransform = wrap.transform;
		wrapTransform.SetParent(_tilesView.transform, false);
		wrapTransform.localPosition = new Vector3(tileLocalCentre.x, tileLocalCentre.y, WRAP_DEPTH);
		wrapTransform.localRotation = Quaternion.Euler(0f, 0f, 30f);
		wrapTransform.localScale = new Vector3(TriangleUtils.GRID_SIZE, TriangleUtils.GRID_SIZE, TriangleUtils.GRID_SIZE);
	}

	#endregion

	#region Grid lines

	/// <summary>
	/// Thin quads along the three line directions of the triangle grid, for every in-bounds tile
	/// edge, drawn just in front of the tiles in tile space.
	/// </summary>
	private MeshRenderer CreateGridLines()
	{
		const float width = 0.12f;
		List<Vector3> vertices = new List<Vector3>();
		List<int> triangles = new List<int>();
		HashSet<long> drawn = new HashSet<long>();

		for (int x = -10; x < 11; x++)
		{
			for (int y = -5; y < 5; y++)
			{
				for (int side = 0; side < 2; side++)
				{
					TileLocation location = new TileLocation(x, y, side);
					if (!TriangleUtils.CheckLocationInBounds(location))
					{
						continue;
					}

					// Grid corners of the triangle: up tiles (x,y),(x+1,y),(x,y+1); down tiles
					// (x+1,y+1),(x,y+1),(x+1,y).
					Vector2[] corners = side == 0
						? new Vector2[] { new Vector2(x, y), new Vector2(x + 1, y), new Vector2(x, y + 1) }
						: new Vector2[] { new Vector2(x + 1, y + 1), new Vector2(x, y + 1), new Vector2(x + 1, y) };

					for (int i = 0; i < 3; i++)
					{
						Vector2 a = corners[i];
						Vector2 b = corners[(i + 1) % 3];
						long key = EdgeKey(a, b);
						if (!drawn.Add(key))
						{
							continue;
						}
						AddLine(vertices, triangles, TriangleUtils.GridToLocal(a), TriangleUtils.GridToLocal(b), width);
					}
				}
			}
		}

		Mesh mesh = new Mesh();
		mesh.vertices = vertices.ToArray();
		mesh.triangles = triangles.ToArray();
		mesh.RecalculateBounds();

		GameObject linesObject = new GameObject("GridLines");
		linesObject.layer = LayerMask.NameToLayer("PuzzleTiles");
		linesObject.transform.SetParent(_rotator, false);
		linesObject.transform.localPosition = new Vector3(0f, 0f, -0.02f);
		linesObject.AddComponent<MeshFilter>().sharedMesh = mesh;
		MeshRenderer renderer = linesObject.AddComponent<MeshRenderer>();
		renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		renderer.sharedMaterial = Resources.Load<Material>("Materials/GridLines");
		return renderer;
	}

	private static long EdgeKey(Vector2 a, Vector2 b)
	{
		long ka = ((long)(a.x + 100) << 16) | (long)(a.y + 100);
		long kb = ((long)(b.x + 100) << 16) | (long)(b.y + 100);
		return ka < kb ? (ka << 32) | kb : (kb << 32) | ka;
	}

	private static void AddLine(List<Vector3> vertices, List<int> triangles, Vector3 from, Vector3 to, float width)
	{
		Vector3 direction = (to - from).normalized;
		Vector3 offset = new Vector3(-direction.y, direction.x, 0f) * (width * 0.5f);
		int start = vertices.Count;
		vertices.Add(from - offset);
		vertices.Add(from + offset);
		vertices.Add(to + offset);
		vertices.Add(to - offset);
		triangles.Add(start);
		triangles.Add(start + 1);
		triangles.Add(start + 2);
		triangles.Add(start);
		triangles.Add(start + 2);
		triangles.Add(start + 3);
	}

	#endregion

	private void OnDestroy()
	{
		StopLanding();
		RemovePuzzle();

		if (_paletteController != null)
		{
			_paletteController.EventPaletteChanged -= HandlePaletteChanged;
			_paletteController.Release();
			_paletteController = null;
		}

		if (_finalWrap != null)
		{
			Destroy(_finalWrap.gameObject);
		}

		if (_puzzleParent != null)
		{
			Destroy(_puzzleParent.gameObject);
		}
	}
}
