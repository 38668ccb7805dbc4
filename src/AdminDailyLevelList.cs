/*
 * Loads levels that carry a positive DailyChallengeDay from Parse, newest day first, into an admin
 * list, and lets the admin reorder their days. Each requested index starts a coroutine that
 * fetches the page containing it, caches the results by index, and decodes the cached object into
 * a LevelInfo. Concurrent requests wait on the shared _queryStatus instead of running their own
 * query. Moves only edit DailyChallengeDay locally; SavePositions gathers the changed days, and
 * after the overlay is confirmed, OnClickConfirm sends them to the setDailyPositions cloud
 * function.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Parse;
using System.Threading.Tasks;

public class AdminDailyLevelList : AbstractLevelList
{
	protected ParseQuery<ParseObject> _queryList;
	/// <summary>
	/// A value of -1 means the true total is still unknown; it is set once a page returns fewer
	/// than _parseQueryNumber rows.
	/// </summary>
	private int _count = -1;
	protected int _max = 100;
	protected int _parseQueryNumber = 5;
	/// <summary>
	/// Maps list index to the fetched Parse object; it is replaced on Invalidate so pages are
	/// fetched again.
	/// </summary>
	protected Dictionary<int, ParseObject> _parseCache;
	/// <summary>
	/// Shared by every LoadLevel coroutine: Loading makes others wait, while Waiting or Failed lets
	/// the next request query.
	/// </summary>
	protected LevelListStatus _queryStatus;
	
	public AdminDailyLevelList()
	{
		_parseCache = new Dictionary<int, ParseObject>();
		_queryStatus = LevelListStatus.Waiting;

		_queryList = ParseObject.GetQuery("Level")
			.WhereGreaterThan("DailyChallengeDay", 0)
			.OrderByDescending("DailyChallengeDay");

		Invalidate();
	}

	protected override LevelInfo _CreateLevelInfo(int index, MonoBehaviour manager, Action failedCallback)
	{
		LevelInfo newInfo = new LevelInfo(LevelType.AdminDailyChallenge);
		// The coroutine runs on the caller's MonoBehaviour; the info is returned at once and is
		// filled or failed later.
		Coroutine coroutine = manager.StartCoroutine(LoadLevel(newInfo, index, failedCallback));
		newInfo.ReportLoadStarted(coroutine);
		return newInfo;
	}

	public override void Invalidate()
	{
		_anyChange = false;

		_parseCache = new Dictionary<int, ParseObject>();

		base.Invalidate();
	}

	private ParseQuery<ParseObject> LimitQueryList(int start, int count)
	{
		ParseQuery<ParseObject> copy = _queryList;
		return copy.Skip(start).Limit(count);
	}


	protected IEnumerator LoadLevel(LevelInfo level, int index, Action failedCallback = null)
	{

		ParseObject found = null;
		if (_parseCache.ContainsKey(index))
		{
			found = _parseCache[index];
		}

		// Another coroutine's page may already cover this index, so wait for it and check the
		// cache again before querying.
		if (found == null && _queryStatus == LevelListStatus.Loading)
		{
			while (_queryStatus == LevelListStatus.Loading)
			{
				yield return new WaitForEndOfFrame();
			}

			if (_parseCache.ContainsKey(index))
			{
				found = _parseCache[index];
			}
		}

		if (found == null && SingletonPrefab<OnlineManager>.Instance.IsReadVersion() == OnlineManager.RequestResult.Successful)
		{
			_queryStatus = LevelListStatus.Loading;

			// Index 7 with a page size of 5 gives page 1 and startIndex 5, so the query skips 5
			// rows and caches indices 5 to 9.
			int page = Mathf.FloorToInt(index * 1f / (_parseQueryNumber * 1f));
			int startIndex = page * _parseQueryNumber;
			ParseQuery<ParseObject> limitedQuery = LimitQueryList(startIndex, _parseQueryNumber);

			limitedQuery.FindAsync().ContinueWith((t) =>
			{
				if (t.IsFaulted || t.IsCanceled)
				{
					_queryStatus = LevelListStatus.Failed;
					SingletonPrefab<OnlineManager>.Instance.HandleParseFaultedTask(t, false);

					if (failedCallback != null)
						failedCallback();

					if (level != null)
						level.ReportLoadFailed();

					return;
				}

				IEnumerable<ParseObject> results = t.Result;
				int count = results.Count();

				// A short page marks the end of the list: with startIndex 5 and 3 rows returned,
				// the total becomes 8.
				if (count < _parseQueryNumber)
				{
					_count = startIndex + count;
				}

				for (int n = -1, max = count; ++n < max; )
				{
					ParseObject result = n < count ? results.ElementAt(n) : null;
					if (result != null)
					{
						SaveToParseCache(result, startIndex + n);
					}
				}

				if (_count > 0)
					LevelCountUpdated(_count);

				// Resetting the status releases the wait loop below and any other waiting
				// coroutines; on failure the status becomes Failed, which also ends those loops.
				_queryStatus = LevelListStatus.Waiting;

				return;

			});

			while (_queryStatus == LevelListStatus.Loading)
			{
				yield return new WaitForEndOfFrame();
			}

			if (_parseCache.ContainsKey(index))
			{
				found = _parseCache[index];
			}
		}
		if (found != null)
		{
			// If Data is missing or LevelEncoder.Decode rejects it, control falls through to
			// ReportLoadFailed at the end.
			string data = found.Get<string>("Data");
			if (data != null)
			{
				if (LevelEncoder.Decode(data, level))
				{
					found.TryGetValue<int>("Stars", out level.NumStars);
					found.TryGetValue<int>("Completes", out level.Completes);
					found.TryGetValue<int>("Resets", out level.Resets);

					ParseObject user = null;
					if (found.TryGetValue<ParseObject>("createdBy", out user))
					{
						level.UserGUID = user.ObjectId;
					}
					else
					{
						level.UserGUID = null;
					}

					int dailyChallengeDay;
					if (found.TryGetValue<int>("DailyChallengeDay", out dailyChallengeDay))
					{
						// A present but non-positive day leaves the level's current day values
						// untouched.
						if (dailyChallengeDay > 0)
						{
							level.DailyChallengeDay = dailyChallengeDay;
							level.DailyChallengeDayOriginal = dailyChallengeDay;
						}
					}
					else
					{
						level.DailyChallengeDay = -1;
						level.DailyChallengeDayOriginal = -1;
					}

					bool isDeleted = false;
					DateTime deleted;
					// Only the presence of a Deleted date matters; its value is not used.
					if (found.TryGetValue<DateTime>("Deleted", out deleted))
					{
						isDeleted = true;
					}
					level.Deleted = isDeleted;

					level.GUID = found.ObjectId;

					level.ReportLoadSuccess();
					yield break;
				}
			}
		}
		level.ReportLoadFailed();
		yield break;
	}

	public override int GetTotal()
	{
		// Reports _max until a short page has fixed the real count.
		return (_count < 0) ? _max : _count;
	}

	public override DateTime GetLevelTimePosition(int index)
	{
		return DateTime.Now;
	}

	protected virtual void SaveToParseCache(ParseObject parseObject, int resultIndex)
	{
		ParseObject newLevel = parseObject;
		if (newLevel != null)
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
	}

	private void MoveFile(int from, int to)
	{
	}

	private bool _anyChange = false;

	/// <summary>
	/// Forward moves the day one earlier and backward one later; a day at or below zero is instead
	/// restored to its original. A negative index sets the day to 0 in either direction.
	/// </summary>
	public override void SaveLevelMoved(LevelInfo info, int index, bool forward)
	{
		_anyChange = true;

		if (forward)
		{
			if (info.DailyChallengeDay <= 0)
			{
				info.DailyChallengeDay = info.DailyChallengeDayOriginal;
			}
			else
			{
				info.DailyChallengeDay = info.DailyChallengeDay - 1;
			}
		}
		else
		{
			if (info.DailyChallengeDay <= 0)
			{
				info.DailyChallengeDay = info.DailyChallengeDayOriginal;
			}
			else
			{
				info.DailyChallengeDay = info.DailyChallengeDay + 1;
			}
		}

		if (index < 0)
		{
			info.DailyChallengeDay = 0;
		}
	}

	private static Action<Task<string>> adi;

	private Dictionary<string, object> _newDailyOrder;

	public void SavePositions()
	{
		// Nothing has moved since the last Invalidate, so no confirmation is shown.
		if (!_anyChange)
			return;

		_newDailyOrder = new Dictionary<string, object>();
		bool withinFirstDay = false; // if within first day
		foreach (KeyValuePair<int, LevelInfo> levelPair in _levelsByIndex)
		{
			LevelInfo info = levelPair.Value;

			if (info != null)
			{
				// Only levels whose day differs from the loaded value are sent, keyed by GUID.
				if (info.DailyChallengeDay != info.DailyChallengeDayOriginal)
				{
					if (info.DailyChallengeDay <= (SingletonPrefab<OnlineManager>.Instance.CurrentDailyDay + 1))
					{
						// CHANGES WITHIN TOMORROW
						withinFirstDay = true;
					}
					if (info.DailyChallengeDayOriginal <= (SingletonPrefab<OnlineManager>.Instance.CurrentDailyDay + 1))
					{
						// CHANGES WITHIN FIRST DAY
						withinFirstDay = true;
					}
					_newDailyOrder.Add(info.GUID, info.DailyChallengeDay);
				}
			}
		}

		// The button index passed to OnClickConfirm follows this array, so 1 means CHANGE.
		SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("Warning - Changing daily challenge", "Do you want to change the future daily challanges?", new string[]{
				"Cancel", "CHANGE"
			}, OnClickConfirm));
	}

	void OnClickConfirm(int button)
	{
		if (button == 1 && _newDailyOrder != null)
		{
			// The admin credential is sent as one more entry in the same dictionary as the
			// GUID-to-day pairs.
			_newDailyOrder.Add("adminPassword", @AdminSettings.AdminPassword);

			ParseCloud.CallFunctionAsync<string>(@"setDailyPositions", _newDailyOrder).ContinueWith(t =>
				{

					// Only a faulted call is passed to HandleParseFaultedTask; the returned string
					// is not read.
					if (t.IsFaulted)
						SingletonPrefab<OnlineManager>.Instance.HandleParseFaultedTask(t, true);
				});
		}
	}
}
