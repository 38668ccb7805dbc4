/*
 * Pages through "LevelPopularEntry" rows ordered by descending Rank, 24 rows per request, and
 * caches each row under its absolute position. Each _CreateLevelInfo starts a LoadLevel coroutine.
 * That coroutine waits for any running page query, requests the page holding its index if that row
 * is missing, and then decodes the row into the LevelInfo. _queryStatus is the shared flag between
 * the coroutines and the query callback. The total stays at _max until a short page reveals the
 * real count. Creating a level also schedules a full invalidation after 100 real-time seconds,
 * unless one is already pending.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Collections;
using Parse;

public class LevelListOnlinePopular : AbstractLevelList
{
	protected const int PARSE_QUERY_NUMBER = 24;
	protected LevelType _type;
	protected LevelListStatus _queryStatus;
	protected bool _shouldQueryCount;
	protected bool _didQueryCount;
	protected Dictionary<int, ParseObject> _parseCache;
	private Coroutine _expireRoutine;
	
	protected int _max = 100;
	/// <summary>
	/// -1 means the count is unknown, and GetTotal then reports _max.
	/// </summary>
	protected int _count = -1;

	public LevelListOnlinePopular (LevelType type, bool shouldQueryCount, int max)
	{
		_type = type;
		_queryStatus = LevelListStatus.Waiting;

		_shouldQueryCount = shouldQueryCount;

		_max = max;

		_parseCache = new Dictionary<int, ParseObject>();

		_shouldQueryCount = false;
	}

	/// <summary>
	/// At most one expiry timer runs at a time. It runs on SaveLoadManager's instance rather than
	/// on the caller's manager.
	/// </summary>
	private void Expire()
	{
		if(_expireRoutine == null)
		{
			_expireRoutine = SaveLoadManager.Instance.StartCoroutine(_DoExpire());
		}
	}

	private IEnumerator _DoExpire()
	{
		// Uses real time, so Time.timeScale does not stretch the wait.
		yield return new WaitForSecondsRealtime(100);
		Invalidate();
		_expireRoutine = null;
	}
	
	public override void Invalidate ()
	{
		// Resets the count to unknown and drops every cached row, so the next loads query the
		// server again.
		_count = -1;

		_parseCache = new Dictionary<int, ParseObject>();
		base.Invalidate ();
	}

	protected override LevelInfo _CreateLevelInfo(int index, MonoBehaviour manager, Action failedCallback = null)
	{
		CheckGotCount();

		// While the count is unknown, any index below _max is accepted.
		int total = GetTotal();
		if(index > total-1)
		{
			return null;
		}

		LevelInfo level = new LevelInfo(_type);
		level.ReportLoadStarted(manager.StartCoroutine(LoadLevel (level, index, failedCallback) ));

		Expire();

		return level;
	}

	protected virtual void SaveToParseCache(ParseObject parseObject, int resultIndex)
	{
		if(_parseCache.ContainsKey(resultIndex))
		{
			_parseCache[resultIndex] = parseObject;
		}
		else
		{
			_parseCache.Add(resultIndex, parseObject);
		}
	}

	protected IEnumerator LoadLevel(LevelInfo level, int index, Action failedCallback = null)
	{
		ParseObject found = null;
		
		if(_parseCache.ContainsKey(index))
		{
			found = _parseCache[index];
		}

		// If another coroutine's query is in flight, this one polls each frame instead of starting
		// a second query, then checks the cache again.
		if(found == null && _queryStatus == LevelListStatus.Loading) {
			while(_queryStatus == LevelListStatus.Loading) 
			{
				yield return new WaitForEndOfFrame();
			}

			if(_parseCache.ContainsKey(index))
			{
				found = _parseCache[index];
			}
		}
		
		// A query runs only while the count is unknown or the index lies inside it. Indexes past a
		// known end fall through to failure.
		if(_count < 0 || index < _count ) {
			if(found == null)
			{
				// If OnlineManager does not report a successful read-version check, no query is
				// made and the level fails.
				if(SingletonPrefab<OnlineManager>.Instance.IsReadVersion() == OnlineManager.RequestResult.Successful)
				{
					_queryStatus = LevelListStatus.Loading;
				
					// Example: index 50 gives page floor(50/24) = 2, startIndex 48, and a request
					// for rows 48 to 71.
					int page = Mathf.FloorToInt((index*1.0f)/PARSE_QUERY_NUMBER);
					int startIndex = page * PARSE_QUERY_NUMBER;

					ParseQuery<ParseObject> query = ParseObject.GetQuery("LevelPopularEntry").OrderByDescending("Rank");

					ParseQuery<ParseObject> limitedQuery = query.Skip(startIndex).Limit(PARSE_QUERY_NUMBER);
					
					limitedQuery.FindAsync().ContinueWith(t => {
						if(t.IsFaulted || t.IsCanceled)
						{
							_queryStatus = LevelListStatus.Failed;

							SingletonPrefab<OnlineManager>.Instance.HandleParseFaultedTask(t, false);

							if(failedCallback != null)
							{
								failedCallback();
							}
							return;
						}

						var result = t.Result;
						IEnumerable<ParseObject> enumerable = result;
						int listLength = enumerable.Count();
						// A page shorter than 24 rows marks the end of the list. For example,
						// startIndex 48 with 10 rows sets _count to 58.
						if(listLength < PARSE_QUERY_NUMBER)
						{
							_count = startIndex + listLength;
						}

						int i = -1;
						while(++i < listLength)
						{
							ParseObject entry = i < listLength ? enumerable.ElementAt(i) : null;
							if(entry != null)
							{
								SaveToParseCache(entry, startIndex+i);
							}
						}

						if(_count > 0)
						{
							LevelCountUpdated(_count);
						}

						// Setting Waiting last releases every polling coroutine only after the
						// cache has been filled.
						_queryStatus = LevelListStatus.Waiting;
					});
					// On failure the callback sets Failed, which also ends this loop, and found
					// stays null.
					while(_queryStatus == LevelListStatus.Loading)
					{
						yield return new WaitForEndOfFrame();
					}
					if(_parseCache.ContainsKey(index))
					{
						found = _parseCache[index];
					}
				}
			}
		}
		if(found != null)
		{
			var data = found.Get<string>("Data");
			if(data != null)
			{
				if(LevelEncoder.Decode(data, level))
				{
					found.TryGetValue<int>("Stars", out level.NumStars);
					found.TryGetValue<float>("QualityAlg", out level.Quality);
					found.TryGetValue<string>("EndlessId", out level.EndlessId);
					found.TryGetValue<int>("EndlessDifficulty", out level.EndlessDifficulty);
					
					ParseObject user = null;
					
					if(found.TryGetValue<ParseObject>("createdBy", out user))
					{
						level.UserGUID = user.ObjectId;	
					}
					else
					{
						level.UserGUID = null;
					}
					
					string guid;
					// The level GUID comes from the "LvlID" field, not from the entry's own
					// objectId.
					if(found.TryGetValue<string>("LvlID", out guid))
					{
						level.GUID = guid;
					}
					else
					{
						level.GUID = null;
					}
					
					level.ReportLoadSuccess();
					yield break;
				}
			}
		}

		// Reached whenever no row could be decoded: the subclass hook runs first, then the failure
		// is reported.
		LevelFailedToLoad(level);

		level.ReportLoadFailed();
	}

	public virtual void LevelFailedToLoad(LevelInfo level)
	{
	}

	public override int GetTotal()
	{
		if(_count < 0)
		{
			return _max;
		}
		return _count;
	}

	private void CheckGotCount()
	{
	}

	public override DateTime GetLevelTimePosition(int index)
	{
		// Popular entries have no time position, so the current time is returned.
		return DateTime.Now;
	}

}
