/*
 * Builds the Easter event store page. On Start it records the scroll panel's position, and Init
 * fills a grid with one shop-item prefab instance per store entry in the EVENT_EASTER category.
 * Entries are sorted by priority and filtered. Each item's labels, icon, buy button, sound and
 * price colour are then set from its StoreData and from the player's balances and boost end times
 * held by GameManager. Created objects are kept in _shopitems, which RefreshItems walks to
 * recolour prices and OnDestroy empties by destroying them.
 */
using UnityEngine;
using DeltaDNA;
using System.Collections.Generic;

public class SpecialStoreTab : MonoBehaviour
{
    public GameObject _buildingListPanel;
    public UIDraggablePanel _buildingScrollPanel;
    public UIGrid _buildingGrid;
    public GameObject _shopItemPrefab;

    /// <summary>
    /// Holds every prefab instance Init creates; Init only appends to it, and ClearItemsList is
    /// where these objects are destroyed.
    /// </summary>
    List<GameObject> _shopitems = new List<GameObject>();

    Vector3 StartPosition = Vector3.zero;
    /// <summary>
    /// Layout in grid-local units: the n-th shown item (counting from 0) is placed at x = _startX +
    /// _stepsX * n, so with these defaults the first three sit at -550, -25 and 500.
    /// </summary>
    public int _startX = -550;
    public int _stepsX = 525;


    void Start()
    {
        // Captured before Init runs, so Init can pass the same position to MoveToCR both before
        // and after it builds the list.
        StartPosition = _buildingScrollPanel.transform.localPosition;

        Init();
    }

    void OnDestroy()
    {
        ClearItemsList();
    }

    void ClearItemsList()
    {
        if (_shopitems == null) return;

        foreach (var i in _shopitems)
            Destroy(i);

        _shopitems.Clear();
    }

    /// <summary>
    /// Maps an item's localization key to an icon sprite name; any key not listed, including null,
    /// falls through to the default "market_gold_3".
    /// </summary>
    public static string GetSprite(string text)
    {
        switch (text)
        {
            case "PILE_OF_EASTER_EGGS":
                return "Easter_PileOfEggs_Icon";

            case "BASKET_OF_EASTER_EGGS":
                return "Easter_BasketOfEggs_Icon";

            case "SACK_OF_EASTER_EGGS":
                return "Easter_SackOfEggs_Icon";

            case "EASTER_GOLD_BOOST":
                return "Easter_GoldBoost_Icon";

            case "EASTER_RUM_BOOST":
                return "Easter_RumBoost_Icon";

            default:
                return "market_gold_3";
        }
    }

