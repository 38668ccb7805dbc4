using UnityEngine;
using System;

namespace AssemblyCSharp
{
	public class EmptyClass
	{
	}
}

public class HexToColor : MonoBehaviour
{

	
	#region Methods	
		
	/// <summary>
	/// Converts a color object to its HEX equivalent
	/// </summary>
	/// <param name="color">The color to convert to HEX.</param>
	/// <returns>The HEX string of the color.</returns>
	public static string ToHex(Color32 color)
	{
		// Writes six upper-case hex digits, RRGGBB, and drops alpha. For example (255, 0, 16)
		// gives "FF0010".
		string hex = color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
		return hex;
	}
	
	/// <summary>
	/// Convert a HEX color (ie. FFFFFF) to a color object.
	/// </summary>
	/// <param name="hex">Hex.</param>
	/// <returns>The color that contains the provided HEX value (ie. FF0000 returns red color).  Will always return full alpha.</returns>
	public static Color ToColor(string hex)
	{
		// Needs at least six hex chars with no '#' prefix. Anything else throws from Substring or
		// Parse.
		byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
		byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
		byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
		Color color = new Color32(r, g, b, 255);
		
		return color;
	}
	
	#endregion	
}
