/*
 * Runs the in-game store menu: category buttons, in a full-size set and a small HUD set, open
 * either a scrolling list of buildings or a black-market list of store items. Update watches
 * _expectedCategory and, once GameManager reports store data, calls SelectCategory. That call
 * re-checks tutorial locks, clears the old items, sets title, borders and resource-bar buttons,
 * then fills the list through CreateNormalBuilding or CreateBlackMarket. Built items sit in
 * _shopitems until ClearItemsList destroys them. Refresh, subscribed between Start and OnDestroy,
 * updates those items, and SelectItem fills the production detail panel.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DeltaDNA;
using Supersonic;

public class BuildingMenu : MonoBehaviour
{
    /// <summary>
    /// Full-size category buttons shown on the store's main page; CheckUnlock copies tutorial lock
    /// state onto them, and CheckCategoryLocked reads it back to block a category.
    /// </summary>
    public BuildMenuCategory _attack;
    public BuildMenuCategory _defense;
    public BuildMenuCategory _production;
    public BuildMenuCategory _currency;
    public BuildMenuCategory _immunity;
    public BuildMenuCategory _skulls;	
	public BuildMenuCategory _videoAds;
    public BuildMenuCategory _settings;
    public GameObject _support;

    //Small HUD
    public BuildMenuCategory _attackSmall;
    /// <summary>
    /// Small HUD buttons mirror the full-size ones; they take the same lock state and indicator
    /// counts, and SetCorrectHighlight and ActiveCategory work on this set.
    /// </summary>
    public BuildMenuCategory _defenseSmall;
    public BuildMenuCategory _productionSmall;
    public BuildMenuCategory _currencySmall;
    public BuildMenuCategory _immunitySmall;
    public BuildMenuCategory _skullsSmall;	
	public BuildMenuCategory _videoAdsSmall;
    public GameObject _supportSmall;

    public UILabel LoginToStoreLabel;

    public BuildMenuCategory _backButton;

    /// <summary>
    /// Parent for building items made by CreateNormalBuilding; _blacketMarketListPanel below is the
    /// parent for items made by CreateBlackMarket, each with its own draggable panel.
    /// </summary>
    public GameObject _buildingListPanel;
    public UIDraggablePanel _buildingScrollPanel;
    public GameObject _blacketMarketListPanel;
    public UIDraggablePanel _blackMarketScrollPanel;
    public GameObject _shopItemPrefab;
    public GameObject _shopBuildingItemPrefab;

    public UILabel _title;

    public GameObject productionMenuObj;
    public ProductionMenu productionMenu;

    public UIAtlas _blackMarketAtlas;
    /// <summary>
    /// The category whose items are on screen; SelectCategory writes it once the lock and video-ads
    /// checks have passed.
    /// </summary>
    public eBuildingShopCategory _currentCategory;
    /// <summary>
    /// The category the menu should show; whenever it differs from _currentCategory, Update calls
    /// SelectCategory on it as soon as store data has been received.
    /// </summary>
    public eBuildingShopCategory _expectedCategory;

    public GameObject BackgroundBorder1;
    public GameObject BackgroundBorder2;
    public GameObject BackgroundBorder3;

    public DynamicPurchaseBar resourceBar;

    /// <summary>
    /// Every instantiated list item GameObject, for both list kinds; ClearItemsList destroys them
    /// all and Refresh walks them.
    /// </summary>
    List<GameObject> _shopitems = new List<GameObject>();
    /// <summary>
    /// ShopItem components of building items only, used by SelectItem to move the highlight mask;
    /// ClearItemsList empties it alongside _shopitems without destroying anything itself.
    /// </summary>
    List<ShopItem> _shopitemlist = new List<ShopItem>();
    protected ShopItem SF = null;

    /// <summary>
    /// Static, so it holds the Refresh of each menu instance between its Start and OnDestroy;
    /// invoking it updates every one of those menus.
    /// </summary>
    internal static Action OnPurchaseMenuRefresh;

    /// <summary>
    /// Horizontal layout of black-market items: the n-th shown item sits at _startX + _stepsX * n,
    /// so with the defaults the first three land at -650, -125 and 400.
    /// </summary>
    public int _startX = -650;
    public int _stepsX = 525;

    /// <summary>
    /// Local position of the building scroll panel captured in Start; SelectCategory scrolls both
    /// panels back to it before showing a new list.
    /// </summary>
    private Vector3 StartPosition = Vector3.zero;


    /// <summary>
    /// When false, ShowMainButtons keeps the back button hidden even inside a category.
    /// </summary>
    internal bool displayBackButton = true;

    void Start()
    {
        // Hides the HUD while the store is open; OnDestroy shows it again.
        HUDElement.HideHud(true);

        // Lock state must be applied before any category can be selected, because SelectCategory
        // and CheckCategoryLocked read the Locked flags it sets.
        CheckUnlock();

        // Falls back to the first UIDraggablePanel among the children when none is assigned.
        if (_buildingScrollPanel == null)
            _buildingScrollPanel = GetComponentInChildren<UIDraggablePanel>();
        if (_buildingScrollPanel != null)
            StartPosition = _buildingScrollPanel.transform.localPosition;
        // Paired with the unsubscribe in OnDestroy; without it a destroyed menu would stay
        // referenced by the static action.
        OnPurchaseMenuRefresh += Refresh;
        if (_buildingScrollPanel != null)
            _buildingScrollPanel.ResetPosition();

        if (_title != null)
            _title.text = Language.Get("BUILD_MENU", "Store");

        // Set the correct menu
        if (_expectedCategory == eBuildingShopCategory.NONE)
            ShowMainButtons(true);
    }



    void Update()
    {
        // Polls every frame rather than reacting to an event, so a category requested before the
        // store data loads opens automatically once GameManager sets StoreDataReceived.
        if (_currentCategory != _expectedCategory
            && GameManager.Instance.StoreDataReceived)
            SelectCategory(_expectedCategory);


    }

    void OnDestroy()
    {
        HUDElement.ShowHud();
        OnPurchaseMenuRefresh -= Refresh;
        // Destroys every item made for the last category so nothing outlives the menu.
        ClearItemsList();
    }

  
    /// <summary>
    /// Asks TutorialsManager which shop categories are locked and pushes each result onto both the
    /// full-size and small buttons, then refreshes the new-item indicators. The production buttons
    /// take the lock of the BUILDINGS category.
    /// </summary>
    private void CheckUnlock()
    {
        TutorialsManager tutMan = TutorialsManager.Instance;

        bool attackDisabled = tutMan.IsBuildingShopCategoryLocked(eBuildingShopCategory.ATTACK);
        bool defenseDisabled = tutMan.IsBuildingShopCategoryLocked(eBuildingShopCategory.DEFENSE);
        bool productionDisabled = tutMan.IsBuildingShopCategoryLocked(eBuildingShopCategory.BUILDINGS);
        bool decorativeDisabled = tutMan.IsBuildingShopCategoryLocked(eBuildingShopCategory.DECORATIVE);
        bool currencyDisabled = tutMan.IsBuildingShopCategoryLocked(eBuildingShopCategory.CURRENCY);
        bool immunityDisabled = tutMan.IsBuildingShopCategoryLocked(eBuildingShopCategory.IMMUNITY);
        bool creditCardDisabled = tutMan.IsBuildingShopCategoryLocked(eBuildingShopCategory.SKULLS);
        bool VideoAdsDisabled = tutMan.IsBuildingShopCategoryLocked(eBuildingShopCategory.SKULLS);
        bool settingsDisabled = tutMan.IsBuildingShopCategoryLocked(eBuildingShopCategory.SETTINGS);

        if (_attack != null) _attack.Locked = attackDisabled;
        if (_defense != null) _defense.Locked = defenseDisabled;
        if (_production != null) _production.Locked = productionDisabled;
        if (_currency != null) _currency.Locked = currencyDisabled;
        if (_immunity != null) _immunity.Locked = immunityDisabled;
        if (_skulls != null) _skulls.Locked = creditCardDisabled;
        if (_videoAds != null) _videoAds.Locked = VideoAdsDisabled;
        if (_settings != null) _settings.Locked = settingsDisabled;

        if (_attackSmall != null) _attackSmall.Locked = attackDisabled;
        if (_defenseSmall != null) _defenseSmall.Locked = defenseDisabled;
        if (_productionSmall != null) _productionSmall.Locked = productionDisabled;
        if (_currencySmall != null) _currencySmall.Locked = currencyDisabled;
        if (_immunitySmall != null) _immunitySmall.Locked = immunityDisabled;
        if (_skullsSmall != null) _skullsSmall.Locked = creditCardDisabled;
        if (_videoAdsSmall != null) _videoAdsSmall.Locked = VideoAdsDisabled;

        // Indicators are refreshed here so every lock check also updates the badge counts.
        storeIndicatorAmount();
    }


    // how many new items you have
    public void storeIndicatorAmount()
    {
        var BM = BuildingManager.Instance;
        if (_defense != null)
            _defense.SetIndicatorAmount(BM.GetDefenseBuildingIndicator());
        if (_production != null)
            _production.SetIndicatorAmount(BM.GetProductionBuildingIndicator());
        if (_currency != null)
            _currency.SetIndicatorAmount(0);
        if (_immunity != null)
            _immunity.SetIndicatorAmount(0);
        if (_skulls != null)
            _skulls.SetIndicatorAmount(0);

        if (_attackSmall != null)
            _attackSmall.SetIndicatorAmount(BM.GetAttackBuildingIndicator());
        if (_defenseSmall != null)
            _defenseSmall.SetIndicatorAmount(BM.GetDefenseBuildingIndicator());
        if (_productionSmall != null)
            _productionSmall.SetIndicatorAmount(BM.GetProductionBuildingIndicator());
        if (_currencySmall != null)
            _currencySmall.SetIndicatorAmount(0);
        if (_immunitySmall != null)
            _immunitySmall.SetIndicatorAmount(0);
        if (_skullsSmall != null)
            _skullsSmall.SetIndicatorAmount(0);
    }
        


    /// <summary>
    /// Switches the store to a category. A locked category only hides the login label; video ads
    /// play a rewarded video and return. Otherwise the old items are cleared and the category is
    /// recorded. NONE shows the main page; CURRENCY, IMMUNITY and SKULLS build the black market,
    /// and any other category builds the building list with the production menu.
    /// </summary>
    public void SelectCategory(eBuildingShopCategory category)
    {
        // Re-reads locks first so a category unlocked since the menu opened is not refused.
        CheckUnlock();
        //Check if locked
        if (CheckCategoryLocked(category))
        {
            if (NGUITools.GetActive(LoginToStoreLabel))
                NGUITools.SetActive(LoginToStoreLabel.cachedGameObject, false);
            return;
        }
        bool mutesounds;
        // Video ads never build a list and never change _currentCategory; the menu panel is hidden
        // after the video call.
        if (category == eBuildingShopCategory.VIDEO_ADS)
        {
            //play video!
            mutesounds = AudioManager.sharedInstance.muteAllSound;
            // Sound is forced off around the video call and switched back on afterwards only if it
            // was on before, so a player who had muted keeps sound muted.
            AudioManager.sharedInstance.muteAllSound = true;
            Agent.showRewardedVideo();
            if (!mutesounds)
                AudioManager.sharedInstance.muteAllSound = false;
            GUIManager.Instance.HideCurrentInGamePanelImmediate();
            return;
        }
        // Ends time tracking for the category being left before any new tracking starts; only
        // skulls, decorative and currency categories start a new track.
        PirateEventCreator.StopTimetrack(_currentCategory);


        if (category == eBuildingShopCategory.SKULLS)
            PirateEventCreator.StartTimetrack("skulls");
        else if (category == eBuildingShopCategory.DECORATIVE)
            PirateEventCreator.StartTimetrack("premium_item");
        else if (category == eBuildingShopCategory.CURRENCY)
            PirateEventCreator.StartTimetrack("soft_currency");
        // First-time-experience events are sent only while main tutorials remain and the running
        // tutorial matches the category being opened.
        if (TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
        {
            if (TutorialsManager.Instance.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.FTUE_Storages && category == eBuildingShopCategory.PRODUCTION)
            {
                PirateEventCreator.FirstTimeExperience(21);
            }
            if (TutorialsManager.Instance.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.FTUE_Tavern && category == eBuildingShopCategory.ATTACK)
            {
                PirateEventCreator.FirstTimeExperience(44);
            }
        }

        // Both scroll panels are moved back to the start position captured from the building
        // panel, so a new list always begins at its first item.
        if (_buildingScrollPanel != null)
            _buildingScrollPanel.MoveToCR(StartPosition);

        if (_blackMarketScrollPanel != null)
            _blackMarketScrollPanel.MoveToCR(StartPosition);

        // Old items must go before new ones are created, since both builders append to _shopitems
        // and CreateBlackMarket's result depends on its count.
        ClearItemsList();

        // Save our state
        _currentCategory = category;

        if (productionMenuObj)
            productionMenuObj.SetActive(false);

        // Default border state for the main page; the category branches below overwrite it with
        // border 2 for buildings or border 3 for the black market.
        if (BackgroundBorder1)
            BackgroundBorder1.SetActive(true);

        if (BackgroundBorder2)
            BackgroundBorder2.SetActive(false);

        if (BackgroundBorder3)
            BackgroundBorder3.SetActive(false);

        if (category == eBuildingShopCategory.NONE)
        {
            if (_title != null)
                _title.text = Language.Get("BUILD_MENU", "Store");
            ShowMainButtons(true);
            if (NGUITools.GetActive(LoginToStoreLabel))
                NGUITools.SetActive(LoginToStoreLabel.cachedGameObject, false);
            return;
        }

        // Marks the matching small HUD button and clears the others.
        SetCorrectHighlight(category);

        if (_title != null)
        {
            string key = string.Empty;
            // Picks the title's localization key; any category without a case, such as ATTACK or
            // PRODUCTION, gets MARKET. Opening BUILDINGS or DEFENSE also stores 1 under a
            // PlayerPrefs indicator key and saves at once.
            switch (category)
            {
                case eBuildingShopCategory.BUILDINGS: key = "BUILDINGS"; PlayerPrefs.SetInt("ProductionBuildingIndicator", 1); PlayerPrefs.Save(); break;
                case eBuildingShopCategory.DEFENSE: key = "DEFENSIVE"; PlayerPrefs.SetInt("DefenseBuildingIndicator", 1); PlayerPrefs.Save(); break;
                case eBuildingShopCategory.DECORATIVE: key = "DECORATION"; break;
                case eBuildingShopCategory.CURRENCY: key = "GOLD_RUM"; break;
                case eBuildingShopCategory.IMMUNITY: key = "IMMUNITY"; break;
                case eBuildingShopCategory.SKULLS: key = "SKULLS"; break;
                case eBuildingShopCategory.PEARLSHOP: key = "PEARLSHOP_TITLE"; break;
                case eBuildingShopCategory.VIDEO_ADS: key = "REWARD_ADS"; break;
                default: key = "MARKET"; break;
            }

            _title.text = Language.Get(key, "Store");
        }
        
        ShowMainButtons(false);

        // Everything except currency, immunity and skulls is treated as a building category and
        // shown with the production side panel.
        if (category != eBuildingShopCategory.CURRENCY && category != eBuildingShopCategory.IMMUNITY && category != eBuildingShopCategory.SKULLS)
        {
            if (resourceBar)
                resourceBar.DisplayAllAddButtons(true);


            if (productionMenuObj)
                productionMenuObj.SetActive(true);

            if (BackgroundBorder1)
                BackgroundBorder1.SetActive(false);

            if (BackgroundBorder2)
                BackgroundBorder2.SetActive(true);

            if (BackgroundBorder3)
                BackgroundBorder3.SetActive(false);

            // The defense detail block is only visible for DEFENSE, and SelectItem fills its stats
            // only while it is active.
            if (category == eBuildingShopCategory.DEFENSE)
                productionMenu.DefenceDetail.SetActive(true);
            else
                productionMenu.DefenceDetail.SetActive(false);

            CreateNormalBuilding(category);

            // The info panel stays hidden until SelectItem is called for an item.
            if (productionMenu != null && productionMenu.inofoPanel != null)
                productionMenu.inofoPanel.SetActive(false);

            if (NGUITools.GetActive(LoginToStoreLabel))
                NGUITools.SetActive(LoginToStoreLabel.cachedGameObject, false);
        }
        else
        {
            // In the currency and immunity shops the resource add buttons are hidden; in the
            // skulls shop the cold fusion add buttons are hidden instead.
            if (category == eBuildingShopCategory.CURRENCY || category == eBuildingShopCategory.IMMUNITY)
            {
                if (resourceBar)
                {
                    resourceBar.DisplayAllAddButtons(true);
                    resourceBar.DisplayResourceAddButtons(false);
                }
            }
            else if (category == eBuildingShopCategory.SKULLS)
            {
                if (resourceBar)
                {
                    resourceBar.DisplayAllAddButtons(true);
                    resourceBar.DisplayColdFusionAddButtons(false);
                }
            }

            if (BackgroundBorder1)
                BackgroundBorder1.SetActive(false);

            if (BackgroundBorder2)
                BackgroundBorder2.SetActive(false);

            if (BackgroundBorder3)
                BackgroundBorder3.SetActive(true);

            // True only when at least one item was created, which is how the skulls page decides
            // whether to show the login prompt.
            bool succes = CreateBlackMarket(category);

            if (category == eBuildingShopCategory.SKULLS)
            {
                if (LoginToStoreLabel != null)
                {
                    // In the skulls shop an empty result shows the login label, whose text key is
                    // LOGIN_TO_ followed by the upper-cased name of Config.currentStore, unless
                    // that store is NONE.
                    NGUITools.SetActive(LoginToStoreLabel.cachedGameObject, !succes);
                    if (!succes)
                    {
                        Debug.Log("Not logged in to store");
                        if (Config.currentStore != BillingStore.NONE)
                            LoginToStoreLabel.text = Language.Get("LOGIN_TO_" + Config.currentStore.ToString().ToUpper(), "Store");
                    }
                }
            }
            else
            {
                if (NGUITools.GetActive(LoginToStoreLabel))
                    NGUITools.SetActive(LoginToStoreLabel.cachedGameObject, false);
            }
        }
    }

    /// <summary>
    /// Fills the black-market list for CURRENCY, IMMUNITY or SKULLS from GameManager.StoreDatas.
    /// Items are sorted by priority, hidden ones are skipped, and each remaining one gets a prefab
    /// copy filled with name, icon, description, amount, price, bonus and buy button. Returns false
    /// when store data is missing; otherwise returns whether _shopitems holds any item.
    /// </summary>
    internal bool CreateBlackMarket(eBuildingShopCategory category)
    {
        // Create items from category
        StoreCategory storeCategory = StoreCategory.PREMIUM_CURRENCY;
        // Any category other than CURRENCY and IMMUNITY falls back to the premium currency store
        // data.
        switch(category)
        {
            case eBuildingShopCategory.CURRENCY: storeCategory = StoreCategory.SOFT_CURRENCY; break;
            case eBuildingShopCategory.IMMUNITY: storeCategory = StoreCategory.SHIELD; break;
            case eBuildingShopCategory.SKULLS: storeCategory = StoreCategory.PREMIUM_CURRENCY; break;
        }

		if(!GameManager.Instance.StoreDataReceived)
		{
			Debug.LogError("Store data not loaded", 0);
			return false;
		}
        if (GameManager.Instance.StoreDatas.ContainsKey(storeCategory) == false)
        {
            Debug.LogError("Store data not found "+storeCategory.ToString(), 0);
			return false;
        }

        List<StoreData> storeItems = GameManager.Instance.StoreDatas[storeCategory];
        // Sorts the list held in GameManager.StoreDatas in place by ascending priority, so the
        // stored order is changed for every later reader too.
        storeItems.Sort(SortByPriority);
        float lowestPrice = -1f;
        // Worked out over all shown items before the loop, because the bonus percentage of each
        // skull pack is measured against this rate.
        float skullPerMoney = GetSkullPerMoney(storeItems, ref lowestPrice);
		int nonShownItems = 0;
        for (int i = 0; i < storeItems.Count; ++i)
        {
            if (storeItems[i] == null)
                continue;
            // Real-money items with a negative price are not shown.
            if (storeItems[i].currency == StoreCurrency.MONEY && storeItems[i].price < 0f)
            {
                Debug.Log("Not showing item " + storeItems[i].productId + " because price is " + storeItems[i].price);
                continue;
            }

            if (storeItems[i].showInStore == false)
            {
				// Counting hidden items lets later items close the gap: with one hidden item
				// before index 3, that item takes slot 2 and lands at -650 + 525 * 2 = 400.
				++nonShownItems;
                Debug.Log("Skipping item " + storeItems[i].productId);
                continue;
            }

            GameObject go = null;
            if (_shopItemPrefab != null)
                go = GameObject.Instantiate(_shopItemPrefab) as GameObject;
            if (go == null)
                continue;
            else if (_blacketMarketListPanel == null)
                continue;

            go.transform.parent = _blacketMarketListPanel.transform;
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = new Vector3((_startX + (_stepsX * (i - nonShownItems))), 0, 0);

            var findScript = go.GetComponent<ShopItem>();
            if (findScript == null)
                continue;
            else
            {
				if(findScript._durationContainer != null)
                    NGUITools.SetActive(findScript._durationContainer, false);
				if(findScript._buildButton != null)
                    NGUITools.SetActive(findScript._buildButton, true);

                if (findScript._constructionTimeLabel != null)
                    NGUITools.SetActive(findScript._constructionTimeLabel.gameObject, false);
            }

            // Non-human factions look up the same key with _ALIEN appended.
            if (GameManager.Instance.Faction == Faction.HUMANS) findScript.Name = Language.Get(storeItems[i].localizationKey, "Store");
            else findScript.Name = Language.Get(storeItems[i].localizationKey + "_ALIEN", "Store");

            PurchaseManager.StoreInfo si = new PurchaseManager.StoreInfo();
            // Premium currency names and descriptions come from the billing product info rather
            // than localization; without a PurchaseManager the default StoreInfo values are used.
            if(storeCategory == StoreCategory.PREMIUM_CURRENCY)
            {
                if (PurchaseManager.Instance)
                { 
                    si = PurchaseManager.Instance.GetProductInfo(storeItems[i].productId);
                }
                findScript.Name = si.title;
            } 	 

            if (findScript._icon != null)
            {
                findScript._icon.atlas = _blackMarketAtlas;
                findScript.SetIconSprite(GetSprite(storeItems[i].localizationKey));
            }
            if (GameManager.Instance.Faction == Faction.HUMANS) findScript.Info = Language.Get(storeItems[i].localizationKey + "_DESC", "Store");
            else findScript.Info = Language.Get(storeItems[i].localizationKey + "_DESC_ALIEN", "Store");

            if (storeCategory == StoreCategory.PREMIUM_CURRENCY)
            {
                findScript.Info = si.description;
            }
            // Shield items reuse the construction time label for the cooldown text, and their
            // description has {X} replaced by yield * 24, so a yield of 3 shows 72.
            if (storeCategory == StoreCategory.SHIELD)
            {
                NGUITools.SetActive(findScript._constructionTimeLabel.gameObject, true);
                int yield = storeItems[i].yield;
                findScript.Info = findScript.Info.Replace("{X}", (yield * 24).ToString());
                findScript._constructionTimeLabel.text = Language.Get("IMMUNITY_COOLDOWN", "Text").Replace("{X}", storeItems[i].cooldown.ToString());
            }
            if (findScript._amount != null)
                NGUITools.SetActive(findScript._amount.cachedGameObject, false);
            if (findScript._defensivePointIcon != null)
                NGUITools.SetActive(findScript._defensivePointIcon, false);

            if (findScript.Free != null)
                NGUITools.SetActive(findScript.Free.cachedGameObject, false);

            if (findScript.ImmunityContainer != null)
              NGUITools.SetActive(findScript.ImmunityContainer, false);

            // Check locked status
            if (TutorialsManager.Instance.IsBuildingShopCategoryLocked(category))
            {
                if (findScript._stupidRequirementLabel != null)
                    NGUITools.SetActive(findScript._stupidRequirementLabel.cachedGameObject, true);

                // Deactivate
                if (findScript._disabled != null)
                    NGUITools.SetActive(findScript._disabled.cachedGameObject, true);

                findScript.Requirement = string.Empty;
            }
            else
            {
                // Enable
                if (findScript._disabled != null)
                    NGUITools.SetActive(findScript._disabled.cachedGameObject, false);
                if (findScript._stupidRequirementLabel != null)
                    NGUITools.SetActive(findScript._stupidRequirementLabel.cachedGameObject, false);
            }

            if (findScript)
            {
                // Copies the store entry onto the ShopItem so its price, amount and purchase calls
                // work from these fields later.
                findScript.category = storeCategory; // IAP
                findScript.yield = storeItems[i].yield;
                findScript.currency = storeItems[i].currency;
                findScript.yieldtype = storeItems[i].yieldType;
                findScript.price = storeItems[i].price;
                findScript.formattedPrice = storeItems[i].formattedPrice;
                findScript.localizationKey = storeItems[i].localizationKey;
                findScript.productId = storeItems[i].productId;

                // Bonus is the extra yield over what the price would buy at the cheapest pack's
                // rate. If 1 buys 100 skulls, a pack at 10 giving 1500 has val 1000 and bonus 500,
                // so 50% is shown; one at 5 giving 600 gets 20% and its bonus badge is hidden.
                if (category == eBuildingShopCategory.SKULLS)
                {
                    NGUITools.SetActive(findScript._bonus, true);
                    float val = findScript.price * skullPerMoney;
                    float bonus = findScript.yield - val;
                    int procent = Mathf.RoundToInt((bonus / val) * 100);
                    if (findScript._bonusLabel != null)
                    {
                        if (procent > 25)
                            findScript._bonusLabel.text = procent + "%";
                        else
                            NGUITools.SetActive(findScript._bonus, false);
                    }
                }
            }

            if (findScript._blackMarketAmount != null)
            {
                NGUITools.SetActive(findScript._blackMarketAmount.cachedGameObject, true);

                // Shields show their yield as a count of days; other items show CalculateAmount in
                // thousands format.
                if (storeCategory == StoreCategory.SHIELD)
                    findScript._blackMarketAmount.text = findScript.yield + " " + Language.Get("DURATION_LONG_DAYS", "Text");
                else
                    findScript._blackMarketAmount.text = NumberFormat.ToThousandFormat(findScript.CalculateAmount());
            }

            switch (findScript.currency)
            {
                // In-game priced items show the skull icon and a whole-number price taken from
                // CalculatePrice.
                case StoreCurrency.PEARLS:
                    // Check cost label
                    if (findScript.Price)
                    {
                        // IAP or free
                        if (findScript._currencyIcon != null)
                            findScript._currencyIcon.spriteName = "Skulls_128px";
                        if (findScript._buttonBG != null)
                            findScript._buttonBG.spriteName = "Icon_BG_Sm_Orange_9Slice";

                        // Buildin gcost
                        int calcPrice = (int)findScript.CalculatePrice();
                        if (findScript.Price != null)
                            findScript.Price.text = calcPrice.ToString();

                        if (storeCategory == StoreCategory.SHIELD)
                        {
                            int yield = storeItems[i].yield;

                            // An immunity level still on cooldown hides its buy button and shows
                            // the time left until GameManager's cooldown end.
                            if (GameManager.Instance.IsImmunityOnCooldown(yield))
                            {
                                NGUITools.SetActive(findScript._buildButton, false);
                                DateTime cdTime = GameManager.Instance.GetImmunityCooldown(yield);
                                if (findScript.CooldownRemaining != null)
                                    findScript.CooldownRemaining.text = ToolKit.GetTimeAsShortStringLongNames(cdTime - NetworkManager.Now, false);
                            }
                            else
                            {
                                NGUITools.SetActive(findScript.ImmunityContainer, false);
                                NGUITools.SetActive(findScript._durationContainer, false);
                                NGUITools.SetActive(findScript._buildButton, true);
                                if (findScript._info != null)
                                    NGUITools.SetActive(findScript._info.gameObject, true);
                                if (findScript._name != null)
                                    NGUITools.SetActive(findScript._name.gameObject, true);
                                if (findScript._constructionTimeLabel != null)
                                    NGUITools.SetActive(findScript._constructionTimeLabel.gameObject, true);
                            }
                        }
                    }
                    break;
                // Real-money items show the store's formatted price string and hide the currency
                // icon, and the table is asked to lay itself out again since the label width
                // changes.
                case StoreCurrency.MONEY:
                    if (findScript.Price)
                    {
                        findScript.Price.text = findScript.formattedPrice;
						if (findScript._currencyIcon != null)
							NGUITools.SetActive(findScript._currencyIcon.cachedGameObject, false);

						if (findScript._table != null)
							findScript._table.repositionNow = true;
                    }
                    break;
            }

            // Check for buy 
            if (go != null && findScript != null && findScript._buildButton != null)
                findScript._buildButton.AddComponent<BuyPremiumButton>();

            // The level badge depends on the localization key: bronze for one day, gold for five,
            // hidden for three, and left as it is for any other key.
            if (category == eBuildingShopCategory.IMMUNITY && findScript._immunityLevel != null)
            {
                NGUITools.SetActive(findScript._immunityLevel.cachedGameObject, true);
                // Set level icon
                string item = storeItems[i].localizationKey;
                switch (item)
                {
                    case "1DAY_IMMUNITY":
                        findScript._immunityLevel.spriteName = "immunity_icon_bronze";
                        break;
                    case "3DAY_IMMUNITY":
                        NGUITools.SetActive(findScript._immunityLevel.cachedGameObject, false);
                        break;
                    case "5DAY_IMMUNITY":
                        findScript._immunityLevel.spriteName = "immunity_icon_gold";
                        break;
                    default:
                        break;
                }
            }
            // Added only after the item has been fully set up; the continue statements above skip
            // this.
            _shopitems.Add(go);
        }
        return _shopitems.Count > 0;
    }

    /// <summary>
    /// Updates already-built items without rebuilding the list. The currency shop recomputes prices
    /// and amounts; the immunity shop toggles between the cooldown view, with remaining cooldown
    /// and remaining shield time, and the normal buy view. Each item's button is then refreshed.
    /// </summary>
    internal void Refresh()
    {
        foreach (GameObject item in _shopitems)
        {
            if (item == null) continue;
            ShopItem shopItem = item.GetComponent<ShopItem>();
            if (shopItem)
            {
                if (_currentCategory == eBuildingShopCategory.CURRENCY)
                {
                    if (shopItem._price != null)
                        shopItem._price.text = shopItem.CalculatePrice().ToString();

                    if (shopItem._blackMarketAmount != null)
                        shopItem._blackMarketAmount.text = NumberFormat.ToThousandFormat(shopItem.CalculateAmount());
                }
                else if (_currentCategory == eBuildingShopCategory.IMMUNITY)
                {
                    // For immunity items yield is used as the level key for the cooldown lookups.
                    int level = shopItem.yield;

                    if (GameManager.Instance.IsImmunityOnCooldown(level))
                    {
                        NGUITools.SetActive(shopItem.ImmunityContainer, true);
                        NGUITools.SetActive(shopItem._buildButton, false);
                        if (shopItem._info != null)
                            NGUITools.SetActive(shopItem._info.gameObject, false);
                        if (shopItem._name != null)
                            NGUITools.SetActive(shopItem._name.gameObject, false);

                        DateTime readyTime = GameManager.Instance.GetImmunityCooldown(level);
                        if (shopItem.CooldownRemaining != null)
                            shopItem.CooldownRemaining.text = ToolKit.GetTimeAsString(readyTime - NetworkManager.Now);

                        // Shows the no-immunity text unless GameManager.ShieldEnd is still ahead
                        // of NetworkManager.Now, in which case it shows the remaining shield time.
                        string time = Language.Get("IMMUNITY_NONE", "Sheet1");
                        TimeSpan diff = GameManager.Instance.ShieldEnd - NetworkManager.Now;
                        if (diff > TimeSpan.Zero)
                            time = ToolKit.GetTimeAsShortString(diff, false);

                        if (shopItem.ImmunityRemaining != null)
                            shopItem.ImmunityRemaining.text = time;

                        if (shopItem._constructionTimeLabel != null)
                            NGUITools.SetActive(shopItem._constructionTimeLabel.gameObject, false);
                    }
                    else
                    {
                        NGUITools.SetActive(shopItem.ImmunityContainer, false);
                        NGUITools.SetActive(shopItem._durationContainer, false);
                        NGUITools.SetActive(shopItem._buildButton, true);
                        if (shopItem._info != null)
                            NGUITools.SetActive(shopItem._info.gameObject, true);
                        if (shopItem._name != null)
                            NGUITools.SetActive(shopItem._name.gameObject, true);
                        if (shopItem._constructionTimeLabel != null)
                            NGUITools.SetActive(shopItem._constructionTimeLabel.gameObject, true);
                    }
                }
                shopItem.RefreshButton();
            }
        }

		if(SF != null && SF.Free != null && SF.Free.gameObject != null && SF.Free.gameObject.activeSelf &&  GameManager.Instance.SamsungFreeUsed)
		{
			if(SF._buttonBG)
				SF._buttonBG.spriteName = "Button_CTA_Blue_9Slice";
			NGUITools.SetActive(SF.Free.gameObject, false);
			if(SF.Price != null)
			{
				NGUITools.SetActive(SF.Price.gameObject,true);
				SF.Price.SetDirty();
			}
		}
    }


    /// <summary>
    /// Fills the building list with the faction's buildings for a shop category, sorted so
    /// buildable ones come first. Each shown building gets a prefab copy with name, icons,
    /// owned/max count, build requirement, construction time and first-level price, and is
    /// registered in both item lists.
    /// </summary>
    internal void CreateNormalBuilding(eBuildingShopCategory category)
    {
        // Create items from category
        List<BuildingBaseData> buildingData = new List<BuildingBaseData>();
        BuildingManager.Instance.GetFactionBuildingsByShopCategory(ref buildingData, category, GameManager.Instance.Faction);
        // Uses the building overload of SortByPriority, which orders by buildability, not by store
        // priority alone.
        buildingData.Sort(SortByPriority);
        int nonShownItems = 0;
        var GM = GameManager.Instance;
        for (int i = 0; i < buildingData.Count; ++i)
        {
            if (buildingData[i] == null) continue;
            // Mansions, the four decoy towers and event buildings outside the current event are
            // skipped and counted, so later buildings move into the freed slots.
            if (BuildingManager.IsMansion(buildingData[i].BuildingType))
            {
                // this is here just in case it ever gets added to the store tables
                nonShownItems++;
                continue;
            }
            else if (buildingData[i].BuildingType == eBuildingType.DECOY_ANTI_AIR_TOWER)
            {
                // hide this from the store for now
                nonShownItems++;
                continue;
            }
            else if (buildingData[i].BuildingType == eBuildingType.DECOY_ARCHER_TOWER)
            {
                // hide this from the store for now
                nonShownItems++;
                continue;
            }
            else if (buildingData[i].BuildingType == eBuildingType.DECOY_CANNON_TOWER)
            {
                // hide this from the store for now
                nonShownItems++;
                continue;
            }
            else if (buildingData[i].BuildingType == eBuildingType.DECOY_VOODOO_TOWER)
            {
                // hide this from the store for now
                nonShownItems++;
                continue;
            }
            else if (buildingData[i].BuildingClass == eBuildingClass.EVENT && GM.currentEvent != buildingData[i].EventType)
            {
                nonShownItems++;
                continue;
            }

            GameObject go = GameObject.Instantiate(_shopBuildingItemPrefab) as GameObject;
            if (go == null) continue;

            go.transform.parent = _buildingListPanel.transform;
            go.transform.localScale = Vector3.one;
            // Buildings are laid out 450 apart from x = -718 at y = -123, so the first two shown
            // land at -718 and -268.
            go.transform.localPosition = new Vector3((-718 + (450 * (i - nonShownItems))), -123, 0);

            ShopItem tmpItem = go.GetComponent<ShopItem>();
            if (tmpItem == null) continue;
            // Lets the item call back into this menu, for example to reach SelectItem.
            tmpItem.buildingMenu = this;
            if (_shopitemlist != null)
                _shopitemlist.Add(tmpItem);

            NGUITools.SetActive(tmpItem._durationContainer, false);
            NGUITools.SetActive(tmpItem._buildButton, true);
            NGUITools.SetActive(tmpItem.ImmunityContainer, false);

            // The upper-cased name is also kept in _nameText, which SelectItem copies into the
            // detail panel.
            tmpItem.Name = GetName(buildingData[i]).ToUpperInvariant();
            tmpItem._nameText = GetName(buildingData[i]).ToUpperInvariant();
            if (tmpItem._AbName)
            {
                tmpItem._AbName.text = BuildingLocalization.GetBuildingAbbreviationName(buildingData[i].BuildingType);
            }

            int iconSize;
            if (tmpItem._icon != null)
            {
                // Alien players get the alien building atlas for both icon and highlight, and the
                // _alien suffix is removed from the sprite name; SHIELD_GENERATOR_ALIEN thus
                // becomes shield_generator_icon looked up in the alien atlas.
                if (GameManager.Instance != null && GameManager.Instance.Faction == Faction.ALIENS && QualitySetter.Instance.BuildingsReferenceAtlas_alien != null)
                {
                    tmpItem._icon.atlas = QualitySetter.Instance.BuildingsReferenceAtlas_alien;
                    if (tmpItem._icon_highlight != null)
                        tmpItem._icon_highlight.atlas = QualitySetter.Instance.BuildingsReferenceAtlas_alien;
                }

                tmpItem.SetIconSprite(GetSprite(buildingData[i].BuildingType).Replace("_alien", string.Empty));

                if (tmpItem._icon_highlight != null)
                {
                    // The highlight sprite shares the icon's name with _Highlight appended.
                    tmpItem._icon_highlight.spriteName = tmpItem._icon.spriteName + "_Highlight";
                    iconSize = 300; // Need to hardset value to be same as icons in HUD

                    // Scales the highlight from its native size to 300 wide, keeping proportions.
                    // A native 200 x 400 sprite becomes 300 x 600; being taller than wide and over
                    // 300, it is then set to 300 high with the aspect ratio based on height.
                    tmpItem._icon_highlight.MakePixelPerfect();
                    tmpItem._icon_highlight.height = (int)(((float)tmpItem._icon_highlight.height / (float)tmpItem._icon_highlight.width) * iconSize);
                    tmpItem._icon_highlight.width = iconSize;
                    if (tmpItem._icon_highlight.height > tmpItem._icon_highlight.width
                        && tmpItem._icon_highlight.height > iconSize)
                    {
                        tmpItem._icon_highlight.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
                        tmpItem._icon_highlight.height = iconSize;
                    }
                }
            }

            if (tmpItem.Info != null)
                tmpItem.Info = Language.Get(BuildingLocalization.GetBuildingDescription(buildingData[i].BuildingType), "Buildings");

            if (tmpItem._defensivePointIcon)
                NGUITools.SetActive(tmpItem._defensivePointIcon, false);

            // Amount
            int curr = BuildingManager.Instance.GetAmountOfBuilding(buildingData[i].BuildingType, true);
            int max = BuildingManager.Instance.GetMaxAmountOfBuilding(buildingData[i].BuildingType);
            tmpItem.Amount = curr + "/" + max;

            bool canBuild = BuildingManager.Instance.CanBuild(buildingData[i].BuildingType, 0);
            string reason = BuildingManager.Instance.GetDisabledReason(buildingData[i].BuildingType);
            // The build button stays active either when the building can be built or when no
            // disabled reason is given; only a non-empty reason shows the requirement and disables
            // the item.
            if (canBuild || reason == string.Empty)
            {
                NGUITools.SetActive(tmpItem._stupidRequirementLabel.cachedGameObject, false);

                // Deactivate
                NGUITools.SetActive(tmpItem._disabled.cachedGameObject, false);
                NGUITools.SetActive(tmpItem._buildButton, true);
            }
            else
            {
                NGUITools.SetActive(tmpItem._stupidRequirementLabel.cachedGameObject, true);
                tmpItem.Requirement = reason;

                // Deactivate
                NGUITools.SetActive(tmpItem._disabled.cachedGameObject, true);
                NGUITools.SetActive(tmpItem._buildButton, false);
            }

            BuildingLevel buildingLevel = BuildingManager.Instance.GetBuildingLevelDataFor(buildingData[i].BuildingType, 1);
            if (buildingLevel != null && tmpItem.ConstructionTimeLabel != null)
            {
                // Level-1 build time is divided by 60 into minutes. For 45 the label is 45 and the
                // seconds label; 1.5 minutes is shown as a decimal with the minute label; 5400
                // gives 90 minutes, so mins = 30, hours = 1, days = 0, shown as hour and minute
                // parts.
                float minutes = (int)buildingLevel.buildingtime / 60f;
                if (minutes < 1)
                {
                    tmpItem.ConstructionTimeLabel = ((int)(minutes * 60)) + " " + Language.Get("DURATION_SECOND", "Text");
                }
                else if (minutes >= 60)
                {
                    int mins = (int)minutes % 60;
                    int hours = (int)minutes / 60;
                    int days = hours / 24;
                    tmpItem.ConstructionTimeLabel = (days == 0 ? "" : days + " " + Language.Get("DURATION_DAY", "Text") + " ")
                                                  + (hours == 0 ? "" : hours + " " + Language.Get("DURATION_HOUR", "Text") + " ")
                                                  + (mins == 0 ? "" : mins + " " + Language.Get("DURATION_MINUTE", "Text") + " ");
                }
                else
                {
                    tmpItem.ConstructionTimeLabel = minutes + " " + Language.Get("DURATION_MINUTE", "Text");
                }
            }

            bool canAfford = true;

            PriceData data;
            // Carpenters are priced by how many already exist: with two owned, the price for level
            // 3 is shown.
            if (BuildingManager.IsCarpenter(buildingData[i].BuildingType))
            {
                data = BuildingManager.Instance.GetPriceForLevel(buildingData[i].BuildingType,
                                BuildingManager.Instance.GetCarpenterAmount() + 1);
            }
            else
            {
                data = BuildingManager.Instance.GetPriceForLevel(buildingData[i].BuildingType, 1);
            }

            int priceGold;
            int priceRum;
            int priceCredit;
            int PearlsCost;
            data.TryGetPrice(InGameCurrency.RUM, out priceRum);
            data.TryGetPrice(InGameCurrency.GOLD, out priceGold);
            data.TryGetPrice(InGameCurrency.SKULLS, out priceCredit);
            data.TryGetPrice(InGameCurrency.PEARLS, out PearlsCost);
            // Set icon

            bool priceIsFree = false;
            // A building counts as free when its gold, rum and skull prices are all below 1.
            if (priceGold < 1 && priceRum < 1 && priceCredit < 1)
                priceIsFree = true;

            // Initialize
            if (priceIsFree)
            {
                if (go != null && tmpItem != null)
                {
                    if (tmpItem.Free != null && tmpItem.Free.cachedGameObject != null)
                    {
                    
				#region Flashyfy cost button
					tmpItem.Free.text = Language.Get("LEADER_SELECT_FREE", "Text");
					
					tmpItem.Free.color = Color.white;
					
					// Adds a ping-pong scale tween between 1 and 1.25 over one second so the free
					// label pulses.
					TweenScale tween = tmpItem.Free.cachedGameObject.AddComponent<TweenScale>();
					if(tween != null)
					{
						tween.from = new Vector3(1f, 1f,1f);
						tween.to = new Vector3(1.25f, 1.25f, 1.25f);
						tween.duration =1f;
						tween.style = UITweener.Style.PingPong;
						tween.method = UITweener.Method.BounceOut;
						tween.ResetToBeginning();
						tween.enabled = true;
						tween.PlayForward();
					}
				#endregion
                    }
                    
                    if (tmpItem.Free != null)
                        NGUITools.SetActive(tmpItem.Free.cachedGameObject, true);
                    if (tmpItem.Price != null)
                        NGUITools.SetActive(tmpItem.Price.cachedGameObject, false);
                    if (tmpItem._currencyIcon != null)
                        NGUITools.SetActive(tmpItem._currencyIcon.cachedGameObject, false);


                    if(tmpItem._buttonBG != null)
                        tmpItem._buttonBG.spriteName = "Icon_BG_Sm_Orange_9Slice";
                }
            }
            else
            {
                int cost = 0;
                // Gold wins over rum, and rum over skulls: the first currency with a positive
                // price sets the icon, the cost and the affordability check against the player's
                // stock.
                if (priceGold > 0)
                {
                    canAfford = priceGold <= GameManager.Instance.GetGoldAmount();
                    if (tmpItem._currencyIcon)
                        tmpItem._currencyIcon.spriteName = "Gold_128px";
                    if (tmpItem._buttonBG)
                        tmpItem._buttonBG.spriteName = "Icon_BG_Sm_Orange_9Slice";
                    cost = priceGold;
                }
                else if (priceRum > 0)
                {
                    canAfford = priceRum <= GameManager.Instance.GetRumAmount();
                    if (tmpItem._currencyIcon)
                        tmpItem._currencyIcon.spriteName = "Rum_128px";
                    if (tmpItem._buttonBG)
                        tmpItem._buttonBG.spriteName = "Icon_BG_Sm_Orange_9Slice";
                    cost = priceRum;
                }
                else {
                    canAfford = priceCredit <= GameManager.Instance.Skulls;
                    if (tmpItem._currencyIcon)
                        tmpItem._currencyIcon.spriteName = "Skulls_128px";
                    if (tmpItem._buttonBG)
                        tmpItem._buttonBG.spriteName = "Icon_BG_Sm_Orange_9Slice";
                    cost = priceCredit;
                }


                if (go != null && tmpItem != null)
                {
                    if (tmpItem.Free != null)
                        NGUITools.SetActive(tmpItem.Free.cachedGameObject, false);
                    if (tmpItem.Price != null)
                    {
                        NGUITools.SetActive(tmpItem.Price.cachedGameObject, true);
                        tmpItem.price = cost;
                        tmpItem.Price.text = cost.ToString();
                        // A price the player cannot currently pay is shown in red.
                        if (!canAfford)
                            tmpItem.Price.color = Color.red;
                        else
                            tmpItem.Price.color = Color.white;
                    }
                }
            }

            if (tmpItem)
            {
                tmpItem.RefreshButton();
            }

            if (go != null && tmpItem != null)
            {
                tmpItem._buildingType = buildingData[i].BuildingType;
                // Passes the building type to the TutorialElement on the child named
                // selectionBackGround, so tutorials can point at this item by type.
                tmpItem.transform.FindChild("selectionBackGround").GetComponent<TutorialElement>().descriptor.buildingType = tmpItem._buildingType;
            }
            _shopitems.Add(go);
        }
    }

    /// <summary>
    /// Picks the shown item with the lowest price and a positive yield and returns its yield
    /// divided by that price; real-money items priced at zero or below and hidden items are
    /// ignored. lowestPrice is updated through the ref argument.
    /// </summary>
    private float GetSkullPerMoney(List<StoreData> storeItems, ref float lowestPrice)
    {
        float skullPerMoney = 0f;
        foreach (StoreData item in storeItems)
        {
            if (item == null) continue;
            if (item.currency == StoreCurrency.MONEY && item.price <= 0f)
            {
                Debug.Log("Not showing item " + item.productId + " because price is " + item.price);
                continue;
            }

            if (item.showInStore == false)
                continue;

            if ((lowestPrice < 0f || item.price < lowestPrice) && item.yield > 0)
            {
                lowestPrice = item.price;
                skullPerMoney = item.yield;
            }

        }

        return skullPerMoney / lowestPrice;
    }

    public string GetName(BuildingBaseData buildingBase)
    {
        return Language.Get(BuildingLocalization.GetBuildingName(buildingBase.BuildingType,true), "Buildings");
    }

    /// <summary>
    /// Builds an icon sprite name from the enum name in lower case plus _icon, so
    /// DECOY_CANNON_TOWER gives decoy_cannon_tower_icon; both rifle tower types share
    /// archer_tower_icon.
    /// </summary>
    public string GetSprite(eBuildingType buildingType)
    {
        string name = string.Empty;
        switch (buildingType)
        {
            case eBuildingType.RIFLE_TOWER:
            case eBuildingType.RIFLE_TOWER_ALIEN: name = "archer_tower"; break;
            default:
                name = buildingType.ToString().ToLower();
                    break;
        }

        name += "_icon";
        return name;
    }

    /// <summary>
    /// Maps a store item's localization key to its black-market atlas sprite; any unlisted key gets
    /// market_gold_3.
    /// </summary>
    public static string GetSprite(string text)
    {
        switch(text)
        {
            case "MOUNTAIN_OF_GOLD": return "market_gold_3";
            case "CHEST_OF_GOLD": return "market_gold_2";
            case "BAG_OF_GOLD": return "market_gold_1";
            case "STOCKPILE_OF_RUM": return "market_rum_3";
            case "BARREL_OF_RUM": return "market_rum_2";
            case "JUG_OF_RUM": return "market_rum_1";
            case "CHAMBER_OF_SKULLS": return "market_skulls_5";
            case "CHEST_OF_SKULLS": return "market_skulls_4";
            case "CRATE_OF_SKULLS": return "market_skulls_3";
            case "BAG_OF_SKULLS": return "market_skulls_2";
            case "BUNCH_OF_SKULLS": return "market_skulls_1_5";
            case "TINY_AMOUNT_OF_SKULLS": return "market_skulls_1";
            case "1DAY_IMMUNITY": return "icon_market_immunity_1day";
            case "3DAY_IMMUNITY": return "icon_market_immunity_3day";
            case "5DAY_IMMUNITY": return "icon_market_immunity_5day";
            default: return "market_gold_3";
        }
    }

    /// <summary>
    /// Reads the Locked flag that CheckUnlock set on the full-size button for the category;
    /// categories without a button case are never locked here.
    /// </summary>
    private bool CheckCategoryLocked(eBuildingShopCategory category)
    {
        switch (category)
        {
            case eBuildingShopCategory.ATTACK: return _attack.Locked;
            case eBuildingShopCategory.DEFENSE: return _defense.Locked;
            case eBuildingShopCategory.PRODUCTION: return _production.Locked;
            case eBuildingShopCategory.CURRENCY: return _currency.Locked;
            case eBuildingShopCategory.IMMUNITY: return _immunity.Locked;
            case eBuildingShopCategory.SKULLS: return _skulls.Locked;
            default: return false;
        }
    }

    /// <summary>
    /// Clears the highlight on each small button and on the full-size video-ads button, then
    /// switches on the one for the selected category, if any.
    /// </summary>
    private void SetCorrectHighlight(eBuildingShopCategory category)
    {
        if (_attackSmall != null) NGUITools.SetActive(_attackSmall._highlight, false);
        if (_defenseSmall != null) NGUITools.SetActive(_defenseSmall._highlight, false);
        if (_productionSmall != null) NGUITools.SetActive(_productionSmall._highlight, false);
        if (_currencySmall != null) NGUITools.SetActive(_currencySmall._highlight, false);
        if (_immunitySmall != null) NGUITools.SetActive(_immunitySmall._highlight, false);
        if (_skullsSmall != null) NGUITools.SetActive(_skullsSmall._highlight, false);
        if (_videoAds != null) NGUITools.SetActive(_videoAds._highlight, false);

        switch (category)
        {
            case eBuildingShopCategory.ATTACK: if (_attackSmall != null) NGUITools.SetActive(_attackSmall._highlight, true); break;
            case eBuildingShopCategory.DEFENSE: if (_defenseSmall != null) NGUITools.SetActive(_defenseSmall._highlight, true); break;
            case eBuildingShopCategory.PRODUCTION: if (_productionSmall != null) NGUITools.SetActive(_productionSmall._highlight, true); break;
            case eBuildingShopCategory.CURRENCY: if (_currencySmall != null) NGUITools.SetActive(_currencySmall._highlight, true); break;
            case eBuildingShopCategory.IMMUNITY: if (_immunitySmall != null) NGUITools.SetActive(_immunitySmall._highlight, true); break;
            case eBuildingShopCategory.SKULLS: if (_skullsSmall != null) NGUITools.SetActive(_skullsSmall._highlight, true); break;
            case eBuildingShopCategory.VIDEO_ADS: if (_videoAds != null) NGUITools.SetActive(_videoAds._highlight, true); break;
            default: break;
        }
    }

    /// <summary>
    /// Shows or hides the main-page category buttons together; the back button takes the opposite
    /// state, gated by displayBackButton. The small HUD buttons are hidden in either case.
    /// </summary>
    private void ShowMainButtons(bool display)
    {
        if (_defense != null) NGUITools.SetActive(_defense.gameObject, display);
        if (_production != null) NGUITools.SetActive(_production.gameObject, display);
        if (_currency != null) NGUITools.SetActive(_currency.gameObject, display);
        if (_immunity != null) NGUITools.SetActive(_immunity.gameObject, display);
        if (_skulls != null) NGUITools.SetActive(_skulls.gameObject, display);
        if (_support != null) NGUITools.SetActive(_support, display);
        if (_backButton != null) NGUITools.SetActive(_backButton.gameObject, !display && displayBackButton);

        if (_defenseSmall != null) NGUITools.SetActive(_defenseSmall.gameObject, false);
        if (_productionSmall != null) NGUITools.SetActive(_productionSmall.gameObject, false);
        if (_currencySmall != null) NGUITools.SetActive(_currencySmall.gameObject, false);
        if (_immunitySmall != null) NGUITools.SetActive(_immunitySmall.gameObject, false);
        if (_skullsSmall != null) NGUITools.SetActive(_skullsSmall.gameObject, false);

        if (_supportSmall != null) NGUITools.SetActive(_supportSmall, false);
    }

    /// <summary>
    /// Destroys every list item GameObject and empties both lists; _shopitemlist only holds
    /// components of those same objects, so it is cleared rather than destroyed.
    /// </summary>
    private void ClearItemsList()
    {
        if (_shopitemlist != null)
            _shopitemlist.Clear();
        if (_shopitems != null)
        {
            foreach (GameObject item in _shopitems)
            {
                Destroy(item);
            }
            _shopitems.Clear();
        }
    }

    /// <summary>
    /// Orders buildings so buildable ones come first, sorted by ascending Priority, and the rest
    /// follow by ascending disable priority. A buildable building with priority 5 thus precedes any
    /// non-buildable one, even one with priority 1.
    /// </summary>
    private int SortByPriority(BuildingBaseData x, BuildingBaseData y)
    {
        bool canXbuild = BuildingManager.Instance.CanBuild(x.BuildingType, 0);
        bool canYbuild = BuildingManager.Instance.CanBuild(y.BuildingType, 0);

        int disablePrioX = BuildingManager.Instance.GetDisablePriority(x.BuildingType), disablePrioY = BuildingManager.Instance.GetDisablePriority(y.BuildingType);

        if (canXbuild == canYbuild)
        {
            if (canXbuild)
            {
                return x.Priority - y.Priority; 
            }
            return disablePrioX - disablePrioY; 
        }
        else
        {
            if (canXbuild)
                return -1;
            return 1;
        }
    }

    /// <summary>
    /// Store items are ordered by ascending priority only.
    /// </summary>
    private int SortByPriority(StoreData x, StoreData y)
    {
        return x.priority - y.priority;
    }

    /// <summary>
    /// Reports whether the small HUD button of a category is in the selected state; any category
    /// without such a button gives false.
    /// </summary>
    public bool ActiveCategory(eBuildingShopCategory buildingCategory)
    {
        switch(buildingCategory)
        {
            case eBuildingShopCategory.ATTACK: return _attackSmall != null && _attackSmall.Selected;
            case eBuildingShopCategory.DEFENSE: return _defenseSmall != null && _defenseSmall.Selected;
            case eBuildingShopCategory.PRODUCTION: return _productionSmall != null && _productionSmall.Selected;
            case eBuildingShopCategory.CURRENCY: return _currencySmall != null && _currencySmall.Selected;
            case eBuildingShopCategory.IMMUNITY: return _immunitySmall != null && _immunitySmall.Selected;
            case eBuildingShopCategory.SKULLS: return _skullsSmall != null && _skullsSmall.Selected;
            case eBuildingShopCategory.VIDEO_ADS: return _videoAdsSmall != null && _videoAdsSmall.Selected;
        }
        return false;
    }


    /// <summary>
    /// Fills the production side panel for a clicked building: highlight mask on this item only,
    /// name, description, build time, cost and build button. Defense stats are added while the
    /// defense block is active. Does nothing without a production menu or item.
    /// </summary>
    public void SelectItem(ShopItem item)
    {
        if (!productionMenu || item == null)
            return;

        if (productionMenu.inofoPanel != null)
            productionMenu.inofoPanel.SetActive(true);

        if (_shopitemlist != null && _shopitemlist.Count > 0)
        {
            for (int x = 0; x < _shopitemlist.Count; x++)
            {
                if (_shopitemlist[x] != null && _shopitemlist[x].HighLightMask != null)
                    _shopitemlist[x].HighLightMask.SetActive(_shopitemlist[x] == item);
            }
        }

        if (productionMenu.BuildingName)
            productionMenu.BuildingName.text = item._nameText;
        if (productionMenu.Discription)
            productionMenu.Discription.text = item._infoText;
        if (productionMenu.BuildingTime)
            productionMenu.BuildingTime.text = item._constructionTimeText;

        if (productionMenu.CostIcon)
        {
            if (item._currencyIcon != null)
                productionMenu.CostIcon.spriteName = item._currencyIcon.spriteName;
            productionMenu.CostIcon.MakePixelPerfect();
        }
        if (productionMenu.CostText)
            productionMenu.CostText.text = item.price.ToString();

        // A price of zero clears the cost icon and shows the localized free text instead.
        if (item.price == 0)
        {
            if (productionMenu.CostIcon)
                productionMenu.CostIcon.spriteName = string.Empty;

            if (productionMenu.CostText)
                productionMenu.CostText.text = Language.Get("PRICE_LABEL_FREE", "Text");
        }

        if (productionMenu.BuildButton)
        {
            var curr = BuildingManager.Instance.GetAmountOfBuilding(item._buildingType, true);
            var max = BuildingManager.Instance.GetMaxAmountOfBuilding(item._buildingType);
            var canbuild = BuildingManager.Instance.CanBuild(item._buildingType, 0);
			// The panel's build button is shown only when the building can be built and the owned
			// count is below the maximum.
			productionMenu.BuildButton.gameObject.SetActive(canbuild && curr < max);
            productionMenu.BuildButton.buildingType = item._buildingType;

            var desc = productionMenu.BuildButton.GetComponent<TutorialElement>() as TutorialElement;
            if (desc)
            {
                desc.descriptor.buildingType = item._buildingType;
            }
        }

        if (productionMenu.DefenceDetail.activeSelf)
        {
            BuildingLevel lvl = BuildingManager.Instance.GetBuildingLevelDataFor(item._buildingType, 1);

            // Shield generators hide the attack speed and damage rows; every other building shows
            // them.
            if (item._buildingType == eBuildingType.SHIELD_GENERATOR || item._buildingType == eBuildingType.SHIELD_GENERATOR_ALIEN)
            {
                if (productionMenu.AttackSpeedObject != null)
                    productionMenu.AttackSpeedObject.SetActive(false);
                if (productionMenu.AttackSpeedTitle != null)
                    productionMenu.AttackSpeedTitle.SetActive(false);
                if (productionMenu.DamageObject != null)
                    productionMenu.DamageObject.SetActive(false);
                if (productionMenu.DamageTitle != null)
                    productionMenu.DamageTitle.SetActive(false);
            }
            else
            {
                if (productionMenu.AttackSpeedObject != null)
                    productionMenu.AttackSpeedObject.SetActive(true);
                if (productionMenu.AttackSpeedTitle != null)
                    productionMenu.AttackSpeedTitle.SetActive(true);
                if (productionMenu.DamageObject != null)
                    productionMenu.DamageObject.SetActive(true);
                if (productionMenu.DamageTitle != null)
                    productionMenu.DamageTitle.SetActive(true);
            }

            if (productionMenu.AtackSpeed != null)
            {
                // Level-1 attack speed is bucketed into five labels: below 0.5, up to 0.9, up to
                // 1.15, up to 1.5, and above; 1.0 gives the average label.
                if (lvl.attackspeed < 0.50f)
                {
                    productionMenu.AtackSpeed.text = Language.Get("BUILDING_UI_SPEED_VERY_SLOW", "Buildings");
                }
                else if (lvl.attackspeed >= 0.50f && lvl.attackspeed < 0.90f )
                {
                    productionMenu.AtackSpeed.text = Language.Get("BUILDING_UI_SPEED_SLOW", "Buildings");
                }
                else if (lvl.attackspeed >= 0.90f && lvl.attackspeed < 1.15f)
                {
                    productionMenu.AtackSpeed.text = Language.Get("BUILDING_UI_SPEED_AVERAGE", "Buildings");
                }
                else if (lvl.attackspeed >= 1.15f && lvl.attackspeed < 1.50f)
                {
                    productionMenu.AtackSpeed.text = Language.Get("BUILDING_UI_SPEED_FAST", "Buildings");
                }
                else
                {
                    productionMenu.AtackSpeed.text = Language.Get("BUILDING_UI_SPEED_VERY_FAST", "Buildings");
                }
            }

            if (productionMenu.Damage != null)
                productionMenu.Damage.text = lvl.damage.ToString();

            if (productionMenu.Range != null)
                productionMenu.Range.text = lvl.range.ToString();

            if (productionMenu.HitPoint != null)
                productionMenu.HitPoint.text = lvl.hitpoints.ToString();
        }
    }

    /// <summary>
    /// Resets the panel animation on each full-size button that has one and shows all add buttons
    /// on the resource bar again.
    /// </summary>
    public void ResetButtonUI()
    {
        PanelAnimation anim = null;
        if (_defense != null) anim = _defense.GetComponent<PanelAnimation>();
        if (anim != null) anim.ResetUI();

        if (_production != null) anim = _production.GetComponent<PanelAnimation>();
        if (anim != null) anim.ResetUI();

        if (_currency != null) anim = _currency.GetComponent<PanelAnimation>();
        if (anim != null) anim.ResetUI();

        if (_immunity != null) anim = _immunity.GetComponent<PanelAnimation>();
        if (anim != null) anim.ResetUI();

        if (_skulls != null) anim = _skulls.GetComponent<PanelAnimation>();
        if (anim != null) anim.ResetUI();

        if (_settings != null) anim = _settings.GetComponent<PanelAnimation>();
        if (anim != null) anim.ResetUI();

        if (resourceBar)
            resourceBar.DisplayAllAddButtons(true);
    }
}
