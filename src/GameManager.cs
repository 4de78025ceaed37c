using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using System.Collections;
using System.Collections.Generic;
using GameAnalyticsSDK;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;
using ElriNex;

public class GameManager : Singleton<GameManager>
{
	public MenuManager menuManagerPrefab;
	public OurAccountManager accountManagerPrefab;
	public HighscoresManager highscoresManagerPrefab;
	public AchievementsManager achievementsManagerPrefab;
	public IAPManager iapManagerPrefab;
	public AdManager adManagerPrefab;
	public SocialManager socialManagerPrefab;
	public GameHUD hudPrefab;
	public EventSystem eventSystemPrefab;
	public JavelinRules rulesPrefab;
	public LanguageManager languageManagerPrefab;
	public Share sharePrefab;
	public SaveLoad saveLoadPrefab;
	public GameHelpController helpPrefab;
	public MusicPlayer musicPlayerPrefab;
	public ServerController serverControllerPrefab;
	public JavelinNetworkManager networkManagerPrefab;
	public AccountManagementTester accountManagementTesterPrefab;
	public WebObjects webObjectsPrefab;
	public WebScores webScoresPrefab;
	public WebAccounts webAccountsPrefab;
	public PracticeGameController practiceGameControllerPrefab;
	public CompetitionGameController competitionGameControllerPrefab;
	public OnlineGameController onlineGameControllerPrefab;
	public AudioSource effectAudio;
	public List<JavelinLevel> levels;
	public List<JavelinEquipment> allEquipment;
	public List<JavelinEquipment> shopEquipment;
	public List<JavelinEquipment> incentiveEquipment;
	public List<JavelinEquipment> startEquipment;
	public List<Thrower> availableThrowers;
	public List<string> devCustomFriends; // Add usernames here to always have their top scores appear in the friend leaderboard.
	
	public FpsCounter fpsCounter;
	public bool competeAlone = false;
	public bool testAccountManagement = false;
	public bool forceOnlineProduction = false;

	private JavelinEquipment offerIncentiveEquipment;
	private OurWebScore offerCompetition;

	public string GameVersion { get{ return "1.6.0"; }}

	// Callbacks for help mode start event. Use this instead of directly setting the
	// enable delegates as other objects may need to know the event as well.
	public System.Action HelpEnabledCallbacks;
	// This callback has the issue that the GameHelpController itself will be null when this
	// is called (since it is already destroyed).
	public System.Action HelpDisabledCallbacks;
	public System.Action NewThrowCallbacks;
	public System.Action ZenAchievedCallbacks;
	public System.Action RageAchievedCallbacks;
	public System.Action BunnyAchievedCallbacks;
	public System.Action LevelReadyCallbacks;
	public System.Action GameModeChangedCallbacks;

	private GameMode _currentMode;

	public List<ThrowRecord> ThrowRecords {get{ return _throwRecords; }}
	public bool RatingAsked { get; set; }

	// This is intended to only check major and minor release versions, not revision numbers.
	// That is, if this client manager instance is has version '1.0.1' and server's is '1.0.2'
	// then this method returns true. If remote version is '1.2.1', returns false.
	// Assumes both version strings are in format 'X.Y.Z', where X, Y and Z are integers.
	public bool IsVersionCompatible(string otherGameVersion)
	{
		string[] otherVersionParts = Strings.Split(otherGameVersion, ".");
		string[] thisVersionParts = Strings.Split(GameVersion, ".");

		if(otherVersionParts == null || otherVersionParts.Length != 3)
		{
			SLog.e("GameManager::IsVersionCompatible - invalid version string '" + otherGameVersion + "' for other game.");
			return false;
		}
		if(thisVersionParts == null || thisVersionParts.Length != 3)
		{
			SLog.e("ServerWebObject::IsVersionCompatible - invalid local GameVersion '" + GameVersion + "'!!!");
			return false;
		}

		// Only the first two parts are compared, and they are compared as strings, not as numbers.
		// For example, "1.6.0" against "1.6.9" is compatible, "1.7.0" is not, and "01.6.0" is not
		// either, because "01" differs from "1" as text.
		for(int i = 0; i < 2; i++)
			if(otherVersionParts[i] != thisVersionParts[i])
				return false;

		return true;
	}

	public bool IsClient { get{ return !HasStartupParam("server"); }}
	public bool IsDebug
	{
		get
		{
			return false;
		}
	}
	[HideInInspector]public int assumedScreenDpi = 219;
	public bool FastForward { get; private set; }
	public int GameStartCount { get; set; } // How many times the app has been launched (including the current one).

	#region Set by the server when mode changes.
	public bool loadGameAtStartup = true;

	public GameMode CurrentMode
	{
		get
		{
			return _currentMode;
		} 
		private set
		{
			bool modeChanged = false;
			// Make sure to launch the delegate only if the mode actually changes.
			if(_currentMode != value)
				modeChanged = true;

			_currentMode = value;

			// Callbacks fire only when the mode actually changes; setting the same mode again does
			// nothing.
			if(GameModeChangedCallbacks != null && modeChanged)
				GameModeChangedCallbacks();
		}
	}
	public int Throws { get; private set; }
	public int ThrowNumber { get; private set; } // Which throw we are currently in.
	public int CompletedThrows { get; private set; }
	public int LastRageThrowNum { get; private set; }
	public int LastBunnyThrowNum { get; private set; }
	public int LastZenThrowNum { get; private set; }
	public bool askRating = true;
	private bool LocalSessionStarting { get; set; } // Flag to mark that we are changing the scene to the local session one.
	#endregion

	#region Server time.

	/// <summary>
	/// The highscores manager's time is preferred over the account manager's. Now falls back to any
	/// server time, even one not confirmed valid, and only then to the device clock.
	/// </summary>
	public DateTime? ServerTime
	{
		get{
			// if both managers' server times are valid, use these.
			if(Dir.hsm != null && Dir.hsm.IsServerTimeValid)
				return Dir.hsm.ServerTime;
			if(Dir.am != null && Dir.am.IsServerTimeValid)
				return Dir.am.ServerTime;
			return null;
		}
	}

	public DateTime? UnsafeServerTime
	{
		get{
			// if either managers's server time is valid, return the first non-null server time.
			if(Dir.hsm != null)
				if(Dir.hsm.ServerTime != null)
					return Dir.hsm.ServerTime;
			if(Dir.am != null)
				if(Dir.am.ServerTime != null)
					return Dir.am.ServerTime;
			return null;
		}
	}

	public DateTime Now 
	{
		get{
			// return the server time if valid. If not, return the invalid server time if valid,
			// if not return local time.
			if(ServerTime != null)
				return (DateTime)ServerTime;
			if(UnsafeServerTime != null)
				return (DateTime)UnsafeServerTime;
			return DateTime.Now;
		}
	}

	#endregion

	#region Debug stuff.
	public float devStartSuperSkill = 100000f; // Dev only: start the client local simulations with this much skill. Debug.
	#endregion // Debug stuff.

	#region Throw info

	public float competitionOfferProbability = 0.2f;
	public float javelinLandShowDelay = 0.3f;

	#endregion

	#region ThrowRecords

	private List<ThrowRecord> _throwRecords = new List<ThrowRecord>();

	private ThrowRecord AddThrowRecord()
	{
		ThrowRecord newRecord = new ThrowRecord();
		newRecord.levelId = Dir.lev.levelId;
		ThrowRecords.Add(newRecord);

		return newRecord;
	}

	public ThrowRecord CurrentThrowRecord
	{
		get
		{
			// This is null when there are no records yet. IsRageThrow, IsZenThrow and IsBunnyThrow
			// expect a record to exist.
			if(ThrowRecords == null || ThrowRecords.Count == 0)
				return null;
			return ThrowRecords[ThrowRecords.Count - 1];
		}
	}

