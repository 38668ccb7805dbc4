/*
 * Looks up an online user in the OnlineManager cache and reports the user's name, stars, perfects
 * and rank through a one-shot callback. If the cached user is already loaded, the callback runs at
 * once. Otherwise a flag is set, and Update turns it into a coroutine that polls every frame until
 * the load finishes or fails. Each new request first cancels any pending wait, and formatting
 * trims long names before they reach the callback.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;

public class UserHelper : MonoBehaviour
{
	private OnlineUserCache _onlineUser;
	private Coroutine _onlineUserCoroutine;
	private bool _waitingForEnable;
	private bool _waitingForUserEnable;
	/// <summary>
	/// One-shot callbacks; each is cleared after it is invoked, so a request delivers its result at
	/// most once.
	/// </summary>
	private Action<string, string, string, RankEntry?> _callback;
	private Action<string> _nameCallback;

	/// <summary>
	/// Sets the visible fields to placeholders, then reports right away if the user is cached as
	/// loaded, or defers polling until Update runs.
	/// </summary>
	public void PopulateUserInfo(string userGuid, ref Text usernameText, ref TextMeshProUGUI userStarsText, ref TextMeshProUGUI userPerfectsText, ref RankDisplayButton userRank, Action<string, string, string, RankEntry?> callback)
	{
		_callback = callback;
		usernameText.text = I2.Loc.ScriptLocalization.Get("_DOWNLOADING");
		userStarsText.text = string.Empty;
		userPerfectsText.text = string.Empty;
		userRank.gameObject.SetActive(false);

		// Cancels any earlier wait so its result cannot arrive for this newer request.
		StopRoutine();

		_onlineUser = SingletonPrefab<OnlineManager>.Instance.GetOnlineUser(userGuid, false);

		if (_onlineUser != null)
		{
			if (_onlineUser.IsLoaded == OnlineUserCache.LoadState.Loaded)
			{
				UpdateOnlineUser();
			}
			else
			{
				// Run the coroutine when the object is visible!
				_waitingForEnable = true;
			}
		}
		else
		{
			// No cache entry: placeholders are reported at once.
			CallbackInfo("...", "?", "?", null);
		}
	}

	public void PopulateUsername(string userGuid, ref TextMeshProUGUI usernameText, Action<string> callback)
	{
		usernameText.text = I2.Loc.ScriptLocalization.Get("_DOWNLOADING");

		PopulateUsername(userGuid, callback);
	}

	public void PopulateUsername(string userGuid, ref Text usernameText, Action<string> callback)
	{
		usernameText.text = I2.Loc.ScriptLocalization.Get("_DOWNLOADING");

		PopulateUsername(userGuid, callback);
	}

	private void PopulateUsername(string userGuid, Action<string> callback)
	{
		_nameCallback = callback;

		StopRoutine();

		_onlineUser = SingletonPrefab<OnlineManager>.Instance.GetOnlineUser(userGuid, false);

		if (_onlineUser != null)
		{
			if (_onlineUser.IsLoaded == OnlineUserCache.LoadState.Loaded)
			{
				UpdateOnlineUsername();
			}
			else
			{
				// Run the coroutine when the object is visible!
				_waitingForUserEnable = true;
			}
		}
		else
		{
			CallbackUsername(" ");
		}
	}

	/// <summary>
	/// Coroutines start here rather than in the populate calls, so waiting begins only while the
	/// object is active.
	/// </summary>
	private void Update()
	{
		if (!gameObject.activeSelf)
		{
			return;
		}

		if (_waitingForEnable)
		{
			_onlineUserCoroutine = StartCoroutine(WaitForOnlineUser());
			_waitingForEnable = false;
		}
		else if (_waitingForUserEnable)
		{
			_onlineUserCoroutine = StartCoroutine(WaitForOnlineUser(false));
			_waitingForUserEnable = false;
		}
	}

	public OnlineUserCache GetValidUser()
	{
		if (_onlineUser == null || _onlineUser.IsLoaded != OnlineUserCache.LoadState.Loaded)
		{
			return null;
		}

		return _onlineUser;
	}

	private void StopRoutine()
	{
		_waitingForEnable = false;
		_waitingForUserEnable = false;

		if (_onlineUserCoroutine != null)
		{
			StopCoroutine(_onlineUserCoroutine);

			_onlineUserCoroutine = null;
		}
	}

	/// <summary>
	/// Polls each frame with no time limit until the user is Loaded or Failed, then reports through
	/// the full-info or name-only path.
	/// </summary>
	private System.Collections.IEnumerator WaitForOnlineUser(bool fullInfo = true)
	{
		while (true)
		{
			if ((_onlineUser.IsLoaded == OnlineUserCache.LoadState.Loaded) || (_onlineUser.IsLoaded == OnlineUserCache.LoadState.Failed))
			{
				if (fullInfo)
					UpdateOnlineUser();
				else
					UpdateOnlineUsername();

				yield break;
			}

			yield return new WaitForEndOfFrame();
		}
	}

	private void UpdateOnlineUser()
	{
		if (_onlineUser != null)
		{
			if (_onlineUser.IsLoaded == OnlineUserCache.LoadState.Failed)
			{
				CallbackInfo("?", string.Empty, string.Empty, null);
			}
			else if (_onlineUser.IsLoaded == OnlineUserCache.LoadState.Loaded)
			{
				CallbackInfo(_onlineUser.GetName(), NumberFormat.Format(_onlineUser.PublicPerfects), NumberFormat.Format(_onlineUser.NumStars), _onlineUser.Rank);
			}
			else
			{
				CallbackInfo("?", "?", "?", null);
			}
		}
	}

	private void UpdateOnlineUsername()
	{
		if (_onlineUser != null)
		{
			if (_onlineUser.IsLoaded == OnlineUserCache.LoadState.Loaded)
			{
				CallbackUsername(_onlineUser.GetName());
			}
			else
			{
				CallbackUsername(" ");
			}
		}
	}

	private void CallbackInfo(string username, string userPerfects, string userStars, RankEntry? rank)
	{
		username = FormatUsername(username);

		if (_callback != null)
			_callback(username, userPerfects, userStars, rank);

		_callback = null;
	}

	private void CallbackUsername(string username)
	{
		if (_nameCallback != null)
			_nameCallback(FormatUsername(username));

		_nameCallback = null;
	}

	/// <summary>
	/// Cuts names longer than MainConfig.MAX_USERNAME_LENGTH and appends "..."; with a limit of 10,
	/// a 14-character name becomes its first 10 characters plus "...".
	/// </summary>
	private string FormatUsername(string username)
	{
		if (username.Length > MainConfig.MAX_USERNAME_LENGTH)
		{
			username = username.Substring(0, MainConfig.MAX_USERNAME_LENGTH) + "...";
		}

		return username;
	}
}
