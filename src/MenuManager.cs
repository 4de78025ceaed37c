/*
 * Opens the game's menus one at a time. ShowMenu closes every other enabled menu it has seen,
 * trims the history back to the requested menu, adds it as the newest and opens it. PopMenu steps
 * back through that history, and DisableMenus clears it. Most public Show methods first put their
 * arguments into the menu's fields or into static properties on its class, then call ShowMenu.
 * Menus report opening and closing through OnMoved, which this manager turns into its two callback
 * events.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using ElriNex;

/// <summary>
/// Holds the menus and opens them one at a time: showing a menu closes the one that was open. Keeps
/// the menus shown since the last DisableMenus so PopMenu can go back.
/// </summary>
public class MenuManager : MonoBehaviour
{
	/// <summary>
	/// The kind of change passed to EventCallbacks.
	/// </summary>
	public enum EventType { Enabled, Disabled }
	public delegate void MenuEventHandler(EventType eventType, MenuController menu);

	// Fired when a menu has finished opening or closing.
	public MenuEventHandler EventCallbacks;
	// Fired when a menu has finished opening.
	public MenuController.MenuEventHandler EnableMenuCallbacks;

	/// <summary>
	/// Each gradient uses one color on all four corners.
	/// </summary>
	public VertexGradient goldGradient = new VertexGradient(new Color(1f, 0.84f, 0f));
	public VertexGradient greenGradient = new VertexGradient(new Color(0.3f, 0.9f, 0.3f));
	public VertexGradient redGradient = new VertexGradient(new Color(0.9f, 0.2f, 0.2f));
	public VertexGradient silverGradient = new VertexGradient(new Color(0.75f, 0.75f, 0.75f));
	public VertexGradient whiteGradient = new VertexGradient(Color.white);
	public VertexGradient whiteGoldGradient = new VertexGradient(new Color(1f, 0.95f, 0.75f));

	public StartMenuController startMenu;
	public SettingsMenuController settingsMenu;
	public LanguageMenuController languageMenu;
	public AdjustControlsMenuController adjustControlsMenu;
	public GameInfoMenuController gameInfoMenu;
	public PlayerProfileMenuController profileMenu;
	public NationalityMenuController nationalitySelectionMenu;
	public AccountIssueMenuController accountIssueMenu;
	public PlayerCombineMenuController playerCombineMenu;
	public PlayerInfoMenuController playerInfoMenu;
	public ShopRootMenuController shopRootMenu;
	public EquipmentMenuController equipmentMenu;
	public EquipmentInfoMenuController equipmentInfoMenu;
	public IncentiveEquipmentMenuController incentiveEquipmentMenu;
	public ThrowersMenuController throwersMenu;
	public ThrowerMenuController throwerMenu;
	public ThrowerUpgradeMenuController throwerUpgradeMenu;
	public ThrowerGoodieMenuController throwerGoodieMenu;
	public BuyMenuController buyMenu;
	public PurchasedMenuController purchasedMenu;
	public SuperSkillInfoMenuController superSkillInfoMenu;
	public AchievementsMenuController achievementsMenu;
	public LeagueStandingsMenuController leagueStandingsMenu;
	public LeagueChangedMenuController leagueChangedMenu;
	public TopsMenuController topsMenu;
	public OfferCompetitionMenuController offerCompetitionMenu;
	public ThrowResultMenuController throwResultMenu;
	public CompetitionResultMenuController competitionResultMenu;
	public AskRatingMenuController askRatingMenu;
	public AbortSessionMenuController abortSessionMenu;
	public UpdateGameMenuController updateGameMenu;
	public OnlineStartMenuController onlineStartMenu;
	public EnterOnlineCompetitionMenuController enterOnlineCompetitionMenu;
	public JoinFriendGameMenuController joinFriendGameMenu;
	public StartFriendGameMenuController startFriendGameMenu;
	public FriendGameWaitingMenuController friendGameWaitingMenu;
	public FriendRoomClosedMenuController friendRoomClosedMenu;
	public OnlineGameStartsMenuController onlineGameStartsMenu;
	public OnlineGameFinishedMenuController onlineGameFinishedMenu;
	public OnlineStandingsMenuController onlineStandingsMenu;
	public ConnectingMenuController connectingMenu;
	public ReconnectingMenuController reconnectingMenu;
	public LoginRejectedMenuController loginRejectedMenu;
	public ReportAbuseMenuController reportAbuseMenu;
	public AbuseNotifyMenuController abuseNotifyMenu;

	// Every menu this manager has opened, and the ones shown since the last DisableMenus (last = current).
	List<MenuController> knownMenus = new List<MenuController>();
	/// <summary>
	/// Entries are unique: ShowMenu cuts the list back to a menu before adding it again.
	/// </summary>
	List<MenuController> history = new List<MenuController>();

	// Each menu stands as a root of its own, as its parts expect (ContinuingCounterField finds its
	// window on transform.root), and is kept across level loads as the manager is.
	void Awake()
	{
		// The search includes inactive children; only the direct children of this object are
		// detached.
		foreach (MenuController menu in GetComponentsInChildren<MenuController>(true))
			if (menu.transform.parent == transform)
			{
				// Passing false keeps the menu's local position, rotation and scale as its new
				// world values.
				menu.transform.SetParent(null, false);
				DontDestroyOnLoad(menu.gameObject);
			}
	}

	#region Menu state
	/// <summary>
	/// True while the menu is open or opening, false once it starts closing.
	/// </summary>
	public bool IsMenuEnabled(MenuController menu)
	{
		// A null menu counts as not enabled.
		return menu != null && menu.gameObject.activeInHierarchy && menu.currentOperation != WindowController.WindowOperation.deactivating;
	}

	/// <summary>
	/// The enabled menus, the latest shown first.
	/// </summary>
	public List<MenuController> ActiveMenus
	{
		// Only menus in the history are counted, so a menu opened without ShowMenu is left out.
		get
		{
			List<MenuController> active = new List<MenuController>();
			for (int i = history.Count - 1; i >= 0; i--)
				if (IsMenuEnabled(history[i]))
					active.Add(history[i]);
			return active;
		}
	}

	/// <summary>
	/// Builds the full ActiveMenus list on each read.
	/// </summary>
	public bool IsAnyMenuActive { get { return ActiveMenus.Count > 0; } }

	/// <summary>
	/// Closes every menu, back to the game.
	/// </summary>
	public void DisableMenus()
	{
		// Every enabled menu this manager has opened is closed, whether or not it is in the
		// history.
		foreach (MenuController menu in knownMenus)
			if (IsMenuEnabled(menu))
				menu.DeactivateWindow();
		// With the history empty, PopMenu has nothing to go back to until a menu is shown again.
		history.Clear();
	}

	/// <summary>
	/// Goes back to the menu shown before the current one.
	/// </summary>
	public void PopMenu()
	{
		// Going back needs a current menu and one before it.
		if (history.Count < 2)
		{
			SLog.e("MenuManager::PopMenu - no earlier menu to go back to.");
			return;
		}
		// Example: with history [Start, Settings, Language], Language is removed, and
		// ShowMenu(Settings) cuts the list to [Start] and adds Settings back, closing Language and
		// leaving Settings open.
		history.RemoveAt(history.Count - 1);
		ShowMenu(history[history.Count - 1]);
	}

	/// <summary>
	/// Closes the other menus and opens this one; a menu already open is left as it is.
	/// </summary>
	void ShowMenu(MenuController menu)
	{
		// OnMoved is subscribed once per menu, when the menu is first shown, so each event fires
		// its callbacks only once.
		if (!knownMenus.Contains(menu))
		{
			knownMenus.Add(menu);
			menu.OnMoved += OnMenuMoved;
		}
		// Every other enabled menu starts closing before the wanted one opens.
		foreach (MenuController other in knownMenus)
			if (other != menu && IsMenuEnabled(other))
				other.DeactivateWindow();
		// Showing a menu already in the history drops it and everything after it: [Start, Shop,
		// Equipment, Buy] showing Shop becomes [Start, Shop].
		int index = history.IndexOf(menu);
		if (index >= 0)
			history.RemoveRange(index, history.Count - index);
		history.Add(menu);
		// A menu still open is not activated again, so values set just before this call are not
		// applied through ActivateWindow.
		if (!IsMenuEnabled(menu))
			menu.ActivateWindow();
	}

	void OnMenuMoved(MenuController menu)
	{
		// The event type comes from the menu's own activeSelf at the moment OnMoved fires.
		EventType type = menu.gameObject.activeSelf ? EventType.Enabled : EventType.Disabled;
		// The open-only callback runs before the general one.
		if (type == EventType.Enabled && EnableMenuCallbacks != null)
			EnableMenuCallbacks(menu);
		if (EventCallbacks != null)
			EventCallbacks(type, menu);
	}
	#endregion

	#region Start, settings and profile
	public void ShowStartMenu() { ShowMenu(startMenu); }
	public void ShowSettingsMenu() { ShowMenu(settingsMenu); }
	public void ShowLanguageMenu() { ShowMenu(languageMenu); }
	public void ShowAdjustControlsMenu() { ShowMenu(adjustControlsMenu); }
	public void ShowGameInfoMenu() { ShowMenu(gameInfoMenu); }
	public void ShowNationalitySelectionMenu() { ShowMenu(nationalitySelectionMenu); }
	public void ShowAccountIssueMenu() { ShowMenu(accountIssueMenu); }
	public void ShowUpdateGameMenu() { ShowMenu(updateGameMenu); }
	public void ShowLeagueChangedMenu() { ShowMenu(leagueChangedMenu); }
	public void ShowAchievementsMenu() { ShowMenu(achievementsMenu); }

	/// <summary>
	/// A null competition clears any wanted competition left from an earlier opening.
	/// </summary>
	public void ShowProfileMenu() { ShowProfileMenu(null); }

	public void ShowProfileMenu(OurWebScore wantedCompetition)
	{
		// Set before ShowMenu so the menu has it when it opens.
		profileMenu.WantedCompetition = wantedCompetition;
		ShowMenu(profileMenu);
	}

	public void ShowPlayerInfoMenu(string playerId)
	{
		// AccountId is set on the class, not on the menu instance, as the other static mode and id
		// properties below are.
		PlayerInfoMenuController.AccountId = playerId;
		ShowMenu(playerInfoMenu);
	}

	/// <summary>
	/// The menu starts a coroutine as it is set, so it is opened first.
	/// </summary>
	public void ShowPlayerCombineMenu(OurPlayerAccount localAcco, Credential cred, OurPlayerAccount remoteAcco)
	{
		// A method other than the three leaves the menu open with no accounts set and logs an
		// error.
		ShowMenu(playerCombineMenu);
		if (cred.Method == AuthMethod.Facebook)
			playerCombineMenu.SetMenuFB(localAcco, remoteAcco);
		else if (cred.Method == AuthMethod.GameCenter)
			playerCombineMenu.SetMenuGC(localAcco, remoteAcco);
		else if (cred.Method == AuthMethod.GooglePlayGames)
			playerCombineMenu.SetMenuGPG(localAcco, remoteAcco);
		else
			SLog.e("MenuManager::ShowPlayerCombineMenu - unsupported method " + cred.Method + ".");
	}
	#endregion

	#region Shop
	public void ShowShopRootMenu() { ShowMenu(shopRootMenu); }
	public void ShowEquipmentMenu() { ShowMenu(equipmentMenu); }
	public void ShowThrowersMenu() { ShowMenu(throwersMenu); }

	public void ShowEquipmentInfoMenu(JavelinEquipment equipment)
	{
		// GoingOnline is reset here so a flag from an earlier online-pass opening does not carry
		// over.
		equipmentInfoMenu.GoingOnline = false;
		equipmentInfoMenu.Equipment = equipment;
		ShowMenu(equipmentInfoMenu);
	}

	/// <summary>
	/// The equipment menu for an item that is needed to go online.
	/// </summary>
	public void ShowOnlinePassMenu(JavelinEquipment equipment)
	{
		// The same menu as ShowEquipmentInfoMenu, with GoingOnline set to true.
		equipmentInfoMenu.GoingOnline = true;
		equipmentInfoMenu.Equipment = equipment;
		ShowMenu(equipmentInfoMenu);
	}

	public void ShowIncentiveEquipmentMenu(JavelinEquipment equipment)
	{
		incentiveEquipmentMenu.Equipment = equipment;
		ShowMenu(incentiveEquipmentMenu);
	}

	/// <summary>
	/// Null clears any equipment left from an earlier opening.
	/// </summary>
	public void ShowSuperSkillInfoMenu() { ShowSuperSkillInfoMenu(null); }

	public void ShowSuperSkillInfoMenu(JavelinEquipment equipment)
	{
		// Equipment is set on the class, like the other static properties here.
		SuperSkillInfoMenuController.Equipment = equipment;
		ShowMenu(superSkillInfoMenu);
	}

	public void ShowThrowerMenu(string throwerId)
	{
		// The thrower id is set on the class before the menu opens.
		ThrowerMenuController.ThrowerId = throwerId;
		ShowMenu(throwerMenu);
	}

	/// <summary>
	/// Both upgrade views use one menu and differ only in the mode.
	/// </summary>
	public void ShowStrengthUpgradeMenu(string throwerId) { ShowThrowerUpgradeMenu(throwerId, ThrowerUpgradeMenuController.Mode.Strength); }
	public void ShowSpeedUpgradeMenu(string throwerId) { ShowThrowerUpgradeMenu(throwerId, ThrowerUpgradeMenuController.Mode.Speed); }

	void ShowThrowerUpgradeMenu(string throwerId, ThrowerUpgradeMenuController.Mode mode)
	{
		// The id and the mode are both set before ShowMenu, so neither is left from an earlier
		// opening.
		ThrowerUpgradeMenuController.ThrowerId = throwerId;
		ThrowerUpgradeMenuController.CurrentMode = mode;
		ShowMenu(throwerUpgradeMenu);
	}

	/// <summary>
	/// Rage, Zen and Bunny share one menu, chosen by the mode.
	/// </summary>
	public void ShowThrowerRageMenu(string throwerId) { ShowThrowerGoodieMenu(throwerId, ThrowerGoodieMenuController.Mode.Rage); }
	public void ShowThrowerZenMenu(string throwerId) { ShowThrowerGoodieMenu(throwerId, ThrowerGoodieMenuController.Mode.Zen); }
	public void ShowThrowerBunnyMenu(string throwerId) { ShowThrowerGoodieMenu(throwerId, ThrowerGoodieMenuController.Mode.Bunny); }

	void ShowThrowerGoodieMenu(string throwerId, ThrowerGoodieMenuController.Mode mode)
	{
		ThrowerGoodieMenuController.ThrowerId = throwerId;
		ThrowerGoodieMenuController.CurrentMode = mode;
		ShowMenu(throwerGoodieMenu);
	}

	// The buy and purchased menus are told what the coins are wanted for; the rest is cleared.
	public void ShowBuyMenu(JavelinEquipment equipment, bool goingOnline) { ShowBuyMenu(equipment, goingOnline, null, null, 0, null, 0); }
	/// <summary>
	/// Each overload sets one reason for the purchase and passes null, false or 0 for the others.
	/// </summary>
	public void ShowBuyMenu(Thrower thrower) { ShowBuyMenu(null, false, thrower, null, 0, null, 0); }
	public void ShowBuyMenu(OurWebScore competition) { ShowBuyMenu(null, false, null, competition, 0, null, 0); }
	public void ShowBuyMenu(OnlineGameWebObject friendGame) { ShowBuyMenu(null, false, null, null, 0, friendGame, 0); }
	public void ShowBuyMenuOG(int buyInCoins) { ShowBuyMenu(null, false, null, null, buyInCoins, null, 0); }
	public void ShowBuyMenuFG(int createCoins) { ShowBuyMenu(null, false, null, null, 0, null, createCoins); }

	/// <summary>
	/// Example: ShowBuyMenuOG(200) sets OnlineBuyInCoins to 200 and every other field to null,
	/// false or 0.
	/// </summary>
	void ShowBuyMenu(JavelinEquipment equipment, bool goingOnline, Thrower thrower, OurWebScore competition, int buyInCoins, OnlineGameWebObject friendGame, int createCoins)
	{
		// All seven fields are written on every call, so nothing stays from an earlier opening.
		buyMenu.WantedEquipment = equipment;
		buyMenu.GoingOnline = goingOnline;
		buyMenu.WantedThrower = thrower;
		buyMenu.WantedCompetition = competition;
		buyMenu.OnlineBuyInCoins = buyInCoins;
		buyMenu.OnlineFriendGame = friendGame;
		buyMenu.CreateFriendGameCoins = createCoins;
		ShowMenu(buyMenu);
	}

	/// <summary>
	/// The parameterless form sets no reason at all.
	/// </summary>
	public void ShowPurchasedMenu() { ShowPurchasedMenu(null, false, null, null, 0, null, 0); }
	public void ShowPurchasedMenu(JavelinEquipment equipment, bool goingOnline) { ShowPurchasedMenu(equipment, goingOnline, null, null, 0, null, 0); }
	public void ShowPurchasedMenu(Thrower thrower) { ShowPurchasedMenu(null, false, thrower, null, 0, null, 0); }
	public void ShowPurchasedMenu(OurWebScore competition) { ShowPurchasedMenu(null, false, null, competition, 0, null, 0); }
	public void ShowPurchasedMenu(OnlineGameWebObject friendGame) { ShowPurchasedMenu(null, false, null, null, 0, friendGame, 0); }
	public void ShowPurchasedMenuOG(int buyInCoins) { ShowPurchasedMenu(null, false, null, null, buyInCoins, null, 0); }
	public void ShowPurchasedMenuFG(int createCoins) { ShowPurchasedMenu(null, false, null, null, 0, null, createCoins); }

	/// <summary>
	/// Mirrors ShowBuyMenu's fields, so the purchased menu gets the same reason the buy menu had.
	/// </summary>
	void ShowPurchasedMenu(JavelinEquipment equipment, bool goingOnline, Thrower thrower, OurWebScore competition, int buyInCoins, OnlineGameWebObject friendGame, int createCoins)
	{
		purchasedMenu.WantedEquipment = equipment;
		purchasedMenu.GoingOnline = goingOnline;
		purchasedMenu.WantedThrower = thrower;
		purchasedMenu.WantedCompetition = competition;
		purchasedMenu.OnlineBuyInCoins = buyInCoins;
		purchasedMenu.OnlineFriendGame = friendGame;
		purchasedMenu.CreateFriendGameCoins = createCoins;
		ShowMenu(purchasedMenu);
	}
	#endregion

	#region Local games and lists
	public void ShowThrowResultMenu() { ShowMenu(throwResultMenu); }
	public void ShowCompetitionResultMenu() { ShowMenu(competitionResultMenu); }
	public void ShowAskRatingMenu() { ShowMenu(askRatingMenu); }
	public void ShowAbortSessionMenu() { ShowMenu(abortSessionMenu); }

	/// <summary>
	/// The competitor's entry is set before ShowMenu so the offer menu has it when it opens.
	/// </summary>
	public void ShowOfferCompetitionMenu(OurWebScore competitorsEntry)
	{
		offerCompetitionMenu.CompetitorsEntry = competitorsEntry;
		ShowMenu(offerCompetitionMenu);
	}

	public void ShowLeagueStandingsMenu(LeagueStandingsMenuController.Mode mode)
	{
		// The mode is set on the class; the same menu serves each standings mode.
		LeagueStandingsMenuController.CurrentMode = mode;
		ShowMenu(leagueStandingsMenu);
	}

	public void ShowTopsMenu(TopsMenuController.Mode mode)
	{
		// The mode is set on the class; the same menu serves each tops mode.
		TopsMenuController.CurrentMode = mode;
		ShowMenu(topsMenu);
	}
	#endregion

	#region Online
	public void ShowOnlineStartMenu() { ShowMenu(onlineStartMenu); }
	public void ShowJoinFriendGameMenu() { ShowMenu(joinFriendGameMenu); }
	public void ShowStartFriendGameMenu() { ShowMenu(startFriendGameMenu); }
	public void ShowFriendGameWaitingMenu() { ShowMenu(friendGameWaitingMenu); }
	public void ShowOnlineGameStartsMenu() { ShowMenu(onlineGameStartsMenu); }
	public void ShowOnlineGameFinishedMenu() { ShowMenu(onlineGameFinishedMenu); }
	public void ShowOnlineStandingsMenu() { ShowMenu(onlineStandingsMenu); }
	public void ShowConnectingMenu() { ShowMenu(connectingMenu); }
	public void ShowReconnectingMenu() { ShowMenu(reconnectingMenu); }
	public void ShowLoginRejectedMenu() { ShowMenu(loginRejectedMenu); }
	public void ShowAbuseNotifyMenu() { ShowMenu(abuseNotifyMenu); }

	/// <summary>
	/// The buy-in lays out the buttons by what is shown, so it is set once the menu is open.
	/// </summary>
	public void ShowEnterOnlineCompetitionMenu(int buyIn)
	{
		// If the menu was already open, ShowMenu leaves it as it is and only BuyIn changes.
		ShowMenu(enterOnlineCompetitionMenu);
		enterOnlineCompetitionMenu.BuyIn = buyIn;
	}

	public void ShowReportAbuseMenu(ConsoleMessage message)
	{
		// The reported message is set before ShowMenu so the menu has it when it opens.
		reportAbuseMenu.ReportedMessage = message;
		ShowMenu(reportAbuseMenu);
	}

	public void ShowFriendRoomDroppedMenu()
	{
		// This must come before ShowMenu, since the menu's ActivateWindow reads OrganizerLeft to
		// pick its message; if the menu is already open, it is not activated again and its text
		// stays.
		friendRoomClosedMenu.OrganizerLeft = false;
		ShowMenu(friendRoomClosedMenu);
	}

	public void ShowFriendRoomOrganizerLeftMenu()
	{
		// Same menu as ShowFriendRoomDroppedMenu, with OrganizerLeft set to true so the "left"
		// message is shown.
		friendRoomClosedMenu.OrganizerLeft = true;
		ShowMenu(friendRoomClosedMenu);
	}
	#endregion
}