	public ThrowRecord PrevThrowRecord
	{
		get
		{
			if(ThrowRecords == null || ThrowRecords.Count < 2)
				return null;
			return ThrowRecords[ThrowRecords.Count - 2];
		}
	}

	public bool GoodTimeForBackgroundWork
	{
		get{
			// True only while the first active menu is idle. It expects Dir.mm to be set.
			return Dir.mm.IsAnyMenuActive && Dir.mm.ActiveMenus[0].currentOperation == WindowController.WindowOperation.none;
		}
	}
	#endregion ThrowRecords

	#region Cache things.
	/// <summary>
	/// This needs Dir.acco to be set. An item is listed while the player owns fewer active copies
	/// of it than maxConcurrentActive.
	/// </summary>
	public List<JavelinEquipment> AvailableIncentiveEquipment
	{
		get
		{
			List<JavelinEquipment> returnList = new List<JavelinEquipment>();
			for(int i = 0; i < incentiveEquipment.Count; ++i)
			{
				JavelinEquipment eq = incentiveEquipment[i];
				bool owned = Dir.acco.OwnedEquipment.ContainsKey(eq.equipmentId);
				int numActive = owned ? Dir.acco.OwnedEquipment[eq.equipmentId].Count : 0;

				if(!owned || numActive < eq.maxConcurrentActive)
					returnList.Add(eq);
				else
					continue;
			}

			return returnList;
		}
	}

	/* Totally these are all the characters that can be typed with the standard Unity UI keyboard,
	   for my purposes at least. I noticed that many valid characters for usernames can not be
	   typed with Unity's keyboard UI. 
	 *'ábcdefghijklmnopqrstuvwxyzåäöABCDEFGHIJKLMNOPQRSTUVWXYZÅÄÖ0123456789!.,:;_\"%&/(*-@€'". */
	/* This version covers all characters used in the application itself: */
	private string SupportedGlyphs = " &!$%()[]{}*+,-./0123456789:;=?ABCDEFGHIJKLMNOPQRSTUVWXYZÅÄÖ€'\"@_éçê¿áéíñóúüù¡æâøóòôüßèëïîôœýžšłãàõёяшертыуиопющэасдфгчйкльжзхцвбнм";
	private char[] _supportedCharacters;
	public char[] SupportedCharacters
	{
		get{
			if(_supportedCharacters == null)
				_supportedCharacters = SupportedGlyphs.ToCharArray();
			return _supportedCharacters;
		}
	}
	private FastBloom _bloomEffect;
	private Vignetting _vignettingEffect;

	public List<JavelinEquipment> GetPurchaseableEquipment(OurPlayerAccount acco)
	{
		List<JavelinEquipment> returnList = new List<JavelinEquipment>();
		Dictionary<string, List<object>> owned = acco.OwnedEquipment;
		
		for(int i = 0; i < shopEquipment.Count; i++)
		{
			JavelinEquipment eq = shopEquipment[i];
			// An item whose cost equals the player's coins still counts as affordable.
			if(eq.costCoins > acco.SafeCoins)
				continue;
			if(owned.ContainsKey(eq.equipmentId) && owned[eq.equipmentId].Count >= eq.maxConcurrentActive)
				continue;

			returnList.Add(eq);
		}

		return returnList;
	}
	
	public JavelinEquipment GetEquipment(string equipmentId)
	{
		foreach(JavelinEquipment eq in allEquipment)
			if(eq.equipmentId == equipmentId)
				return eq;
		return null;
	}
	
	public void PlayAudioEffect(AudioClip clip)
	{
		if(clip == null)
			return;
		// Stopping first cuts off any sound that was still playing before the new clip starts.
		effectAudio.Stop();
		effectAudio.PlayOneShot(clip);
	}

	public void PlayEquipSound(JavelinEquipment equipment)
	{
		if(ElriNex.Collections.IsNullOrEmpty(equipment.equipAudio))
			return;

		PlayAudioEffect(equipment.equipAudio.RandomSelect<AudioClip>());
	}

	public void PlayOfferSound(JavelinEquipment equipment)
	{
		if(ElriNex.Collections.IsNullOrEmpty(equipment.offerAudio))
			return;

		PlayAudioEffect(equipment.offerAudio.RandomSelect<AudioClip>());
	}

	public JavelinLevel GetLevel(string levelId)
	{
		foreach(JavelinLevel level in levels)
			if(level.levelId == levelId)
				return level;
		return null;
	}

	public Thrower GetThrower(string throwerId)
	{
		for(int i = 0; i < availableThrowers.Count; i++)
		{
			if(availableThrowers[i].throwerId == throwerId)
				return availableThrowers[i];
		}
		return null;
	}




	#endregion // Cache things.

	#region Switching things on and off.

	public void GoOnline()
	{
		CurrentMode = GameMode.Online;
		Dir.gc = Dir.ogc;
		Dir.gc.StartGame();
	}

	public void EndOnline()
	{
		CurrentMode = GameMode.Start;
		Dir.mm.ShowStartMenu();
	}

	public void StartLocalPlay(JavelinLevel level)
	{
		// If the level changes, a scene load is needed first. The flag tells OnLevelWasLoaded to
		// start the local session once that load finishes.
		if(Dir.lev.levelId != level.levelId)
		{
			LocalSessionStarting = true;
			SetLevel(level.levelId);
		}
		else
			// We are already on the correct level, no need to change it further.
			StartLocalSession();
	}

	public string GetOS()
	{
		return "Android";
	}

	#region Version mismatch handling.
	public bool ObsoleteClient { get; private set; } // True if the version number sent to server is very obsolete.
	public bool ObsoleteClientNotified { get; private set; }

	public void OnObsoleteClient()
	{
		ObsoleteClient = true;
	}

	public void OnObsoleteClientNotified()
	{
		ObsoleteClientNotified = true;
	}

	#endregion // Version mismatch handling.

	public void EnableHelp()
	{
		Dir.mm.DisableMenus();
		// The help window is created inactive; ActivateWindow then brings it up.
		Dir.help = GameObject.Instantiate<GameHelpController>(helpPrefab);
		Dir.help.gameObject.SetActive(false); // Respond to player pause.
		Dir.help.ActivateWindow(); // This will take care of proper Zen and Rage checks for help mode.

		// Have to invoke these here, since the actual calling method may be destroyed
		// by the time this method is done.
		if(HelpEnabledCallbacks != null)
			HelpEnabledCallbacks();
		// Only the subscribers present at this moment are attached to this help instance; handlers
		// added later are not called when it closes.
		if(HelpDisabledCallbacks != null)
			Dir.help.DisableCallbacks += HelpDisabledCallbacks;
	}

	#endregion // Switching things on and off.

	public void SetLevel(string levelId)
	{
		JavelinLevel level = GetLevel(levelId);
		if(level == null)
		{
			SLog.e("GameManager::SetLevel - no level found with id '" + levelId + "'! NO-OP.");
			return;
		}

		StartCoroutine(ChangeLevelRoutine(level));
	}

	private IEnumerator ChangeLevelRoutine(JavelinLevel level)
	{
		SceneManager.LoadScene(level.sceneName);
		yield break;
	}

