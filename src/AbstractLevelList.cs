/*
 * Keeps loaded level entries in two caches, one by list index and one by GUID, and builds missing
 * entries on demand through the subclass factory _CreateLevelInfo. GetLevels asks GetLevel for
 * each index in a window, and GetLevel answers from the index cache or creates and caches a new
 * entry. Invalidate empties both caches, and the constructor calls it so the dictionaries exist
 * before any lookup. Subclasses report a new level count through LevelCountUpdated, which raises
 * EventLevelCountUpdated tagged with ListID.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

abstract public class AbstractLevelList {
    
    public delegate void LevelListEvent(int levelCount, LevelListID levelID);
	public enum LevelListSort {
		Alphabetical,
		NewestFirst
	}

    public LevelListID ListID;
    public event LevelListEvent EventLevelCountUpdated;
    protected Dictionary<string, LevelInfo> _levelsByGUID;
    protected Dictionary<int, LevelInfo> _levelsByIndex;
    
    protected enum LevelListStatus {
        Waiting,
        Loading,
        Failed
    }

    public AbstractLevelList() {
        Invalidate();
    }

    public virtual void Invalidate() {
        _levelsByGUID = new Dictionary<string, LevelInfo>();
        _levelsByIndex = new Dictionary<int, LevelInfo>();
    }

    /// <summary>
    /// Scans only the index cache and compares with ==, so a level that has not been loaded through
    /// GetLevel yet gives -1.
    /// </summary>
    public int GetLevelIndex(LevelInfo level) {
        foreach (KeyValuePair<int, LevelInfo> pair in _levelsByIndex) {
            if (pair.Value == level) {
                return pair.Key;
            }
        }

        return -1;
    }

    public virtual LevelInfo[] GetLevels(int startIndex, int count, MonoBehaviour manager, LevelType type, Action failedCallback = null) {
        LevelInfo[] returnSet = new LevelInfo[count];
        int index = -1;

        // The index starts at -1 and is pre-incremented, so slots 0 to count-1 are filled. With
        // startIndex -2 and count 4, i runs -2, -1, 0, 1: two blank slots, then GetLevel(0) and
        // GetLevel(1).
        while (++index < count) {
            int i = startIndex + index;
            
            if (i < 0) {
                LevelInfo blank = LevelInfo.EmptyWorkshop();
                blank.BlankLevel = true;
                blank.Type = type;
                returnSet[index] = blank;
            } else {
                returnSet[index] = GetLevel(i, manager, failedCallback);
            }
        }
        
        return returnSet;
    }

    public LevelInfo GetLevel(int index, MonoBehaviour manager, Action failedCallback = null) {
        // A cached null is treated like a missing key and goes back to the factory.
        if (_levelsByIndex.ContainsKey(index)) {
            LevelInfo li = _levelsByIndex[index];
            
            if (li != null) {
                return li;
            }
        }

        LevelInfo loadedLevel = _CreateLevelInfo(index, manager, failedCallback);
        
        // A null result is not cached, so the next call for this index tries the factory again. A
        // level with a null GUID goes only into the index cache.
        if (loadedLevel != null) {
            _levelsByIndex[index] = loadedLevel;

            if (loadedLevel.GUID != null)
            {
                _levelsByGUID[loadedLevel.GUID] = loadedLevel;
            }
        }
        
        return loadedLevel;
    }
    
    public abstract int GetTotal();

    protected void TriggerOnCompleteRefresh() {
    }
    
    abstract protected LevelInfo _CreateLevelInfo(int index, MonoBehaviour manager, Action failedCallback = null);
    
    protected virtual void LevelCountUpdated(int count) {
        if (EventLevelCountUpdated != null) {
            EventLevelCountUpdated(count, ListID);
        }
    }

    public virtual void SaveLevelMoved(LevelInfo info, int index, bool forward) { }

    public virtual void SaveLevelDuplicated(int originalIndex) { }

    public virtual void SetLevelTimePosition(int index, DateTime time) { }

    public abstract DateTime GetLevelTimePosition(int index);
}
