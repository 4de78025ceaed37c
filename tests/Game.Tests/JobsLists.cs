/*
 * Job tests that drive the running client through menu commands: a throw's score is sent to the
 * backend and read back by a second client, the league standings and league-changed menus are
 * stepped through, and settings for sound, language, music and controls are changed. Every test
 * starts from a freshly registered guest and checks account state, menu state and the text that
 * Commands.Show reports.
 */
using Example;
using UnityEngine;
using Xunit;

public class ListAndSettingJobs : JobTest
{
	[Fact]
	public void ScoresGoToTheBackendAndTheListsComeBack()
	{
		Start();
		Run("press StartMenuController.Settings", "press SettingsMenuController.PlayerProfile");
		Assert.True(Open(Dir.mm.profileMenu));
		// A name this long is accepted and becomes PublicName, so the lists can show "Thrower
		// One".
		Run("type PlayerProfileMenuController.nameInputField Thrower One");
		Dir.mm.ShowStartMenu();
		Run("press MenuLevelItemController.OnClick 0");
		Throw();
		float d = Dir.rules.FinalScore;
		Run("press ThrowResultMenuController.ShowTops");
		Assert.True(Open(Dir.mm.topsMenu), Log());
		Assert.Contains("Thrower One", Commands.Show());
		// Two decimals in the invariant culture, e.g. 85.5 is shown as "85.50".
		Assert.Contains(d.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture), Commands.Show());

		// The score is sent, and the lists fetched, on devices that write decimals with a comma.
		System.Globalization.CultureInfo device = System.Globalization.CultureInfo.CurrentCulture;
		// CultureInfo.InvariantCulture is read-only, so a writable clone is changed. With it,
		// current-culture formatting writes 85.5 as "85,5" and 1000 as "1.000".
		System.Globalization.CultureInfo comma = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
		comma.NumberFormat.NumberDecimalSeparator = ",";
		comma.NumberFormat.NumberGroupSeparator = ".";
		// Restored in the finally block below so later tests run in the device's own culture even
		// when an assertion fails.
		System.Globalization.CultureInfo.CurrentCulture = comma;
		try {
			// Until waits up to 60 simulated seconds, and at least ten real ones, for the HEL
			// world daily list to record d as sent.
			Assert.True(Until(() => Dir.hsm.GetWorldDailyTop("HEL").LastSentScore == d, 60), Log());
			// Lets requests still in flight be answered before a second client starts.
			Settle();

			// Another player fetches the lists with this score in them.
			options.DataDir += "-b";
			Start();
			Assert.True(Until(() => Dir.hsm.GetWorldDailyTop("HEL").Count > 0, 60), Log());
			Assert.Equal("Thrower One", Dir.hsm.GetWorldDailyTop("HEL").GetEntry(0).playerName);
			// Compared to two decimal places, since the score was sent from the client that used
			// the comma culture.
			Assert.Equal(d, Dir.hsm.GetWorldDailyTop("HEL").GetScore(0).Value, 2);
		} finally {
			System.Globalization.CultureInfo.CurrentCulture = device;
		}
	}

	[Fact]
	public void LeagueStandingsAndTheLeagueChangedNotice()
	{
		Start();
		Run("press StartMenuController.LeagueStandings");
		Assert.True(Open(Dir.mm.leagueStandingsMenu));
		// The standings open in Daily mode, and one ToggleMode switches to Weekly.
		Assert.Equal(LeagueStandingsMenuController.Mode.Daily, LeagueStandingsMenuController.CurrentMode);
		Run("press LeagueStandingsMenuController.ToggleMode");
		Assert.Equal(LeagueStandingsMenuController.Mode.Weekly, LeagueStandingsMenuController.CurrentMode);
		Run("press LeagueStandingsMenuController.Continue");
		Assert.True(Open(Dir.mm.startMenu));
		Dir.mm.ShowLeagueChangedMenu();
		Assert.True(Open(Dir.mm.leagueChangedMenu));
		Run("press LeagueChangedMenuController.Continue");
		// Continue records the current league as the one the player has been told about.
		Assert.Equal(Dir.acco.RankingLeague, Dir.acco.InformedRankingLeague);
		Assert.True(Open(Dir.mm.startMenu));
	}

	[Fact]
	public void SoundLanguageAndControls()
	{
		Start();
		Run("press StartMenuController.Settings");
		Assert.True(Open(Dir.mm.settingsMenu));
		Run("press SettingsMenuController.ToggleSounds");
		// ToggleSounds switches the listener volume between 0 and 1.
		Assert.Equal(0, AudioListener.volume);
		Run("press SettingsMenuController.ToggleSounds");
		Assert.Equal(1, AudioListener.volume);
		Run("press SettingsMenuController.LanguageMenu");
		Assert.True(Open(Dir.mm.languageMenu));
		Run("press LanguageMenuController.SetLanguage fi");
		Assert.Equal("fi", Dir.acco.LanguageCode);
		Assert.Equal("fi", Dir.lm.language);
		Assert.True(Open(Dir.mm.settingsMenu));
		Run("press SettingsMenuController.LanguageMenu");
		// Reopened, the language menu lists four languages.
		Assert.Equal(4, Dir.mm.languageMenu.GetComponentsInChildren<LanguageRowController>().Length);
		Run("press LanguageMenuController.Continue");
		Assert.True(Open(Dir.mm.settingsMenu));
		Run("press SettingsMenuController.Continue");
		Assert.True(Open(Dir.mm.startMenu));
		// Texts in Finnish where the translations have them, else in English.
		Assert.Contains("shopButtonText: Kauppa", Commands.Show());
		Assert.Contains("targetText: Pick a location and start throwing", Commands.Show());
		Run("press StartMenuController.Settings");
		Assert.True(Open(Dir.mm.settingsMenu));
		Run("press SettingsMenuController.EnableMusicAdjustment");
		// The first Slider in the settings menu is the music volume; MusicVolume follows it to
		// within three decimals.
		Dir.mm.settingsMenu.GetComponentInChildren<UnityEngine.UI.Slider>().normalizedValue = 0.25f;
		Assert.Equal(0.25f, Dir.music.MusicVolume, 3);
		Run("press SettingsMenuController.GameInfo");
		Assert.True(Open(Dir.mm.gameInfoMenu));
		Assert.Contains("versionText: 1.6.0", Commands.Show());
		Run("press GameInfoMenuController.Continue");
		Assert.True(Open(Dir.mm.settingsMenu));
		Run("press SettingsMenuController.ControlsMenu");
		Assert.True(Open(Dir.mm.adjustControlsMenu));
		// Drags the throw button 100 px left and 50 px along y; Continue saves the offset (-100,
		// 50) in the account.
		Run("touch " + Scene.ThrowButtonX + " " + Scene.ButtonsY, "move " + (Scene.ThrowButtonX - 100) + " " + (Scene.ButtonsY + 50), "release");
		Run("press AdjustControlsMenuController.Continue");
		Assert.Equal(new Vector2(-100, 50), Dir.acco.preferredThrowButtonPos);
	}
}