	/// <summary>
	/// The loaded scene is matched to the first level with the same scene name. The instance stored
	/// in Dir.lev is a copy of that level, not the level object itself.
	/// </summary>
	private void OnLevelWasLoaded()
	{
		// If changing to game levels, finish the scene transition initialization.
		string sceneName = SceneManager.GetActiveScene().name;

		JavelinLevel newLevel = null;
		foreach(JavelinLevel level in levels)
			if(level.sceneName == sceneName)
			{
				newLevel = level;
				break;
			}

		if(newLevel == null)
		{
			SLog.e("GameManager::OnLevelWasLoaded - FATAL: could not find level to match scene " + sceneName + "!!!");
			return;
		}

		Dir.lev = (JavelinLevel)GameObject.Instantiate(newLevel);
		Dir.lev.Init();

		// Set the camera to focus on the level throw line X always. Level must therefore
		// be initialized before this.
		Vector3 camPos = Dir.cam.transform.position;
		camPos.x = Dir.lev.ThrowLine.transform.position.x;
		Dir.cam.transform.position = camPos;

		if(LevelReadyCallbacks != null)
			LevelReadyCallbacks();

		// Just always restart the game when level changes.
		if(CurrentMode == GameMode.Start)
		{
			if(LocalSessionStarting)
				StartLocalSession();
			else
				ShowStartMenu();
		}
		else if(CurrentMode == GameMode.Online)
			Dir.ogc.InitGame();
		else
		{
			SLog.e("GameManager::OnLevelWasLoaded - unsupported GameMode " + CurrentMode + ", showing start menu!");
			ShowStartMenu();
		}
	}

	// Application lifecycle functions.
	void Awake()
	{
	}

	// Use this for initialization
	void Start () 
	{
		// This is required by singleton pattern.
		if(Dir.gm != null && Dir.gm != this)
		{
			Destroy(gameObject);
			return;
		}
		
		Dir.gm = this;
		DontDestroyOnLoad(gameObject);
		Application.targetFrameRate = 60;

		// Instantiate all global manager classes.
		// YOU MUST TAKE CARE TO MAKE SURE THESE CALL DONTDESTROYONLOAD IN
		// THEIR OWN START() METHOD!
		WebObjects.Instance = GameObject.Instantiate<WebObjects>(webObjectsPrefab);
		WebObjects.Instance.appVersion = GameVersion;
		DontDestroyOnLoad(WebObjects.Instance.gameObject);
		WebAccounts.Instance = GameObject.Instantiate<WebAccounts>(webAccountsPrefab);
		WebAccounts.Instance.appVersion = GameVersion;
		DontDestroyOnLoad(WebAccounts.Instance.gameObject);
		WebScores.Instance = GameObject.Instantiate<WebScores>(webScoresPrefab);
		WebScores.Instance.appVersion = GameVersion;
		DontDestroyOnLoad(WebScores.Instance.gameObject);
		
		Dir.music = GameObject.Instantiate<MusicPlayer>(musicPlayerPrefab);
		Dir.music.RegisterCallbacks(); // These manage music automatically - all background audio is done with the MusicPlayer.
		DontDestroyOnLoad(Dir.music);
		Dir.lm = GameObject.Instantiate<LanguageManager>(languageManagerPrefab);
		DontDestroyOnLoad(Dir.lm);
		Dir.share = GameObject.Instantiate<Share>(sharePrefab);
		DontDestroyOnLoad(Dir.share);

		Dir.mm = GameObject.Instantiate<MenuManager>(menuManagerPrefab);
		DontDestroyOnLoad(Dir.mm.gameObject);
		Dir.am = GameObject.Instantiate<OurAccountManager>(accountManagerPrefab);
		Dir.am.RegisterCallbacks();
		DontDestroyOnLoad(Dir.am.gameObject);
		Dir.hsm = GameObject.Instantiate<HighscoresManager>(highscoresManagerPrefab);
		Dir.hsm.RegisterCallbacks();
		Dir.hsm.ObsoleteClientCallbacks += OnObsoleteClient; // Callbacks from highscore manager for very obsolete clients.
		DontDestroyOnLoad(Dir.hsm.gameObject);
		Dir.iap = GameObject.Instantiate<IAPManager>(iapManagerPrefab);
		Dir.iap.InitializePurchasing();
		DontDestroyOnLoad(Dir.iap.gameObject);
		Dir.sm = GameObject.Instantiate<SocialManager>(socialManagerPrefab);
		DontDestroyOnLoad(Dir.sm.gameObject);
		Dir.es = GameObject.Instantiate<EventSystem>(eventSystemPrefab);
		// Setting the threshold of drag to a bit to provide better drag experience with touch devices
		// like tablets and phones.
		Dir.es.pixelDragThreshold = Mathf.Max(5, (int)(TouchScreenGestureReader.DotsPerMillimeter * 1f));
		DontDestroyOnLoad(Dir.es);
		Dir.rules = GameObject.Instantiate<JavelinRules>(rulesPrefab);
		Dir.rules.RegisterCallbacks();
		Dir.rules.FinalScoreCallbacks += HandleScore;
		Dir.rules.OversteppedCallbacks += HandleScore;
		DontDestroyOnLoad(Dir.rules);
		Dir.hud = GameObject.Instantiate<GameHUD>(hudPrefab);
		Dir.hud.gameObject.SetActive(false); // Will take care of actual activation when level is loaded.
		Dir.hud.RegisterCallbacks();
		DontDestroyOnLoad(Dir.hud);
		Dir.achm = GameObject.Instantiate<AchievementsManager>(achievementsManagerPrefab);
		Dir.achm.RegisterCallbacks();
		DontDestroyOnLoad(Dir.achm.gameObject);
		Dir.nm = GameObject.Instantiate<JavelinNetworkManager>(networkManagerPrefab);
		DontDestroyOnLoad(Dir.nm);
		Dir.save = GameObject.Instantiate<SaveLoad>(saveLoadPrefab);
		DontDestroyOnLoad(Dir.save);
		Dir.pgc = GameObject.Instantiate<PracticeGameController>(practiceGameControllerPrefab);
		DontDestroyOnLoad(Dir.pgc);
		Dir.cgc = GameObject.Instantiate<CompetitionGameController>(competitionGameControllerPrefab);
		DontDestroyOnLoad(Dir.cgc);
		Dir.ogc = GameObject.Instantiate<OnlineGameController>(onlineGameControllerPrefab);
		Dir.ogc.RegisterCallbacks();
		DontDestroyOnLoad(Dir.ogc);

		// Now we can load the game - first check if the game contains network data.
		// Note that game only runs in online mode (for now)!
		// Load saved data.
		bool firstLaunch = false;
		// Load returning false counts as a first launch. Only then is a new player created and the
		// first level loaded.
		if(!Dir.save.Load())
			firstLaunch = true;

		// Did we actually load a new session?
		GameStartCount++;

		// Set up initial levels and settings.
		if(firstLaunch)
		{
			// New player with no network identity.
			Dir.acco = Dir.am.GetNewPlayer();
			// A first launch always starts on the first level in the list.
			SetLevel(levels[0].levelId);
			Dir.sm.EnableGPG(Dir.acco); // We do this right away if possible, the create profile will be delayed until sign in is done.
		}

		// Init further threaded download managers.

		Dir.adm = GameObject.Instantiate<AdManager>(adManagerPrefab);
		Dir.adm.InitializeAds();
		DontDestroyOnLoad(Dir.adm.gameObject);

		GameAnalytics.SettingsGA.Build = new string[]{GameVersion, GameVersion}; // Add this build number so GA will be able to inform us about different versions we have in use.

		// Language, language + country code defaults - must be done before sending of stats with version.
        if(Dir.acco.LanguageCode.IsNullOrEmpty())
            Dir.acco.LanguageCode = GetDefaultLanguageCode();
        if(Dir.acco.CountryCode.IsNullOrEmpty())
			Dir.acco.CountryCode = GetDefaultCountryCode();
        Dir.lm.ChangeLanguage(Dir.acco.LanguageCode);

		// This will take care of all needed network tasks - all other network communication
		// must wait for its completion.
		LoginAccount();
		// The startup parameter "server" makes this the dedicated server.
		if(!IsClient)
			DontDestroyOnLoad(Instantiate(serverControllerPrefab));

		GameAnalytics.NewDesignEvent("GameRun", GameStartCount);
	}

