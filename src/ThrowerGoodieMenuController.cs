/*
 * Shows one optional thrower extra, picked by the static mode (Rage, Zen or Bunny) for the thrower
 * in the static ThrowerId. The player can buy it with coins, switch it on or off, or go get more
 * coins. SetMenu lays out visuals, texts and sound for the mode and shows exactly one of four
 * buttons. Each action changes the account, reopens the thrower menu and reports the account
 * update. Zen and Bunny start special music that DeactivateWindow stops, and every member logs an
 * error for a mode outside the three.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ElriNex;

public class ThrowerGoodieMenuController : MenuController {
	/// <summary>
	/// Both are static and read by every member, so they must be set before the window opens.
	/// SetMenu and the actions index OwnedThrowers[ThrowerId] without the ContainsKey check the
	/// properties make, so they expect the thrower to be owned.
	/// </summary>
	public static string ThrowerId;
	public static Mode CurrentMode;

	public enum Mode {
		Rage,
		Zen,
		Bunny,
	}

	// Refs
	public Button buyButton;
	public Button coinsButton;
	public Button enableButton;
	public Button disableButton;
	public Image throwerVisu;
	public TextMeshProUGUI headingText;
	public TextMeshProUGUI descriptionText;

	public GameObject costSection;
	public TextMeshProUGUI costText;

	public GameObject ownedSection;
	public GameObject enabledVisu;
	public GameObject disabledVisu;

	public Image rageVisu;
	public Image zenVisu;
	public Image bunnyVisu;

    /// <summary>
    /// Holds the source returned by PlaySpecialMusic in Zen and Bunny mode. Rage mode plays a grunt
    /// through PlayAudioEffect and leaves it unset.
    /// </summary>
    private AudioSource offerMusicAudio;

    public override void DeactivateWindow(){
        if (offerMusicAudio != null)
        {
            Dir.music.StopSpecialMusic(offerMusicAudio, 1f);
        }
        base.DeactivateWindow();
    }

    /// <summary>
    /// An unowned thrower never counts as having the extra; otherwise the account's per-mode check
    /// decides.
    /// </summary>
    public bool GoodieOwned {
		get {
			if (!Dir.acco.OwnedThrowers.ContainsKey(ThrowerId))
				return false;
			var ownedThrower = Dir.acco.OwnedThrowers[ThrowerId];

			if (CurrentMode == Mode.Rage) {
				return Dir.acco.ThrowerRage(ownedThrower);
			} else if (CurrentMode == Mode.Zen) {
				return Dir.acco.ThrowerZen(ownedThrower);
			} else if (CurrentMode == Mode.Bunny) {
				return Dir.acco.ThrowerBunny(ownedThrower);
			}
			SLog.e("ThrowerGoodieMenuController::GoodieOwned_get - not implemented for mode " + CurrentMode + ".");
			return false;
		}
	}

	public bool GoodieActive {
		get {
			if (!Dir.acco.OwnedThrowers.ContainsKey(ThrowerId))
				return false;
			var ownedThrower = Dir.acco.OwnedThrowers[ThrowerId];

			if (CurrentMode == Mode.Rage) {
				return Dir.acco.ThrowerRageActive(ownedThrower);
			} else if (CurrentMode == Mode.Zen) {
				return Dir.acco.ThrowerZenActive(ownedThrower);
			} else if (CurrentMode == Mode.Bunny) {
				return Dir.acco.ThrowerBunnyActive(ownedThrower);
			}
			SLog.e("ThrowerGoodieMenuController::GoodieOwned_get - not implemented for mode " + CurrentMode + ".");
			return false;
		}
	}

	/// <summary>
	/// An unowned thrower or an unknown mode yields 100000; otherwise the thrower's price for the
	/// current mode is returned.
	/// </summary>
	public int GoodiePrice {
		get {
			if (!Dir.acco.OwnedThrowers.ContainsKey(ThrowerId))
				return 100000;
			var thrower = Dir.gm.GetThrower(ThrowerId);
			var ownedThrower = Dir.acco.OwnedThrowers[ThrowerId];

			if (CurrentMode == Mode.Rage) {
				return thrower.GetRagePrice();
			} else if (CurrentMode == Mode.Zen) {
				return thrower.GetZenPrice();
			} else if (CurrentMode == Mode.Bunny) {
				return thrower.GetBunnyPrice();
			}
			SLog.e("ThrowerGoodieMenuController::GoodiePrice_get - not implemented for mode " + CurrentMode + ".");
			return 100000;
		}
	}

	// ACTIONS
	public void BuyGoodie() {
		// Refuses with a logged error when safe coins are below the price. Otherwise Coins becomes
		// SafeCoins minus the price (for example 1200 - 500 = 700) before the extra for the
		// current mode is added.
		var thrower = Dir.gm.GetThrower(ThrowerId);
		var ownedThrower = Dir.acco.OwnedThrowers[ThrowerId];
		if (Dir.acco.SafeCoins < GoodiePrice) {
			SLog.e("ThrowerGoodieMenuController::BuyGoodie - " + Dir.acco + " doesn't have " + GoodiePrice + " coins for " + CurrentMode + ". No-Op.");
			return;
		}

		Dir.acco.Coins = Dir.acco.SafeCoins - GoodiePrice;
		if (CurrentMode == Mode.Rage) {
			Dir.acco.AddThrowerRage(ThrowerId);
		} else if (CurrentMode == Mode.Zen) {
			Dir.acco.AddThrowerZen(ThrowerId);
		} else if (CurrentMode == Mode.Bunny) {
			Dir.acco.AddThrowerBunny(ThrowerId);
		} else {
			SLog.e("ThrowerUpgradeMenuController::Upgrade - not implemented for mode " + CurrentMode);
		}
		Dir.mm.ShowThrowerMenu(ThrowerId);
		Dir.am.OnAccountUpdated(Dir.acco);
	}

	public void ActivateGoodie() {
		var thrower = Dir.gm.GetThrower(ThrowerId);
		var ownedThrower = Dir.acco.OwnedThrowers[ThrowerId];

		if (CurrentMode == Mode.Rage) {
			Dir.acco.ActivateThrowerRage(ThrowerId);
		} else if (CurrentMode == Mode.Zen) {
			Dir.acco.ActivateThrowerZen(ThrowerId);
		} else if (CurrentMode == Mode.Bunny) {
			Dir.acco.ActivateThrowerBunny(ThrowerId);
		} else {
			SLog.e("ThrowerUpgradeMenuController::ActivateGoodie - not implemented for mode " + CurrentMode);
		}
		Dir.mm.ShowThrowerMenu(ThrowerId);
		Dir.am.OnAccountUpdated(Dir.acco);
	}

	public void DeactivateGoodie() {
		var thrower = Dir.gm.GetThrower(ThrowerId);
		var ownedThrower = Dir.acco.OwnedThrowers[ThrowerId];

		if (CurrentMode == Mode.Rage) {
			Dir.acco.DeactivateThrowerRage(ThrowerId);
		} else if (CurrentMode == Mode.Zen) {
			Dir.acco.DeactivateThrowerZen(ThrowerId);
		} else if (CurrentMode == Mode.Bunny) {
			Dir.acco.DeactivateThrowerBunny(ThrowerId);
		} else {
			SLog.e("ThrowerUpgradeMenuController::DeactivateGoodie - not implemented for mode " + CurrentMode);
		}
		Dir.mm.ShowThrowerMenu(ThrowerId);
		Dir.am.OnAccountUpdated(Dir.acco);
	}

	public void GetCoins() {
		Dir.mm.ShowBuyMenu(Dir.gm.GetThrower(ThrowerId));
	}

	public void Continue() {
		Dir.mm.ShowThrowerMenu(ThrowerId);
	}

	void Update() {
		// Keys are ignored while the window is deactivating, so Escape or Return do not reopen the
		// thrower menu while this one closes.
		if (currentOperation == ElriNex.WindowController.WindowOperation.deactivating)
			return;

		if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Return)) {
			Continue();
		}
	}

	public override void ActivateWindow() {
		SetMenu();
        base.ActivateWindow();
    }

	/// <summary>
	/// All four buttons are hidden first, then one is shown: disable for an owned active extra,
	/// enable for an owned inactive one, buy when SafeCoins reach the price, and the coins button
	/// otherwise. The enabled and disabled visuals read GoodieActive, while the buttons use the
	/// locals set in the mode branch.
	/// </summary>
	void SetMenu() {
		// disable all buttons
		buyButton.gameObject.SetActive(false);
		coinsButton.gameObject.SetActive(false);
		enableButton.gameObject.SetActive(false);
		disableButton.gameObject.SetActive(false);

		var thrower = Dir.gm.GetThrower(ThrowerId);
		var ownedThrower = Dir.acco.OwnedThrowers[ThrowerId];
		var ownsGoodie = false;
		var goodieActive = false;

		// set visuals
		throwerVisu.sprite = thrower.buyMenuPose;
		enabledVisu.SetActive(this.GoodieActive);
		disabledVisu.SetActive(!this.GoodieActive);
		rageVisu.gameObject.SetActive(CurrentMode == Mode.Rage);
		zenVisu.gameObject.SetActive(CurrentMode == Mode.Zen);
		bunnyVisu.gameObject.SetActive(CurrentMode == Mode.Bunny);

		if (CurrentMode == Mode.Rage) {
			headingText.text = OurTools.Translate("Thrower Rage Heading");
			descriptionText.text = OurTools.Translate("Thrower Rage Description");
			ownsGoodie = Dir.acco.ThrowerRage(ownedThrower);
			goodieActive = Dir.acco.ThrowerRageActive(ownedThrower);
			Dir.gm.PlayAudioEffect(thrower.hyperThrowGrunts.RandomSelect());
		} else if (CurrentMode == Mode.Zen) {
			headingText.text = OurTools.Translate("Thrower Zen Heading");
			descriptionText.text = OurTools.Translate("Thrower Zen Description");
			ownsGoodie = Dir.acco.ThrowerZen(ownedThrower);
			goodieActive = Dir.acco.ThrowerZenActive(ownedThrower);
            offerMusicAudio = Dir.music.PlaySpecialMusic(thrower.zenBackgroundLoops.RandomSelect(), false, 1f, 1f);
		} else if (CurrentMode == Mode.Bunny) {
			headingText.text = OurTools.Translate("Thrower Bunny Heading");
			descriptionText.text = OurTools.Translate("Thrower Bunny Description");
			ownsGoodie = Dir.acco.ThrowerBunny(ownedThrower);
			goodieActive = Dir.acco.ThrowerBunnyActive(ownedThrower);
			offerMusicAudio = Dir.music.PlaySpecialMusic(thrower.bunnyBackgroundLoops.RandomSelect(), false, 1f, 1f);
		} else {
			SLog.e("ThrowerGoodieMenuController::SetMenu - not fully implemented for mode " + CurrentMode + ".");
		}
		// Owned extras show the owned section; others show the cost section filled with
		// GoodiePrice.
		ownedSection.SetActive(ownsGoodie);
		costSection.SetActive(!ownsGoodie);


		// Purchased
		if (ownsGoodie) {
			if (goodieActive) {
				disableButton.gameObject.SetActive(true);
			} else {
				enableButton.gameObject.SetActive(true);
			}
		} else {
			costText.text = GoodiePrice.ToString();
			// The buy and coins buttons are complementary. With a price of 500, 500 safe coins
			// show buy and 499 show the coins button.
			buyButton.gameObject.SetActive(Dir.acco.SafeCoins >= GoodiePrice);
			coinsButton.gameObject.SetActive(Dir.acco.SafeCoins < GoodiePrice);
		}
	}
}
