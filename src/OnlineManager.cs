using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using I2.Loc;
using Parse;
using Crosstales.BWF;
using Crosstales.BWF.Model;

/// <summary>
/// The game's side of its online backend: the connection and version check, the player's account
/// (a generated temporary account made on first publish, sign-up, log-in and registering the
/// temporary account), publishing and deleting puzzles, profiles, the daily challenge day, messages
/// and gifts, hint offers and the admin calls. Parse answers on its own threads, so everything that
/// touches the game is handed to the main thread and run in Update.
/// </summary>
public class OnlineManager : SingletonPrefab<OnlineManager>
{
	public enum RequestResult
	{
		NotRequested,
		Waiting,
		Successful,
		Failed,
		OldVersion
	}

	/// <summary>
	/// The server's settings object: "MinReadVersion" and "MinWriteVersion" (the oldest app versions
	/// that may browse and publish), the hint offer texts, and the A/B test values.
	/// </summary>
	private const string CONFIG_CLASS = "Config";
	private const string LEVEL_CLASS = "Level";
	private const string MESSAGE_CLASS = "Message";
	private const int MAX_TEMP_NAME_TRIES = 5;
	private const int MAX_DAILY_DAYS = 1000;
	private const float NO_CONNECTION_POPUP_GAP = 5f;

	private class PendingVerify
	{
		public bool Write;
		public bool ShowFailedPopup;
		public Action<bool> Callback;
		public OverlayInfo Popup;
	}

	/// <summary>
	/// Part of the prefab: screens reach the share links through this manager.
	/// </summary>
	[SerializeField] private ShareLinkManager _shareLinkManager;

	private readonly ConcurrentQueue<Action> _mainThreadActions = new ConcurrentQueue<Action>();
	private readonly Dictionary<string, OnlineUserCache> _users = new Dictionary<string, OnlineUserCache>();
	private readonly List<Action<bool>> _loginListeners = new List<Action<bool>>();
	private readonly List<PendingVerify> _pendingVerifies = new List<PendingVerify>();

	private Thread _mainThread;
	private volatile RequestResult _readVersion = RequestResult.NotRequested;
	private volatile RequestResult _writeVersion = RequestResult.NotRequested;
	private bool _checking;
	private bool _statsDirty;
	private bool _handlingSession;
	private bool _offerShowPopup;
	private bool _offerPopupShown;
	private float _lastNoConnectionPopup = -NO_CONNECTION_POPUP_GAP;

	public bool CurrentlyLoggedIn
	{
		get { return ParseUser.CurrentUser != null; }
	}

	/// <summary>
	/// Today's daily challenge day, as the server counts it; 0 until the server has been asked.
	/// </summary>
	public int CurrentDailyDay { get; private set; }

	/// <summary>
	/// The hint sale's discount as shown in popups, e.g. "50%"; empty while there is no sale.
	/// </summary>
	public string HintOfferPopup { get; private set; }

	public string HintOfferTA { get; private set; }
	public string HintOfferTB { get; private set; }
	public string HintOfferTC { get; private set; }
	public string HintOfferTD { get; private set; }

	protected override void Awake()
	{
		_mainThread = Thread.CurrentThread;
		HintOfferPopup = string.Empty;
		base.Awake();
	}

	private void Start()
	{
		RefreshCurrentConnection();
	}

