using UnityEngine;
using UnityEngine.UI;

namespace LandeTor
{
	/// <summary>
	/// Measures laid out text, so buttons can be sized to their labels.
	/// </summary>
	public static class TextLayout
	{
		/// <summary>
		/// The width the text takes in its parent's units: its preferred width at the resolution
		/// the canvas scaler renders text at, by the text's own scale.
		/// </summary>
		public static float CalculateWidth(Text text, CanvasScaler scaler)
		{
			if (text == null)
			{
				return 0f;
			}

			float pixelsPerUnit = 1f;
			if (scaler != null && scaler.dynamicPixelsPerUnit > 0f)
			{
				pixelsPerUnit = scaler.dynamicPixelsPerUnit;
			}

			return text.preferredWidth / pixelsPerUnit * text.transform.localScale.x;
		}
	}
}
