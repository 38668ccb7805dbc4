/*
 * Recovers a player's account after an invalid session, once SetReadyToHandleSession has been
 * called. It takes the previous username and id, preferring a still-signed-in Parse user over the
 * saved values, and stores them. It then logs out and runs a chain of Parse steps. First it
 * searches by objectId; if that user exists, it logs back in with the saved temp password.
 * Otherwise it looks for a user whose oldid matches; if one is found it logs into that account and
 * shows the change-password popup, and if not it shows the signup popup. The popup paths register
 * LoginCallback, which ends recovery through the stored completion callback.
 */
using UnityEngine;
using I2.Loc;

using System;
using System.Linq;
using System.Threading.Tasks;

using DG.Tweening;
using Parse;

public class SessionHandler : MonoBehaviour 
{
    bool _checking = false;
    /// <summary>
    /// Until SetReadyToHandleSession sets this, HandleInvalidSession returns at once and never
    /// invokes its callback.
    /// </summary>
    bool _readyToHandleSession = false;

    string _previousTempPassword;

    /// <summary>
    /// Completion for the current recovery; each HandleInvalidSession call that passes the gate
    /// replaces it.
    /// </summary>
    Action _completeCallback = null;

    public void SetReadyToHandleSession()
    {
        _readyToHandleSession = true;
    }

    public void HandleInvalidSession(Action completeCallback = null)
    {
        if(_readyToHandleSession == false) return;

        _completeCallback = completeCallback;

        // Captured before logout; LogBackIntoOldAccount uses it as the password for the old
        // account.
        _previousTempPassword = AbstractSingleton<SaveLoadManager>.Instance.GetTempPassword();

        string previousUser = AbstractSingleton<SaveLoadManager>.Instance.GetOldUsername();
        string previousID = AbstractSingleton<SaveLoadManager>.Instance.GetOldUserId();

        if(ParseUser.CurrentUser != null)
        {
            previousUser = ParseUser.CurrentUser.Username;
            previousID = ParseUser.CurrentUser.ObjectId;
        }

        Debug.Log("oldID " + previousID);

        // Nothing to recover: the callback runs synchronously and no Parse call is made.
        if(previousUser == null || previousUser.Length == 0)
        {
            if(completeCallback != null)
            {
                completeCallback();
            }

            return;
        }

        Debug.Log("USERNAME: " + previousUser);
        Debug.Log("USER ID: " + previousID);

        // Persisted before logout so the old identity is kept even if a later step fails.
        AbstractSingleton<SaveLoadManager>.Instance.SaveOldData(previousUser, previousID);

        // Logout is started but not awaited; the lookup below begins immediately after.
        ParseUser.LogOutAsync();

        CheckIfUserExists(previousUser, previousID);
    }

    void CheckIfUserExists(string oldname, string oldID)
    {
        // A fault counts as not found, so errors also lead to the temporary-account lookup rather
        // than a login attempt.
        var query = ParseUser.Query.WhereEqualTo("objectId", oldID);
        // This continuation is marshalled back to the main thread, so the whole recovery chain runs
        // on Unity's main thread.
        query.FindAsync().ContinueWith(t =>
        {
            bool userNotFound = false;

            if((t.IsFaulted || t.IsCanceled) && HandleParseFaultedTask(t))
            {
                userNotFound = true;
            }
            else
            {
                var result = t.Result;

                userNotFound = result.Count() == 0;
            }

            if(userNotFound)
            {
                CheckIfTempUserExists(oldname, oldID);
            }
            else
            {
                LogBackIntoOldAccount(oldname, oldID);
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    void LogBackIntoOldAccount(string oldname, string oldID)
    {
        Debug.Log("Found your old account " + oldname + "...");

        // A failed login opens the login screen prefilled with the old name, and LoginCallback
        // ends the recovery from there.
        ParseUser.LogInAsync(oldname, _previousTempPassword).ContinueWith(t =>
        {
            if((t.IsFaulted || t.IsCanceled) && HandleParseFaultedTask(t))
            {
                SingletonPrefab<OnlineManager>.Instance.AddLoginCallbackListener(LoginCallback);
                SingletonPrefab<OnlineManager>.Instance.ShowLogin(oldname, null, ScriptLocalization.Get("_RECOVER_LOGIN"));
            }
            else
            {
                LogInSuccess();
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    void LogInSuccess()
    {
        SingletonPrefab<OnlineManager>.Instance.SetMyStats();

        LoginCallback(true);
    }

    /// <summary>
    /// Only complete true marks the account as registered; the completion callback runs either way.
    /// </summary>
    void LoginCallback(bool complete)
    {
        if(complete)
        {
            AbstractSingleton<SaveLoadManager>.Instance.SetRegisteredAccount(true);
        }

        if(_completeCallback != null)
        {
            _completeCallback();
        }
    }

    void CheckIfTempUserExists(string oldname, string oldID)
    {
        Debug.Log("COULDN'T FIND USER " + oldname + " ON SERVER...");

        // Matches the oldid field, which links a temporary user to the lost id; faults and empty
        // results both fall through to the signup popup.
        var query = ParseUser.Query.WhereEqualTo("oldid", oldID);
        query.FindAsync().ContinueWith(t =>
        {
            if(t.IsFaulted == false && t.IsCanceled == false)
            {
                var result = t.Result;

                bool foundUser = result.Count() != 0;

                if(foundUser)
                {
                    // Only the first match is used.
                    var user = result.ElementAt(0);
                    LogInToTempAccount(user.Username, oldname, oldID);
                    return;
                }   
            }

            ShowCreateAccountPopup(oldname);
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    void LogInToTempAccount(string tempname, string oldname, string oldID)
    {
        // Temporary accounts are entered with the shared default temp password; success leads to
        // the change-password popup and failure to signup.
        ParseUser.LogInAsync(tempname, SaveKeys.DEFAULT_TEMP_PASSWORD).ContinueWith(t =>
        {
            if((t.IsFaulted || t.IsCanceled) && HandleParseFaultedTask(t))
            {
                ShowCreateAccountPopup(oldname);
            }
            else
            {
                ShowChangePasswordPopup(oldname);
            }

        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    void ShowCreateAccountPopup(string oldname)
    {
        SingletonPrefab<OnlineManager>.Instance.AddLoginCallbackListener(LoginCallback);
        SingletonPrefab<OnlineManager>.Instance.ShowSignup(oldname, null, ScriptLocalization.Get("_RECOVER_NEW_PASS"), true, true);
    }

    void ShowChangePasswordPopup(string oldname)
    {
        SingletonPrefab<OnlineManager>.Instance.AddLoginCallbackListener(LoginCallback);
        SingletonPrefab<OnlineManager>.Instance.ShowTempAccountPopup(oldname, null, ScriptLocalization.Get("_RECOVER_NEW_PASS"), true, true);
    }

    /// <summary>
    /// Expects a faulted task. The loop breaks after one pass, so only the first inner exception is
    /// logged, with its Parse code when it is a ParseException. It returns true if there was any
    /// inner exception.
    /// </summary>
    bool HandleParseFaultedTask(Task t)
    {
        bool show = false;

        foreach(Exception e in t.Exception.InnerExceptions)
        {
            Debug.LogError("PARSE - Message " + e.Message + " - Source " + e.Source + " - StackTrace " + e.StackTrace);

            show = true;

            if(e is ParseException)
            {
                ParseException pe = (ParseException)e;

                Debug.LogError("PARSE - Code " + pe.Code);
            }
            break;
        }

        return show;
    }
}
