/*
 * One selectable language entry: SetLanguage fills its code, flag code and label, Start loads the
 * flag sprite, and a press hands the code to the language menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguageSelector : MonoBehaviour
{
    public string languageCode;

    public string countryFlagCode;

    public Image flag;

    public TMPro.TextMeshProUGUI languageName;

    private void Start()
    {
        // Start runs before the next frame after the row is activated, so it uses the flag code
        // that SetLanguage just stored.
        flag.sprite = Dir.gm.GetCountryFlagSprite(countryFlagCode);
    }

    public void ButtonPressed()
    {
        MenuController mc = Dir.mm.languageMenu;
        // The cast throws InvalidCastException if languageMenu is not a LanguageMenuController.
        LanguageMenuController lmc = (LanguageMenuController)mc;
        lmc.SetLanguage(languageCode);
    }

    public void SetLanguage(string languageCode, string countryFlagCode, string languageName)
    {
        this.languageCode = languageCode;
        this.countryFlagCode = countryFlagCode;
        this.languageName.text = languageName;
    }
}
