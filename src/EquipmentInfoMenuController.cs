/*
 * Shows one piece of equipment and lets the player buy it with coins, enable an owned item, or go
 * to the coin shop. Setting Equipment rebuilds the whole view from account state and plays the
 * offer sound or music. For timed items it also starts a coroutine that counts down to expiry.
 * OnEnable and that coroutine assign Equipment to itself to refresh the view. GoingOnline decides
 * where Back and a finished purchase lead.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ElriNex;

public class EquipmentInfoMenuController : MenuController
{

  public TextMeshProUGUI heading;

  public TextMeshProUGUI description;

  public Button buyButton;

  public Button activateButton;

  public Button coinsButton;

  public GameObject activeVisu;

  public GameObject disabledVisu;

  public Image equipmentVisu;

  public GameObject coinVisu;

  public TextMeshProUGUI amountText;

  public TextMeshProUGUI buyButtonText;

  public TextMeshProUGUI coinsText;
  
  public TextMeshProUGUI ownedText;


  private JavelinEquipment _equipment;
  
  /// <summary>
  /// Expiry time of owned timed equipment; UpdateRoutine reads it and clears it once the time runs
  /// out.
  /// </summary>
  private DateTime? validTo;

  public bool GoingOnline { get; set; }


  /// <summary>
  /// Set only when the offer audio plays as music, so DeactivateWindow can fade it out over one
  /// second.
  /// </summary>
  private AudioSource offerMusicAudio;


  public override void DeactivateWindow()
  {
    if (offerMusicAudio != null) {
      Dir.music.StopSpecialMusic(offerMusicAudio, fadeOutTime: 1f);
    }
    base.DeactivateWindow();
  }


  /// <summary>
  /// Enables an item the player already owns, plays its sound, and returns to the equipment list.
  /// </summary>
  public void Activate()
  {
    Dir.acco.EnableNonConsumable(Equipment);
    Dir.gm.PlayEquipSound(Equipment);
    Dir.mm.ShowEquipmentMenu();
  }
  
  public void Back()
  {
    if (GoingOnline) {
      Dir.mm.ShowStartMenu();
    } else {
      Dir.mm.ShowEquipmentMenu();
    }
  }


  public void Buy()
  {
    
    //This should never transpire since the coin button should be used in that situation.
    if (Dir.acco.SafeCoins < Equipment.costCoins) {
      SLog.e("EquipmentInfoMenuController::Buy - player " + Dir.acco + " doesn't have enough coins for " + Equipment);
      return;
    }

    //Charge coins for the equipment
    Dir.acco.Coins = Dir.acco.SafeCoins - Equipment.costCoins;
    //Add the bought equipment to owned equipment
    Dir.acco.AddOwnedEquipment(Equipment);
    
    //Non-consumable equipment is added to enabled equipment
    if (Equipment.equipmentType != EquipmentType.Consumable) {
      Dir.acco.EnableNonConsumable(Equipment);
    }
    
    //Play audio
    Dir.gm.PlayEquipSound(Equipment);

    //Manually update the UI, so that it will also display the current coin counter balance
    Dir.am.OnAccountUpdated(Dir.acco);
    
    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Buy:Equipment:" + Equipment);
    
    // Equipment that raises super skill, either at once or over time, shows the super-skill info
    // menu in place of the usual next step, even when going online.
    if (Equipment.superSkillGrowthIncrease > 0 || Equipment.immediateSuperSkillAdd > 0) {
      Dir.mm.ShowSuperSkillInfoMenu(Equipment);
      return;
    }

    //Proceed
    if (GoingOnline) {
      Dir.gm.GoOnline();
    } else {
      Dir.mm.ShowEquipmentMenu();
    }
  }


  public void Coins()
  {
    Dir.mm.ShowBuyMenu(Equipment, GoingOnline);
  }
  
  
  void Update()
  {
    if (currentOperation == WindowController.WindowOperation.deactivating) {
      return;
    }
    if (Input.GetKeyDown(KeyCode.Escape)) {
      Back();
    }
  }

  public JavelinEquipment Equipment
  {
    get {
      return _equipment;
    }
    set {
      // Every control and marker starts hidden, and the branches below turn on only what applies;
      // a null value leaves them all hidden and keeps the previous equipment.
      buyButton.gameObject.SetActive(false);
      activateButton.gameObject.SetActive(false);
      coinsButton.gameObject.SetActive(false);
      activeVisu.SetActive(false);
      disabledVisu.SetActive(false);
      coinVisu.SetActive(false);
      coinsText.gameObject.SetActive(false);
      ownedText.gameObject.SetActive(false);
      if (value == null) {
        SLog.e("EquipmentInfoMenuController::Equipment_set - tried to set value to null. No-op.");
        return;
      }
      _equipment = value;
      heading.text = value.EquipmentName;
      description.text = value.EquipmentDescription;
      equipmentVisu.sprite = value.menuSprite;
      // Offer audio marked as music plays one random clip through the music player when at least
      // one clip exists; otherwise the game's offer sound plays.
      if (value.offerAudioIsMusic && !value.offerAudio.IsNullOrEmpty()) {
        offerMusicAudio = Dir.music.PlaySpecialMusic(value.offerAudio.RandomSelect(), false);
      } else {
        Dir.gm.PlayOfferSound(value);
      }
      
      bool ownEquipment = Dir.acco.OwnedEquipment.ContainsKey(value.equipmentId);
      // Owned amount is the size of this id's owned entry, or 0 when there is none.
      int ownAmount = ownEquipment ? Dir.acco.OwnedEquipment[value.equipmentId].Count : 0;

      // The count is shown only for items that can be active more than once; for example, 2 owned
      // with a max of 3 reads "2/3".
      if(value.maxConcurrentActive > 1)
      {
                amountText.text = ownAmount + "/" + value.maxConcurrentActive;
      } else
      {
          amountText.text = "";
      }

      // Owning at least the maximum concurrent amount counts as fully owned, so the owned label
      // and activate button replace the purchase options; with a max of 1, a single owned copy is
      // enough.
      if (ownAmount >= value.maxConcurrentActive) {
        ownedText.gameObject.SetActive(true);
        // Items with lastsDays above 0 get a live countdown to their expiry; others show a fixed
        // "Owned" label.
        if (value.lastsDays > 0) {
          validTo = Dir.acco.EquipmentValidTo(value);
          StartCoroutine(UpdateRoutine());
        } else {
          ownedText.text = OurTools.Translate("Owned");
        }
        activateButton.gameObject.SetActive(true);
        // An item that is already enabled gets a disabled activate button and the active marker;
        // otherwise the button stays pressable and the disabled marker shows.
        if (Dir.acco.EnabledEquipment.Contains(value.equipmentId)) {
          activateButton.interactable = false;
          activeVisu.SetActive(true);
        } else {
          activateButton.interactable = true;
          disabledVisu.SetActive(true);
        }
      } else {
        coinVisu.SetActive(true);
        coinsText.gameObject.SetActive(true);
        coinsText.text = value.costCoins.ToString();
        // Timed items need server time before they can be bought, so without it the buy button
        // shows disabled with a connecting label.
        if ((value.lastsDays > 0 || value.lastsSeconds > 0) && Dir.gm.ServerTime == null) {
          //Need server time to handle equipment of 'lastsDays > 0'
          buyButton.gameObject.SetActive(true);
          buyButtonText.text = OurTools.Translate("Status_Connecting");
          buyButton.interactable = false;
        } else if (Dir.acco.SafeCoins >= value.costCoins) {
          buyButton.gameObject.SetActive(true);
          buyButton.interactable = true;
          // Buying more of an item already owned in part labels the button "More".
          if (ownAmount > 0) {
            buyButtonText.text = OurTools.Translate("Buttons_More");
          } else {
            buyButtonText.text = OurTools.Translate("Buttons_Get It");
          }
        } else {
          // Too few coins shows the coins button, which opens the buy menu for this item.
          coinsButton.gameObject.SetActive(true);
        }
      }
    }
  }


  /// <summary>
  /// Assigning Equipment to itself reruns the setter, rebuilding the view from current account
  /// state each time the menu is enabled; this also plays the offer audio again.
  /// </summary>
  void OnEnable()
  {
    if (Equipment != null) {
      #pragma warning disable 0642
      Equipment = Equipment;
      #pragma warning restore 0642
    }
  }


  /// <summary>
  /// Waits in 5-second steps while server time is unknown, then updates the remaining-time label
  /// about every 0.1 seconds and writes the text only when it changes. When the time runs out, it
  /// clears validTo, rebuilds the view through the setter, and ends.
  /// </summary>
  private IEnumerator UpdateRoutine()
  {
    while (true) {
      while (Dir.gm.ServerTime == null) {
        yield return new WaitForSeconds(5f);
      }
      TimeSpan ts = validTo.Value - Dir.gm.ServerTime.Value;
      // When zero or less time remains, the item has expired; after a short wait the view is
      // rebuilt from whatever the account now holds.
      if (ts.TotalSeconds <= 0) {
        yield return new WaitForSeconds(0.1f);
        validTo = null;
        #pragma warning disable 0642
        Equipment = Equipment;
        #pragma warning restore 0642
        yield break;
      }
      string newText = OurTools.FormatTimespanShort(ts);
      if (ownedText.text != newText) {
        ownedText.text = newText;
      }
      yield return new WaitForSeconds(0.1f);
    }
  }

}
