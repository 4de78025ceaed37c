/*
 * Keeps the profile screen's name field, country button, linked-account buttons and continue
 * button in step with the player's account in Dir.acco. ActivateWindow, and any account-update
 * callback for Dir.acco, run SetMenu to prefill the name and the flag. Every frame, Update
 * registers the callbacks once, swaps the account buttons for a logging-in row while there is no
 * ActiveSession, and checks the typed name to enable Continue and pick a hint. It also opens the
 * account issue menu while conflicting credentials exist. Continue and OnNameEditDone write a
 * valid name back and call OnAccountUpdated, and Continue and Cancel then choose the next menu
 * from the game mode, WantedCompetition and Dir.gc.IsFinished.
 */
using UnityEngine;
using UnityEngine.UI;
using ElriNex;
using GameAnalyticsSDK;

/// <summary>
/// Handles the player profile menu, where users can update their name, connect social media accounts, change country etc.
/// </summary>
public class PlayerProfileMenuController : MenuController 
{
	public Image backgroundImage;
	public InputField nameInputField;
	public RectTransform someButtonRow;
	public RectTransform loggingInRow;
	public Button fbAvailableButton, fbNotAvailableButton, fbEnabledButton;
	public Button gcAvailableButton, gcNotAvailableButton, gcEnabledButton;
	public Button gpgAvailableButton, gpgNotAvailableButton, gpgEnabledButton;
	public Button continueButton;
    public GameObject nameHint;
    public TMPro.TextMeshProUGUI nameHintText;
	public Text textInput;

	/// <summary>
	/// Set by RegisterCallbacks and cleared by RemoveCallbacks, so Update adds the handlers only
	/// once and OnDestroy removes them only if they were added.
	/// </summary>
	private bool callbacksRegistered;

	public Image countryButtonImage;
	public Text countryButtonText;

	/// <summary>
	/// When the current mode is the default GameMode, Continue and Cancel open the offer
	/// competition menu with this value instead of the settings menu; ChooseNationality also passes
	/// it on to the nationality menu.
	/// </summary>
	public OurWebScore WantedCompetition { get; set; }

	/// <summary>
	/// Tells the Menu Window Controller to activate the window.
	/// </summary>
	public override void ActivateWindow()
	{
		base.ActivateWindow();

		SetMenu();
	}

	/// <summary>
	/// Returns at most maxLenght leading characters, for example the first 20 of a 25-character
	/// name or a 5-character name unchanged; callers check str for null before calling.
	/// </summary>
	private string trimString(string str, int maxLenght)
	{
		int lenght = Mathf.Min(maxLenght, str.Length);

		return str.Substring(0, lenght);
	}

	private void SetMenu()
	{
		// Picks the name in priority order: keep text already in the field if it is valid, else
		// the account's PublicName, else a linked name cut to 20 characters, trying the Facebook,
		// Game Center and Google Play Games names in turn; if none is valid the field is left as
		// it is.
		if (Dir.gm.IsValidPublicName(nameInputField.text))
		{
            // don't override valid input fields
		}
        else if (Dir.gm.IsValidPublicName(Dir.acco.PublicName))
        {
            nameInputField.text = Dir.acco.PublicName;
        }
		else if (Dir.acco.fbName != null && Dir.gm.IsValidPublicName(trimString(Dir.acco.fbName, 20)))
		{
			nameInputField.text = trimString(Dir.acco.fbName, 20);
		}
        else if (Dir.acco.gcName != null && Dir.gm.IsValidPublicName(trimString(Dir.acco.gcName, 20)))
		{
            nameInputField.text = trimString(Dir.acco.gcName, 20); 
		}
        else if (Dir.acco.gpgName != null && Dir.gm.IsValidPublicName(trimString(Dir.acco.gpgName, 20)))
		{
			nameInputField.text = trimString(Dir.acco.gpgName, 20);
		}

		// Set country flag sprite
		Sprite nationalityFlag = PhocaFlags.GetCountryFlagSprite(Dir.acco.CountryCode);

		// With no flag sprite for the code, the image is hidden and the raw country code is shown
		// as the button text instead.
		if (nationalityFlag == null)
		{
			countryButtonImage.enabled = false;
			countryButtonText.text = Dir.acco.CountryCode;
		}
		else
		{
			countryButtonImage.enabled = true;
			countryButtonImage.sprite = nationalityFlag;
			countryButtonText.text = string.Empty;
		}

		textInput.text = OurTools.Translate("Account_Tap To Enter Name...");
	}

