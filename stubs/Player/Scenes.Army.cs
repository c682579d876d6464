// Stands in for the prefabs of the game's screens for the army: the building window's tabs, production, squads, cards, leaders, buffs.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
	static partial void RegisterArmy()
	{
		// The bar over a training barracks, a brewing alchemist or a raiding camp is a construction bar.
		NamedPrefabs["TrainingBar"] = typeof(ConstructionBar);
		// A slot of the Mad Alchemist's gang list.
		NamedPrefabs["GangConsumableButton"] = typeof(GangConsumablePanel);
		// The yes/no questions of taking a squad out of the queue and of raising a flag.
		Host.RegisterPrefab("GUI/Panels/OkCancelDialog", go => Dialog<OkCancelDialog>(go, "OkButton", "OkClicked", "CancelButton", "CancelClicked"));
		Host.RegisterPrefab("GUI/Panels/CountryConfirmDialog", go => Dialog<CountryConfirmDialog>(go, "OkButton", "OkClicked", "CancelButton", "CancelClicked"));
		Host.RegisterPrefab("GUI/Panels/New/ProductionScreen", BuildProductionScreen);
		Host.RegisterPrefab("GUI/Panels/New/SquadSelection/SquadSelectionScreen", BuildSquadSelection);
		Host.RegisterPrefab("GUI/Panels/New/SquadSelection/SquadPage", go => Child(go, "Grid").AddComponent<UIGrid>());
		// A card in a deck slot; its face's upgrade button opens the card's details.
		Host.RegisterPrefab("GUI/Panels/New/SquadSelection/SlotCard", go =>
		{
			ProductItem item = go.AddComponent<ProductItem>();
			CardFace(item);
			Child(item.CardUIBase.gameObject, "UpgradeButton").AddComponent<OpenCardDetails>();
		});
		// A card in the pages: it puts its own card face under itself.
		Host.RegisterPrefab("GUI/Panels/New/SquadSelection/ListCard", go => go.AddComponent<CardListDetails>());
		Host.RegisterPrefab("GUI/Panels/New/Blacksmith/BlacksmithScreen", BuildBlacksmithScreen);
		Host.RegisterPrefab("GUI/Buttons/PowerupButton", BuildPowerupPanel);
		// A category button of the Mad Alchemist, with the label its category's name is written on.
		Host.RegisterPrefab("GUI/Buttons/ConsumableSelectionButton", go =>
		{
			FillFields(go.AddComponent<ConsumableSelectionButton>());
			Child(go, "Label").AddComponent<UILabel>();
		});
		// The dialog giving a gang mate consumables from the chat, and its close button.
		Host.RegisterPrefab("GUI/Panels/DonateConsumablesDialog", go => Dialog<DonateConsumable>(go, "CloseButton", "CloseClicked"));
		// The leaders' lounge's first tab, choosing and unlocking leaders.
		Host.RegisterPrefab("GUI/Panels/Tabs/LeaderShop", go => FillFields(go.AddComponent<LeaderShopLeaderTab>()));
		Host.RegisterPrefab("GUI/Panels/Tabs/LeaderTalents", BuildLeaderTalents);
		Host.RegisterPrefab("GUI/Panels/Tabs/MadAlchemist", BuildMadAlchemist);
		Host.RegisterPrefab("GUI/Panels/Tabs/BuffShop", BuildBuffShop);
		Host.RegisterPrefab("GUI/Panels/Tabs/BuffShopItem", BuildBuffShopItem);
		Host.RegisterPrefab("GUI/Panels/Tabs/BuffShopHeader", go => FillFields(go.AddComponent<BuffShopItemHeader>()));
		Host.RegisterPrefab("GUI/Panels/Tabs/CountryBuffPanel", BuildCountryBuffPanel);
		Host.RegisterPrefab("GUI/Panels/Tabs/CountrySelectButton", go => FillFields(go.AddComponent<CountrySelectButton>()));
		// The tabs of the army's buildings' windows, either faction's, each led by the building's info with
		// its upgrade (the mansion's country tab beside it).
		WindowTabs(new[] { "GUI/Panels/New/BuildingInfoPanel", "GUI/Panels/Tabs/LeaderShop", "GUI/Panels/Tabs/LeaderTalents" }, eBuildingType.LEADERS_LOUNGE, eBuildingType.LEADERS_LOUNGE_ALIEN);
		WindowTabs(new[] { "GUI/Panels/New/BuildingInfoPanel", "GUI/Panels/Tabs/MadAlchemist" }, eBuildingType.MAD_ALCHEMIST, eBuildingType.MAD_ALCHEMIST_ALIEN);
		WindowTabs(new[] { "GUI/Panels/New/BuildingInfoPanel", "GUI/Panels/New/Blacksmith/BlacksmithScreen" }, eBuildingType.BLACKSMITH, eBuildingType.BLACKSMITH_ALIEN);
		WindowTabs(new[] { "GUI/Panels/New/BuildingInfoPanel", "GUI/Panels/Tabs/BuffShop" }, eBuildingType.BUFF_SHOP, eBuildingType.BUFF_SHOP_ALIEN);
		WindowTabs(new[] { "GUI/Panels/New/BuildingInfoPanel", "GUI/Panels/Tabs/CountryBuffPanel" }, eBuildingType.MANSION, eBuildingType.MANSION_ALIEN);
	}

	static partial void BuildHudArmy(HUDPanel hud)
	{
		// The leader's corner of the stronghold layer: his level-up button opens the leaders' lounge.
		hud.leader_levelUp.transform.parent = Child(hud.gameObject, LayerName(HUDPanel.Layer.STRONGHOLD) + "/LeaderXP").transform;
	}

	// The tab prefabs of the windows of buildings of these types.
	static void WindowTabs(string[] tabs, params eBuildingType[] types)
	{
		foreach (eBuildingType type in types)
			BuildingTabs[type] = tabs;
	}

	// A button whose tap calls a method of the target; its argument, when named, is a field of another object.
	static UIButton Wired(GameObject go, MonoBehaviour target, string method, UnityEngine.Object argument = null, string field = null)
	{
		UIButton button = go.AddComponent<UIButton>();
		EventDelegate call = new EventDelegate(target, method);
		if (argument != null)
			call.parameters[0] = new EventDelegate.Parameter(argument, field);
		button.onClick.Add(call);
		return button;
	}

	// A card's face under a row that shows a card.
	static void CardFace(ProductItem item)
	{
		GameObject card = Child(item.gameObject, "Card");
		card.AddComponent<UIWidget>();
		item.CardUIBase = card.AddComponent<CardUIBase>();
		FillFields(item.CardUIBase);
	}

	// The healing screen of the barracks: the damaged squads with their heal button, the queue with its
	// cancel buttons, finishing the queue at once, closing.
	static void BuildProductionScreen(GameObject go)
	{
		go.AddComponent<UIPanel>();
		ProductionScreen screen = go.AddComponent<ProductionScreen>();
		FillFields(screen);
		ProductItem damaged = screen.productListItem.AddComponent<ProductItem>();
		damaged.gameObject.AddComponent<UIWidget>();
		CardFace(damaged);
		FillFields(damaged);
		Wired(damaged.purchaseButton.gameObject, screen, "EnqueueProductClicked", damaged, "cardName");
		Highlightable(damaged.purchaseButton.gameObject, eHLElement.CARD_HEAL);
		damaged._tutorialElement = damaged.purchaseButton.GetComponent<TutorialElement>();
		ProductItem queued = screen.productQueueItem.AddComponent<ProductItem>();
		queued.gameObject.AddComponent<UIWidget>();
		CardFace(queued);
		FillFields(queued);
		FillFields(screen.productQueueItem.AddComponent<ProductQueueUnit>());
		screen.productQueueItem.AddComponent<TweenAlpha>().enabled = false;
		Wired(queued.cancelButton, screen, "DequeueProductClicked", queued, "cardName");
		Wired(Child(screen.QueueInfo, "InstantFinish"), screen, "InstantFinishQueueClicked");
		Button<CloseButton>(screen.closeButton);
	}

	// The battle deck: three squad slots (two for squads, one for a consumable), the pages of cards of the
	// chosen slot's kind, the card info, and the go, apply, heal and repair buttons.
	static void BuildSquadSelection(GameObject go)
	{
		go.AddComponent<UIPanel>();
		SquadSelectionScreen screen = go.AddComponent<SquadSelectionScreen>();
		screen.pagePrefab = (GameObject)Resources.Load("GUI/Panels/New/SquadSelection/SquadPage");
		screen.cardPrefab = (GameObject)Resources.Load("GUI/Panels/New/SquadSelection/SlotCard");
		screen.cardListPrefab = (GameObject)Resources.Load("GUI/Panels/New/SquadSelection/ListCard");
		FillFields(screen);
		SelectionSlots slots = Child(go, "Slots").AddComponent<SelectionSlots>();
		eCardType[] kinds = { eCardType.UNIT, eCardType.UNIT, eCardType.POWERUP };
		slots.slots = new SelectionSlot[kinds.Length];
		for (int i = 0; i < kinds.Length; i++)
		{
			GameObject slotObject = Child(slots.gameObject, "Slot" + (i + 1));
			slotObject.AddComponent<UIWidget>();
			SelectionSlot slot = slotObject.AddComponent<SelectionSlot>();
			slot.cardType = kinds[i];
			FillFields(slot);
			Highlightable(slotObject, eHLElement.CARD_SLOT).cardType = kinds[i];
			slots.slots[i] = slot;
		}
		AttributeScreen attributes = Child(go, "UnitInfo/Attributes").AddComponent<AttributeScreen>();
		attributes.gameObject.AddComponent<UIScrollView>();
		FillFields(attributes, 1);
		DetailsInfo row = attributes.firstInfo;
		row._infoValue = new List<UILabel> { Child(row.gameObject, "Value").AddComponent<UILabel>() };
		row._infoCount = new List<UILabel> { Child(row.gameObject, "Count").AddComponent<UILabel>() };
		row._infoBonus = new List<UILabel> { Child(row.gameObject, "Bonus").AddComponent<UILabel>() };
		screen.attributeScreen = attributes;
		Highlightable(Wired(Child(screen.goButtons, "Go"), screen, "Go").gameObject, eHLElement.CARD_APPLY);
		Wired(screen.applyButton, screen, "ApplyBattleDeck");
		Wired(screen.instantHeal, screen, "HealAllCards");
		Wired(screen.RepairButton, screen, "GoToHangar");
		Button<CloseButton>(Child(go, "Close"));
	}

	// The blacksmith's tab: a row a unit, whose buttons start and cancel the unit's next level.
	static void BuildBlacksmithScreen(GameObject go)
	{
		go.AddComponent<UIPanel>();
		go.AddComponent<BuildingBlacksmithPanel>();
		foreach (UnitTypes unit in new[] { UnitTypes.SCALLYWAG, UnitTypes.SCOUNDREL, UnitTypes.CLUBBER })
		{
			UpgradeUnitPanel row = Child(go, "Units/" + unit).AddComponent<UpgradeUnitPanel>();
			row.unitType = unit;
			row.upgradeType = UpgradeType.Level;
			FillFields(row);
		}
	}

	// A consumable's panel in the Mad Alchemist: brewing, upgrading, its effect and level.
	static void BuildPowerupPanel(GameObject go)
	{
		BuyPowerupPanel panel = go.AddComponent<BuyPowerupPanel>();
		FillFields(panel);
		foreach (string label in new[] { "Title", "Amount", "Description/Label", "Buy/Price Text", "Buy/brew_time_lbl", "Upgrade/Price Text", "Upgrade/upgrade_time_lbl", "Upgrade_Not_Available/Text", "Consumable_Not_Available/Text", "Effect/EffectCurrentValue", "Effect/EffectUpgradeDiff", "LevelBar/Label", "BrewProgress/text" })
			Child(go, label).AddComponent<UILabel>();
		foreach (string sprite in new[] { "Image", "Effect/EffectImage", "BrewProgress/Filled_Bar" })
			Child(go, sprite).AddComponent<UISprite>();
		Child(go, "Buy/Brew").AddComponent<BuyPowerupButton>();
		Child(go, "Upgrade/UpgradeButton").AddComponent<UpgradePowerupButton>();
	}

	// The leaders' lounge's talent tab: the seven talent buttons, apply, cancel and reset.
	static void BuildLeaderTalents(GameObject go)
	{
		LeaderTalents talents = go.AddComponent<LeaderTalents>();
		for (int i = 0; i < talents.talentButtons.Length; i++)
		{
			GameObject button = Child(go, "Talents/" + (LeaderTalents.LeaderTalentGroup)i);
			talents.talentButtons[i] = button.AddComponent<SelectLeaderTalent>();
			talents.talentButtons[i].talentGroup = (LeaderTalents.LeaderTalentGroup)i;
			button.AddComponent<LeaderTooltipButton>();
			talents.talentButtonComponents[i] = button.AddComponent<UIButton>();
			talents.talentButtonSprites[i] = Child(button, "Icon").AddComponent<UISprite>();
			talents.talentButtonPoints[i] = Child(button, "Points").AddComponent<UILabel>();
		}
		FillFields(talents);
		FillFields(talents.xpBar = Child(go, "XP").AddComponent<XPBar>());
		talents.resetPointsButton.transform.parent = talents.resetPointsElement.transform;
		talents.cancelButton.AddComponent<CancelTalentSelection>();
	}

	// The Mad Alchemist's tab: the categories on the left, the consumables on the right, the brew or
	// upgrade in progress on top (finish it, cancel the upgrade), and the gang's part.
	static void BuildMadAlchemist(GameObject go)
	{
		BuildingMadAlchemist alchemist = go.AddComponent<BuildingMadAlchemist>();
		FillFields(alchemist);
		Child(go, "Left/Contents/PanelLeft/Grid").AddComponent<UIGrid>();
		Child(go, "Right/Contents/PanelRight/Grid").AddComponent<UIGrid>();
		Child(go, "Background");
		foreach (string label in new[] { "Top/Label", "Top/Progress/DurationLbl", "Top/Progress/Desc_Label", "Top/Progress/Desc_Label_2", "Top/Progress/InstaFinish/PriceLbl" })
			Child(go, label).AddComponent<UILabel>();
		Child(go, "Top/Progress/Filled_Bar").AddComponent<UISprite>();
		Child(go, "Top/Progress/upgraded_icon").AddComponent<UISprite>();
		Wired(Child(go, "Top/Progress/InstaFinish"), alchemist, "InstaFinishClicked");
		Wired(Child(go, "Top/Progress/Cancel"), alchemist, "CancelUpgradeClicked");
		alchemist.RequestDonationButton.transform.parent = alchemist.GangTopObject.transform;
		alchemist.JoinGangButton.transform.parent = alchemist.NoGangObject.transform;
		alchemist.CreateGangButton.transform.parent = alchemist.NoGangObject.transform;
	}

	// The buff shop's tab: a grid of buff items under category headers.
	static void BuildBuffShop(GameObject go)
	{
		BuffShop shop = go.AddComponent<BuffShop>();
		shop.BuffShopItemObj = (GameObject)Resources.Load("GUI/Panels/Tabs/BuffShopItem");
		shop.BuffShopHeaderObj = (GameObject)Resources.Load("GUI/Panels/Tabs/BuffShopHeader");
		FillFields(shop);
		shop.uiGrid = shop.grid.AddComponent<UIGrid>();
	}

	// A buff in the shop: its labels and duration bar, and its buy button showing bought or available.
	static void BuildBuffShopItem(GameObject go)
	{
		BuffShopItem item = go.AddComponent<BuffShopItem>();
		BuyBuffButton buy = item._buttonScript = Child(go, "BuyButton").AddComponent<BuyBuffButton>();
		buy._button = buy.gameObject.AddComponent<UIButton>();
		buy._boxCollider = buy.gameObject.AddComponent<BoxCollider>();
		FillFields(buy);
		FillFields(item);
		item._durationBarSlider.transform.parent = item._durationBar.transform;
	}

	// The mansion's country tab: a button a country, the chosen one's flag and buff, and the raise button.
	static void BuildCountryBuffPanel(GameObject go)
	{
		CountryBuffPanel panel = go.AddComponent<CountryBuffPanel>();
		panel.buttonPrefab = (GameObject)Resources.Load("GUI/Panels/Tabs/CountrySelectButton");
		FillFields(panel);
	}
}