	public void ChangeLanguage(string languageCode)
	{
		Dir.acco.LanguageCode = languageCode;
		Dir.lm.ChangeLanguage(languageCode);
		Dir.am.OnAccountUpdated(Dir.acco);
	}

	public void ChangeCountryCode(string countryCode)
	{
		Dir.acco.CountryCode = countryCode;
		Dir.am.OnAccountUpdated(Dir.acco);
	}

	public void EndSession()
	{
		if(Dir.cgc.State == CompetitionState.Ongoing)
			Dir.cgc.Reset();
		Dir.gm.ShowStartMenu();
	}

	public void ShowStartMenu()
	{
		CurrentMode = GameMode.Start;
		Dir.mm.ShowStartMenu();
	}

	/// <summary>
	/// An account with credentials logs in, or is added as already active if it still has a
	/// session. An account without credentials is registered from scratch.
	/// </summary>
	private void LoginAccount()
	{
		if(Dir.acco.HasEffectiveCredentials())
		{
			// If we can login, add the account to active logins or login right away?
			if(Dir.acco.ActiveSession == null)
				Dir.am.Login(Dir.acco, Dir.acco.effectiveCredentials[0]);
			else
				Dir.am.AddActiveAccount(Dir.acco);
			if(!Dir.acco.fbId.IsNullOrEmpty())
				Dir.sm.EnableFB(Dir.acco);
			if(!Dir.acco.gpgId.IsNullOrEmpty())
				Dir.sm.EnableGPG(Dir.acco);
		}
		else
		{
			// If could not login, need to register.
			if(Dir.acco.PublicName.IsNullOrEmpty())
				Dir.acco.PublicName = "Guest " + UnityEngine.Random.Range(0, 10000000);
			// The session and PublicId are cleared before registering, so the registration does
			// not carry over an old identity.
			Dir.acco.session = null;
			Dir.acco.PublicId = null;
			Dir.am.RegisterAccount(Dir.acco);
		}
	}

	private IEnumerator DelayedRegisterAccountRoutine(float registerDelay)
	{
		yield return new WaitForSeconds(registerDelay);
		// Registration is skipped if a PublicId has been set while waiting.
		if(Dir.acco.PublicId.IsNullOrEmpty())
			Dir.am.RegisterAccount(Dir.acco);
	}

	private string GetDefaultLanguageCode()
	{
		GameAnalytics.NewDesignEvent("SystemLanguage:" + Application.systemLanguage);
		if(Application.systemLanguage == SystemLanguage.Finnish)
			return "fi";
		else if(Application.systemLanguage == SystemLanguage.Swedish)
			return "sv";
		else if(Application.systemLanguage == SystemLanguage.Italian)
			return "it";
		else if(Application.systemLanguage == SystemLanguage.Portuguese)
			return "pt";
		else if(Application.systemLanguage == SystemLanguage.Polish)
			return "pl";
		else if(Application.systemLanguage == SystemLanguage.Spanish)
			return "es";
		else if(Application.systemLanguage == SystemLanguage.German)
			return "de";
		else if(Application.systemLanguage == SystemLanguage.French)
			return "fr";
		else if(Application.systemLanguage == SystemLanguage.Norwegian)
			return "no";
		else if(Application.systemLanguage == SystemLanguage.Russian)
			return "ru";
		
		// Return default English transcription ("en").
		return "en";
	}

	#region Private load single components.

	public void SetThrower()
	{
		if(Dir.thrower != null)
		{
			// Off at once: it lives to the end of the frame, and its Update would start the new throw.
			Dir.thrower.gameObject.SetActive(false);
			GameObject.Destroy(Dir.thrower.gameObject);
		}
		if(Dir.javelin != null)
			GameObject.Destroy(Dir.javelin.gameObject);


		if(Dir.gc == null)
			SLog.e("GameManger::SetThrower - Dir.gc is null");
		if(Dir.gc.ActivePlayer == null)
			SLog.e("GameManger::SetThrower - Dir.gc.ActivePlayer is null. Dir.gc: " + Dir.gc);

		OurPlayerAccount acco = Dir.gc.ActivePlayer;

		Dictionary<string, object> activeThrower = acco.ActiveThrower;

		AntiXiitFloat superSkill = (AntiXiitFloat)acco.SuperSkill;
		List<string> enabledEquipment = acco.EnabledEquipment;

		bool rageOn = false, zenOn = false, bunnyOn = false;

		Dir.thrower = GameObject.Instantiate<Thrower>(GetThrower(acco.ThrowerId(activeThrower)));
		Dir.thrower.RegisterCallbacks();
		Dir.thrower.transform.position = new Vector3(Dir.lev.RunStartLine.transform.position.x, 0, 0);
		Dir.thrower.SuperSkill = superSkill;
		Dir.thrower.StrengthLevel = acco.ThrowerStrength(activeThrower);
		Dir.thrower.SpeedLevel = acco.ThrowerSpeed(activeThrower);

		// A competitor's turn replays the recorded throw and copies its effect flags, so the
		// replay shows the same rage, zen or bunny state as the original. The player's own rolls
		// are skipped for that turn.
		if(Dir.gc == Dir.cgc && Dir.cgc.IsCompetitorsTurn)
		{
			Dir.thrower.SetSimulatedThrow(Dir.cgc.CompetitorsThrows[Dir.cgc.CompetitorsTurnNumber]);
			// Set the rage and zen flags to match the competitor's throw.
			rageOn = Dir.cgc.CompetitorsThrows[Dir.cgc.CompetitorsTurnNumber].wasRageOn;
			zenOn = Dir.cgc.CompetitorsThrows[Dir.cgc.CompetitorsTurnNumber].wasZenOn;
			bunnyOn = Dir.cgc.CompetitorsThrows[Dir.cgc.CompetitorsTurnNumber].wasBunnyOn;
		}
		// Only take active player's throws into account as his. In competition games, only competitors'
		// throws are simulated, otherwise this would affect Zen and Rage.
		else if(Dir.gc.ActivePlayer == Dir.acco)
		{
			// Zen is decided before rage. Because rageOn is still false here, a forced zen always
			// wins over a forced rage, and rage can be forced only when zen is not.
			zenOn = !rageOn && acco.ZenForced;
			rageOn = !zenOn && acco.RageForced;

			// Do not use a valid zen throw if premium is not in effect.
			zenOn = zenOn || (!rageOn && acco.ThrowerZenActive(activeThrower) && Dir.thrower.TryAchieveZen());
			// Do not try to get rage throw, if got a valid zen throw.
			rageOn = rageOn || (!zenOn && acco.ThrowerRageActive(activeThrower) && Dir.thrower.TryAchieveRage());
			// Do not use a bunny throw if premium is not in effect (client cannot communicate the values in
			// any safe way anyway from a challenge menu...). Also do not use valid bunny throw if either rage
			// or zen were selected.
			bunnyOn = bunnyOn || (!zenOn && !rageOn && acco.ThrowerBunnyActive(activeThrower) && Dir.thrower.TryAchieveBunny());
		}

		// Actually the zen effect should be forced to stop when a throw is completed.
		if(zenOn)
		{
			if(ZenAchievedCallbacks != null)
				ZenAchievedCallbacks();
			SetZenThrow();
		}

		if(rageOn)
		{
			if(RageAchievedCallbacks != null)
				RageAchievedCallbacks();
			SetRageThrow();
		}
		if(bunnyOn)
		{
			if(BunnyAchievedCallbacks != null)
				BunnyAchievedCallbacks();
			SetBunnyThrow();
		}

		// This needs a record for the current throw to exist already. SetThrowRoutine adds one
		// before calling this; calling it without one fails on the null record.
		CurrentThrowRecord.wasRageOn = rageOn;
		CurrentThrowRecord.wasZenOn = zenOn;
		CurrentThrowRecord.wasBunnyOn = bunnyOn;
		CurrentThrowRecord.playerId = acco.PublicId;
		// The effect setters above also write these flags; they are written again here so that a
		// throw with no effect stores false values instead of keeping defaults.
		CurrentThrowRecord.throwerSuperSkill = superSkill.ReadUnsafe();
		CurrentThrowRecord.equipment = enabledEquipment;

		Dir.thrower.SetEquipment(enabledEquipment);
	}

	
	#endregion // Private load single components.

