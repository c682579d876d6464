using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Prime31;
using UnityEngine;
using Velnotia.Notifications;
using Xunit;

// The shop's, offers', ads', settings' and notifications' jobs as the player taps them, against the
// server stand-in.
[Collection("Engine")]
public class ShopJobTests
{
	/// <summary>Waits until the widget the path names is shown, then taps it.</summary>
	internal static void Tap(string path)
	{
		EngineCollection.StepUntil(() => Taps.Find(path) != null);
		Host.Step();
		Taps.Tap(path);
		Host.Step();
	}

	/// <summary>Opens the settings window from the HUD.</summary>
	internal static void OpenSettings()
	{
		Tap("Stronghold_Layer/SettingsButton");
	}

	static OkDialog Dialog()
	{
		return UnityEngine.Object.FindObjectOfType<OkDialog>();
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

	// Ships what the server's operators set (game parameters are merged, the offers replaced), and
	// the player starts again to see it.
	static void Ship(GameSession s, string section, JToken values)
	{
		JObject parameters = (JObject)typeof(GameServer.Server).GetField("parameters", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(s.Server);
		lock (parameters)
		{
			if (values is JArray)
				parameters[section] = values;
			else
				((JObject)parameters[section]).Merge(values);
		}
		Restart(s);
	}

	// Starts the game again and waits until its loading screen gives way to the stronghold.
	static void Restart(GameSession s)
	{
		s.Restart();
		EngineCollection.StepUntil(() => !GUIManager.Instance.loadingSreenIsOn);
	}

	// Posts data to the server stand-in, as a client does; its answer.
	static string Post(GameSession s, string path, string data)
	{
		using (HttpClient http = new HttpClient())
			return http.PostAsync(s.Server.Url + path, new FormUrlEncodedContent(new Dictionary<string, string> { ["data"] = data })).Result.Content.ReadAsStringAsync().Result;
	}

	// Stores fields of the player's record on the server, and the player starts again with them.
	static void Keep(GameSession s, JObject fields)
	{
		s.Settle();
		Post(s, "/players/" + GameManager.Instance.PlayerId, fields.ToString());
		Restart(s);
	}

	// Opens the shop from the HUD on one of its categories (its tab's name).
	static void OpenShop(string tab)
	{
		Tap("Stronghold_Layer/ShopButton");
		Tap("BuildingMenu/" + tab);
	}

	// Taps the buy button of the item's card.
	static void Buy(string productId)
	{
		EngineCollection.StepUntil(() => Card(productId) != null);
		Taps.Tap(Card(productId)._buildButton);
	}

	static ShopItem Card(string productId)
	{
		return UnityEngine.Object.FindObjectsOfType<ShopItem>().FirstOrDefault(i => i.productId == productId);
	}

	// Another player's search for a base to attack, as the server answers it: the player it finds.
	static string Search(GameSession s, string searcher)
	{
		using (HttpClient http = new HttpClient())
			return (string)JObject.Parse(http.GetStringAsync(s.Server.Url + "/target/" + searcher).Result)["target"];
	}

	// A player of another device, as the server creates him.
	static string OtherPlayer(GameSession s)
	{
		return (string)JObject.Parse(Post(s, "/players", "{}"))["playerid"];
	}

	[Fact]
	public void ShieldBoughtWithSkullsKeepsThePlayerOutOfSearchesUntilHeGoesOnlineFromTheHud()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			// Players seen a moment ago count as away, so they may be found.
			s.Server.OnlineSeconds = 0;
			string me = GameManager.Instance.PlayerId;
			string searcher = OtherPlayer(s);
			Assert.Equal(me, Search(s, searcher));
			int skulls = GameManager.Instance.Skulls;

			OpenShop("_immunity");
			Buy("shield_1");
			s.Settle();

			Assert.Equal(skulls - 10, GameManager.Instance.Skulls);
			DateTime end = GameManager.Instance.ShieldEnd;
			Assert.InRange(end - NetworkManager.Now, TimeSpan.FromHours(23), TimeSpan.FromHours(25));
			Assert.Null(Search(s, searcher));
			Restart(s);
			Assert.Equal(skulls - 10, GameManager.Instance.Skulls);
			Assert.Equal(end, GameManager.Instance.ShieldEnd, TimeSpan.FromSeconds(1));

			// A tap on the HUD's shield bar goes online for battles, which ends the shield.
			Tap("HUD/immunity");
			s.Settle();
			Assert.True(GameManager.Instance.ShieldEnd <= NetworkManager.Now);
			Assert.Equal(me, Search(s, searcher));
			s.Restart();
			Assert.True(GameManager.Instance.ShieldEnd <= NetworkManager.Now);
		}
	}

