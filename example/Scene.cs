using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ElriNex;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// Where the game talks to and keeps its files: --backend URL (or BACKEND_URL), --appkey KEY
	/// (or BACKEND_APPKEY), --data DIR.
	/// </summary>
	public class Options
	{
		public string Backend = Environment.GetEnvironmentVariable("BACKEND_URL") ?? "http://127.0.0.1:8780/";
		public string AppKey = Environment.GetEnvironmentVariable("BACKEND_APPKEY") ?? "dev";
		public string DataDir = Path.Combine(Directory.GetCurrentDirectory(), "data");

		public static Options Parse(string[] args)
		{
			Options o = new Options();
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--backend") o.Backend = args[++i];
				else if (args[i] == "--appkey") o.AppKey = args[++i];
				else if (args[i] == "--data") o.DataDir = Path.GetFullPath(args[++i]);
			}
			if (!o.Backend.EndsWith("/"))
				o.Backend += "/";
			return o;
		}
	}

	/// <summary>
	/// What the game's scenes hold: the boot scene's GameManager with its prefabs and data lists,
	/// and one scene per level.
	/// </summary>
	public static class Scene
	{
		public static readonly string[] LevelIds = { "HEL", "LA", "RIO" };
		// Where the HUD's foot and throw buttons sit on the 1280×720 screen (pixels).
		public const float LeftFootX = 200, RightFootX = 450, ThrowButtonX = 1080, ButtonsY = 150;
		static readonly Assembly game = typeof(GameManager).Assembly;

		/// <summary>
		/// Resets the engine and builds the boot scene; GameManager.Start runs on the first frame.
		/// </summary>
		public static GameManager BuildClient(Options o)
		{
			Engine.Reset();
			Directory.CreateDirectory(o.DataDir);
			Application.persistentDataPath = o.DataDir;
			LayerMask.Register("Ground", 8);
			foreach (string id in LevelIds)
				Engine.RegisterScene(id, BuildLevel);

			GameObject root = new GameObject("GameManager");
			root.SetActive(false);
			GameManager gm = root.AddComponent<GameManager>();
			Fill(gm, 0);
			Web(gm.webAccountsPrefab, o, "accounts/");
			Web(gm.webObjectsPrefab, o, "objects/");
			Web(gm.webScoresPrefab, o, "scores/");
			gm.hudPrefab.gameObject.AddComponent<TouchScreenGestureReader>();
			AdjustControlsMenuController controls = gm.menuManagerPrefab.adjustControlsMenu;
			Place(LeftFootX, gm.hudPrefab.leftFootButton, controls.movableLeftFootButton);
			Place(RightFootX, gm.hudPrefab.rightFootButton, controls.movableRightFootButton);
			Place(ThrowButtonX, gm.hudPrefab.throwButton, controls.movableThrowButton);
			gm.menuManagerPrefab.adjustControlsMenu.gameObject.AddComponent<TouchScreenGestureReader>();
			// The buttons are dragged on the menu, the canvas that covers the screen.
			controls.canvasRT = (RectTransform)controls.transform;
			gm.menuManagerPrefab.startMenu.gameObject.AddComponent<AudioSource>();
			gm.menuManagerPrefab.startMenu.levelItems = new MenuLevelItemController[LevelIds.Length];
			for (int i = 0; i < LevelIds.Length; i++)
			{
				gm.menuManagerPrefab.startMenu.levelItems[i] = Child<MenuLevelItemController>(gm.menuManagerPrefab.startMenu, "level" + i);
				Fill(gm.menuManagerPrefab.startMenu.levelItems[i], 1);
			}
			Fill(Child<MenuNationalitySelection>(gm.menuManagerPrefab.nationalitySelectionMenu, "flags"), 1);
			LanguageRowController languageRow = gm.menuManagerPrefab.languageMenu.languageRowPrefab;
			languageRow.languageSelectors = new LanguageSelector[3];
			for (int i = 0; i < 3; i++)
			{
				languageRow.languageSelectors[i] = Child<LanguageSelector>(languageRow, "language" + i);
				Fill(languageRow.languageSelectors[i], 1);
			}
			LanguageMenuController languages = gm.menuManagerPrefab.languageMenu;
			languages.langFrench = "Français";
			languages.langSpanish = "Español";
			languages.langRussian = "Русский";
			languages.langPortuguese = "Português";
			// The name hint's text lies in the hint; the thrower menu's upgrade rows in its specs
			// section.
			PlayerProfileMenuController profile = gm.menuManagerPrefab.profileMenu;
			profile.nameHintText.transform.SetParent(profile.nameHint.transform, false);
			ThrowerMenuController throwerMenu = gm.menuManagerPrefab.throwerMenu;
			foreach (FieldInfo f in typeof(ThrowerMenuController).GetFields())
				if (Array.Exists(new[] { "strength", "speed", "rage", "zen", "bunny" }, f.Name.StartsWith) && !f.Name.EndsWith("PriceText"))
					((f.GetValue(throwerMenu) as GameObject)?.transform ?? ((Component)f.GetValue(throwerMenu)).transform).SetParent(throwerMenu.specsSection.transform, false);
			IAPManager iap = gm.iapManagerPrefab;
			iap.productId1 = "coins_small"; iap.coins1 = 1000;
			iap.productId2 = "coins_medium"; iap.coins2 = 5000;
			iap.productId3 = "coins_large"; iap.coins3 = 15000;
			// The store's own listing of the packs, which the billing stand-in answers with.
			UnityEngine.Purchasing.TestStore.Catalog["coins_small"] = new UnityEngine.Purchasing.ProductMetadata("0.99 €", "Pile of coins");
			UnityEngine.Purchasing.TestStore.Catalog["coins_medium"] = new UnityEngine.Purchasing.ProductMetadata("3.99 €", "Sack of coins");
			UnityEngine.Purchasing.TestStore.Catalog["coins_large"] = new UnityEngine.Purchasing.ProductMetadata("9.99 €", "Chest of coins");
			Data(gm);
			// The network prefabs registered with the scene's NetworkManager: the player, and what the server spawns.
			gm.networkManagerPrefab.playerPrefab = Engine.Prefab("Player");
			gm.networkManagerPrefab.playerPrefab.AddComponent<JavelinNetworkPlayer>();
			gm.networkManagerPrefab.spawnPrefabs = new List<GameObject> { gm.serverControllerPrefab.competitionPrefab.gameObject, gm.serverControllerPrefab.roomPrefab.gameObject };
			OnlineGameFinishedMenuController finished = gm.menuManagerPrefab.onlineGameFinishedMenu;
			finished.podiumVisus = new UnityEngine.UI.Image[3];
			finished.podiumTexts = new TMPro.TextMeshProUGUI[3];
			for (int i = 0; i < 3; i++)
			{
				finished.podiumVisus[i] = Child<UnityEngine.UI.Image>(finished, "podium" + i);
				finished.podiumTexts[i] = Child<TMPro.TextMeshProUGUI>(finished, "podiumText" + i);
			}
			root.SetActive(true);
			return gm;
		}

		/// <summary>
		/// Builds the boot scene and runs its first frame (GameManager.Start), then wires the input
		/// fields' end of edit to their menus, as the scene's event wiring does.
		/// </summary>
		public static GameManager StartClient(Options o)
		{
			GameManager gm = BuildClient(o);
			Engine.Step(0.02f);
			Dir.mm.profileMenu.nameInputField.onEndEdit.AddListener(s => Dir.mm.profileMenu.OnNameEditDone());
			Dir.mm.onlineGameFinishedMenu.chatInputField.onEndEdit.AddListener(s => Dir.mm.onlineGameFinishedMenu.OnChatInputDone());
			Dir.hud.chatInputField.onEndEdit.AddListener(s => Dir.hud.OnChatInputDone());
			return gm;
		}

		// Anchors the buttons' areas at a screen point (the HUD puts them back there unless moved).
		static void Place(float x, params UnityEngine.UI.Button[] buttons)
		{
			foreach (UnityEngine.UI.Button b in buttons)
			{
				RectTransform area = (RectTransform)b.transform.parent;
				area.anchorMin = area.anchorMax = new Vector2(x / Screen.width, ButtonsY / Screen.height);
			}
		}

		static void Web(WebApi api, Options o, string path)
		{
			api.serverEndPoint = o.Backend + path;
			api.appKey = o.AppKey;
			api.appId = "javelin";
		}

		// The catalogue a scene would hold: levels, equipment, throwers, achievements.
		static void Data(GameManager gm)
		{
			gm.levels = new List<JavelinLevel>();
			foreach (string id in LevelIds)
			{
				JavelinLevel lev = Prefab<JavelinLevel>("Level" + id);
				lev.levelId = id;
				lev.sceneName = id;
				lev.throwLineX = ThrowLineX;
				lev.movingCloudPrefabs = new[] { Prefab<MovingCloudController>("Cloud") };
				lev.movingCloudPrefabs[0].gameObject.AddComponent<SpriteRenderer>();
				gm.levels.Add(lev);
			}

			JavelinController javelin = Javelin("Javelin");
			JavelinController proJavelin = Javelin("ProJavelin");
			proJavelin.throwSpeedFactor = 0.03f;

			JavelinEquipment basic = Equipment("javelin_basic", "Basic Javelin", EquipmentType.Javelin, 0);
			basic.javelinPrefab = javelin;
			JavelinEquipment pro = Equipment("javelin_pro", "Pro Javelin", EquipmentType.Javelin, 50);
			pro.javelinPrefab = proJavelin;
			JavelinEquipment shoes = Equipment("shoes_speed", "Speed Shoes", EquipmentType.Shoes, 40);
			shoes.runForceAdd = 0.1f;
			shoes.lastsDays = 7;
			shoes.shoeColor = Color.red;
			JavelinEquipment drink = Equipment("energy_drink", "Energy Drink", EquipmentType.Consumable, 15);
			drink.maxConcurrentActive = 3;
			drink.lastsSeconds = 600;
			drink.throwForceAdd = 0.05f;
			JavelinEquipment boost = Equipment("skill_boost", "Skill Boost", EquipmentType.Consumable, 20);
			boost.immediateSuperSkillAdd = 100;
			gm.allEquipment = new List<JavelinEquipment> { basic, pro, shoes, drink, boost };
			gm.shopEquipment = new List<JavelinEquipment> { basic, pro, shoes, drink, boost };
			// A grandstand per level for a week: its spectators add to the coins of a throw, and
			// offline competitions are offered there.
			foreach (string id in LevelIds)
			{
				JavelinEquipment stand = Equipment("grandstand_" + id, "Grandstand " + id, EquipmentType.Consumable, 25);
				stand.grandStandAccessLevelId = id;
				stand.lastsDays = 7;
				gm.allEquipment.Add(stand);
				gm.shopEquipment.Add(stand);
			}
			gm.incentiveEquipment = new List<JavelinEquipment> { drink };
			gm.startEquipment = new List<JavelinEquipment> { basic };

			gm.availableThrowers = new List<Thrower> { Thrower("rookie", 40), Thrower("veteran", 60) };

			AchievementsManager achm = gm.achievementsManagerPrefab;
			achm.allAchievements = new List<Achievement>();
			foreach (int target in new[] { 100, 1000, 5000 })
			{
				SuperSkillAchievement a = Child<SuperSkillAchievement>(achm, "ss" + target);
				a.achievementId = "ss" + target;
				a.superSkillTarget = target;
				a.rewardCoins = target / 5;
				achm.allAchievements.Add(a);
			}
			LeagueDailyAchievement daily = Child<LeagueDailyAchievement>(achm, "daily200");
			daily.achievementId = "daily200";
			daily.scoreTarget = 200;
			daily.rewardCoins = 100;
			LeagueWeeklyAchievement weekly = Child<LeagueWeeklyAchievement>(achm, "weekly1000");
			weekly.achievementId = "weekly1000";
			weekly.scoreTarget = 1000;
			weekly.rewardCoins = 300;
			achm.allAchievements.Add(daily);
			achm.allAchievements.Add(weekly);

			HighscoresManager hsm = gm.highscoresManagerPrefab;
			hsm.proLeagueGroups = new[] { "A", "B", "C" };
			hsm.proLeagueSubs = new[] { "1", "2", "3" };
			hsm.newLeagueGroups = new[] { "A", "B", "C" };
			hsm.newLeagueSubs = new[] { "1", "2", "3" };
		}

		static JavelinEquipment Equipment(string id, string key, EquipmentType type, int cost)
		{
			JavelinEquipment e = Prefab<JavelinEquipment>(id);
			e.equipmentId = id;
			e.translationKey = key;
			e.equipmentType = type;
			e.costCoins = cost;
			return e;
		}

		static JavelinController Javelin(string name)
		{
			GameObject g = Engine.Prefab(name);
			g.AddComponent<Rigidbody2D>().isKinematic = true;
			g.AddComponent<AudioSource>();
			JavelinController j = g.AddComponent<JavelinController>();
			Fill(j, 0);
			j.tip.localPosition = new Vector3(1.3f, 0, 0);
			j.tail.localPosition = new Vector3(-1.3f, 0, 0);
			j.tailParticleSystem.AddComponent<ParticleSystem>();
			j.tailParticleSystem.SetActive(false);
			j.problemParticleSystem.AddComponent<ParticleSystem>();
			Animator wobble = Child<Animator>(j, "wobble");
			wobble.gameObject.SetActive(false);
			j.wobblingVisualizations = new[] { wobble };
			j.wobblingVisualizationDragLimits = new[] { 0.05f };
			return j;
		}

		static Thrower Thrower(string id, int cost)
		{
			GameObject g = Engine.Prefab(id);
			Rigidbody2D body = g.AddComponent<Rigidbody2D>();
			body.freezeRotation = true;
			g.AddComponent<AudioSource>();
			BoxCollider2D box = g.AddComponent<BoxCollider2D>();
			box.size = new Vector2(0.5f, 1.8f);
			box.offset = new Vector2(0, 0.9f);
			Thrower t = g.AddComponent<Thrower>();
			t.throwerId = id;
			t.costCoins = cost;
			Child<Transform>(t, "groundCheck").localPosition = new Vector3(0, -0.1f, 0);
			Fill(t, 0);
			t.runAnimator.gameObject.AddComponent<SpriteRenderer>();
			t.shoesRunAnimator.gameObject.AddComponent<SpriteRenderer>();
			t.aimShoesVisualization.AddComponent<SpriteRenderer>();
			t.throwShoesVisualization.AddComponent<SpriteRenderer>();
			t.javelinAttachPointRunning.transform.localPosition = new Vector3(0, 1.4f, 0);
			t.javelinAttachPointAiming.transform.localPosition = new Vector3(-0.3f, 1.5f, 0);
			return t;
		}

		// ---- the level scene ----
		public const float RunStartX = 0f, ThrowStartX = 22f, ThrowLineX = 26f;

		/// <summary>
		/// One level's scene: the track lines JavelinLevel finds by name, the ground, the grand
		/// stand, the coach and the main camera.
		/// </summary>
		static void BuildLevel()
		{
			List<GameObject> made = new List<GameObject>();
			GameObject level = Make("Level", made);
			Line(level, "RunStartLine", RunStartX);
			Line(level, "ThrowStartLine", ThrowStartX);
			Line(level, "ThrowLine", ThrowLineX);
			Line(level, "TrackGraphic", 0).AddComponent<SpriteRenderer>();
			GameObject ground = Line(level, "Ground", 0);
			ground.layer = LayerMask.NameToLayer("Ground");
			BoxCollider2D box = ground.AddComponent<BoxCollider2D>();
			box.size = new Vector2(1000, 10);
			box.offset = new Vector2(400, -5);

			GameObject cam = Make("Main Camera", made);
			cam.tag = "MainCamera";
			cam.transform.position = new Vector3(0, 3, -10);
			cam.AddComponent<Camera>();
			cam.AddComponent<FastBloom>();
			cam.AddComponent<Vignetting>();
			CameraFollow cf = cam.AddComponent<CameraFollow>();
			cf.minXAndY = new Vector2(-20, 3);
			cf.maxXAndY = new Vector2(400, 60);

			GameObject standObject = Make("GrandStand", made);
			standObject.AddComponent<AudioSource>();
			GrandStandController stand = standObject.AddComponent<GrandStandController>();
			stand.minSpectators = 50;
			stand.maxSpectators = 800;
			GameObject spectator = Engine.Prefab("Spectator");
			spectator.AddComponent<Animator>();
			spectator.AddComponent<SpriteRenderer>();
			stand.spectatorPrefabs = new[] { spectator };
			stand.rowStarts = new[] { Line(stand.gameObject, "RowStart", -10).transform };
			stand.rowEnds = new[] { Line(stand.gameObject, "RowEnd", 40).transform };
			Fill(stand, 0);

			CoachController coach = Make("Coach", made).AddComponent<CoachController>();
			Fill(coach, 0);
			// A hint sign half a metre wide.
			coach.positionHintPrefab.gameObject.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(50, 50), new Rect(0, 0, 50, 50), new Vector2(0.5f, 0.5f));
			foreach (GameObject g in made)
				g.SetActive(true);
		}

		static GameObject Make(string name, List<GameObject> made)
		{
			GameObject g = new GameObject(name);
			g.SetActive(false);
			made.Add(g);
			return g;
		}

		static GameObject Line(GameObject parent, string name, float x)
		{
			GameObject g = new GameObject(name);
			g.transform.SetParent(parent.transform, false);
			g.transform.localPosition = new Vector3(x, 0, 0);
			return g;
		}

		// ---- filling prefabs as the Inspector does ----

		/// <summary>
		/// A prefab asset (not live) holding a T, its unset object fields filled.
		/// </summary>
		public static T Prefab<T>(string name) where T : Component
		{
			T c = (T)Add(PrefabObject(name), typeof(T));
			Fill(c, 0);
			return c;
		}

		// A prefab asset's root, laid out as UI (a RectTransform) in case it is a menu row.
		static GameObject PrefabObject(string name)
		{
			GameObject g = Engine.Prefab(name);
			g.AddComponent<RectTransform>();
			return g;
		}

		static T Child<T>(Component parent, string name) where T : Component
		{
			GameObject g = new GameObject(name, typeof(RectTransform));
			g.transform.SetParent(parent.transform, false);
			return (T)Add(g, typeof(T));
		}

		static Component Add(GameObject g, Type t)
		{
			if (typeof(Transform).IsAssignableFrom(t))
				return g.transform;
			return g.GetComponent(t) ?? g.AddComponent(t);
		}

		/// <summary>
		/// Sets each unset public or [SerializeField] field of an engine object type: a field named
		/// *Prefab gets a prefab of its own, a raycaster goes on the object itself (over all its
		/// graphics), any other a new child object (a button inside an area it is pressed by).
		/// Unset arrays and lists become empty, as Unity loads them (arrays of assets get a blank
		/// one, of the engine's components a few children). Fills the game's components it makes
		/// in turn; menus cover the screen and start closed.
		/// </summary>
		public static void Fill(Component c, int depth)
		{
			for (Type t = c.GetType(); t.Assembly == game; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Type ft = f.FieldType;
					if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsDefined(typeof(HideInInspector), false))
						continue;
					if (ft.IsArray && f.GetValue(c) == null)
						f.SetValue(c, Blanks(c, f));
					if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && f.GetValue(c) == null)
						f.SetValue(c, Activator.CreateInstance(ft));
					if (!(ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft)) || ft.IsAbstract || ft == typeof(MonoBehaviour)
						|| (f.GetValue(c) as UnityEngine.Object) != null || depth > 4)
						continue;
					GameObject g;
					if (f.Name.EndsWith("Prefab", StringComparison.OrdinalIgnoreCase))
						g = PrefabObject(f.Name);
					else if (ft == typeof(UnityEngine.UI.GraphicRaycaster))
						g = c.gameObject;
					else if (typeof(UnityEngine.UI.Button).IsAssignableFrom(ft))
						g = Child<Transform>(Child<UnityEngine.UI.Image>(c, f.Name + "Area"), f.Name).gameObject;
					else
						g = Child<Transform>(c, f.Name).gameObject;
					if (ft == typeof(GameObject))
					{
						f.SetValue(c, g);
						continue;
					}
					Component made = Add(g, ft);
					f.SetValue(c, made);
					if (ft.Assembly == game)
						Fill(made, depth + 1);
					if (made is WindowController && g.transform.parent != null)
					{
						RectTransform screen = (RectTransform)g.transform;
						screen.anchorMin = Vector2.zero;
						screen.anchorMax = Vector2.one;
						screen.sizeDelta = Vector2.zero;
						g.SetActive(false);
					}
				}
			// A text XText lies in the section XSection, and XButtonText in the button XButton,
			// which the game switches off with it.
			foreach (FieldInfo f in c.GetType().GetFields())
				if (f.Name.EndsWith("Text") && f.GetValue(c) is Component text)
				{
					string x = f.Name.Substring(0, f.Name.Length - 4);
					object h = c.GetType().GetField(x.EndsWith("Button") ? x : x + "Section")?.GetValue(c);
					Transform into = (h as GameObject)?.transform ?? (h as Component)?.transform;
					if (into != null && text.transform.parent == c.transform)
						text.transform.SetParent(into, false);
				}
		}

		// An unset array: assets get one blank, the engine's components one child each for up to
		// a week's days, anything else none.
		static Array Blanks(Component c, FieldInfo f)
		{
			Type e = f.FieldType.GetElementType();
			bool part = typeof(Component).IsAssignableFrom(e) && !e.IsAbstract && e.Assembly != game && !f.Name.EndsWith("Prefabs");
			bool asset = typeof(UnityEngine.Object).IsAssignableFrom(e) && !typeof(Component).IsAssignableFrom(e) && e != typeof(GameObject) && !e.IsAbstract;
			Array a = Array.CreateInstance(e, part ? 7 : asset ? 1 : 0);
			for (int i = 0; i < a.Length; i++)
				a.SetValue(asset ? Activator.CreateInstance(e, true) : Add(Child<Transform>(c, f.Name + i).gameObject, e), i);
			return a;
		}
	}
}
