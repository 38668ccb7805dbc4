/*
 * Draws up to 290 triangular puzzle tiles as one combined mesh, built in Init with a TileView per
 * tile that owns a three-vertex slice of a shared colour array; Update uploads that array to the
 * mesh whenever it is flagged dirty. When the palette uses textures, the combined mesh is hidden
 * and one copy per palette colour is shown instead, where only the tiles of that colour get opaque
 * vertices. Puzzle model events enable TileViews, start pooled TransitionViews and fade pooled
 * shadow sprites. Call Init, then SetPalette, then SetPuzzle, because SetPuzzle reads the palette
 * straight away. RemovePuzzle, EndView and OnDestroy undo subscriptions and release the retained
 * palette and puzzle.
 */
using UnityEngine;

using System.Collections.Generic;

using DG.Tweening;



public class PuzzleTilesView : MonoBehaviour
{
	/// <summary>
	/// Caps the tile count and sizes the CombineInstance array; colour arrays hold NUM_TRIS * 3 =
	/// 870 entries, one per vertex.
	/// </summary>
	public const int NUM_TRIS = 290;

	private KamiModel.PuzzleModel _puzzle;

	private PaletteController _paletteController;

	/// <summary>
	/// Filled only by GenerateTile and never shrunk, so model events for locations outside the
	/// generated grid are ignored.
	/// </summary>
	private Dictionary<TileLocation, TileView> _tileLookup;

	private List<TransitionView> _transitionViewPool;

	private List<TransitionView> _transitionViewActive;

	private Transform _poolTransform;

	private Transform _tilesTransform;

	private Transform _allTilesTransform;

	private MeshFilter _allTilesMeshFilter;

	private MeshRenderer _allTilesMeshRenderer;

	/// <summary>
	/// Shared with every TileView, each writing only its own three entries at its offset; it
	/// reaches the GPU only in UpdateFullColorList.
	/// </summary>
	private Color[] _fullColorList;

	/// <summary>
	/// Index i holds the mesh copy for palette colour i; entries are created on demand and never
	/// removed.
	/// </summary>
	private List<MeshFilter> _texturedTilesMeshFilters;

	/// <summary>
	/// Starts true so the first Update uploads the colours written during Init.
	/// </summary>
	private bool _fullMeshColorsDirty = true;

	/// <summary>
	/// Temp views use the photo layer and unlit material, and Update never uploads their colours.
	/// </summary>
	private bool _isTemp;

	private PuzzleView _puzzleView;

	public List<TileView> Tiles
	{
		get;
		private set;
	}