	#region Starting game modes:

	public void StartCompetition(OurWebScore competitorsEntry)
	{
		Dir.cgc.SetupCompetition(competitorsEntry);
		CurrentMode = GameMode.Competition;
		Dir.gc = Dir.cgc;

		LocalSessionStarting = false;
		Dir.gc.StartGame();
	}

	public void StartPractice()
	{
		Dir.gc = Dir.pgc;
		CurrentMode = GameMode.Practice;

		LocalSessionStarting = false;
		Dir.gc.StartGame();
	}

	private void StartLocalSession()
	{
		// && binds tighter than ||. Outside debug, a flip needs a competition on this level and
		// enough super skill bonus. For example, with no earlier flip a bonus of 50 is enough;
		// after a flip recorded at 60, the bonus has to reach 140.
		if(
			competeAlone && IsDebug || 
			(
				Dir.cgc.IsCompetitionAvailable(Dir.lev.levelId) && 
				(
					(Dir.acco.LastCompetitionFlipSSB == 0f && Dir.acco.GetSuperSkillBonus(Now, Now, false) >= 50f) || 
					(Dir.acco.GetSuperSkillBonus(Now, Now, false) - Dir.acco.LastCompetitionFlipSSB >= 80f)
				)
			)
		  )
		{
			// No point in flipping if in debug mode and we force competitions of every update.
			Dir.acco.LastCompetitionFlipSSB = Dir.acco.GetSuperSkillBonus(Now, Now, false);

			// An offer is shown with a 0.2 chance, or always once 600 s of real time have passed
			// since the last offer. In every other case practice starts.
			if(competeAlone && IsDebug || 
			   UnityEngine.Random.Range(0f, 1f) < competitionOfferProbability ||
			   Time.realtimeSinceStartup - Dir.acco.LastCompetitionOfferTime > 600f) // 10 min.
			{
				// Competition menu may also change the game mode to competition.
				Dir.acco.LastCompetitionOfferTime = Time.realtimeSinceStartup;
				Dir.mm.ShowOfferCompetitionMenu(Dir.cgc.PickCompetition(Dir.lev));
			}
			else
				StartPractice();
		}
		else
			StartPractice();
	}

	private IEnumerator SetThrowRoutine()
	{
		SetTimeScale(1f);
		FastForward = false;

		// The record must be added before SetThrower, which writes the effect flags, player and
		// equipment into CurrentThrowRecord.
		AddThrowRecord();
		SetThrower();
		
		if(NewThrowCallbacks != null)
			NewThrowCallbacks();
		
		Dir.cf.TrackedObject = Dir.javelin.transform;
		if(Dir.acco.SuperSkill == 0f && CurrentMode != GameMode.Online)
			EnableHelp(); // Enable help mechanim for first time players unless we are in online mode.

		yield break;
	}

	#endregion // Starting game modes:

	#region Services

	public void OpenPrivacyPolicy()
	{
		GameAnalytics.NewDesignEvent("OpenPage:Privacypolicy", GameStartCount);
		Application.OpenURL("http://www.javelinmasters.example/javelinmasters3-privacypolicy.php");
	}

	#endregion // Services

	#region Testing gm stuff with keyboard keys

	public void OpenSelsarenWebsite()
	{
		GameAnalytics.NewDesignEvent("OpenPage:Selsaren", GameStartCount);
		Application.OpenURL(@"http://www.selsaren.example");
	}
	
	public bool IsRageThrow()
	{
		return CurrentThrowRecord.wasRageOn;
	}
	
	public bool IsBunnyThrow()
	{
		return CurrentThrowRecord.wasBunnyOn;
	}
	
	public bool IsZenThrow()
	{
		return CurrentThrowRecord.wasZenOn;
	}
	
	public void SetRageThrow()
	{
		Dir.thrower.DoRage();
		// The effect throw number is taken from CompletedThrows, not from ThrowNumber.
		LastRageThrowNum = CompletedThrows;
		CurrentThrowRecord.wasRageOn = true;
		StartCoroutine(ControlRageEffects());
	}
	
	public void SetZenThrow()
	{
		Dir.thrower.DoZen();
		LastZenThrowNum = CompletedThrows;
		CurrentThrowRecord.wasZenOn = true;
		StartCoroutine(ControlZenEffects());
	}
	
	public void SetBunnyThrow()
	{
		Dir.thrower.DoBunny();
		LastBunnyThrowNum = CompletedThrows;
		CurrentThrowRecord.wasBunnyOn = true;
		StartCoroutine(ControlBunnyEffects());
	}

	private IEnumerator ControlRageEffects()
	{
		// A unique ID to track this routine - if a new routine starts due to new throw, this stops.
		// Old routine with the same UID may come back only if a new routine also changes ThrowNumber.
		string routineId = Strings.RandomAlphaNum(5);
		// The throw number is captured once. Every loop below exits as soon as a newer throw
		// raises ThrowNumber, so effects from an old throw never carry over into the next one.
		int startThrowNumber = ThrowNumber;
		
		// Let the rage throw event start properly before we mess with it - for some reason, some
		// rage throws would not show the 'Rage!' symbol in the beginning...
		yield return new WaitForSeconds(0.15f);
		
		// Smoothly start the changes...
		BloomEffect.intensity = 0;
		BloomEffect.enabled = true;
		float fadeInTime = 1f;
		float fadeInStartTime = Time.time;
		float rageTime = 15f;
		float bloomMaxIntensity = 0.25f;

		AudioSource audio = Dir.music.PlaySpecialMusic(Dir.thrower.rageBackgroundLoops.RandomSelect<AudioClip>(), true);

		
		while(ThrowNumber == startThrowNumber && Time.time - fadeInStartTime < fadeInTime)
		{
			BloomEffect.intensity = Mathf.Lerp(0, bloomMaxIntensity, (Time.time - fadeInStartTime) / fadeInTime);
			yield return true;
		}
		
		// Active effect can't affect the actual throw - otherwise the throws would not be the same
		// in network games and challenges. Thus we need to count the rage and zen effect not to last
		// until the game is actually over, but until the actual throw is actually over.
		float perfEndTime = 0f;
		// The effect stays on until one of three things happens: a new throw starts, the game
		// stops, or 3 seconds pass after the phase first reaches Thrown or Overstepped.
		// perfEndTime == 0 means that phase has not been seen yet.
		while(ThrowNumber == startThrowNumber && Dir.gc != null && Dir.gc.IsGameOn && (perfEndTime == 0f || Time.time - perfEndTime < 3f))
		{
			yield return true;
			
			// Track throw end time, then wait until the 3 second delay - during this, the Action
			// text (Rage!, Zen! or Bunny!) should appear on screen. Start fading out after HandleScore
			// or a rare OVERSTEP !
			if((Dir.rules.Phase == ThrowPhase.Thrown || Dir.rules.Phase == ThrowPhase.Overstepped) && perfEndTime == 0f)
				perfEndTime = Time.time;
		}
		
		// Smooth transition back into normality.
		float fadeOutStartTime = Time.time;
		// Fast fade if got score, slow fade if showing 'Try again!'.
		float fadeOutTime = Dir.rules.Phase == ThrowPhase.Landed ? .5f : fadeInTime;
		// The current intensity is captured here so the fade-out starts from wherever the fade-in
		// stopped. It may be below 0.25 if the fade-in was cut short.
		float bloomPeakIntensity = BloomEffect.intensity;

		Dir.music.StopSpecialMusic(audio, fadeOutTime);

		while(ThrowNumber == startThrowNumber && Time.time - fadeOutStartTime < fadeOutTime)
		{
			BloomEffect.intensity = Mathf.Lerp(bloomPeakIntensity, 0f, (Time.time - fadeOutStartTime) / fadeOutTime);
			yield return true;
		}
		
		BloomEffect.enabled = false;
		
		yield break;
	}

