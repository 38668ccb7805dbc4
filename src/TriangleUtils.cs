using UnityEngine;
using System;

/// <summary>
/// Abstraction of triangle math relating to tile verts, triangle grid, and world space
/// </summary>
public static class TriangleUtils 
{



    //sizes of the world, in tiles
    public static int NUM_TRIANGLES_HEIGHT = 14;
    /// <summary>
    /// The grid is 14 triangles high by 10 wide; these counts are public and mutable, so anything
    /// sized from them reads the current value.
    /// </summary>
    public static int NUM_TRIANGLES_WIDTH = 10;

    /// <summary>
    /// Never assigned here, so both default to 0, making the normalized box span 0..1 on each axis.
    /// </summary>
    public static float GRID_UV_LEFT_RESULT;
    public static float GRID_UV_TOP_RESULT;

    public static float GRID_TRI_HEIGHT
    {
        // With GRID_SIZE 7.5 this is about 6.495 local units per grid row.
        get { return GRID_SIZE * EQ_TRI_HEIGHT; }
    }
    /// <summary>
    /// Individual size of a triangle
    /// </summary>
    public static float GRID_SIZE = 7.5f;

    /// <summary>
    /// Height of an equalateral triangle
    /// </summary>
    public static float EQ_TRI_HEIGHT = 0.8660254f;






    // These values are the coordinates of the puzzle world's bounding box as it would appear in screen space of the normal game camera
    // In other words, GRID_UV_LEFT_LOCALY is the screen-space Y coordinate of the left-most part of the world
    // Imperically these values are:
    /// <summary>
    /// screen-Y-coordinate of the left-most part of the world
    /// </summary>
    public static float GRID_UV_LEFT_LOCALY = 32.475952f; //world space left (score rows)
    /// <summary>
    /// Mirrors the left value, so the world is symmetric about local y = 0 and spans about 64.95
    /// units.
    /// </summary>
    public static float GRID_UV_RIGHT_LOCALY = -32.475952f;//world space right (start row)
    /// <summary>
    /// Top and bottom are local X extents; the box is 105 units wide (60 to -45).
    /// </summary>
    public static float GRID_UV_TOP_LOCALX = 60f; //world space top
    public static float GRID_UV_BOTTOM_LOCALX = -45f;//world space bottom
    /// <summary>
    /// The normalized puzzle coordinate of the bounding box's right side (always 1)
    /// </summary>
    public static float GRID_UV_RIGHT_RESULT = 1;

    /// <summary>
    /// The normalized puzzle coordinate of the bounding box's bottom side (always 1)
    /// </summary>
    public static float GRID_UV_BOTTOM_RESULT = 1;

    /// <summary>
    /// Generate the colors array for a given triangle mesh
    /// </summary>
    public static Color[] SetAllVertexColors(Mesh mesh, Color color)
    {
        // One color per vertex; mesh.vertices builds a fresh array on each access, so reading it
        // once would avoid repeated copies.
        Color[] mColor = new Color[mesh.vertices.Length];

        for (int x = 0; x < mesh.vertices.Length; x++)
        {
            mColor[x] = color;
        }

        return mColor;
    }



