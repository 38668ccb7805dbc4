namespace KamiModel
{
	/// <summary>
	/// The three edges of a triangle tile. The values index the per-side arrays of a tile (its
	/// neighbours, joined flags and region scan flags), so LEFT is 0, RIGHT is 1 and BASE is 2.
	/// A neighbour across side s sees this tile across the same side s.
	/// </summary>
	public enum TileNeighbourSide
	{
		LEFT,
		RIGHT,
		BASE
	}
}
