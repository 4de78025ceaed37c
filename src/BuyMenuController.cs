/*
 * Shows three coin packs priced by Dir.iap and sends the player on after a purchase or a cancel.
 * Before this menu is shown, callers set one of its target properties: equipment, thrower,
 * competition, online buy-in, friend game or friend-game coins. Continue and ContinueAfterPurchase
 * check these targets in a fixed order and route to the menu tied to the first one set. Update
 * enables the buy buttons only while the account has a public id, and shows the connecting text
 * otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BuyMenuController : MenuController
{

  public Button coins1Button;
  public Button coins2Button;
  public Button coins3Button;

  public TextMeshProUGUI price1;
  public TextMeshProUGUI coins1;
  public TextMeshProUGUI price2;
  public TextMeshProUGUI coins2;
  public TextMeshProUGUI price3;
  public TextMeshProUGUI coins3;
  public TextMeshProUGUI connectingText;

  /// <summary>
  /// A non-null value wins over every other target in both Continue and ContinueAfterPurchase.
  /// </summary>
  public JavelinEquipment WantedEquipment { get; set; }
  
  /// <summary>
  /// Read only together with WantedEquipment: in career mode it picks the online pass menu, and it
  /// is passed on to the purchased menu.
  /// </summary>
  public bool GoingOnline { get; set; }

  public Thrower WantedThrower { get; set; }

  public OurWebScore WantedCompetition { get; set; }

  /// <summary>
  /// Zero means unset; any non-zero amount selects the online-competition route.
  /// </summary>
  public int OnlineBuyInCoins { get; set; }

  public OnlineGameWebObject OnlineFriendGame { get; set; }

  public int CreateFriendGameCoins { get; set; }

  
  public override void ActivateWindow()
  {
    base.ActivateWindow();
    // When the store gives no price string (null), a translated placeholder is shown instead.
    price1.text = Dir.iap.GetPriceString1() ?? OurTools.Translate("Goodies_For Sale");
    coins1.text = "+" + Dir.iap.GetCoins1().ToString();
    price2.text = Dir.iap.GetPriceString2() ?? OurTools.Translate("Goodies_For Sale");
    coins2.text = "+" + Dir.iap.GetCoins2().ToString();
    price3.text = Dir.iap.GetPriceString3() ?? OurTools.Translate("Goodies_For Sale");
    coins3.text = "+" + Dir.iap.GetCoins3().ToString();
  }
  
  /// <summary>
  /// Leaves without buying and returns to the menu that matches the first target set.
  /// </summary>
  public void Continue()
  {
    if (WantedEquipment != null) {
      // Career mode splits on GoingOnline and practice shows the incentive menu; any other mode
      // logs an error and falls back to the equipment info menu.
      if (Dir.gm.CurrentMode == GameMode.CareerMenu) {
        if (GoingOnline) {
          Dir.mm.ShowOnlinePassMenu(WantedEquipment);
        } else {
          Dir.mm.ShowEquipmentInfoMenu(WantedEquipment);
        }
      } else if (Dir.gm.CurrentMode == GameMode.Practice) {
        Dir.mm.ShowIncentiveEquipmentMenu(WantedEquipment);
      } else {
        SLog.e("BuyMenuController::Continue - WantedEquipment set but mode " + Dir.gm.CurrentMode + " unsupported!");
        Dir.mm.ShowEquipmentInfoMenu(WantedEquipment);
      }
    } else if (WantedThrower != null) {
      Dir.mm.ShowThrowerMenu(WantedThrower.throwerId);
    } else if (WantedCompetition != null) {
      Dir.mm.ShowOfferCompetitionMenu(WantedCompetition);
    } else if (OnlineBuyInCoins != 0) {
      Dir.mm.ShowEnterOnlineCompetitionMenu(OnlineBuyInCoins);
    } else if (OnlineFriendGame != null) {
      Dir.mm.ShowJoinFriendGameMenu();
    } else if (CreateFriendGameCoins != 0) {
      Dir.mm.ShowStartFriendGameMenu();
    } else {
      // With no target set at all, logs an error and falls back to the shop root.
      SLog.e("BuyMenuController::Continue - Neither WantedEquipment nor WantedThrower set!");
      Dir.mm.ShowShopRootMenu();
    }
  }


  void Update()
  {
    if (Input.GetKeyDown(KeyCode.Escape)) {
      Continue();
    }

    // Buying is allowed only once the account has a non-empty public id.
    bool interactable = !string.IsNullOrEmpty(Dir.acco.PublicId);
    // Each button is written only when its state differs, so the per-frame check changes nothing
    // in the steady state.
    if (coins1Button.interactable != interactable) {
      coins1Button.interactable = interactable;
    }
    if (coins2Button.interactable != interactable) {
      coins2Button.interactable = interactable;
    }
    if (coins3Button.interactable != interactable) {
      coins3Button.interactable = interactable;
    }
    // The connecting text must be visible exactly while buying is disabled, so it is toggled only
    // when its state matches interactable.
    if (connectingText.gameObject.activeInHierarchy == interactable) {
      connectingText.gameObject.SetActive(!interactable);
    }
  }


  /// <summary>
  /// Each Buy method starts the store purchase for its pack and goes to the purchased menu as soon
  /// as the call returns.
  /// </summary>
  public void Buy1()
  {
    ElriNex.Singleton<IAPManager>.Instance.Buy1();
    ContinueAfterPurchase();
  }

  public void Buy2()
  {
    ElriNex.Singleton<IAPManager>.Instance.Buy2();
    ContinueAfterPurchase();
  }
    
  public void Buy3()
  {
    ElriNex.Singleton<IAPManager>.Instance.Buy3();
    ContinueAfterPurchase();
  }

  /// <summary>
  /// Picks the purchased menu for the first target set; here OnlineFriendGame is checked before
  /// OnlineBuyInCoins, the reverse of Continue.
  /// </summary>
  private void ContinueAfterPurchase()
  {
    if (WantedEquipment != null) {
      Dir.mm.ShowPurchasedMenu(WantedEquipment, GoingOnline);
    } else if (WantedThrower != null) {
      Dir.mm.ShowPurchasedMenu(WantedThrower);
    } else if (WantedCompetition != null) {
      Dir.mm.ShowPurchasedMenu(WantedCompetition);
    } else if (OnlineFriendGame != null) {
      Dir.mm.ShowPurchasedMenu(OnlineFriendGame);
    } else if (OnlineBuyInCoins != 0) {
      Dir.mm.ShowPurchasedMenuOG(OnlineBuyInCoins);
    } else if (CreateFriendGameCoins != 0) {
      Dir.mm.ShowPurchasedMenuFG(CreateFriendGameCoins);
    } else {
      // With no target set, only an error is logged and no other menu is shown.
      SLog.e("BuyMenuController::ContinueAfterPurchase - not in a supported state, don't know what to do!");
    }
  }
}
