/*
 * Maps a screenshot type and sharable mode to a directory under the app's persistent data path. It
 * builds PNG paths, loads images, and deletes and recreates those directories. It also holds the
 * cache limits and thumbnail sizes that Screenshot uses. Each file path is the data path, then the
 * type directory, then the level ID plus ".png", with the data path read once and cached.
 */
using System.IO;
using UnityEngine;

public static class ScreenshotUtils
{
	/// <summary>
	/// Online thumbnail cache: trimming starts above 50 files and removes 10 at a time.
	/// </summary>
	public const int ONLINE_SCREENSHOT_CACHE_MAX = 0x32;

	public const int ONLINE_SCREENSHOT_CACHE_CULL = 0xA;

	/// <summary>
	/// Share and daily caches are trimmed down to these counts, 10 and 5.
	/// </summary>
	public const int ONLINE_SHARE_SCREENSHOT_CACHE_MAX = 0xA;

	public const int DAILY_SCREENSHOT_CACHE_MAX = 5;

	public const int THUMBSIZE_IPADPRO_X = 0x200;

	public static int THUMBSIZE_IPADPRO_Y = Mathf.RoundToInt(910.222229f);

	public const int THUMBSIZE_IPAD_X = 0x180;

	public static int THUMBSIZE_IPAD_Y = Mathf.RoundToInt(682.666687f);

	public const int THUMBSIZE_IPHONE_X = 0x100;

	public static int THUMBSIZE_IPHONE_Y = Mathf.RoundToInt(455.111115f);

	public const int THUMBSIZE_SHARE_X = 0x100;

	public static int THUMBSIZE_SHARE_Y = Mathf.RoundToInt(455.111115f);

	public static string ForceSSPalette = null;

	/// <summary>
	/// Cached Application.persistentDataPath, filled on first use.
	/// </summary>
	private static string _persistentDataPath;

	private static string STORY_PATH = "/StoryLevels/Screenshots/";

	private static string LOCAL_PRIVATE_PATH = "/UserLevels/LocalPrivate/Screenshots/";

	private static string LOCAL_PUBLISHED_PATH = "/UserLevels/LocalPublished/Screenshots/";

	private static string ONLINE_PATH = "/OnlineLevels/Screenshots/";

	private static string DAILY_PATH = "/Daily/Screenshots/";

	private static string ADMIN_EDIT_PATH = "/AdminEditScreenshots/";

	private static string SHARE_PERSONAL_PATH = "/Share/Personal/";

	private static string SHARE_ONLINE_PATH = "/Share/Online/";

	private static string SHARE_DAILY_PATH = "/Share/Daily/";

	/// <summary>
	/// For example, Daily with sharable 2 and ID "L1" gives the data path followed by
	/// /Share/Daily/L1.png.
	/// </summary>
	public static string GetPathPng(string levelID, ScreenshotType type, int sharable = 0)
	{
		return ScreenshotUtils.PersistentDataPath() + ScreenshotUtils.GetPathForType(type, sharable) + levelID + ".png";
	}

	/// <summary>
	/// Creates the directory before returning it, so callers can list its files straight away.
	/// </summary>
	public static string ScreenshotDirectory(ScreenshotType type, int sharable = 0)
	{
		ScreenshotUtils.CreateDirectoryIfDoesNotExist(type, sharable);
		return ScreenshotUtils.PersistentDataPath() + ScreenshotUtils.GetPathForType(type, sharable);
	}

	/// <summary>
	/// Reads only the plain (sharable 0) image and returns null when the file is absent; LoadImage
	/// resizes the 2x2 texture to the image's size.
	/// </summary>
	public static Sprite LoadScreenshot(string levelID, ScreenshotType type)
	{
		string pathPng = ScreenshotUtils.GetPathPng(levelID, type, 0);
		if (string.IsNullOrEmpty(pathPng))
		{
			return null;
		}
		if (!File.Exists(pathPng))
		{
			return null;
		}
		byte[] data = File.ReadAllBytes(pathPng);
		Texture2D texture2D = new Texture2D(2, 2);
		texture2D.LoadImage(data);
		Sprite result = Sprite.Create(texture2D, new Rect(0f, 0f, (float)texture2D.width, (float)texture2D.height), new Vector2(0.5f, 0.5f));
		return result;
	}