	private IEnumerator ControlZenEffects()
	{
		// A unique ID to track this routine - if a new routine starts due to new throw, this stops.
		// Old routine with the same UID may come back only if a new routine also changes ThrowNumber.
		string routineId = Strings.RandomAlphaNum(5);
		int startThrowNumber = ThrowNumber;
		
		// Let the rage throw event start properly before we mess with it - for some reason, some
		// rage throws would not show the 'Rage!' symbol in the beginning...
		yield return new WaitForSeconds(0.15f);
	
		// Game time runs at 0.8 during zen, and non-music sounds are pitched down to 0.6.
		float zenTimeScale = 0.8f;
		SetTimeScale(zenTimeScale);

		// Audio sources are collected only once, at this point. Sources created later in the throw
		// keep their normal pitch, and collected ones may be destroyed before the loops below run,
		// hence the null checks there.
		AudioSource[] audioSources = GameObject.FindObjectsOfType<AudioSource>();
		if(audioSources != null)
		{
			for(int i = 0; i < audioSources.Length; i++)
			{
				AudioSource source = audioSources[i];
				if(!Dir.music.IsMusicAudioSource(source))
					source.pitch = 0.6f;
			}
		}

		VignettingEffect.intensity = 0;
		VignettingEffect.enabled = true;
		float fadeInTime = 1f;
		float fadeInStartTime = Time.time;
		float zenMaxIntensity = 5f;

		AudioSource audio = Dir.music.PlaySpecialMusic(Dir.thrower.zenBackgroundLoops.RandomSelect<AudioClip>(), true);

		while(ThrowNumber == startThrowNumber && Time.time - fadeInStartTime < fadeInTime)
		{
			VignettingEffect.intensity = Mathf.Lerp(0, zenMaxIntensity, (Time.time - fadeInStartTime) / fadeInTime);
			yield return true;
		}
		
		// Active effect can't affect the actual throw - otherwise the throws would not be the same
		// in network games and challenges. Thus we need to count the rage and zen effect not to last
		// until the game is actually over, but until the actual throw is actually over.
		float perfEndTime = 0f;
		// Here the phase is checked before yielding, and only Thrown starts the 3 second
		// countdown. After an overstep, zen lasts until a new throw starts or the game stops.
		while(ThrowNumber == startThrowNumber && Dir.gc != null && Dir.gc.IsGameOn && (perfEndTime == 0f || Time.time - perfEndTime < 3f))
		{
			// Track throw end time, then wait until the 3 second delay - during this, the Action
			// text (Rage!, Zen! or Bunny!) should appear on screen. Start fading out after HandleScore.
			if(Dir.rules.Phase == ThrowPhase.Thrown && perfEndTime == 0f)
				perfEndTime = Time.time;

			yield return true;
		}
		
		// Smooth transition back into normality.
		float fadeOutStartTime = Time.time;
		float vignettingPeakIntensity = VignettingEffect.intensity;
		// Fast fade if got score, slow fade if showing 'Try again!'.
		float fadeOutTime = Dir.rules.Phase == ThrowPhase.Landed ? .65f : fadeInTime;

		Dir.music.StopSpecialMusic(audio, fadeOutTime);
		
		while(ThrowNumber == startThrowNumber && Time.time - fadeOutStartTime < fadeOutTime)
		{
			float fadeOutFraction = (Time.time - fadeOutStartTime) / fadeOutTime;
			VignettingEffect.intensity = Mathf.Lerp(vignettingPeakIntensity, 0f, fadeOutFraction);
			// Time scale and non-music pitch rise together from 0.8 to 1. For example, halfway
			// through the fade-out (fraction 0.5) both are 0.9.
			float newTimeScale = Mathf.Lerp(zenTimeScale, 1f, fadeOutFraction);
			SetTimeScale(newTimeScale);
			if(audioSources != null)
				for(int i = 0; i < audioSources.Length; i++)
				{
					AudioSource source = audioSources[i];
					if(source != null && !Dir.music.IsMusicAudioSource(source))
						source.pitch = newTimeScale;
				}

			yield return true;
		}
		
		// The final reset sets pitch to 1 on every collected source that still exists, music
		// sources included.
		if(audioSources != null)
			for(int i = 0; i < audioSources.Length; i++)
			{
				AudioSource source = audioSources[i];
				if(source != null)
					source.pitch = 1f;
			}
		VignettingEffect.enabled = false;
		
		yield break;
	}

	private IEnumerator ControlBunnyEffects()
	{
		// A unique ID to track this routine - if a new routine starts due to new throw, this stops.
		// Old routine with the same UID may come back only if a new routine also changes ThrowNumber.
		string routineId = Strings.RandomAlphaNum(5);
		int startThrowNumber = ThrowNumber;
		
		// Let the rage throw event start properly before we mess with it - for some reason, some
		// rage throws would not show the 'Rage!' symbol in the beginning...
		yield return new WaitForSeconds(0.15f);
		
		// Smoothly start the changes...
		BloomEffect.intensity = 0;
		BloomEffect.enabled = true;
		float fadeInTime = 1f;
		float fadeInStartTime = Time.time;
		float bloomMaxIntensity = 0.25f;
		
		// The bunny sound goes through the one-shot effect player, so unlike rage and zen there is
		// no special music to stop afterwards.
		PlayAudioEffect(Dir.thrower.bunnyBackgroundLoops.RandomSelect<AudioClip>());
		
		while(ThrowNumber == startThrowNumber && Time.time - fadeInStartTime < fadeInTime)
		{
			BloomEffect.intensity = Mathf.Lerp(0, bloomMaxIntensity, (Time.time - fadeInStartTime) / fadeInTime);
			yield return true;
		}
		
		// Active effect can't affect the actual throw - otherwise the throws would not be the same
		// in network games and challenges. Thus we need to count the rage and zen effect not to last
		// until the game is actually over, but until the actual throw is actually over.
		float perfEndTime = 0f;
		while(ThrowNumber == startThrowNumber && Dir.gc != null && Dir.gc.IsGameOn && (perfEndTime == 0f || Time.time - perfEndTime < 3f))
		{
			yield return true;
			
			// Track throw end time, then wait until the 3 second delay - during this, the Action
			// text (Rage!, Zen! or Bunny!) should appear on screen. Start fading out after HandleScore
			// or a rare OVERSTEP !
			if((Dir.rules.Phase == ThrowPhase.Thrown || Dir.rules.Phase == ThrowPhase.Overstepped) && perfEndTime == 0f)
				perfEndTime = Time.time;
		}
		
		// Smooth transition back into normality.
		float fadeOutStartTime = Time.time;
		// Fast fade if got score, slow fade if showing 'Try again!'.
		float fadeOutTime = Dir.rules.Phase == ThrowPhase.Landed ? .5f : fadeInTime;
		float bloomPeakIntensity = BloomEffect.intensity;
		
		while(ThrowNumber == startThrowNumber && Time.time - fadeOutStartTime < fadeOutTime)
		{
			BloomEffect.intensity = Mathf.Lerp(bloomPeakIntensity, 0f, (Time.time - fadeOutStartTime) / fadeOutTime);
			yield return true;
		}
		
		BloomEffect.enabled = false;
		
		yield break;
	}

	#endregion

