/*
 * Applies a colour map's three colours to a material and builds a localized rank message,
 * optionally filling in the rank's target number.
 */
using UnityEngine;

public static class RankHelper
{
    public static void SetColour(Material material, ColorMap colorMap)
    {
        material.SetColor("_ColorR", colorMap.ColorR);
        material.SetColor("_ColorG", colorMap.ColorG);
        material.SetColor("_ColorB", colorMap.ColorB);
    }
    
    public static string GetRankMessage(RankEntry rank)
    {
        string message = rank.RankMessage;
        string target = null;
        // A '*' marks a message that needs the rank's Target. The text before the first '*'
        // becomes the localization key, and "[NUM]" in the translation is replaced. Example:
        // "KEY*" splits into "KEY" and "", so the key is "KEY" and [NUM] becomes Target.
        if (message.Contains("*"))
        {
            string[] parts = message.Split('*');
            if (parts.Length > 1)
            {
                message = parts[0];
                target = rank.Target.ToString();
            }
        }
        string retVal = I2.Loc.ScriptLocalization.Get(message);
        if (target != null)
        {
            retVal = retVal.Replace("[NUM]", target);
        }
        return retVal;
    }
}
