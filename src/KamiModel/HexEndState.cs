namespace KamiModel
{
	/// <summary>
	/// Result of the search for the hexagon of six tiles that a finished puzzle wraps into.
	/// FullList holds the tiles in walking order round the hexagon, starting at an up-pointing
	/// tile, with the sides taken from PuzzleModel.HexOrder shifted by HexStartOffset.
	/// </summary>
	public class HexEndState
	{
		public Tile[] FullList = new Tile[6];
		public int NumTiles;
		public int NumUncolored;
		public int HexStartOffset;
		/// <summary>
		/// True when every tile of the hexagon has a real tile on its outward side.
		/// </summary>
		public bool AllSides;
	}
}
