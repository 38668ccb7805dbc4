/*
 * Lists the levels in one user's "Levels" relation, newest first. All rows are fetched in a single
 * query and cached by position. If a ParseUser was supplied, its relation is queried directly.
 * While nothing has been pulled yet, the user row is looked up by objectId and its relation is
 * then fetched. Each LoadLevel coroutine waits on the shared _queryStatus flag, so concurrent
 * level requests share one fetch. _everPulled blocks further queries until Invalidate.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Parse;
using System.Linq;

public class LevelListOnlineUser : AbstractLevelList
{
	private const int PARSE_QUERY_NUMBER = 18;

	private LevelType _type;
	private int _count = -1;
	private ParseQuery<ParseUser> _query;
	private LevelListStatus _queryStatus;
	/// <summary>
	/// Becomes true once a user lookup or a relation fetch succeeds. From then on, only the cache
	/// is consulted.
	/// </summary>
	private bool _everPulled = false;
	private ParseUser _parseUser;

	private Dictionary<int, ParseObject> _parseCache;

	private int _max = 100;

	public LevelListOnlineUser (LevelType type, string userID, ParseUser puser)
	{
		_type = type;
		_parseCache = new Dictionary<int, ParseObject>();
		
		_query = ParseUser.Query;
		// Fetches the user row by objectId; it is used when the relation has not been pulled from
		// a supplied user.
		_query = _query.WhereEqualTo("objectId", userID);

		Debug.Log("new online list: " + userID);

		_queryStatus = LevelListStatus.Waiting;

		_parseUser = puser;
	}

	public override void Invalidate ()
	{
		_count = -1;

		_everPulled = false;
		_parseCache = new Dictionary<int, ParseObject>();
		base.Invalidate ();
	}

	protected override LevelInfo _CreateLevelInfo(int index, MonoBehaviour manager, Action failedCallback = null)
	{
		// Unlike the popular list, no index check happens here; LoadLevel does it after any
		// running fetch ends.
		LevelInfo level = new LevelInfo(_type);
		level.ReportLoadStarted(manager.StartCoroutine(LoadLevel (level, index, failedCallback) ));

		return level;
	}

	private IEnumerator LoadLevel(LevelInfo level, int index, Action failedCallback = null)
	{
		while(_queryStatus == LevelListStatus.Loading) 
		{
			yield return new WaitForEndOfFrame();
		}
		bool indexTooHigh = false;

		// Before any fetch, the total is _max, so every index below it can trigger the fetch.
		int total = GetTotal();
		if(index > total-1)
		{
			indexTooHigh = true;
		}

		ParseObject found = null;

		if(_parseCache.ContainsKey(index))
		{
			found = _parseCache[index];
		}
		
		if(!_everPulled && !indexTooHigh)
		{	
			if(found == null && _queryStatus == LevelListStatus.Loading) {
				while(_queryStatus == LevelListStatus.Loading) {
					yield return new WaitForEndOfFrame();
				}

				if(_parseCache.ContainsKey(index))
				{
					found = _parseCache[index];
				}
			}
		
			if(!_everPulled && found == null)
			{
				// Status must be set to Loading before GetListFromUser, because its callback is
				// what sets it back to Waiting or Failed.
				_queryStatus = LevelListStatus.Loading;
			
				if(_parseUser != null)
				{
					GetListFromUser(_parseUser);

					while(_queryStatus == LevelListStatus.Loading) {
						yield return new WaitForEndOfFrame();
					}
				}
				
				// The user lookup runs only when the direct relation fetch did not set
				// _everPulled.
				if(!_everPulled)
				_query.FirstOrDefaultAsync().ContinueWith(t => {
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
					// This is set before the relation query finishes. _queryStatus stays Loading
					// until GetListFromUser's callback completes, so the wait below still covers
					// it.
					_everPulled = true;

					var result = t.Result;
					var foundUser = result;
					if(foundUser != null)
					{
						GetListFromUser(foundUser);
					}
					else
					{
						// User not found: Failed releases the waiting coroutines, and the level
						// fails.
						_queryStatus = LevelListStatus.Failed;
					}
				});
				while(_queryStatus == LevelListStatus.Loading) {
					yield return new WaitForEndOfFrame();
				}

				// The slot is filled only if the index falls within the rows returned.
				if(_parseCache.ContainsKey(index))
				{
					found = _parseCache[index];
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
					found.TryGetValue<int>("Completes", out level.Completes);
					found.TryGetValue<int>("Resets", out level.Resets);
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
					
					int day;
					if(found.TryGetValue<int>("DailyChallengeDay", out day))
					{
						level.DailyChallengeDay = day;
					}
					else
					{
						level.DailyChallengeDay = -1;
					}
					
					bool deleted = false;
					DateTime deleteTime;
					// Any value in "Deleted" marks the level deleted.
					if(found.TryGetValue<DateTime>("Deleted", out deleteTime))
					{
						deleted = true;
					}
					level.Deleted = deleted;
					
					level.GUID = found.ObjectId;
					
					level.ReportLoadSuccess();

					yield break;
				}
			}
		}

		level.ReportLoadFailed();
	}

	/// <summary>
	/// Fetches the whole relation, newest first, and replaces the count estimate with the exact row
	/// count. Rows are cached at indexes 0 to count-1. Status changes happen only inside the
	/// callback.
	/// </summary>
	private void GetListFromUser(ParseUser user)
	{			
		_parseUser = user;
		if(user != null)
		{
			ParseRelation<ParseObject> relation = user.GetRelation<ParseObject> ("Levels");
			var query = relation.Query;
			query = query.OrderByDescending("createdAt");
			if( !AdminSettings.GetIsAdmin() ) {
				// Non-admins receive only rows whose "Deleted" equals null.
				query = query.WhereEqualTo("Deleted", null);
			}
			
			query.FindAsync().ContinueWith(u => {
				if(u.IsFaulted || u.IsCanceled)
				{
					_queryStatus = LevelListStatus.Failed;

					SingletonPrefab<OnlineManager>.Instance.HandleParseFaultedTask(u, false);

					return;
				}
				
				_everPulled = true;
				var result = u.Result;
				IEnumerable<ParseObject> enumerable= result;
				int count = enumerable.Count();
				// The exact row count replaces the _max estimate. Zero means the user has no
				// levels, and every index then fails.
				_count = count;
				if(_count > 0)
				{
					LevelCountUpdated(_count);
				}

				if(count > 0)
				{
					int i = -1;
					while(++i < count)
					{
						ParseObject level = enumerable.ElementAt(i);
						
						_parseCache.Add(i, level);
					}
				}
				// Waiting is set after the cache is filled, so released coroutines find their
				// rows.
				_queryStatus = LevelListStatus.Waiting;
			});
		}
	}

	public override int GetTotal()
	{
		if(_count < 0)
		{
			return _max;
		}
		return _count;
	}
	public override DateTime GetLevelTimePosition(int index)
	{
		// User levels have no time position, so the current time is returned.
		return DateTime.Now;
	}

}
