/*
 * Renders a camera into an offscreen texture, encodes the result as PNG or JPEG, writes it to a
 * path chosen by ScreenshotUtils, trims the matching cache directory and returns the image as a
 * sprite. TakeScreenshot picks the size and turns the share overlay on or off, then calls
 * CaptureScreen. CaptureScreen reuses one static render texture across calls and recreates it only
 * when the size changes. The online cache list stays in a static field between calls and is
 * rebuilt from disk when it is empty. The sharable value runs through every step: 0 is a plain
 * thumbnail, any positive value uses the share size, and 2 also adds the overlay, JPEG encoding
 * and the share directories.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Screenshot
{
	private static Material _shareBlitMaterial;

	/// <summary>
	/// Reused between captures; it is replaced when a different size is requested, or by the
	/// caller's texture when one is passed.
	/// </summary>
	private static RenderTexture _renderTexture;

	/// <summary>
	/// Online thumbnail files tracked by the cache trimmer; null until the first scan, then
	/// appended to as captures are saved.
	/// </summary>
	private static List<FileInfo> _OnlineFiles;

	/// <summary>
	/// Overlay instance created on the first sharable==2 shot and parented to that shot's camera;
	/// after that it is only shown or hidden.
	/// </summary>
	private static GameObject _photoSharePrefab = null;

	/// <summary>
	/// Picks the first supported format in this order: half-float, then 16-bit 4444, else the
	/// platform default.
	/// </summary>
	private static RenderTextureFormat GetRenderTextureFormat()
	{
		if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGBHalf))
		{
			return RenderTextureFormat.ARGBHalf;
		}
		if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGB4444))
		{
			return RenderTextureFormat.ARGB4444;
		}
		return RenderTextureFormat.Default;
	}

	private static TextureFormat GetTextureFormat()
	{
		if (SystemInfo.SupportsTextureFormat(TextureFormat.RGBAHalf))
		{
			return TextureFormat.RGBAHalf;
		}
		if (SystemInfo.SupportsTextureFormat(TextureFormat.RGBA4444))
		{
			return TextureFormat.ARGB4444;
		}
		return TextureFormat.RGBA4444;
	}

	/// <summary>
	/// Renders once into the render texture and reads it back through RenderTexture.active. Both
	/// the camera target and the active texture are reset afterwards, so later rendering is not
	/// redirected. Only sharable 2 encodes JPEG at quality 90; every other value gives PNG. A
	/// caller-supplied outTexture becomes the cached texture, and its contents are not discarded.
	/// </summary>
	private static byte[] CaptureScreen(Camera camera, int width, int height, int sharable, RenderTexture outTexture = null)
	{
		if (outTexture != null)
		{
			Screenshot._renderTexture = outTexture;
		}
		else if (Screenshot._renderTexture == null || Screenshot._renderTexture.width != width || Screenshot._renderTexture.height != height)
		{
			Screenshot._renderTexture = new RenderTexture(width, height, 24, Screenshot.GetRenderTextureFormat());
		}
		Texture2D texture = new Texture2D(width, height, Screenshot.GetTextureFormat(), false);
		camera.targetTexture = Screenshot._renderTexture;
		camera.Render();
		RenderTexture.active = Screenshot._renderTexture;
		texture.ReadPixels(new Rect(0f, 0f, width, height), 0, 0);
		camera.targetTexture = null;
		RenderTexture.active = null;
		byte[] result = (sharable != 2) ? texture.EncodeToPNG() : texture.EncodeToJPG(90);
		// The readback texture is temporary; only the encoded bytes leave this method.
		UnityEngine.Object.Destroy(texture);
		if (outTexture == null)
		{
			Screenshot._renderTexture.DiscardContents();
		}
		return result;
	}

	public static Sprite GetScreenshot(string levelID, ScreenshotType type)
	{
		return ScreenshotUtils.LoadScreenshot(levelID, type);
	}

	public static void UpdateOnlineScreenshotList()
	{
		DirectoryInfo directoryInfo = new DirectoryInfo(ScreenshotUtils.ScreenshotDirectory(ScreenshotType.Online, 0));
		Screenshot._OnlineFiles = new List<FileInfo>(directoryInfo.GetFiles("*.png"));
	}

	/// <summary>
	/// Size starts at THUMBSIZE_IPHONE_X by THUMBSIZE_IPHONE_Y and is doubled when usedTexture is
	/// set, for example 256 becomes 512. Any positive sharable overrides both with the share size,
	/// and no NPOT support forces 256 by 256. The bytes are written to disk, the cache for the type
	/// is trimmed, and the same bytes are decoded into a new sprite whose texture is not destroyed
	/// here.
	/// </summary>
	public static Sprite TakeScreenshot(Camera camera, string levelID, bool usedTexture, ScreenshotType type, out byte[] bytes, int sharable)
	{
		bool saveToDisk = true;
		ScreenshotUtils.CreateDirectoryIfDoesNotExist(type, sharable);
		int width = ScreenshotUtils.THUMBSIZE_IPHONE_X;
		int height = ScreenshotUtils.THUMBSIZE_IPHONE_Y;
		if (usedTexture)
		{
			width = Mathf.FloorToInt(width * 2f);
			height = Mathf.FloorToInt(height * 2f);
		}
		if (sharable > 0)
		{
			width = ScreenshotUtils.THUMBSIZE_SHARE_X;
			height = ScreenshotUtils.THUMBSIZE_SHARE_Y;
		}
		if (sharable == 2)
		{
			if (Screenshot._photoSharePrefab == null)
			{
				Screenshot._photoSharePrefab = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("PhotoShareExtra"));
				Screenshot._photoSharePrefab.transform.SetParent(camera.transform);
				Screenshot._photoSharePrefab.transform.localPosition = Vector3.zero;
			}
			Screenshot._photoSharePrefab.SetActive(true);
		}
		else if (Screenshot._photoSharePrefab != null)
		{
			Screenshot._photoSharePrefab.SetActive(false);
		}
		if (SystemInfo.npotSupport == NPOTSupport.None)
		{
			width = 256;
			height = 256;
		}
		bytes = Screenshot.CaptureScreen(camera, width, height, sharable, null);
		if (saveToDisk)
		{
			string pathPng = ScreenshotUtils.GetPathPng(levelID, type, sharable);
			File.WriteAllBytes(pathPng, bytes);
			// For plain online thumbnails, the first save scans the directory, which already holds
			// the new file; later saves append the file instead. Past 50 files the list is sorted
			// oldest-first by creation time and the 10 oldest are deleted, so 51 files drop to 41.
			if (type == ScreenshotType.Online && sharable == 0)
			{
				if (Screenshot._OnlineFiles == null || Screenshot._OnlineFiles.Count == 0)
				{
					Screenshot.UpdateOnlineScreenshotList();
				}
				else
				{
					Screenshot._OnlineFiles.Add(new FileInfo(pathPng));
				}
				if (Screenshot._OnlineFiles.Count > ScreenshotUtils.ONLINE_SCREENSHOT_CACHE_MAX)
				{
					Screenshot._OnlineFiles = Screenshot._OnlineFiles.OrderBy((FileInfo p) => p.CreationTime).ToList<FileInfo>();
					for (int i = 0; i < ScreenshotUtils.ONLINE_SCREENSHOT_CACHE_CULL; i++)
					{
						File.Delete(Screenshot._OnlineFiles[0].FullName);
						Screenshot._OnlineFiles.RemoveAt(0);
					}
				}
			}
			// Share and daily caches are rescanned from disk on each save, and the oldest files
			// are removed one at a time until the count is down to the limit: 10 for share, 5 for
			// daily.
			if (type == ScreenshotType.Online && sharable > 0)
			{
				DirectoryInfo shareDirectory = new DirectoryInfo(ScreenshotUtils.ScreenshotDirectory(ScreenshotType.Online, sharable));
				List<FileInfo> shareFiles = new List<FileInfo>(shareDirectory.GetFiles("*.png"));
				while (shareFiles.Count > ScreenshotUtils.ONLINE_SHARE_SCREENSHOT_CACHE_MAX)
				{
					shareFiles = shareFiles.OrderBy((FileInfo p) => p.CreationTime).ToList<FileInfo>();
					File.Delete(shareFiles[0].FullName);
					shareFiles.RemoveAt(0);
				}
			}
			if (type == ScreenshotType.Daily)
			{
				DirectoryInfo dailyDirectory = new DirectoryInfo(ScreenshotUtils.ScreenshotDirectory(ScreenshotType.Daily, sharable));
				List<FileInfo> dailyFiles = new List<FileInfo>(dailyDirectory.GetFiles("*.png"));
				while (dailyFiles.Count > ScreenshotUtils.DAILY_SCREENSHOT_CACHE_MAX)
				{
					dailyFiles = dailyFiles.OrderBy((FileInfo p) => p.CreationTime).ToList<FileInfo>();
					File.Delete(dailyFiles[0].FullName);
					dailyFiles.RemoveAt(0);
				}
			}
		}
		// LoadImage resizes the 2x2 placeholder to the decoded image's size.
		Texture2D texture = new Texture2D(2, 2);
		texture.LoadImage(bytes);
		return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
	}

	/// <summary>
	/// Removes the level's plain and photo-share images for each of the six listed types.
	/// </summary>
	public static void DeleteScreenshot(string levelID)
	{
		Screenshot.DeleteScreenshot(levelID, ScreenshotType.Story);
		Screenshot.DeleteScreenshot(levelID, ScreenshotType.LocalPrivate);
		Screenshot.DeleteScreenshot(levelID, ScreenshotType.AdminEdit);
		Screenshot.DeleteScreenshot(levelID, ScreenshotType.LocalPublished);
		Screenshot.DeleteScreenshot(levelID, ScreenshotType.Online);
		Screenshot.DeleteScreenshot(levelID, ScreenshotType.Daily);
	}

	/// <summary>
	/// Checks only sharable 0 and 2; a file that does not exist is skipped.
	/// </summary>
	public static void DeleteScreenshot(string levelID, ScreenshotType type)
	{
		string plainPath = ScreenshotUtils.GetPathPng(levelID, type, 0);
		if (File.Exists(plainPath))
		{
			File.Delete(plainPath);
		}
		string photoSharePath = ScreenshotUtils.GetPathPng(levelID, type, 2);
		if (File.Exists(photoSharePath))
		{
			File.Delete(photoSharePath);
		}
	}
}
