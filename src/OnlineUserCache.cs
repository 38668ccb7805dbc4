using System.Linq;
using Parse;

/// <summary>
/// One player's public profile, loaded once from the server: name, public perfects, the online
/// rank they chose to show, and the favourites all their puzzles have received. The load runs on
/// Parse's threads; IsLoaded tells the main thread when it is done.
/// </summary>
public class OnlineUserCache
{
	public enum LoadState
	{
		Loading,
		Loaded,
		Failed
	}

	private readonly OnlineManager _onlineManager;
	private volatile LoadState _state = LoadState.Loading;
	private string _name;
	private int _rankNumber;

	public OnlineUserCache(string guid, OnlineManager onlineManager)
	{
		GUID = guid;
		_onlineManager = onlineManager;

		SObject listData = new SObject();
		listData.AddString("user", guid);
		LevelID = new LevelListID(LevelType.OnlineUser, listData);
	}

	public string GUID { get; private set; }

	public LoadState IsLoaded
	{
		get { return _state; }
	}

	/// <summary>
	/// Favourites received by the player's puzzles; screens add the viewer's own favourites to it.
	/// </summary>
	public int NumStars { get; set; }

	public int PublicPerfects { get; private set; }

	/// <summary>
	/// The list of this player's published puzzles.
	/// </summary>
	public LevelListID LevelID { get; private set; }

	public ParseUser User { get; private set; }

	/// <summary>
	/// Null while the player shows no rank.
	/// </summary>
	public RankEntry? Rank
	{
		get { return _rankNumber > 0 ? AbstractSingleton<SaveLoadManager>.Instance.GetOnlineRankFromNumber(_rankNumber) : null; }
	}

	public string GetName()
	{
		return _name ?? string.Empty;
	}

	/// <summary>
	/// Reads the player, then adds up the favourites of their puzzles that are not deleted.
	/// </summary>
	public void Load()
	{
		_state = LoadState.Loading;

		ParseUser.Query.WhereEqualTo("objectId", GUID).FirstOrDefaultAsync().ContinueWith(t =>
		{
			if (t.IsFaulted || t.IsCanceled || t.Result == null)
			{
				if (t.IsFaulted)
				{
					_onlineManager.HandleParseFaultedTask(t, false);
				}
				_state = LoadState.Failed;
				return;
			}

			ParseUser user = t.Result;
			User = user;
			_name = user.Username;

			int perfects;
			PublicPerfects = user.TryGetValue("Perfects", out perfects) ? perfects : 0;
			int rank;
			_rankNumber = user.TryGetValue("Rank", out rank) ? rank : 0;

			ParseObject.GetQuery("Level").WhereEqualTo("createdBy", user).WhereEqualTo("Deleted", null).Limit(1000).FindAsync().ContinueWith(l =>
			{
				if (l.IsFaulted || l.IsCanceled)
				{
					_onlineManager.HandleParseFaultedTask(l, false);
					_state = LoadState.Failed;
					return;
				}

				NumStars = l.Result.Sum(level =>
				{
					int stars;
					return level.TryGetValue("Stars", out stars) ? stars : 0;
				});
				_state = LoadState.Loaded;
			});
		});
	}
}
