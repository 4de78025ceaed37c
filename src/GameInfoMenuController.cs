/*
 * Fills the info screen's version and translated credit labels each time it is enabled, and
 * forwards its buttons to Dir.gm and the singleton managers. Continue and Escape both return to
 * the settings menu.
 */
using UnityEngine;

public class GameInfoMenuController : MenuController
{
    #region Inspector and inherited attributes
    public TMPro.TextMeshProUGUI versionText;

    public TMPro.TextMeshProUGUI gameDesignText;

    public TMPro.TextMeshProUGUI createdByText;
    #endregion Inspector and inherited attributes

    #region Unity Messages
    /// <summary>
    /// OnEnable runs on every enable, so the labels reflect a language change made since the last
    /// visit.
    /// </summary>
    private void OnEnable()
    {
        versionText.text = Dir.gm.GameVersion;
        // A colon is appended after the translated text.
        gameDesignText.text = OurTools.Translate("Info_Game design") + ":";
        createdByText.text = OurTools.Translate("Info_Created by");
    }

    public void Continue()
    {
        ElriNex.Singleton<MenuManager>.Instance.ShowSettingsMenu();
    }

    public void MoreGames()
    {
        ElriNex.Singleton<GameManager>.Instance.OpenSelsarenGames();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Continue();
        }
    }
    #endregion Unity Messages
    
    #region Public and Overridden Methods

    public void OpenValrerexFacebook()
    {
        Dir.gm.OpenValrerexFacebookPage();
    }

    public void OpenJavelinMastersFacebook()
    {
        Dir.gm.OpenGameFacebookPage();
    }

    public void PrivacyPolicy()
    {
        Dir.gm.OpenPrivacyPolicy();
    }
    #endregion Public and Overridden Methods
}
