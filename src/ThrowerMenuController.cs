/*
 * Drives the panel that shows one thrower, either as an Info page (buy, get coins or make active)
 * or as a Specs page listing its strength, speed, rage, zen and bunny upgrades. The static
 * ThrowerId and CurrentMode hold the state, and every handler reads them. ActivateWindow calls
 * SetMenu, which hides all buttons, restores their interactable flags and turns back on only those
 * that fit the account's state. The button handlers change the account or the mode, then hand
 * control back to Dir.mm to show this menu or another one again.
 */
using UnityEngine;
using UnityEngine.UI;
using ElriNex;
using UnityEngine.Advertisements;
using System.Collections.Generic;
using GameAnalyticsSDK;
using TMPro;
using OurTools = Valrotec.OurTools;

/**
 * Controller for the menu that shows a Thrower's specs.
 */
public class ThrowerMenuController : MenuController {
    /// <summary>
    /// Picks which section SetMenu shows: the info section or the specs section with its upgrade
    /// rows.
    /// </summary>
    public enum Mode {
        Info,
        Specs
    }

    public Button buyButton;
    public Button coinsButton;
    public Button activateButton;
    public Button modeButton;
    public Button backButton;
    public TextMeshProUGUI headingText;
    public Image throwerVisu;
    public GameObject infoSection;
    public TextMeshProUGUI descriptionText;
    public GameObject costSection;
    public TextMeshProUGUI costText;
    public GameObject ownedSection;
    public GameObject specsSection;
    public TextMeshProUGUI modeButtonText;
    // Strength Row
    public TextMeshProUGUI strengthLevelText;
    public Image strengthVisu;
    public GameObject strengthPriceSection;
    public TextMeshProUGUI strengthPriceText;
    public GameObject strengthFullSection;
    // Speed Row
    public TextMeshProUGUI speedLevelText;
    public Image speedVisu;
    public GameObject speedPriceSection;
    public TextMeshProUGUI speedPriceText;
    public GameObject speedFullSection;
    // Rage Row
    public GameObject rageEnabledVisu;
    public GameObject rageDisabledVisu;
    public GameObject ragePriceSection;
    public TextMeshProUGUI ragePriceText;
    public GameObject rageOwnedSection;
    // Zen Row
    public GameObject zenEnabledVisu;
    public GameObject zenDisabledVisu;
    public GameObject zenPriceSection;
    public TextMeshProUGUI zenPriceText;
    public GameObject zenOwnedSection;
    // Bunny Row
    public GameObject bunnyEnabledVisu;
    public GameObject bunnyDisabledVisu;
    public GameObject bunnyPriceSection;
    public TextMeshProUGUI bunnyPriceText;
    public GameObject bunnyOwnedSection;

    #region Static Parents
    /// <summary>
    /// Id of the thrower on display, used by every handler and row setter, so it has to hold a
    /// valid id before the window is activated.
    /// </summary>
    public static string ThrowerId;
    /// <summary>
    /// Shared across instances; SetMenu forces it back to Info whenever ThrowerId is not the
    /// account's active thrower, so Specs only appears for the active one.
    /// </summary>
    public static Mode CurrentMode;
    #endregion Static Parents

    /// <summary>
    /// Flips the mode, then closes and reopens the thrower menu for the same id so the sections are
    /// laid out again for the new mode.
    /// </summary>
    public void ToggleMode() {
        if (CurrentMode == Mode.Info) {
            CurrentMode =  Mode.Specs;
        }
        else {
            CurrentMode = Mode.Info;
        }
        DeactivateWindow();
        Dir.mm.ShowThrowerMenu(ThrowerId);
    }

    public void ActivateThrower() {
        // The active id is set before ToggleMode, because SetMenu drops any non-active thrower
        // back to Info and would undo the switch to Specs.
        Dir.acco.ActiveThrowerId = ThrowerId;
        // From Info this moves on to the Specs page; from Specs it returns to the list of all
        // throwers.
        if (CurrentMode == Mode.Info) ToggleMode();
        else {
            Dir.mm.ShowThrowersMenu();
        }
        Dir.am.OnAccountUpdated(Dir.acco);
        Dir.gm.PlayAudioEffect(Dir.gm.GetThrower(ThrowerId).happyGrunts.RandomSelect());
    }

    /// <summary>
    /// Buys the thrower with coins, makes it active and moves to Specs, in that order, so that
    /// SetMenu's active-thrower check keeps the new mode.
    /// </summary>
    public void BuyThrower() {
        // No-Op
        if (Dir.acco.SafeCoins < Dir.gm.GetThrower(ThrowerId).costCoins) {
            SLog.e("ThrowerMenu::BuyThrower - " + Dir.acco + " tried to buy " + Dir.gm.GetThrower(ThrowerId) + " with insufficient coins!!");
            return;
        }
        // Add thrower
        Dir.acco.AddOwnedThrower(Dir.gm.GetThrower(ThrowerId));
        // Reduce coins
        Dir.acco.Coins = Dir.acco.SafeCoins - Dir.gm.GetThrower(ThrowerId).costCoins;
        // Make thrower active
        Dir.acco.ActiveThrowerId = ThrowerId;
        // Notify update
        Dir.am.OnAccountUpdated(Dir.acco);
        // Toggle Mode
        ToggleMode();
        // A random happy grunt from the thrower is played after the menu switch, and the analytics
        // event is sent last.
        Dir.gm.PlayAudioEffect(Dir.gm.GetThrower(ThrowerId).happyGrunts.RandomSelect());

        GameAnalytics.NewDesignEvent("Buy:Thrower:"+ThrowerId);
    }

