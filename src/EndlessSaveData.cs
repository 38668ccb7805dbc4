/*
 * Stores endless-mode progress in PlayerPrefs: the id of the puzzle in play, a capped list of
 * completed ids, a running completion count that serves as the streak, and the highest streak.
 * SetActivePuzzle only queues an id, and a later Update call writes it. SetCompleted raises the
 * count, lifts the highest streak to it, appends the id and saves. HasActivePuzzle treats a stored
 * id that is already completed as no active puzzle and overwrites it.
 */
using UnityEngine;
using System.Collections.Generic;

public class EndlessSaveData
{
    private List<string> _completedPuzzles;
    
    private bool _waitingToSetActivePuzzle;
    private string _activePuzzleIdToSet;

    public EndlessSaveData()
    {
        
    }
        
    // true if did not complete last time
    public bool HasActivePuzzle()
    {
        if(!PlayerPrefs.HasKey(SaveKeys.ENDLESS_CURRENT_ID))
        {
            return false;
        }

        var id = PlayerPrefs.GetString(SaveKeys.ENDLESS_CURRENT_ID);
        if(string.IsNullOrEmpty(id))
        {
            return false;
        }
        
        if(HasCompleted(id))
        {
            // Overwrites the stale id so later checks stop at the empty-string test, but does not
            // call PlayerPrefs.Save.
            PlayerPrefs.SetString(SaveKeys.ENDLESS_CURRENT_ID, null);
            return false;
        }

        return true;
    }

    public void Update()
    {
        if(_waitingToSetActivePuzzle)
        {
            // Writes the queued id without calling PlayerPrefs.Save.
            PlayerPrefs.SetString(SaveKeys.ENDLESS_CURRENT_ID, _activePuzzleIdToSet);
            _waitingToSetActivePuzzle = false;
            _activePuzzleIdToSet = null;
        }
    }

    public void SetActivePuzzle(string id)
    {
        // delayed beyond saveMap
        _activePuzzleIdToSet = id;
        _waitingToSetActivePuzzle = true;
    }

    public string GetActivePuzzleId()
    {
        if (!HasActivePuzzle())
        {
            return null;
        }
        return PlayerPrefs.GetString(SaveKeys.ENDLESS_CURRENT_ID);
    }

    public bool HasCompleted(string id)
    {
        var completedPuzzles = GetCompletedPuzzles();
        return completedPuzzles.Contains(id);
    }

    public List<string> GetCompletedPuzzles()
    {
        // complete = []
        if(_completedPuzzles == null)
        {
            var completedArray = PlayerPrefsX.GetStringArray(SaveKeys.ENDLESS_COMPLETE);
            // Read from PlayerPrefs once; SetCompleted adds to this same list, so the in-memory
            // copy stays current. A null array gives an empty list.
            _completedPuzzles = (completedArray == null) ? new List<string>() : new List<string>(completedArray);
        }
        return _completedPuzzles;
    }

    // complete.append(puzzle_id)
    public void SetCompleted(string id)
    {
        var complete = GetCompletedPuzzles();
        if(!complete.Contains(id))
        {
            // This is the count before the new completion, so 0, 9 and 99 mark the 1st, 10th and
            // 100th. ResetStreak sets the count back to zero, so these events can fire again.
            var completeCount = GetNumComplete();

            if(completeCount == 0)
            {
                AbstractSingleton<AnalyticsManager>.Instance.SendEvent("Endless_Complete_FIRST", null, false);
            }
            if(completeCount == 9)
            {
                AbstractSingleton<AnalyticsManager>.Instance.SendEvent("Endless_Complete_TEN", null, false);
            }
            if(completeCount == 99)
            {
                AbstractSingleton<AnalyticsManager>.Instance.SendEvent("Endless_Complete_ONEHUNDRED", null, false);
            }

            // Must be written before SetHighestStreak, which reads it back. With a stored highest
            // of 5 and a count of 5, the count becomes 6 and the highest becomes 6.
            PlayerPrefs.SetInt(SaveKeys.ENDLESS_COMPLETE_COUNT, completeCount + 1);

            SetHighestStreak();

            // Record complete
            complete.Add(id);
            // The oldest ids are dropped from the front, keeping at most 1000; a dropped id no
            // longer counts as completed in HasCompleted.
            while(complete.Count > 1000)
            {
                // remove old puzzles
                complete.RemoveAt(0);
            }
            PlayerPrefsX.SetStringArray(SaveKeys.ENDLESS_COMPLETE, complete.ToArray());
            PlayerPrefs.Save();
        }
    }

    // len(complete)
    public int GetNumComplete()
    {
        // This is the stored counter, not the list length; the two differ after ResetStreak or
        // trimming.
        if(PlayerPrefs.HasKey(SaveKeys.ENDLESS_COMPLETE_COUNT))
        {
            return PlayerPrefs.GetInt(SaveKeys.ENDLESS_COMPLETE_COUNT);
        }

        return 0;
    }

    public int GetHighestStreak()
    {
        if (PlayerPrefs.HasKey(SaveKeys.HIGHEST_STREAK_KEY))
        {
            return PlayerPrefs.GetInt(SaveKeys.HIGHEST_STREAK_KEY);
        }

        // If we haven't yet got a highest streak saved and a user has already hit a streak
        // we can just use the number complete as their highest streak (ditto next time this is called)
        return GetNumComplete();
    }

    private void SetHighestStreak()
    {
        var highestStreak = 0;

        if(PlayerPrefs.HasKey(SaveKeys.HIGHEST_STREAK_KEY))
        {
            highestStreak = PlayerPrefs.GetInt(SaveKeys.HIGHEST_STREAK_KEY);
        }

        var currentNumCompelte = GetNumComplete();

        // Only ever raises the stored highest streak.
        if(currentNumCompelte > highestStreak)
        {
            PlayerPrefs.SetInt(SaveKeys.HIGHEST_STREAK_KEY, GetNumComplete());
        }
    }

    public void ResetStreak()
    {
        // Leaves the completed list and the highest streak as they are.
        PlayerPrefs.SetInt(SaveKeys.ENDLESS_COMPLETE_COUNT, 0);
        PlayerPrefs.Save();
    }
}
