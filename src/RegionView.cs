using System.Collections.Generic;
using KamiModel;
using UnityEngine;

/// <summary>
/// Draws the outline of one region: a closed spline for each loop of the region's bounding
/// corners (a region with holes has several), taken from the shared spline pool.
/// </summary>
public class RegionView : MonoBehaviour
{
	private const float OUTLINE_WIDTH = 0.35f;

	private PaletteController _paletteController;
	private Region _region;
	private PuzzleRegionsView _parent;
	private readonly List<RegionSplineGroup> _splines = new List<RegionSplineGroup>();

	public Region Region
	{
		get { return _region; }
	}

	public void Init(PaletteController paletteController)
	{
		_paletteController = paletteController;
	}

	public void SetRegion(Region region, PuzzleRegionsView parent)
	{
		_region = region;
		_parent = parent;
	}

	/// <summary>
	/// Rebuilds the outline from the region's current bounding corners. Regions of colour 0 (no
	/// tile) get none.
	/// </summary>
	public void DisplayRegion()
	{
		DitchSplines();

		if (_region == null || _parent == null || _region.BoundingCoords == null || _region.Color <= 0)
		{
			return;
		}

		Material material = _paletteController != null ? _paletteController.GetRegionMaterial(_region.Color - 1) : null;
		List<List<Coord2>> loops = _region.BoundingCoords;
		for (int i = 0; i < loops.Count; i++)
		{
			List<Coord2> loop = loops[i];
			if (loop == null || loop.Count < 3)
			{
				continue;
			}

			RegionSplineGroup group = _parent.GetSpline();
			Transform splineTransform = group.Spline.transform;
			splineTransform.SetParent(transform, false);
			splineTransform.localPosition = Vector3.zero;
			splineTransform.localRotation = Quaternion.identity;
			splineTransform.localScale = Vector3.one;

			RageSpline spline = group.Spline;
			spline.ClearPoints();
			for (int j = 0; j < loop.Count; j++)
			{
				spline.AddPoint(TileToScreenUp(TriangleUtils.GridToLocal(loop[j], true)));
			}
			spline.SetOutlineWidth(OUTLINE_WIDTH);
			spline.RefreshMesh();

			if (material != null)
			{
				group.Renderer.sharedMaterial = material;
			}
			_splines.Add(group);
		}
	}

	/// <summary>
	/// Hands every spline back to the pool.
	/// </summary>
	public void DitchSplines()
	{
		if (_parent != null)
		{
			for (int i = 0; i < _splines.Count; i++)
			{
				_parent.DeleteSpline(_splines[i]);
			}
		}
		_splines.Clear();
	}

	/// <summary>
	/// Tile space has grid x running up the screen; outlines are drawn in screen-up space, a
	/// quarter turn on. The splines' UV program turns them back.
	/// </summary>
	private static Vector3 TileToScreenUp(Vector3 tileLocal)
	{
		return new Vector3(-tileLocal.y, tileLocal.x, 0f);
	}
}
