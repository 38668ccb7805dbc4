using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using LandeTor;
using Parse;
using Parse.Internal;

/// <summary>
/// This class lives entirely in PlayerPrefs, nothing saved in our game save file is relevant to it
/// </summary>
public class CodeManager : MonoBehaviour
{

	/// <summary>
	/// Store the competition name we're playing in
	/// </summary>
	public const string SAVE_COMP_NAME = "SvCmpNm";

	/// <summary>
	/// Some code survive sessions, this is a list of those codes
	/// </summary>
	public const string SAVE_PERMCODES = "SvPermCds";

	public static CodeManager Instance = null;

	private bool _modeShopKiosk = false;
	private bool _modeBroadcast = false;
	private bool _modeForceEditor = false;
	private bool _modeLevelsUnlocked = false;
	private bool _modeKiosk = false;
	private bool _modeKioskAR = false;
	private bool _modeAR = false;

	//Tracking full level load from time started scene
	//Used when we get the AR mode code and want to jump to the editor with AR navigation shown
	private bool _fullLoadDone = false;
	private bool _fullLoadToAR = false;

	//Competition
	private string _competitionName = null;
	private bool _loadingCompeition = false;
	private bool _shouldSaveCompetitionName = false;

	private string _competitionHomeName = null;
	private string _competitionTitleName = null;
	private string _competitionSubtitle = null;

	public CodeManager()
	{
		
	}

	private void Awake() 
	{
		//--- Singleton exists ok!
		if(Instance != null) {
			// A second copy removes itself, so flags and perm codes are loaded only once per run.
			Destroy(gameObject);
			return;
		}
		
		Instance = this;
		DontDestroyOnLoad(gameObject);

		//Load and set perm codes
		//--------
		string[] permCodes = PlayerPrefsX.GetStringArray(SAVE_PERMCODES);
		if(permCodes != null) {
			int num = permCodes.Length;
			for(int i = 0; i < num; i++) {
				// Replays saved codes without popups. The handlers call _AddPermCode again, which
				// does nothing for codes already stored.
				_ProcessCode(permCodes[i], false);
			}
		}
	}



	public void Start()
	{
		//Load any players prefs
		//No problem reading playerprefs at this point
		if(!_loadingCompeition) 
		{
			// Set before the lookup so the saved competition is requested only once per instance.
			_loadingCompeition = true;
			string lastComp = PlayerPrefs.GetString(SAVE_COMP_NAME);
			if(lastComp != null)
			{
				EnterCompetition(lastComp);
			}
		}
	}

	/// <summary>
	/// Called from LoadManager when editor is really ready
	/// </summary>
	public void FullLoadIsDone()
	{
		_fullLoadDone = true;
		if(_fullLoadToAR)
		{
			// Cleared before StartAR so each request jumps into AR only once.
			_fullLoadToAR = false;
			ARPuzzleManager.StartAR(true);
		}
	}

	/// <summary>
	/// Processes codes that arrived via URL scheme
	/// </summary>
	/// <param name="code">short code from url</param>
	public void URLCode(string code)
	{
		//URL codes mean we are a side loaded version usually
		//so we save this (but only if a good code)
		_ProcessCode(code, false);
	}



	/// <summary>
	/// Processes codes that are typed by the user
	/// </summary>
	/// <param name="code">Short code from user</param>
	public void TypedCode(string code)
	{
		_ProcessCode(code, true);
	}

	/// <summary>
	/// Session-only and never saved, so it resets on restart.
	/// </summary>
	public void DidOpenAR()
	{
		//User loaded AR in in their current session
		//This is used to show/hide admin UI
		_modeAR = true;
	}


	private void _AddPermCode(string code)
	{
		string[] permCodes = PlayerPrefsX.GetStringArray(SAVE_PERMCODES);
		if(permCodes != null)
		{
			int num = permCodes.Length;
			for(int i = 0; i < num; i++) {
				// Each code is stored once, matched exactly and case-sensitively.
				if(permCodes[i] == code)
				{
					return;
				}
			}
		}

		// Null means nothing has been saved yet, so start a fresh list.
		List<string> s = (permCodes == null ? new List<string>() : new List<string>(permCodes));
		s.Add(code);
		PlayerPrefsX.SetStringArray(SAVE_PERMCODES, s.ToArray());
	}

