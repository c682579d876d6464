using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Prime31;
using UnityEngine;
using Velnotia.Notifications;
using Xunit;

// The shop's, ads', settings' and notifications' jobs as the player does them, against the server stand-in.
[Collection("Engine")]
public class ShopJobTests
{
	// Opens the construction menu as the HUD does and taps the category's tab; the prefab's tabs and
	// item card are made as the menu reads them.
	static BuildingMenu OpenShop(eBuildingShopCategory category)
	{
		BuildingMenu menu = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.CONSTRUCTION_MENU).GetComponent<BuildingMenu>();
		Host.RegisterPrefab("GUI/ShopCard", card =>
		{
			ShopItem item = card.AddComponent<ShopItem>();
			item._buildButton = NGUITools.AddChild(card);
			item._price = NGUITools.AddChild(card).AddComponent<UILabel>();
			item._constructionTimeLabel = NGUITools.AddChild(card).AddComponent<UILabel>();
		});
		menu._shopItemPrefab = (GameObject)Resources.Load("GUI/ShopCard");
		menu._attack = Tab(menu, eBuildingShopCategory.ATTACK);
		menu._defense = Tab(menu, eBuildingShopCategory.DEFENSE);
		menu._production = Tab(menu, eBuildingShopCategory.PRODUCTION);
		menu._currency = Tab(menu, eBuildingShopCategory.CURRENCY);
		menu._immunity = Tab(menu, eBuildingShopCategory.IMMUNITY);
		menu._skulls = Tab(menu, eBuildingShopCategory.SKULLS);
		Host.Step();
		UICamera.Click(Array.Find(menu.GetComponentsInChildren<BuildMenuCategory>(true), t => t._category == category).gameObject);
		EngineCollection.StepUntil(() => menu._currentCategory == category);
		return menu;
	}

	static BuildMenuCategory Tab(BuildingMenu menu, eBuildingShopCategory category)
	{
		BuildMenuCategory tab = NGUITools.AddChild(menu.gameObject).AddComponent<BuildMenuCategory>();
		tab._lock = NGUITools.AddChild(tab.gameObject);
		tab._parentPanel = menu;
		tab._category = category;
		return tab;
	}

	// Taps the buy button of the item's card.
	static void Buy(BuildingMenu menu, string productId)
	{
		UICamera.Click(Array.Find(menu._blacketMarketListPanel.GetComponentsInChildren<ShopItem>(true), i => i.productId == productId)._buildButton);
	}

	static OkDialog Dialog()
	{
		return UnityEngine.Object.FindObjectOfType<OkDialog>();
	}

	// The calls the server stand-in handles from now on.
	static List<string> Calls(GameSession s)
	{
		List<string> calls = new List<string>();
		s.Server.Log = line => { lock (calls) calls.Add(line); };
		return calls;
	}

	// Runs a session whose player uses the game's own billing store (its bundle id).
	static void WithStore(Action<GameSession> run)
	{
		Environment.SetEnvironmentVariable("UNITY_BUNDLE_ID", "com.lk.jalrotia");
		try
		{
			using (GameSession s = new GameSession(veteran: true))
			{
				EngineCollection.StepUntil(() => PurchaseManager.initialized);
				Assert.True(PurchaseManager.initialized);
				run(s);
			}
		}
		finally
		{
			Environment.SetEnvironmentVariable("UNITY_BUNDLE_ID", null);
			GoogleIAB.testPurchaseAnswer = null;
		}
	}

	[Fact]
	public void ShieldBoughtWithSkullsInTheShopIsKeptAfterRestart()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			int skulls = GameManager.Instance.Skulls;
			BuildingMenu menu = OpenShop(eBuildingShopCategory.IMMUNITY);

			Buy(menu, "shield_1");
			s.Settle();

			Assert.Equal(skulls - 10, GameManager.Instance.Skulls);
			DateTime end = GameManager.Instance.ShieldEnd;
			Assert.InRange(end - NetworkManager.Now, TimeSpan.FromHours(23), TimeSpan.FromHours(25));
			s.Restart();
			Assert.Equal(skulls - 10, GameManager.Instance.Skulls);
			Assert.Equal(end, GameManager.Instance.ShieldEnd, TimeSpan.FromSeconds(1));
		}
	}

	[Fact]
	public void ShieldsCostingMoreSkullsThanThePlayerHasOrOnCooldownAreRefused()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			BuildingMenu menu = OpenShop(eBuildingShopCategory.IMMUNITY);
			Buy(menu, "shield_7");
			s.Settle();
			int skulls = GameManager.Instance.Skulls;
			DateTime end = GameManager.Instance.ShieldEnd;
			List<string> calls = Calls(s);

			// A shield just bought is on cooldown: its card hides the buy button.
			Buy(menu, "shield_7");
			s.Settle();
			Assert.Equal(skulls, GameManager.Instance.Skulls);

			// With the skulls spent elsewhere, the next shield asks the player to buy skulls instead.
			GameManager.Instance.Skulls = 5;
			Buy(menu, "shield_1");
			s.Settle();

			Assert.True(GUIManager.Instance.NotEnoughDialogOpen);
			Assert.Equal(5, GameManager.Instance.Skulls);
			Assert.Equal(end, GameManager.Instance.ShieldEnd);
			Assert.DoesNotContain(calls.ToArray(), c => c.Contains("/activate_shield"));
		}
	}

	[Fact]
	public void SkullPackForMoneyIsNotPaidSoNothingIsGranted()
	{
		WithStore(s =>
		{
			int skulls = GameManager.Instance.Skulls;
			List<string> calls = Calls(s);
			BuildingMenu menu = OpenShop(eBuildingShopCategory.SKULLS);

			Buy(menu, "com.lk.jalrotia.20000");
			EngineCollection.StepUntil(() => Dialog() != null);

			Assert.Equal("PURCHASE_FAILED_TITLE", Dialog().titleTextLabel.text);
			Assert.Equal(skulls, GameManager.Instance.Skulls);
			Assert.DoesNotContain(calls.ToArray(), c => c.Contains("/receipts"));
			// The player's OK ends the purchase, so another may start.
			Dialog().OkClicked();
			Assert.False(PurchaseManager.purchaseInProgress);
		});
	}

	[Fact]
	public void PaidSkullPackIsStillRefusedByTheServersReceiptCheck()
	{
		WithStore(s =>
		{
			int skulls = GameManager.Instance.Skulls;
			List<string> calls = Calls(s);
			GoogleIAB.testPurchaseAnswer = (sku, payload) => new GooglePurchase { productId = sku, orderId = "order-1", purchaseToken = "token-1", originalJson = "{}", developerPayload = payload };
			BuildingMenu menu = OpenShop(eBuildingShopCategory.SKULLS);

			Buy(menu, "com.lk.jalrotia.20000");
			EngineCollection.StepUntil(() => Dialog() != null);

			Assert.Equal("#NG3001", Dialog().textLabel.text);
			Assert.Contains(calls.ToArray(), c => c.StartsWith("POST /receipts/") && c.Contains("\"valid\":false"));
			Assert.Equal(skulls, GameManager.Instance.Skulls);
			s.Restart();
			Assert.Equal(skulls, GameManager.Instance.Skulls);
		});
	}

	// Sets what the server's operators ship: game parameters and offers.
	static void Ship(GameSession s, string section, JToken values)
	{
		JObject parameters = (JObject)typeof(GameServer.Server).GetField("parameters", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(s.Server);
		lock (parameters)
		{
			if (parameters[section] is JArray list)
				list.Add(values);
			else
				((JObject)parameters[section]).Merge(values);
		}
	}

	[Fact]
	public void OfferBoughtWithSkullsGivesItsRewardsOnceAndTheyAreKeptAfterRestart()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Ship(s, "offers", JObject.Parse("{ '_id': 'offer-1', 'localization': 'OFFER_STARTER', 'type': 'UNIQUE', 'currency': 'SKULLS', 'price': 50,"
				+ " 'rewards': [ { 'type': 'SKULLS', 'amount': 100 }, { 'type': 'BUILDING_UPGRADE', 'building': 'DISTILLERY' } ] }"));
			s.Restart();
			s.Settle();
			// The HUD's offer button shows while there are offers; it opens the offers window.
			Assert.True(OffersManager.Instance.HasOffers());
			Assert.NotNull(GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.OFFER));
			OffersManager.Offer offer = Assert.Single(OffersManager.Instance.Offers);
			OfferItem item = new GameObject("OfferItem").AddComponent<OfferItem>();
			item.Label = NGUITools.AddChild(item.gameObject).AddComponent<UILabel>();
			item.Init(offer.Rewards[0]);
			Assert.Equal(Language.Get("OFFER_REWARD_SKULLS", "Text").Replace("{X}", "100"), item.Label.text);
			int skulls = GameManager.Instance.Skulls;

			// The panel's buy button, for an offer priced in an in-game currency.
			OffersManager.onOfferPurchasedWithSoftCurrency(offer);
			s.Settle();

			Assert.Equal(skulls + 100, GameManager.Instance.Skulls);
			Assert.True(OffersManager.Instance.HasBuildingUpgradeToken(eBuildingType.DISTILLERY));
			Assert.Empty(OffersManager.Instance.Offers);
			s.Restart();
			s.Settle();
			Assert.Equal(skulls + 100, GameManager.Instance.Skulls);
			Assert.True(OffersManager.Instance.HasBuildingUpgradeToken(eBuildingType.DISTILLERY));
			Assert.Empty(OffersManager.Instance.Offers);
		}
	}

	[Fact]
	public void EventBoostBoughtInTheSpecialShopWithEventCurrencyIsKeptAfterRestart()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Ship(s, "game_parameters", new JObject
			{
				["SPECIAL_EVENT_RUNNING_ALTERNATE"] = true,
				["SPECIAL_EVENT_TYPE_ALTERNATE"] = "EASTER",
				["SPECIAL_EVENT_NEXT_START_DATE_ALTERNATE"] = DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
				["SPECIAL_EVENT_NEXT_END_DATE_ALTERNATE"] = DateTime.UtcNow.AddDays(1).ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
				["EASTER_BOOST_DURATION"] = 24,
			});
			s.Restart();
			s.Settle();
			GameManager.Instance.SpecialCurrency = 30;

			Assert.True(GameManager.Instance.isEventRunning);
			// The event shop's button (its radial menu's) opens the shop window, whose store tab lists the event's offers.
			SpecialShopWindow window = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.SPECIAL_SHOP).GetComponent<SpecialShopWindow>();
			Assert.Equal("30", window.currencyAmountLabel.text);
			SpecialStoreTab tab = NGUITools.AddChild(window.gameObject).AddComponent<SpecialStoreTab>();
			tab._buildingScrollPanel = NGUITools.AddChild(tab.gameObject).AddComponent<UIDraggablePanel>();
			tab._buildingGrid = NGUITools.AddChild(tab.gameObject).AddComponent<UIGrid>();
			tab._shopItemPrefab = (GameObject)Resources.Load("ShopItem");
			Host.Step();
			ShopItem boost = Assert.Single(tab.GetComponentsInChildren<ShopItem>());
			Assert.Equal("easter_gold_boost", boost.productId);

			UICamera.Click(boost._buildButton);
			s.Settle();

			Assert.Equal(10, GameManager.Instance.SpecialCurrency);
			Assert.Equal("10", window.currencyAmountLabel.text);
			DateTime end = GameManager.Instance.SpecialGoldBuffEndTime;
			Assert.InRange(end - NetworkManager.Now, TimeSpan.FromHours(23), TimeSpan.FromHours(25));
			// Not enough event currency left for another.
			UICamera.Click(boost._buildButton);
			Assert.Equal(10, GameManager.Instance.SpecialCurrency);
			// The player leaves the app (it saves going to the background) and comes back.
			Host.Pause(true);
			s.Settle();
			s.Restart();
			s.Settle();
			Assert.Equal(10, GameManager.Instance.SpecialCurrency);
			Assert.Equal(end, GameManager.Instance.SpecialGoldBuffEndTime, TimeSpan.FromSeconds(1));
		}
	}

	[Fact]
	public void WatchingAnAdWhenNoneIsAvailableGivesNoRewardAndSaysSo()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			int skulls = GameManager.Instance.Skulls;
			WatchAdButton2 button = new GameObject("WatchAd").AddComponent<WatchAdButton2>();
			button._reward = AdController.RewardType.PEARLS;
			button.background = NGUITools.AddChild(button.gameObject).AddComponent<UISprite>();
			Host.Step();

			UICamera.Click(button.gameObject);
			Host.Step();

			Assert.Equal("NO_AD_AVAILABLE_TITLE", Dialog().titleTextLabel.text);
			Assert.Equal(0.25f, button.background.alpha);
			Assert.Equal(skulls, GameManager.Instance.Skulls);
		}
	}

	[Fact]
	public void MusicTurnedOffInSettingsStaysOffAfterRestart()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			SettingsScreen settings = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.SETTINGS).GetComponent<SettingsScreen>();
			Host.Step();
			try
			{
				UICamera.Click(settings.musicButton);

				Assert.Equal(0f, PlayerPrefs.GetFloat("music_volume", 1f));
				s.Restart();
				Assert.Equal(0f, MusicManager.sharedInstance.GetComponent<AudioSource>().volume);
			}
			finally
			{
				PlayerPrefs.DeleteKey("music_volume");
			}
		}
	}

	// Opens the settings window; its graphics and language pop-ups sit where the window looks for them.
	static SettingsScreen OpenSettings()
	{
		SettingsScreen settings = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.SETTINGS).GetComponent<SettingsScreen>();
		GameObject popups = NGUITools.AddChild(NGUITools.AddChild(NGUITools.AddChild(settings.gameObject)));
		popups.transform.parent.parent.name = "Settings_Group";
		popups.transform.parent.name = "Window";
		popups.name = "Panel";
		GameObject graphics = NGUITools.AddChild(popups);
		graphics.name = "Graphics";
		graphics.SetActive(false);
		GraphicsSettingsPanel panel = graphics.AddComponent<GraphicsSettingsPanel>();
		panel.applyButton = NGUITools.AddChild(graphics).AddComponent<GraphicsApplyButton>();
		panel.decreaseQualityButton = NGUITools.AddChild(graphics).AddComponent<UISprite>();
		panel.dynamicShadowsButton = NGUITools.AddChild(graphics).AddComponent<ShadowsButton>();
		panel.powerConsumptionButton = NGUITools.AddChild(graphics).AddComponent<PowerConsumptionButton>();
		GameObject languages = NGUITools.AddChild(popups);
		languages.name = "Languages";
		languages.SetActive(false);
		languages.AddComponent<LanguagePanel>();
		Host.Step();
		return settings;
	}

	[Fact]
	public void GraphicsAndLanguageChosenInSettingsAreKeptAfterRestart()
	{
		string[] keys = { "QualityLevel", "TargetFrameRate", "DeviceSize", "DynamicShadows", "ShaderQuality" };
		int[] before = keys.Select(k => PlayerPrefs.GetInt(k)).ToArray();
		try
		{
			using (GameSession s = new GameSession(veteran: true))
			{
				int quality = QualitySettings.GetQualityLevel();
				bool shadows = QualitySetter.Instance.DynamicShadows;
				bool powerSaving = Application.targetFrameRate == 30;
				SettingsScreen settings = OpenSettings();

				// The language pop-up lists the languages; the player picks one.
				PlayerPrefs.DeleteKey("language");
				UICamera.Click(settings.languageMenuButton);
				LanguagePanel languages = settings.languagePanel;
				UICamera.Click(languages.transform.Find("ENGLISH").gameObject);
				Assert.False(languages.gameObject.activeSelf);
				s.Settle();

				UICamera.Click(settings.graphicsButton);
				Host.Step();
				GraphicsSettingsPanel graphics = settings.graphicsPanel;
				// One step lower quality, shadows and power saving switched; nothing changes until Apply.
				UICamera.Click(graphics.decreaseQualityButton.gameObject);
				UICamera.Click(graphics.dynamicShadowsButton.gameObject);
				UICamera.Click(graphics.powerConsumptionButton.gameObject);
				Assert.Equal(quality, QualitySettings.GetQualityLevel());
				Host.Step();
				UICamera.Click(graphics.applyButton.gameObject);
				// Applying restarts the game.
				Assert.True(GameManager.ApplicationIsRestarting);
				EngineCollection.StepUntil(() => !GameManager.ApplicationIsRestarting);

				s.Restart();
				Assert.Equal(quality - 1, QualitySettings.GetQualityLevel());
				Assert.Equal(!shadows, QualitySetter.Instance.DynamicShadows);
				Assert.Equal(!powerSaving, Application.targetFrameRate == 30);
				Assert.True(LocalizationSettings.IsLanguageSelected());
				Assert.Equal("EN", GameManager.Instance.PlayerLanguage);
				Assert.Equal(LanguageCode.ENGLISH, Language.CurrentLanguage());
			}
		}
		finally
		{
			for (int i = 0; i < keys.Length; i++)
				PlayerPrefs.SetInt(keys[i], before[i]);
		}
	}

	[Fact]
	public void PausingSchedulesTheRemindersTheGameStateImplies()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			BuildingMenu menu = OpenShop(eBuildingShopCategory.IMMUNITY);
			Buy(menu, "shield_1");
			s.Settle();

			Host.Pause(true);

			List<Notification> scheduled = AndroidNotifications.scheduled;
			Assert.Equal(new[] { TimeSpan.FromDays(1), TimeSpan.FromDays(1.5) },
				scheduled.Where(n => n.body.StartsWith("NOTIFICATION_COME_BACK")).Select(n => n.delay));
			Notification shield = Assert.Single(scheduled, n => n.body.Contains("IMMUNITY"));
			Assert.InRange(shield.delay, TimeSpan.FromHours(23), TimeSpan.FromHours(24));

			// Back in the game, the reminders are called off.
			Host.Pause(false);
			Assert.Empty(AndroidNotifications.scheduled);
		}
	}
}
