/*
 * Builds the language picker each time it opens: four rows of three selectors, each given a
 * language code, a flag code and a display name, with the third slot of the last row hidden.
 * Picking a language through SetLanguage changes the game language via Dir.gm and returns to the
 * settings menu. Space, Return and Escape go back to the settings menu without changing the
 * language. LanguageRowController only holds the selectors of one row.
 */
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.UI;

public class LanguageMenuController : MenuController
{
    public LanguageRowController languageRowPrefab;

    /// <summary>
    /// The display names for these four languages come from the inspector rather than from literals
    /// in this code.
    /// </summary>
    public string langFrench;
    public string langSpanish;
    public string langRussian;
    public string langPortuguese;

    public VerticalLayoutGroup rowsContainer;


    #region MonoBehaviour Messages

    private LanguageRowController AddRow()
    {
        LanguageRowController newRow = Instantiate(languageRowPrefab) as LanguageRowController;
        // SetParent without a second argument keeps the row's world position.
        newRow.transform.SetParent(rowsContainer.transform);
        newRow.gameObject.SetActive(true);
        return newRow;
    }
                 
    public override void ActivateWindow()
    {
        // The rows of the last opening go before new ones are made.
        foreach (var oldRow in rowsContainer.GetComponentsInChildren<LanguageRowController>(true))
            if (oldRow != languageRowPrefab)
                Destroy(oldRow.gameObject);

        // Each row is expected to have at least three selectors, indexed 0 to 2.
        LanguageRowController row = AddRow();
        row.languageSelectors[0].SetLanguage("en", "gb", "English");
        row.languageSelectors[1].SetLanguage("fi", "fi", "Suomi");
        row.languageSelectors[2].SetLanguage("fr", "fr", langFrench);

        row = AddRow();
        row.languageSelectors[0].SetLanguage("de", "de", "Deutsch");
        row.languageSelectors[1].SetLanguage("it", "it", "Italiano");
        row.languageSelectors[2].SetLanguage("no", "no", "Norsk");

        row = AddRow();
        row.languageSelectors[0].SetLanguage("pl", "pl", "Polski");
        row.languageSelectors[1].SetLanguage("pt", "pt", langPortuguese);
        row.languageSelectors[2].SetLanguage("ru", "ru", langRussian);

        row = AddRow();
        row.languageSelectors[0].SetLanguage("es", "es", langSpanish);
        // The flag code can differ from the language code, as with "sv" and "se".
        row.languageSelectors[1].SetLanguage("sv", "se", "Svenska");
        row.languageSelectors[2].gameObject.SetActive(false);


        // The base activation runs only after all rows are built.
        base.ActivateWindow();
    }

    public void SetLanguage(string languageCode)
    {
        GameAnalytics.NewDesignEvent("LanguageMenu:SetLanguage::" + languageCode);
        Dir.gm.ChangeLanguage(languageCode);

        Dir.mm.ShowSettingsMenu();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
        {
            Continue();
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Continue();
        }
    }

    public void Continue()
    {
        DeactivateWindow();

        GameAnalytics.NewDesignEvent("LanguageMenu:Continue");
        Dir.mm.ShowSettingsMenu();
    }
    #endregion
}

public class LanguageRowController : MonoBehaviour
{
    public LanguageSelector[] languageSelectors;
}
