using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using System.Collections.Generic;
using Parse;


/// <summary>
/// Endless mode: always one level at index 0. The cache is keyed by LvlID and completed levels are
/// pruned from it.
/// </summary>
public class LevelListOnlineEndless : AbstractLevelList
{
	protected LevelListStatus _singleQueryStatus;
	protected LevelListStatus _findQueryStatus;

	private LevelInfo _currentLevelInfo;
	protected Dictionary<string, ParseObject> _parseCache;

	/// <summary>
	/// Counts passes that found no level. It is sent to the server and reset once a level is found.
	/// </summary>
	private int _numOfRetries = 0;
	private bool _difficult = false;


	public LevelListOnlineEndless(bool difficult) : base()
	{
		_difficult = difficult;
		_parseCache = new Dictionary<string, ParseObject>();
	}

	public override void Invalidate ()
	{
		base.Invalidate();
	}

	public override LevelInfo[] GetLevels (int startIndex, int count, MonoBehaviour manager, LevelType type, System.Action failedCallback = null)
	{
		// Ignores the requested range and always returns a single level.
		return new LevelInfo[] { _CreateLevelInfo(0, manager, failedCallback) };
	}

	protected override LevelInfo _CreateLevelInfo (int index, MonoBehaviour manager, System.Action failedCallback = null)
	{
		CheckGotCount();
		int total = GetTotal();

		if (index > total - 1)
		{
			// out of range
			return null;
		}

		EndlessSaveData endlessSaveData = AbstractSingleton<SaveLoadManager>.Instance.EndlessSaveData();

		if(endlessSaveData.HasActivePuzzle())
		{
			string currentPuzzleId = endlessSaveData.GetActivePuzzleId();
			if(currentPuzzleId != null && _currentLevelInfo != null)
			{
				// Resumes the active puzzle by returning the same LevelInfo instead of loading it
				// again.
				if(_currentLevelInfo.GUID == currentPuzzleId)
				{
					return _currentLevelInfo;
				}
			}
		}

		LevelInfo newInfo;
		if(_difficult)
		{
			newInfo = new LevelInfo(LevelType.EndlessDifficult);
		}else
		{
			newInfo = new LevelInfo(LevelType.EndlessNormal);
		}
		
		newInfo.ReportLoadStarted(manager.StartCoroutine(LoadLevel(newInfo, index, failedCallback)));

		return newInfo;
	}