    internal void Init()
    {
        _buildingScrollPanel.MoveToCR(StartPosition);
        // This is the list stored in GameManager, not a copy, so the Sort below reorders the
        // shared store data in place.
        List<StoreData> items = GameManager.Instance.StoreDatas[StoreCategory.EVENT_EASTER];

        // Sorts ascending by priority because SortByPriority returns x.priority - y.priority;
        // priorities 5 and 2 give 3, so the entry with 2 comes first.
        items.Sort(new System.Comparison<StoreData>(this.SortByPriority));

        // Counts entries skipped for showInStore being false, so later shown entries move left to
        // close the gap.
        int cnt = 0;

        for (int i = 0; i < items.Count; i++)
        {
            // if special items don't have a price, disable showing them in the store
            if (items[i].currency == StoreCurrency.MONEY && items[i].price < 0)
            {
                Debug.Log("Not showing item " + items[i].productId + " because price is " + items[i].price);
                continue;
            }

            if (!items[i].showInStore)
            {
                cnt++;
                continue;
            }

            GameObject newItem = Instantiate(_shopItemPrefab) as GameObject;
            newItem.transform.parent = _buildingGrid.transform;
            newItem.transform.localScale = Vector3.one;
            // With one hidden entry before index 3, the item lands at -550 + 525 * (3 - 1) = 500.
            newItem.transform.localPosition = new Vector3(_startX + (_stepsX * (i - cnt)), 0, 0);

            ShopItem item = newItem.GetComponent<ShopItem>();

            if (newItem != null && item != null)
                item.Name = Language.Get(items[i].localizationKey, "Store");
            // Only icons that carry KeepSpriteAspectRatio take their sprite from GetSprite; other
            // icons keep the prefab's sprite.
            if (newItem != null && item != null && item._icon.gameObject.GetComponent<KeepSpriteAspectRatio>() != null)
            {
                item._icon.spriteName = GetSprite(items[i].localizationKey);
                // Free lets MakePixelPerfect size the widget to the sprite's native size.
                // Switching to BasedOnHeight and setting height 300 then scales the width by the
                // native aspect, so a 200x100 sprite becomes 600x300.
                item._icon.keepAspectRatio = UIWidget.AspectRatioSource.Free;
                item._icon.MakePixelPerfect();
                item._icon.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
                item._icon.height = 300;
            }

            // The description key is the item key with "_DESC" appended, e.g.
            // EASTER_GOLD_BOOST_DESC.
            if (newItem != null && item != null)
                item.Info = Language.Get(items[i].localizationKey + "_DESC", "Store");

            // Hides parts of the shared shop-item prefab that this store page does not use.
            NGUITools.SetActive(item._constructionTimeLabel.gameObject, false);
            NGUITools.SetActive(item._amount.gameObject, false);
            NGUITools.SetActive(item._defensivePointIcon, false);
            NGUITools.SetActive(item._disabled.gameObject, false);
            NGUITools.SetActive(item._stupidRequirementLabel.gameObject, false);

            // Copies StoreData onto the ShopItem; the branches below read item.currency,
            // item.yieldtype and item.price, so this copy has to come first.
            if (item)
            {
                item.category = StoreCategory.EVENT_EASTER;
                item.yield = items[i].yield;
                item.currency = items[i].currency;
                item.yieldtype = items[i].yieldType;
                item.price = items[i].price;
                item.formattedPrice = items[i].formattedPrice;
                item.localizationKey = items[i].localizationKey;
                item.productId = items[i].productId;
            }

            if (newItem != null && item != null && item._buildButton != null)
            {
                // For SPECIAL items, a gold or rum buff whose end time is still after the server
                // time hides the buy button and shows a countdown in its place.
                if (item.currency == StoreCurrency.SPECIAL)
                {
                    // Boost yields special handling
                    if (item.yieldtype == InGameCurrency.GOLD && GameManager.Instance.SpecialGoldBuffEndTime > NetworkManager.Now)
                    {
                        NGUITools.SetActive(item._durationContainer, true);
                        NGUITools.SetActive(item._buildButton, false);
                        // Remaining time is the buff end time minus NetworkManager.Now, shown in
                        // hours and minutes.
                        System.TimeSpan ts = GameManager.Instance.SpecialGoldBuffEndTime.Subtract(NetworkManager.Now);
                        item._durationLabel.text = ToolKit.GetTimeAsStringHoursMinutesOnly(ts);
                    }
                    else if (item.yieldtype == InGameCurrency.RUM && GameManager.Instance.SpecialRumBuffEndTime > NetworkManager.Now)
                    {
                        NGUITools.SetActive(item._durationContainer, true);
                        NGUITools.SetActive(item._buildButton, false);
                        System.TimeSpan ts = GameManager.Instance.SpecialRumBuffEndTime.Subtract(NetworkManager.Now);
                        item._durationLabel.text = ToolKit.GetTimeAsStringHoursMinutesOnly(ts);
                    }
                    else
                    {
                        NGUITools.SetActive(item._durationContainer, false);
                        NGUITools.SetActive(item._buildButton, true);

                        BuyPremiumButton buyButton = item._buildButton.AddComponent<BuyPremiumButton>();
                        if (buyButton)
                            buyButton.currency = StoreCurrency.SPECIAL;
                        if (item._buildButton.GetComponent<UIPlaySound>())
                        {
                            // Picks the boost sound by yield type; for any other yield snd stays
                            // empty and the prefab's clip is left unchanged.
                            string snd = string.Empty;
                            if (item.yieldtype == InGameCurrency.GOLD)
                                snd = "SFX/gold_boost";
                            else if (item.yieldtype == InGameCurrency.RUM)
                                snd = "SFX/rum_boost";

                            if (snd != string.Empty)
                                item._buildButton.GetComponent<UIPlaySound>().audioClip = Resources.Load(snd) as AudioClip;
                        }
                    }

                    NGUITools.SetActive(item._blackMarketAmount.gameObject, true);
                    // Shows the yield as a percentage bonus, e.g. yield 25 displays "+25%".
                    item._blackMarketAmount.text = "+" + item.yield.ToString() + "%";
                }
                else
                {
                    // Every non-SPECIAL item gets a visible buy button with a SKULLS
                    // BuyPremiumButton and the egg purchase sound, and its yield shown as a plain
                    // number.
                    NGUITools.SetActive(item._durationContainer, false);
                    NGUITools.SetActive(item._buildButton, true);
                    NGUITools.SetActive(item._blackMarketAmount.gameObject, true);
                    item._blackMarketAmount.text = item.yield.ToString(); ;

                    BuyPremiumButton buyButton = item._buildButton.AddComponent<BuyPremiumButton>();
                    if (buyButton)
                        buyButton.currency = StoreCurrency.SKULLS;
                    if (item._buildButton.GetComponent<UIPlaySound>())
                        item._buildButton.GetComponent<UIPlaySound>().audioClip = Resources.Load("SFX/easter_purchase_eggs") as AudioClip;
                }
            }

            // Price turns red when it exceeds the balance in that currency: a price of 50 with 40
            // Skulls is red, while 40 with 40 is white. Items in any other currency keep the
            // prefab's price styling.
            if (item.currency == StoreCurrency.SKULLS)
            {
                if (item.Price)
                {
                    item._currencyIcon.spriteName = "Skulls_128px";
                    item._buttonBG.spriteName = "upgrade_button_purple";
                    item.Price.text = item.price.ToString();

                    if (item.price > GameManager.Instance.Skulls)
                        item.Price.color = Color.red;
                    else
                        item.Price.color = Color.white;
                }
            }
            else if (item.currency == StoreCurrency.SPECIAL)
            {
                if (item.Price)
                {
                    item._currencyIcon.spriteName = "Easter_Currency_Icon";
                    item._buttonBG.spriteName = "Icon_BG_Sm_Orange_9Slice";
                    item.Price.text = item.price.ToString();

                    if (item.price > GameManager.Instance.SpecialCurrency)
                        item.Price.color = Color.red;
                    else
                        item.Price.color = Color.white;
                }
            }

            _shopitems.Add(newItem);
        }

        // Asks the NGUI grid to lay its children out again on its next update.
        _buildingGrid.repositionNow = true;
        _buildingScrollPanel.MoveToCR(StartPosition);
    }

    int SortByPriority(StoreData x, StoreData y)
    {
        return x.priority - y.priority;
    }

    /// <summary>
    /// Recolours only SPECIAL-currency prices against the current SpecialCurrency balance, using
    /// the same rule as Init; Skull prices keep the colour Init gave them.
    /// </summary>
    public void RefreshItems()
    {
        ShopItem item = null;

        foreach (GameObject it in _shopitems)
        {
            item = it.GetComponent<ShopItem>();
            if (item && item.currency == StoreCurrency.SPECIAL && item.Price)
            {
                if (item.price > GameManager.Instance.SpecialCurrency)
                    item.Price.color = Color.red;
                else
                    item.Price.color = Color.white;
            }

            item = null;//kill item
        }
    }
}
