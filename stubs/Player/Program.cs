// The start: a console program doing the engine's part. It loads the first scene, runs frames,
// prints the Debug.Log output, and reads on standard input what the host delivers, one a line:
//   wait SECONDS | tap NAME | touch X Y | drag X1 Y1 X2 Y2 | key NAME | type TEXT | link URL | see NAME | tree | quit
// A tap names the active object as `tree` lists it: NAME, or a path ending in it (PARENT/NAME), and
// NAME#N for the Nth of that name in the tree's order.
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        Console.WriteLine("Data folder: " + Application.persistentDataPath);
        // The device the game runs on, a setting: Android unless GAME_PLATFORM names another.
        string platform = Environment.GetEnvironmentVariable("GAME_PLATFORM");
        if (!string.IsNullOrEmpty(platform))
        {
            Host.Platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), platform, true);
        }
        FirstScene.Load();
        Host.Run(1f);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            string[] words = line.Split(new[] { ' ' }, 2);
            string rest = words.Length > 1 ? words[1] : "";
            try
            {
                switch (words[0])
                {
                    case "wait":
                        Host.Run(float.Parse(rest, CultureInfo.InvariantCulture));
                        continue;
                    case "tap":
                        Host.Tap(Target(rest));
                        break;
                    case "touch":
                        string[] xy = rest.Split(' ');
                        Host.TouchAt(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
                        break;
                    case "drag":
                        string[] points = rest.Split(' ');
                        Host.Drag(float.Parse(points[0], CultureInfo.InvariantCulture), float.Parse(points[1], CultureInfo.InvariantCulture),
                            float.Parse(points[2], CultureInfo.InvariantCulture), float.Parse(points[3], CultureInfo.InvariantCulture));
                        break;
                    case "key":
                        Host.Key((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
                        break;
                    case "type":
                        Host.Type(rest);
                        break;
                    case "link":
                        Branch.OpenLink(rest);
                        break;
                    case "see":
                        Vuforia.TrackableBehaviour.See(rest);
                        break;
                    case "tree":
                        Console.Write(Host.Tree());
                        continue;
                    case "quit":
                        Host.Quit();
                        return 0;
                    default:
                        Console.WriteLine("Unknown command: " + words[0]);
                        continue;
                }
                Host.Frames(2);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
            }
        }
        Host.Quit();
        return 0;
    }

    private static GameObject Target(string text)
    {
        int wanted = 1;
        int hash = text.LastIndexOf('#');
        if (hash > 0 && int.TryParse(text.Substring(hash + 1), out int nth) && nth > 0)
        {
            wanted = nth;
            text = text.Substring(0, hash);
        }
        string[] path = text.Split('/');
        int seen = 0;
        foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
        {
            if (EndsWith(go.transform, path) && ++seen == wanted)
            {
                return go;
            }
        }
        throw new InvalidOperationException("No active object named '" + text + "'" + (wanted > 1 ? " (only " + seen + ")" : ""));
    }

    private static bool EndsWith(Transform t, string[] path)
    {
        for (int i = path.Length - 1; i >= 0; i--, t = t.parent)
        {
            if (t == null || t.name != path[i])
            {
                return false;
            }
        }
        return true;
    }
}