	private void Update()
	{
		if (!callbacksRegistered)
		{
			RegisterCallbacks();
		}

		// Without an active session the linked-account buttons are hidden behind the logging-in
		// row, so UpdateSomeButtons runs only once a session exists.
		if(Dir.acco.ActiveSession == null)
		{
			someButtonRow.gameObject.SetActive(false);
			loggingInRow.gameObject.SetActive(true);
		}
		else
		{
			someButtonRow.gameObject.SetActive(true);
			loggingInRow.gameObject.SetActive(false);
			UpdateSomeButtons();
		}

		if(Input.GetKeyDown(KeyCode.Escape))
		{
			Cancel();
		}

		// Don't overwrite focused text field from the task or when empty for some insane reason
		if (!nameInputField.isFocused && string.IsNullOrEmpty(nameInputField.text) && !Dir.acco.PublicName.StartsWith("Guest"))
		{
			nameInputField.text = Dir.acco.PublicName;
		}

		// Continue button stuff
		if(Dir.gm.IsValidPublicName(nameInputField.text))
		{
			// The state checks mean the button and the hint are only touched when their state has
			// to change, not every frame.
			if(!continueButton.interactable)
			{
				continueButton.interactable = true;
			}
            if (nameHint.activeInHierarchy)
            {
                nameHint.SetActive(false);
            }
		}
		else
		{
			if(continueButton.interactable)
			{
				continueButton.interactable = false;
			}
            // The hint appears only for non-empty invalid text, and empty text hides it. The
            // message is chosen in order: a "Guest"/"guest" prefix, fewer than 3 characters, more
            // than 20, unsupported characters, else a generic message; for example "ab" gives the
            // too-short text and "Guest12" the no-guests text.
            if (!nameHint.activeInHierarchy && !string.IsNullOrEmpty(nameInputField.text))
            {
                nameHint.gameObject.SetActive(true);
            }
            if (string.IsNullOrEmpty(nameInputField.text))
            {
                if (nameHint.activeInHierarchy)
                {
                    nameHint.SetActive(false);
                }
            }
            else if (nameInputField.text.StartsWith("Guest") || nameInputField.text.StartsWith("guest"))
            {
                nameHintText.text = OurTools.Translate("Account_No guests! :)");
            }
            else if (nameInputField.text.Length < 3)
            {
                nameHintText.text = OurTools.Translate("Account_Too short name!");
            }
            else if (nameInputField.text.Length > 20)
            {
                nameHintText.text = OurTools.Translate("Account_Too long name!");
            }
            else if (Dir.gm.NameHasUnsupportedCharacters(nameInputField.text))
            {
                nameHintText.text = OurTools.Translate("Account_Unsupported characters!");
            }
            else
            {
                nameHintText.text = OurTools.Translate("Account_Invalid name!");
            }
		}

		// This runs every frame, so the account issue menu is requested for as long as
		// conflictingCredentials is not empty.
		if(!ElriNex.Collections.IsNullOrEmpty(Dir.acco.conflictingCredentials))
		{
			Dir.mm.ShowAccountIssueMenu();
		}
	}

	private void RegisterCallbacks()
	{
		Dir.am.CredentialAddFailedCallbacks += CredentialAddFailedCallback;
		Dir.am.AccountUpdatedCallbacks += PlayerUpdatedCallback;
		this.callbacksRegistered = true;
	}
	
