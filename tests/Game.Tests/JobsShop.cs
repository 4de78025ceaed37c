using Example;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ShopJobs : JobTest
{
	[Fact]
	public void EquipmentIsBoughtWithCoinsAndActivated()
	{
		Start();
		ShowEquipment("shoes_speed");
		Run("press EquipmentInfoMenuController.Buy");
		// The first attempt, made before any coins are granted, leaves the shoes unowned.
		Assert.False(Dir.acco.OwnedEquipment.ContainsKey("shoes_speed"));
		Run("press EquipmentInfoMenuController.Back");
		Run("press EquipmentMenuController.Continue");
		Dir.acco.Coins = Dir.acco.SafeCoins + 600;
		Dir.mm.ShowStartMenu();
		Assert.True(Open(Dir.mm.startMenu));
		// The shoes last a week, counted by the server's clock.
		Assert.True(Until(() => Dir.gm.ServerTime != null));
		ShowEquipment("shoes_speed");
		Run("press EquipmentInfoMenuController.Buy");
		Assert.True(Dir.acco.OwnedEquipment.ContainsKey("shoes_speed"));
		Assert.Contains("shoes_speed", Dir.acco.EnabledEquipment);
		Assert.Equal(560, Dir.acco.Coins);
		Assert.True(Open(Dir.mm.equipmentMenu));
		System.DateTime validTo = Dir.acco.EquipmentValidTo(Dir.gm.GetEquipment("shoes_speed")).Value;
		// A week from the purchase, measured against the server clock; InRange is inclusive, so
		// six to seven days passes.
		Assert.InRange((validTo - Dir.gm.ServerTime.Value).TotalDays, 6, 7);
		// The list, opened a second time, holds one row for each item.
		Assert.Equal(Dir.gm.shopEquipment.Select(e => e.equipmentId), Dir.mm.equipmentMenu.rowsContainer.GetComponentsInChildren<MenuEquipmentRowController>().Select(r => r.Equipment.equipmentId));
		Object.FindObjectsOfType<MenuEquipmentRowController>().First(r => r.Equipment.equipmentId == "shoes_speed").OnClicked();
		Assert.True(Open(Dir.mm.equipmentInfoMenu));
		// Half a second of frames for the info menu to update ownedText with the time left,
		// formatted by FormatTimespanShort.
		Wait(0.5f);
		Assert.Contains("ownedText: " + Valrotec.OurTools.FormatTimespanShort(validTo - Dir.gm.ServerTime.Value), Commands.Show());
	}

	[Fact]
	public void ThrowersAreBoughtUpgradedAndGivenGoodies()
	{
		Start();
		// Enough coins for the thrower, both upgrades and both goodies below.
		Dir.acco.Coins = Dir.acco.SafeCoins + 100000;
		Dir.mm.ShowThrowerMenu("veteran");
		Assert.True(Open(Dir.mm.throwerMenu));
		Run("press ThrowerMenuController.BuyThrower");
		// Buying the thrower also makes it the active one.
		Assert.Equal("veteran", Dir.acco.ActiveThrowerId);
		Assert.True(Dir.acco.OwnsThrower("veteran"));
		int coins = Dir.acco.Coins;
		Dir.mm.ShowStrengthUpgradeMenu("veteran");
		Assert.True(Open(Dir.mm.throwerUpgradeMenu));
		Run("press ThrowerUpgradeMenuController.Upgrade");
		// One Upgrade press raises strength to 2 and costs coins.
		Assert.Equal(2, Dir.acco.ThrowerStrength(Dir.acco.ActiveThrower));
		Assert.True(Dir.acco.Coins < coins);
		Dir.mm.ShowSpeedUpgradeMenu("veteran");
		Assert.True(Open(Dir.mm.throwerUpgradeMenu));
		Run("press ThrowerUpgradeMenuController.Upgrade");
		Assert.Equal(2, Dir.acco.ThrowerSpeed(Dir.acco.ActiveThrower));
		Dir.mm.ShowThrowerRageMenu("veteran");
		Assert.True(Open(Dir.mm.throwerGoodieMenu));
		// A goodie is bought and then activated from the same menu; the same two presses follow
		// for zen.
		Run("press ThrowerGoodieMenuController.BuyGoodie", "press ThrowerGoodieMenuController.ActivateGoodie");
		Assert.True(Dir.acco.ThrowerRageActive(Dir.acco.ActiveThrower));
		Dir.mm.ShowThrowerZenMenu("veteran");
		Assert.True(Open(Dir.mm.throwerGoodieMenu));
		Run("press ThrowerGoodieMenuController.BuyGoodie", "press ThrowerGoodieMenuController.ActivateGoodie");
		Assert.True(Dir.acco.ThrowerZenActive(Dir.acco.ActiveThrower));

		// The rookie (the first row) can be switched on again and opens in Specs with its mode
		// button on, though the veteran was shown unowned.
		Run("press ThrowerMenuController.Continue", "press MenuThrowerRowController.OnClicked 0");
		Assert.True(Open(Dir.mm.throwerMenu));
		Assert.Contains("[activateButton] on", Commands.Show());
		Run("press ThrowerMenuController.ActivateThrower");
		Assert.Equal("rookie", Dir.acco.ActiveThrowerId);
		Assert.True(Open(Dir.mm.throwerMenu) && Dir.mm.throwerMenu.specsSection.activeSelf);
		Assert.Contains("[modeButton] on", Commands.Show());
		// The list, opened a second time, holds one row for each thrower.
		Run("press ThrowerMenuController.Continue");
		Assert.True(Open(Dir.mm.throwersMenu));
		Assert.Equal(Dir.gm.availableThrowers, Dir.mm.throwersMenu.rowsContainer.GetComponentsInChildren<MenuThrowerRowController>().Select(r => r.Thr));
	}

	[Fact]
	public void BuyingCoinsFailsAndNoCoinsAreAdded()
	{
		Start();
		int coins = Dir.acco.Coins;
		for (int pack = 1; pack <= 3; pack++)
		{
			Dir.mm.ShowBuyMenu(Dir.gm.GetEquipment("javelin_pro"), false);
			Assert.True(Open(Dir.mm.buyMenu));
			// Packs 1 to 3 show +1000, +5000 and +15000 coins at 0.99, 3.99 and 9.99.
			Assert.Contains("coins" + pack + ": +" + (pack == 1 ? 1000 : pack == 2 ? 5000 : 15000), Commands.Show());
			Assert.Contains("price" + pack + ": " + (pack == 1 ? "0.99" : pack == 2 ? "3.99" : "9.99"), Commands.Show());
			Run("press BuyMenuController.Buy" + pack);
			Assert.True(Open(Dir.mm.purchasedMenu), Log());
			// Pack 1 maps to productId1, pack 2 to productId2, pack 3 to productId3.
			string id = new[] { Dir.iap.productId1, Dir.iap.productId2, Dir.iap.productId3 }[pack - 1];
			Assert.True(Until(() => Dir.iap.failedPurchases.Exists(p => p.productId == id)), Log());
			Assert.True(Until(() => Dir.mm.purchasedMenu.failedSection.activeSelf && Commands.Show().Contains("headingText: " + TestStore.Catalog[id].localizedTitle)), Commands.Show());
			Assert.False(Dir.mm.purchasedMenu.succeededSection.activeSelf);
			Run("press PurchasedMenuController.Continue");
			// A second of frames so a coin change arriving late would show in the check below.
			Wait(1);
			Assert.Equal(coins, Dir.acco.Coins);
		}
		Assert.Empty(Dir.iap.succeededPurchases);
		// Back out to the start menu; Next then proves a throw can still begin after the failed
		// purchases.
		Run("press EquipmentInfoMenuController.Back", "press EquipmentMenuController.Continue", "press ShopRootMenuController.Cancel", "wait 1");
		Assert.True(Open(Dir.mm.startMenu), Log());
		Run("press MenuLevelItemController.OnClick 0");
		Next();
	}

	[Fact]
	public void IncentiveOfferForCoinsOrAnAd()
	{
		Start();
		Dir.acco.Coins = Dir.acco.SafeCoins + 1000;
		Run("press MenuLevelItemController.OnClick 0");
		JavelinEquipment drink = Dir.gm.GetEquipment("energy_drink");
		Dir.mm.ShowIncentiveEquipmentMenu(drink);
		Assert.True(Open(Dir.mm.incentiveEquipmentMenu));
		// The offer shows the drink's price in coins.
		Assert.Contains("coinsText: " + drink.costCoins, Commands.Show());
		Run("press IncentiveEquipmentMenuController.Buy");
		Assert.Equal(1000 - drink.costCoins, Dir.acco.Coins);
		Assert.True(Dir.acco.OwnedEquipment.ContainsKey("energy_drink"));
		int owned = Dir.acco.OwnedEquipment["energy_drink"].Count;
		Dir.mm.ShowIncentiveEquipmentMenu(drink);
		Assert.True(Open(Dir.mm.incentiveEquipmentMenu));
		// The ad grants one more drink and charges no coins; three seconds cover the ad.
		Run("press IncentiveEquipmentMenuController.WatchAd", "wait 3");
		Assert.Equal(1, Dir.adm.VideoShowCount);
		Assert.Equal(owned + 1, Dir.acco.OwnedEquipment["energy_drink"].Count);
		Assert.Equal(1000 - drink.costCoins, Dir.acco.Coins);
		// A later offer can be paid with an ad again.
		Dir.mm.ShowIncentiveEquipmentMenu(drink);
		Assert.True(Open(Dir.mm.incentiveEquipmentMenu));
		// After two seconds the video button is enabled again, so the next offer can also be paid
		// with an ad.
		Run("wait 2");
		Assert.Contains("[videoButton] on", Commands.Show());
	}

	[Fact]
	public void NewAchievementsAreClaimedForCoins()
	{
		Start();
		// A super skill distance of 150 on HEL earns at least one new achievement.
		Dir.acco.SetSuperSkillDistance(Dir.gm.GetLevel("HEL"), Dir.gm.Now, 150f, true);
		Assert.True(Dir.achm.HasNewAchievements);
		// The expected reward is the sum of rewardCoins over the new achievements.
		int reward = Dir.achm.NewAchievements.Sum(a => a.rewardCoins), coins = Dir.acco.Coins;
		Run("press StartMenuController.Achievements");
		Assert.True(Open(Dir.mm.achievementsMenu));
		// Closing the achievements menu with Escape claims the rewards.
		Run("key Escape");
		Assert.Equal(coins + reward, Dir.acco.Coins);
		Assert.False(Dir.achm.HasNewAchievements);
		// The claimed coins then reach the server.
		Assert.True(Until(() => !Dir.acco.HasChangesToServer()), Log());
	}

	[Fact]
	public void SuperSkillBreakdown()
	{
		Start();
		Run("press MenuLevelItemController.OnClick 0");
		// Opened after each of two throws, it shows one row a day.
		for (int i = 0; i < 2; i++)
		{
			Throw();
			Run("press ThrowResultMenuController.ShowSuperSkillInfo");
			Assert.True(Open(Dir.mm.superSkillInfoMenu));
			Wait(3);
			string shown = Commands.Show();
			// Both sides format with "F2" in the current culture, so the match holds whatever
			// decimal separator is in use.
			Assert.Contains("levelScores0: " + Dir.hsm.GetTodaysBestResult("HEL").ToString("F2"), shown);
			Assert.Contains(Dir.acco.SuperSkill.ToString("F2"), shown);
			// Two throws on the same day still give a single "Today" row.
			Assert.Single(Regex.Matches(shown, "dayName: Today"));
			Run("press SuperSkillInfoMenuController.Continue");
		}
	}

	[Fact]
	public void RatingPromptAndLinksOpenUrls()
	{
		Start();
		Run("press StartMenuController.Settings");
		Assert.True(Open(Dir.mm.settingsMenu));
		Run("press SettingsMenuController.GameInfo");
		Assert.True(Open(Dir.mm.gameInfoMenu));
		Run("press GameInfoMenuController.PrivacyPolicy", "press GameInfoMenuController.MoreGames");
		// Each link opens one URL.
		Assert.Equal(2, Application.openedUrls.Count);
		Run("press GameInfoMenuController.Continue");
		Assert.True(Open(Dir.mm.settingsMenu));
		Run("press SettingsMenuController.Continue");
		Assert.True(Open(Dir.mm.startMenu));
		Run("press MenuLevelItemController.OnClick 0");
		Throw();
		Dir.mm.ShowAskRatingMenu();
		Assert.True(Open(Dir.mm.askRatingMenu));
		Run("press AskRatingMenuController.OpenRating");
		// The rating prompt opens a third URL and marks the rating as asked.
		Assert.Equal(3, Application.openedUrls.Count);
		Assert.True(Dir.gm.RatingAsked);
	}

	[Fact]
	public void ShareWritesAScreenshot()
	{
		Start();
		Run("press MenuLevelItemController.OnClick 0");
		Throw();
		// Two seconds for the screenshot to be written before the checks.
		Run("press ThrowResultMenuController.Share", "wait 2");
		Assert.True(File.Exists(Path.Combine(options.DataDir, Dir.share.shareFilename)), Log());
		Assert.Contains(AndroidJavaObject.Calls, c => c.Contains(".LaunchShare(") && c.Contains(Path.Combine(options.DataDir, Dir.share.shareFilename)));
	}
}