	/// <summary>
	/// Clears every plain directory, plus the three shared types for sharable 1 and 2, and
	/// recreates each one empty. Sharable 1 falls back to the local private path, so those calls
	/// clear that directory again.
	/// </summary>
	public static void DeleteAllScreenshots()
	{
		ScreenshotUtils.DeleteScreenshots(ScreenshotType.Story, 0);
		ScreenshotUtils.DeleteScreenshots(ScreenshotType.LocalPrivate, 0);
		ScreenshotUtils.DeleteScreenshots(ScreenshotType.AdminEdit, 0);
		ScreenshotUtils.DeleteScreenshots(ScreenshotType.LocalPublished, 0);
		ScreenshotUtils.DeleteScreenshots(ScreenshotType.Online, 0);
		ScreenshotUtils.DeleteScreenshots(ScreenshotType.Daily, 0);
		ScreenshotUtils.DeleteScreenshots(ScreenshotType.LocalPublished, 1);
		ScreenshotUtils.DeleteScreenshots(ScreenshotType.Online, 1);
		ScreenshotUtils.DeleteScreenshots(ScreenshotType.Daily, 1);
		ScreenshotUtils.DeleteScreenshots(ScreenshotType.LocalPublished, 2);
		ScreenshotUtils.DeleteScreenshots(ScreenshotType.Online, 2);
		ScreenshotUtils.DeleteScreenshots(ScreenshotType.Daily, 2);
	}

	/// <summary>
	/// Deletes the whole directory recursively, then recreates it empty.
	/// </summary>
	public static void DeleteScreenshots(ScreenshotType type, int sharable = 0)
	{
		ScreenshotUtils.DeleteScreenshots(ScreenshotUtils.GetPathForType(type, sharable));
		ScreenshotUtils.CreateDirectoryIfDoesNotExist(type, sharable);
	}

	private static void DeleteScreenshots(string path)
	{
		if (Directory.Exists(ScreenshotUtils.PersistentDataPath() + path))
		{
			Directory.Delete(ScreenshotUtils.PersistentDataPath() + path, true);
		}
	}

	public static void CreateDirectoryIfDoesNotExist(ScreenshotType type, int sharable = 0)
	{
		if (!Directory.Exists(ScreenshotUtils.PersistentDataPath() + ScreenshotUtils.GetPathForType(type, sharable)))
		{
			Directory.CreateDirectory(ScreenshotUtils.PersistentDataPath() + ScreenshotUtils.GetPathForType(type, sharable));
		}
	}

	private static string PersistentDataPath()
	{
		if (string.IsNullOrEmpty(ScreenshotUtils._persistentDataPath))
		{
			ScreenshotUtils._persistentDataPath = Application.persistentDataPath;
		}
		return ScreenshotUtils._persistentDataPath;
	}

	/// <summary>
	/// Any sharable value other than 0 or 2, and any type without a case, falls back to the local
	/// private path; for example, Story with sharable 2 gives
	/// /UserLevels/LocalPrivate/Screenshots/.
	/// </summary>
	private static string GetPathForType(ScreenshotType type, int sharable = 0)
	{
		if (sharable == 2)
		{
			switch (type)
			{
			case ScreenshotType.LocalPublished:
				return ScreenshotUtils.SHARE_PERSONAL_PATH;
			case ScreenshotType.Online:
				return ScreenshotUtils.SHARE_ONLINE_PATH;
			case ScreenshotType.Daily:
				return ScreenshotUtils.SHARE_DAILY_PATH;
			}
		}
		else if (sharable == 0)
		{
			switch (type)
			{
			case ScreenshotType.Story:
				return ScreenshotUtils.STORY_PATH;
			case ScreenshotType.LocalPrivate:
				return ScreenshotUtils.LOCAL_PRIVATE_PATH;
			case ScreenshotType.AdminEdit:
				return ScreenshotUtils.ADMIN_EDIT_PATH;
			case ScreenshotType.LocalPublished:
				return ScreenshotUtils.LOCAL_PUBLISHED_PATH;
			case ScreenshotType.Online:
				return ScreenshotUtils.ONLINE_PATH;
			case ScreenshotType.Daily:
				return ScreenshotUtils.DAILY_PATH;
			}
		}
		return ScreenshotUtils.LOCAL_PRIVATE_PATH;
	}
}