    /// <summary>
    /// Turn a local coordinate into a grid coordinate
    /// </summary>
    public static Vector2 LocalToGrid(Vector3 l)
    {
        // Rows are sheared: each row up shifts half a tile right, so the row is recovered first
        // and the shear is removed from x before dividing.
        float y = l.y / (GRID_SIZE * EQ_TRI_HEIGHT);
        // Example: local (11.25, 6.495) gives y = 1, then x = (11.25 - 3.75) / 7.5 = 1.
        float x = (l.x - y * GRID_SIZE * 0.5f) / GRID_SIZE;
        return new Vector2(x, y);
    }
    /// <summary>
    /// Turn a grid coordinate into a local coordinate
    /// </summary>
    public static Vector3 GridToLocal(Vector2 g)
    {
        // Inverse of LocalToGrid: grid (1, 1) gives local (11.25, 6.495).
        return new Vector3(g.x * GRID_SIZE + g.y * GRID_SIZE * 0.5f, g.y * GRID_SIZE * EQ_TRI_HEIGHT);
    }
    /// <summary>
    /// Turn a grid coordinate into a local coordinate, with optional clamping
    /// </summary>
    public static Vector3 GridToLocal(Coord2 g, bool constrainX = false)
    {
        // Works in tile units so the clamp bounds can be plain integers before scaling by
        // GRID_SIZE.
        float x = (g.x + g.y * 0.5f);

        if (constrainX)
        {
            // The clamp values in this context are arbitrary; they're just far enough left and right to accommodate all visible parts of the level
            x = Math.Min(8, Math.Max(-6, x));
        }

        // Only x is clamped; y is passed through whatever its range.
        return new Vector3(x * GRID_SIZE, g.y * GRID_SIZE * EQ_TRI_HEIGHT);
    }
    /// <summary>
    /// Transform function for tile objects
    /// </summary>
    public static void ModifyTransform(TileLocation tile, Transform t)
    {
        // Tiles are laid out in grid units, so the scale must stay GRID_SIZE on all axes for a
        // unit mesh to fill one cell.
        t.localPosition = GetLocalPosition(tile);
        t.localRotation = Quaternion.identity;
        t.localScale = new Vector3(GRID_SIZE, GRID_SIZE, GRID_SIZE);
    }
    /// <summary>
    /// Method to estimate functions that need to use grid coordinates, but can't be translated
    /// because of limitations of Unity's serializer
    /// </summary>
    public static Vector2 GetEstimatePosition(TileLocation tile)
    {
        // Returns a point slightly inside the tile so that grid lookups on it fall in the intended
        // triangle rather than on a shared edge.
        if (tile.Side == 0)
        {
            return new Vector2(tile.X + 0.1f, tile.Y + 0.1f);
        }
        else
        {
            return new Vector2(tile.X + 0.8f, tile.Y + 0.9f);
        }
    }
    /// <summary>
    /// Get the local coordinate of a given tile
    /// </summary>
    public static Vector3 GetLocalPosition(TileLocation tile)
    {
        Vector2 grid = new Vector2(tile.X, tile.Y);
        // Side 1 triangles are anchored at the opposite corner, one step up and one right in grid
        // space.
        if (tile.Side == 1)
        {
            grid.x++;
            grid.y++;
        }
        return GridToLocal(grid);
    }
    
