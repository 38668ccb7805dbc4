using System;
using UnityEngine;
using Parse;

/// <summary>
/// A single published puzzle opened from a share code: it loads the puzzle with that id from the
/// server into a LevelInfo of the given type.
/// </summary>
public class LevelInfoShared
{
	private readonly LevelType _type;

	public LevelInfoShared(string guid, LevelType type = LevelType.OnlineUser)
	{
		GUID = guid;
		_type = type;
	}

	public string GUID { get; private set; }

	/// <summary>
	/// Null until Load is called.
	/// </summary>
	public LevelInfo LevelInfo { get; private set; }

	/// <summary>
	/// Starts loading on the manager; the callback (if any) gets the LevelInfo once it has loaded or
	/// failed, on the main thread.
	/// </summary>
	public LevelInfo Load(MonoBehaviour manager, Action<LevelInfo> callback = null)
	{
		LevelInfo = new LevelInfo(_type);
		LevelInfo.ReportLoadStarted(manager.StartCoroutine(LoadLevel(LevelInfo, callback)));
		return LevelInfo;
	}

	private System.Collections.IEnumerator LoadLevel(LevelInfo level, Action<LevelInfo> callback)
	{
		ParseObject found = null;
		bool done = false;

		ParseObject.GetQuery("Level").WhereEqualTo("objectId", GUID).FirstOrDefaultAsync().ContinueWith(t =>
		{
			if (t.IsFaulted || t.IsCanceled)
			{
				SingletonPrefab<OnlineManager>.Instance.HandleParseFaultedTask(t, false);
			}
			else
			{
				found = t.Result;
			}
			done = true;
		});

		while (!done)
		{
			yield return null;
		}

		string data;
		if (found != null && found.TryGetValue("Data", out data) && LevelEncoder.Decode(data, level))
		{
			found.TryGetValue<int>("Stars", out level.NumStars);
			found.TryGetValue<int>("Completes", out level.Completes);
			found.TryGetValue<int>("Resets", out level.Resets);
			found.TryGetValue<string>("EndlessId", out level.EndlessId);
			found.TryGetValue<int>("EndlessDifficulty", out level.EndlessDifficulty);

			ParseObject user;
			level.UserGUID = found.TryGetValue("createdBy", out user) ? user.ObjectId : null;

			int day;
			level.DailyChallengeDay = found.TryGetValue("DailyChallengeDay", out day) ? day : -1;

			DateTime deleted;
			level.Deleted = found.TryGetValue("Deleted", out deleted);
			level.GUID = found.ObjectId;
			level.ReportLoadSuccess();
		}
		else
		{
			level.ReportLoadFailed();
		}

		if (callback != null)
		{
			callback(level);
		}
	}
}
