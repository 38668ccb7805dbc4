using System;
using KamiModel;

/// <summary>
/// Added to support undoing moves that result in BOOMs and Forces. If all three tile resets in one atomic moves have the same color, then we have was a BOOM
/// </summary>
[Serializable]
public class TakenMove
{
    public TileLocation Location;
    public int Color;

    /// <summary>
    /// Pairs a location with a colour. The int overload builds the same TileLocation from x, y and
    /// side.
    /// </summary>
    public TakenMove(TileLocation location, int color)
    {
        Location = location;
        Color = color;
    }

    public TakenMove(int x, int y, int side, int color)
    {
        Location = new TileLocation(x, y, side);
        Color = color;
    }
}
