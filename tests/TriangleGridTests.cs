/*
 * Tests TriangleUtils' mapping between grid coordinates, local positions and tile anchors, the hex
 * centre used by the finish zoom, and how TileLocation is compared and printed. Each test builds
 * its own values and loads no scene.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class TriangleGridTests
{
    [Fact]
    public void GridAndLocalCoordinatesRoundTrip()
    {
        Vector3 local = TriangleUtils.GridToLocal(new Vector2(1, 1));
        // GridToLocal maps grid (1,1) to this point, and LocalToGrid maps it back to (1,1) to
        // within four decimal places.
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

        // A side-1 tile at (2,3) is anchored at grid (3,4), one step up and right of the side-0
        // tile at the same coordinates.
        Assert.Equal(TriangleUtils.GridToLocal(new Vector2(3, 4)), upper);
        Assert.Equal(TriangleUtils.GridToLocal(new Vector2(2, 3)), lower);
    }

    // The finish zooms to a hex's centre: that is the corner shared by the six tiles that
    // PositionIsInHex places in the hex, for either side of start tile and each offset.
    [Fact]
    public void AHexCentreIsACornerOfEachTileInTheHex()
    {
        foreach (TileLocation start in new[] { new TileLocation(5, 5, 0), new TileLocation(5, 5, 1) })
        {
            for (int offset = 0; offset < 3; offset++)
            {
                Vector3 centre = TriangleUtils.GridToLocal(TriangleUtils.GetHexCenter(start, offset));
                int members = 0;
                // Scans a 5-by-5 window around the start tile at (5,5), on both sides, and counts
                // the tiles placed in the hex; exactly six must be found.
                for (int x = 3; x < 8; x++)
                {
                    for (int y = 3; y < 8; y++)
                    {
                        for (int side = 0; side < 2; side++)
                        {
                            TileLocation tile = new TileLocation(x, y, side);
                            // A negative result puts the tile outside the hex.
                            if (TriangleUtils.PositionIsInHex(tile, start, offset) < 0)
                            {
                                continue;
                            }
                            members++;
                            Vector3 anchor = TriangleUtils.GetLocalPosition(tile);
                            // A vertex is scaled by GRID_SIZE and offset by the tile's anchor to
                            // give its local position, which must be within 0.01 of the centre.
                            Assert.Contains(TriangleUtils.GenerateTriangleMesh(tile, false).vertices,
                                v => Vector3.Distance(anchor + v * TriangleUtils.GRID_SIZE, centre) < 0.01f);
                        }
                    }
                }
                Assert.Equal(6, members);
            }
        }
    }

    [Fact]
    public void TileLocationsAreKeyedByAllThreeFields()
    {
        // The set needs this comparer to tell apart tiles that share x and y but differ in side.
        HashSet<TileLocation> set = new HashSet<TileLocation>(new TileLocationComparer());
        set.Add(new TileLocation(1, 2, 0));

        Assert.Contains(new TileLocation(1, 2, 0), set);
        Assert.DoesNotContain(new TileLocation(1, 2, 1), set);
        // Side 1 prints as "Upper".
        Assert.Equal("(1,2)-Upper", new TileLocation(1, 2, 1).ToString());
    }
}
