/*
 * Serializable set of three Unity colors, one per red, green and blue channel.
 */
using UnityEngine;

[System.Serializable]
public struct ColorMap
{
    public Color ColorR, ColorG, ColorB;
}