    /// <summary>
    /// Get the center of a hex given a hex coordinate and an offset
    /// </summary>
    public static Vector2 GetHexCenter(TileLocation hexStartPosition, int hexOffset)
    {
        // Offset is rotated by one before use, so offsets 0, 1, 2 map to cases 1, 2, 0; a negative
        // offset can give a negative remainder and land in the default branch.
        hexOffset = (hexOffset + 1) % 3;
        // The hex center is one of the corners of the start tile; which corner depends on the
        // tile's side.
        if (hexStartPosition.Side == 0)
        {
            switch (hexOffset)
            {
                case 0:
                    return new Vector2(hexStartPosition.X, hexStartPosition.Y+1);
                case 1:
                    return new Vector2(hexStartPosition.X+1, hexStartPosition.Y);
                default:
                    return new Vector2(hexStartPosition.X, hexStartPosition.Y);
            }
        }
        switch (hexOffset)
        {
            case 0:
                return new Vector2(hexStartPosition.X+1, hexStartPosition.Y);
            case 1:
                return new Vector2(hexStartPosition.X+1, hexStartPosition.Y+1);
            default:
                return new Vector2(hexStartPosition.X, hexStartPosition.Y+1);
        }
    }
    /// <summary>
    /// Calculate whether a given location is (visually) in a given hex
    /// </summary>
    public static int PositionIsInHex(TileLocation position, TileLocation hexStartPosition, int hexOffset)
    {
        // Same rotation of the offset as GetHexCenter, so both methods agree on which hex is
        // meant.
        int i = (hexOffset + 1) % 3;
        // Returns the 0-5 slot of the position within the hex, walking around it; each side and
        // offset combination lists all six member tiles.
        if (hexStartPosition.Side == 0)
        {
            if (i == 0)
            {
                if (hexStartPosition.Equals(position))
                {
                    return 1;
                }
                if (position.X == hexStartPosition.X - 1 && position.Y == hexStartPosition.Y && position.Side == 1)
                {
                    return 2;
                }
                if (position.X == hexStartPosition.X - 1 && position.Y == hexStartPosition.Y + 1 && position.Side == 0)
                {
                    return 3;
                }
                if (position.X == hexStartPosition.X - 1 && position.Y == hexStartPosition.Y + 1 && position.Side == 1)
                {
                    return 4;
                }
                if (position.X == hexStartPosition.X && position.Y == hexStartPosition.Y + 1 && position.Side == 0)
                {
                    return 5;
                }
                if (position.X == hexStartPosition.X && position.Y == hexStartPosition.Y && position.Side == 1)
                {
                    return 0;
                }
            }
            else if (i == 1)
            {
                if (hexStartPosition.Equals(position))
                {
                    return 3;
                }
                if (position.X == hexStartPosition.X && position.Y == hexStartPosition.Y && position.Side == 1)
                {
                    return 4;
                }
                if (position.X == hexStartPosition.X + 1 && position.Y == hexStartPosition.Y && position.Side == 0)
                {
                    return 5;
                }
                if (position.X == hexStartPosition.X + 1 && position.Y == hexStartPosition.Y - 1 && position.Side == 1)
                {
                    return 0;
                }
                if (position.X == hexStartPosition.X + 1 && position.Y == hexStartPosition.Y - 1 && position.Side == 0)
                {
                    return 1;
                }
                if (position.X == hexStartPosition.X && position.Y == hexStartPosition.Y - 1 && position.Side == 1)
                {
                    return 2;
                }
            }
            else if (i == 2)
            {
                if (hexStartPosition.Equals(position))
                {
                    return 5;
                }
                if (position.X == hexStartPosition.X && position.Y == hexStartPosition.Y - 1 && position.Side == 1)
                {
                    return 0;
                }
                if (position.X == hexStartPosition.X && position.Y == hexStartPosition.Y - 1 && position.Side == 0)
                {
                    return 1;
                }
                if (position.X == hexStartPosition.X - 1 && position.Y == hexStartPosition.Y - 1 && position.Side == 1)
                {
                    return 2;
                }
                if (position.X == hexStartPosition.X - 1 && position.Y == hexStartPosition.Y && position.Side == 0)
                {
                    return 3;
                }
                if (position.X == hexStartPosition.X - 1 && position.Y == hexStartPosition.Y && position.Side == 1)
                {
                    return 4;
                }
            }
        }
        else if (i == 0)
        {
            if (hexStartPosition.Equals(position))
            {
                return 4;
            }
            if (position.X == hexStartPosition.X + 1 && position.Y == hexStartPosition.Y && position.Side == 0)
            {
                return 5;
            }
            if (position.X == hexStartPosition.X + 1 && position.Y == hexStartPosition.Y - 1 && position.Side == 1)
            {
                return 0;
            }
            if (position.X == hexStartPosition.X + 1 && position.Y == hexStartPosition.Y - 1 && position.Side == 0)
            {
                return 1;
            }
            if (position.X == hexStartPosition.X && position.Y == hexStartPosition.Y - 1 && position.Side == 1)
            {
                return 2;
            }
            if (position.X == hexStartPosition.X && position.Y == hexStartPosition.Y && position.Side == 0)
            {
                return 3;
            }
        }
        else if (i == 1)
        {
            if (hexStartPosition.Equals(position))
            {
                return 2;
            }
            if (position.X == hexStartPosition.X && position.Y == hexStartPosition.Y + 1 && position.Side == 0)
            {
                return 3;
            }
            if (position.X == hexStartPosition.X && position.Y == hexStartPosition.Y + 1 && position.Side == 1)
            {
                return 4;
            }
            if (position.X == hexStartPosition.X + 1 && position.Y == hexStartPosition.Y + 1 && position.Side == 0)
            {
                return 5;
            }
            if (position.X == hexStartPosition.X + 1 && position.Y == hexStartPosition.Y && position.Side == 1)
            {
                return 0;
            }
            if (position.X == hexStartPosition.X + 1 && position.Y == hexStartPosition.Y && position.Side == 0)
            {
                return 1;
            }
        }
        else if (i == 2)
        {
            if (hexStartPosition.Equals(position))
            {
                return 0;
            }
            if (position.X == hexStartPosition.X && position.Y == hexStartPosition.Y && position.Side == 0)
            {
                return 1;
            }
            if (position.X == hexStartPosition.X - 1 && position.Y == hexStartPosition.Y && position.Side == 1)
            {
                return 2;
            }
            if (position.X == hexStartPosition.X - 1 && position.Y == hexStartPosition.Y + 1 && position.Side == 0)
            {
                return 3;
            }
            if (position.X == hexStartPosition.X - 1 && position.Y == hexStartPosition.Y + 1 && position.Side == 1)
            {
                return 4;
            }
            if (position.X == hexStartPosition.X && position.Y == hexStartPosition.Y + 1 && position.Side == 0)
            {
                return 5;
            }
        }
        // -1 means the position is not part of this hex; callers such as FinalWrap.AnimSegment
        // ignore out-of-range slots.
        return -1;
    }


