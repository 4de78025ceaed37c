/*
 * Offers the player a competition against another player's score. Setting CompetitorsEntry fills
 * both sides with names, flags and thrower poses and decides which buttons appear. The button
 * handlers all act on that stored entry, so it must be set before the window is used. The player
 * can enter by paying coins or watching a video, or decline, which removes the offer and starts
 * practice.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using ElriNex;

using TMPro;

using GameAnalyticsSDK;

public class OfferCompetitionMenuController : MenuController {
  public Image ownFlag;
  public Image competitorFlag;
  public TextMeshProUGUI ownNameText;
  public TextMeshProUGUI compNameText;
  public Image ownThrowerVisu;
  public Image compThrowerVisu;
  public Button watchAdButton;
  public Button payButton;
  public TextMeshProUGUI payButtonText;
  public Button coinsButton;
  public Button profileButton;
  public GameObject additionalProfileButtons;     // Will be activated in case of no valid public name with names and change profile button.
  public TextMeshProUGUI winCoinsAmountText;
  public TextMeshProUGUI explanationText;

  public override void ActivateWindow() {
    // Handlers are added before base activation and removed in DeactivateWindow. A video finishing
    // while another window is active therefore does not start this competition, and repeated
    // activations do not stack handlers.
    Dir.adm.VideoShownHandlers += OnVideoFinished;
    Dir.adm.VideoShowFailedHandlers += OnVideoFailed;

    base.ActivateWindow();
  }

  public override void DeactivateWindow() {
    Dir.adm.VideoShownHandlers -= OnVideoFinished;
    Dir.adm.VideoShowFailedHandlers -= OnVideoFailed;
    base.DeactivateWindow();
  }

  void OnVideoFinished() {
    GameAnalytics.NewDesignEvent("OfferCompetition:AdWatched");
    // A completed video enters the competition without taking any coins.
    Dir.gm.StartCompetition(CompetitorsEntry);
  }

  void OnVideoFailed() {
    SLog.e("OfferCompetitionMenuController::OnVideoFailed - showing video failed.");
    GameAnalytics.NewDesignEvent("OfferCompetition:AdFailed");
  }

  public void Continue() {
    // Escape in Update also leads here. The offer is dropped from the available competitions
    // before practice starts.
    Dir.cgc.RemoveAvailableCompetition(CompetitorsEntry);
    Dir.gm.StartPractice();

    GameAnalytics.NewDesignEvent("OfferCompetition:NoThanks");
  }

  public void Pay() {
    // This guard matches the setter, which shows Pay only when SafeCoins covers BuyIn.
    if (Dir.acco.SafeCoins < Dir.cgc.BuyIn) {
      SLog.e("OfferCompetitionMenuController::Pay - player has " + Dir.acco.SafeCoins + " vs " + Dir.cgc.BuyIn + " needed. NO-OP.");
      return;
    }

    // The new balance is derived from SafeCoins. With 150 coins and a buy-in of 100, Coins becomes
    // 50, and the account update is sent before the competition starts.
    Dir.acco.Coins = Dir.acco.SafeCoins - Dir.cgc.BuyIn;
    Dir.am.OnAccountUpdated(Dir.acco);
    Dir.gm.StartCompetition(CompetitorsEntry);

    GameAnalytics.NewDesignEvent("OfferCompetition:Pay");
  }

  public void WatchAd() {
    Dir.adm.ShowVideo();

    // We should not be able to get here without a video ad ready.
    GameAnalytics.NewDesignEvent("OfferCompetition:ShowVideo");
  }

  public void Coins() {
    Dir.mm.ShowBuyMenu(CompetitorsEntry);
    GameAnalytics.NewDesignEvent("OfferCompetition:Coins");
  }

  public void Profile() {
    Dir.mm.ShowProfileMenu(CompetitorsEntry);
    GameAnalytics.NewDesignEvent("OfferCompetition:Profile");
  }

  private OurWebScore _competitorsEntry;
  public OurWebScore CompetitorsEntry {
    get {
      return _competitorsEntry;
    }
    set {
      if (value == null) {
        SLog.e("OfferCompetitionMenuController::CompetitorsEntry_set - tried to set value to null. Not supported.");
        return;
      }

      _competitorsEntry = value;

      if (Dir.gm.IsValidPublicName(Dir.acco.PublicName)) {
        ownNameText.text = Dir.acco.PublicName;
      } else {
        ownNameText.text = OurTools.Translate("League_You");
        ownNameText.colorGradient = Dir.mm.whiteGradient;
      }
      winCoinsAmountText.text = Dir.cgc.Bet.ToString();
      payButtonText.text = Dir.cgc.BuyIn.ToString();

      ownFlag.sprite = PhocaFlags.GetCountryFlagSprite(Dir.acco.CountryCode);
      competitorFlag.sprite = PhocaFlags.GetCountryFlagSprite(value.CountryCode);

      compNameText.text = value.playerName;

      // Grab the trower's spec and sprite and apply.
      var throwerSpec = Dir.cgc.GetThrowerSpec(value);
      ownThrowerVisu.sprite = Dir.gm.GetThrower(Dir.acco.ActiveThrowerId).buyMenuPose;
      // The competitor's pose comes from the thrower id the account maps from the competitor's
      // thrower spec. The player's own pose uses the active thrower.
      compThrowerVisu.sprite = Dir.gm.GetThrower(Dir.acco.ThrowerId(throwerSpec)).buyMenuPose;

      // Only offer Watch Ad and Pay Now buttons.
      if (Dir.acco.ListsEnabled) {
        // With lists enabled, the profile buttons are hidden and exactly one of Pay or Coins is
        // shown, depending on whether SafeCoins covers the buy-in.
        explanationText.text = OurTools.Translate("Competition_Pay in explanation", Dir.cgc.BuyIn.ToString(), Dir.cgc.Bet.ToString());
        profileButton.gameObject.SetActive(false);
        additionalProfileButtons.SetActive(false);

        if (Dir.acco.SafeCoins >= Dir.cgc.BuyIn) {
          payButton.gameObject.SetActive(true);
          coinsButton.gameObject.SetActive(false);
        } else {
          payButton.gameObject.SetActive(false);
          coinsButton.gameObject.SetActive(true);
        }

        // The ad button stays visible but can only be clicked when a video is ready.
        if (Dir.adm.VideoAvailable) {
          watchAdButton.interactable = true;
        } else {
          watchAdButton.interactable = false;
        }
      } else { // Only offer the Profile button.
        // Without lists, every way of entering is disabled and only the profile buttons remain.
        explanationText.text = OurTools.Translate("Competition_Must set name to compete");
        explanationText.colorGradient = Dir.mm.whiteGradient;
        profileButton.gameObject.SetActive(true);
        additionalProfileButtons.SetActive(true);
        payButton.gameObject.SetActive(false);
        coinsButton.gameObject.SetActive(false);
        watchAdButton.interactable = false;
      }
    }
  }

  private void Update() {
    // Escape is ignored while the window is deactivating, so Continue does not run on a window
    // that is already closing.
    if (currentOperation == WindowController.WindowOperation.deactivating) {
      return;
    }

    if (Input.GetKeyDown(KeyCode.Escape)) {
      Continue();
    }
  }
}
