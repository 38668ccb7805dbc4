/*
 * Records a best move count for each puzzle GUID and turns it into a badge from 0 to 3. On iPhone
 * it uses PlayerPrefs keys; on other platforms it uses puzzle entries in the shared save-game
 * state.
 */
using UnityEngine;
using System;
using I2.Loc;

public class ScoreSaveData {
	/// <summary>
	/// Held only in memory and never saved.
	/// </summary>
	bool allUnlocked = false;

	public ScoreSaveData() {
	}

	public void UnlockAllLevels() {
		allUnlocked = true;
	}

	public bool AllLevelsUnlocked() {
		return allUnlocked;
	}

	public void SetScoreFor(string guid, int score, bool forDaily=false) {
		// A "d_" prefix marks a daily: the rest of the GUID is saved with forDaily set. Off iPhone
		// that ends the call, but on iPhone execution goes on and the prefixed key is written too.
		if (guid.IndexOf ("d_") == 0) {
			SetScoreFor (guid.Substring (2), score, true);
			if (Application.platform != RuntimePlatform.IPhonePlayer) {
				return;
			}
		}

		if (Application.platform != RuntimePlatform.IPhonePlayer) {
			KamiSaving.PlayedPuzzleState state = SaveGame.BaseSaveGameManager<KamiSaving.KamiSaveState>.State ().AddPuzzle (guid);
			state.complete.Set (score);
			if (forDaily) {
				state.completeAsDaily.Set (score);
			}
			return;
		}

		// Written only when the key is absent or the stored value is larger.
		if (!PlayerPrefs.HasKey(SaveKeys.PROGRESS_STRING_PREFIX + guid) || PlayerPrefs.GetInt(SaveKeys.PROGRESS_STRING_PREFIX + guid) > score) {
			PlayerPrefs.SetInt(SaveKeys.PROGRESS_STRING_PREFIX + guid, score);
			PlayerPrefs.Save();
		}
	}

	public int BestScoreFor(string guid) {
		// Returns -1 when nothing is stored. Off iPhone, a stored value above 1000 also reads as
		// -1.
		if (Application.platform != RuntimePlatform.IPhonePlayer) {
			KamiSaving.PlayedPuzzleState state = SaveGame.BaseSaveGameManager<KamiSaving.KamiSaveState>.State ().GetPuzzle(guid);
			if (state == null) {
				return -1;
			} else {
				int m = state.complete.Get ();
				if (m > 1000) {
					return -1;
				} else {
					return m;
				}
			}
		}

		if (PlayerPrefs.HasKey(SaveKeys.PROGRESS_STRING_PREFIX + guid)) {
			return PlayerPrefs.GetInt(SaveKeys.PROGRESS_STRING_PREFIX + guid);
		}
        
		return -1;
	}

	public int ScoreBadgeForGUID(string guid, int moveTarget) {
		int taken = BestScoreFor(guid);
		return ScoreBadgeForCount(taken, moveTarget);
	}

	/// <summary>
	/// Example with a target of 5: 5 or fewer moves gives 3, 6 gives 2, 8 gives 1, and -1 (no
	/// score) gives 0.
	/// </summary>
	public int ScoreBadgeForCount(int taken, int moveTarget) {
		if (taken <= 0) return 0; // Not complete yet
		int move_diff = taken - moveTarget;
		if (move_diff <= 0) return 3; // Perfect score
		if (move_diff == 1) return 2; // Great score
		return 1; // Complete, but not great
	}

}