	#region Game flow
	
	public void StartFastForward()
	{
		// If the javelin has not been thrown yet (start, running, aiming or overstepped), fast
		// forward scores the throw immediately. Otherwise it runs time at 5x until
		// HandleScoreRoutine sets the scale back to 1. A competitor's turn always takes the 5x
		// path.
		FastForward = true;
		// Ignore fast forwards from competitor's side for now, will break the competition sim (fast forwards happen faster than
		// the player's throw has happpend).
		if(!Dir.cgc.IsCompetitorsTurn && (Dir.rules.Phase == ThrowPhase.Start || Dir.rules.Phase == ThrowPhase.Running || Dir.rules.Phase == ThrowPhase.Aiming || Dir.rules.Phase == ThrowPhase.Overstepped))
			HandleScore();
		else
			SetTimeScale(5);
	}
	
	private void HandleScore()
	{
		StartCoroutine(HandleScoreRoutine());
	}

	private IEnumerator HandleScoreRoutine()
	{
		// WaitForSeconds follows Time.timeScale, so at 5x fast forward the 0.3 s delay passes in
		// about 0.06 s of real time.
		yield return new WaitForSeconds(javelinLandShowDelay);
		SetTimeScale(1f);
		// Throws counts every scored throw, including zero scores and competitor turns.
		// CompletedThrows counts only the player's own throws with a positive distance.
		Throws++;
		if(Dir.rules.FinalScore > 0f && ! Dir.gc.IsCompetitorsTurn)
			CompletedThrows++;
		
		// Write the record first to know if we are dealing with hacked version.
		CurrentThrowRecord.resultDistance = Dir.rules.FinalScore;
		CurrentThrowRecord.throwerId = Dir.acco.ThrowerId();
		CurrentThrowRecord.throwerSuperSkill = Dir.thrower.SuperSkill.ReadUnsafe();

		// Check if the simulated records would be hacked - this would only happen in free play.
		if(Dir.thrower.SuperSkill.Hacked())
		{
			// Change to client mode but do not touch the record as this way the server can do
			// the same simulation and notice the discrepancy for sure.
			Dir.acco.AddXiit("Thrower's super skill modified.");
			// The super skill is insane and probably just huge - use a dummy 0 for continued use.
			Dir.thrower.SuperSkill = (AntiXiitFloat)0;
		}

		bool shouldSave = false;
		if(Dir.gc.IsCompetitorsTurn)
		{
			// Do not calculate superskill / highscore for simulated throws. Or anything else for now.
			// This prevents some cheating at the moment (and shortens your record timespans, so
			// competition flips more often).
		}
		else
		{
			// The level's super skill distance is replaced only when the new score is strictly
			// greater than the current one.
			if(Dir.rules.FinalScore > Dir.acco.GetSuperSkillDistance(Dir.lev, Now, Now, true))
			{
				Dir.acco.SetSuperSkillDistance(Dir.lev, Now, Dir.rules.FinalScore, true);
				shouldSave = true;
			}

			// The reward is added to SafeCoins, not Coins.
			Dir.acco.Coins = Dir.acco.SafeCoins + Dir.rules.ThrowCoinReward;
			// Handle score does not do any network stats updates as that would spam the edit of the playerweekly collection per every final
			// score event. These should be managed by the caller, who knows when to group these events together (final score might also be doubled within the
			// same transaction by the server, who knows). Anyways - do no network stats updates of player's performance here.
			bool newHighScores = Dir.hsm.HandleScore(); // Automatically updates the target top entries too. AddWeeklyEarnings() unless already was added.

			Dir.hsm.AddWorldWeeklyEarnings(Dir.rules.ThrowCoinReward);

			// Save new score only when a new score is achieved (no point otherwise).
			if(Dir.rules.ThrowSuperSkillAdd > 0f || Dir.rules.ThrowCoinReward > 0)
				shouldSave = true;
		}
		
		// HandleFinalScore runs on every throw, competitor turns included, and can request a save
		// by itself.
		if(Dir.gc.HandleFinalScore())
			shouldSave = true;
		
		// The account update is sent at most once per throw, however many of the conditions above
		// asked for a save.
		if(shouldSave)
			Dir.am.OnAccountUpdated(Dir.acco);
	}

	public void SetThrow(bool disableMenus = true)
	{
		// ThrowNumber goes up before the new throw starts. Every running effect coroutine compares
		// it with the number it started on, so this increment is what ends the previous throw's
		// effects.
		ThrowNumber++;
		// Update the target top entries immediately upon entering a new throw - this will
		// catch on the highscores that the player has just beaten or ties with - we must not
		// wait until personal highscores are set as that should only be at finished throws
		// and has other effects as well. We need to keep the top entry fresh at all
		// times so the pbject won't jitter when player moves the throw distance indicator
		// around it.
		Dir.hsm.UpdateTargetTopEntries();
		StartCoroutine(SetThrowRoutine());
		if(disableMenus)
			Dir.mm.DisableMenus();
	}
	#endregion // Game flow
	
	#region Application lifecycle callbacks.
	void OnApplicationPause(bool paused)
	{
	}
	#endregion
	
	#region Ad timings
	public float TimeToNextInterstitial
	{
		get{
			float returnValue = 0f;

			bool showVideo = false; // We no longer use this ad type.

			// Select NextVideo time if we should offer a video next.
			float lastVideoTime = (Dir.adm == null ? Time.time : Mathf.Max(Dir.adm.LastVideoShownTime, Dir.adm.LastInterstitialShownTime));
			if(Dir.adm == null)
			{
				SLog.e("GameManager::TimeToNextInterstitial - Dir.adm (AdManager) is null! Returning 10 minutes.");
				return 1 * 10 * 60f;
			}
			if(Dir.acco == null)
			{
				SLog.e("GameManager::TimeToNextInterstitial - Dir.acco (OurPlayerAccount) is null!");
				// The result is the number of seconds until the next ad, negative once it is due.
				// For example, an ad shown at 300 s, with Time.time at 700, gives 300 + 600 - 700
				// = 200 s left.
				returnValue = lastVideoTime + 10 * 60f - Time.time;
			}
			else if(Dir.acco.SuperSkill < 2000f)
			{
				// At first game play video ads in increments of 10 minutes.
				if(showVideo)
					returnValue = lastVideoTime + 2 * 60f - Time.time;
				else
					returnValue = lastVideoTime + 10 * 60f - Time.time;
			}
			else if(lastVideoTime == 0)
			{
				// Show a faster ad for new players - at first game play video ads in increments of 4 minutes.
				if(showVideo)
					returnValue = lastVideoTime + 1 * 60f - Time.time;
				else
					returnValue = lastVideoTime + 4 * 60f - Time.time;
			}
			else
			{
				if(showVideo)
					returnValue = lastVideoTime + 2 * 60f - Time.time;
				else
					returnValue = lastVideoTime + 10 * 60f - Time.time;
			}
			
			return returnValue;
		}
	}
	
	public bool ShouldShowInterstitial()
	{
		if(Dir.acco.HasPurchases)
			return false; // No more ads for those who spend money in-game.

		float t = TimeToNextInterstitial;
		// A negative time means the interval has passed. Accounts with purchases never get
		// interstitials.
		bool returnValue = t < 0;
		
		return returnValue;
	}

	public bool ShouldAskRating()
	{
		bool returnValue = false;

		// Asking for a rating needs all of these: 15 or more throws, super skill of at least 1150,
		// and no earlier ask. It also needs either a second launch or more than 45 throws this
		// run.
		if(askRating && !RatingAsked && Throws >= 15 && Dir.acco.SuperSkill >= 1150f)
		{
			if(GameStartCount > 1 || Throws > 45)
			{
				float dist = Dir.rules.FinalScore;
				float? best = Dir.hsm.FriendDailyTop.GetBestScore(Dir.hsm.EntryId);

				// The rating is asked only when this throw equals the player's best daily friend
				// score.
				if(dist == best && best != null)
				{
					if(Dir.hsm.FriendDailyTop.PrevScore != null) // Not first place.
						returnValue = true;
				}
			}
		}

		return returnValue;
	}

