/*
 * Offers entry to an online competition for a buy-in, paid either with coins or by watching a
 * video ad. Setting BuyIn refreshes the cost and prize texts and decides which of the pay, coins
 * and watch-ad buttons appear. The ad-shown handler is added on activation and removed on
 * deactivation. When the ad is shown, the game enters the wait state with false as its second
 * argument, while Pay passes true.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EnterOnlineCompetitionMenuController : MenuController
{
  public Button payButton;

  public Button rightCoinsButton;

  public TextMeshProUGUI costCoinsText;

  public Button watchAdButton;

  public Button leftCoinsButton;

  public TextMeshProUGUI firstPrizeText;
  public TextMeshProUGUI secondPrizeText;

  private int _buyIn;
  
  
  public int BuyIn
  {
    get
    {
      return _buyIn;
    }
    set
    {
      _buyIn = value;
      costCoinsText.text = value.ToString();

      firstPrizeText.text = "80% " + OurTools.Translate("Online_For the winner");
      secondPrizeText.text = "20% " + OurTools.Translate("Online_For the second");

      // Enough coins shows the pay and left coins buttons; too few shows only the right coins
      // button.
      bool enoughCoins = (Dir.acco.SafeCoins >= value);
      rightCoinsButton.gameObject.SetActive(!enoughCoins);
      leftCoinsButton.gameObject.SetActive(enoughCoins);
      payButton.gameObject.SetActive(enoughCoins);
      // Buy-ins up to the starter amount can be paid with an available ad, which replaces the left
      // coins button. If that button is hidden anyway, the ad button shows but is disabled;
      // otherwise it is hidden. For example, 50 coins against a buy-in of 100 above the starter
      // amount gives the right coins button plus a disabled ad button.
      if (value <= Dir.ogc.StarterGameBuyIn && Dir.adm.VideoAvailable) {
        leftCoinsButton.gameObject.SetActive(false);
        watchAdButton.gameObject.SetActive(true);
        watchAdButton.interactable = true;
      } else if (!leftCoinsButton.gameObject.activeInHierarchy) {
        watchAdButton.gameObject.SetActive(true);
        watchAdButton.interactable = false;
      } else {
        watchAdButton.gameObject.SetActive(false);
      }
    }
  }


  public override void ActivateWindow()
  {
    Dir.adm.VideoShownHandlers += OnVideoAdShown;
    base.ActivateWindow();
  }

  public override void DeactivateWindow()
  {
    Dir.adm.VideoShownHandlers -= OnVideoAdShown;
    base.DeactivateWindow();
  }
  
  public void Cancel()
  {
    Dir.mm.ShowOnlineStartMenu();
  }


  public void Pay()
  {
    // Coins are checked again at press time; too few sends the player to the buy menu for this
    // buy-in.
    if (Dir.acco.SafeCoins < BuyIn) {
      Dir.mm.ShowBuyMenuOG(BuyIn);
    } else {
      GameAnalyticsSDK.GameAnalytics.NewDesignEvent("EnterOnlineCompetitionMenu:Pay:" + BuyIn);
      Dir.ogc.EnterWaitState(BuyIn, true);
    }
  }

  public void WatchAd()
  {
    Dir.adm.ShowVideo();
    // Disabled right after the ad starts, so the button can't request another ad.
    watchAdButton.interactable = false;
  }

  void OnVideoAdShown()
  {
      GameAnalyticsSDK.GameAnalytics.NewDesignEvent("EnterOnlineCompetitionMenu:AdWatched");
    Dir.ogc.EnterWaitState(BuyIn, false);
  }

  public void Coins()
  {
    Dir.mm.ShowBuyMenuOG(BuyIn);
  }

  void Update()
  {
    if (currentOperation == ElriNex.WindowController.WindowOperation.deactivating) {
      return;
    }
    if (Input.GetKeyDown(KeyCode.Escape)) {
      Cancel();
    }
  }
}
