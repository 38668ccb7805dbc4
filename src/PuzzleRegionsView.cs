using UnityEngine;
using KamiModel;
using UnityEngine.Rendering;
using System;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class PuzzleRegionsView : MonoBehaviour {
	PuzzleModel _puzzle;
	PaletteController _paletteController;
	Dictionary<Region,RegionView> _regionLookup;
	List<RegionView> _dirtyRegionViews;
	List<RegionView> _regionViewPool;
	List<RegionView> _regionViewActive;
	List<RegionSplineGroup> _splinePool;
	Transform _poolTransform;
	Transform _regionsTransform;
	Material _RegionEdgeMaterial;
	bool _justStarted;
	bool _disabledForPerformance;

	/// <summary>
	/// Init must run before SetPuzzle, because SetPuzzle uses the Regions container created here.
	/// </summary>
	public void Init(PuzzleModel puzzle, PaletteController paletteController)
	{
		// Create a pool to hold our region views in case we want to reuse them.
		_regionViewPool = new List<RegionView>();
		
		// Hold onto the active region views in case we want to switch puzzles 
		// and dump them.
		_regionViewActive = new List<RegionView>();
		
		// Create a pool to hold our splines.
		_splinePool = new List<RegionSplineGroup>();
		
		// List of regions that need redrawn.
		_dirtyRegionViews = new List<RegionView>();
		
		// If we need to quickly find a region view this acts as a lookup table.
		_regionLookup = new Dictionary<Region,RegionView>();
		
		// Create the pool transform.
		GameObject tmpObj  = new GameObject("Pool");
		_poolTransform = tmpObj.transform;
		_poolTransform.SetParent(this.transform);
		_poolTransform.localScale = Vector3.one;
		_poolTransform.localRotation = Quaternion.identity;
		_poolTransform.localPosition = Vector3.zero;
		
		// The transform all active region views belong to.
		tmpObj  = new GameObject("Regions");
		_regionsTransform = tmpObj.transform;
		_regionsTransform.SetParent(this.transform);
		_regionsTransform.localScale = Vector3.one;
		_regionsTransform.localRotation = Quaternion.identity;
		_regionsTransform.localPosition = Vector3.zero;

		SetPuzzle(puzzle,paletteController);		
	}
	
	public void SetPuzzle(PuzzleModel puzzle, PaletteController paletteController)
	{
		// Low power mode and the AR scene hide the Regions container and return before retaining
		// or subscribing, so this view gets no region events in those modes.
		if (SaveLoadManager.Instance.GetLowPowerMode() || SceneManager.GetActiveScene().name.Contains("KamiAR"))
		{
			_regionsTransform.gameObject.SetActive(false);
			return;
		}
		
		// Detaching first pools the old puzzle's views and drops its retain and handlers before
		// the new puzzle is attached.
		RemovePuzzle();
			
		_paletteController = paletteController;
		_paletteController.Retain();
		
		_puzzle = puzzle;
		_puzzle.Retain();
		_puzzle.EventRegionAdded 		+= new RegionManager.RegionEvent(HandleRegionAdded);
		_puzzle.EventRegionRemoved 		+= new RegionManager.RegionEvent(HandleRegionRemoved);
		_puzzle.EventRegionChanged 		+= new RegionManager.RegionChangeEvent(HandleRegionChanged);
		
		// This arms the one-time size check in HandleRegionChanged.
		_justStarted = true;
		_disabledForPerformance = false;
		
		_regionsTransform.gameObject.SetActive(true);
	}

	public void RemovePuzzle()
	{
		if (_regionViewActive != null)
		{
			// DeleteRegionView removes the view from this list, so the loop shrinks by one each
			// pass and always takes index 0.
			while (_regionViewActive.Count > 0)
			{
				DeleteRegionView(_regionViewActive[0]);
			}
		}

		if (_puzzle != null)
		{
			_puzzle.Release();
			_puzzle.EventRegionAdded 		-= new RegionManager.RegionEvent(HandleRegionAdded);
			_puzzle.EventRegionRemoved 		-= new RegionManager.RegionEvent(HandleRegionRemoved);
			_puzzle.EventRegionChanged 		-= new RegionManager.RegionChangeEvent(HandleRegionChanged);
			_puzzle = null;
			
		}
		if (_paletteController != null)
		{
			_paletteController.Release();
			_paletteController = null;
		}
	}	
	
	public void OnDestroy()
	{
		// Child views go with this GameObject, so only the handlers and retains need undoing here.
		RemoveAllEvents();
		
		if (_paletteController != null)
		{
			_paletteController.Release();
			_paletteController = null;
		}
		
		if (_puzzle != null)
		{
			_puzzle.Release();
			_puzzle = null;
		}
	}
	
	private void RemoveAllEvents()
	{
		if (_puzzle != null)
		{
			_puzzle.EventRegionAdded 		-= new RegionManager.RegionEvent(HandleRegionAdded);
			_puzzle.EventRegionRemoved 		-= new RegionManager.RegionEvent(HandleRegionRemoved);
			_puzzle.EventRegionChanged 		-= new RegionManager.RegionChangeEvent(HandleRegionChanged);
		}
	}
	
	public void EndView()
	{
		// Destroying the GameObject triggers OnDestroy, which undoes the handlers and retains.
		GameObject.Destroy(gameObject);
	}
	
	void HandleRegionAdded(Region region)
	{
		RegionView regionView = GetNewRegionView();
		regionView.SetRegion(region, this);
		_dirtyRegionViews.Add(regionView);
		// If the same region is added again, the lookup points at the newest view.
		_regionLookup[region] = regionView;
	}
	
	void HandleRegionRemoved(Region region)
	{
		RegionView regionView;

		if (_regionLookup.TryGetValue(region, out regionView))
		{
			if (regionView != null)
			{
				// The entry is nulled rather than removed, so a repeated removal for the same
				// region falls through the null check and does nothing.
				_regionLookup[region] = null;
				DeleteRegionView(regionView);
			}
		}
	}

	void HandleRegionChanged()
	{
		int dirtyRegionViewsCount = _dirtyRegionViews.Count;

		if (_justStarted)
		{
			_justStarted = false;
			// The first change event after SetPuzzle decides whether this puzzle is drawn at all.
			// With 90 or more views waiting, the Regions container is hidden and no further
			// redraws happen until SetPuzzle runs again.
			if (dirtyRegionViewsCount >= 90)
			{
				_disabledForPerformance = true;
				_regionsTransform.gameObject.SetActive(false);
			}
		}

		if (_disabledForPerformance)
		{
			// While disabled, the dirty list is never redrawn or cleared.
			return;
		}

		int idx = -1;
		while (++idx < dirtyRegionViewsCount)
		{
			_dirtyRegionViews[idx].DisplayRegion();
		}
		_dirtyRegionViews.Clear();
	}
	
	RegionView GetNewRegionView()
	{
		// If our pool is empty, create a new Region View.
		if (_regionViewPool.Count == 0)
		{
			GameObject tmpObj = new GameObject("Region View");
			tmpObj.layer = LayerMask.NameToLayer("PuzzleEdges");

			Transform tmpTransform = tmpObj.transform;
			tmpTransform.SetParent(_regionsTransform);
			tmpTransform.localPosition = new Vector3(0,0,0);
			tmpTransform.localRotation = Quaternion.identity;
			tmpTransform.localScale = Vector3.one;
			
			RegionView regionView = tmpObj.AddComponent<RegionView>();
			
			regionView.Init(_paletteController);
			
			// Add the region view to our active list.
			_regionViewActive.Add(regionView);
			return regionView;
		}

		RegionView regionViewPool = _regionViewPool[0];
		regionViewPool.gameObject.SetActive(true);
		regionViewPool.transform.SetParent(_regionsTransform);

		// Remove the region view from our pool and add it to our active list.
		_regionViewPool.RemoveAt(0);
		_regionViewActive.Add(regionViewPool);
		return regionViewPool;
	}

	void DeleteRegionView(RegionView regionView)
	{
		// Remove the regionView from our dirty list.
		_dirtyRegionViews.Remove(regionView);
		
		// Send splines back to the pool.
		regionView.DitchSplines();
		
		// Deactivate and parent to pool.
		regionView.gameObject.SetActive(false);
		// Inactive views sit under Pool so the Regions container only holds views in use.
		regionView.transform.SetParent(_poolTransform);
		
		// Remove from active list and add to pool.
		_regionViewPool.Add(regionView);
		_regionViewActive.Remove(regionView);
	}
		
	public RegionSplineGroup GetSpline(){
		// A newly built group is not listed anywhere here until it comes back through
		// DeleteSpline.
		if (_splinePool.Count == 0)
		{
			GameObject tmpObj  = new GameObject("Spline");
			tmpObj.layer = LayerMask.NameToLayer("PuzzleEdges");
			RageSpline spline = tmpObj.AddComponent<RageSpline>();

			spline.SetFill(RageSpline.Fill.None);
			spline.maxBeakLength = 1000f;
			spline.antiAliasingWidth = 0f;
			spline.VertexDensity = 1;
			spline.optimize = false;
			spline.corners = RageSpline.Corner.Beak;
			spline.UV2Program = UV2Program;
			spline.AllowAntiClockwise = true;
			spline.SetTexturing1(RageSpline.UVMapping.Outline);
			spline.SetOutlineColor1(new Color(0,0,0, 0.5f));
			spline.FlattenZ = true;

			MeshRenderer renderer = spline.GetComponent<MeshRenderer>();
			renderer.shadowCastingMode = ShadowCastingMode.Off;
			renderer.receiveShadows = true;

			MeshFilter filter = spline.GetComponent<MeshFilter>();

			RegionSplineGroup splineGroup = new RegionSplineGroup();
			splineGroup.Spline = spline;
			splineGroup.Filter = filter;
			splineGroup.Renderer = renderer;
			return splineGroup;
		}

		RegionSplineGroup splineGroupPool = _splinePool[0];
		splineGroupPool.Spline.gameObject.SetActive(true);

		_splinePool.RemoveAt(0);
		return splineGroupPool;
	}

	/// <summary>
	/// This rotates the vertex a quarter turn before the UV lookup, so (2, 5) becomes (5, -2).
	/// </summary>
	private RageSpline.RageVertex UV2Program(RageSpline spline, RageSpline.RageVertex vertex)
	{
		// Put the vertex position into a vector so we can manipulate it.
		Vector3 world = vertex.position;

		// Swap x and y because homegrown code was done in Y up space.
		float oldX = world.x;
		world.x = world.y;
		world.y = -oldX;

		// Convert spline vertex position to UV.
		Vector2 uv = TriangleUtils.LocalToUV(world);

		// Give data to spline.
		vertex.uv2 = uv;
		return vertex;
	}

	public void DeleteSpline(RegionSplineGroup splineGroup)
	{
		splineGroup.Spline.gameObject.SetActive(false);
		splineGroup.Spline.transform.SetParent(_poolTransform);

		_splinePool.Add(splineGroup);
	}
}
