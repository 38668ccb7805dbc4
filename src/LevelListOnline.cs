/*
 * Pages levels from a Parse query into a cache keyed by absolute result index, fetching 24 rows
 * when a requested index is not cached. All LoadLevel coroutines share _queryStatus. A coroutine
 * waits out any fetch in flight, then starts its own page query and polls each frame until the
 * continuation sets the status back. The total reports _max until a short page or a count query
 * gives the real count. CheckChanged compares a fresh first page with the cache to set _changed,
 * and Invalidate clears the cache, the count and that flag.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using System.Collections.Generic;
using Parse;


public class LevelListOnline : AbstractLevelList
{
	protected LevelType _type;
	protected ParseQuery<ParseObject> _query;
	/// <summary>
	/// Loading while a page fetch is in flight, Waiting when idle, Failed after a faulted query.
	/// </summary>
	protected LevelListStatus _queryStatus;
	protected bool _shouldQueryCount;
	protected bool _didQueryCount;
	protected int _max = 100;
	/// <summary>
	/// -1 means the real count is not yet known.
	/// </summary>
	protected int _count = -1;
	protected bool _changed = false;

	protected const int PARSE_QUERY_NUMBER = 24;
	/// <summary>
	/// Key is the row's position in the full result, such as 48 plus the offset within a page.
	/// </summary>
	protected Dictionary<int, ParseObject> _parseCache;


	public LevelListOnline(LevelType type, ParseQuery<ParseObject> query, bool shouldQueryCount, int max, bool hideEndless = false)
	{
		_type = type;

		// set initial query with filters
		if (hideEndless)
		{
			// With hideEndless set, AdminEndless lists keep only EndlessDifficulty 2, and other
			// types keep only rows without an EndlessId.
			if (type == LevelType.AdminEndless)
			{
				_query = query.WhereEqualTo("EndlessDifficulty", 2);
			}
			else
			{
				_query = query.WhereEqualTo("EndlessId", null);
			}
		}
		else
		{
			_query = query;
		}

		_queryStatus = LevelListStatus.Waiting;
		_shouldQueryCount = shouldQueryCount;


		_max = max;

		_parseCache = new Dictionary<int, ParseObject>();
		_shouldQueryCount = false;
	}
	public LevelListOnline() { }

	public bool IsChanged()
    {
        return _changed;
    }

	public void CheckChanged()
	{
		if(_changed)
		{
			return;
		}

		// Refetches the first page with the same filters used for loading.
		ParseQuery<ParseObject> limitedQuery = LimitQuery(0, (int)LevelListOnline.PARSE_QUERY_NUMBER);

		limitedQuery.FindAsync().ContinueWith(t =>
			{
				if (t.IsFaulted || t.IsCanceled)
				{	
					return;
				}

				IEnumerable<ParseObject> levelList = t.Result;
				int count = levelList.Count();

				// Compares how many cached keys fall below 24 with the rows returned. With 24
				// cached and 23 returned, the list counts as changed.
				if(_parseCache.Keys.Count(k => k < PARSE_QUERY_NUMBER) != count)
				{
					_changed = true;
					return;
				}

				for (int i = 0; i < count; i++)
				{				
					ParseObject parseObject = i < count ? levelList.ElementAt(i) : null;
					
					// A different ObjectId at any cached position also marks the list as changed.
					if(parseObject != null && _parseCache.ContainsKey(i) && _parseCache[i].ObjectId != parseObject.ObjectId)
					{
						_changed = true;
						return;
					}
				}
			});
	}

	public override void Invalidate ()
	{
		_count = -1;
		_parseCache = new Dictionary<int, ParseObject>();
		_changed = false;
		base.Invalidate();
	}

	protected override LevelInfo _CreateLevelInfo (int index, MonoBehaviour manager, System.Action failedCallback = null)
	{
		CheckGotCount();
		int total = GetTotal();

		// While the count is unknown the total is _max, so any index up to _max - 1 passes.
		if (index > total - 1)
		{
			// out of range
			return null;
		}

		LevelInfo info = new LevelInfo(_type);
		info.ReportLoadStarted(manager.StartCoroutine(LoadLevel(info, index, failedCallback)));

		return info;
	}

	protected virtual ParseQuery<ParseObject> LimitQuery(int start, int count)
	{
		ParseQuery<ParseObject> limitedQuery = _query;

		// Non-admins never see rows with a Deleted value, and broadcast mode requires AdminStars
		// of at least 1. Skip and Limit are applied after the filters.
		if (!AdminSettings.GetIsAdmin())
		{
			limitedQuery = limitedQuery.WhereEqualTo("Deleted", null);
		}
		if(CodeManager.Instance.IsBroadcastMode())
		{
            limitedQuery = limitedQuery.WhereGreaterThanOrEqualTo("AdminStars", 1);
        }

		return limitedQuery.Skip(start).Limit(count);
	}

	protected virtual void SaveToParseCache(ParseObject parseObject, int resultIndex)
	{
		if (_parseCache.ContainsKey(resultIndex))
		{
			_parseCache[resultIndex] = parseObject;
		}
		else
		{
			_parseCache.Add(resultIndex, parseObject);
		}
	}

	protected IEnumerator LoadLevel(LevelInfo level, int index, System.Action failedCallback = null)
	{
		ParseObject found = null;
		if (_parseCache.ContainsKey(index))
		{
			found = _parseCache[index];
		}

		// does it exist?
		if (found == null && _queryStatus == LevelListStatus.Loading)
		{
			// wait for query to finish and then see if the level is there
			while (_queryStatus == LevelListStatus.Loading)
			{
				yield return new WaitForEndOfFrame();
			}

			if (_parseCache.ContainsKey(index))
			{
				found = _parseCache[index];
			}
		}

		// Once the count is known, indexes at or beyond it are not fetched.
		if(_count < 0 || index < _count)
		{
			if (found == null
				&& SingletonPrefab<OnlineManager>.Instance.IsReadVersion() == OnlineManager.RequestResult.Successful)
			{
				_queryStatus = LevelListStatus.Loading;

				// Index 50 gives page 2 and start 48, so rows 48 to 71 are requested.
				int page = Mathf.FloorToInt(index / (float)PARSE_QUERY_NUMBER);
				int startIndex = page * PARSE_QUERY_NUMBER;

				ParseQuery<ParseObject> limitedQuery = LimitQuery(startIndex, (int)PARSE_QUERY_NUMBER);

				limitedQuery.FindAsync().ContinueWith(t =>
					{
						if (t.IsFaulted || t.IsCanceled)
						{	// failed
							_queryStatus = LevelListStatus.Failed;

							SingletonPrefab<OnlineManager>.Instance.HandleParseFaultedTask(t);

							if (failedCallback != null)
							{
								failedCallback();
							}

							if (level != null)
							{
								LevelFailedToLoad(level);
								level.ReportLoadFailed();
							}

							return;
						}

						IEnumerable<ParseObject> levelList = t.Result;
						int count = levelList.Count();

						// A short page marks the end: start 48 with 10 rows sets _count to 58.
						if(count < PARSE_QUERY_NUMBER)
						{
							_count = startIndex + count;
						}

						for (int i = 0; i < count; i++)
						{				
							ParseObject parseObject = i < count ? levelList.ElementAt(i) : null;
							if (parseObject != null)
							{
								SaveToParseCache(parseObject, startIndex + i);
							}
						}

						// Listeners hear only a known positive count, and never for Favourites.
						if (_count > 0 && _type != LevelType.Favourites)
						{
							LevelCountUpdated(_count);
						}


						_queryStatus = LevelListStatus.Waiting;
					}
				);

				// wait for parse to return
				while (_queryStatus == LevelListStatus.Loading)
				{
					yield return new WaitForEndOfFrame();
				}

				if (_parseCache.ContainsKey(index))
				{
					found = _parseCache[index];
				}
			}
		}

		if (found != null)
		{
			string data = found.Get<string>("Data");
			// Level data must be present and decode; the remaining fields are optional.
			if (data != null
				&& LevelEncoder.Decode(data, level))
			{				
				found.TryGetValue<int>("Stars", out level.NumStars);
				found.TryGetValue<float>("QualityAlg", out level.Quality);
				found.TryGetValue<int>("Completes", out level.Completes);
				found.TryGetValue<int>("Resets", out level.Resets);
				found.TryGetValue<string>("EndlessId", out level.EndlessId);
				found.TryGetValue<int>("EndlessDifficulty", out level.EndlessDifficulty);

				ParseObject user = null;
				if (found.TryGetValue<ParseObject>("createdBy", out user))
				{
					level.UserGUID = user.ObjectId;
				}
				else
				{
					level.UserGUID = null; 
				}

				int day;
				if(found.TryGetValue("DailyChallengeDay", out day))
				{
					level.DailyChallengeDay = day;
				}else
				{
					level.DailyChallengeDay = -1;
				}

				bool deleted = false;
				DateTime deletedDateTime;
				// Any Deleted value readable as a DateTime marks the level deleted.
				if (found.TryGetValue("Deleted", out deletedDateTime))
				{
					deleted = true;
				}
				level.Deleted = deleted;

				level.GUID = found.ObjectId;

				level.ReportLoadSuccess();
				yield break;
			}
		}

		// Reached when no row was found or its data failed to decode.
		LevelFailedToLoad(level);
		level.ReportLoadFailed();

		yield break;
	}

	/// <summary>
	/// Empty hook called before a failed load is reported.
	/// </summary>
	public virtual void LevelFailedToLoad(LevelInfo level)
	{

	}

	public override int GetTotal ()
	{
		return _count < 0 ? _max : _count;
	}

	private void CheckGotCount ()
	{
		if (_shouldQueryCount && !_didQueryCount)
		{
			_didQueryCount = true;

			// Runs at most once; a successful count replaces _count and triggers a refresh.
			_query.CountAsync().ContinueWith(t =>
				{
					if (t.IsFaulted || t.IsCanceled)
					{	// failed
						_queryStatus = LevelListStatus.Failed;

						SingletonPrefab<OnlineManager>.Instance.HandleParseFaultedTask(t);
						return;
					}

					_count = t.Result;

					TriggerOnCompleteRefresh();
				}
			);
		}
	}

	public override DateTime GetLevelTimePosition(int index)
	{
		// By default, all lists should be DateTime.Now, unless otherwise specified
		return DateTime.Now;
	}
}