	[Fact]
	public void AShieldOnCooldownOrCostingMoreSkullsThanThePlayerHasIsNotBought()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			OpenShop("_immunity");
			Buy("shield_7");
			s.Settle();
			DateTime end = GameManager.Instance.ShieldEnd;

			// A shield just bought is on cooldown: its card hides the buy button.
			Assert.False(Card("shield_7")._buildButton.activeInHierarchy);

			// With 5 skulls left, the next shield asks the player to buy skulls instead.
			Keep(s, new JObject { ["skulls"] = 5 });
			List<string> calls = s.Calls();
			OpenShop("_immunity");
			Buy("shield_1");
			s.Settle();

			Assert.True(GUIManager.Instance.NotEnoughDialogOpen);
			Assert.Equal(5, GameManager.Instance.Skulls);
			Assert.Equal(end, GameManager.Instance.ShieldEnd, TimeSpan.FromSeconds(1));
			Assert.DoesNotContain(calls.ToArray(), c => c.Contains("/activate_shield"));
		}
	}

	[Fact]
	public void SkullPackForMoneyIsNotPaidSoNothingIsGranted()
	{
		WithStore(s =>
		{
			int skulls = GameManager.Instance.Skulls;
			List<string> calls = s.Calls();
			OpenShop("_skulls");

			Buy("com.lk.jalrotia.20000");
			EngineCollection.StepUntil(() => Dialog() != null);

			Assert.Equal("PURCHASE_FAILED_TITLE", Dialog().titleTextLabel.text);
			Assert.Equal(skulls, GameManager.Instance.Skulls);
			Assert.DoesNotContain(calls.ToArray(), c => c.Contains("/receipts"));
			// The player's OK ends the purchase, so another may start.
			Tap("OkDialog/OkButton");
			Assert.False(PurchaseManager.purchaseInProgress);
		});
	}

	[Fact]
	public void PaidSkullPackIsRefusedByTheServersReceiptCheckAndNotConsumed()
	{
		WithStore(s =>
		{
			int skulls = GameManager.Instance.Skulls;
			List<string> calls = s.Calls();
			List<string> consumed = new List<string>();
			Action<GooglePurchase> consume = p => consumed.Add(p.productId);
			GoogleIABManager.consumePurchaseSucceededEvent += consume;
			try
			{
				GoogleIAB.testPurchaseAnswer = (sku, payload) => new GooglePurchase { productId = sku, orderId = "order-1", purchaseToken = "token-1", originalJson = "{}", developerPayload = payload };
				OpenShop("_skulls");

				Buy("com.lk.jalrotia.20000");
				EngineCollection.StepUntil(() => Dialog() != null);

				Assert.Equal("#NG3001", Dialog().textLabel.text);
				Assert.Contains(calls.ToArray(), c => c.StartsWith("POST /receipts/") && c.Contains("\"valid\":false"));
				Assert.Empty(consumed);
				Assert.Equal(skulls, GameManager.Instance.Skulls);
			}
			finally
			{
				GoogleIABManager.consumePurchaseSucceededEvent -= consume;
			}
			s.Restart();
			Assert.Equal(skulls, GameManager.Instance.Skulls);
		});
	}

	// Opens the offers window from the HUD's offers button and taps its buy button.
	static void BuyOffer(GameSession s)
	{
		Tap("Stronghold_Layer/OffersButton");
		Tap("OffersWindow/buyButton");
		s.Settle();
	}

	[Fact]
	public void OfferBoughtWithSkullsTakesItsPriceAndGivesItsRewardsOnceKeptAfterRestart()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			// The server's own offer, sold for gold, is behind the HUD's offers button from the start.
			Tap("Stronghold_Layer/OffersButton");
			Assert.True(OffersManager.Instance.Offers.Single().SoftCurrency);
			Tap("OffersWindow/CloseButton");
			Ship(s, "offers", JArray.Parse("[ { '_id': 'offer-1', 'localization': 'OFFER_STARTER', 'type': 'UNIQUE', 'currency': 'SKULLS', 'price': 50,"
				+ " 'rewards': [ { 'type': 'SKULLS', 'amount': 100 }, { 'type': 'BUILDING_UPGRADE', 'building': 'DISTILLERY' } ] } ]"));
			int skulls = GameManager.Instance.Skulls;

			// The window lists the offer's rewards, a row each.
			Tap("Stronghold_Layer/OffersButton");
			OfferItem[] rows = UnityEngine.Object.FindObjectOfType<OffersWindow>().GetComponentsInChildren<OfferItem>();
			Assert.Equal(Language.Get("OFFER_REWARD_SKULLS", "Text").Replace("{X}", "100"), rows[0].Label.text);
			Assert.Equal(2, rows.Length);
			Tap("OffersWindow/buyButton");
			s.Settle();

			Assert.Equal(skulls - 50 + 100, GameManager.Instance.Skulls);
			Assert.True(OffersManager.Instance.HasBuildingUpgradeToken(eBuildingType.DISTILLERY));
			Assert.Empty(OffersManager.Instance.Offers);
			Assert.Null(UnityEngine.Object.FindObjectOfType<OffersWindow>());
			s.Restart();
			s.Settle();
			Assert.Equal(skulls - 50 + 100, GameManager.Instance.Skulls);
			Assert.True(OffersManager.Instance.HasBuildingUpgradeToken(eBuildingType.DISTILLERY));
			Assert.Empty(OffersManager.Instance.Offers);
		}
	}

	[Fact]
	public void AnOfferThePlayerCannotPayIsRefusedAndOneSoldForMoneyIsNotPaid()
	{
		WithStore(s =>
		{
			int skulls = GameManager.Instance.Skulls;
			int gold = GameManager.Instance.GetGoldAmount();

			// Short of the gold: the player is offered the rest for skulls instead.
			Ship(s, "offers", JArray.Parse("[ { '_id': 'offer-gold', 'localization': 'OFFER_GOLD', 'type': 'UNIQUE', 'currency': 'GOLD', 'price': " + (gold + 1)
				+ ", 'rewards': [ { 'type': 'SKULLS', 'amount': 100 } ] } ]"));
			BuyOffer(s);
			Assert.True(GUIManager.Instance.NotEnoughDialogOpen);
			Assert.Equal(gold, GameManager.Instance.GetGoldAmount());
			Assert.Equal(skulls, GameManager.Instance.Skulls);
			Assert.Single(OffersManager.Instance.Offers);

			// Sold for money: the store's purchase is started, which billing does not pay.
			Ship(s, "offers", JArray.Parse("[ { '_id': 'offer-money', 'localization': 'OFFER_MONEY', 'type': 'UNIQUE', 'store_id': 'com.lk.jalrotia.20010',"
				+ " 'rewards': [ { 'type': 'SKULLS', 'amount': 100 } ] } ]"));
			EngineCollection.StepUntil(() => PurchaseManager.initialized);
			BuyOffer(s);
			EngineCollection.StepUntil(() => Dialog() != null);
			Assert.Equal("PURCHASE_FAILED_TITLE", Dialog().titleTextLabel.text);
			Assert.Equal(skulls, GameManager.Instance.Skulls);
			Assert.Single(OffersManager.Instance.Offers);
		});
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
			Keep(s, new JObject { ["special_event_valentine"] = 30, ["last_event"] = "EASTER" });

			// The event's shop stands in the stronghold; its radial menu's button opens the shop
			// window on its store tab.
			Taps.Touch(Building.GetBuilding(eBuildingType.SPECIAL_SHOP).gameObject);
			Tap("RadialMenu/specialShopButton");
			SpecialShopWindow window = UnityEngine.Object.FindObjectOfType<SpecialShopWindow>();
			Assert.Equal("30", window.currencyAmountLabel.text);
			ShopItem boost = Assert.Single(window.GetComponentsInChildren<ShopItem>());
			Assert.Equal("easter_gold_boost", boost.productId);

			Taps.Tap(boost._buildButton);
			s.Settle();

			Assert.Equal(10, GameManager.Instance.SpecialCurrency);
			Assert.Equal("10", window.currencyAmountLabel.text);
			DateTime end = GameManager.Instance.SpecialGoldBuffEndTime;
			Assert.InRange(end - NetworkManager.Now, TimeSpan.FromHours(23), TimeSpan.FromHours(25));
			// Not enough event currency left for another.
			Taps.Tap(boost._buildButton);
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
	public void TheHudsVideoButtonGivesNothingWhenNoVideoIsAvailable()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			// An adult player, to whom the operators show video ads.
			Ship(s, "game_parameters", new JObject { ["SHOW_WATCH_AD"] = true });
			Keep(s, new JObject { ["age_gate"] = true });
			int skulls = GameManager.Instance.Skulls;

			Tap("Stronghold_Layer/adButton");
			s.Settle();

			Assert.Equal(skulls, GameManager.Instance.Skulls);
			Assert.Equal(PanelContainer.ContainerID.NONE, GUIManager.Instance.CurrentInGamePanelID);
		}
	}

	[Fact]
	public void MusicTurnedOffInSettingsStaysOffAfterRestart()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			try
			{
				OpenSettings();
				Tap("Settings/musicButton");

				Assert.Equal(0f, PlayerPrefs.GetFloat("music_volume", 1f));
				// The rate button asks whether the game is liked; an answer shows its page.
				Tap("Settings/rateUsMenuButton");
				Tap("RateGamePrompt/_initialPrompt/YesButton");
				RateGamePrompt prompt = UnityEngine.Object.FindObjectOfType<RateGamePrompt>();
				Assert.True(prompt._positiveFeedback.activeSelf);
				Assert.False(prompt._initialPrompt.activeSelf);
				Tap("RateGamePrompt/CloseButton");
				EngineCollection.StepUntil(() => GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE);
				Assert.Null(Taps.Find("RateGamePrompt"));
				s.Restart();
				Assert.Equal(0f, MusicManager.sharedInstance.GetComponent<AudioSource>().volume);
			}
			finally
			{
				PlayerPrefs.DeleteKey("music_volume");
			}
		}
	}

	[Fact]
	public void TheSettingsAboutTabShowsThePlayersSupportId()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			OpenSettings();
			Tap("SettingsWindow/TabGroup/Tab3");

			AboutScreen about = UnityEngine.Object.FindObjectOfType<AboutScreen>();
			Assert.Null(Taps.Find("Settings/musicButton"));
			Assert.EndsWith(": " + GameManager.Instance.SupportId, about.supportIdLabel.text);
		}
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
				OpenSettings();

				// The language pop-up lists the languages; the player picks one.
				PlayerPrefs.DeleteKey("language");
				Tap("Settings/languageMenuButton");
				Tap("Languages/grid/ENGLISH");
				Assert.Null(Taps.Find("Languages"));
				s.Settle();

				// Apply takes no tap until something is changed. One step lower quality, shadows and
				// power saving switched; nothing changes until Apply, which restarts the game.
				Tap("Settings/graphicsButton");
				Assert.Throws<InvalidOperationException>(() => Taps.Tap("Graphics/applyButton"));
				Tap("Graphics/decreaseQualityButton");
				Tap("Graphics/dynamicShadowsButton");
				Tap("Graphics/powerConsumptionButton");
				Assert.Equal(quality, QualitySettings.GetQualityLevel());
				Tap("Graphics/applyButton");
				GameSession.Restarted();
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
			EngineCollection.StepUntil(() => Building.GetBuilding(eBuildingType.RAID_CAMP) != null);

			Host.Pause(true);

			List<Notification> scheduled = AndroidNotifications.scheduled;
			Assert.Equal(new[] { TimeSpan.FromDays(1), TimeSpan.FromDays(1.5) },
				scheduled.Where(n => n.body.StartsWith("NOTIFICATION_COME_BACK")).Select(n => n.delay));
			// The raid camp's gold is to be collected within the hour it takes to bring it in.
			Notification gold = Assert.Single(scheduled, n => n.body.StartsWith("NOTIFICATION_COLLECT_TITANIUM"));
			Assert.InRange(gold.delay, TimeSpan.FromSeconds(1), TimeSpan.FromHours(1));

			// Back in the game, the reminders are called off.
			Host.Pause(false);
			Assert.Empty(AndroidNotifications.scheduled);
		}
	}
}
