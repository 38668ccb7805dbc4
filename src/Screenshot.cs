using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Renders a camera off-screen to image bytes, writes them under the persistent data path by type
/// and share mode, and prunes the cached folders.
/// </summary>
public static class Screenshot
{
	private static Material _shareBlitMaterial;

	private static RenderTexture _renderTexture;

	private static List<FileInfo> _OnlineFiles;

	private static GameObject _photoSharePrefab = null;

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
	/// A caller-supplied outTexture replaces the cached render texture and is not discarded
	/// afterwards; otherwise the cached one is rebuilt only when the size changes.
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
		Texture2D texture2D = new Texture2D(width, height, Screenshot.GetTextureFormat(), false);
		camera.targetTexture = Screenshot._renderTexture;
		camera.Render();
		// ReadPixels reads from the active render texture, so it must be set after Render and
		// before the read.
		RenderTexture.active = Screenshot._renderTexture;
		texture2D.ReadPixels(new Rect(0f, 0f, (float)width, (float)height), 0, 0);
		camera.targetTexture = null;
		RenderTexture.active = null;
		// Share mode 2 is encoded as JPEG at quality 90 and every other mode as PNG, although both
		// are saved under a .png name.
		byte[] result = (sharable != 2) ? texture2D.EncodeToPNG() : texture2D.EncodeToJPG(0x5A);
		UnityEngine.Object.Destroy(texture2D);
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
	/// sharable 0 is a plain thumbnail, and any value above 0 uses the share size; 2 also shows the
	/// PhotoShareExtra overlay and is saved as JPEG.
	/// </summary>
	public static Sprite TakeScreenshot(Camera camera, string levelID, bool usedTexture, ScreenshotType type, out byte[] bytes, int sharable)
	{
		bool flag = true;
		ScreenshotUtils.CreateDirectoryIfDoesNotExist(type, sharable);
		int num = 0x100;
		int num2 = ScreenshotUtils.THUMBSIZE_IPHONE_Y;
		// A texture-backed capture doubles the phone size, giving 512 by 910.
		if (usedTexture)
		{
			num = Mathf.FloorToInt((float)num * 2f);
			num2 = Mathf.FloorToInt((float)num2 * 2f);
		}
		// The share size overrides the doubling, so a share capture is always 256 by 455 unless
		// the NPOT check below applies.
		if (sharable > 0)
		{
			num = 0x100;
			num2 = ScreenshotUtils.THUMBSIZE_SHARE_Y;
		}
		if (sharable == 2)
		{
			if (Screenshot._photoSharePrefab == null)
			{
				Screenshot._photoSharePrefab = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("PhotoShareExtra"));
				Screenshot._photoSharePrefab.transform.SetParent(camera.transform);
				Screenshot._photoSharePrefab.transform.localPosition = Vector3.zero;
			}
			Screenshot._photoSharePrefab.SetActive(true);
		}
		else if (Screenshot._photoSharePrefab != null)
		{
			Screenshot._photoSharePrefab.SetActive(false);
		}
		// Without any non-power-of-two support, every capture falls back to a 256 by 256 square.
		if (SystemInfo.npotSupport == NPOTSupport.None)
		{
			num = 0x100;
			num2 = 0x100;
		}
		bytes = Screenshot.CaptureScreen(camera, num, num2, sharable, null);
		if (flag)
		{
			string pathPng = ScreenshotUtils.GetPathPng(levelID, type, sharable);
			File.WriteAllBytes(pathPng, bytes);
			if (type == ScreenshotType.Online && sharable == 0)
			{
				// An empty or null list is rebuilt from disk, which already includes the file just
				// written; otherwise the new file is appended.
				if (Screenshot._OnlineFiles == null || Screenshot._OnlineFiles.Count == 0)
				{
					Screenshot.UpdateOnlineScreenshotList();
				}
				else
				{
					FileInfo item = new FileInfo(pathPng);
					Screenshot._OnlineFiles.Add(item);
				}
				// Above 50 cached online thumbnails, the 10 oldest by creation time are deleted in
				// one pass.
				if (Screenshot._OnlineFiles.Count > 0x32)
				{
					Screenshot._OnlineFiles = Screenshot._OnlineFiles.OrderBy((FileInfo p) => p.CreationTime).ToList<FileInfo>();
					for (int i = 0; i < 0xA; i++)
					{
						File.Delete(Screenshot._OnlineFiles[0].FullName);
						Screenshot._OnlineFiles.RemoveAt(0);
					}
				}
			}
			if (type == ScreenshotType.Online && sharable > 0)
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(ScreenshotUtils.ScreenshotDirectory(ScreenshotType.Online, sharable));
				List<FileInfo> list = new List<FileInfo>(directoryInfo.GetFiles("*.png"));
				// The share folder is kept to at most 10 files and the daily folder to at most 5,
				// oldest first.
				while (list.Count > 0xA)
				{
					list = list.OrderBy((FileInfo p) => p.CreationTime).ToList<FileInfo>();
					File.Delete(list[0].FullName);
					list.RemoveAt(0);
				}
			}
			if (type == ScreenshotType.Daily)
			{
				DirectoryInfo directoryInfo2 = new DirectoryInfo(ScreenshotUtils.ScreenshotDirectory(ScreenshotType.Daily, sharable));
				List<FileInfo> list2 = new List<FileInfo>(directoryInfo2.GetFiles("*.png"));
				while (list2.Count > 5)
				{
					list2 = list2.OrderBy((FileInfo p) => p.CreationTime).ToList<FileInfo>();
					File.Delete(list2[0].FullName);
					list2.RemoveAt(0);
				}
			}
		}
		// The returned sprite is decoded from the bytes just captured rather than read back from
		// disk.
		Texture2D texture2D = new Texture2D(2, 2);
		texture2D.LoadImage(bytes);
		Sprite result = Sprite.Create(texture2D, new Rect(0f, 0f, (float)texture2D.width, (float)texture2D.height), new Vector2(0.5f, 0.5f));
		return result;
	}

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
	/// Removes the plain and mode-2 files only, because mode-1 shares are not removed here.
	/// </summary>
	public static void DeleteScreenshot(string levelID, ScreenshotType type)
	{
		string pathPng = ScreenshotUtils.GetPathPng(levelID, type, 0);
		if (File.Exists(pathPng))
		{
			File.Delete(pathPng);
		}
		string pathPng2 = ScreenshotUtils.GetPathPng(levelID, type, 2);
		if (File.Exists(pathPng2))
		{
			File.Delete(pathPng2);
		}
	}
}
