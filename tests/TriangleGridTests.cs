using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class TriangleGridTests
{
    [Fact]
    public void GridAndLocalCoordinatesRoundTrip()
    {
        Vector3 local = TriangleUtils.GridToLocal(new Vector2(1, 1));
        // Grid (1,1) maps to local (11.25, 6.495), compared to three decimals.
        Assert.Equal(11.25f, local.x, 3);
        Assert.Equal(6.495f, local.y, 3);

        Vector2 grid = TriangleUtils.LocalToGrid(local);
        Assert.Equal(1f, grid.x, 4);
        Assert.Equal(1f, grid.y, 4);
    }

    [Fact]
    public void UpperTilesAreAnchoredOneStepUpAndRight()
    {
        Vector3 lower = TriangleUtils.GetLocalPosition(new TileLocation(2, 3, 0));
        Vector3 upper = TriangleUtils.GetLocalPosition(new TileLocation(2, 3, 1));

        // The upper tile at (2,3) is placed at grid (3,4); the lower one at (2,3) itself.
        Assert.Equal(TriangleUtils.GridToLocal(new Vector2(3, 4)), upper);
        Assert.Equal(TriangleUtils.GridToLocal(new Vector2(2, 3)), lower);
    }

    [Fact]
    public void TileLocationsAreKeyedByAllThreeFields()
    {
        HashSet<TileLocation> set = new HashSet<TileLocation>(new TileLocationComparer());
        set.Add(new TileLocation(1, 2, 0));

        Assert.Contains(new TileLocation(1, 2, 0), set);
        // The comparer counts the third field, so the upper tile at (1,2) is a separate key.
        Assert.DoesNotContain(new TileLocation(1, 2, 1), set);
        Assert.Equal("(1,2)-Upper", new TileLocation(1, 2, 1).ToString());
    }
}