    /// <summary>
    /// Turn a tile into a visible mesh component
    /// </summary>
    public static Mesh GenerateTriangleMesh(TileLocation tile, bool isStatic, Mesh existing = null)
    {
        // A reused mesh is only accepted if it already has three vertices; otherwise a new one is
        // built.
        if (existing != null && existing.vertexCount != 3)
        {
            existing = null;
        }
        Vector3[] verts = null;
        Vector3[] normals = null;
        Vector4[] tangents = null;
        Vector2[] uvs = new Vector2[3];
        int[] tris = null;
        // Edge-row clipping applies to static tiles only; a tile on both rows is treated as bottom
        // row.
        bool isBottomRow = isStatic && CheckLocationBottomRow(tile);
        bool isTopRow = !isBottomRow && isStatic && CheckLocationTopRow(tile);
        if (existing == null)
        {
            verts = new Vector3[3];
            normals = new Vector3[3];
            tangents = new Vector4[3];
            // Vertex positions, normals and triangles are written only for a new mesh; a reused
            // mesh keeps its geometry and gets only new UVs.
            tris = new int[3] { 0, 1, 2 };
            for (int i = 0; i < 3; i++)
            {
                verts[i] = new Vector3();
                normals[i] = new Vector3(0, 0, -1);
                tangents[i] = new Vector4(1, 0, 0, -1);
            }
            //top triangle
            if (tile.Side == 0)
            {
                // On the bottom row the left corner moves to the midpoint, producing a half
                // triangle that stops at the world edge.
                verts[0].x = isBottomRow ? 0.5f : 0;
                verts[0].y = 0;
                verts[0].z = 0;
                verts[1].x = 0.5f;
                verts[1].y = EQ_TRI_HEIGHT;
                verts[1].z = 0;
                verts[2].x = isTopRow ? 0.5f : 1;
                verts[2].y = 0;
                verts[1].z = 0;
            }
            else
            {
                // Side 1 triangles point downward, mirroring the side 0 layout with negative
                // offsets.
                verts[0].x = isTopRow ? -0.5f : 0;
                verts[0].y = 0;
                verts[0].z = 0;
                verts[1].x = -0.5f;
                verts[1].y = -EQ_TRI_HEIGHT;
                verts[1].z = 0;
                verts[2].x = isBottomRow ? -0.5f : -1;
                verts[2].y = 0;
                verts[1].z = 0;
            }
        }

        for (int i = 0; i < 3; i++)
        {
            uvs[i] = new Vector2();
        }

        Vector3 topVert3;
        Vector3 leftVert3;
        Vector3 rightVert3;
        if (tile.Side == 0)
        {
            Vector2 TopRight = new Vector2(tile.X + 1, tile.Y);
            Vector2 TopLeft  = new Vector2(tile.X, tile.Y);
            Vector2 Down     = new Vector2(tile.X + 0.5f, tile.Y + 1);

            topVert3 = GridToLocal(TopRight);
            leftVert3 = GridToLocal(TopLeft);
            rightVert3 = GridToLocal(Down);
        }
        else
        {
            Vector2 TopLeft = new Vector2(tile.X, tile.Y + 1);
            Vector2 TopRight = new Vector2(tile.X + 1, tile.Y + 1);
            Vector2 BottomLeft = new Vector2(tile.X, tile.Y);

            topVert3 = GridToLocal(TopLeft);
            leftVert3 = GridToLocal(TopRight);
            rightVert3 = GridToLocal(BottomLeft);
        }
        // put all local coords into uv space (clamped between 0 and 1)
        Vector2 topVert;
        Vector2 leftVert;
        Vector2 rightVert;
        
        // UVs come from the tile's world position, so adjacent tiles sample a shared background
        // texture continuously.
        topVert = LocalToUV(topVert3);
        leftVert = LocalToUV(leftVert3);
        rightVert = LocalToUV(rightVert3);

        // calculate the thickest part of the triangle (it is always in the middle)
        uvs[1] = new Vector2((leftVert.x + topVert.x) * 0.5f, rightVert.y);

        // reset left and right verts if we're on the leftmost/rightmost part of the world
        if (tile.Side == 0)
        {
            // Edge rows use the clipped corner so the UV matches the half-width geometry set
            // above.
            if (isBottomRow)
            {
                Vector2 down = new Vector2(tile.X + 0.5f, tile.Y);
                leftVert3 = GridToLocal(down);
                leftVert = LocalToUV(leftVert3);
            }
            else if (isTopRow)
            {
                Vector2 right = new Vector2(tile.X + 0.5f, tile.Y);
                topVert3 = GridToLocal(right);
                topVert = LocalToUV(topVert3);
            }
        }
        else
        {
            if (isBottomRow)
            {
                Vector2 middle = new Vector2(tile.X + 0.5f, tile.Y + 1);
                topVert3 = GridToLocal(middle);
                topVert = LocalToUV(topVert3);
            }
            else if (isTopRow)
            {
                Vector2 left = new Vector2(tile.X + 0.5f, tile.Y + 1);
                leftVert3 = GridToLocal(left);
                leftVert = LocalToUV(leftVert3);
            }
        }

        // set remaining uv points according to our triangle
        uvs[0] = leftVert;
        uvs[2] = topVert;
        // Returns the passed mesh itself when reused, so callers keep ownership of a single
        // instance.
        Mesh m = existing == null ? new Mesh() : existing;
        if (existing == null)
        {
            m.vertices = verts;
            m.normals = normals;
            m.triangles = tris;
            m.tangents = tangents;
        }
        m.uv = uvs;
        m.RecalculateBounds();
        return m;
    }



