/*
 * Drives the start menu: it binds level items to the game's levels and shows either a welcome text
 * or today's best league total with the weekly rank. It flags the shop button when coins rise past
 * equipment costs, and shows a "+N" earnings text with a cash sound when the player's coin target
 * rises. ActivateWindow subscribes to the coin callback and DeactivateWindow removes it, so the
 * two must stay paired. Each frame, Update first routes to any pending menu, then refreshes the
 * texts, at most once per second.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using ElriNex;
using GameAnalyticsSDK;

/// <summary>
/// Specialized controller for StartMenu.
/// </summary>
public class StartMenuController : MenuController {
	// Game Menu
	public TextMeshProUGUI welcomeText;
	public ElriNex.CounterField totalCounter;
	public TextMeshProUGUI totalText;
	public TextMeshProUGUI targetText;

	// Levels Menu
	public MenuLevelItemController[] levelItems;

	// Cash Colonel
	public TextMeshProUGUI shopButtonText;
	public Animator shopButtonAnimator;
	public AudioClip[] cashierClinks;
	public TextMeshProUGUI earningsText;

	// League/COmpetition
	public Button competitionsButton;

	/// <summary>
	/// Static, so these survive between openings. The total counter restarts at the last shown
	/// score, and coin changes are measured against the count seen at the previous shop-button
	/// refresh.
	/// </summary>
	static float lastShownTotalScore;
	static int lastShopUpdateCoins;
	float _lastUpdateTime;

	public override void ActivateWindow() {
		for (int i = 0; i < levelItems.Length; ++i) {
			levelItems[i].Level = Dir.gm.levels[i];
		}

		totalCounter.Init(lastShownTotalScore);
		earningsText.gameObject.SetActive(false);

		shopButtonText.text = OurTools.Translate("Shop_Heading");
		shopButtonAnimator.enabled = false;

		UpdateTexts();

		// Removed again in DeactivateWindow. Subscribing on each activation without that would
		// stack handlers and show the earnings popup several times.
		PlayerCoinsCounterField.CountTargetChangedCallbacks += OnPlayerCoinsCountTargetChanged;
		base.ActivateWindow();
	}

	public override void DeactivateWindow() {
		PlayerCoinsCounterField.CountTargetChangedCallbacks -= OnPlayerCoinsCountTargetChanged;
		base.DeactivateWindow();
	}

	private void OnPlayerCoinsCountTargetChanged(int prevValue, int newValue) {
		// The popup appears only for coin increases, only while the menu is visible and only after
		// at least one throw. For example, a target moving from 120 to 150 shows "+30". Playing
		// the animation from time 0 restarts it if it is already running.
		if (this.gameObject.activeInHierarchy && newValue > prevValue && Dir.gm.Throws > 0) {
			var earnings = "+" + (newValue - prevValue);
			this.earningsText.gameObject.SetActive(true);
			this.earningsText.text = earnings;
			this.earningsText.GetComponent<Animator>().Play("EarningsTextAnimation", 0, 0);
			this.gameObject.GetComponent<AudioSource>().PlayOneShot(cashierClinks.RandomSelect());
		}
	}

	void Update() {
		if (currentOperation != ElriNex.WindowController.WindowOperation.none)
			return;

		if (Input.GetKeyDown(KeyCode.Escape)) {
			Settings();
		} else if (Dir.gm.ObsoleteClient && !Dir.gm.ObsoleteClientNotified) {
			Dir.mm.ShowUpdateGameMenu();
		} else {
			bool leagueChanged = false;
			// A league change is announced only when the ranking league differs from the one the
			// player was informed of, super skill is at least 2000, and the weekly top exists with
			// this entry's best score above 210.
			if (Dir.acco.RankingLeague != Dir.acco.InformedRankingLeague && Dir.acco.SuperSkill >= 2000f && Dir.hsm.LeagueWeeklyTop != null) {
				float? weeklyBest = Dir.hsm.LeagueWeeklyTop.GetBestScore(Dir.hsm.EntryId);
				leagueChanged = weeklyBest.HasValue && weeklyBest.Value > 210f;
			}

			if (leagueChanged) {
				Dir.mm.ShowLeagueChangedMenu();
			} else if (Dir.iap.succeededPurchases.Count > 0 || Dir.iap.failedPurchases.Count > 0) {
				Dir.mm.ShowPurchasedMenu();
			}
		}
		UpdateTexts();
	}

	/// <summary>
	/// Runs at most once per second of real time. With the last run at 10.2 s, a call at 10.9 s
	/// returns at once, while the first call (stamp still 0) always runs. Without a best daily
	/// league score it shows the welcome text; otherwise it shows the score counter and the weekly
	/// rank.
	/// </summary>
	private void UpdateTexts() {
		// Real-time refresh not needed.
		if (this._lastUpdateTime != 0 && Time.realtimeSinceStartup - this._lastUpdateTime < 1f) {
			return;
		}
		this._lastUpdateTime = Time.realtimeSinceStartup;

		if (Dir.hsm.LeagueDailyTop == null || Dir.hsm.LeagueDailyTop.GetBestScore(Dir.hsm.EntryId) == null) {
			this.welcomeText.gameObject.SetActive(true);
			this.totalCounter.gameObject.SetActive(false);
			this.totalText.gameObject.SetActive(false);

			targetText.text = OurTools.Translate("Start_Click location and start throwing");
		} else {
			this.welcomeText.gameObject.SetActive(false);
			this.totalCounter.gameObject.SetActive(true);
			this.totalText.gameObject.SetActive(true);

			float? score = Dir.hsm.LeagueDailyTop.GetBestScore(Dir.hsm.EntryId);
			StartMenuController.lastShownTotalScore = score.Value;
			int weekdOfWeek = ElriNex.Times.GetDayOfWeek(Dir.gm.Now);
			int? rank = Dir.hsm.GetWeeklyRank(weekdOfWeek);
			this.totalCounter.CountTarget = score.Value;
			// Rank 0 reads as the week's best, in green. Any other rank is passed one-based, so
			// rank 2 is passed as "3".
			if (rank == 0) {
				targetText.text = OurTools.Translate("Start_Best total this week");
				targetText.colorGradient = Dir.mm.greenGradient;
			} else {
				targetText.text = OurTools.Translate("Start_N. best total this week", (rank + 1).ToString());
			}
		}

		UpdateShopButtonText();
	}

	/// <summary>
	/// Compares current coins with the count from the previous refresh. On a rise, the button
	/// switches to the green new-items heading and starts animating if some equipment in
	/// GetPurchaseableEquipment costs more than the previous count and the account has nothing
	/// better. For example, coins going from 300 to 500 with an item costing 400. On a fall it
	/// returns to the gold plain heading; equal counts change nothing.
	/// </summary>
	void UpdateShopButtonText() {
		int shownCoins = Dir.acco.Coins;
		// Coin increase
		if (shownCoins > lastShopUpdateCoins) {
			List<JavelinEquipment> purchaseableEquipment = Dir.gm.GetPurchaseableEquipment(Dir.acco);
			for (int i = 0; i < purchaseableEquipment.Count; i++) {
				var equipment = purchaseableEquipment[i];
				// Equipment cost reached with new coins
				if (equipment.costCoins > lastShopUpdateCoins && !Dir.acco.HasBetterEquipment(equipment)) {
					shopButtonText.text = OurTools.Translate("Shop_Heading New Items Available");
					shopButtonText.colorGradient = Dir.mm.greenGradient;
					shopButtonAnimator.enabled = true;
					break;
				}
			}
		} // Coin decrease
		else if (shownCoins < lastShopUpdateCoins) {
			shopButtonText.text = OurTools.Translate("Shop_Heading");
			shopButtonText.colorGradient = Dir.mm.goldGradient;
		}

		lastShopUpdateCoins = shownCoins;
	}

	public void Settings() {
		Dir.mm.ShowSettingsMenu();
	}

	public void Shop() {
		Dir.mm.ShowShopRootMenu();
	}

	public void Achievements() {
		Dir.mm.ShowAchievementsMenu();
	}

	public void LeagueStandings() {
		Dir.mm.ShowLeagueStandingsMenu(LeagueStandingsMenuController.Mode.Daily);
	}

	public void GoOnline() {
		Dir.gm.GoOnline();
	}
}