	private void RemoveCallbacks()
	{
		Dir.am.CredentialAddFailedCallbacks -= CredentialAddFailedCallback;
		Dir.am.AccountUpdatedCallbacks -= PlayerUpdatedCallback;
		this.callbacksRegistered = false;
	}

	private void CredentialAddFailedCallback(WebAccountRequest req)
	{
		CredentialAddRequest reqCasted = (CredentialAddRequest) req;
	}
	
	private void PlayerUpdatedCallback(OurPlayerAccount acco)
	{
		// Updates for any account object other than Dir.acco, compared by reference, are ignored;
		// for Dir.acco, SetMenu keeps any valid name already in the field.
		if(!ReferenceEquals(acco, Dir.acco))
		{
			return;
		}

		SetMenu();
	}

	void OnDestroy()
	{
		if(callbacksRegistered)
		{
			RemoveCallbacks();
		}
	}

	/// <summary>
	/// For each service, a non-null id shows only the enabled button. With no id, Facebook and
	/// Google Play Games show their available button so the player can retry, while Game Center
	/// shows none of its three buttons. No branch here shows a not-available button.
	/// </summary>
	private void UpdateSomeButtons()
	{
		// Facebook
		if(Dir.acco.fbId != null) // Is logged in
		{
			fbEnabledButton.gameObject.SetActive(true);
			fbAvailableButton.gameObject.SetActive(false);
			fbNotAvailableButton.gameObject.SetActive(false);
			
		}
		else
		{
			fbEnabledButton.gameObject.SetActive(false);
			fbAvailableButton.gameObject.SetActive(true); // to retry login
			fbNotAvailableButton.gameObject.SetActive(false);
		}

		// Game Center
		if(Dir.acco.gcId != null) // Is logged in
		{
			gcEnabledButton.gameObject.SetActive(true);
			gcAvailableButton.gameObject.SetActive(false);
			gcNotAvailableButton.gameObject.SetActive(false);
		}
		else
		{
			gcEnabledButton.gameObject.SetActive(false);
			gcAvailableButton.gameObject.SetActive(false);
			gcNotAvailableButton.gameObject.SetActive(false);
		}

		// Google Play Games
		if(Dir.acco.gpgId != null) // Is logged in
		{
			gpgEnabledButton.gameObject.SetActive(true);
			gpgAvailableButton.gameObject.SetActive(false);
			gpgNotAvailableButton.gameObject.SetActive(false);
		}
		else
		{
			gpgEnabledButton.gameObject.SetActive(false);
			gpgAvailableButton.gameObject.SetActive(true); // to retry login
			gpgNotAvailableButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Continue after player has set a valid name.
	/// </summary>
	public void Continue()
	{
		// The name is checked again here, and an invalid one is logged and falls through to
		// Cancel's navigation without saving anything.
		if(Dir.gm.IsValidPublicName(nameInputField.text))
		{
			// Save to account
			Dir.acco.PublicName = nameInputField.text;
			Dir.am.OnAccountUpdated(Dir.acco);

			GameAnalytics.NewDesignEvent("PlayerProfileMenu:Continue");
			// Navigation: the default mode goes to the competition offer or settings; Online goes
			// to the online start menu; any other mode goes to the daily league standings when
			// Dir.gc.IsFinished, else to the tops menu in TopsMenuController.CurrentMode.
			if(Dir.gm.CurrentMode == default(GameMode))
			{
				if (WantedCompetition != null)
				{
					Dir.mm.ShowOfferCompetitionMenu(WantedCompetition);
				}
				else
				{
					// Show settings menu
					Dir.mm.ShowSettingsMenu();
				}
			}
			else if(Dir.gm.CurrentMode == GameMode.Online)
			{
				Dir.mm.ShowOnlineStartMenu();
			}
			else
			{
				if(Dir.gc.IsFinished)
				{
					Dir.mm.ShowLeagueStandingsMenu(LeagueStandingsMenuController.Mode.Daily);
				}
				else
				{
					Dir.mm.ShowTopsMenu(TopsMenuController.CurrentMode);
				}
			}
		}
		else
		{
			SLog.e("PlayerProfileMenu::Continue - tried to continue while name input is invalid '" + nameInputField.text + "'!");
			Cancel ();
		}
	}

	/// <summary>
	/// Cancel button was pressed. Go back to the previous menu.
	/// </summary>
	public void Cancel()
	{
		// Routes the same way as Continue, but saves nothing and sends Online mode to the start
		// menu rather than the online start menu.
		if(Dir.gm.CurrentMode == default(GameMode))
		{
			if (WantedCompetition != null)
			{
				Dir.mm.ShowOfferCompetitionMenu(WantedCompetition);
			}
			else
			{
				// Show settings menu
				Dir.mm.ShowSettingsMenu();
			}
		}
		else if(Dir.gm.CurrentMode == GameMode.Online)
		{
			Dir.mm.ShowStartMenu();
		}
		else
		{
			if(Dir.gc.IsFinished)
			{
				Dir.mm.ShowLeagueStandingsMenu(LeagueStandingsMenuController.Mode.Daily);
			}
			else
			{
				Dir.mm.ShowTopsMenu(TopsMenuController.CurrentMode);
			}
		}
	}

	/// <summary>
	/// Login with facebook account
	/// </summary>
	public void LoginFacebook()
	{
		Dir.sm.EnableFB(Dir.acco);
		GameAnalytics.NewDesignEvent("PlayerProfileMenu:LoginFacebook");
	}
	
	/// <summary>
	/// Logouts from facebook account
	/// </summary>
	public void LogoutFacebook()
	{
		Dir.sm.DisableFB(Dir.acco);
		GameAnalytics.NewDesignEvent("PlayerProfileMenu:LogoutFacebook");
	}

	public void LoginGooglePlayGames()
	{
		Dir.sm.EnableGPG(Dir.acco);
		GameAnalytics.NewDesignEvent("PlayerProfileMenu:LoginGooglePlayGames");
	}

	public void LogoutGooglePlayGames()
	{
		Dir.sm.DisableGPG(Dir.acco);
		GameAnalytics.NewDesignEvent("PlayerProfileMenu:LogoutGooglePlayGames");
	}
	
	public void LoginGameCenter()
	{
		Dir.sm.EnableGC(Dir.acco);
		GameAnalytics.NewDesignEvent("PlayerProfileMenu:LoginGameCenter");
	}
	
	public void LogoutGameCenter()
	{
		Dir.sm.DisableGC(Dir.acco);
		GameAnalytics.NewDesignEvent("PlayerProfileMenu:LogoutGameCenter");
	}

	/// <summary>
	/// Saves a valid name input as the public name
	/// </summary>
	public void OnNameEditDone()
	{
        if (Dir.gm.IsValidPublicName(nameInputField.text))
        {
            // Newline characters are removed after validation, so the stored name can be shorter
            // than the text that was checked.
            Dir.acco.PublicName = nameInputField.text.Replace("\n", string.Empty);
            Dir.am.OnAccountUpdated(Dir.acco);
        }
        GameAnalytics.NewDesignEvent("PlayerProfileMenu:OnNameEditDone");
	}

	#region Nationality
	public void ChooseNationality()
	{
		GameAnalytics.NewDesignEvent("PlayerProfileMenu:ChooseNationality");
		Dir.mm.ShowNationalitySelectionMenu();
		// The cast throws if nationalitySelectionMenu is not a NationalityMenuController; the
		// typed name and competition are passed over so the nationality menu receives them.
		var nationality = (NationalityMenuController) Dir.mm.nationalitySelectionMenu;
		nationality.NameInput = nameInputField.text;
		nationality.WantedCompetition = WantedCompetition;
	}
	#endregion

    #region Validation
    public void ContinueDisabledPressed()
    {
        // Reached when the disabled continue button is pressed; it only activates the hint text
        // object, while Update still decides whether nameHint itself is visible.
        nameHintText.gameObject.SetActive(true);
    }
    #endregion
}
