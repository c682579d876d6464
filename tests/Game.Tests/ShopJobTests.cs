using System;
using System.Collections.Generic;
using System.Linq;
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
