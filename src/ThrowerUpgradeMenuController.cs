/*
 * Runs the purchase of one more strength or speed level for the thrower named by the static
 * ThrowerId, with the static CurrentMode picking which stat. CurrentLevel and UpgradePrice are
 * worked out again from the account on every read, and SetMenu and Upgrade both rely on that.
 * SetMenu shows the current and next level, the price, and a buy or get coins button. Upgrade
 * takes the coins, raises the level and returns to the thrower menu.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using ElriNex;
using GameAnalyticsSDK;
using TMPro;
using OurTools = Valrotec.OurTools;

/**
 * Controller for the ThrowerUpgradeMenu which shows the interface for
 * purchasing Thrower upgrades.
 */
public class ThrowerUpgradeMenuController : MenuController {
    /// <summary>
    /// Selects which stat is upgraded; it decides the level getter, the price function, the maximum
    /// and the texts.
    /// </summary>
    public enum Mode {
        Strength,
        Speed
    }

    public Button buyButton;
    public Button coinsButton;
    public Image throwerVisu;
    public TextMeshProUGUI headingText;
    public TextMeshProUGUI descriptionText;
    public GameObject costSection;
    public TextMeshProUGUI costText;
    public GameObject fullSection;
    public TextMeshProUGUI levelText;
    public TextMeshProUGUI nextLevelText;
    public Image strengthVisu;
    public Image speedVisu;

    public static string ThrowerId;
    public static Mode CurrentMode;

    #region Calculated parameters
    /**
     * @summary Gets the current level of the upgrade ahead of purchase.
     */
    public int CurrentLevel {
        // A thrower that is not owned counts as level 0, and an unknown mode also gives 0 after
        // logging an error.
        get {
            if (!Dir.acco.OwnedThrowers.ContainsKey(ThrowerId))
                return 0;
            else
            {
                Dictionary<string, object> obj = Dir.acco.OwnedThrowers[ThrowerId];
                if (CurrentMode == Mode.Strength)
                    return Dir.acco.ThrowerStrength(obj);
                else if (CurrentMode == Mode.Speed) 
                    return Dir.acco.ThrowerSpeed(obj);
                else {
                    SLog.e("ThrowerUpgradeMenuController::CurrentLevel_get - not implemented for mode " + CurrentMode + ".");
                    return 0;
                }
            }
        }
    }

    /**
     * @summary Thrower specific price of the upgrade based on the current
     *level and upgrade mode.
     */
    public int UpgradePrice {
        // Reads CurrentLevel each time, so it always prices the level that comes next. Example:
        // speed level 3 gives GetSpeedPrice(4). Not owned or an unknown mode gives 100000.
        get {
            if (!Dir.acco.OwnedThrowers.ContainsKey(ThrowerId))
                return 100000;
            else
            {
                Thrower thr = Dir.gm.GetThrower(ThrowerId);
                Dictionary<string, object> obj = Dir.acco.OwnedThrowers[ThrowerId];

                if (CurrentMode == Mode.Strength)
                    return thr.GetStrengthPrice(CurrentLevel + 1);
                else if (CurrentMode == Mode.Speed) 
                    return thr.GetSpeedPrice(CurrentLevel + 1);
                else {
                    SLog.e("ThrowerUpgradeMenuController::UpgradePrice_get - not implemented for mode " + CurrentMode + ".");
                    return 100000;
                }
            }
        }
    }
    #endregion Calculated parameters

    #region Call backs    
    /**
     * @summary Call back for when the user wants to upgrade.
     */
    public void Upgrade() {
        // Indexes OwnedThrowers directly, so the thrower has to be owned when this is called.
        Thrower thr = Dir.gm.GetThrower(ThrowerId);
        Dictionary<string, object> obj = Dir.acco.OwnedThrowers[ThrowerId];
        // No-Op
        if (Dir.acco.SafeCoins < UpgradePrice) {
            SLog.e("ThrowerUpgradeMenuController::Upgrade - " + Dir.acco + " doesn't have " +
                UpgradePrice + " coins for level " + (CurrentLevel + 1) + " of " + CurrentMode + ". No-Op.");
            return;
        }

        // Reduce the coins
        Dir.acco.Coins = Dir.acco.SafeCoins - UpgradePrice;
        // Increase the parametere
        if (CurrentMode == Mode.Strength) {
            // Sent before the increase, so CurrentLevel + 1 is the level being bought.
            GameAnalytics.NewDesignEvent("UpgradeThrower:"+ThrowerId+":Strength:"+(CurrentLevel + 1));
            Dir.acco.IncreaseThrowerStrength(ThrowerId);
            Dir.gm.PlayAudioEffect(thr.strengthTrainingSounds.RandomSelect());
        }
        else if (CurrentMode == Mode.Speed) {
            GameAnalytics.NewDesignEvent("UpgradeThrower:"+ThrowerId+":Speed:"+(CurrentLevel + 1));
            Dir.acco.IncreaseThrowerSpeed(ThrowerId);
            Dir.gm.PlayAudioEffect(thr.speedTrainingSounds.RandomSelect());
        }
        else {
            SLog.e("ThrowerUpgradeMenuController::Upgrade - not implemented for mode " + CurrentMode);
        }
        // Go to Thrower Menu
        Dir.mm.ShowThrowerMenu(ThrowerId);
        // Notify
        Dir.am.OnAccountUpdated(Dir.acco);
    }

