using System;

using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using ElriNex;

using GameAnalyticsSDK;

using TMPro;

/// <summary>
/// This class controls a row in the top's menu from which a player
/// can be selected.
/// </summary>
public class MenuTopsRowController : MonoBehaviour {
  // Part of the UI. All available in prefab.
  public TextMeshProUGUI rankText;
  public Image countryFlag;
  public TextMeshProUGUI nameText;
  public TextMeshProUGUI total;
  public GameObject profileButton;
  
  // This is a default score format. Can be changed for derivative classes.
  public String scoreFormat = "F2";    

  // The rank in the score board.
  protected int _rank;
  /// <summary>
  /// The rank is zero-based and shown one-based; even and odd ranks alternate gold and white-gold.
  /// </summary>
  public virtual int Rank {
    get {
      return _rank;
    }
    set {
      _rank = value;
      rankText.text = (value + 1).ToString();

      TMPro.VertexGradient gradient;
      if (value % 2 == 0) {
        gradient = Dir.mm.goldGradient;
      } else {
        gradient = Dir.mm.whiteGoldGradient;
      }

      rankText.colorGradient = gradient;
      nameText.colorGradient = gradient;
      total.colorGradient = gradient;
    }
  }

  // Display the data we need to display.
  protected OurWebScore _entry;
  /// <summary>
  /// The setter applies the rank-independent parts; Rank's gradients are overwritten here for the
  /// player's own row and for friends.
  /// </summary>
  public virtual OurWebScore Entry {
    get {
      return _entry;
    }
    set {
      if (value == null) {
        SLog.e("MenuTopsRowController::Entry_set - trying to set Entry to null. This is unsupported.");
        return;
      }

      _entry = value;

      countryFlag.sprite = PhocaFlags.GetCountryFlagSprite(value.CountryCode);
      // A missing flag sprite hides the image; nothing here shows it again for a later entry that
      // has a flag.
      if (countryFlag.sprite == null) {
        countryFlag.enabled = false;
      }
      nameText.text = value.playerName;
      total.text = value.score.ToString(scoreFormat);

      // Very special case if it is the player's entry and the player still has not set a public name...
      if (Entry.playerId == Dir.acco.PublicId && !Dir.gm.IsValidPublicName(Dir.acco.PublicName)) {
        nameText.text = OurTools.Translate("Tops_Set name for lists");
        rankText.colorGradient = Dir.mm.whiteGradient;
        nameText.colorGradient = Dir.mm.whiteGradient;
        total.colorGradient = Dir.mm.whiteGradient;
      } else if (Dir.acco.IsFriendOrSelf(Entry.playerId)) {
        rankText.colorGradient = Dir.mm.greenGradient;
        nameText.colorGradient = Dir.mm.greenGradient;
        total.colorGradient = Dir.mm.greenGradient;
      } 
    }
  }

  /// <summary>
  /// Open the profile page of this entry.
  /// </summary>
  public void OpenProfile() {
    if (Entry == null) {
      SLog.e("MenuTopsRowController::OpenProfile - our entry is null. NO-OP.");
      return;
    }

    // The same condition as in Entry sends the player to their profile to set a name instead of to
    // the player info screen.
    if (Entry.playerId == Dir.acco.PublicId && !Dir.gm.IsValidPublicName(Dir.acco.PublicName)) {
      Dir.mm.ShowProfileMenu();

      GameAnalytics.NewDesignEvent("TopsRow:OpenProfile:" + TopsMenuController.CurrentMode);
    } else {
      Dir.mm.ShowPlayerInfoMenu(Entry.playerId);

      GameAnalytics.NewDesignEvent("TopsRow:ShowPlayerInfo:" + TopsMenuController.CurrentMode);
    }
  }
}
