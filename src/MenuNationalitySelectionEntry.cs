using UnityEngine;
using UnityEngine.UI;
using TMPro;

using GameAnalyticsSDK;

/// <summary>
/// Shows one country flag and code; selecting it applies the country and returns to the profile
/// menu.
/// </summary>
public class MenuNationalitySelectionEntry : MonoBehaviour {
  public Image flagImage;
  public TextMeshProUGUI countryCodeText;

  private string countryCode;
  
  /// <summary>
  /// Setup entry according to given country code.
  /// Uses flagImage and countryCodeText.
  /// Always wants a new country code after being instantiated from a prefab.
  /// </summary>
  public void SetCountry(string countryCode) {
    Sprite sprite = PhocaFlags.GetCountryFlagSprite(countryCode);
    
    // A missing sprite disables the image, and IsFlagAvailable reads that state to decide whether
    // the entry stays.
    if (sprite == null) {
      this.countryCodeText.text = countryCode;
      this.flagImage.enabled = false;
    } else {
      this.countryCodeText.text = countryCode;
      this.flagImage.sprite = sprite;
    }

    this.countryCode = countryCode;
  }

  /// <summary>
  /// Check if the flag's image component has a sprite or not.
  /// </summary>
  public bool IsFlagAvailable() {
    return this.flagImage.enabled;
  }

  /// <summary>
  /// Called when the UI button is clicked.
  /// </summary>
  public void OnSelect() {
    GameAnalytics.NewDesignEvent("SelectNationality:" + countryCode);

    // The country is applied before the profile menu opens; afterwards the name typed earlier and
    // the wanted competition are restored from the selection menu.
    Dir.gm.ChangeCountryCode(countryCode);

    Dir.mm.ShowProfileMenu();
    var profileMenu = (PlayerProfileMenuController)Dir.mm.profileMenu;
    var selMenu = (NationalityMenuController)Dir.mm.nationalitySelectionMenu;
    profileMenu.nameInputField.text = selMenu.NameInput;
    profileMenu.WantedCompetition = selMenu.WantedCompetition;
  }
}