	private void _RemovePermCode(string code)
	{
		string[] permCodes = PlayerPrefsX.GetStringArray(SAVE_PERMCODES);
		if(permCodes != null)
		{
			List<string> s = new List<string>();
			int num = permCodes.Length;
			for(int i = 0; i < num; i++) {
				if(permCodes[i] != code)
				{
					s.Add(permCodes[i]);
				}
			}

			// When nothing is stored, nothing is written.
			PlayerPrefsX.SetStringArray(SAVE_PERMCODES, s.ToArray());
		}
	}

	private void _ProcessCode(string code, bool popups)
	{
		string codeLower = code.ToLower();

		// Order matters: the "admin" prefix is checked first, then a bare seven-digit gift code,
		// and only then the "?" forms. Matching uses the lowercased text, but handlers get the
		// original code, so the part after "?" keeps its case. Only competition codes are passed
		// on lowercased.
		if(codeLower.IndexOf("admin") == 0)
		{
			_ProcessAdmin(code);
		}
		else if(_IsGiftCode(code))
		{
			SingletonPrefab<OnlineManager>.Instance.RedeemGift(code);
		}
		else if(codeLower.IndexOf("gift?") == 0)
		{
			_ProcessGift(code);
			// Ads are turned off even when the gift code has no valid "?" part.
			AbstractSingleton<SaveLoadManager>.Instance.DisableAdsNow();
		}
		else if(codeLower.IndexOf("puzzle?") == 0)
		{
			_ProcessShare(code);
		}
		else if(codeLower == "broadcast")
		{
			//We want to toggle with the same code to make it silly easy for us to turn it on and off
			//but we need some feedback so we know it is already on or off when we type the code

			if(!_modeBroadcast)
			{
				_modeBroadcast = true;
				if(popups)
				{
					SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("Code accepted", "Broadcast mode toggled ON", new string[] { "OKAY" }, null));
				}
				_AddPermCode("broadcast");
			}
			else
			{
				_modeBroadcast = false;
				if(popups)
				{
					SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("Code accepted", "Broadcast mode toggled OFF", new string[] { "OKAY" }, null));
				}
				_RemovePermCode("broadcast");
			}

