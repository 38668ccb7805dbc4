using UnityEngine;

/// <summary>
/// A set of tile colours (or textures) that a puzzle is painted with, stored as an asset under
/// Resources/Palettes. Puzzles refer to a palette by Name.
/// </summary>
public class Palette : ScriptableObject
{
	public string Name;
	public Color[] Colors = new Color[0];
	public PaletteTextureEntry[] Textures = new PaletteTextureEntry[0];
	public bool UsesTexture;

	/// <summary>
	/// Number of slots the palette offers: textures when textured, colours otherwise.
	/// </summary>
	public int Count
	{
		get { return UsesTexture ? (Textures != null ? Textures.Length : 0) : (Colors != null ? Colors.Length : 0); }
	}
}