	/// <summary>
	/// Side 1 presses use the left stack, every other side the right; each stack recycles sprites
	/// from one prefab.
	/// </summary>
	private Stack<Transform> _shadowTileSpritesLeft = new Stack<Transform>();
	private Stack<Transform> _shadowTileSpritesRight = new Stack<Transform>();
	public void Init(PuzzleView puzzleView, bool isTemp = false)
	{
		this._puzzleView = puzzleView;
		this._transitionViewPool = new List<TransitionView>();
		this.Tiles = new List<TileView>();
		this._tileLookup = new Dictionary<TileLocation, TileView>(new TileLocationComparer());
		this._isTemp = isTemp;
		GameObject poolObject = new GameObject("Pool");
		this._poolTransform = poolObject.transform;
		this._poolTransform.parent = base.transform;
		GameObject tilesObject = new GameObject("Tiles");
		this._tilesTransform = tilesObject.transform;
		this._tilesTransform.parent = base.transform;
		this._tilesTransform.localPosition = Vector3.zero;
		this._tilesTransform.localRotation = Quaternion.identity;
		CombineInstance[] combineInstances = new CombineInstance[NUM_TRIS];
		int tileCount = 0;
		TileLocation tileLocation;
		tileLocation = default(TileLocation);
		// Scratch transform: each tile moves it and its matrix is captured, so the combined mesh
		// bakes in this object's world transform as it is during Init.
		GameObject measureObject = new GameObject("TransformMeasure");
		Transform measureTransform = measureObject.transform;
		measureTransform.SetParent(this._tilesTransform);
		this._fullColorList = new Color[870];
		// The loops try 21 * 10 * 2 = 420 candidate cells. Only the in-bounds ones are kept, and
		// the count is capped at 290 so combineInstances and colour offsets stay in range.
		for (int i = -10; i < 11; i++)
		{
			for (int j = -5; j < 5; j++)
			{
				for (int k = 0; k < 2; k++)
				{
					if (tileCount < NUM_TRIS)
					{
						tileLocation.X = i;
						tileLocation.Y = j;
						tileLocation.Side = k;
						if (TriangleUtils.CheckLocationInBounds(tileLocation))
						{
							CombineInstance combineInstance;
							combineInstance = default(CombineInstance);
							TriangleUtils.ModifyTransform(tileLocation, measureTransform);
							combineInstance.mesh = TriangleUtils.GenerateTriangleMesh(tileLocation, true, null);
							combineInstance.transform = measureTransform.localToWorldMatrix;
							combineInstances[tileCount] = combineInstance;
							// Offset tileCount * 3 lines this tile up with its three vertices in the
							// combined mesh.
							this.GenerateTile(tileLocation, this._fullColorList, tileCount * 3);
							tileCount++;
						}
					}
				}
			}
		}
			GameObject allTilesObject = new GameObject("AllTiles");
			// The texture copies pick the same layer, position and -90 degree Z rotation so they
			// overlap the combined mesh exactly.
			allTilesObject.layer = LayerMask.NameToLayer((!this._isTemp) ? "PuzzleTiles" : "PhotoPuzzleTiles");
			this._allTilesTransform = allTilesObject.transform;
			this._allTilesTransform.parent = base.transform;
			this._allTilesTransform.localPosition = Vector3.zero;
			this._allTilesTransform.localScale = Vector3.one;
			this._allTilesTransform.localRotation = Quaternion.Euler(0f, 0f, -90f);
			Mesh mesh = new Mesh();
			// With default arguments every triangle is merged into a single submesh, using each
			// instance's transform.
			mesh.CombineMeshes(combineInstances);
			this._allTilesMeshFilter = allTilesObject.AddComponent<MeshFilter>();
			this._allTilesMeshFilter.sharedMesh = mesh;
			
			
			this._allTilesMeshRenderer = allTilesObject.AddComponent<MeshRenderer>();
			this._allTilesMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			this._allTilesMeshRenderer.material = Resources.Load<Material>((!this._isTemp) ? "Materials/FlatTriangle" : "Materials/unlitTri");
			this._allTilesMeshRenderer.material.shader = this._allTilesMeshRenderer.material.shader;
			this._texturedTilesMeshFilters = new List<MeshFilter>();
	}

	/// <summary>
	/// Exactly one mode is visible: either the per-colour copies or the combined mesh.
	/// </summary>
	private void SetTextureMode(bool textured)
	{
		int i = 0;
		int count = this._texturedTilesMeshFilters.Count;
		while (i < count)
		{
			this._texturedTilesMeshFilters[i].GetComponent<MeshRenderer>().enabled = textured;
			i++;
		}
		this._allTilesMeshRenderer.enabled = !textured;

	}

	/// <summary>
	/// Grows the list up to index i, so asking for index 3 on an empty list creates copies 0 to 3.
	/// Each copy starts from the combined geometry with all 870 vertex colours zero.
	/// </summary>
	private MeshFilter _getFilterForTextureColor(int i)
	{
		while (this._texturedTilesMeshFilters.Count <= i)
		{
			GameObject gameObject = new GameObject("TextureTiles " + this._texturedTilesMeshFilters.Count);
			gameObject.layer = LayerMask.NameToLayer((!this._isTemp) ? "PuzzleTiles" : "PhotoPuzzleTiles");
			gameObject.transform.parent = base.transform;
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localScale = Vector3.one;
			gameObject.transform.localRotation = Quaternion.Euler(0f, 0f, -90f);
			MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
			meshFilter.mesh = this._allTilesMeshFilter.sharedMesh;
			MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
			meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			Color[] colors = new Color[870];
			meshFilter.mesh.colors = colors;
			this._texturedTilesMeshFilters.Add(meshFilter);
		}
		return this._texturedTilesMeshFilters[i];
	}

	public Vector3 TileToWorldPos(Vector3 tileLocal)
	{
		return this._tilesTransform.TransformPoint(tileLocal);
	}

	/// <summary>
	/// The flag is cleared only once the mesh filter exists, so an early dirty mark survives until
	/// Init has run.
	/// </summary>
	private void Update()
	{
		if (!this._isTemp && this._fullMeshColorsDirty)
		{
			if (this._allTilesMeshFilter != null)
			{
				this._fullMeshColorsDirty = false;
				this.UpdateFullColorList();
			}
		}
	}

