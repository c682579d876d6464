/*
 * Runs a squad selection screen that fills deck slots with owned cards, lists the other owned
 * cards of one chosen type on scrollable pages, and applies the slots back to the stored battle
 * deck. One instance is kept in a static field. Static PvP fields, set before the screen opens,
 * decide whether applying sends a network request and loads a stronghold scene or opens the battle
 * menu. Start calls Init, which hides the window and fills the slots. InitPage then builds the
 * pages, and SelectPage and RefreshPageCount keep the scroll position and page bullets matched to
 * the grid. Each LateUpdate rechecks deck damage to toggle the heal, repair, apply and go buttons;
 * healing prices the deck with GetHealPrice, queues damaged cards in the main barracks and heals
 * them at once before applying.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

using UnityEngine;

using DeltaDNA;

public class SquadSelectionScreen : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; any later copy destroys itself. It is cleared in OnDestroy, but only
    /// by the instance that owns it.
    /// </summary>
    public static SquadSelectionScreen instance = null;

    /// <summary>
    /// These PvP values are read by ApplyBattleDeck, OnPlayerReceived and LoadScene. OnDestroy of
    /// the live instance resets them, so they must be set again before each PvP use of the screen.
    /// </summary>
    public static bool isPvp;
    public static string pvpTarget;
	public static bool isPvpABrawl;
	public static string pvpPlayerName;

    [Header("Label")]
    public UILabel			nameLabel;
    
    [Header("Page")]
    public UIGrid			pageGrid;
    public UIScrollView		pageScroll;
	public PageBullets		pageBullets;
    public GameObject		pagePrefab;
	public GameObject		cardPrefab;
	public GameObject		cardListPrefab;
    public DragTarget		dragTarget;
    /// <summary>
    /// Cards per page in InitPage; for example 19 cards with 8 per page gives 2 full pages plus one
    /// partial page, so 3 pages.
    /// </summary>
    public int				maxPerPage = 8;
    
    [Header("Instant heal")]
    public GameObject       instantHeal;       
    public UILabel			instantHealPriceLabel;
      
    [Header("Apply")]
    public GameObject       applyButton;
    public GameObject       RepairButton;
       
    [Header("Window")]
    public GameObject selectionWindow;
    public UISprite frame;
    public UISprite background;

    [Header("unitInfo")]
    public UILabel unitInfoName;
    public UISprite unitInfoImg;
    public UILabel unitInfoLv;
    public UISprite unitInfoRarity;
    public AttributeScreen attributeScreen;

    // Other
    [Header ("other")]
    public GameObject	goButtons;

    /// <summary>
    /// Each entry is (page transform, page object, inner card grid). InitPage creates pages only
    /// when more are needed and then reuses them, hiding the extras instead of destroying them.
    /// </summary>
    private List<Tuple<Transform, GameObject, UIGrid>>	pages = new List<Tuple<Transform, GameObject, UIGrid>>();
    /// <summary>
    /// Last type built by InitPage, so that asking again for the same type skips the rebuild unless
    /// forced.
    /// </summary>
    private eCardType m_previousCardType = eCardType.NONE;

    private float originalPageGridY;

    private int currentPageIndex;
	private int pageCount;
    /// <summary>
    /// Set by the grid's onReposition callback and consumed in LateUpdate, so the count is read
    /// once after the grid has laid out.
    /// </summary>
    private bool mRefreshPageCount;
    /// <summary>
    /// Once a PvP request is sent, this keeps the go buttons hidden, even though
    /// CheckBattleDeckDamage sets them every frame.
    /// </summary>
    private bool mPvpRequestSent;
    
    private void Awake()
    {
        if (instance != null)
        {
            // A second screen removes itself before it touches the static instance or subscribes
            // to scroll events.
            GameObject.Destroy(this.gameObject);
            return;
        }
        
        instance = this;

        // With smooth animation off, the grid moves its children straight to their places when
        // repositioned, so RepositionInstant and page centering see final positions.
        pageGrid.animateSmoothly = false;

        // ClosePage later assigns these two handlers with '=', which drops any other subscribers
        // to these events.
        pageScroll.onDragStarted += OnPageDragStart;
        pageScroll.onDragFinished += OnPageDragEnd;
    }
    
    private void OnDestroy()
    {
        // Only the owning instance resets the statics, so a duplicate destroyed in Awake leaves
        // the live screen's PvP setup intact.
        if (instance == this)
        {
            instance = null;
        
            isPvp = false;
            pvpTarget = null;
            isPvpABrawl = false;
            pvpPlayerName = null;
        }
    }

    // Use this for initialization
    void Start ()
    {
		goButtons.SetActive(false);

        if (pageGrid)
        {
            // Subscribed before Init, so any grid reposition caused by building pages flags a
            // delayed page count refresh.
            pageGrid.onReposition += RefreshPageCountDelayed;

            originalPageGridY = 445;
        }
        
        // Init leaves the window hidden and may turn instant heal on; the next line hides it
        // again, and CheckBattleDeckDamage decides its state anew on each LateUpdate.
        Init();
        
        ShowInstaHeal(false);

        // Runs after Init, so the first slot is selected once the deck cards are already in their
        // slots.
        if(SelectionSlots.instance)
        {
            SelectionSlots.instance.SelectFirstSlot();
            SelectionSlots.instance.InitLockImg();
        }
    }

    #region INTERFACE
    
    [Obfuscation(Feature = "renaming")]
    public void SelectPage(int pageIndex)
    {
        // Any index outside 0..pageCount-1 lands here, including -1 from RefreshPageCount when no
        // pages exist. The info panel then shows the first non-empty deck slot, and
        // currentPageIndex is left unchanged.
        if (pageIndex < 0 || pageIndex >= pageCount)
        {
            //invalid page index; select first battle deck card
            for (int slotIndex = 0; slotIndex < SelectionSlots.instance.slots.Length; ++slotIndex)
            {
                eCardName card = SelectionSlots.instance.slots[slotIndex].cardName;

                if (card == eCardName.NONE)
                {
                    continue;
                }

                ShowCardInfo(card);

                break;
            }

            return;
        }

        currentPageIndex = pageIndex;

		if(pageBullets)
			pageBullets.SetPage(currentPageIndex);
        
        if (pageScroll && pageScroll.centerOnChild)
        {
            Tuple<Transform, GameObject, UIGrid> currentPage = pages[currentPageIndex];

            pageScroll.centerOnChild.CenterOn(currentPage.Item1, false);

            // Only the first page also snaps the scroll panel and page grid to fixed local Y
            // positions; other pages rely on centering alone.
            if (pageIndex == 0)
            {
                Vector3 panelPos = pageScroll.transform.localPosition;
                panelPos.y = 170;
                pageScroll.transform.localPosition = panelPos;

                Vector3 gridPos = pageGrid.transform.localPosition;
                gridPos.y = 190;
                pageGrid.transform.localPosition = gridPos;
            }
        }

        //show card info panel
        if(pages.Count != 0)
        {
            // Selects the page's first card container, which is also how InitPage selects its
            // first placed card.
            Transform firstCardContainer = pages[currentPageIndex].Item3.GetChild(0);
            if (firstCardContainer != null)
            {
                CardListDetails firstCardListDetails = firstCardContainer.gameObject.GetComponent<CardListDetails>();

                if (firstCardListDetails != null)
                {
                    firstCardListDetails.SelectThisCard(false);
                }
            }
            else
            {
                // No cards on this page, so show first battle deck card's info
                for (int slotIndex = 0; slotIndex < SelectionSlots.instance.slots.Length; ++slotIndex)
                {
                    eCardName card = SelectionSlots.instance.slots[slotIndex].cardName;

                    if (card == eCardName.NONE)
                    {
                        continue;
                    }

                    ShowCardInfo(card);

                    break;
                }
            }
        }
    }

	public void SelectNextPage()
	{
		if(pageCount <= 1)
			return;

		// Wraps forward by pages.Count while SelectPage checks against pageCount; for example,
		// with 3 pages, page 2 goes to 0.
		int nextPage = currentPageIndex+1;
		
		if(nextPage >= pages.Count)
			nextPage = 0;

		SelectPage(nextPage);
	}

	public void SelectPreviousPage()
	{
		if(pageCount <= 1)
			return;
		
		// Wraps backward; for example, with 3 pages, page 0 goes to page 2.
		int prevPage = currentPageIndex-1;
		
		if(prevPage < 0)
			prevPage = pageCount-1;
		
		SelectPage(prevPage);
	}

    #endregion

    private void Init()
    {
        // Closing first means the window is hidden, no slot is selected and the extra scroll
        // callbacks are cleared before the deck cards are placed.
        ClosePage();
        InitBattleDeck();
    }

    private void OnPageDragStart()
    {
        if (pageScroll == null)
        {
            return;
        }

        // Every product item stops being draggable while the page list is dragged; OnPageDragEnd
        // turns dragging back on for all of them.
        for (int productIndex = 0, numProducts = ProductItem.allInstances.Count; productIndex < numProducts; ++productIndex)
        {
            ProductItem productItem = ProductItem.allInstances[productIndex];
            productItem.EnableDrag(false);
        }
    }

    /// <summary>
    /// Adapts OnPageDragEnd to a handler signature that takes a GameObject.
    /// </summary>
    private void PageDragEnd(GameObject o)
    {
        OnPageDragEnd();
    }

    private void OnPageDragEnd()
    {
        if (pageScroll == null)
        {
            return;
        }

        for (int productIndex = 0, numProducts = ProductItem.allInstances.Count; productIndex < numProducts; ++productIndex)
        {
            ProductItem productItem = ProductItem.allInstances[productIndex];
            productItem.EnableDrag(true);
        }
    }

    /// <summary>
    /// Set as the onCenter callback by InitPage. It finds the centered object's position in the
    /// page grid's child list. If nothing matches, currentPageIndex keeps its old value, and the
    /// bullets are still set to it.
    /// </summary>
    private void PageSelected(GameObject pageObject)
    {
        if (pageScroll == null)
        {
            return;
        }

        if (pageGrid == null)
        {
            return;
        }

        //get page index
        if (pageScroll.centerOnChild)
        {
            List<Transform> pageTransforms = pageGrid.GetChildList();

            for (int transformIndex = 0; transformIndex < pageTransforms.Count; ++transformIndex)
            {
                Transform cardTransform = pageTransforms[transformIndex];
                GameObject cardObject = cardTransform.gameObject;

                if (pageScroll.centerOnChild.centeredObject != cardObject)
                {
                    continue;
                }

                currentPageIndex = transformIndex;

                break;
            }
        }

		if(pageBullets)
			pageBullets.SetPage(currentPageIndex);
    }
    
    /// <summary>
    /// Hides the window, clears the slot selection and drops all scroll callbacks except the
    /// drag handlers set in Awake.
    /// </summary>
    public void ClosePage()
    {
        NGUITools.SetActive(selectionWindow, false);
        
        if(SelectionSlots.instance)
        {
            SelectionSlots.instance.SelectSlot(null, false);
        }
        
        if (pageScroll)
        {
            pageScroll.onDragStarted = OnPageDragStart;
            pageScroll.onDragFinished = OnPageDragEnd;
            pageScroll.onStoppedMoving = null;

            // onCenter is cleared here and set again by InitPage, so PageSelected runs only while
            // a page list is open.
            if (pageScroll.centerOnChild)
            {
                pageScroll.centerOnChild.onCenter = null;
                pageScroll.centerOnChild.onFinished = null;
            }
        }
    }
    
	public void InitPage(eCardType wantedType, bool force = false)
    {
        // NONE never opens the window or changes the remembered type.
        if (wantedType == eCardType.NONE)
        {
            return;
        }

        // A repeated type returns before the window is shown, so reopening the same type after
        // ClosePage needs force; otherwise the window stays hidden.
        if (!force && m_previousCardType == wantedType)
        {
            return;
        }

        // Recorded before the null checks, so a build stopped by a missing grid or scroll view
        // still counts as the current type.
        m_previousCardType = wantedType;

        if (pageGrid == null)
        {
            return;
        }

        if (pageScroll == null)
        {
            return;
        }
        
        NGUITools.SetActive(selectionWindow, true);
        
        if(nameLabel)
        {
			// Types other than the three listed fall back to the leader title.
			switch(wantedType)
            {
            case eCardType.LEADER:
            {
                nameLabel.text = Language.Get("SQUAD_SELECTION_TITLE_LEADER");
                break;
			}
			case eCardType.UNIT:
			{
				nameLabel.text = Language.Get("SQUAD_SELECTION_TITLE_SQUAD");
				break;
			}
            case eCardType.POWERUP:
            {
                nameLabel.text = Language.Get("SQUAD_SELECTION_TITLE_WEAPON");
                break;
            }
            default:
            {
                nameLabel.text = Language.Get("SQUAD_SELECTION_TITLE_LEADER");
                break;
			}
            }
        }
        
        if (pageScroll.centerOnChild)
        {
            pageScroll.centerOnChild.onCenter = PageSelected;
        }

        //add cards
        List<eCardName> filteredList = new List<eCardName>();

		// Collects each owned card name once, dropping names with no card data, names of another
		// type and names already in a deck slot.
		for(int playerCardIndex = 0, numCards = CardManager.PlayersCards.Count; playerCardIndex < numCards; ++playerCardIndex)
        {
			PlayerCard playerCard = CardManager.PlayersCards[playerCardIndex];

            if (filteredList.Contains(playerCard.Name))
            {
                continue;
            }

            CardData cardData = CardManager.GetCardData(playerCard.Name);
            
            if (cardData == null)
            {
                continue;
            }

            if (cardData.Type != wantedType)
            {
                continue;
            }

            if (CardInBattleDeck(playerCard.Name))
            {
                continue;
            }

            filteredList.Add(playerCard.Name);
        }

        // The sorted order decides which page and position each card gets below.
        filteredList.Sort(new SelecttionCardSorter());

		int cardsCount = filteredList.Count;
		// Ceiling division: 17 cards with 8 per page gives 2 remainder 1, so 3 pages; 16 gives
		// exactly 2; 0 cards gives 0 pages.
		int pageCountTarget = cardsCount / maxPerPage;

        if (cardsCount % maxPerPage != 0)
        {
            ++pageCountTarget;
        }

        Transform pageContainer = pageGrid.transform;
        
        // Only pages from pages.Count up to the target are created, named page_N. Their inner grid
        // is 4 cells per line at 300 by 400, so the default 8 per page fills two rows.
        for (int pageIndex = pages.Count; pageIndex < pageCountTarget; ++pageIndex)
        {
            GameObject pageObject = GameObject.Instantiate(pagePrefab) as GameObject;
            pageObject.name = "page_" + pageIndex;

            Transform pageTransform = pageObject.transform;
            pageTransform.parent = pageContainer;
            pageTransform.ResetLocal();

            UIGrid pageCardsGrid = pageTransform.GetComponentInChildren<UIGrid>();
            pageCardsGrid.cellWidth = 300;
            pageCardsGrid.cellHeight = 400;
            pageCardsGrid.maxPerLine = 4;
            pageCardsGrid.animateSmoothly = false;

            pages.Add(new Tuple<Transform, GameObject, UIGrid>(pageTransform, pageObject, pageCardsGrid));
        }
        
        for (int pageIndex = 0; pageIndex < pages.Count; ++pageIndex)
        {
            Tuple<Transform, GameObject, UIGrid> page = pages[pageIndex];
            // Pages beyond the target are hidden but kept. Every page, shown or not, has its cards
            // removed below.
            NGUITools.SetActive(page.Item2, pageIndex < pageCountTarget);
            
            //remove children
            Transform pageChildContainer = page.Item3.transform;
            
            while (pageChildContainer.GetChildCount() > 0)
            {
                Transform childTransform = pageChildContainer.GetChild(0);
                // Destroy takes effect only at the end of the frame, so the child is unparented
                // first. Without this, GetChildCount would stay above zero and the loop would
                // never end.
                childTransform.parent = null;
                GameObject.Destroy(childTransform.gameObject);
            }
        }
        
        // Counts the cards actually placed; the first placed card, at count 0, is selected.
        int displayedCardSlot = 0;

        for (int cardIndex = 0, numCards = filteredList.Count; cardIndex < numCards; ++cardIndex)
        {
            eCardName cardName = filteredList[cardIndex];
            
            if (CardInBattleDeck(cardName))
            {
                continue;
            }
            
            GameObject cardObject = GameObject.Instantiate(cardListPrefab) as GameObject;
            Transform cardTransform = cardObject.transform;
            
            // The page comes from the card's list position; for example, index 9 with 8 per page
            // goes to page 1, the second page.
            int pageIndex = cardIndex / maxPerPage;
            Tuple<Transform, GameObject, UIGrid> page = pages[pageIndex];
            cardTransform.parent = page.Item3.transform;
            cardTransform.ResetLocal();
            cardTransform.localScale = 0.7f * Vector3.one;
            // Named by the card's enum value padded to four digits; for example, value 7 becomes
            // "0007".
            cardObject.name = ((int)cardName).ToString("0000");
            
            // Animate on if this is the first page
            if(pageIndex == 0)
            {
                // First-page cards start at zero scale and grow to their 0.7 scale over 0.3
                // seconds. Any TweenScale already on the object is removed at once, before Begin
                // adds one from the zeroed scale.
                Vector3 scale = cardObject.transform.localScale;
                cardObject.transform.localScale = Vector3.zero;

                GameObject.DestroyImmediate(cardObject.GetComponent<TweenScale>());
                TweenScale.Begin(cardObject, 0.3f, scale);
            }

            CardListDetails cardListDetails = cardObject.GetComponent<CardListDetails>();

            if (cardListDetails)
            {
                cardListDetails.init(displayedCardSlot);

                UIDragScrollView dragScrollView = cardListDetails.GetComponent<UIDragScrollView>();

                if (dragScrollView != null)
                {
                    // Dragging a card scrolls the page view instead of a scroll view set on the
                    // prefab.
                    dragScrollView.scrollView = this.pageScroll;
                }

                PlayerCard playerCard = CardManager.GetPlayerCard(cardName);

                cardListDetails.cardName = cardName;
                cardListDetails.CardUIBase.SetRarity(cardName);

                if (cardListDetails.CardUIBase != null)
                {
                    CardUIBase cardBase = cardListDetails.CardUIBase;

                    // Set Card Art
                    cardBase.SetCardArt(cardName);

                    // Set Card Level
                    if (playerCard != null)
                    {
                        cardBase.SetLevel(playerCard.Level);

                        cardBase.SetHealth(playerCard.GetHealPercent());

                        int cardProgress = playerCard.Amount;
                        int cardRequirement = CardManager.GetNextLevelAmountRequirement(cardName);
                        cardBase.SetProgress(cardProgress, cardRequirement);
                    }
                    else
                    {
                        cardBase.SetLevel(0);

                        cardBase.SetHealth(0);

                        cardBase.ShowProgressPanel(false);
                    }
                    cardBase.PlayPanelAnim();
                }
            }

            if (displayedCardSlot == 0)
            {
                cardListDetails.SelectThisCard(false);
            }

            displayedCardSlot ++;
        }

        // Each inner grid is flagged to lay out, the outer grid is laid out at once, and then the
        // page count is refreshed and page 0 is selected against the new layout.
        for (int pageIndex = 0; pageIndex < pages.Count; ++pageIndex)
        {
            Tuple<Transform, GameObject, UIGrid> page = pages[pageIndex];
            page.Item3.repositionNow = true;
        }

        pageGrid.RepositionInstant();

		RefreshPageCount();

        SelectPage (0);

        // The drag target reparents dragged objects into the page container.
        if(dragTarget)
            dragTarget.reparentTarget = pageContainer;
    }

    /// <summary>
    /// For example, with current page 1 and 8 per page, indices 8 through 15 return true, and 7 or
    /// 16 return false.
    /// </summary>
    public bool IsCardOnPage(int cardIndex)
    {
        //index is off the page if it's < current page * max or >= (curr + 1) * max
        return !((cardIndex < currentPageIndex * maxPerPage) ||
                 (cardIndex >= (currentPageIndex + 1) * maxPerPage));
    }

    void LateUpdate()
    {
        // The delayed refresh runs once per flagged reposition; the deck damage check runs every
        // frame.
        if (mRefreshPageCount == true)
        {
            mRefreshPageCount = false;
            RefreshPageCount();
        }

        CheckBattleDeckDamage();
    }

    public void RefreshPageCountDelayed()
    {
        mRefreshPageCount = true;
    }
    
    /// <summary>
    /// The page count equals the number of children in the page grid. When it changes, an index
    /// past the end moves to the last page through SelectPage, and the bullets are rebuilt.
    /// </summary>
    public void RefreshPageCount()
    {
        if (!pageGrid)
            return;

		int prevPages = pageCount;

        List<Transform> children = pageGrid.GetChildList();
        pageCount = children.Count;

		if(prevPages != pageCount)
		{
			if(currentPageIndex >= pageCount)
			{
				SelectPage(pageCount-1);
			}
			
			if(pageBullets)
			{
				pageBullets.InitBullets(pageCount, currentPageIndex);
				pageBullets.SetPage(currentPageIndex);
			}
		}
    }

    /// <summary>
    /// Runs every LateUpdate. A slot counts as holding a unit when its name maps to an owned card;
    /// the go buttons show only if at least one does and no PvP request is pending.
    /// </summary>
    public void CheckBattleDeckDamage()
    {
        Building mainBarracks = BuildingManager.mainBarracks;

        bool battleDeckToHeal = false;

        //damage-check cards in battle deck
        bool anyUnitInBattleDeck = false;
        for (int slotIndex = 0, numSlots = SelectionSlots.instance.slots.Length; slotIndex < numSlots; ++slotIndex)
        {
            SelectionSlot slot = SelectionSlots.instance.slots[slotIndex];

            eCardName cardName = slot.cardName;

            PlayerCard card = CardManager.GetPlayerCard(cardName);

            if (card == null)
            {
                continue;
            }

            anyUnitInBattleDeck = true;

            if (!card.IsDamaged())
            {
                continue;
            }

            battleDeckToHeal = true;
        }

        goButtons.SetActive(anyUnitInBattleDeck && !mPvpRequestSent);

        ShowInstaHeal(battleDeckToHeal);
		
		// Keeps the apply button visible exactly when nothing needs healing, and toggles it only
		// when its state is wrong. The repair button follows the heal state directly.
		if(NGUITools.GetActive(applyButton) == battleDeckToHeal)
		{
			NGUITools.SetActive(applyButton, !battleDeckToHeal);
		}
        RepairButton.SetActive(battleDeckToHeal);

        if (battleDeckToHeal == true)
        {
            StringBuilder priceBuilder = new StringBuilder();

            if (instantHealPriceLabel)
            {
                // A total of zero or less shows the localized free label instead of a number.
                int skullCount = GetHealPrice();

                priceBuilder.Length = 0;

                if (skullCount > 0)
                {
                    priceBuilder.AppendNumber(skullCount);
                }
                else
                {
                    priceBuilder.Append(Language.Get("PRICE_LABEL_FREE"));
                }

                instantHealPriceLabel.text = priceBuilder.ToString();
            }
        }

        // Updates the health display of every product item whose card the player owns.
        for (int productIndex = 0, numProducts = ProductItem.allInstances.Count; productIndex < numProducts; ++productIndex)
        {
            ProductItem productItem = ProductItem.allInstances[productIndex];

            PlayerCard card = CardManager.GetPlayerCard(productItem.cardName);

            if (card == null)
            {
                continue;
            }

            if (productItem.CardUIBase != null)
            {
                productItem.CardUIBase.SetHealth(card == null ? 0 : card.GetHealPercent());
            }
        }
    }

    /// <summary>
    /// BattleDeck entries pair a card with its slot index. A missing slot is logged and skipped,
    /// and any damaged placed card turns instant heal on.
    /// </summary>
    private void InitBattleDeck()
    {
        if (SelectionSlots.instance == null)
        {
            return;
        }
        
        bool anyCardToHeal       = false;
        
		for(int battleDeckIndex = 0, numCards = CardManager.BattleDeck.Count; battleDeckIndex < numCards; ++battleDeckIndex)
        {
			Tuple<eCardName, int> cardTuple = CardManager.BattleDeck[battleDeckIndex];
            
            eCardName cardName = cardTuple.First;
            int slotIndex = cardTuple.Second;
            
            SelectionSlot slot = SelectionSlots.instance.GetSlotAt(slotIndex);

            if (!slot)
            {
                Debug.LogWarning("Slot at index " + slotIndex + " not found");
                continue;
            }

            bool isDamaged;
            this.SetCardAtSlot(slot, cardName, out isDamaged);

            if (isDamaged)
            {
                anyCardToHeal = true;
            }
        }
        
        if(anyCardToHeal)
        {
            ShowInstaHeal(true);
        }
       
    }

    /// <summary>
    /// Puts a card object into the slot at 0.55 scale, under ContentRoot when the slot has one.
    /// isDamaged stays false unless an owned card is placed; NONE or an unowned card empties the
    /// slot instead. The product's original parent is the page grid's transform, or null without a
    /// grid.
    /// </summary>
    private void SetCardAtSlot(SelectionSlot slot, eCardName cardName, out bool isDamaged)
    {
        Transform container = pageGrid == null ? null : pageGrid.transform;

        isDamaged = false;

        if (slot == null)
        {
            return;
        }

        if (cardName == eCardName.NONE)
        {
            slot.SetSlotCard(false);
            return;
        }
        
        PlayerCard card = CardManager.GetPlayerCard(cardName);
            
        if(card == null)
        {
            slot.SetSlotCard(false);
            return;
        }

        isDamaged = card.IsDamaged();
        
		GameObject cardObject = GameObject.Instantiate(cardPrefab) as GameObject;
		Transform cardTransform = cardObject.transform;
		
        if (slot.ContentRoot != null)
        {
            cardTransform.parent = slot.ContentRoot.transform;
        }
        else
        {
            cardTransform.parent = slot.transform;
        }
		cardTransform.ResetLocal();
		cardTransform.localScale = 0.55f * Vector3.one;
        cardObject.name = ((int)cardName).ToString("0000");


		slot.cardName = cardName;
        slot.SetSlotCard(true);
        
        // Components
        ProductItem product = cardObject.GetComponent<ProductItem>();

        if (product)
        {
            product.CardUIBase.SetRarity(cardName);

            if (product.CardUIBase != null)
            {
                product.CardUIBase.ShowUseButton(false);
            }

            product.cardName = cardName;
            product.interactable = true;
            product.pressAndHoldDelay = 0.08f;
            product.cardSlot = slot;
            product.originalParent = container;
            product.FixDepth();

            // Tutorial
            if (product._tutorialElement)
            {
                product._tutorialElement.descriptor.cardName = cardName;
            }

            if (product.CardUIBase != null)
            {
                CardUIBase cardBase = product.CardUIBase;

                // Set Level
                cardBase.SetLevel(card.Level);

                // Set Health
                cardBase.SetHealth(card.GetHealPercent());

                // Set Card Art
                cardBase.SetCardArt(cardName);

                // Set Progress
                int cardProgress = card.Amount;
                int cardRequirement = CardManager.GetNextLevelAmountRequirement(cardName);
                cardBase.SetProgress(cardProgress, cardRequirement);
            }
        }
    }
    
    /// <summary>
    /// True when any slot holds the name; passing NONE returns true as soon as any slot is empty.
    /// </summary>
    public bool CardInBattleDeck(eCardName cardName)
    {
        for (int slotIndex = 0, numSlots = SelectionSlots.instance.slots.Length; slotIndex < numSlots; ++slotIndex)
        {
            SelectionSlot slot = SelectionSlots.instance.slots[slotIndex];

            if (slot.cardName == cardName)
            {
                return true;
            }
        }

        return false;
    }
    
    public void Go()
    {
        ApplyBattleDeck(true);
    }

    /// <summary>
    /// Rebuilds the stored battle deck from the slots: it clears the deck, adds each non-empty slot
    /// with its slot index, then saves.
    /// </summary>
    public void ApplyBattleDeck(bool showBattleMenu)
    {
        if (SelectionSlots.instance == null)
        {
            return;
        }

        CardManager.ClearBattleDeck();
        
        for (int slotIndex = 0, numSlots = SelectionSlots.instance.slots.Length; slotIndex < numSlots; ++slotIndex)
        {            
            SelectionSlot slot = SelectionSlots.instance.slots[slotIndex];
            
            if (slot.cardName == eCardName.NONE)
            {
                continue;
            }
            
            CardManager.AddCardToBattleDeck(slot.cardName, slotIndex);
        }

        CardManager.SaveBattleDeck();
        
        if (showBattleMenu == true)
        {
            if (isPvp)
            {
                // The reply goes to OnPlayerReadyReceived, which fetches the target's player info;
                // OnPlayerReceived then loads the stronghold scene.
                NetworkManager.Instance.SecureRequest(new UrlRequest("/playeractive/" + pvpTarget, null, OnPlayerReadyReceived));
                
                mPvpRequestSent = true;
                goButtons.SetActive(false);
            }
            else
            {
                GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.BATTLE_MENU, true);
            }
        }
        else
        {
            // Applying without the battle menu during PvP closes the screen, and OnDestroy then
            // resets the PvP statics.
            if (isPvp)
            {
                GameObject.Destroy(this.gameObject);
            }
        }
    }

    /// <summary>
    /// Hides the current panel, clears the active building and plays the TrainUnits show-me-how
    /// sequence.
    /// </summary>
    public void GoToHangar()
    {
        GUIManager.Instance.HideCurrentInGamePanel();

        if (BuildingManager.Instance)
            BuildingManager.Instance.activeBuilding = null;

        ShowMeHowManager.ShowMeHow sm = ShowMeHowManager.ShowMeHow.TrainUnits;
        ShowMeHowManager.Instance.Play(sm);
    }

    private void OnPlayerReadyReceived(string data)
    {
        NetworkManager.Instance.SecureRequest(new GetPlayerInfoRequest(pvpTarget, true, OnPlayerReceived));
    }

    /// <summary>
    /// The faction field defaults to HUMANS. HUMANS loads Human_Stronghold and every other faction
    /// loads Alien_Stronghold.
    /// </summary>
    private void OnPlayerReceived(string data)
    {
        JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);

        Faction faction = Faction.HUMANS;
        json.GetFieldEnum<Faction>(ref faction, "faction", Faction.HUMANS);

        string stage = string.Empty;

        if (faction == Faction.HUMANS)
        {
            stage = "Human_Stronghold";
        }
        else
        {
            stage = "Alien_Stronghold";
        }

        LoadScene(stage);
    }

    private void LoadScene(string scene)
    {
        // Unity's overloaded comparison makes this false for an already destroyed object. Destroy
        // is deferred to the end of the frame, so the PvP statics read below still hold their
        // values before OnDestroy clears them.
        if (this != null)
        {
            GameObject.Destroy(this.gameObject);
        }

        if (GUIManager.Instance == null)
        {
            return;
        }

		GUIManager.Instance.CloseMap();
		GUIManager.Instance.HideHUD();
		GUIManager.Instance.HideCurrentInGamePanel();

        // The raid attack type is set from isPvpABrawl before the level load starts.
        if(RaidManager.Instance != null)
        {   
            if(isPvpABrawl)
            {
                RaidManager.Instance._attackType = RaidManager.AttackType.BRAWL_MATCH;
            }
            else
            {
                RaidManager.Instance._attackType = RaidManager.AttackType.REGULAR_PVP_BATTLE;
            }
        }

		GameManager.Instance.LoadLevel(scene, LevelType.FRIEND_STRONGHOLD, pvpTarget, pvpPlayerName);
		
		if(MissionManager.Instance != null)
		{ 
			MissionManager.Instance.IncStat(MissionManager.StatsTypes.PLAYERS_VISITED, 1);
		}
    }
    
    /// <summary>
    /// Stops the TrainUnits show-me-how sequence before pricing and healing.
    /// </summary>
    public void HealAllCards()
    {
        ShowMeHowManager.Instance.Abort(ShowMeHowManager.ShowMeHow.TrainUnits);
        
        StartCoroutine(TryToHealCards());
    }

    /// <summary>
    /// Starts from the main barracks' remaining queue time. For each damaged, owned deck card that
    /// is not already training, it adds the healing price converted to skulls and the healing time.
    /// The summed time is converted to skulls from minutes; for example, 5 queued minutes plus a
    /// card healing time of 89.6 seconds (rounded to 90) passes 6.5 minutes.
    /// </summary>
    private int GetHealPrice()
    {
        Building mainBarracks = BuildingManager.mainBarracks;

        TimeSpan combinedTime = mainBarracks.Data.GetTotalQueueTimeLeft(false);
        
        PriceData combinedPrices = new PriceData();

        for (int slotIndex = 0, numSlots = SelectionSlots.instance.slots.Length; slotIndex < numSlots; ++slotIndex)
        {
            SelectionSlot slot = SelectionSlots.instance.slots[slotIndex];
            
            eCardName cardName = slot.cardName;
            
            PlayerCard card = CardManager.GetPlayerCard(cardName);
            
            if (card == null)
            {
                continue;
            }
            
            if (!card.IsDamaged())
            {
                continue;
            }

            if (!CardInBattleDeck(cardName))
            {
                continue;
            }

            if (!mainBarracks.Data.IsTraining(cardName))
            {
                PriceData price = CardManager.GetHealingPrice(cardName);
                
                if (price != null)
                {
                    int needGold = price.Get(InGameCurrency.GOLD);
                    int needRum = price.Get(InGameCurrency.RUM);
                    int needSkulls = price.Get(InGameCurrency.SKULLS);

                    needSkulls += NetworkManager.Instance.GoldToSkulls(needGold);
                    needSkulls += NetworkManager.Instance.RumToSkulls(needRum);
                    // Adds the running total, so after the loop the skull entry holds the sum
                    // across all priced cards.
                    needSkulls += combinedPrices.Get(InGameCurrency.SKULLS);

                    combinedPrices.Set(InGameCurrency.SKULLS, needSkulls);
                }

                TimeSpan healingTime = new TimeSpan(0, 0, Mathf.RoundToInt(CardManager.GetHealingTime(cardName)));
                combinedTime = combinedTime.Add(healingTime);
            }
        }

        int needSkullsOverall = combinedPrices.Get(InGameCurrency.SKULLS);

        needSkullsOverall += NetworkManager.Instance.TimeToSkulls(combinedTime.TotalMinutes, false);

        return needSkullsOverall;
    }

    /// <summary>
    /// Prices the heal with GetHealPrice and collects the same cards that the price covered. If the
    /// skulls are short, a dialog is shown and the coroutine waits until it closes. HasEnough is
    /// then asked again; if it still fails, an error is set and nothing is queued.
    /// </summary>
    private IEnumerator TryToHealCards()
    {
        Building barracks = BuildingManager.mainBarracks;

        PriceData combinedPrices = new PriceData();
        List<eCardName> addedCards = new List<eCardName>();
        
        int needSkulls = GetHealPrice();
        combinedPrices.Set(InGameCurrency.SKULLS, needSkulls);

        for (int slotIndex = 0, numSlots = SelectionSlots.instance.slots.Length; slotIndex < numSlots; ++slotIndex)
        {
            SelectionSlot slot = SelectionSlots.instance.slots[slotIndex];
            
            eCardName cardName = slot.cardName;
            
            PlayerCard card = CardManager.GetPlayerCard(cardName);
            
            if (card == null)
            {
                continue;
            }
            
            if (!card.IsDamaged())
            {
                continue;
            }

            if (!CardInBattleDeck(cardName))
            {
                continue;
            }

            if (!barracks.Data.IsTraining(cardName))
            {
                addedCards.Add(cardName);
            }
        }
        
        if (!combinedPrices.HasEnough())
        {
            // The dialog gets the shortfall; for example, 50 skulls needed with 30 held gives 20.
            UIPanel notEnoughSkullsPanel = GUIManager.Instance.ShowNotEnoughSkullsDialog(needSkulls - GameManager.Instance.Skulls);
                
            while (GUIManager.Instance.NotEnoughDialogOpen)
            {
                yield return null;
            }

            if (notEnoughSkullsPanel)
            {
                GameObject.Destroy(notEnoughSkullsPanel.gameObject);
            }
        }

        if (!combinedPrices.HasEnough())
        {
            if (GameErrors.Instance)
            {
                GameErrors.Instance.SetError(eGameError.ERROR_OUT_OF_PLASMA);
            }
            yield break;
        }

        // Each collected card is queued in the barracks before the instant heal, and Go then
        // applies the deck and proceeds to battle or PvP.
        for (int cardIndex = 0; cardIndex < addedCards.Count; ++cardIndex)
        {
            barracks.Data.QueueUnit(addedCards[cardIndex]);
        }

        UnitManager.Instance.InstantHealBattleUnit(BuildingManager.mainBarracks);
        
        Go();
    }
    
    public void ShowInstaHeal(bool show = true)
    {
        // SetActive is called only when the current state differs from the one requested.
        if (NGUITools.GetActive(instantHeal) != show)
        {
            NGUITools.SetActive(instantHeal, show);
        }
    }

    public void OnPressItem(GameObject itemObj)
    {
        ProductItem pi = itemObj.GetComponent<ProductItem>();

        if (pi == null)
        {
            return;
        }

        ShowCardInfo(pi.cardName);
    }

    public void ShowCardInfo(eCardName cardName)
    {
        CardData cardData = CardManager.GetCardData(cardName);
        
        if (cardData == null)
        {
            return;
        }
        // The name is localized by the player's faction; an empty result falls back to the enum
        // name.
        unitInfoName.text = cardData.GetLocalizedName(GameManager.Instance.Faction.ToString());
        if (String.IsNullOrEmpty(unitInfoName.text))
        {
            unitInfoName.text = cardName.ToString();
        }
        unitInfoLv.text = CardManager.GetCardLevel(cardData.Name).ToString();
        
        CardManager.SetCardSprite(cardName, unitInfoImg);
		// The rarity sprite is 33 wide per rarity step; for example, rarity 3 gives width 99.
		unitInfoRarity.width = 33 * (int)(CardManager.GetCardData(cardName).Rarity);

        attributeScreen.Init(cardName);
    }

    /// <summary>
    /// Places the card into the currently selected slot, replacing its card, and shows instant heal
    /// if that card is damaged. Selection then moves on.
    /// </summary>
    public void UseCard(eCardName cardName)
    {
        var slots = SelectionSlots.instance;

        // Set the current card onto the current slot
        SelectionSlot currentSlot = slots.currentSelected;

        // Remove the old card from the slot to get around LeanTween
        // and teleportation issues
        currentSlot.SetSlotCard( false );

        currentSlot.cardName = cardName;

        int newSlotIndex = slots.GetIndexForSlot(currentSlot);

        bool isDamaged;
        SetCardAtSlot(currentSlot, cardName, out isDamaged);
        if (isDamaged)
        {
            ShowInstaHeal( true );
        }

        // Make the next slot active
        SelectionSlot nextActiveSlot = null;

        // Selects the first later slot that is not locked. For example, with slot 2 selected among
        // 5 slots and slot 3 locked, slot 4 is chosen; if slots 3 and 4 are both locked, slot 2
        // stays selected.
        for (int slotIndex = newSlotIndex + 1; slotIndex < slots.slots.Length; ++slotIndex)
        {
            nextActiveSlot = slots.GetSlotAt(slotIndex);
			if(slots.checkIsLockSlot(nextActiveSlot) == false)
			{
	            currentSlot = nextActiveSlot;
	            break;
			}
        }
        slots.SelectSlot(currentSlot,true);
    }
}
