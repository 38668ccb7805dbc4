/// <summary>
/// Pairs a tile's cell and side with its color number.
/// </summary>
public struct TileInfo
{
    public TileLocation Location;
    public int Color;

    public TileInfo(int x, int y, int side, int color)
    {
        Location = new TileLocation(x, y, side);
        Color = color;
    }
}