    /**
     * @summary Call back for when the user wishes to buy coins.
     */
    public void GetCoins() {
        Dir.mm.ShowBuyMenu(Dir.gm.GetThrower(ThrowerId));
    }
    
    /**
     * @summary Goes back to the Thrower's menu controller.
     */
    public void Continue() {
        Dir.mm.ShowThrowerMenu(ThrowerId);
    }
    #endregion Call backs

    #region Script Execution Order ( 601 - 690 )

    // 601
    /**
     * @summary Update is called once per frame.
     */
    void Update () {
        // Keyboard and Joystick input checking
        if (currentOperation == WindowController.WindowOperation.deactivating) {
            // Key input is ignored while the window is closing.
            return;
        }
        // "Continue"
        if (UnityEngine.Input.GetKeyDown(KeyCode.Escape) || UnityEngine.Input.GetKeyDown(KeyCode.Return)) {
            // Escape or Return leads back to the thrower menu without buying.
            Continue();
        }
    }
    #endregion Script Execution Order ( 601 - 690 )

    #region Specific to ThrowerUpgradeMenu
    // 801
    public override void ActivateWindow() {
        // The contents are set before the base activation.
        SetMenu();
        base.ActivateWindow();
    }

    void SetMenu() {
        Thrower thr = Dir.gm.GetThrower(ThrowerId);

        throwerVisu.sprite = thr.buyMenuPose;
        speedVisu.sprite = thr.runPose;
        strengthVisu.sprite = thr.strengthPose;
        // Only the image for the current mode is shown, although both sprites are assigned.
        strengthVisu.gameObject.SetActive(CurrentMode == Mode.Strength);
        speedVisu.gameObject.SetActive(CurrentMode == Mode.Speed);

        int thrMaxMode = CurrentMode == Mode.Strength ?
            thr.maxStrengthLevel : thr.maxSpeedLevel;
        // The level counts as full at or above the mode's maximum. Example: level 5 with a maximum
        // of 5 is full.
        bool isFull = CurrentLevel >= thrMaxMode;

        levelText.text = CurrentLevel + "/" + thrMaxMode;
        nextLevelText.text = (CurrentLevel + 1) + "/" + thrMaxMode;

        if (CurrentMode == Mode.Strength) {
            headingText.text = OurTools.Translate("Thrower Strength Heading");
            descriptionText.text = OurTools.Translate("Thrower Strength Description");
        }
        else if (CurrentMode == Mode.Speed) {
            headingText.text = OurTools.Translate("Thrower Speed Heading");
            descriptionText.text = OurTools.Translate("Thrower Speed Description");
        }

        fullSection.SetActive(isFull);
        costSection.SetActive(!isFull);
        
        if (isFull) {
            // When full, the buy button stays visible but cannot be pressed, and the get coins
            // button is hidden.
            buyButton.gameObject.SetActive(true);
            coinsButton.gameObject.SetActive(false);
            buyButton.interactable = false;
        }
        else {
            costText.text = UpgradePrice.ToString();
            buyButton.interactable = true;
            // Exactly one of the buy and get coins buttons is shown. Example: a price of 250 with
            // 249 coins shows only get coins.
            buyButton.gameObject.SetActive(Dir.acco.SafeCoins >= UpgradePrice);
            coinsButton.gameObject.SetActive(Dir.acco.SafeCoins < UpgradePrice);
        }
    }
    #endregion Specific to ThrowerUpgradeMenu
}
