/*
 * Plays the game end to end through text commands and checks its state afterwards. Run sends
 * "press" lines naming a controller method, and Until, Open and Wait step frames until something
 * holds. Throw, Next and Perform drive a throw, and the static Dir objects give access to the
 * account, rules, records and menus. Together the tests cover practice scoring and fouls, changing
 * levels, an offline competition offer, fast forward with the session menu and help, and special
 * throws.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class PlayJobs : JobTest
{
	[Fact]
	public void PracticeThrowScoresFromTheLandingAndAFoulScoresZero()
	{
		Start();
		int coins = Dir.acco.Coins;
		Run("press MenuLevelItemController.OnClick 0");
		Throw();
		float d = Dir.rules.FinalScore;
		Assert.True(d > 45, "distance " + d);
		// The score is the distance along x from the throw line to the javelin tip, compared to
		// three decimal places.
		Assert.Equal(Dir.javelin.tip.position.x - Dir.lev.ThrowLine.transform.position.x, d, 3);
		// Invariant culture keeps a dot as the decimal mark on any locale, so 47.3 is looked for
		// on screen as "47.30".
		Assert.Contains(d.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture), Commands.Show());
		Assert.True(Dir.acco.Coins > coins);
		Assert.True(Dir.acco.SuperSkill > 0);
		Assert.Equal(d, Dir.hsm.GetTodaysBestResult("HEL"), 3);
		// The config file is only polled for, because it may be written some frames after the
		// throw.
		Assert.True(Until(() => File.Exists(Path.Combine(options.DataDir, "conf.json"))));

		coins = Dir.acco.Coins;
		Throw(foul: true);
		Assert.Equal(ThrowPhase.Overstepped, Dir.rules.Phase);
		Assert.Equal(0, Dir.rules.FinalScore);
		Assert.Equal(0, Dir.rules.ThrowCoinReward);
		// A foul leaves today's best for the level at the earlier distance d.
		Assert.Equal(d, Dir.hsm.GetTodaysBestResult("HEL"), 3);

		// The throw after a foul scores as a normal throw does.
		Throw();
		// The check allows a band of d ± 3 rather than requiring exact equality, since two throws
		// with the same input can land a little apart.
		Assert.InRange(Dir.rules.FinalScore, d - 3, d + 3);
	}

	[Fact]
	public void ChangeLevelLoadsItsSceneAndPlayGoesOn()
	{
		Start();
		Run("press MenuLevelItemController.OnClick 1");
		// Level item 1 is played only once the active scene, the level id and a thrower all show
		// "LA". On failure, Log() becomes the assertion message.
		Assert.True(Until(() => SceneManager.GetActiveScene().name == "LA" && Dir.lev.levelId == "LA" && Dir.thrower != null), Log());
		Throw(touch: true);
		Assert.True(Dir.hsm.GetTodaysBestResult("LA") > 0);
		// Records are kept per level, so the practice level has no result today.
		Assert.Equal(0, Dir.hsm.GetTodaysBestResult("HEL"));
	}

	[Fact]
	public void OfflineCompetitionAgainstARecordedOpponent()
	{
		// The backend's recorded opponent is offered on a level with a grandstand, once the player
		// has a super skill bonus (a Skill Boost) and ten minutes have passed since the last offer.
		Start();
		Run("press StartMenuController.Settings", "press SettingsMenuController.PlayerProfile");
		Assert.True(Open(Dir.mm.profileMenu));
		Run("type PlayerProfileMenuController.nameInputField Challenger", "press PlayerProfileMenuController.Continue", "press SettingsMenuController.Continue");
		// Setting coins to SafeCoins plus 1000 gives enough to buy both items in the loop.
		Dir.acco.Coins = Dir.acco.SafeCoins + 1000;
		foreach (string id in new[] { "grandstand_HEL", "skill_boost" })
		{
			Assert.True(Open(Dir.mm.startMenu));
			ShowEquipment(id);
			Run("press EquipmentInfoMenuController.Buy", "press EquipmentInfoMenuController.Back", "press EquipmentMenuController.Continue", "press ShopRootMenuController.Cancel");
		}
		Assert.True(Open(Dir.mm.startMenu));
		// These are the ten minutes since the last offer, which the offer requires.
		Wait(600);
		Run("press MenuLevelItemController.OnClick 0");
		Assert.True(Open(Dir.mm.offerCompetitionMenu), Log());
		OurWebScore entry = Dir.mm.offerCompetitionMenu.CompetitorsEntry;
		Assert.Equal("Recorded Rival", entry.playerName);
		int coins = Dir.acco.Coins;
		Run("press OfferCompetitionMenuController.Pay");
		Assert.Equal(GameMode.Competition, Dir.gm.CurrentMode);
		Assert.True(Dir.acco.Coins < coins);
		int own = 0;
		// The six turns alternate between the two players. On the rival's turns the test only
		// waits up to 60 seconds for the result menu, and own counts the player's turns, which
		// must come to 3.
		for (int turn = 0; turn < 6; turn++)
		{
			Next();
			if (Dir.cgc.IsCompetitorsTurn)
				Assert.True(Until(() => Dir.mm.IsMenuEnabled(Dir.mm.throwResultMenu), 60), Log());
			else
			{
				own++;
				Perform();
			}
		}
		Run("press ThrowResultMenuController.Continue");
		Assert.Equal(3, own);
		Assert.True(Open(Dir.mm.competitionResultMenu), Log());
		bool won = Dir.cgc.PlayerWon;
		int before = Dir.acco.Coins;
		Run("press CompetitionResultMenuController.Continue");
		Assert.Equal(CompetitionState.Closed, Dir.cgc.State);
		// Continuing adds the bet only for a winner; after a loss the coins are unchanged.
		Assert.Equal(won ? before + Dir.cgc.Bet : before, Dir.acco.Coins);
		// The player's own entry must now be in the league competition list.
		Assert.Contains(Enumerable.Range(0, Dir.hsm.LeagueCompetitionList.Count), i => Dir.hsm.LeagueCompetitionList.GetPlayerId(i) == Dir.hsm.EntryId);

		// Declining an offer goes to practice.
		Assert.True(Open(Dir.mm.startMenu), Log());
		Dir.mm.ShowOfferCompetitionMenu(entry);
		Assert.True(Open(Dir.mm.offerCompetitionMenu));
		Run("press OfferCompetitionMenuController.Continue");
		Assert.Equal(GameMode.Practice, Dir.gm.CurrentMode);
		Next();

		// An entry without a super skill fails the setup, and the start falls back to practice.
		entry.pubData.Remove("ss");
		Dir.mm.ShowOfferCompetitionMenu(entry);
		Assert.True(Open(Dir.mm.offerCompetitionMenu));
		Run("press OfferCompetitionMenuController.Pay");
		Assert.Equal(GameMode.Practice, Dir.gm.CurrentMode);
		Next();
	}

	[Fact]
	public void FastForwardAbortMenuAndHelp()
	{
		Start();
		Run("press MenuLevelItemController.OnClick 0");
		Throw();
		// Fast forward before the throw scores it at once; the session menu can continue or end.
		Next();
		Run("press GameHUD.FastForward");
		// Two throws have been made when fast forward ends, whether or not the result menu
		// appears.
		Assert.True(Until(() => Dir.mm.IsMenuEnabled(Dir.mm.throwResultMenu) || Dir.gm.Throws == 2), Log());
		Assert.Equal(2, Dir.gm.Throws);
		Next();
		Run("press GameHUD.OnMenuButtonPressed");
		Assert.True(Open(Dir.mm.abortSessionMenu));
		Run("press AbortSessionMenuController.ContinueSession");
		Next();
		Run("press GameHUD.OnMenuButtonPressed");
		Assert.True(Open(Dir.mm.abortSessionMenu));
		Run("press AbortSessionMenuController.Help");
		// Next is pressed only after the help window has finished opening.
		Assert.True(Until(() => Dir.help != null && Dir.help.currentOperation == ElriNex.WindowController.WindowOperation.none), Log());
		// Five steps with 0.6 seconds each walk through the help, which must close within 2
		// seconds.
		for (int i = 0; i < 5; i++)
			Run("press GameHelpController.Next", "wait 0.6");
		Assert.True(Until(() => Dir.help == null, 2));
		Next();
		Run("press GameHUD.OnMenuButtonPressed");
		Assert.True(Open(Dir.mm.abortSessionMenu));
		Run("press AbortSessionMenuController.EndSession");
		Assert.True(Open(Dir.mm.startMenu));
	}

	[Fact]
	public void SpecialThrowsWhenTheThrowerHasThem()
	{
		Start();
		string id = Dir.acco.ActiveThrowerId;
		Dir.acco.AddThrowerRage(id);
		Dir.acco.ActivateThrowerRage(id);
		Run("press MenuLevelItemController.OnClick 0");
		// The first special throw comes after two throws.
		Throw();
		Throw();
		Next();
		Assert.True(Dir.gm.IsRageThrow(), "rage");
		Perform();
		Assert.True(Dir.rules.FinalScore > 0);
		// Each special is deactivated before the next one is activated, so the throw checks a
		// single kind.
		Dir.acco.DeactivateThrowerRage(id);
		Dir.acco.AddThrowerZen(id);
		Dir.acco.ActivateThrowerZen(id);
		Next();
		Assert.True(Dir.gm.IsZenThrow(), "zen");
		// A zen throw runs the game at a time scale of 0.8.
		Assert.Equal(0.8f, Time.timeScale, 3);
		Perform();
		Dir.acco.DeactivateThrowerZen(id);
		Dir.acco.AddThrowerBunny(id);
		Dir.acco.ActivateThrowerBunny(id);
		Next();
		Assert.True(Dir.gm.IsBunnyThrow(), "bunny");
		Perform();
		Assert.True(Dir.rules.FinalScore > 0);
	}
}