			AbstractSingleton<SaveLoadManager>.Instance.DisableAdsNow();
		}
		else if(codeLower == "edit")
		{
			_modeForceEditor = true;
			if(popups)
			{
				SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("Code accepted", "Builder unlocked", new string[] { "OKAY" }, null));
			}
			_AddPermCode("edit");
			AbstractSingleton<SaveLoadManager>.Instance.DisableAdsNow();
		}
		else if(codeLower == "builder")
		{
			_modeForceEditor = true;
			if(popups)
			{
				SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("Code accepted", "Builder unlocked", new string[] { "OKAY" }, null));
			}
			// Saves "edit" rather than "builder", so on the next launch the replay goes through
			// the "edit" branch with the same effect.
			_AddPermCode("edit");
			AbstractSingleton<SaveLoadManager>.Instance.DisableAdsNow();
		}
		else if(codeLower == "pleaseandthankyou")
		{
			_modeLevelsUnlocked = true;
			_modeForceEditor = true;
			if(popups)
			{
				SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("Code accepted", "Puzzles unlocked", new string[] { "OKAY" }, null));
			}
			_AddPermCode("pleaseandthankyou");
			AbstractSingleton<SaveLoadManager>.Instance.DisableAdsNow();
		}
		else if(codeLower == "kiosk") //No editor and no Restore IAP, no share, no menu, and IAPs are considered true
		{
			// Not saved as a perm code, so kiosk modes last only for this run.
			_modeKiosk = true;
			AbstractSingleton<SaveLoadManager>.Instance.DisableAdsNow();
		}
		else if(codeLower == "arkiosk") //Like kiosk above but at the end we jump into AR and ar nav with the restart button showing, so the shop keeper can restart the time and keep going.
		{
			//We should be loading at this point - we wont reset ourselves we will let our ARPuzzleManager.StartAR() navigate us.
			_modeKiosk = true;
			_modeKioskAR = true;
			// Consumed in FullLoadIsDone once the editor reports it is ready.
			_fullLoadToAR = true;
			AbstractSingleton<SaveLoadManager>.Instance.DisableAdsNow();
		}
		else if(codeLower.IndexOf("event?") == 0 || codeLower.IndexOf("comp?") == 0)
		{
			ProcessCompetition(codeLower);
		}
		else if(codeLower.IndexOf("localpuzzle?") == 0)
		{
			_ProcessLocalPuzzleCode(code);
		}
		else if(codeLower == "ar")
		{
			
			// If the editor has already finished loading, AR starts right away. Otherwise
			// FullLoadIsDone picks it up later.
			_fullLoadToAR = true;
			//We could already be at the editor screen or loading would still finish
			if(_fullLoadDone)
			{
				FullLoadIsDone();
			}
		}
		else if(codeLower == "fybertest")
		{
			Debug.Log("Fyber Test");
			FyberPlugin.IntegrationAnalyzer.ShowTestSuite();
		}
		else if(codeLower == "noadsplease")
		{
			//Only used from URL
			AbstractSingleton<SaveLoadManager>.Instance.DisableAdsNow();
		}
		else if(codeLower == "ads")
		{
			//From QR to GScan
			AbstractSingleton<SaveLoadManager>.Instance.EnableAdsNow();
		}
		else if(codeLower == "note")
		{
			LocalNotification.SendNotification(5, Mathf.RoundToInt(5 * 1000), "This is KAMI", "Hello, I am a testing notification", new Color32(0xff, 0x44, 0x44, 255), false, false, false, "app_icon");
		}
		else if(codeLower.IndexOf("ach?") == 0)
		{
			_ProcessGetAchievement(code);
		}
		
		// Runs for every code, matched or not, so the version text shows the current mode
		// suffixes.
		LandeTor.InfoMenu menu = GameObject.FindObjectOfType<LandeTor.InfoMenu>();
		if(menu != null)
		{
			menu.RefreshVersionText();
		}
	}

	public void ProcessCompetition(string code)
	{
		// Needs exactly one "?". For example, "comp?spring" joins "spring", while "comp?a?b" or a
		// code with no "?" does nothing.
		string[] codeParts = code.Split('?');
		if(codeParts != null && codeParts.Length == 2)
		{
			string compName = codeParts[1];
			EnterCompetition(compName);
		}
	}

	public void _ProcessGetAchievement(string code)
	{
		string[] codeParts = code.Split('?');
		if(codeParts != null && codeParts.Length == 2)
		{
			string codeType = codeParts[1];
			//Lookup achievement with this generic code
			AchievementM.AchievementInfoEntry info = AchievementList.GetAchievementWithName(codeType);
			if(info != null)
			{
				SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("Adding Ach", codeType, new string[] { "Okay" }, null));
				AbstractSingleton<AuthServicesManager>.Instance.AchievementManager.AchievementProgress( info, true, 100 );
			}
			else
			{
				SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("Ach not found", codeType, new string[] { "Okay" }, null));
			}
		}
	}

	/// <summary>
	/// True only for exactly seven ASCII digits. For example, "0123456" passes, but "012345" and
	/// "01234a6" do not.
	/// </summary>
	private bool _IsGiftCode(string code)
	{
		//7 digits
		if(code.Length != 7)
		{
			return false;
		}

		//Must be numbers only
		char[] allowedChars = new char[]{'0','1','2','3','4','5','6','7','8','9'};


		//Just a fast for loop through the string and look for allowed chars
		char[] characters = code.ToCharArray();
		for(int i = 0; i < 7; i++)
		{
			char c = characters[i];
			bool cok = false;
			for(int j = 0; j < 10; j++)
			{
				if(allowedChars[j] == c)
				{
					cok = true;
					break;
				}
			}
			if(!cok)
			{
				return false;
			}
			
		}
		
		return true;
	}

	private void _ProcessAdmin(string code)
	{
		string[] codeParts = code.Split('?');
		if(codeParts != null && codeParts.Length == 2)
		{
			string auth = codeParts[1];
			AdminSettings.SetIsAdmin(true, auth);
		}
	}

	private void _ProcessGift(string code)
	{
		string[] codeParts = code.Split('?');
		if(codeParts != null && codeParts.Length == 2)
		{
			string auth = codeParts[1];
			SingletonPrefab<OnlineManager>.Instance.RedeemGift(auth);
		}
	}

	private void _ProcessShare(string code)
	{
		string[] codeParts = code.Split('?');
		if(codeParts != null && codeParts.Length == 2)
		{
			string shareCode = codeParts[1];
			ShareLinkManager shareLinkManager = GameObject.FindObjectOfType<ShareLinkManager>();

			if(shareLinkManager != null) 
			{
				shareLinkManager.GotoShare(shareCode, ShareLinkManager.LinkType.Puzzle_Other);
			}
		}
	}

	private void _ProcessAR()
	{
	}

	private void _ProcessLocalPuzzleCode(string code)
	{
		string[] codeParts = code.Split('?');
		if(codeParts != null && codeParts.Length == 2)
		{
			SObject screenData = new SObject();
			screenData.AddString("storyCode", codeParts[1]);
			AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(LandeTor.StoryScreen), TransitionType.SlideFromBottom, screenData);
		}
	}

	public bool IsBroadcastMode()
	{
		return _modeBroadcast;
	}

	public void EnterCompetition(string competitionName)
	{
		//Turn comp off
		if(competitionName == "none")
		{
			// The name "none" leaves the competition. The null name is written out by the next
			// Update.
			_SetCompetitionEnded();
		}
		else
		{
			ParseQuery<ParseObject> stateQuery = new ParseQuery<ParseObject>("Competition");
			stateQuery = stateQuery.WhereEqualTo("Name", competitionName);
			
			
			// The continuation can run off Unity's main thread, so it only sets fields and raises
			// _shouldSaveCompetitionName. Update then writes PlayerPrefs and touches scene objects
			// on the main thread.
			stateQuery.FirstAsync().ContinueWith(t =>
			{
				// A failed, cancelled or empty query changes nothing, so any competition already
				// joined stays in force.
				if (t.IsFaulted || t.IsCanceled || t.Result == null)
				{
				}
				else
				{
					ParseObject competition = t.Result;
					bool active = competition.Get<bool>("Active");
					
					//Total lame. We basically replicate the values up to PlayerPrefs.
					//But I think we are better keeping this objet seperated from playerprefs
					//and its nice to know this a single, instant load time object setting
					//our main thing... one area of setting this value basically
					if(!active)
					{
						_SetCompetitionEnded();
					}
					else
					{
						Debug.Log("Competiton joined " + competitionName);
						_competitionName = competitionName;
						_shouldSaveCompetitionName = true;

						_competitionHomeName = competition.Get<string>("HomeName");
						_competitionTitleName = competition.Get<string>("TitleName");
						_competitionSubtitle = competition.Get<string>("Subtitle");
						_shouldSaveCompetitionName = true;
					}
				}
			});
		}
	}

	public bool CodeIsPaidFor()
	{
		// True for admin, kiosk or broadcast modes. A forced editor or a competition alone does
		// not count as paid.
		if(AdminSettings.IsAdmin) return true;

		if(_modeBroadcast) return true;
		if(_modeKiosk) return true;
		if(_modeKioskAR) return true;
		if(_modeShopKiosk) return true;
		
		return false;
	}

	public bool CodeDemoNoExplore()
	{
		if(_modeShopKiosk) return true;
		return false;
	}

	public bool CodeDemoResetting()
	{
		if(_modeKiosk) return true;
		if(_modeKioskAR) return true;
		if(_modeShopKiosk) return true;
		return false;
	}

	public bool CodeDemoResetToAR()
	{
		if(_modeKioskAR) return true;
		return false;
	}

	public bool CodeDemoWatermarked()
	{
		if(_modeShopKiosk) return true;
		if(_modeKiosk) return true;
		if(_modeKioskAR) return true;
		return false;
	}

	public bool CodeDemoNoShare()
	{
		if(Application.platform == RuntimePlatform.Android) return true;
		if(_modeShopKiosk) return true;
		if(_modeKiosk) return true;
		if(_modeKioskAR) return true;
		return false;
	}

	public bool CodeBuilderForcedOpen()
	{
		if(AdminSettings.IsAdmin) return true;

		if(_modeForceEditor) return true;
		if(_modeShopKiosk) return true;
		if(_modeKiosk) return true;
		if(_modeKioskAR) return true;
		if(_modeBroadcast) return true;
		if(_modeAR) return true;
		if(_competitionName != null) return true; //Also true with AR - should always be a competition if we need it
		return false;
	}

	public bool CodeLevelsUnlocked()
	{
		if(AdminSettings.IsAdmin) return true;

		if(_modeLevelsUnlocked) return true;
		if(_modeShopKiosk) return true;
		if(_modeKiosk) return true;
		if(_modeKioskAR) return true;
		if(_modeBroadcast) return true;
		
		return false;
	}

	public bool CodeHideReview()
	{
		if(AdminSettings.IsAdmin) return true;

		if(_modeShopKiosk) return true;
		if(_modeKiosk) return true;
		if(_modeKioskAR) return true;
		if(_modeBroadcast) return true;
		
		return false;
	}

	public bool CodeHideGameCenter()
	{
		//Not a demo - but not Google signed in v. game center

		//No automatic sign-in
		//Hide button Show More
		//Hide menu login button

		if(_modeShopKiosk) return true;
		if(_modeKiosk) return true;
		if(_modeKioskAR) return true;
		if(_modeBroadcast) return true;
		
		return false;
	}

	public string GetCodeVersionString()
	{
		string versionPlus = Application.version;
		
		if(AdminSettings.IsAdmin) versionPlus += " Admin";
		
		if(_modeBroadcast)	     versionPlus += " Bc";
		
		// "arkiosk" also sets _modeKiosk, so the plain kiosk tag is suppressed to avoid showing
		// both tags. For example, version 1.4 with admin and arkiosk gives "1.4 Admin ARKsk".
		if(_modeKiosk && !_modeKioskAR) {
			versionPlus += " Ksk";
		}

		if(_modeKioskAR) {
			versionPlus += " ARKsk";
		}

		if(_modeShopKiosk) {
			versionPlus += " SpKsk";
		}
		if(_competitionName != null) {
			versionPlus += " Comp " + _competitionName;
		}
		
		
		
		return versionPlus;
	}

	public bool GetInCompeition()
	{
		return (_competitionName != null);
	}

	public string GetCompetitonFilter()
	{
		return _competitionName;
	}

	public string GetCompetitonHomeName()
	{
		return _competitionHomeName;
	}

	public string GetCompetitionTitleName()
	{
		return _competitionTitleName;
	}

	public string GetCompetitionSubtitle()
	{
		return _competitionSubtitle;
	}

	private void _SetCompetitionEnded()
	{
		_competitionName = null;
		_shouldSaveCompetitionName = true;
	}

	/// <summary>
	/// Applies a pending competition change once. The flag is cleared first, so each change is
	/// saved and shown one time.
	/// </summary>
	private void Update()
	{
		if(_shouldSaveCompetitionName)
		{
			_shouldSaveCompetitionName = false;

			PlayerPrefs.SetString(SAVE_COMP_NAME, _competitionName);

			//If we just joined inside the editor - we need to update this button
			MainMenuHorizontalScreen screen = GameObject.FindObjectOfType<MainMenuHorizontalScreen>();
			if(screen != null)
			{
				if(GetInCompeition())
				{
					screen.ToggleCompetitionOn();
				}
				else
				{
					screen.ToggleCompetitionOff();
				}
			}
		}
	}
}
