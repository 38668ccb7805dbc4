/*
 * Serializable texture setup for one palette entry: scales, edge color and texture.
 */
using UnityEngine;

[System.Serializable]
public struct PaletteTextureEntry
{
    public Vector2 TextureScale;
    public Vector2 ScaleInPalette;
    public Color EdgeColor;
    public Texture2D Texture;
    public float IPhoneXTextureScaleY;
}
