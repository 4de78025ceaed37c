/*
 * Shows one thrower in the buy list and opens the thrower menu when clicked. The Thr setter draws
 * the pose, the id, the active marker, and either an owned label or a coin price. OnClicked picks
 * the thrower menu mode from ownership before showing that menu.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using ElriNex;
using TMPro;

public class MenuThrowerRowController : MonoBehaviour {
  public GameObject activeVisu;
  public GameObject disabledVisu;

  public Image throwerVisu;

  public TextMeshProUGUI heading;

  public GameObject priceSection;
  public TextMeshProUGUI priceText;

  public GameObject ownedSection;
  public TextMeshProUGUI ownedText;

  public DateTime? validTo;
  
  private Thrower _thrower;
  public Thrower Thr {
    get {
      return _thrower;
    }
    set {
      if (value == null) {
        SLog.e("MenuThrowerRowController::Equipment_set - trying to set thrower to null. No-op.");
        return;
      }

      this._thrower = value;

      throwerVisu.sprite = value.buyMenuPose;

      heading.text = value.throwerId;

      // Exactly one of the active and disabled visuals is shown, depending on whether this is the
      // account's active thrower.
      if (Dir.acco.ActiveThrowerId == value.throwerId) {
        activeVisu.SetActive(true);
        disabledVisu.SetActive(false);
      } else {
        activeVisu.SetActive(false);
        disabledVisu.SetActive(true);
      }

      if (Dir.acco.OwnedThrowers.ContainsKey(value.throwerId)) {
        // Thr already holds the new value here, so this asks the newly set thrower whether it can
        // level up.
        if (Thr.IsLevelUpPossible()) {
          ownedText.text = OurTools.Translate("Player_Level up");
        } else {
          ownedText.text = OurTools.Translate("Full");
        }
        
        ownedSection.SetActive(true);
        priceSection.SetActive(false);
      } else {
        ownedSection.SetActive(false);
        priceSection.SetActive(true);
        priceText.text = value.costCoins.ToString();
      }
    }
  }

  public void OnClicked() {
  	if (Dir.acco.OwnedThrowers.ContainsKey(Thr.throwerId)) {
  		// The static mode is set before ShowThrowerMenu is called, so owned throwers open in Specs
  		// and all others in Info.
  		ThrowerMenuController.CurrentMode = ThrowerMenuController.Mode.Specs;
  	} else {
  		ThrowerMenuController.CurrentMode = ThrowerMenuController.Mode.Info;
  	}
  	
  	Dir.mm.ShowThrowerMenu(Thr.throwerId);
  }
}