    /// <summary>
    /// The upgrade handlers below only open the matching upgrade or feature menu for the same
    /// thrower, leaving the purchase to that menu.
    /// </summary>
    public void Strength() {
        Dir.mm.ShowStrengthUpgradeMenu(ThrowerId);
    }

    public void Speed() {
        Dir.mm.ShowSpeedUpgradeMenu(ThrowerId);
    }

    public void Zen() {
        Dir.mm.ShowThrowerZenMenu(ThrowerId);
    }

    public void Rage() {
        Dir.mm.ShowThrowerRageMenu(ThrowerId);
    }

    public void Bunny() {
        Dir.mm.ShowThrowerBunnyMenu(ThrowerId);
    }

    public void GetCoins() {
        Dir.mm.ShowBuyMenu(Dir.gm.GetThrower(ThrowerId));
    }

    public void Continue() {
        Dir.mm.ShowThrowersMenu();
    }

    #region Script Execution Order ( 601 - 690 )

    // 601
    void Update() {
        // Keyboard and Joystick input checking
        if (currentOperation == WindowController.WindowOperation.deactivating) {
            // Key presses are ignored while the window is closing, so a single press cannot
            // trigger Continue again during deactivation.
            return;
        }
        // "Continue"
        if (UnityEngine.Input.GetKeyDown(KeyCode.Escape) || UnityEngine.Input.GetKeyDown(KeyCode.Return)) {
            // Escape and Return both lead back to the thrower list.
            Continue();
        }
    }
    #endregion Script Execution Order ( 601 - 690 )

    #region Specific to ThrowerMenu
    // 801
    public override void ActivateWindow() {
        // The contents are filled in before the base activation runs.
        SetMenu();
        base.ActivateWindow();
    }

    void SetMenu() {
        if (Dir.acco.ActiveThrowerId != ThrowerId)
            CurrentMode = Mode.Info;
        // Every button is hidden and made interactable again first, because the flags from the
        // last opening stay on these shared objects.
        activateButton.gameObject.SetActive(false);
        buyButton.gameObject.SetActive(false);
        coinsButton.gameObject.SetActive(false);
        backButton.gameObject.SetActive(false);
        modeButton.gameObject.SetActive(false);
        activateButton.interactable = true;
        modeButton.interactable = true;

        infoSection.SetActive(CurrentMode == Mode.Info);
        specsSection.SetActive(CurrentMode == Mode.Specs);

        Thrower thr = Dir.gm.GetThrower(ThrowerId);

        headingText.text = thr.throwerId;
        descriptionText.text = thr.Description;

        throwerVisu.sprite = thr.buyMenuPose;

        costText.text = thr.costCoins.ToString();

        if (CurrentMode == Mode.Info) {
            // Decide the state of the section
            ownedSection.SetActive(Dir.acco.OwnedThrowers.ContainsKey(ThrowerId));
            // Owned and cost sections always show opposite states for the same ownership check.
            costSection.SetActive(!Dir.acco.OwnedThrowers.ContainsKey(ThrowerId));
            // Activate button if the thrower is owned.
            if (Dir.acco.OwnedThrowers.ContainsKey(ThrowerId)) {
                activateButton.gameObject.SetActive(true);
                // If this is already the active thrower, disable the button
                if (Dir.acco.ActiveThrowerId == thr.throwerId)
                    activateButton.interactable = false;
            }
            // If the thrower is not owned, then disable the mode button and
            // bring up the buy or the get coin button based on availability of
            // coins.
            else {
                // Without ownership there is no Specs page to visit, so the mode button is
                // disabled.
                modeButton.interactable = false;
                // If the player has enough coins the buy button appears, and otherwise the get
                // coins button, so exactly one of the two is shown.
                if (Dir.acco.SafeCoins >= thr.costCoins)
                    buyButton.gameObject.SetActive(true);
                else
                    coinsButton.gameObject.SetActive(true);
            }

            // Only the active thrower offers the option to visit the specs
            modeButton.gameObject.SetActive(Dir.acco.ActiveThrowerId == ThrowerId);
            // The mode button label names the page it leads to, so Info mode offers Specs.
            modeButtonText.text = OurTools.Translate("Buttons_Specs");

            // Can return only if a player has a thrower other than the current
            // one active.
            backButton.gameObject.SetActive(Dir.acco.ActiveThrowerId != ThrowerId);
        }
        else {
            // The activate button is always set to active in the Specs mode
            activateButton.gameObject.SetActive(true);
            // If this is already the active thrower, disable the button
            if (Dir.acco.ActiveThrowerId == thr.throwerId)
                activateButton.interactable = false;

            // In Specs mode the label switches to Info, and the mode button is always shown.
            modeButtonText.text = OurTools.Translate("Buttons_Info");
            modeButton.gameObject.SetActive(true);

            // Strength
            SetStrengthRow();
            // Each row setter indexes OwnedThrowers[ThrowerId] directly, so they rely on the
            // thrower being owned, which the active-thrower rule for Specs goes with.
            SetSpeedRow();
            SetRageRow();
            SetZenRow();
            SetBunnyRow();
        }
    }

