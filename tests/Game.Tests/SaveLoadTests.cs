/*
 * Round-trips a player account through SaveLoad. The test builds a minimal set of inactive
 * components on the shared Dir registry: a thrower, equipment, a level and an IAP product. It
 * points persistentDataPath at a fresh temp folder, saves an account, clears it, loads it back and
 * compares the fields.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class SaveLoadTests
{
	static T Make<T>(string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		return go.AddComponent<T>();
	}

	// The saved player comes back equal, and its purchases still check out.
	[Fact]
	public void SavedPlayerLoadsBackEqual()
	{
		Engine.Reset();
		// A unique folder per run makes the first Load find nothing and return false.
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "saveload-" + System.Guid.NewGuid());
		// Cleared so managers left in Dir by an earlier test don't carry over.
		Dir.hsm = null;
		Dir.am = null;
		Dir.lev = null;
		Dir.gm = new GameObject("GameManager").AddComponent<GameManager>();
		Thrower thrower = Make<Thrower>("Thrower");
		thrower.throwerId = "T1";
		JavelinEquipment shoes = Make<JavelinEquipment>("Shoes");
		shoes.equipmentId = "shoes1";
		shoes.equipmentType = EquipmentType.Shoes;
		JavelinLevel level = Make<JavelinLevel>("HEL");
		level.levelId = "HEL";
		level.sceneName = "HEL";
		Dir.gm.availableThrowers = new List<Thrower> { thrower };
		Dir.gm.allEquipment = new List<JavelinEquipment> { shoes };
		Dir.gm.levels = new List<JavelinLevel> { level };
		Dir.iap = Make<IAPManager>("IAP");
		Dir.iap.productId1 = "coins1";
		Dir.iap.coins1 = 1000;
		Dir.save = new GameObject("SaveLoad").AddComponent<SaveLoad>();

		Assert.False(Dir.save.Load());
		OurPlayerAccount acco = new OurPlayerAccount();
		acco.PublicId = "p1";
		acco.PublicName = "Tester";
		acco.Coins = 345;
		acco.AddOwnedEquipment(shoes);
		acco.AddPurchase("coins1");
		acco.AddEffectiveCredential(new ElriNex.SecretKeyCredential("device-1", "secret"));
		Dir.acco = acco;
		Dir.save.SaveConf();
		// Load below reads the file only after the save has finished.
		Dir.save.WaitForSaveToFinish();
		// Cleared so the account that Load puts in Dir is a new object, which NotSame then checks.
		Dir.acco = null;

		Assert.True(Dir.save.Load());
		OurPlayerAccount loaded = Dir.acco;
		Assert.NotSame(acco, loaded);
		Assert.Equal("p1", loaded.PublicId);
		Assert.Equal("Tester", loaded.PublicName);
		Assert.Equal(345, loaded.SafeCoins);
		Assert.True(loaded.OwnedEquipment.ContainsKey("shoes1"));
		Assert.True(loaded.HasPurchases);
		Assert.Equal("device-1", loaded.effectiveCredentials[0].Id);
		Assert.False(loaded.Xiits);
	}
}