    /// <summary>
    /// Fake-project a (local) position into uv space
    /// </summary>
    public static Vector2 LocalToUV(Vector3 local)
    {
        // Maps local x from 60 (top) to -45 (bottom) onto 0..1; local x 7.5 gives 0.5.
        float x = (local.x - GRID_UV_TOP_LOCALX) / (GRID_UV_BOTTOM_LOCALX - GRID_UV_TOP_LOCALX);
        float y = (local.y - GRID_UV_LEFT_LOCALY) / (GRID_UV_RIGHT_LOCALY - GRID_UV_LEFT_LOCALY);

        x = GRID_UV_TOP_RESULT + (GRID_UV_BOTTOM_RESULT - GRID_UV_TOP_RESULT) * x;
        y = GRID_UV_LEFT_RESULT + (GRID_UV_RIGHT_RESULT - GRID_UV_LEFT_RESULT) * y;

        // Both axes are flipped so that top and left end at UV 1.
        return new Vector2(1 - x, 1 - y);
    }

    /// <summary>
    /// Check the logic of whether a position is bounded by the play area
    /// </summary>
    public static bool CheckLocalInBounds(Vector2 local)
    {
        // Only the bottom edge (local x -45) is checked; every other position counts as in bounds.
        if (local.x < -45)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Check whether a given location is in bounds of its respective world
    /// </summary>
    public static bool CheckLocationInBounds(TileLocation location)
    {
        // Rows -5 through 4 are valid.
        if (location.Y > 4 || location.Y < -5)
        {
            return false;
        }

        int y = location.Y;
        if (location.Side == 1)
        {
            y++;
        }
        // Removes the row shear so x is a straight column index; side 1 counts as the next row up
        // first.
        int x = location.X + Mathf.FloorToInt(y * 0.5f);
        if (x < -7 || x > 7)
        {
            return false;
        }
        // In the outermost column only one side of each triangle pair is in bounds, alternating by
        // row parity.
        if (x == -7)
        {
            // C# remainder keeps the sign, so odd negative rows give -1 and fall to the else
            // branch, which is the intended odd-row case.
            if (location.Y % 2 == 0)
            {
                if (location.Side == 0)
                {
                    return false;
                }
            }
            else if (location.Side == 1)
            {
                return false;
            }
        }

        return true;
    }


    /// <summary>
    /// True past column -6, matching the -7 edge column accepted by CheckLocationInBounds.
    /// </summary>
    public static bool CheckLocationBottomRow(TileLocation location)
    {
        int y = location.Y;
        if (location.Side == 1)
        {
            y++;
        }
        int x = location.X + Mathf.FloorToInt(y * 0.5f);
        if (x < -6)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Side 0 counts as the row below here, the reverse of the bottom-row shift, so both edges use
    /// the triangle's outer row.
    /// </summary>
    public static bool CheckLocationTopRow(TileLocation location)
    {
        int y = location.Y;
        if (location.Side == 0)
        {
            y--;
        }
        int x = location.X + Mathf.FloorToInt(y * 0.5f);
        if (x > 6)
        {
            return true;
        }
        return false;
    }
}