	#endregion // Ad timings

	public void OpenGameFacebookPage()
	{
		string gameFbId = "YOUR_GAME_FACEBOOK_PAGE_ID"; // Javelin Masters 3 Android
		string gameFbUri = "javelinmasters";
		GameAnalytics.NewDesignEvent("OpenFacebook:Javelin", GameStartCount);

		Dir.share.LaunchFacebook(gameFbUri, gameFbId);
	}
	
	public void OpenValrerexFacebookPage()
	{
		string gameFbId = "YOUR_PUBLISHER_FACEBOOK_PAGE_ID";
		string gameFbUri = "Valrerex";
		GameAnalytics.NewDesignEvent("OpenFacebook:Valrerex", GameStartCount);
		
		Dir.share.LaunchFacebook(gameFbUri, gameFbId);
	}

	#region Miscellaneous functions

	public void SetTimeScale(float newTimeScale)
	{
		Time.timeScale = newTimeScale;
	}

	public bool HasStartupParam(string paramName)
	{
		string[] args = System.Environment.GetCommandLineArgs();
		int index = System.Array.IndexOf(args, paramName);
		
		return index >= 0;
	}
	
	public string ReadStartupParamValue(string paramName)
	{
		string[] args = System.Environment.GetCommandLineArgs();
		int index = System.Array.IndexOf(args, paramName);
		// The value must be the next argument after the name. For example, a name found at index 3
		// needs at least 5 arguments; otherwise the app quits and null is returned.
		if(index < 0 || args.Length < index + 2)
		{
			SLog.e("GameManager::ReadStartupParamValue - parameter value missing for '" +
			          paramName + "'. Separate the value by space. Quitting.");
			QuitApplication();
			return null;
		}
		
		return args[index + 1];
	}
	
	// Aggregated system information
	public string GetDefaultCountryCode()
	{
		string country = null;
		using (AndroidJavaClass cls_Locale = new AndroidJavaClass( "java.util.Locale" ))
		{
			using (AndroidJavaObject obj_Locale = cls_Locale.CallStatic<AndroidJavaObject>( "getDefault" ))
			{
				country = obj_Locale.Call<string>( "getCountry" );
			}
		}
		
		// If not available, default to United States.
		if(String.IsNullOrEmpty(country))
			country = "US";
		return country;
	}

	private string ResolveCountryCode(string locationName)
	{
		// Names and Abbreviations are read as parallel arrays. The first name contained in
		// locationName wins; null is returned if none match.
		int index = 0;
		foreach(string name in CountryArrays.Names)
		{
			if(locationName.Contains(name))
			{
				string countryCode = CountryArrays.Abbreviations[index];
				return countryCode;
			}
			index++;
		}
		return null;
	}

	public Sprite GetCountryFlagSprite(string countryCode)
	{
		return PhocaFlags.GetCountryFlagSprite(countryCode.ToLower());
	}

	public Sprite GetLanguageFlagSprite(string languageCode)
	{
		return PhocaFlags.GetCountryFlagSprite(languageCode.ToLower());
	}
	
	#endregion
	
	#region Application closing / global things.
	public void QuitApplication()
	{
		// Any save in progress is finished before quitting.
		if(Dir.save.IsSaveInProgress())
			Dir.save.WaitForSaveToFinish();
		Application.Quit();
	}
	#endregion // Application closing / global things.

	#region Settings
	public void ToggleSounds()
	{
		if(audioEnabled)
		{
			// Sound is switched through the global listener volume, so music and effects go silent
			// together.
			AudioListener.volume = 0;
			audioEnabled = false;
		}
		else
		{
			AudioListener.volume = 1f;
			audioEnabled = true;
		}
		GameAnalytics.NewDesignEvent("Settings:Sounds:" + (audioEnabled ? "On" : "Off"), GameStartCount);
	}

	public bool IsAudioEnabled()
	{
		return audioEnabled;
	}

	private bool audioEnabled = true;

	#endregion // Settings

	#region iOS device / system detection

	public int GetIosVersion()
	{
		string os = SystemInfo.operatingSystem;
		// The first run of digits in the OS string is used. If nothing can be parsed, the result
		// is 7.
		string firstDigits = Regex.Match(os, @"\d+").ToString();
		if(!String.IsNullOrEmpty(firstDigits))
		{
			int value = 0;
			bool success = Int32.TryParse(firstDigits, out value);
			if(success)
				return value;
			else
				// SLog the error.
				SLog.e("GameManager::GetIosVersion - could not parse integer from '" + firstDigits + "'");
		}
		else
		{
			// SLog the error.
			SLog.e("GameManager::GetIosVersion - could not find first number from OS string");
		}
		// Default to iOS 7.
		return 7;
	}

	#endregion // iOS device / system detection

	private FastBloom BloomEffect
	{
		get{
			// The lookup is cached, and retried while no camera or component has been found.
			if(_bloomEffect == null && Camera.main != null)
				_bloomEffect = Camera.main.GetComponent<FastBloom>();
			return _bloomEffect;
		}
	}

	private Vignetting VignettingEffect
	{
		get{
			if(_vignettingEffect == null && Camera.main != null)
				_vignettingEffect = Camera.main.GetComponent<Vignetting>();
			return _vignettingEffect;
		}
	}
	
	public void LockScreenRotation()
	{
		using (AndroidJavaClass cls_Activity = new AndroidJavaClass( "com.selsaren.javelinmasters3.JavelinActivity" ))
		{
			// The current landscape side is kept when the rotation is locked.
			bool right = cls_Activity.CallStatic<bool>( "IsOrientationLandscapeRight" );
			if(right)
				Screen.orientation = ScreenOrientation.LandscapeRight;
			else
				Screen.orientation = ScreenOrientation.LandscapeLeft;
		}
	}
	
	public void UnlockScreenRotation()
	{
		Screen.orientation = ScreenOrientation.AutoRotation;
	}

	public bool IsValidPublicName(string name)
	{
		// A name needs 3 to 20 characters and must not start with "guest" in any letter case. It
		// is uppercased before the glyph check, so lowercase letters are checked against the
		// uppercase entries.
		return !String.IsNullOrEmpty(name) && name.Length >= 3 && name.Length <= 20 && !name.StartsWith("guest", true, CultureInfo.InvariantCulture) && !NameHasUnsupportedCharacters(name.ToUpper());
	}

	public bool NameHasUnsupportedCharacters(string name)
	{
		if(String.IsNullOrEmpty(name))
			return false;
		
		char[] nameChars = name.ToCharArray();
		for(int i = 0; i < nameChars.Length; i++)
		{
			// Any character not in the glyph set makes the name unsupported.
			if(System.Array.IndexOf(SupportedCharacters, nameChars[i]) < 0)
				return true;
		}
		
		return false;
	}

	// More games icon on splash screen.
	public void OpenSelsarenGames()
	{
		GameAnalytics.NewDesignEvent("SelsarenGames", GameStartCount);
		Application.OpenURL(@"market://search?q=pub:Selsaren");
	}

	public void OpenValrerexGames()
	{
		GameAnalytics.NewDesignEvent("ValrerexGames", GameStartCount);
		Application.OpenURL("market://search?q=pub:Valrerex");
	}

	public void OpenRating()
	{
		askRating = false;
		Application.OpenURL(@"market://details?id=com.valrerex.javelinmasters3");
	}

	public void OpenUpdate()
	{
		Application.OpenURL(@"market://details?id=com.valrerex.javelinmasters3");
	}
}
