/*
 * Fills one row of an online game list from an OnlineGameWebObject and sends its two buttons to
 * the join-friend-game menu. The Entry setter draws the row. Update hides the ad button once that
 * menu reports an ad has started. BuyIn either joins the game or opens the buy menu, depending on
 * the player's coins.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MenuOnlineGameRowController : MonoBehaviour {
  public Image countryFlag;
  public TextMeshProUGUI nameText;
  public TextMeshProUGUI buyInText;
  public Button watchAdButton;
  public Button buyInButton;

  private int _rank;
  public int Rank {
    get {
      return _rank;
    }
    set {
      // The gradient is the shared green one whatever rank is stored.
      _rank = value;

      TMPro.VertexGradient gradient = Dir.mm.greenGradient;

      nameText.colorGradient = gradient;
      buyInText.colorGradient = gradient;
    }
  }

  private OnlineGameWebObject _entry;
  public OnlineGameWebObject Entry {
    get {
      return _entry;
    }
    set {
      if (value == null) {
        SLog.e("MenuOnlineGameRowController::Entry_set - trying to set Entry to null. This is unsupported.");
        return;
      }

      _entry = value;

      countryFlag.sprite = PhocaFlags.GetCountryFlagSprite (value.OrganizerCountry);
      nameText.text = value.OrganizerName;
      buyInText.text = value.BuyIn.ToString();

      // The ad option appears only for the starter buy-in with a video ready.
      if (value.BuyIn == Dir.ogc.StarterGameBuyIn && Dir.adm.VideoAvailable) {
        watchAdButton.gameObject.SetActive(true);
      } else {
        watchAdButton.gameObject.SetActive(false);
      }
    }
  }

  void Update () {
    JoinFriendGameMenuController menu = (JoinFriendGameMenuController)Dir.mm.joinFriendGameMenu;
    // This is checked every frame, so the ad button disappears as soon as the menu starts any ad,
    // even on rows whose Entry setter showed it.
    if (menu.AdStarted && watchAdButton.gameObject.activeInHierarchy) {
      watchAdButton.gameObject.SetActive(false);
    }
  }

  public void BuyIn() {
    // Coins equal to the buy-in are enough. With 100 coins and a buy-in of 100 the game is joined;
    // with 99 the buy menu opens for this entry.
    if (Dir.acco.Coins >= Entry.BuyIn) {
      JoinFriendGameMenuController menu = (JoinFriendGameMenuController)Dir.mm.joinFriendGameMenu;
      menu.JoinGame(Entry);
    } else {
      Dir.mm.ShowBuyMenu(Entry);
    }
  }

  public void WatchAd() {
    JoinFriendGameMenuController menu = (JoinFriendGameMenuController)Dir.mm.joinFriendGameMenu;
    menu.ShowAd(Entry);
  }
}
