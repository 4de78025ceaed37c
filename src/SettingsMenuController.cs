/*
 * Drives the settings screen: it shows the language flag, the music and sound toggles and a music
 * volume slider, and opens the related menus while logging design events. ActivateWindow sets up
 * the flag and the music controls, and OnEnable sets the sound buttons from AudioListener.volume.
 * Escape quits the application.
 */
using UnityEngine.UI;
using UnityEngine;
using GameAnalyticsSDK;

/// <summary>
/// The main settings menu
/// </summary>
public class SettingsMenuController : MenuController
{
	public Button enableSoundsButton, disableSoundsButton;
	public Image languageFlag;
	public Button disableMusicButton, enableMusicButton;
	public Slider musicVolumeSlider;
	public override void ActivateWindow()
	{
		// Language codes are mapped to flag codes: "en" shows the "gb" flag and "sv" the "se"
		// flag, and every other code is used as it is.
		string currentLanguage = Dir.lm.language;
		if (currentLanguage == "en")
		{
			currentLanguage = "gb";
		}
		else if (currentLanguage == "sv")
		{
			currentLanguage = "se";
		}
		languageFlag.sprite = Dir.gm.GetCountryFlagSprite(currentLanguage);

		base.ActivateWindow();
		musicVolumeSlider.normalizedValue = Dir.music.MusicVolume;
		// A listener is added on each activation, and the slider stays hidden until
		// EnableMusicAdjustment is called.
		musicVolumeSlider.onValueChanged.AddListener(OnVolumeSliderValueChanged);
		musicVolumeSlider.gameObject.SetActive(false);
		// Any volume above zero shows the disable-music button, and zero shows the enable-music
		// button.
		bool enableMusicPressed = Dir.music.MusicVolume > 0.0;
		disableMusicButton.gameObject.SetActive(enableMusicPressed);
		enableMusicButton.gameObject.SetActive(!enableMusicPressed);
	}

	public void OnVolumeSliderValueChanged(float newValue)
	{
		// The slider's normalizedValue is read rather than newValue, so the stored volume is
		// always in the range 0 to 1 whatever the slider's own range is.
		Dir.music.MusicVolume = musicVolumeSlider.normalizedValue;
		bool enableMusicPressed = Dir.music.MusicVolume > 0.0;
		// Each button is switched only when its current state disagrees with the new volume.
		if (disableMusicButton.gameObject.activeInHierarchy != enableMusicPressed)
		{
			disableMusicButton.gameObject.SetActive(enableMusicPressed);
		}
		if (enableMusicButton.gameObject.activeInHierarchy == enableMusicPressed)
		{
			enableMusicButton.gameObject.SetActive(!enableMusicPressed);
		}
	}

	public void EnableMusicAdjustment()
	{
		musicVolumeSlider.gameObject.SetActive(true);
	}

	public void OnEnable ()
	{
		SetMenu ();
	}

	private void SetMenu()
	{
		// Exactly one sound button is shown: disable when the listener volume is non-zero, enable
		// when it is zero.
		disableSoundsButton.gameObject.SetActive(AudioListener.volume != 0);
		enableSoundsButton.gameObject.SetActive(AudioListener.volume == 0);
	}

	private void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			ExitGame();
		}
	}

	public void LanguageMenu()
	{
		GameAnalytics.NewDesignEvent("SettingsMenu:LanguageMenu");
		Dir.mm.ShowLanguageMenu();
	}

	public void ControlsMenu()
	{
		GameAnalytics.NewDesignEvent("SettingsMenu:AdjustControls");
		Dir.mm.ShowAdjustControlsMenu();
	}

	public void MoreGames()
	{
		GameAnalytics.NewDesignEvent("SettingsMenu:MoreGames");
		Dir.gm.OpenValrerexGames();
	}
	public void ToggleSounds()
	{
		GameAnalytics.NewDesignEvent("SettingsMenu:ToggleSounds");
		// Sound switches between full and mute: 0 becomes 1, and any non-zero volume, for example
		// 0.5, becomes 0. SetMenu then updates the buttons.
		AudioListener.volume = AudioListener.volume == 0 ? 1 : 0;
		SetMenu();
	}
	
	public void GameInfo()
	{
		GameAnalytics.NewDesignEvent("SettingsMenu:GameInfo");
		Dir.mm.ShowGameInfoMenu();
	}

	public void ExitGame()
	{
		GameAnalytics.NewDesignEvent("SettingsMenu:ExitGame");
		Dir.gm.QuitApplication();
	}

	public void Continue()
	{
		GameAnalytics.NewDesignEvent("SettingsMenu:Continue");
		Dir.mm.ShowStartMenu();
	}

	public void PlayerProfile()
	{
		GameAnalytics.NewDesignEvent("SettingsMenu:PlayerProfile");
		Dir.mm.ShowProfileMenu();
	}

	public void LikeUsOnFacebook()
	{
		GameAnalytics.NewDesignEvent("SettingsMenu:LikeUsOnFacebook");
		Dir.gm.OpenGameFacebookPage();
	}
}
