using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The puzzles shipped with the app: a LevelListObject in Resources names them page by page, and
/// each is a text asset of its level code in the object's LevelPath. A puzzle is named after its
/// page and its place on it, e.g. "Story1-3", which is also its GUID.
/// </summary>
public class LevelListApp : AbstractLevelList
{
	LevelType _type;
	LevelListObject _listObject;
	List<string> _names = new List<string>();
	List<int> _pages = new List<int>();
	List<int> _pageStarts = new List<int>();
	/// <summary>
	/// Decoded copies for the progress counts, kept apart from the instances handed to screens.
	/// </summary>
	Dictionary<int, LevelInfo> _dataCache = new Dictionary<int, LevelInfo>();

	public LevelListApp(LevelType type, string listPath)
		: base()
	{
		_type = type;
		_listObject = Resources.Load<LevelListObject>(listPath);
		if (_listObject == null || _listObject.LevelNames == null)
		{
			Debug.LogWarning("No level list at Resources/" + listPath);
			return;
		}

		for (int p = 0; p < _listObject.LevelNames.Count; p++)
		{
			LevelListPage page = _listObject.LevelNames[p];
			_pageStarts.Add(_names.Count);
			for (int i = 0; i < page.Count; i++)
			{
				_names.Add(page.PageName + "-" + (i + 1));
				_pages.Add(p + 1);
			}
		}
	}

	public override int GetTotal()
	{
		return _names.Count;
	}

	public int GetPageCount()
	{
		return _pageStarts.Count;
	}

	/// <summary>
	/// Indices of the puzzles on a page, counted from 1; empty outside the list.
	/// </summary>
	public IEnumerable<int> GetIndicesOnPage(int page)
	{
		if (page < 1 || page > _pageStarts.Count)
		{
			yield break;
		}
		int end = page < _pageStarts.Count ? _pageStarts[page] : _names.Count;
		for (int i = _pageStarts[page - 1]; i < end; i++)
		{
			yield return i;
		}
	}

	/// <summary>
	/// The puzzle at index, decoded at once and cached; null outside the list or when its asset is
	/// missing or unreadable.
	/// </summary>
	public LevelInfo GetLevelData(int index)
	{
		LevelInfo info;
		if (_dataCache.TryGetValue(index, out info))
		{
			return info;
		}
		if (index < 0 || index >= _names.Count)
		{
			return null;
		}
		info = CreateInfo(index);
		string code = ReadCode(_names[index]);
		if (code == null || !LevelEncoder.Decode(code, info))
		{
			return null;
		}
		_dataCache[index] = info;
		return info;
	}

	/// <summary>
	/// A shipped puzzle by name, looked up in this list's folder; null when there is none.
	/// </summary>
	public LevelInfo GetNamedLevel(string levelName)
	{
		string code = ReadCode(levelName);
		if (code == null)
		{
			return null;
		}
		int index = _names.IndexOf(levelName);
		LevelInfo info = index >= 0 ? CreateInfo(index) : new LevelInfo(levelName, _type);
		if (!LevelEncoder.Decode(code, info))
		{
			return null;
		}
		info.ReportLoadSuccess();
		return info;
	}

	protected override LevelInfo _CreateLevelInfo(int index, MonoBehaviour manager, Action failedCallback = null)
	{
		if (index < 0 || index >= _names.Count)
		{
			return null;
		}
		LevelInfo info = CreateInfo(index);
		info.ReportLoadStarted(manager.StartCoroutine(LoadLevel(info, _names[index], failedCallback)));
		return info;
	}

	LevelInfo CreateInfo(int index)
	{
		LevelInfo info = new LevelInfo(_names[index], _type);
		info.StoryPage = _pages[index];
		info.OpenedPageIndex = index;
		return info;
	}

	IEnumerator LoadLevel(LevelInfo level, string levelName, Action failedCallback)
	{
		string code = ReadCode(levelName);
		if (code != null && LevelEncoder.Decode(code, level))
		{
			level.ReportLoadSuccess();
		}
		else
		{
			level.ReportLoadFailed();
			if (failedCallback != null)
			{
				failedCallback();
			}
		}
		yield break;
	}

	string ReadCode(string levelName)
	{
		if (_listObject == null || levelName == null)
		{
			return null;
		}
		TextAsset asset = Resources.Load<TextAsset>(_listObject.LevelPath + levelName);
		return asset == null ? null : asset.text.Trim();
	}

	/// <summary>
	/// Shipped puzzles keep their order; they have no save times.
	/// </summary>
	public override DateTime GetLevelTimePosition(int index)
	{
		return DateTime.Now;
	}
}