    /// <summary>
    /// Fills in the strength row as current/max with the price of the next level, or the full
    /// section once the maximum is reached.
    /// </summary>
    void SetStrengthRow() {
        Thrower thr = Dir.gm.GetThrower(ThrowerId);
        strengthVisu.sprite = thr.strengthPose;
        int currentStrength = Dir.acco.ThrowerStrength(Dir.acco.OwnedThrowers[ThrowerId]);
        strengthLevelText.text = currentStrength + "/" + thr.maxStrengthLevel;
        if (currentStrength < thr.maxStrengthLevel) {
            strengthPriceSection.SetActive(true);
            strengthFullSection.SetActive(false);
            // The price asked is for the next level. Example: strength 2 of 5 shows "2/5" and
            // GetStrengthPrice(3).
            strengthPriceText.text = thr.GetStrengthPrice(currentStrength + 1).ToString();
        }
        else {
            strengthPriceSection.SetActive(false);
            strengthFullSection.SetActive(true);
        }
    }

    /// <summary>
    /// Same layout as the strength row but for speed, using the run pose and the speed levels.
    /// </summary>
    void SetSpeedRow() {
        Thrower thr = Dir.gm.GetThrower(ThrowerId);
        speedVisu.sprite = thr.runPose;
        int currentSpeed = Dir.acco.ThrowerSpeed(Dir.acco.OwnedThrowers[ThrowerId]);
        speedLevelText.text = currentSpeed + "/" + thr.maxSpeedLevel;
        if (currentSpeed < thr.maxSpeedLevel) {
            speedPriceSection.SetActive(true);
            speedFullSection.SetActive(false);
            speedPriceText.text = thr.GetSpeedPrice(currentSpeed + 1).ToString();
        }
        else {
            speedPriceSection.SetActive(false);
            speedFullSection.SetActive(true);
        }
    }

    /// <summary>
    /// Two flags are read separately: the enabled and disabled images follow whether rage is
    /// active, while the price and owned sections follow whether it is purchased.
    /// </summary>
    void SetRageRow() {
        Thrower thr = Dir.gm.GetThrower(ThrowerId);
        Dictionary<string ,object> obj = Dir.acco.OwnedThrowers[ThrowerId];
        bool isPurchased = Dir.acco.ThrowerRage(obj);
        bool isActive = Dir.acco.ThrowerRageActive(obj);

        rageEnabledVisu.gameObject.SetActive(isActive);
        rageDisabledVisu.gameObject.SetActive(!isActive);
        if (isPurchased) {
            ragePriceSection.SetActive(false);
            rageOwnedSection.SetActive(true);
        }
        else {
            ragePriceSection.SetActive(true);
            rageOwnedSection.SetActive(false);
            ragePriceText.text = thr.GetRagePrice().ToString();
        }
    }

    /// <summary>
    /// Same pattern as the rage row, applied to the zen flags and the zen price.
    /// </summary>
    void SetZenRow() {
        Thrower thr = Dir.gm.GetThrower(ThrowerId);
        Dictionary<string ,object> obj = Dir.acco.OwnedThrowers[ThrowerId];
        bool isPurchased = Dir.acco.ThrowerZen(obj);
        bool isActive = Dir.acco.ThrowerZenActive(obj);

        zenEnabledVisu.gameObject.SetActive(isActive);
        zenDisabledVisu.gameObject.SetActive(!isActive);
        if (isPurchased) {
            zenPriceSection.SetActive(false);
            zenOwnedSection.SetActive(true);
        }
        else {
            zenPriceSection.SetActive(true);
            zenOwnedSection.SetActive(false);
            zenPriceText.text = thr.GetZenPrice().ToString();
        }
    }

    /// <summary>
    /// Same pattern as the rage row, applied to the bunny flags and the bunny price.
    /// </summary>
    void SetBunnyRow() {
        Thrower thr = Dir.gm.GetThrower(ThrowerId);
        Dictionary<string ,object> obj = Dir.acco.OwnedThrowers[ThrowerId];
        bool isPurchased = Dir.acco.ThrowerBunny(obj);
        bool isActive = Dir.acco.ThrowerBunnyActive(obj);

        bunnyEnabledVisu.gameObject.SetActive(isActive);
        bunnyDisabledVisu.gameObject.SetActive(!isActive);
        if (isPurchased) {
            bunnyPriceSection.SetActive(false);
            bunnyOwnedSection.SetActive(true);
        }
        else {
            bunnyPriceSection.SetActive(true);
            bunnyOwnedSection.SetActive(false);
            bunnyPriceText.text = thr.GetBunnyPrice().ToString();
        }
    }
    #endregion Specific to ThrowerMenu
}
