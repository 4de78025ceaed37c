using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Backend;
using Example;
using UnityEngine;
using Xunit;

/// <summary>
/// The jobs run as the start runs them: the same scene, the backend stand-in
/// on a free loopback port, the player's commands, frames stepped with simulated time.
/// </summary>
public abstract class JobTest : IDisposable
{
	protected const float Dt = 1 / 30f;
	protected BackendServer backend = BackendServer.Start(0, "dev");
	protected Options options;
	protected Commands commands;
	protected StringWriter output = new StringWriter();
	readonly string dataDir = Path.Combine(Path.GetTempPath(), "jobs-" + Guid.NewGuid().ToString("N"));
	readonly string[] signIn = { Environment.GetEnvironmentVariable("SIGNIN_USER"), Environment.GetEnvironmentVariable("SIGNIN_FRIENDS") };

	protected JobTest()
	{
		options = new Options { Backend = backend.Url, AppKey = "dev", DataDir = dataDir };
	}

	public void Dispose()
	{
		SignIn(signIn[0], signIn[1]);
		backend.Dispose();
		Engine.Reset();
		foreach (string dir in new[] { dataDir, dataDir + "-b" })
			try { Directory.Delete(dir, true); } catch (IOException) { }
	}

	/// <summary>
	/// Starts the client and waits until the player is logged in and the start menu shows.
	/// </summary>
	protected void Start()
	{
		commands = new Commands(output, Wait);
		Scene.StartClient(options);
		Assert.True(Until(() => Dir.acco != null && Dir.acco.ActiveSession != null && !string.IsNullOrEmpty(Dir.acco.PublicId) && Dir.mm.IsMenuEnabled(Dir.mm.startMenu)), Log());
	}

	/// <summary>
	/// The user that the sign-in stand-ins sign in from now on, and the user's friends (until the
	/// test ends); client processes started afterwards inherit them.
	/// </summary>
	protected static void SignIn(string user, string friends)
	{
		Environment.SetEnvironmentVariable("SIGNIN_USER", user);
		Environment.SetEnvironmentVariable("SIGNIN_FRIENDS", friends);
	}

	protected string Log()
	{
		return output + string.Join("\n", Engine.Exceptions);
	}

	/// <summary>
	/// Each command, then a frame.
	/// </summary>
	protected void Run(params string[] lines)
	{
		foreach (string line in lines)
		{
			commands.Run(line);
			commands.Step(Dt);
		}
	}

	protected void Wait(float seconds)
	{
		for (float t = 0; t < seconds || t == 0; t += Dt)
			commands.Step(Dt);
	}

	/// <summary>
	/// Frames until the condition holds, for the simulated seconds given and at least 10 real
	/// seconds (answers from the backend take real time); 0 seconds: the condition now.
	/// </summary>
	protected bool Until(Func<bool> condition, float seconds = 30)
	{
		Stopwatch clock = Stopwatch.StartNew();
		for (float t = 0; t < seconds || seconds > 0 && clock.ElapsedMilliseconds < 10000; t += Dt)
		{
			if (condition())
				return true;
			commands.Step(Dt);
			Thread.Sleep(1);
		}
		return condition();
	}

	// Frames for a moment of real time, so that requests in flight are answered.
	protected void Settle()
	{
		for (int i = 0; i < 90; i++)
		{
			commands.Step(Dt);
			Thread.Sleep(5);
		}
	}

	protected void ShowEquipment(string id)
	{
		Run("press StartMenuController.Shop");
		Assert.True(Open(Dir.mm.shopRootMenu));
		Run("press ShopRootMenuController.Equipment");
		Assert.True(Open(Dir.mm.equipmentMenu));
		MenuEquipmentRowController row = UnityEngine.Object.FindObjectsOfType<MenuEquipmentRowController>().First(r => r.Equipment.equipmentId == id);
		row.OnClicked();
		Assert.True(Open(Dir.mm.equipmentInfoMenu), Log());
	}

	protected bool Open(MenuController menu, float seconds = 10)
	{
		return Until(() => Dir.mm.IsMenuEnabled(menu) && menu.currentOperation == ElriNex.WindowController.WindowOperation.none, seconds);
	}

	/// <summary>
	/// One throw as a player makes it: on from the last result and past the menus shown between
	/// throws (achievements, rating, incentive offer, help), feet tapped in turn once the javelin
	/// points about 45° up, the throw button pressed at the throw start line and released (or, by
	/// touch: the feet touched on the screen and Space held for the throw); a foul runs over the
	/// line instead. Ends when the result is shown.
	/// </summary>
	protected void Throw(bool foul = false, bool touch = false)
	{
		Next();
		Perform(foul, touch);
	}