	/// <summary>
	/// In texture mode, each colour copy first has every vertex alpha zeroed, then each tile of
	/// that colour gets grey (h, h, h, 1) from its highlight amount. For example, a tile at offset
	/// 12 with colour index 2 and highlight 0.5 sets vertices 12 to 14 of copy 2 to (0.5, 0.5, 0.5,
	/// 1) and stays at alpha 0 in every other copy.
	/// </summary>
	public void UpdateFullColorList()
	{
		this._allTilesMeshFilter.sharedMesh.colors = this._fullColorList;
		if (this._paletteController.GetUsesTexture())
		{
			int i = 0;
			int colorCount = this._paletteController.ColorCount;
			while (i < colorCount)
			{
				MeshFilter meshFilter = this._getFilterForTextureColor(i);
				meshFilter.gameObject.SetActive(true);
				Color[] colors = meshFilter.mesh.colors;
				int j = 0;
				int vertexCount = colors.Length;
				while (j < vertexCount)
				{
					colors[j].a = 0f;
					j++;
				}
				int k = 0;
				int count = this.Tiles.Count;
				while (k < count)
				{
					if (this.Tiles[k].GetColorIndex() == i)
					{
						TileView tileView = this.Tiles[k];
						float highlightAmount = tileView.HighlightAmount;
						int fullMeshOffset = tileView.GetFullMeshOffset();
						Color color = new Color(highlightAmount, highlightAmount, highlightAmount, 1f);
						for (int l = 0; l < 3; l++)
						{
							colors[fullMeshOffset + l] = color;
						}
					}
					k++;
				}
				meshFilter.mesh.colors = colors;
				i++;
			}
		}
	}

	/// <summary>
	/// Lets several tile changes in a frame share one colour upload in the next Update.
	/// </summary>
	public void SetFullMeshColorsDirty()
	{
		this._fullMeshColorsDirty = true;
	}

	/// <summary>
	/// Shows the combined mesh even in texture mode, without hiding the texture copies.
	/// </summary>
	public void InformStartedWrap()
	{
		this._allTilesMeshRenderer.enabled = true;
	}

	/// <summary>
	/// Reference counted: the previous controller is released before the new one is retained, so
	/// passing the same controller again leaves its count unchanged.
	/// </summary>
	public void SetPalette(PaletteController paletteController)
	{
		if (this._paletteController != null)
		{
			this._paletteController.Release();
		}
		this._paletteController = paletteController;
		this._paletteController.Retain();
	}

	/// <summary>
	/// One handler serves all three transition managers. Calling this twice without RemovePuzzle
	/// subscribes the handlers twice.
	/// </summary>
	public void SetPuzzle(KamiModel.PuzzleModel puzzle)
	{
		this._puzzle = puzzle;
		this._puzzle.EventTileCreated += new KamiModel.PuzzleModel.TileEvent(this.OnTileCreated);
		this._puzzle.EventTileUpdated += new KamiModel.PuzzleModel.TileEvent(this.OnTileUpdated);
		this._puzzle.TransitionManager.EventTransitionCreated += new KamiModel.TransitionManager.TransitionEvent(this.OnTransitionCreated);
		this._puzzle.ExitManager.EventTransitionCreated += new KamiModel.TransitionManager.TransitionEvent(this.OnTransitionCreated);
		this._puzzle.ResetManager.EventTransitionCreated += new KamiModel.TransitionManager.TransitionEvent(this.OnTransitionCreated);
		this._puzzle.EventMoveAlreadyColor += new KamiModel.PuzzleModel.TileEvent(this.OnMoveAlreadyColor);
		this.RefreshPaletteSettings();
	}

	/// <summary>
	/// Texture mode gives copy i the material for palette index i; flat mode gives the combined
	/// mesh a single material.
	/// </summary>
	public void RefreshPaletteSettings()
	{
		bool usesTexture = this._paletteController.GetUsesTexture();
		this.SetTextureMode(usesTexture);
		if (usesTexture)
		{
			int i = 0;
			int colorCount = this._paletteController.ColorCount;
			while (i < colorCount)
			{
				this._getFilterForTextureColor(i).GetComponent<MeshRenderer>().material = this._paletteController.GetTextureFlatForIndex(i);
				i++;
			}
		}
		else
		{
			this._allTilesMeshRenderer.material = this._paletteController.GetFlatTriMaterial();
			this._allTilesMeshRenderer.material.shader = this._allTilesMeshRenderer.material.shader;
		}
	}

