/*
 * Lists the ".puz" level files in one directory and loads them as levels. The sorted FileInfo list
 * is cached until invalidated. Custom ordering is kept in the files' last-write times: a move
 * reorders the cached list, then stamps every file with a time one second older per position. A
 * later newest-first listing therefore reproduces that order. Each level is read and decoded
 * inside a coroutine that finishes before its first yield.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Object = UnityEngine.Object;
using Parse;

public class LevelListLocal : AbstractLevelList
{
	string _filePath;
	LevelType _type;
	LevelListSort _sort;
	/// <summary>
	/// Null until GetFileList reads the directory; it stays null while the directory is missing.
	/// </summary>
	List<FileInfo> _cacheDirectory;


	public LevelListLocal(LevelType type, string filePath, LevelListSort sort)
		: base()
	{
		_type = type;
		_filePath = filePath;
		_sort = sort;
	}

	public override void Invalidate ()
	{
		base.Invalidate ();
		_cacheDirectory = null;
	}


	public override void SaveLevelMoved(LevelInfo info, int index, bool forward)
	{
		MoveFile(index, index + (forward ? 1 : -1));
	}

	public override void SaveLevelDuplicated(int originalIndex)
	{
		// Takes the entry at the head of the list and reinserts it at originalIndex, then restamps
		// every file's time.
		MoveFile(0, originalIndex);
	}

	public override void SetLevelTimePosition(int index, DateTime time)
	{
		FileInfo fileInfo = GetFileList()[index];
		if (fileInfo != null)
		{
			fileInfo.LastWriteTime = time;
			_cacheDirectory = null;
			GetFileList();
		}
	}

	public override DateTime GetLevelTimePosition(int index)
	{
		// Reads the entry one position before index.
		return GetFileList()[index - 1].LastWriteTime;
	}

	void MoveFile(int from, int to)
	{
		FileInfo fileInfo = GetFileList()[from];
		// Relies on GetFileList having filled the cache. Moving from 2 to 3 removes first, so the
		// file lands at position 3 of the shortened-then-regrown list.
		_cacheDirectory.RemoveAt(from);
		_cacheDirectory.Insert(to, fileInfo);

		SaveNewCachedOrder();
	}

	void SaveNewCachedOrder()
	{
		for(int i = 0; i < _cacheDirectory.Count; ++i)
		{
			// Entry 0 gets now and entry 2 gets now minus two seconds, so descending time matches
			// list order. The cache already holds the new order, so only the base state is
			// invalidated.
			DateTime time = DateTime.Now.Subtract(new TimeSpan(0, 0, i));
			_cacheDirectory[i].LastWriteTime = time;
		}
		base.Invalidate();
	}

	private List<FileInfo> GetFileList()
	{
		// Any sort value other than the two handled leaves the cache null.
		if (_cacheDirectory == null && Directory.Exists(_filePath))
		{
			switch (_sort)
			{
				case LevelListSort.Alphabetical:
					_cacheDirectory = Directory.GetFiles(_filePath, "*.puz").Select(fn => new FileInfo(fn)).OrderBy(f => f.Name).ToList();
					break;

				case LevelListSort.NewestFirst:
					_cacheDirectory = Directory.GetFiles(_filePath, "*.puz").Select(fn => new FileInfo(fn)).OrderByDescending(f => f.LastWriteTime).ToList();
					break;
			}
		}

		return _cacheDirectory;
	}


	protected override LevelInfo _CreateLevelInfo (int index, MonoBehaviour manager, System.Action failedCallback = null)
	{
		List<FileInfo> fileList = GetFileList();
		if (fileList == null || fileList.Count <= index)
		{
			return null;
		}

		FileInfo fileInfo = fileList[index];
		if (fileInfo == null)
		{
			return null;
		}
		
		// The level's GUID is derived from the file name.
		LevelInfo info = new LevelInfo(LevelEncoder.PathToGUID(fileInfo.Name), _type);

		info.ReportLoadStarted(manager.StartCoroutine(LoadLevel(info, fileInfo.FullName)));

		return info;
	}

	IEnumerator LoadLevel(LevelInfo level, string path, System.Action failedCallback = null)
	{
		// Reading and decoding run before the only yield, so the load completes inside the
		// StartCoroutine call.
		bool success = LevelEncoder.Decode(File.ReadAllText(path), level);

		if (success)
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

	public override int GetTotal ()
	{
		List<FileInfo> fileList = GetFileList();
		if (fileList == null)
		{
			// Zero when the directory does not exist.
			return 0;
		}

		return fileList.Count;
	}
}