	protected void Next()
	{
		Assert.True(Until(() =>
		{
			if (Open(Dir.mm.throwResultMenu, 0)) Run("press ThrowResultMenuController.Continue");
			else if (Open(Dir.mm.achievementsMenu, 0)) Run("key Escape");
			else if (Open(Dir.mm.askRatingMenu, 0)) Run("press AskRatingMenuController.Cancel");
			else if (Open(Dir.mm.incentiveEquipmentMenu, 0)) Run("press IncentiveEquipmentMenuController.Continue");
			else if (Dir.help != null && Dir.help.currentOperation == ElriNex.WindowController.WindowOperation.none) Run("press GameHelpController.Continue");
			return Dir.thrower != null && Dir.rules.Phase == ThrowPhase.Starting && Dir.help == null && Dir.hud.gameObject.activeInHierarchy
				&& Dir.hud.currentOperation == ElriNex.WindowController.WindowOperation.none;
		}), Log());
	}

	protected void Perform(bool foul = false, bool touch = false)
	{
		Assert.True(Until(() => Math.Abs(Dir.javelin.LocalAngle - 45) < 5, 5));
		for (int i = 0; i < 600 && Dir.rules.Phase <= ThrowPhase.Running && Dir.thrower.Position.x < (foul ? Scene.ThrowLineX + 2 : Scene.ThrowStartX - 0.5f); i++)
			if (touch)
				Run("touch " + (i % 2 == 0 ? Scene.LeftFootX : Scene.RightFootX) + " " + Scene.ButtonsY, "release");
			else
				Run(i % 2 == 0 ? "press GameHUD.OnLeftFootButtonPressed" : "press GameHUD.OnRightFootButtonPressed");
		if (!foul && touch)
			Run("key Space down", "key Space up");
		else if (!foul)
			Run("press GameHUD.OnThrowButtonPressed", "press GameHUD.OnThrowButtonReleased");
		Assert.True(Until(() => Dir.mm.IsMenuEnabled(Dir.mm.throwResultMenu)), Log());
	}
}