	/// <summary>
	/// Ends every TileView still listed, then destroys this object, which also runs OnDestroy.
	/// </summary>
	public void EndView()
	{
		this.RemoveAllEvents();
		if (this.Tiles != null)
		{
			int i = -1;
			int count = this.Tiles.Count;
			while (++i < count)
			{
				this.Tiles[i].EndView();
			}
		}
		Object.Destroy(base.gameObject);
	}

	/// <summary>
	/// Unsubscribing with a fresh delegate works because delegates compare equal by target and
	/// method. The managers are null-checked because they may already be gone.
	/// </summary>
	public void RemovePuzzle()
	{
		if (this._puzzle != null)
		{
			this._puzzle.EventTileCreated -= new KamiModel.PuzzleModel.TileEvent(this.OnTileCreated);
			this._puzzle.EventTileUpdated -= new KamiModel.PuzzleModel.TileEvent(this.OnTileUpdated);
			if (this._puzzle.TransitionManager != null)
			{
				this._puzzle.TransitionManager.EventTransitionCreated -= new KamiModel.TransitionManager.TransitionEvent(this.OnTransitionCreated);
			}
			if (this._puzzle.ExitManager != null)
			{
				this._puzzle.ExitManager.EventTransitionCreated -= new KamiModel.TransitionManager.TransitionEvent(this.OnTransitionCreated);
			}
			if (this._puzzle.ResetManager != null)
			{
				this._puzzle.ResetManager.EventTransitionCreated -= new KamiModel.TransitionManager.TransitionEvent(this.OnTransitionCreated);
			}
			this._puzzle.EventMoveAlreadyColor -= new KamiModel.PuzzleModel.TileEvent(this.OnMoveAlreadyColor);
			this._puzzle = null;
		}
	}

	public void OnDestroy()
	{
		this.RemoveAllEvents();
		if (this._paletteController != null)
		{
			this._paletteController.Release();
			this._paletteController = null;
		}
		if (this._puzzle != null)
		{
			this._puzzle.Release();
			this._puzzle = null;
		}
	}

	/// <summary>
	/// Covers the tile-view destroy subscriptions and the puzzle's tile created and updated events.
	/// </summary>
	private void RemoveAllEvents()
	{
		if (this.Tiles != null)
		{
			int i = -1;
			int count = this.Tiles.Count;
			while (++i < count)
			{
				this.Tiles[i].EventTileViewDestroyed -= new TileView.TileViewEvent(this.OnTileViewDestroyed);
			}
		}
		if (this._puzzle != null)
		{
			this._puzzle.EventTileCreated -= new KamiModel.PuzzleModel.TileEvent(this.OnTileCreated);
			this._puzzle.EventTileUpdated -= new KamiModel.PuzzleModel.TileEvent(this.OnTileUpdated);
		}
	}

	/// <summary>
	/// Looks the view up by the tile's own location, not the event argument. A view that left Tiles
	/// through its destroy event is added back here.
	/// </summary>
	private void OnTileCreated(TileLocation location, KamiModel.Tile tile, int color)
	{
		if (this._tileLookup.ContainsKey(tile.TileLocation))
		{
			TileView tileView = this._tileLookup[tile.TileLocation];
			tileView.SetTile(this._paletteController, tile, color);
			if (!this.Tiles.Contains(tileView))
			{
				this.Tiles.Add(tileView);
			}
			tileView.Enable();
		}
	}

	/// <summary>
	/// Each location must be unique, because Dictionary.Add throws on a duplicate key.
	/// </summary>
	private void GenerateTile(TileLocation location, Color[] fullMeshColors, int fullMeshOffset)
	{
		TileView tileView = new TileView();
		tileView.EventTileViewDestroyed += new TileView.TileViewEvent(this.OnTileViewDestroyed);
		this.Tiles.Add(tileView);
		this._tileLookup.Add(location, tileView);
		tileView.Init(this, fullMeshColors, fullMeshOffset);
	}

	private void OnTileUpdated(TileLocation location, KamiModel.Tile tile, int color)
	{
		if (this._tileLookup.ContainsKey(location))
		{
			this._tileLookup[location].Enable();
		}
	}