	protected IEnumerator LoadLevel(LevelInfo level, int index, System.Action failedCallback = null)
	{
		// Retries come through recursion, so this cap stops the load after 50 passes without a
		// level.
		if(_numOfRetries >= 50)
		{
			Debug.LogError("Too many retries");
			level.ReportLoadFailed();
			yield break;
		}

		if(index != 0)
		{
			Debug.LogError("Endless list, only index 0 supported");
			level.ReportLoadFailed();
			yield break;
		}

		ParseObject found = null;
		string currentPuzzleId = null;

		if(currentPuzzleId == null && found == null && _findQueryStatus == LevelListStatus.Loading)
		{
			// wait for query to finish and then see if the level is there
			while (_findQueryStatus == LevelListStatus.Loading)
			{
				yield return new WaitForEndOfFrame();
			}
		}

		// does it exist?
		if (found == null && _singleQueryStatus == LevelListStatus.Loading)
		{
			// wait for query to finish and then see if the level is there
			while (_singleQueryStatus == LevelListStatus.Loading)
			{
				yield return new WaitForEndOfFrame();
			}
		}


		bool hasID = false;
		EndlessSaveData saveData = AbstractSingleton<SaveLoadManager>.Instance.EndlessSaveData();
		if(saveData.HasActivePuzzle())
		{
			currentPuzzleId = saveData.GetActivePuzzleId();
			if(currentPuzzleId != null)
			{
				// Only an active ID of 10 characters is looked up. Any other value counts as no
				// active puzzle.
				if(currentPuzzleId.Length == 10)
				{
					hasID = true;

					if (_parseCache.ContainsKey(currentPuzzleId))
					{
						found = _parseCache[currentPuzzleId];
					}	
				}
			}
		}

		List<string> removeCompletedIds = new List<string>();
		// Completed entries are collected first and removed after the loop, because a Dictionary
		// cannot be changed while it is enumerated. The first uncompleted entry is picked only
		// when there is no active ID.
		foreach(KeyValuePair<string, ParseObject> pair in _parseCache)
		{
			if(saveData.HasCompleted(pair.Key) == true)
			{
				removeCompletedIds.Add(pair.Key);
			}else
			{
				if (!hasID && found == null)
				{
					found = pair.Value;
				}
			}
		}

		if(found == null)
		{
			_numOfRetries++;
		}

		for(int i = 0; i < removeCompletedIds.Count; i++)
		{
			_parseCache.Remove(removeCompletedIds[i]);
		}

		if(found == null && hasID == true)
		{
			_singleQueryStatus = LevelListStatus.Loading;
			ParseQuery<ParseObject> limitedQuery = ParseObject.GetQuery("Endless").WhereEqualTo("LvlID", currentPuzzleId);
			Debug.Log("Getting ID " + currentPuzzleId);

			limitedQuery.FirstAsync().ContinueWith(t =>
				{
					if (t.IsFaulted || t.IsCanceled)
					{	// failed
						currentPuzzleId = null;
						// Clears the active puzzle so the next pass takes any uncompleted cached
						// level instead.
						saveData.SetActivePuzzle(null);
						_singleQueryStatus = LevelListStatus.Failed;

						SingletonPrefab<OnlineManager>.Instance.HandleParseFaultedTask(t);

						if (failedCallback != null)
						{
							failedCallback();
						}
						return;
					}

					_singleQueryStatus = LevelListStatus.Waiting;

					ParseObject parseEndlessObject = t.Result;

					if(parseEndlessObject == null)
					{
						currentPuzzleId = null;
						saveData.SetActivePuzzle(null);
						return;
					}

					_parseCache.Add(parseEndlessObject.Get<string>("LvlID"), parseEndlessObject);
				}
			);

			// wait for parse to return
			while (_singleQueryStatus == LevelListStatus.Loading)
			{
				yield return new WaitForEndOfFrame();
			}

			if (currentPuzzleId != null && _parseCache.ContainsKey(currentPuzzleId))
			{
				found = _parseCache[currentPuzzleId];
			}
		}

		if (found == null && SingletonPrefab<OnlineManager>.Instance.IsReadVersion() == OnlineManager.RequestResult.Successful)
		{
			_findQueryStatus = LevelListStatus.Loading;

			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters.Add("retries", _numOfRetries);
			parameters.Add("difficult", _difficult);

			Debug.Log("Getting endless, retry " + _numOfRetries);

			string endlessCommand = "getEndlessList";

			// From the fourth retry, completed IDs are sent as one comma-joined string with a
			// trailing comma, e.g. "a,b,".
			if(_numOfRetries >= 4)
			{
				string endlessGUIDList = string.Empty;
				List<string> endlessSavedGUIDS = saveData.GetCompletedPuzzles();
				foreach(string GUID in endlessSavedGUIDS)
				{
					endlessGUIDList += GUID + ",";
				}

				endlessCommand = "getEndlessListExcluding";
				parameters.Add("exclude", endlessGUIDList);
			}

			Debug.Log("endlessCommand " + endlessCommand);

			List<object> EndlessGetResult = null;
			ParseCloud.CallFunctionAsync<List<object>>(endlessCommand, parameters).ContinueWith(t =>
				{
					Debug.Log("endless return");

					if (t.IsFaulted || t.IsCanceled)
					{	// failed
						_findQueryStatus = LevelListStatus.Failed;

						SingletonPrefab<OnlineManager>.Instance.HandleParseFaultedTask(t);

						if (failedCallback != null)
						{
							failedCallback();
						}
						return;
					}

					EndlessGetResult = t.Result;
					_findQueryStatus = LevelListStatus.Waiting;
				}
			);

			while (_findQueryStatus == LevelListStatus.Loading)
			{
				yield return new WaitForEndOfFrame();
			}	

			if(EndlessGetResult != null)
			{
				int count = EndlessGetResult.Count();
				for (int i = 0; i < count; i++)
				{									
					ParseObject parseObject = i < count ? (ParseObject)EndlessGetResult.ElementAt(i) : null;
					if (parseObject != null)
					{
						string parseID;
						if(parseObject.TryGetValue("LvlID", out parseID))
						{
							// not saved and not in cache
							if(saveData.HasCompleted(parseID) == false)
							{
								if (!_parseCache.ContainsKey(parseID))
								{
									_parseCache.Add(parseID, parseObject);
								}
							}
						}
					}
				}
			}


			Debug.Log("Done waiting");
		}

		// if still not found, try again
		if (found == null && _findQueryStatus != LevelListStatus.Failed)
		{
			// Each pass that finds nothing raises _numOfRetries, so this recursion stops at the
			// cap or when the fetch fails.
			yield return LoadLevel(level, index, failedCallback);
			yield break;
		}

		if (found != null)
		{
			_numOfRetries = 0;
			string data = found.Get<string>("Data");
			if (data != null && LevelEncoder.Decode(data, level))
			{				
				ParseObject user = null;
				if (found.TryGetValue<ParseObject>("createdBy", out user))
				{
					level.UserGUID = user.ObjectId;
				}
				else
				{
					level.UserGUID = null; 
				}

				string currentId;
				if (found.TryGetValue("LvlID", out currentId))
				{
					// GUID is the LvlID, not the ObjectId, so it matches the active puzzle ID and
					// the completed list.
					level.GUID = currentId;
				}
				else
				{
					level.GUID = null;
				}

				level.ReportLoadSuccess();
				yield break;
			}
		}

		LevelFailedToLoad(level);
		level.ReportLoadFailed();

		yield break;
	}

	public virtual void LevelFailedToLoad(LevelInfo level)
	{

	}

	public override int GetTotal ()
	{
		// The endless list always presents exactly one level.
		return 1;
	}

	private void CheckGotCount ()
	{

	}

	public override DateTime GetLevelTimePosition(int index)
	{
		// By default, all lists should be DateTime.Now, unless otherwise specified
		return DateTime.Now;
	}
}