public class StartJobs : JobTest
{
	[Fact]
	public void FirstLaunchRegistersAGuestAndShowsTheLevels()
	{
		Start();
		Assert.StartsWith("Guest ", Dir.acco.PublicName);
		Assert.Equal("HEL", Dir.lev.levelId);
		Assert.Equal("HEL", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		string shown = Commands.Show();
		Assert.Contains("== StartMenuController", shown);
		Assert.Contains("Helsinki", shown);
		Assert.Contains("Rio", shown);
	}

	[Fact]
	public void AnOlderClientGetsTheUpdateNotice()
	{
		backend.Dispose();
		backend = BackendServer.Start(0, "dev", null, "1.7");
		options.Backend = backend.Url;
		commands = new Commands(output, Wait);
		Scene.StartClient(options);
		Assert.True(Until(() => Dir.mm != null && Open(Dir.mm.updateGameMenu, 0)), Log());
		Assert.Contains("(1.6.0)", Commands.Show());
	}

	[Fact]
	public void StartAgainLoadsTheSavedPlayerAndSyncsChanges()
	{
		Start();
		string id = Dir.acco.PublicId;
		Dir.acco.Coins = Dir.acco.SafeCoins + 123;
		int coins = Dir.acco.Coins;
		Dir.gm.ChangeLanguage("fi");
		Assert.True(Until(() => !Dir.acco.HasChangesToServer()), Log());
		Wait(1);
		Assert.True(Until(() => !Dir.save.IsSaveInProgress()));
		Start();
		Assert.Equal(id, Dir.acco.PublicId);
		Assert.Equal(coins, Dir.acco.Coins);
		Assert.Equal("fi", Dir.acco.LanguageCode);
		Assert.True(Dir.acco.ActiveSession != null);
	}

	[Fact]
	public void ProfileNameAndNationality()
	{
		Start();
		Run("press StartMenuController.Settings");
		Assert.True(Open(Dir.mm.settingsMenu));
		Run("press SettingsMenuController.PlayerProfile");
		Assert.True(Open(Dir.mm.profileMenu));
		Run("type PlayerProfileMenuController.nameInputField ab");
		Assert.StartsWith("Guest ", Dir.acco.PublicName);
		Assert.Contains("[continueButton] off", Commands.Show());
		Assert.Contains("nameHintText: Too short name!", Commands.Show());
		Run("type PlayerProfileMenuController.nameInputField Javelin Ace");
		Assert.Equal("Javelin Ace", Dir.acco.PublicName);
		Assert.True(Until(() => !Dir.acco.HasChangesToServer()), Log());
		Run("press PlayerProfileMenuController.ChooseNationality");
		Assert.True(Open(Dir.mm.nationalitySelectionMenu));
		MenuNationalitySelectionEntry entry = UnityEngine.Object.FindObjectsOfType<MenuNationalitySelectionEntry>()[3];
		entry.OnSelect();
		Assert.True(Open(Dir.mm.profileMenu));
		Assert.Equal(entry.countryCodeText.text, Dir.acco.CountryCode);
	}

	[Fact]
	public void SocialSignInIsRefusedAndTheAccountStays()
	{
		Start();
		string id = Dir.acco.PublicId;
		Run("press StartMenuController.Settings", "press SettingsMenuController.PlayerProfile");
		Assert.True(Open(Dir.mm.profileMenu));
		Run("press PlayerProfileMenuController.LoginFacebook", "wait 2", "press PlayerProfileMenuController.LoginGooglePlayGames", "wait 2", "press PlayerProfileMenuController.LoginGameCenter", "wait 2");
		Assert.Equal(id, Dir.acco.PublicId);
		Assert.True(string.IsNullOrEmpty(Dir.acco.fbId) && string.IsNullOrEmpty(Dir.acco.gpgId) && string.IsNullOrEmpty(Dir.acco.gcId));
		Assert.True(Dir.mm.IsMenuEnabled(Dir.mm.profileMenu));
	}

	[Fact]
	public void SignInLinksTheCredentialAndAnotherDeviceGetsTheAccount()
	{
		// Ann signs in once the game runs (the sign-in that the first launch tries is refused).
		Start();
		string id = Dir.acco.PublicId;
		SignIn("ann", "cy");
		Run("press StartMenuController.Settings", "press SettingsMenuController.PlayerProfile");
		Assert.True(Open(Dir.mm.profileMenu));
		Run("press PlayerProfileMenuController.LoginGooglePlayGames");
		Assert.True(Until(() => Dir.acco.gpgId == "ann" && Dir.acco.gpgName == "ann"), Log());

		// Ann on another device, signed in with Facebook first: her Google Play id is the first account's.
		SignIn(null, null);
		options.DataDir += "-b";
		Start();
		SignIn("ann", "cy");
		Run("press StartMenuController.Settings", "press SettingsMenuController.PlayerProfile");
		Assert.True(Open(Dir.mm.profileMenu));
		Run("press PlayerProfileMenuController.LoginFacebook");
		Assert.True(Until(() => Dir.acco.fbId == "ann"), Log());
		Assert.Contains("cy", Dir.acco.FBFriends.Keys);
		Run("press PlayerProfileMenuController.LoginGooglePlayGames");
		Assert.True(Open(Dir.mm.playerCombineMenu), Log());
		Run("press PlayerCombineMenuController.SwitchPlayer");
		Assert.True(Until(() => Dir.acco.PublicId == id), Log());
	}

	[Fact]
	public void AnotherPlayersAccountAndScoresAreFetched()
	{
		Start();
		Run("press StartMenuController.Settings", "press SettingsMenuController.PlayerProfile");
		Assert.True(Open(Dir.mm.profileMenu));
		Run("type PlayerProfileMenuController.nameInputField Thrower One");
		string otherId = Dir.acco.PublicId;
		Dir.mm.ShowStartMenu();
		Run("press MenuLevelItemController.OnClick 0");
		Throw();
		float d = Dir.rules.FinalScore;
		Assert.True(Until(() => Dir.hsm.GetWorldDailyTop("HEL").LastSentScore == d, 60), Log());
		Settle();

		options.DataDir += "-b";
		Start();
		Assert.NotEqual(otherId, Dir.acco.PublicId);
		// The other player's row in the league standings opens the info.
		Assert.True(Until(() => Dir.hsm.LeagueDailyTop.Count > 0, 60), Log());
		Run("press StartMenuController.LeagueStandings", "press MenuLeagueDailyStandingRowController.OpenProfile 0");
		string shown = d.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
		Assert.True(Until(() => Commands.Show().Contains("headingText: Thrower One") && Commands.Show().Contains("levelTopScores0: " + shown)), Commands.Show());
	}
}