	/// <summary>
	/// Removes the view from Tiles but not from the lookup, so a later OnTileCreated can bring it
	/// back.
	/// </summary>
	private void OnTileViewDestroyed(TileView view)
	{
		view.EventTileViewDestroyed -= new TileView.TileViewEvent(this.OnTileViewDestroyed);
		this.Tiles.Remove(view);
	}

	/// <summary>
	/// A PositionInHex other than -1 marks the final wrap transition, which PuzzleView is told
	/// about after the view is set up.
	/// </summary>
	private void OnTransitionCreated(KamiModel.Transition transition)
	{
		TransitionView newTransitionView = this.GetNewTransitionView();
		newTransitionView.Init(transition, this, this._paletteController);
		if (transition.PositionInHex != -1)
		{
			this._puzzleView.StartedFinalWrapTransition(transition);
		}
	}

	private void OnMoveAlreadyColor(TileLocation location, KamiModel.Tile tile, int color)
	{
		ShowShadowAt(location);
	}

	/// <summary>
	/// Reuses the first pooled view if there is one. A new view is set to local zero before it gets
	/// a parent, and assigning a parent keeps the world pose, so it sits at the world origin. New
	/// views join the pool only through DeleteTransitionView.
	/// </summary>
	private TransitionView GetNewTransitionView()
	{
		if (this._transitionViewPool.Count == 0)
		{
			Transform transitionTransform = new GameObject("Transition").transform;
			transitionTransform.localPosition = Vector3.zero;
			transitionTransform.localRotation = Quaternion.identity;
			transitionTransform.localScale = Vector3.one;
			transitionTransform.parent = base.transform;
			return transitionTransform.gameObject.AddComponent<TransitionView>();
		}
		TransitionView transitionView = this._transitionViewPool[0];
		transitionView.gameObject.SetActive(true);
		transitionView.transform.SetParent(base.transform);
		transitionView.transform.parent = base.transform;
		this._transitionViewPool.RemoveAt(0);
		return transitionView;
	}

	/// <summary>
	/// Deactivates the view, moves it under the Pool object and drops its model events before
	/// pooling it for GetNewTransitionView.
	/// </summary>
	public void DeleteTransitionView(TransitionView transitionView)
	{
		transitionView.gameObject.SetActive(false);
		transitionView.transform.SetParent(this._poolTransform);
		transitionView.RemoveTransitonEvents();
		this._transitionViewPool.Add(transitionView);
	}

	/// <summary>
	/// Destroys only the idle pooled views; views still running are left alone.
	/// </summary>
	public void ResetPools()
	{
		int i = 0;
		int count = this._transitionViewPool.Count;
		while (i < count)
		{
			Object.Destroy(this._transitionViewPool[i].gameObject);
			i++;
		}
		this._transitionViewPool.Clear();
	}
	

	public void ShowShadowAt(TileLocation location)
	{
		if (location.Side == 1)
		{
			StartCoroutine (_showShadowAt(location, _shadowTileSpritesLeft, "PressShadowLeft"));
		}
		else
		{
			StartCoroutine (_showShadowAt(location, _shadowTileSpritesRight, "PressShadowRight"));
		}
	}
	
	/// <summary>
	/// Takes a sprite from the stack or creates one from the named Resources prefab, then places it
	/// at the tile. It snaps the alpha to 1, waits one frame, fades to 0 over 0.4 seconds, then
	/// deactivates the sprite and pushes it back. Overlapping presses each use their own sprite.
	/// </summary>
	private System.Collections.IEnumerator _showShadowAt(TileLocation location, Stack<Transform> pool, string prefab){
		Transform found = null;
		
		if (pool != null && pool.Count > 0) {
			found = pool.Pop();
			found.gameObject.SetActive(true);
		} 
		
		if (found == null) {
			found = Instantiate(Resources.Load<GameObject>(prefab)).transform;
			found.SetParent(transform);
			found.localScale = Vector3.one;
		}
		
		if (found != null) {			
			float fadeTime = 0.4f;
			found.localPosition = TriangleUtils.GetLocalPosition(location);
			SpriteRenderer foundSprite = found.GetComponentInChildren<SpriteRenderer>();
			if (foundSprite != null) {
				foundSprite.DOFade(1f, 0f);
				yield return new WaitForEndOfFrame();
				foundSprite.DOFade(0f, fadeTime);
			}
			yield return new WaitForSeconds(fadeTime);
			found.gameObject.SetActive(false);
			pool.Push(found);
		}
	}
	
	private System.Collections.IEnumerator _showShadowRightAt(TileLocation location){
		yield break;
	}
}
