using UnityEngine;

/// <summary>
/// A pooled outline spline with the mesh filter and renderer that draw it.
/// </summary>
public class RegionSplineGroup
{
	public RageSpline Spline;
	public MeshFilter Filter;
	public MeshRenderer Renderer;
}
