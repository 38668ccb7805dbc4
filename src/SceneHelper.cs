/*
 * Maps a screen type to its scene name by returning the type's simple name, without its namespace.
 */
using UnityEngine;

public static class SceneHelper
{
    public static string ScreenTypeToName(System.Type screen)
    {
        return screen.Name;
    }
}