	private void Update()
	{
		Action action;
		while (_mainThreadActions.TryDequeue(out action))
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Debug.LogError("OnlineManager: " + e);
			}
		}

		if (_statsDirty)
		{
			_statsDirty = false;
			SendMyStats();
		}
	}

	// ------------------------------------------------------------------------------------------
	// Connection

	/// <summary>
	/// Whether this version may read from the server. Asking before any check starts one.
	/// </summary>
	public RequestResult IsReadVersion()
	{
		if (_readVersion == RequestResult.NotRequested)
		{
			RefreshCurrentConnection();
		}
		return _readVersion;
	}

	/// <summary>
	/// Asks the server again: its settings and versions, today's daily challenge day and the
	/// player's favourites.
	/// </summary>
	public void RefreshCurrentConnection()
	{
		RunOnMainThread(() =>
		{
			if (_checking)
			{
				return;
			}
			_checking = true;
			_readVersion = RequestResult.Waiting;
			_writeVersion = RequestResult.Waiting;

			ParseObject.GetQuery(CONFIG_CLASS).FirstOrDefaultAsync().ContinueWith(t =>
			{
				if (t.IsFaulted || t.IsCanceled)
				{
					HandleParseFaultedTask(t, false);
					RunOnMainThread(() => FinishConnectionCheck(RequestResult.Failed, RequestResult.Failed));
					return;
				}
				ParseObject config = t.Result;
				RunOnMainThread(() => ApplyConfig(config));
			});
		});
	}

	/// <summary>
	/// Calls back with true once the server is reachable and lets this version read (and publish,
	/// with write). A check already passed answers at once. On failure an explanation is shown
	/// when showFailedPopup is set; showConnectingPopup shows a waiting popup meanwhile.
	/// </summary>
	public void VerifyConnectionWithPopups(bool write, Action<bool> callback, bool showFailedPopup = true, bool showConnectingPopup = true)
	{
		RunOnMainThread(() =>
		{
			if (_readVersion == RequestResult.Successful && (!write || _writeVersion == RequestResult.Successful))
			{
				if (callback != null)
				{
					callback(true);
				}
				return;
			}

			PendingVerify pending = new PendingVerify { Write = write, Callback = callback, ShowFailedPopup = showFailedPopup };
			if (showConnectingPopup)
			{
				pending.Popup = new OverlayInfo("KamiPopupConnecting", new SObject());
				SingletonPrefab<OverlayManager>.Instance.QueueOverlay(pending.Popup);
			}
			_pendingVerifies.Add(pending);

			RefreshCurrentConnection();
		});
	}

	private void ApplyConfig(ParseObject config)
	{
		RequestResult read = VersionAllowed(config, "MinReadVersion") ? RequestResult.Successful : RequestResult.OldVersion;
		RequestResult write = read == RequestResult.Successful && VersionAllowed(config, "MinWriteVersion") ? RequestResult.Successful : RequestResult.OldVersion;

		HintOfferPopup = ConfigString(config, "HintOfferPopup");
		HintOfferTA = ConfigString(config, "HintOfferTA");
		HintOfferTB = ConfigString(config, "HintOfferTB");
		HintOfferTC = ConfigString(config, "HintOfferTC");
		HintOfferTD = ConfigString(config, "HintOfferTD");
		bool showPopup = false;
		_offerShowPopup = config != null && config.TryGetValue("HintOfferShowPopup", out showPopup) && showPopup;

		if (config != null)
		{
			AbstractSingleton<SaveLoadManager>.Instance.ABData().SetFromParse(config);
		}

		if (read == RequestResult.Successful)
		{
			RequestDailyDay(null);
			UpdateMyFavourites();
		}

		FinishConnectionCheck(read, write);
	}

	private void FinishConnectionCheck(RequestResult read, RequestResult write)
	{
		_readVersion = read;
		_writeVersion = write;
		_checking = false;

		List<PendingVerify> pending = new List<PendingVerify>(_pendingVerifies);
		_pendingVerifies.Clear();
		foreach (PendingVerify verify in pending)
		{
			if (verify.Popup != null)
			{
				SingletonPrefab<OverlayManager>.Instance.CancelOverlay(verify.Popup);
			}

			RequestResult result = verify.Write && read == RequestResult.Successful ? write : read;
			bool ok = result == RequestResult.Successful;
			if (!ok && verify.ShowFailedPopup)
			{
				ShowConnectionFailedPopup(result);
			}
			if (verify.Callback != null)
			{
				verify.Callback(ok);
			}
		}
	}

	/// <summary>
	/// True when the setting is missing or this app's version is at least the one it names.
	/// </summary>
	private static bool VersionAllowed(ParseObject config, string key)
	{
		string minimum = ConfigString(config, key);
		if (string.IsNullOrEmpty(minimum))
		{
			return true;
		}
		Version mine;
		Version needed;
		if (Version.TryParse(Application.version, out mine) && Version.TryParse(minimum, out needed))
		{
			return mine >= needed;
		}
		return string.CompareOrdinal(Application.version, minimum) >= 0;
	}

	private static string ConfigString(ParseObject config, string key)
	{
		string value;
		return config != null && config.TryGetValue(key, out value) && value != null ? value : string.Empty;
	}

	private void ShowConnectionFailedPopup(RequestResult result)
	{
		if (result == RequestResult.OldVersion)
		{
			SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo(ScriptLocalization.Get("_POPT_UPDATEREQUIRED"),
				ScriptLocalization.Get("_POPM_UPDATEREQUIRED"), new string[] { ScriptLocalization.Get("_POPB_OKAY") }));
			return;
		}

		// Many loads can fail together; one popup tells of them all.
		if (Time.realtimeSinceStartup - _lastNoConnectionPopup < NO_CONNECTION_POPUP_GAP)
		{
			return;
		}
		_lastNoConnectionPopup = Time.realtimeSinceStartup;
		SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo(ScriptLocalization.Get("_POPT_NOCONNECTION"),
			ScriptLocalization.Get("_POPM_NOCONNECTION"), new string[] { ScriptLocalization.Get("_POPB_OKAY") }));
	}

	/// <summary>
	/// Logs a failed Parse task and reacts to its errors: a lost connection marks the connection
	/// as failed (with a popup when showPopup is set), and a session the server no longer knows is
	/// handed to a SessionHandler. Safe on any thread. Returns whether the task held an error.
	/// </summary>
	public bool HandleParseFaultedTask(Task task, bool showPopup = true)
	{
		if (task == null || task.Exception == null)
		{
			return false;
		}

		bool any = false;
		foreach (Exception e in task.Exception.Flatten().InnerExceptions)
		{
			any = true;
			ParseException pe = e as ParseException;
			Debug.LogError("PARSE - " + (pe != null ? "Code " + pe.Code + " - " : string.Empty) + "Message " + e.Message);
			if (pe == null)
			{
				continue;
			}

			switch (pe.Code)
			{
				case ParseException.ErrorCode.InvalidSessionToken:
					_readVersion = RequestResult.Failed;
					_writeVersion = RequestResult.Failed;
					RunOnMainThread(HandleInvalidSession);
					break;

				case ParseException.ErrorCode.ConnectionFailed:
				case ParseException.ErrorCode.InternalServerError:
				case ParseException.ErrorCode.OtherCause:
					_readVersion = RequestResult.Failed;
					_writeVersion = RequestResult.Failed;
					if (showPopup)
					{
						RunOnMainThread(() => ShowConnectionFailedPopup(RequestResult.Failed));
					}
					break;
			}
		}
		return any;
	}

	/// <summary>
	/// While the preloader runs, the main menu finds the handler when loading completes; later on it
	/// is started here.
	/// </summary>
	private void HandleInvalidSession()
	{
		SessionHandler handler = FindObjectOfType<SessionHandler>();
		if (handler == null)
		{
			handler = gameObject.AddComponent<SessionHandler>();
			handler.SetReadyToHandleSession();
		}

		if (!_handlingSession && FindObjectOfType<Preloader>() == null)
		{
			_handlingSession = true;
			handler.HandleInvalidSession(() => RunOnMainThread(() =>
			{
				_handlingSession = false;
				RefreshCurrentConnection();
			}));
		}
	}

	// ------------------------------------------------------------------------------------------
	// Daily challenge

	/// <summary>
	/// Finds today's day and calls back with it and the daily challenge list, or with 0 and null
	/// when the server can't be reached.
	/// </summary>
	public void GetDailyChallenge(Action<int, AbstractLevelList> callback, bool showFailedPopup = true, bool showConnectingPopup = true)
	{
		VerifyConnectionWithPopups(false, ok =>
		{
			if (!ok)
			{
				callback(0, null);
				return;
			}

			RequestDailyDay(day =>
			{
				if (day <= 0)
				{
					if (showFailedPopup)
					{
						ShowConnectionFailedPopup(RequestResult.Failed);
					}
					callback(0, null);
					return;
				}
				RequestDailyPuzzles(day, ids =>
				{
					if (ids == null)
					{
						if (showFailedPopup)
						{
							ShowConnectionFailedPopup(RequestResult.Failed);
						}
						callback(0, null);
						return;
					}
					LevelListOnlineKnownList list = (LevelListOnlineKnownList)AbstractSingleton<SaveLoadManager>.Instance.GetLevelList(new LevelListID(LevelType.DailyChallenge));
					list.SetGuidList(ids);
					callback(day, list);
				});
			});
		}, showFailedPopup, showConnectingPopup);
	}

	/// <summary>
	/// The ids of the daily puzzles up to the day, the newest day first; the callback (on the main
	/// thread) gets null on failure.
	/// </summary>
	private void RequestDailyPuzzles(int day, Action<List<string>> callback)
	{
		ParseQuery<ParseObject> query = ParseObject.GetQuery(LEVEL_CLASS).WhereGreaterThan("DailyChallengeDay", 0).WhereLessThanOrEqualTo("DailyChallengeDay", day);
		if (!AdminSettings.GetIsAdmin())
		{
			query = query.WhereEqualTo("Deleted", null);
		}
		query.OrderByDescending("DailyChallengeDay").Limit(MAX_DAILY_DAYS).FindAsync().ContinueWith(t =>
		{
			bool failed = t.IsFaulted || t.IsCanceled;
			if (failed)
			{
				HandleParseFaultedTask(t, false);
			}
			List<string> ids = failed ? null : t.Result.Select(level => level.ObjectId).ToList();
			RunOnMainThread(() => callback(ids));
		});
	}

	/// <summary>
	/// Asks the server for today's day; the callback (on the main thread) gets 0 on failure.
	/// </summary>
	private void RequestDailyDay(Action<int> callback)
	{
		ParseCloud.CallFunctionAsync<int>("getDailyChallengeDay", new Dictionary<string, object>()).ContinueWith(t =>
		{
			bool failed = t.IsFaulted || t.IsCanceled;
			if (failed)
			{
				HandleParseFaultedTask(t, false);
			}
			int day = failed ? 0 : t.Result;
			RunOnMainThread(() =>
			{
				if (day > 0 && day != CurrentDailyDay)
				{
					// A new day changes which puzzles the daily list holds.
					CurrentDailyDay = day;
					AbstractSingleton<SaveLoadManager>.Instance.InvalidateLevelList(new LevelListID(LevelType.DailyChallenge));
				}
				if (callback != null)
				{
					callback(day);
				}
			});
		});
	}

	// ------------------------------------------------------------------------------------------
	// Profiles

	/// <summary>
	/// The cached profile of a player, loading it when new, failed or asked to refresh; null
	/// without an id.
	/// </summary>
	public OnlineUserCache GetOnlineUser(string userGuid, bool forceRefresh)
	{
		if (string.IsNullOrEmpty(userGuid))
		{
			return null;
		}

		lock (_users)
		{
			OnlineUserCache user;
			if (!_users.TryGetValue(userGuid, out user) || forceRefresh || user.IsLoaded == OnlineUserCache.LoadState.Failed)
			{
				user = new OnlineUserCache(userGuid, this);
				_users[userGuid] = user;
				user.Load();
			}
			return user;
		}
	}

	/// <summary>
	/// Publishes the player's perfects and chosen rank on their profile, at the next frame (calls
	/// come in bunches and from other threads).
	/// </summary>
	public void SetMyStats()
	{
		_mainThreadActions.Enqueue(() => _statsDirty = true);
	}

	private void SendMyStats()
	{
		ParseUser user = ParseUser.CurrentUser;
		if (user == null)
		{
			return;
		}

		SaveLoadManager save = AbstractSingleton<SaveLoadManager>.Instance;
		user["Perfects"] = save.GetLevelsComplete(LevelType.OnlineLatest);
		user["Rank"] = save.GetNumberFromOnlineRank(save.GetActiveRank());

		lock (_users)
		{
			_users.Remove(user.ObjectId);
		}

		user.SaveAsync().ContinueWith(t =>
		{
			if (t.IsFaulted || t.IsCanceled)
			{
				HandleParseFaultedTask(t, false);
			}
		});
	}

	/// <summary>
	/// Stores how many favourites the player's puzzles have received.
	/// </summary>
	private void UpdateMyFavourites()
	{
		ParseUser user = ParseUser.CurrentUser;
		if (user == null)
		{
			return;
		}

		ParseObject.GetQuery(LEVEL_CLASS).WhereEqualTo("createdBy", user).WhereEqualTo("Deleted", null).Limit(1000).FindAsync().ContinueWith(t =>
		{
			if (t.IsFaulted || t.IsCanceled)
			{
				HandleParseFaultedTask(t, false);
				return;
			}

			int favourites = t.Result.Sum(level =>
			{
				int stars;
				return level.TryGetValue("Stars", out stars) ? stars : 0;
			});
			RunOnMainThread(() => AbstractSingleton<SaveLoadManager>.Instance.SetLastFavouriteCount(favourites));
		});
	}

	// ------------------------------------------------------------------------------------------
	// Messages, gifts and offers

	/// <summary>
	/// Shows the player's unread messages once each; hints sent with them are given as one gift.
	/// </summary>
	public void CheckForMessages()
	{
		ParseUser user = ParseUser.CurrentUser;
		if (user == null)
		{
			return;
		}

		ParseObject.GetQuery(MESSAGE_CLASS).WhereEqualTo("user", user).WhereNotEqualTo("Read", true).OrderBy("createdAt").FindAsync().ContinueWith(t =>
		{
			if (t.IsFaulted || t.IsCanceled)
			{
				HandleParseFaultedTask(t, false);
				return;
			}

			List<ParseObject> messages = t.Result.ToList();
			RunOnMainThread(() =>
			{
				int hints = 0;
				foreach (ParseObject message in messages)
				{
					string title;
					string body;
					message.TryGetValue("Title", out title);
					message.TryGetValue("Body", out body);
					if (!string.IsNullOrEmpty(title) || !string.IsNullOrEmpty(body))
					{
						SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo(title ?? string.Empty, body ?? string.Empty,
							new string[] { ScriptLocalization.Get("_POPB_OKAY") }));
					}

					int gift;
					if (message.TryGetValue("Hints", out gift) && gift > 0)
					{
						hints += gift;
					}

					message["Read"] = true;
					message.SaveAsync().ContinueWith(s =>
					{
						if (s.IsFaulted || s.IsCanceled)
						{
							HandleParseFaultedTask(s, false);
						}
					});
				}

				if (hints > 0)
				{
					AbstractSingleton<SaveLoadManager>.Instance.AddGift(hints);
				}
			});
		});
	}

	/// <summary>
	/// Redeems a gift code with the server; its hints arrive as a gift, an unknown or used code gets
	/// a popup.
	/// </summary>
	public void RedeemGift(string code)
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("code", code);

		ParseCloud.CallFunctionAsync<int>("redeemGift", parameters).ContinueWith(t =>
		{
			if (t.IsFaulted || t.IsCanceled)
			{
				// A lost connection gets its own popup from the handler; any other failure means the
				// server refused the code.
				HandleParseFaultedTask(t);
				bool refused = t.Exception == null || !t.Exception.Flatten().InnerExceptions.OfType<ParseException>().Any(e => e.Code == ParseException.ErrorCode.ConnectionFailed);
				if (refused)
				{
					RunOnMainThread(() => SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo(ScriptLocalization.Get("_POPT_CODE"),
						ScriptLocalization.Get("_POPM_CODEINVALID"), new string[] { ScriptLocalization.Get("_POPB_OKAY") })));
				}
				return;
			}

			int hints = t.Result;
			RunOnMainThread(() =>
			{
				if (hints > 0)
				{
					AbstractSingleton<SaveLoadManager>.Instance.AddGift(hints);
				}
			});
		});
	}

	public bool HasHintsOffer()
	{
		return !string.IsNullOrEmpty(HintOfferPopup);
	}

	/// <summary>
	/// True once per session while the server asks for the sale to be announced.
	/// </summary>
	public bool ShowPopupFor50PercentOffer()
	{
		if (!HasHintsOffer() || !_offerShowPopup || _offerPopupShown)
		{
			return false;
		}
		_offerPopupShown = true;
		return true;
	}

	// ------------------------------------------------------------------------------------------
	// Publishing

	/// <summary>
	/// Publishes a builder puzzle under the player's account, making a temporary account first when
	/// there is none. The callback (main thread) tells whether it was published.
	/// </summary>
	public void UploadUserLevelInfo(LevelInfo levelInfo, Action<bool> callback)
	{
		EnsureUser(hasUser =>
		{
			if (!hasUser)
			{
				callback(false);
				return;
			}

			ParseUser user = ParseUser.CurrentUser;

			// The puzzle's code carries its creator; the local copy keeps its own value.
			string localUser = levelInfo.UserGUID;
			levelInfo.UserGUID = user.ObjectId;
			string data = LevelEncoder.Encode(levelInfo);
			levelInfo.UserGUID = localUser;

			ParseObject level = new ParseObject(LEVEL_CLASS);
			level["Data"] = data;
			level["createdBy"] = user;
			level["Palette"] = levelInfo.Palette;
			level["Moves"] = levelInfo.MoveCount;
			level["Stars"] = 0;
			level["Completes"] = 0;
			level["Resets"] = 0;
			if (CodeManager.Instance != null && CodeManager.Instance.GetInCompeition())
			{
				level["Competition"] = CodeManager.Instance.GetCompetitonFilter();
			}

			level.SaveAsync().ContinueWith(t =>
			{
				if (t.IsFaulted || t.IsCanceled)
				{
					HandleParseFaultedTask(t, false);
					RunOnMainThread(() => callback(false));
					return;
				}

				user.GetRelation<ParseObject>("Levels").Add(level);
				user.Increment("LevelsCount");
				user.SaveAsync().ContinueWith(u =>
				{
					if (u.IsFaulted || u.IsCanceled)
					{
						HandleParseFaultedTask(u, false);
					}

					RunOnMainThread(() =>
					{
						AbstractSingleton<SaveLoadManager>.Instance.IncrementNumPublished();
						InvalidatePublishedLists(user.ObjectId, level);
						callback(true);
					});
				});
			});
		});
	}

	/// <summary>
	/// Marks a published puzzle deleted (lists leave it out from then on). Players may delete only
	/// their own puzzles, admins any.
	/// </summary>
	public void DeletePublishedLevel(string guid, Action<bool> callback)
	{
		ParseUser user = ParseUser.CurrentUser;
		bool admin = AdminSettings.GetIsAdmin();
		if (user == null && !admin)
		{
			callback(false);
			return;
		}

		ParseQuery<ParseObject> query = ParseObject.GetQuery(LEVEL_CLASS).WhereEqualTo("objectId", guid);
		if (!admin)
		{
			query = query.WhereEqualTo("createdBy", user);
		}

		query.FirstAsync().ContinueWith(t =>
		{
			if (t.IsFaulted || t.IsCanceled)
			{
				HandleParseFaultedTask(t);
				RunOnMainThread(() => callback(false));
				return;
			}

			ParseObject level = t.Result;
			level["Deleted"] = DateTime.UtcNow;
			level.SaveAsync().ContinueWith(s =>
			{
				if (s.IsFaulted || s.IsCanceled)
				{
					HandleParseFaultedTask(s);
					RunOnMainThread(() => callback(false));
					return;
				}

				ParseObject creator;
				if (user != null && level.TryGetValue("createdBy", out creator) && creator.ObjectId == user.ObjectId)
				{
					user.Increment("LevelsCount", -1);
					user.SaveAsync().ContinueWith(u =>
					{
						if (u.IsFaulted || u.IsCanceled)
						{
							HandleParseFaultedTask(u, false);
						}
					});
				}

				RunOnMainThread(() =>
				{
					InvalidatePublishedLists(user != null ? user.ObjectId : null, level);
					callback(true);
				});
			});
		});
	}

	private void InvalidatePublishedLists(string userId, ParseObject level)
	{
		SaveLoadManager save = AbstractSingleton<SaveLoadManager>.Instance;
		if (userId != null)
		{
			SObject data = new SObject();
			data.AddString("user", userId);
			save.InvalidateLevelList(new LevelListID(LevelType.OnlineSelf, data));
		}
		save.InvalidateLevelList(new LevelListID(LevelType.OnlineLatest));
		string competition;
		if (level.TryGetValue("Competition", out competition))
		{
			SObject data = new SObject();
			data.AddString("competition", competition);
			save.InvalidateLevelList(new LevelListID(LevelType.OnlineLatest, data));
		}

		lock (_users)
		{
			if (userId != null)
			{
				_users.Remove(userId);
			}
		}
	}

	// ------------------------------------------------------------------------------------------
	// Admin

	/// <summary>
	/// Queues a puzzle as the daily challenge after the last day planned.
	/// </summary>
	public void AdminAddToDailyChallengeLevel(string guid, Action<bool> callback)
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("puzzle", guid);
		parameters.Add("adminPassword", AdminSettings.AdminPassword);

		ParseCloud.CallFunctionAsync<int>("addToDailyChallenge", parameters).ContinueWith(t =>
		{
			bool ok = !t.IsFaulted && !t.IsCanceled;
			if (!ok)
			{
				HandleParseFaultedTask(t, false);
			}

			RunOnMainThread(() =>
			{
				if (ok)
				{
					AbstractSingleton<SaveLoadManager>.Instance.InvalidateLevelList(new LevelListID(LevelType.AdminDailyChallenge));
				}
				if (callback != null)
				{
					callback(ok);
				}
			});
		});
	}

	// ------------------------------------------------------------------------------------------
	// Accounts

	/// <summary>
	/// The listener hears, once, whether the next account popup ended logged in.
	/// </summary>
	public void AddLoginCallbackListener(Action<bool> listener)
	{
		if (listener == null)
		{
			return;
		}
		lock (_loginListeners)
		{
			_loginListeners.Add(listener);
		}
	}

	private void FireLoginComplete(bool success)
	{
		List<Action<bool>> listeners;
		lock (_loginListeners)
		{
			listeners = new List<Action<bool>>(_loginListeners);
			_loginListeners.Clear();
		}
		foreach (Action<bool> listener in listeners)
		{
			listener(success);
		}
	}

	/// <summary>
	/// Register, log in or cancel; the callback hears whether the player ended logged in.
	/// </summary>
	public void ShowRegisterLoginPopup(Action<bool> callback)
	{
		RunOnMainThread(() =>
		{
			SObject data = new SObject();
			data.Add<Action<int>>("callback", index =>
			{
				if (index == 0)
				{
					AddLoginCallbackListener(callback);
					ShowSignup(null, null, null);
				}
				else if (index == 1)
				{
					AddLoginCallbackListener(callback);
					ShowLogin(null, null, null);
				}
				else if (callback != null)
				{
					callback(false);
				}
			});
			SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("KamiPopupRegisterLogin", data));
		});
	}

	/// <summary>
	/// Lets the player give the generated account a name and password of their own (or sign up,
	/// without an account).
	/// </summary>
	public void ShowRegisterTempAccountPopup(Action<bool> callback)
	{
		RunOnMainThread(() =>
		{
			AddLoginCallbackListener(callback);
			ParseUser user = ParseUser.CurrentUser;
			if (user != null)
			{
				ShowAccountPopup(true, user.Username, null, null, null, false);
			}
			else
			{
				ShowSignup(null, null, null);
			}
		});
	}

	/// <summary>
	/// The log-in popup, filled with what is given; a failed log-in shows it again with the error.
	/// </summary>
	public void ShowLogin(string username, string password, string error)
	{
		RunOnMainThread(() =>
		{
			SObject data = new SObject();
			if (username != null)
			{
				data.AddString("username", username);
			}
			if (password != null)
			{
				data.AddString("password", password);
			}
			if (error != null)
			{
				data.AddString("error", error);
			}
			data.Add<Action<int, string, string>>("callback", (result, name, pass) =>
			{
				if (result != 1)
				{
					FireLoginComplete(false);
					return;
				}

				ParseUser.LogInAsync(name, pass).ContinueWith(t =>
				{
					bool failed = t.IsFaulted || t.IsCanceled;
					if (failed)
					{
						HandleParseFaultedTask(t, false);
					}
					RunOnMainThread(() =>
					{
						if (failed)
						{
							ShowLogin(name, null, ScriptLocalization.Get("_AC_LOGINFAILED"));
						}
						else
						{
							AccountReady();
						}
					});
				});
			});
			SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("KamiPopupLogin", data));
		});
	}

	/// <summary>
	/// The sign-up popup for a new account. With setOldId the new account records the id of the
	/// account the player lost; forced shows the message as the title and offers no cancel,
	/// otherwise the message shows as an error.
	/// </summary>
	public void ShowSignup(string username, string password, string message, bool setOldId = false, bool forced = false)
	{
		ShowAccountPopup(false, username, password, forced ? message : null, forced ? null : message, setOldId);
	}

	/// <summary>
	/// As ShowSignup, but the name and password go to the account now logged in (a temporary one).
	/// </summary>
	public void ShowTempAccountPopup(string username, string password, string message, bool setOldId = false, bool forced = false)
	{
		ShowAccountPopup(true, username, password, forced ? message : null, forced ? null : message, setOldId);
	}

	private void ShowAccountPopup(bool registerCurrent, string username, string password, string title, string error, bool setOldId)
	{
		RunOnMainThread(() =>
		{
			SObject data = new SObject();
			if (username != null)
			{
				data.AddString("username", username);
			}
			if (password != null)
			{
				data.AddString("password", password);
			}
			if (title != null)
			{
				data.AddString("title", title);
			}
			if (error != null)
			{
				data.AddString("error", error);
			}
			if (setOldId)
			{
				data.AddBool("oldId", true);
			}
			data.Add<Action<int, string, string, bool>>("callback", (result, name, pass, oldId) =>
			{
				if (result != 1)
				{
					FireLoginComplete(false);
					return;
				}

				CreateAccount(registerCurrent, name, pass, oldId, failure =>
					ShowAccountPopup(registerCurrent, name, null, title, failure, setOldId));
			});
			SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("KamiCreateAccountPopup", data));
		});
	}

	/// <summary>
	/// Signs up a new account, or renames and sets the password of the one logged in. The
	/// logged-in user changes only once the server has taken the change.
	/// </summary>
	private void CreateAccount(bool registerCurrent, string username, string password, bool setOldId, Action<string> onFailure)
	{
		ParseUser current = ParseUser.CurrentUser;
		string oldId = AbstractSingleton<SaveLoadManager>.Instance.GetOldUserId();
		Task task;

		if (registerCurrent && current != null)
		{
			ParseUser changes = (ParseUser)ParseObject.CreateWithoutData(current.ClassName, current.ObjectId);
			changes.Username = username;
			changes.Password = password;
			if (setOldId)
			{
				changes["oldid"] = oldId;
			}
			task = changes.SaveAsync();
		}
		else
		{
			ParseUser user = new ParseUser();
			user.Username = username;
			user.Password = password;
			if (setOldId)
			{
				user["oldid"] = oldId;
			}
			task = user.SignUpAsync();
		}

		task.ContinueWith(t =>
		{
			bool failed = t.IsFaulted || t.IsCanceled;
			string failure = null;
			if (failed)
			{
				HandleParseFaultedTask(t, false);
				ParseException pe = t.Exception == null ? null : t.Exception.Flatten().InnerExceptions.OfType<ParseException>().FirstOrDefault();
				failure = pe != null && pe.Code == ParseException.ErrorCode.UsernameTaken
					? ScriptLocalization.Get("_AC_SIGNUPNAMETAKEN")
					: ScriptLocalization.Get("_POPM_NOCONNECTION");
			}
			RunOnMainThread(() =>
			{
				if (failed)
				{
					onFailure(failure);
				}
				else
				{
					AccountReady();
				}
			});
		});
	}

	/// <summary>
	/// The player now has an account of their own.
	/// </summary>
	private void AccountReady()
	{
		AbstractSingleton<SaveLoadManager>.Instance.SetRegisteredAccount(true);
		lock (_users)
		{
			_users.Clear();
		}
		SetMyStats();
		UpdateMyFavourites();
		FireLoginComplete(true);
	}

	/// <summary>
	/// Calls back with true once someone is logged in, signing up a temporary account with a
	/// generated name when nobody is.
	/// </summary>
	private void EnsureUser(Action<bool> done)
	{
		RunOnMainThread(() =>
		{
			if (ParseUser.CurrentUser != null)
			{
				done(true);
				return;
			}
			CreateTempAccount(0, done);
		});
	}

	private void CreateTempAccount(int attempt, Action<bool> done)
	{
		string password = NewTempPassword();
		ParseUser user = new ParseUser();
		user.Username = GenerateUsername(attempt);
		user.Password = password;

		user.SignUpAsync().ContinueWith(t =>
		{
			bool failed = t.IsFaulted || t.IsCanceled;
			bool taken = failed && t.Exception.Flatten().InnerExceptions.OfType<ParseException>().Any(e => e.Code == ParseException.ErrorCode.UsernameTaken);
			if (failed && !(taken && attempt + 1 < MAX_TEMP_NAME_TRIES))
			{
				HandleParseFaultedTask(t);
			}
			RunOnMainThread(() =>
			{
				if (taken && attempt + 1 < MAX_TEMP_NAME_TRIES)
				{
					CreateTempAccount(attempt + 1, done);
					return;
				}
				if (!failed)
				{
					SaveLoadManager save = AbstractSingleton<SaveLoadManager>.Instance;
					save.SetTempPassword(password);
					save.SetRegisteredAccount(false);
					SetMyStats();
				}
				done(!failed);
			});
		});
	}

	/// <summary>
	/// A generated name that fits the name length and holds no bad word; after a clash a number
	/// is added.
	/// </summary>
	private static string GenerateUsername(int attempt)
	{
		UsernameGenerator generator = new UsernameGenerator();
		string name = null;
		for (int i = 0; i < 50; i++)
		{
			name = generator.GenerateUsername();
			if (attempt > 0)
			{
				name += UnityEngine.Random.Range(10, 1000);
			}
			if (name.Length <= MainConfig.MAX_USERNAME_LENGTH && !BWFManager.Contains(name, ManagerMask.BadWord))
			{
				return name;
			}
		}
		return name.Substring(0, MainConfig.MAX_USERNAME_LENGTH);
	}

	private static string NewTempPassword()
	{
		const string chars = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";
		char[] password = new char[16];
		for (int i = 0; i < password.Length; i++)
		{
			password[i] = chars[UnityEngine.Random.Range(0, chars.Length)];
		}
		return new string(password);
	}

	// ------------------------------------------------------------------------------------------

	/// <summary>
	/// Runs at once on the main thread, else in the next Update.
	/// </summary>
	private void RunOnMainThread(Action action)
	{
		if (Thread.CurrentThread == _mainThread)
		{
			action();
		}
		else
		{
			_mainThreadActions.Enqueue(action);
		}
	}
}
