/*
 * Resets a demo kiosk after a period of no input, when CodeManager reports demo resetting. Update
 * counts idle time once the first input has been seen. At 60 seconds it queues a continue popup,
 * and at 80 seconds it starts a reset coroutine. The reset clears PlayerPrefs and the tutorial and
 * deletes user puzzle files. It then either returns to the main menu or loads the AR loading
 * scene, closing any open level first.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using LandeTor;
using I2.Loc;
using System.IO;
using Vuforia;
using KamiScripting;

public class KioskManager : SingletonBehaviour<KioskManager>
{
	const float SECONDS_RESET_WARNING = 60.0f;
	/// <summary>
	/// 60 + 20 = 80 seconds of idleness before the reset.
	/// </summary>
	const float SECONDS_RESET_DO = SECONDS_RESET_WARNING + 20.0f;

	float _timeSpentWithoutTouch = 0.0f;
	bool _timing = false;
	bool _didStartMoving = false;
	bool _didPopup = false;
	Vector3 _lastMousePos = Vector3.zero;
	OverlayInfo _overlay;

	public void StartTimer()
	{
		// Timing is enabled only in demo-resetting mode. Saved preferences are wiped at that point
		// so each session starts fresh.
		_timing = CodeManager.Instance.CodeDemoResetting();
		if(_timing == true)
		{
			PlayerPrefs.DeleteAll();
		}
	}

	void OnApplicationFocus(bool hasFocus)
	{
		// Losing focus in demo mode resets at once, without waiting for the idle timer.
		if(hasFocus == false && CodeManager.Instance.CodeDemoResetting() == true)
		{
			PlayerPrefs.DeleteAll();
			StartCoroutine(DoReset());
		}
	}

	public void Update()
	{
		if(_timing == true)
		{
			// A pointer move whose squared distance exceeds 2 (more than about 1.41 units), or any
			// touch, counts as activity.
			if(Vector3.SqrMagnitude(_lastMousePos - Input.mousePosition) > 2.0f || Input.touches.Length > 0)
			{
				ResetTimer();
			}
			else if(_didStartMoving == true)
			{
				_timeSpentWithoutTouch += Time.deltaTime;
				if(_timeSpentWithoutTouch > SECONDS_RESET_DO)
				{
					if(CodeManager.Instance.CodeDemoResetToAR() == false)
					{
						// The coroutine runs ResetTimer before its first yield, which zeroes the
						// idle time at once, so only one reset starts.
						StartCoroutine(DoReset());
					}
					else
					{
						StartCoroutine(DoResetToAR());
					}
				}
				else if(_didPopup == false && _timeSpentWithoutTouch > SECONDS_RESET_WARNING)
				{
					_didPopup = true;
					if(_overlay != null)
					{
						SingletonPrefab<OverlayManager>.Instance.CancelOverlay(_overlay);
					}
					SingletonPrefab<OverlayManager>.Instance.CloseDismissable();
					_overlay = new OverlayInfo(ScriptLocalization.Get("_DEMO_CONTINUE"), ScriptLocalization.Get("_DEMO_TIMEOUT"), new string[]{ ScriptLocalization.Get("_POPB_CONTINUE") }, null);
					SingletonPrefab<OverlayManager>.Instance.QueueOverlay(_overlay);
				}
			}
		}
	}

	void ResetTimer()
	{
		_didStartMoving = true;
		_lastMousePos = Input.mousePosition;
		_timeSpentWithoutTouch = 0.0f;
		_didPopup = false;
		if(_overlay != null)
		{
			SingletonPrefab<OverlayManager>.Instance.CancelOverlay(_overlay);
			_overlay = null;
		}
	}

	IEnumerator DoReset()
	{
		PlayerPrefs.DeleteAll();
		ResetTimer();
		// ResetTimer sets the moving flag to true, so the flag is cleared afterward. This stops
		// idle counting until the next visitor gives input.
		_didStartMoving = false;
		KillTutorial();
		string sceneName = SceneManager.GetActiveScene().name;
		// In the AR loading and unloading scenes only the puzzle files are removed, and no screen
		// change happens.
		if(sceneName == "KamiAR_Loading" || sceneName == "KamiAR_Unloading")
		{
			DeleteAllUserPuzzles();
			yield break;
		}
		if(sceneName == "KamiAR")
		{
			ARPuzzleManager manager = FindObjectOfType<ARPuzzleManager>();
			if(manager != null)
			{
				SceneManager.LoadScene("KamiAR_Unloading", LoadSceneMode.Single);
				DeleteAllUserPuzzles();
				yield break;
			}
		}
		AbstractLevelSelectScreen screen = FindObjectOfType<AbstractLevelSelectScreen>();
		if(screen != null)
		{
			if(screen.IsLevelUp == true)
			{
				screen.CloseLevel(false);
			}
			// The menu request waits, frame by frame, until any open level has finished closing.
			while(screen.IsLevelUp == true)
			{
				yield return new WaitForEndOfFrame();
			}
		}
		DailyChallengeScreen daily = FindObjectOfType<DailyChallengeScreen>();
		if(daily != null)
		{
			if(daily.IsLevelUp == true)
			{
				daily.CloseLevel(false);
			}
			while(daily.IsLevelUp == true)
			{
				yield return new WaitForEndOfFrame();
			}
		}
		SObject data = new SObject();
		data.AddInt("startPage", 0);
		KillTutorial();
		AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(MainMenuHorizontalScreen), TransitionType.SlideFromTop, data, null, null);
		DeleteAllUserPuzzles();
	}

	IEnumerator DoResetToAR()
	{
		PlayerPrefs.DeleteAll();
		ResetTimer();
		_didStartMoving = false;
		KillTutorial();
		string sceneName = SceneManager.GetActiveScene().name;
		// In any AR scene the reset deletes puzzles and stays put. Other scenes close open levels
		// and then load the AR loading scene.
		if(sceneName == "KamiAR_Unloading")
		{
			DeleteAllUserPuzzles();
			yield break;
		}
		if(sceneName == "KamiAR" || sceneName == "KamiAR_Loading")
		{
			DeleteAllUserPuzzles();
			yield break;
		}
		AbstractLevelSelectScreen screen = FindObjectOfType<AbstractLevelSelectScreen>();
		if(screen != null)
		{
			if(screen.IsLevelUp == true)
			{
				screen.CloseLevel(false);
			}
			while(screen.IsLevelUp == true)
			{
				yield return new WaitForEndOfFrame();
			}
		}
		DailyChallengeScreen daily = FindObjectOfType<DailyChallengeScreen>();
		if(daily != null)
		{
			if(daily.IsLevelUp == true)
			{
				daily.CloseLevel(false);
			}
			while(daily.IsLevelUp == true)
			{
				yield return new WaitForEndOfFrame();
			}
		}
		SceneManager.LoadScene("KamiAR_Loading", LoadSceneMode.Single);
		yield return new WaitForSeconds(1.0f);
	}

	void DeleteAllUserPuzzles()
	{
		string contentDirectory = Application.persistentDataPath + SaveLoadManager.USER_LEVELS_SAVE_PATH;
		string[] files = Directory.GetFiles(contentDirectory);
		for(int i = 0, iMax = files.Length; i < iMax; ++i)
		{
			string fileName = files[i];
			// The match is a substring test on the full path, so any file whose path contains
			// ".puz" is deleted.
			if(fileName.Contains(".puz"))
			{
				File.Delete(fileName);
			}
		}
		AbstractLevelList list = AbstractSingleton<SaveLoadManager>.Instance.GetLevelList(new LevelListID(LevelType.LocalWorkshop));
		if(list != null)
		{
			// The workshop list is invalidated so it no longer reflects the deleted files.
			list.Invalidate();
		}
	}

	void KillTutorial()
	{
		AbstractSingleton<Tutorial>.KillAndReset();
	}
}
