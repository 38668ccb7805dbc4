using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes puzzle screenshots one at a time. Requests wait in a queue until their level has loaded;
/// a thumbnail already stored on disk is loaded from there, anything else is drawn by a hidden
/// ScreenshotDirector and saved. The image goes to the holder that asked for it, or as bytes to the
/// callback of a share request. Requests may come from any thread (share requests arrive from
/// online task continuations); the work and every answer happen on the main thread.
/// </summary>
public class Photobooth : SingletonBehaviour<Photobooth>
{
	/// <summary>
	/// The hidden puzzle sits far from everything else, so nothing it draws or collides with can
	/// meet the game's own objects.
	/// </summary>
	private static readonly Vector3 DIRECTOR_POSITION = new Vector3(10000f, 0f, 0f);

	private class Request
	{
		public MonoBehaviour Requester;
		public IScreenshotHoldable Holder;
		public LevelInfo Level;
		public ScreenshotType Type;
		public int Sharable;
		public Action<byte[]> Callback;
	}

	private readonly List<Request> _queue = new List<Request>();
	private ScreenshotDirector _director;
	private bool _working;

	/// <summary>
	/// Queues a thumbnail for the holder's current level. A newer request for the same holder
	/// replaces a waiting one; holders without a level or with a blank level get nothing.
	/// </summary>
	public void GenerateScreenshot(MonoBehaviour requester, IScreenshotHoldable holder, ScreenshotType type)
	{
		if (holder == null)
		{
			return;
		}

		LevelInfo level = holder.GetLevelInfo();
		if (level == null || level.BlankLevel)
		{
			return;
		}

		lock (_queue)
		{
			_queue.RemoveAll(r => r.Holder == holder);
			_queue.Add(new Request { Requester = requester, Holder = holder, Level = level, Type = type, Sharable = 0 });
		}
	}

	/// <summary>
	/// Queues a share image (sharable 1, or 2 with the share overlay and JPEG bytes). It is always
	/// drawn afresh, saved in the share folder of the link's kind and handed to the callback.
	/// </summary>
	public void GenerateScreenshotShareable(int sharable, MonoBehaviour requester, ShareLinkManager.LinkType linkType, LevelInfo info, Action<byte[]> callback)
	{
		if (info == null)
		{
			if (callback != null)
			{
				callback(null);
			}
			return;
		}

		ScreenshotType type = ScreenshotType.Online;
		switch (linkType)
		{
			case ShareLinkManager.LinkType.Personal:
				type = ScreenshotType.LocalPublished;
				break;
			case ShareLinkManager.LinkType.Daily_Complete:
			case ShareLinkManager.LinkType.Daily_Other:
				type = ScreenshotType.Daily;
				break;
		}

		lock (_queue)
		{
			_queue.Add(new Request { Requester = requester, Level = info, Type = type, Sharable = Mathf.Max(1, sharable), Callback = callback });
		}
	}

	/// <summary>
	/// Drops every waiting request of this requester.
	/// </summary>
	public void CancelScreenshots(MonoBehaviour requester)
	{
		lock (_queue)
		{
			_queue.RemoveAll(r => r.Requester == requester);
		}
	}

	private void Update()
	{
		// Set before the start: a queue served wholly from disk ends inside StartCoroutine.
		if (!_working && QueueCount() > 0)
		{
			_working = true;
			StartCoroutine(Work());
		}
	}

	private int QueueCount()
	{
		lock (_queue)
		{
			return _queue.Count;
		}
	}

	private IEnumerator Work()
	{
		while (QueueCount() > 0)
		{
			Request request = TakeNextReady();
			if (request == null)
			{
				// Every waiting level is still loading.
				yield return new WaitForEndOfFrame();
				continue;
			}

			Sprite stored = null;
			if (request.Sharable == 0)
			{
				stored = Screenshot.GetScreenshot(request.Level.GUID, request.Type);
			}

			if (stored != null)
			{
				Deliver(request, stored, null);
				continue;
			}

			if (!PreparePuzzle(request))
			{
				Deliver(request, null, null);
				continue;
			}

			// The tiles are built during this frame; they are drawn at its end.
			yield return new WaitForEndOfFrame();

			byte[] bytes = null;
			Sprite sprite = null;
			try
			{
				sprite = Screenshot.TakeScreenshot(_director.GetPuzzleCamera(), request.Level.GUID, _director.GetPaletteController().GetUsesTexture(), request.Type, out bytes, request.Sharable);
			}
			catch (Exception e)
			{
				Debug.LogError("Photobooth: screenshot of " + request.Level.GUID + " failed: " + e);
			}
			Deliver(request, sprite, bytes);
		}

		if (_director != null)
		{
			_director.HidePuzzle();
		}
		_working = false;
	}

	/// <summary>
	/// Removes and returns the first request whose level has loaded. Requests whose requester or
	/// holder has gone, whose holder now shows another level, or whose level failed to load are
	/// dropped on the way.
	/// </summary>
	private Request TakeNextReady()
	{
		List<Request> dropped = new List<Request>();
		Request ready = null;
		lock (_queue)
		{
			for (int i = 0; i < _queue.Count && ready == null; i++)
			{
				Request request = _queue[i];
				bool gone = (request.Requester is UnityEngine.Object && request.Requester == null)
					|| (request.Holder is UnityEngine.Object holderObject && holderObject == null)
					|| (request.Holder != null && request.Holder.GetLevelInfo() != request.Level)
					|| request.Level.IsLoaded == LevelInfo.LoadState.Failed;

				if (gone)
				{
					_queue.RemoveAt(i--);
					dropped.Add(request);
				}
				else if (request.Level.IsLoaded == LevelInfo.LoadState.Loaded)
				{
					_queue.RemoveAt(i);
					ready = request;
				}
			}
		}

		foreach (Request request in dropped)
		{
			Deliver(request, null, null);
		}
		return ready;
	}

	private bool PreparePuzzle(Request request)
	{
		try
		{
			if (_director == null)
			{
				GameObject directorObject = new GameObject("ScreenshotDirector");
				directorObject.transform.SetParent(transform, false);
				directorObject.transform.position = DIRECTOR_POSITION;
				_director = directorObject.AddComponent<ScreenshotDirector>();
			}
			_director.SetLevelInfo(request.Level, request.Sharable);
			return true;
		}
		catch (Exception e)
		{
			Debug.LogError("Photobooth: could not set up " + request.Level.GUID + ": " + e);
			return false;
		}
	}

	/// <summary>
	/// A failing receiver is logged, so the queue keeps going.
	/// </summary>
	private void Deliver(Request request, Sprite sprite, byte[] bytes)
	{
		try
		{
			if (request.Holder != null && sprite != null)
			{
				request.Holder.SetImage(request.Level.GUID, sprite);
				request.Holder.EnableImage();
			}

			if (request.Callback != null)
			{
				request.Callback(bytes);
			}
		}
		catch (Exception e)
		{
			Debug.LogError("Photobooth: delivering " + request.Level.GUID + " failed: " + e);
		}
	}
}
