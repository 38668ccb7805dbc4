/*
 * Serves a fixed, ordered list of level IDs from the "Level" Parse class, preferring a local .puz
 * cache file for each ID when one exists. The first level request scans the cache directory once.
 * Files whose ID is in the list are kept, the rest are deleted, and the result is memoized until
 * Invalidate or SetGuidList. LevelInfo objects are memoized per list index, so the cache load and
 * the later server result fill the same object. Each server row is decoded into that object and
 * written back to the cache directory through SaveLoadManager.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.IO;
using Parse;

public class LevelListOnlineKnownList : LevelListOnline
{
	private string _filePath;
	private List<string> _guidList;
	private bool _cacheDirectoryChecked;
	/// <summary>
	/// Memoized directory scan mapping ID to cache file, or null when there is no usable directory.
	/// It is valid only while _cacheDirectoryChecked is true.
	/// </summary>
	private Dictionary<string, FileInfo> _cacheDirectory;
	private MonoBehaviour _manager;
	/// <summary>
	/// One LevelInfo per list index. _CreateLevelInfo hands back an existing entry, and
	/// SaveToParseCache decodes server data into it.
	/// </summary>
	private Dictionary<int, LevelInfo> _cacheLevelInfos;

	public LevelListOnlineKnownList (LevelType type, List<string> guidList, string filepath)
	{
		_filePath = filepath;

		_type = type;
		_queryStatus = LevelListStatus.Waiting;
		_parseCache = new Dictionary<int, ParseObject>();

		_cacheLevelInfos = new Dictionary<int, LevelInfo>();

		_count = guidList.Count;
		_query = ParseObject.GetQuery("Level");

		_shouldQueryCount = false;


		SetGuidList(guidList);
	}
	
	/// <summary>
	/// Replacing the list drops the memoized LevelInfos and the directory scan, because each index
	/// may now map to a different ID.
	/// </summary>
	public void SetGuidList(List<string> guidList)
	{
		_guidList = guidList;
		_cacheLevelInfos.Clear();

		Invalidate();
	}

	public override void Invalidate ()
	{
		base.Invalidate ();
		_cacheDirectory = null;
		_cacheDirectoryChecked = false;
	}
	
	private Dictionary<string,FileInfo> GetFileList()
	{	
		if(_cacheDirectoryChecked)
		{
			return _cacheDirectory;
		}
		List<FileInfo> _unusedCacheFiles = new List<FileInfo>();

		_cacheDirectory = new Dictionary<string, FileInfo>();

		if(_filePath != null && Directory.Exists(_filePath))
		{
			DirectoryInfo dir = new DirectoryInfo(_filePath);
			// Files are visited newest first, and each file name is turned back into an ID.
			List<FileInfo> filelist = dir.GetFiles("*.puz").OrderByDescending(f => f.LastWriteTime).ToList();
			for (int i = 0; i < filelist.Count; ++i)
			{

				FileInfo fn = filelist[i];
				string guid = LevelEncoder.PathToGUID(fn.Name);
				if(_guidList.Contains(guid))
				{
					_cacheDirectory.Add(guid, fn);
				}
				else
				{
					// A file whose ID is not in the current list is queued for deletion, so every
					// rescan prunes the directory down to the list.
					_unusedCacheFiles.Add(fn);
				}
			}
		}
		else
		{
			// With a null path or a missing directory, the null result is remembered too. Later
			// calls then skip the check and load every level from the server.
			_cacheDirectoryChecked = true;
			_cacheDirectory = null;
			return null;
		}

		for (int i = 0; i < _unusedCacheFiles.Count; i++)
		{
			File.Delete(_unusedCacheFiles[i].FullName);
		}

		_cacheDirectoryChecked = true;

		return _cacheDirectory;
	}

	/// <summary>
	/// Clamps the requested window to the list and fetches those IDs by objectId. Example with 10
	/// IDs, start 8 and count 5: 8 + 4 = 12 is at least 10, so count becomes 2 and IDs 8 and 9 are
	/// queried. With start 12, start becomes 9 and count becomes 1.
	/// </summary>
	protected override ParseQuery<ParseObject> LimitQuery(int start, int count)
	{
		if(start >= _guidList.Count)
		{
			start = _guidList.Count - 1;
		}
		if(start + (count-1) >= _guidList.Count)
		{
			count = _guidList.Count - start;
		}
		List<string> l = _guidList.GetRange(start, count);
		
		return _query.WhereContainedIn("objectId", l);
	}

	protected override void SaveToParseCache(ParseObject parseObject, int resultIndex)
	{
		string Guid = parseObject.ObjectId;
		// resultIndex is ignored. The ID's position in the list decides the slot, so rows land on
		// the right index whatever order the server returns them in.
		int baseIndex = _guidList.IndexOf(Guid);

		if(baseIndex >= 0)
		{
			if(_parseCache.ContainsKey(baseIndex))
			{
				_parseCache[baseIndex] = parseObject;
			}
			else
			{
				_parseCache.Add(baseIndex, parseObject);
			}

			var data = parseObject.Get<string>("Data");

			if(data != null)
			{
				LevelInfo level;
				if (_cacheLevelInfos.ContainsKey(baseIndex)) {
					level = _cacheLevelInfos[baseIndex];
				} else {
					level = new LevelInfo(Guid, _type);
					_cacheLevelInfos.Add(baseIndex, level);
				}

				if(LevelEncoder.Decode(data, level))
				{
					parseObject.TryGetValue<int>("Stars", out level.NumStars);
					parseObject.TryGetValue<int>("Completes", out level.Completes);
					parseObject.TryGetValue<int>("DailyAttempts", out level.DailyAttempts);
					parseObject.TryGetValue<int>("Resets", out level.Resets);

					ParseObject user = null;
					
					if(parseObject.TryGetValue<ParseObject>("createdBy", out user))
					{
						level.UserGUID = user.ObjectId;	
					}
					else
					{
						level.UserGUID = null;
					}

					int day;
					if(parseObject.TryGetValue<int>("DailyChallengeDay", out day))
					{
						level.DailyChallengeDay = day;
					}
					else
					{
						level.DailyChallengeDay = -1;
					}
					
					// Any value in "Deleted" marks the level deleted; only the field's presence
					// matters.
					bool deleted = false;
					DateTime deleteTime;
					if(parseObject.TryGetValue<DateTime>("Deleted", out deleteTime))
					{
						deleted = true;
					}
					level.Deleted = deleted;

					level.GUID = parseObject.ObjectId;

					level.ReportLoadSuccess();

					// Writing the decoded level to the cache directory lets the next
					// _CreateLevelInfo for this ID load it from disk.
					SaveLoadManager.Instance.SaveLocal(level, _filePath);
				}
			}
		}
	}

	public override void LevelFailedToLoad(LevelInfo level)
	{
		if(level.IsLoaded == LevelInfo.LoadState.Loading)
		{
		}
	}

	protected override LevelInfo _CreateLevelInfo(int index, MonoBehaviour manager, Action failedCallback = null)
	{
		// The last manager is kept so that LoadLevelCache can start the follow-up server load.
		_manager = manager;

		if(_cacheLevelInfos != null && _cacheLevelInfos.ContainsKey(index))
		{
			return _cacheLevelInfos[index];
		}

		Dictionary<string,FileInfo> availableFiles = GetFileList();
		
		int l = _guidList.Count();
		if(index > l-1)
		{
			return null;
		}
		string Guid = _guidList[index];

		LevelInfo level = new LevelInfo(Guid, _type);

		// The LevelInfo is stored before any load starts, so repeated requests for this index get
		// the same object while it loads.
		_cacheLevelInfos[index] = level;

		FileInfo cachefile = null == availableFiles ? null : (!availableFiles.ContainsKey(Guid) ? null : availableFiles[Guid]);
		if(null != cachefile)
		{
			level.ReportLoadStarted(manager.StartCoroutine(LoadLevelCache (level, cachefile.FullName, index, failedCallback)));
		}
		else {
			level.ReportLoadStarted(manager.StartCoroutine(LoadLevel(level, index, failedCallback)));
		}

		return level;
	}

	/// <summary>
	/// Reads and decodes the cache file synchronously in the coroutine's first step and reports
	/// success or failure. It then starts a server LoadLevel in either case, provided a manager is
	/// set, so the cached copy gets refreshed.
	/// </summary>
	IEnumerator LoadLevelCache (LevelInfo level, string path, int index, Action failedCallback = null)
	{
		string s = File.ReadAllText(path);
		if(LevelEncoder.Decode(s, level))
		{	
			level.ReportLoadSuccess();	
		}
		else
		{
			level.ReportLoadFailed();
		}

		if ( _manager != null )
			_manager.StartCoroutine(LoadLevel(level, index, failedCallback));

		yield break;
	}

	public override int GetTotal()
	{
		// An absent list counts as empty.
		if(_guidList == null)
		{
			return 0;
		}
		return _guidList.Count;
	}
}
