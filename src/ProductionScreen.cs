/*
 * Runs a production screen built from NGUI widgets for one selected unit-hiring building. It shows
 * resource and population bars, a list of the player's damaged cards that can be queued for
 * healing, the building's training queue, and a row of hiring buildings to switch between. Update
 * drives everything: it calls Init once, then refreshes buttons, amounts, queue rows and building
 * sprites every frame. The shared ProductItem lists are rebuilt by clearing and re-initialising
 * them, and the InAnimation flag pauses queue updates while a finish highlight plays.
 * SelectBuilding clears Initialized so that the next Update rebuilds the screen for the new
 * building.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ProductionScreen : MonoBehaviour
{
	/// <summary>
	/// Set to BuildingManager.mainBarracks in Awake and changed only by SelectBuilding; most
	/// methods return early when it is null.
	/// </summary>
	private Building _currentBuilding;

	/// <summary>
	/// Static, so these values outlive a single screen instance. InitProductList applies them once
	/// when either one is non-zero, then resets both to zero.
	/// </summary>
	private static Vector3	prevScrollPos = Vector3.zero;
	private static Vector2	prevScrollOffset = Vector2.zero;

	[Header("Labels")]
	public UILabel currentBuildingLabel;
	public UILabel currentGoldAmountLabel;
	public UILabel currentRumAmountLabel;
	public UILabel currentSkullsAmountLabel;
	public UILabel currentPopulationAmountLabel;

	public UILabel queueFinishTitleLabel;
	public UILabel queueFinishTimeLabel;

	public UILabel queueInstantFinishLabel;
	public UILabel queueInstantFinishPriceLabel;

	public UILabel queueEmptyLabel;

	[Header("Bars")]
	public UIProgressBar currentGoldAmountBar;
	public UIProgressBar currentRumAmountBar;
	public UIProgressBar currentPopulationAmountBarFG;
	public UIProgressBar currentPopulationAmountBarBG;

	[Header("Scroll views")]
	public UIGrid buildingStatusGrid;
	public UIGrid productionQueueGrid;
	public UIGrid productionQueueBGGrid;
	public UIGrid productionListGrid;

	public UIScrollView buildingStatusScroll;
	public UIScrollView productionQueueScroll;
	public UIScrollView productionListScroll;

	[Header("Item prefabs")]
	public GameObject queueEmpty;
	public GameObject productListItem;
	public GameObject productQueueItem;
	public GameObject buildingListItem;


	[Header("")]
	public UISprite frame;
	public UISprite background;
	public UISprite backgroundCenter;
	public GameObject QueueInfo;

	public GameObject closeButton;
	public CloseButton darkBgCloseObj;

	/// <summary>
	/// Holds the dialog created by EnqueueUnit so only one is shown at a time. After it is
	/// destroyed, Unity's overloaded null check treats it as null, so the next shortfall creates a
	/// fresh dialog.
	/// </summary>
	private UIPanel notEnoughPanel;

	private bool Initialized;

	/// <summary>
	/// Set by both highlight coroutines for the whole 1.2 s wait; while it is true, UpdateQueueList
	/// skips row updates so no second highlight starts.
	/// </summary>
	private bool InAnimation;
	/// <summary>
	/// If the screen is destroyed during the instant-finish wait, OnDestroy sees this flag and
	/// still performs the hire.
	/// </summary>
	private bool IsInstantFinishAnim;

	/// <summary>
	/// Queue rows for _currentBuilding, in queue order; index 0 is the unit currently training.
	/// </summary>
	private List<ProductItem> productQueueItems = new List<ProductItem>();
	/// <summary>
	/// Rows for the damaged cards that are not queued. InitProductList fills this only while it is
	/// empty.
	/// </summary>
	private List<ProductItem> productListItems = new List<ProductItem>();

	/// <summary>
	/// Cleared in UpdateAmountLabels and read by CurrentProductClicked to toggle indicator sprites.
	/// </summary>
	private List<ProductItem> currentProductItems = new List<ProductItem>();

	/// <summary>
	/// One builder is reused for every label write, and each writer resets Length to 0 before
	/// appending.
	/// </summary>
	StringBuilder sb = new StringBuilder();

	/// <summary>
	/// The scroll view is reset both before and after the grid moves, and repositionNow asks NGUI
	/// to lay the grid out again on its next update. Either argument may be null.
	/// </summary>
	void RepositionGrid(UIGrid grid, UIScrollView scroll)
	{
		if(scroll) scroll.ResetPosition();
		if(grid)
		{
			grid.Reposition();
			grid.repositionNow = true;
		}
		if(scroll) scroll.ResetPosition();
	}

	/// <summary>
	/// A maxAmount of -1 means there is no cap, so the label shows only the amount; any other value
	/// produces "amount / max".
	/// </summary>
	void SetResourceLabel(UILabel label, int amount, int maxAmount = -1)
	{
		if(label)
		{
			sb.Length = 0;
			if(maxAmount != -1)
			{
				sb.AppendNumber(amount, true).Append(" / ").AppendNumber(maxAmount, true);
			}
			else
			{
				sb.AppendNumber(amount, true);
			}
			label.text = sb.ToString();
		}
	}

	void SetResourceBar(UIProgressBar bar, int amount, int maxAmount)
	{
		if(!bar) return;
		// The float casts avoid integer division: 250 / 1000 gives 0.25 here, not 0.
		float value = (float)amount / (float)maxAmount;
		bar.value = value;
	}

	/// <summary>
	/// -1 means nothing has been shown yet. ClearAmountCache restores it so that the next
	/// UpdateAmountLabels rewrites every label and bar.
	/// </summary>
	int	_goldAmount = -1,	_goldAmountMax = -1;
	int	_rumAmount = -1,	_rumAmountMax = -1;
	int _skullAmount = -1;

	int	_populationAmount = -1,	_populationAmountInQueue = -1,	_populationAmountMax = -1;

	void ClearAmountCache()
	{
		_goldAmount = _goldAmountMax = -1;
		_rumAmount = _rumAmountMax = -1;
		_skullAmount = -1;
		_populationAmount = _populationAmountInQueue = _populationAmountMax = -1;
	}

	#region Mono
	void Awake()
	{
		// The three prefabs are scene templates. They are hidden and parented under the screen so
		// they never show up as grid rows; every row is an Instantiate copy of one of them.
		if(productListItem)
		{
			NGUITools.SetActive(productListItem, false);
			productListItem.transform.parent = transform;
		}

		if(productQueueItem)
		{
			NGUITools.SetActive(productQueueItem, false);
			productQueueItem.transform.parent = transform;
		}

		if(buildingListItem)
		{
			NGUITools.SetActive(buildingListItem, false);
			buildingListItem.transform.parent = transform;
		}

		// The event is static, so the handler must be removed in OnDestroy or a destroyed screen
		// would still receive upgrade notifications.
		BuildingManager.onBuildingUpgraded += BuildingUpgraded;

		_currentBuilding = BuildingManager.mainBarracks;

		// During the FTUE_FirstAttack tutorial the close button is hidden and closeWhatever is
		// cleared on the dark background object.
		if( TutorialsManager.Instance != null &&
			TutorialsManager.Instance.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.FTUE_FirstAttack )
		{
			if(closeButton)
			{
				closeButton.SetActive(false);
			}
			if( darkBgCloseObj )
			{
				darkBgCloseObj.closeWhatever = false;
			}
		}
	}

	void OnDestroy()
	{
		// Completes an instant finish whose coroutine was cut short by destruction, so the hire
		// still happens.
		if( IsInstantFinishAnim && _currentBuilding )
			UnitManager.Instance.InstantHireUnitsFrom( _currentBuilding );

		BuildingManager.onBuildingUpgraded -= BuildingUpgraded;
	}

	void Update()
	{
		// Init runs first so the lists exist before the refresh methods below read them.
		if(!Initialized) Init();

		UpdateUnitCreateButtons();
		UpdateAmountLabels();
		UpdateQueueList();
		UpdateBuildingList();
	}
	#endregion

	void UpdateUnitCreateButtons()
	{
		// Only while main tutorials remain, this makes sure every damaged-card row has its
		// purchase button active.
		if( TutorialsManager.Instance.AnyMainTutorialsLeftToDo() )
		{
			for( int i = 0; i < productListItems.Count; ++i)
			{
				ProductItem productItem = productListItems[i];
				if(!productItem) continue;

				if(productItem.purchaseButton.gameObject)
				{
					bool shouldShow = true;
					if(shouldShow)
					{
						PriceData price = null;
						int rumPrice = 0;
						int goldPrice = 0;
						if (price != null) 
						{
							price.TryGetPrice(InGameCurrency.RUM, out rumPrice);
							price.TryGetPrice(InGameCurrency.GOLD, out goldPrice);
						}
						if(NGUITools.GetActive(productItem.purchaseButton.gameObject) != shouldShow)
						{
							NGUITools.SetActive(productItem.purchaseButton.gameObject, shouldShow);
						}
					}
				}
			}
		}
	}

	void UpdateAmountLabels()
	{
		var gameManager = DeltaDNA.Singleton<GameManager>.Instance;
		var unitManager = UnitManager.Instance;
		var buildingManager = BuildingManager.Instance;

		// Waits silently until all three managers exist.
		if( ! gameManager
		|| ! unitManager
		|| ! buildingManager ) return;

		// forceRefresh is consumed here: the cache is emptied and the flag cleared, which forces
		// every label to be rewritten this frame.
		if( HUDPanel.instance && HUDPanel.instance.forceRefresh )
		{
			ClearAmountCache();
			HUDPanel.instance.forceRefresh = false;
		}

		{
			int goldAmount = gameManager.GetGoldAmount();
			int goldAmountMax = gameManager.GetGoldAmountMax();
			if( _goldAmount != goldAmount || _goldAmountMax != goldAmountMax )
			{
				_goldAmount = goldAmount;
				_goldAmountMax = goldAmountMax;

				SetResourceLabel( currentGoldAmountLabel, goldAmount, goldAmountMax );
				SetResourceBar( currentGoldAmountBar, goldAmount, goldAmountMax );
			}
		}

		{
			int rumAmount = gameManager.GetRumAmount();
			int rumAmountMax = gameManager.GetRumAmountMax();
			if( _rumAmount != rumAmount || _rumAmountMax != rumAmountMax )
			{
				_rumAmount = rumAmount;
				_rumAmountMax = rumAmountMax;

				SetResourceLabel( currentRumAmountLabel, rumAmount, rumAmountMax );
				SetResourceBar( currentRumAmountBar, rumAmount, rumAmountMax );
			}
		}

		{
			int skullAmount = gameManager.Skulls;
			if( _skullAmount != skullAmount )
			{
				_skullAmount = skullAmount;
				SetResourceLabel( currentSkullsAmountLabel, skullAmount );
			}
		}

		{
			int unitPopulation		= unitManager.GetCurrentPopulation();
			int unitPopulationQueue	= unitManager.GetCurrentPopulationTraining();
			int populationMax		= buildingManager.GetPopulationCap();
			// While RequestedUnitCount is above zero this branch runs every frame to keep the bars
			// live. The cached population values are only committed once no requests are pending.
			if( _populationAmount != unitPopulation || _populationAmountInQueue != unitPopulationQueue || _populationAmountMax != populationMax || unitManager.RequestedUnitCount > 0)
			{
				if(unitManager.RequestedUnitCount == 0)
				{
					_populationAmount = unitPopulation;

					if( _populationAmountInQueue != unitPopulationQueue )
					{
						// The training count grew, for example from 3 to 5, so both lists are
						// rebuilt. A newly queued card gains a queue row and drops out of the
						// damaged list through IsInQueue. A drop in the count only updates the
						// cache; UpdateQueueList handles finished rows.
						if( unitPopulationQueue > _populationAmountInQueue )
						{
							ClearListItems( productQueueItems );
							InitProductQueue();

							ClearListItems( productListItems );
							InitProductList();
						}

						_populationAmountInQueue = unitPopulationQueue;
					}

					ClearListItems( currentProductItems );
				}

				_populationAmountMax = populationMax;

				SetResourceLabel( currentPopulationAmountLabel, unitPopulation, populationMax );
				SetResourceBar( currentPopulationAmountBarFG, unitPopulation, populationMax );
				// The background bar adds units in training. For example, 10 units plus 4 training
				// with a cap of 20 gives FG 0.5 and BG 0.7.
				SetResourceBar( currentPopulationAmountBarBG, (unitPopulation + unitPopulationQueue), populationMax );
			}
		}
	}

	/// <summary>
	/// Adds up the current-item time left of every BuildingUnitHiring that has data. Sums are kept
	/// in milliseconds as a double, so 90 s plus 30 s returns a 2 minute TimeSpan.
	/// </summary>
	TimeSpan GetCurrentQueueTimeLeft()
	{
		double result = 0.0;

		var buildings = Building.AllInstances;
		for( int i = 0, n = buildings.Count; i < n; ++i )
		{
			var bHiring = buildings[i] as BuildingUnitHiring;
			if(!bHiring) continue;
			if(!bHiring.HasData) continue;

			var time = bHiring.Data.GetCurrentQueueTimeLeft();
			result += time.TotalMilliseconds;
		}

		return TimeSpan.FromMilliseconds(result);
	}

	/// <summary>
	/// Same walk as GetCurrentQueueTimeLeft, but sums each building's GetTotalQueueTimeLeft(false).
	/// </summary>
	TimeSpan GetTotalQueueTimeLeft()
	{
		var result = 0.0;

		var buildings = Building.AllInstances;
		for( int i = 0, n = buildings.Count; i < n; ++i )
		{
			var bHiring = buildings[i] as BuildingUnitHiring;
			if(!bHiring) continue;
			if(!bHiring.HasData) continue;

			var time = bHiring.Data.GetTotalQueueTimeLeft(false);
			result += time.TotalMilliseconds;
		}

		return TimeSpan.FromMilliseconds(result);
	}

	/// <summary>
	/// Builds one combined queue across all hiring buildings, merging entries of the same type. For
	/// example, A holding 2 of X and B holding 3 of X yields a single X entry of 5, placed where X
	/// first appeared.
	/// </summary>
	List<TrainingQueue.QueueItem> GetUnitQueue()
	{
		List<TrainingQueue.QueueItem> result = new List<TrainingQueue.QueueItem>();

		var buildings = Building.AllInstances;
		for( int i = 0, n = buildings.Count; i < n; ++i )
		{
			var bHiring = buildings[i] as BuildingUnitHiring;
			if(!bHiring) continue;
			if(!bHiring.HasData) continue;

			var queue = bHiring.Data.GetUnitQueue();
			var node = queue.First;
			while( node != null )
			{
				var item = node.Value;
				node = node.Next;

				// merge
				if( item.amount > 0 )
				{
					for( int j = 0, m = result.Count; j < m; ++j )
					{
						var resItem = result[j];
						if(resItem.type == item.type)
						{
							// The updated entry is stored back through result[j] so the sum holds
							// even if QueueItem is a value type. The incoming amount is then
							// zeroed, which makes the check below skip it.
							resItem.amount += item.amount;
							result[j] = resItem;
							item.amount = 0;
							break;
						}
					}
				}

				// remove empty
				if(item.amount == 0) continue;

				result.Add(item);
			}
		}

		return result;
	}

	/// <summary>
	/// Visibility is set before the InAnimation check so the info panel and empty label stay
	/// correct during a highlight.
	/// </summary>
	void UpdateQueueList()
	{
		if(!_currentBuilding) return;

		NGUITools.SetActive(QueueInfo, productQueueItems.Count > 0);

		if (queueEmptyLabel != null)
		{
			queueEmptyLabel.gameObject.SetActive(productListItems.Count == 0 && productQueueItems.Count == 0);
		}

		// update queue items
		if(InAnimation) return;

		for( int i = 0; i < productQueueItems.Count; ++i )
		{
			ProductItem item = productQueueItems[i];
			var unitType = item.cardName;
			int amount = _currentBuilding.Data.GetNumUnitsInQueue( unitType );

			if( amount == 0 )
			{
				// A row whose count reached 0 has finished. StartCoroutine runs
				// ItemFinishHighlight up to its first yield, so InAnimation is already true when
				// this method returns, and later frames skip the loop.
				StartCoroutine( ItemFinishHighlight(unitType) );
				return;
			}

			if( item.amountLabel )
			{
				sb.Length = 0;
				sb.AppendNumber(amount, false);
				item.amountLabel.text = sb.ToString();
			}

			// first item updated too
			if(i == 0)
			{
				var time = _currentBuilding.Data.GetCurrentQueueTimeLeft();

				if (item.CardUIBase != null)
				{
					var _cardUIBase = item.CardUIBase;
					float maxTime = CardManager.GetHealingTime(item.cardName);

					ProductQueueUnit prodQueueUnitObj = item.gameObject.GetComponent<ProductQueueUnit>();
					
					prodQueueUnitObj.progressBar.gameObject.SetActive(true);

					if (prodQueueUnitObj != null)
					{
						// Progress is 1 minus the clamped fraction of time left. For example, 30 s
						// left of a 120 s healing time gives 0.75.
						prodQueueUnitObj.SetProgressBar(1f - Mathf.Clamp01((float)time.TotalSeconds / maxTime));
					}
				}

				var queueTime = _currentBuilding.Data.GetCurrentQueueTimeLeft();

				if(queueFinishTimeLabel)
				{
					sb.Length = 0;
					queueTime.TimeLeftToString( ref sb );
					queueFinishTimeLabel.text = sb.ToString();
				}

				if(queueInstantFinishPriceLabel)
				{
					// The skull price comes from the minutes left; a price of 0 or less shows the
					// localized free label instead.
					int instantFinishSkullPrice = NetworkManager.Instance.TimeToSkulls(queueTime.TotalMinutes, false);
					sb.Length = 0;
					if(instantFinishSkullPrice > 0)
					{
						sb.AppendNumber(instantFinishSkullPrice, false);
					}
					else
					{
						sb.Append( Language.Get("PRICE_LABEL_FREE", "Text") );
					}
					queueInstantFinishPriceLabel.text = sb.ToString();
				}
			}
		}
	}

	/// <summary>
	/// The fade plays only when the finished card is in the first row and is no longer damaged;
	/// otherwise the lists are rebuilt at once. Both lists are always rebuilt at the end, and then
	/// InAnimation is released.
	/// </summary>
	IEnumerator ItemFinishHighlight(eCardName name)
	{
		InAnimation = true;

		ProductItem item = productQueueItems[0];

		if(name == item.cardName && ! CardManager.IsDamagedCard(name))
		{
			ProductQueueUnit prodQueueUnitObj = item.gameObject.GetComponent<ProductQueueUnit>();
			prodQueueUnitObj.SetProgressBar(1f);

			((TweenAlpha)item.GetComponent<TweenAlpha>()).enabled = true;

			yield return new WaitForSeconds(1.2f);
		}

		ClearListItems( productQueueItems );

		InitProductQueue();

		ClearListItems( productListItems );
	
		InitProductList();

		InAnimation = false;
	}

	/// <summary>
	/// The centre sprite uses "on" once population plus training reaches the cap, and "off" below
	/// it. The selected building is tinted white and the others grey.
	/// </summary>
	void UpdateBuildingList()
	{
		// update building status
		int unitPopulation = UnitManager.Instance.GetCurrentPopulation() + UnitManager.Instance.GetCurrentPopulationTraining();
		int populationMax = BuildingManager.Instance.GetPopulationCap();
        string centerSpriteName = unitPopulation < populationMax ? "level_bar_center_off" : "level_bar_center_on";
		for( int i = 0; i < buildingListItems.Count; ++i )
		{
			BuildingListItem item = buildingListItems[i];
			if(item.sprite)
			{
				item.sprite.spriteName = centerSpriteName;
				item.sprite.color = item.building == _currentBuilding ? Color.white : Color.grey;

				if(item.processingSprite)
				{
					bool isProcessing = item.building.Data.GetUnitQueueCount() > 0;
					NGUITools.SetActive(item.processingSprite.cachedGameObject, isProcessing);
					if(isProcessing)
					{
						// sin(t·2)·0.5 + 0.5 keeps alpha between 0 and 1 and pulses about every
						// 3.14 s of real time.
						item.processingSprite.alpha = Mathf.Sin(Time.realtimeSinceStartup * 2f) * 0.5f + 0.5f;
					}
				}
			}
		}
	}

	/// <summary>
	/// The product list is built before the queue. Both use IsInQueue or the same building data, so
	/// queued cards appear only in the queue.
	/// </summary>
	void Init()
	{
		if(Initialized) return;

		Initialized = true;

		InitBuildingSelection();
		InitProductList();
		InitProductQueue();
	}

	/// <summary>
	/// Only upgrades of hiring buildings rebuild the selector; other buildings are ignored.
	/// </summary>
	void BuildingUpgraded(Building building)
	{
		var bh = building as BuildingUnitHiring;
		if(bh)
		{
			RefreshBuildings();
		}
	}

	/// <summary>
	/// Stays -1 when the current building is not in the list, for example while it is upgrading. In
	/// that case the previous and next buttons do nothing.
	/// </summary>
	int currentBuildingIndex = -1;
	class BuildingListItem
	{
		public GameObject gameObject;
		public BuildingUnitHiring building;
		public UISprite sprite;
		public UISprite processingSprite;
	};
	List<BuildingListItem> buildingListItems = new List<BuildingListItem>();

	/// <summary>
	/// Rebuilds the selector in Building.AllInstances order, skipping non-hiring and upgrading
	/// buildings. An entry is added even when the prefab is missing; it then has no sprite, and
	/// UpdateBuildingList skips it.
	/// </summary>
	void RefreshBuildings()
	{
		currentBuildingIndex = -1;

		for( int i = 0; i < buildingListItems.Count; ++i )
		{
			var item = buildingListItems[i];
			GameObject.Destroy(item.gameObject);
		}
		buildingListItems.Clear();

		var buildings = Building.AllInstances;
		for( int i = 0, n = buildings.Count; i < n; ++i )
		{
			var building = buildings[i] as BuildingUnitHiring;
			if(!building) continue;
			if(building.Upgrading) continue;

			var item = new BuildingListItem();
			buildingListItems.Add(item);
			if(building == _currentBuilding)currentBuildingIndex = buildingListItems.Count - 1;

			item.building = building;

			if(buildingListItem)
			{
				var gObj = GameObject.Instantiate( buildingListItem ) as GameObject;
				// Object names are 1-based, because Count already includes the new entry.
				gObj.name = "BuildingItem " + buildingListItems.Count;
				NGUITools.SetActive(gObj, true);
				var trans = gObj.transform;
				trans.parent = buildingStatusGrid.transform;
				trans.ResetLocal();

				item.sprite = gObj.GetComponent<UISprite>();

				if(item.sprite)
				{
					item.sprite.color = (building == _currentBuilding) ? Color.white : Color.grey;
					var tProcessing = item.sprite.cachedTransform.FindChild("Processing");
					item.processingSprite = !tProcessing ? null : tProcessing.GetComponent<UISprite>();
					if(item.processingSprite)
					{
						NGUITools.SetActive(item.processingSprite.cachedGameObject, false);
					}
				}
			}
		}

		RepositionGrid(buildingStatusGrid, null);
	}

	/// <summary>
	/// The selector is built only while it is empty. SelectBuilding leaves it in place, so its
	/// index and entries survive a switch, and only upgrade events rebuild it.
	/// </summary>
	void InitBuildingSelection()
	{
		if( ! _currentBuilding ) return;

		if(currentBuildingLabel)
		currentBuildingLabel.text = Language.Get(_currentBuilding.buildingType.ToString(), "Buildings").ToUpper();

		if(buildingListItems.Count == 0)
		{
			RefreshBuildings();
		}
	}

	/// <summary>
	/// A comparison for Transform sorting. Inactive objects sort first. Active ones are ordered by
	/// card level ascending, then by Priority when both card data records exist, then by the card
	/// name text.
	/// </summary>
	public static int SortByType(Transform a, Transform b)
	{
		// sort active only
		if(!NGUITools.GetActive(a.gameObject)) return -1;
		if(!NGUITools.GetActive(b.gameObject)) return 1;

		var aProductItem = a.GetComponent<ProductItem>();
		var bProductItem = b.GetComponent<ProductItem>();

		PlayerCard cardA = CardManager.GetPlayerCard(aProductItem.cardName);
		PlayerCard cardB = CardManager.GetPlayerCard(bProductItem.cardName);

		if(cardA.Level != cardB.Level) return cardA.Level.CompareTo(cardB.Level);

		CardData dataA = CardManager.GetCardData(cardA.Name);
		CardData dataB = CardManager.GetCardData(cardB.Name);

		if(dataA != null && dataB != null && dataA.Priority != dataB.Priority) return dataA.Priority.CompareTo(dataB.Priority);
		return cardA.Name.ToString().CompareTo(cardB.Name.ToString());
	}

	void InitProductList()
    {
		if (!_currentBuilding) return;
		if (!productionListGrid) return;
		// Returns when the list is already filled, so callers must run ClearListItems first, as
		// every caller here does.
		if (productListItems.Count > 0) return;

		var timeSeconds		= " "+Language.Get("DURATION_SECOND","Text");
		var timeMinutes		= " "+Language.Get("DURATION_MINUTE","Text")+" ";
		var timeHours		= " "+Language.Get("DURATION_HOUR","Text")+" ";
		var timeDay			= " "+Language.Get("DURATION_DAY","Text")+" ";
		var unitManager		= UnitManager.Instance;
		productionListGrid.sorting = UIGrid.Sorting.None;

		List<PlayerCard>	sortedCardList = new List<PlayerCard>();
		for( int i = 0, n = CardManager.PlayersCards.Count; i < n; ++i )
		{
			var cardData = CardManager.PlayersCards[i];
			if(cardData == null) continue;
			if(cardData.GetDamagedAmount() <= 0) continue;
			if( IsInQueue( cardData.Name ) ) continue;
			bool inserted = false;
			// Insertion keeps the cards in descending damageTime order. Damage times of 5, 9 and 7
			// end up as 9, 7, 5. Because the test is a strict greater-than, equal times keep the
			// order in which they arrived.
			for( int j = 0; j < sortedCardList.Count; ++j )
			{
				if( cardData.damageTime > sortedCardList[j].damageTime )
				{
					inserted = true;
					sortedCardList.Insert(j, cardData);
					break;
				}
			}
			if(!inserted) sortedCardList.Add(cardData);
		}

		int unitNum = 0;
		for( int i = 0, n = sortedCardList.Count; i < n; ++i)
		{
			var cardData = sortedCardList[i];

			var gObj = GameObject.Instantiate(productListItem) as GameObject;
			var p = gObj.GetComponent<ProductItem>();
			if(!p)
			{
				GameObject.Destroy(gObj);
				continue;
			}
			gObj.name = "ProductItem " + (unitNum++);
			NGUITools.SetActive(gObj, true);
			var trans = p.cachedTransform;
			trans.parent = productionListGrid.transform;
			trans.ResetLocal();
			p.CardUIBase.gameObject.transform.localScale = Vector3.one * 0.9f;
			p.CardUIBase.gameObject.transform.localPosition = new Vector3(0, 90, 0);

			productListItems.Add(p);
			p.cardName = cardData.Name;

			p.CardUIBase.SetRarity(cardData.Name);

			if (p._longPress != null)
			{
				p._longPress.cardName = cardData.Name;
			}

			if (p._tutorialElement != null)
			{
				p._tutorialElement.descriptor.cardName = cardData.Name;
			}

			var rarityColor = new Color32(199, 214, 222, 255);

			if (p.CardUIBase != null)
			{
				p.CardUIBase.SetCardArt(cardData.Name , rarityColor);
				p.CardUIBase.SetLevel(cardData.Level);
				p.CardUIBase.SetProgress(cardData.Amount , CardManager.GetNextLevelAmountRequirement(cardData.Name));
			}

			if (p.TimeLabel != null)
			{
				// Splits seconds into units and shows the two largest, starting at the first
				// non-zero of days or hours. For example, 3725 s gives 5 s, 2 min, 1 h and 0 days,
				// so the label reads hours and minutes.
				var totalTime	= (int)CardManager.GetHealingTime(cardData.Name);
				var seconds		= totalTime % 60; totalTime /= 60;
				var minutes		= totalTime % 60; totalTime /= 60;
				var hours		= totalTime % 24; totalTime /= 24;
				var days		= totalTime;

				if(days != 0)
				{
					p.TimeLabel.text = days.ToString()+timeDay+hours.ToString()+timeHours;
				}
				else if(hours != 0)
				{
					p.TimeLabel.text = hours.ToString()+timeHours+minutes.ToString()+timeMinutes;
				}
				else
				{
					p.TimeLabel.text = minutes.ToString()+timeMinutes+seconds.ToString()+timeSeconds;
				}
			}
			p.Glow(false);
			if (p.purchaseButtonLabel)
			{
				p.purchaseButtonLabel.text = Language.Get("UI_BUTTON_RECRUIT", "Text");
			}

			if (p.requirementLabel)
			{
				NGUITools.SetActive(p.requirementLabel.cachedGameObject, false);
			}

			if (p.requirementLock)
			{
				NGUITools.SetActive(p.requirementLock.cachedGameObject, false);
			}

			if(p.purchaseButton)
			{
				NGUITools.SetActive(p.purchaseButton.cachedGameObject, true);
			}

			if(p.CardUIBase != null)
			{
				p.CardUIBase.SetHealth( cardData == null ? 0.0f : cardData.GetHealPercent() );
			}

			// The country buff discount is applied only when it is positive. The price label then
			// shows the gold amount if positive, followed by the rum amount if positive.
			var price = CardManager.GetHealingPrice(cardData);
			var countryBuff = BuffManager.Instance.GetCurrentCountryBuff();
			if(countryBuff.squad_repair_discount > 0.0f)
			{
				price = price.ApplyPriceDiscount(countryBuff.squad_repair_discount);
			}

			int rumPrice = 0;
			int goldPrice = 0;
			if (price != null)
			{
				price.TryGetPrice(InGameCurrency.RUM, out rumPrice);
				price.TryGetPrice(InGameCurrency.GOLD, out goldPrice);
			}
			if (p.PriceLabel)
			{
				sb.Length = 0;
				if (goldPrice > 0)
				{
					sb.AppendNumber(goldPrice, true);
				}

				if (rumPrice > 0)
				{
					sb.AppendNumber(rumPrice, true);
				}
				p.PriceLabel.text = sb.ToString();
			}
		}

		RepositionGrid(productionListGrid, productionListScroll);

		//Scroll it to last position.
		if (productionListGrid)
		{
			// After repositioning, the grid is pinned at x = 130 before any saved scroll position
			// is applied.
			Vector3 newPos = productionListGrid.transform.localPosition;
			newPos.x = 130;
			productionListGrid.transform.localPosition = newPos;
		}

		if(productionListScroll)
		{
			// The saved position is restored only when one of the values is non-zero, and both are
			// zeroed afterwards so the restore happens once.
			if(!Vector3.zero.Compare(prevScrollPos) || !Vector2.zero.Compare(prevScrollOffset))
			{
				productionListScroll.transform.localPosition = prevScrollPos;
				productionListScroll.panel.clipOffset = prevScrollOffset;
				productionListScroll.UpdateScrollbars(false);
				prevScrollPos = Vector3.zero;
				prevScrollOffset = Vector2.zero;
			}
		}
	}

	bool IsInQueue(eCardName name)
	{
		if( ! _currentBuilding ) return false;
		return _currentBuilding.Data.GetNumUnitsInQueue( name ) > 0;
	}

	/// <summary>
	/// Rows are placed by hand, 230 units left of the previous one (x = 0, -230, -460). Names count
	/// down from queue.Count, and entries with an amount of 0 are skipped. This method appends
	/// without checking the list, so callers clear productQueueItems first.
	/// </summary>
	void InitProductQueue()
	{
		if(!_currentBuilding) return;
		if(!productionQueueGrid) return;
		var unitManager = UnitManager.Instance;
		var queue = _currentBuilding.Data.GetUnitQueue();
		var node = queue.First;
		int queueCount = queue.Count;
		int startCoordX = 0;
		while( node != null )
		{
			if(queueEmptyLabel)
			{
				NGUITools.SetActive(queueEmptyLabel.gameObject, false);
			}

			var item = node.Value;
			node = node.Next;

			if(item.amount == 0) continue;

			var gObj = GameObject.Instantiate( productQueueItem ) as GameObject;
			var p = gObj.GetComponent<ProductItem>();
			if(!p)
			{
				GameObject.Destroy(gObj);
				continue;
			}
			gObj.name = "QueueItem " + (queueCount--);
			NGUITools.SetActive(gObj, true);
			// The cancel button is hidden while main tutorials remain or the TipBlacksmith
			// tutorial is running.
			if( TutorialsManager.Instance.AnyMainTutorialsLeftToDo() ||
				TutorialsManager.Instance.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.TipBlacksmith)
			{
				NGUITools.SetActive(gObj.GetComponent<ProductItem>().cancelButton, false);
			}
			var trans = p.cachedTransform;
			trans.parent = productionQueueGrid.transform;
			trans.ResetLocal();
			trans.localPosition += new Vector3(startCoordX, 0, 0);
			startCoordX -= 230;

			var trans2 = p.CardUIBase.gameObject.transform;
			trans2.localScale = Vector3.one * 0.5f;
			trans2.localPosition = trans2.localPosition + new Vector3(-79f, -15f, 0f);

			productQueueItems.Add(p);
			p.cardName = item.type;

			if (p.CardUIBase != null)
			{
				p.CardUIBase.SetCardArt(item.type);
				p.CardUIBase.ShowProgressPanel(false);
				p.CardUIBase.ShowHealthPanel(false);
				p.CardUIBase.SetLevel(0);
				p.CardUIBase.SetRarity(item.type);
			}

			if(p.amountLabel)
			{
				sb.Length = 0;
				sb.Append("x");
				sb.AppendNumber(item.amount, false);
				p.amountLabel.text = sb.ToString();
			}
		}

		if(queueEmptyLabel && productListItems.Count == 0 && productQueueItems.Count == 0)
		{
			NGUITools.SetActive(queueEmptyLabel.gameObject, true);
		}
		else if(queueEmptyLabel)
		{
			NGUITools.SetActive(queueEmptyLabel.gameObject, false);
		}

		RepositionGrid(productionQueueBGGrid, productionQueueScroll);
	}

	/// <summary>
	/// Expects at least one queue row, since it reads productQueueItems[0]. It fills and fades that
	/// row, waits 1.2 s, then hires everything queued in the building through UnitManager.
	/// </summary>
	IEnumerator ItemInstantFinishHighlight()
	{
		IsInstantFinishAnim = InAnimation = true;

		ProductItem item = productQueueItems[0];

		ProductQueueUnit prodQueueUnitObj = item.gameObject.GetComponent<ProductQueueUnit>();
		prodQueueUnitObj.SetProgressBar(1f);

		((TweenAlpha)item.GetComponent<TweenAlpha>()).enabled = true;

		yield return new WaitForSeconds(1.2f);

		if( _currentBuilding )
			UnitManager.Instance.InstantHireUnitsFrom(_currentBuilding);

		IsInstantFinishAnim = InAnimation = false;
	}

	public void InstantFinishQueueClicked()
    {
        StartCoroutine(ItemInstantFinishHighlight());
	}

	/// <summary>
	/// Ignored during main tutorials. Every other item's indicator is turned off, and the clicked
	/// card's indicator flips between shown and hidden.
	/// </summary>
	public void CurrentProductClicked( eCardName cardName )
	{
		if(TutorialsManager.Instance.AnyMainTutorialsLeftToDo()) return;

		for (int i = 0; i < currentProductItems.Count; ++i)
		{
			ProductItem item = currentProductItems[i];
			if(item.cardName != cardName) // Turn off
			{
				if(item.incidatorSprite)
				{
					NGUITools.SetActive(item.incidatorSprite.cachedGameObject, false);
				}
			}
			else
			{
				if(item.incidatorSprite)
				{
					NGUITools.SetActive(item.incidatorSprite.cachedGameObject, !NGUITools.GetActive(item.incidatorSprite.cachedGameObject));
				}
			}
		}
	}

	public void RemoveProductClicked(UnitTypes type)
	{
		if(TutorialsManager.Instance.AnyMainTutorialsLeftToDo()) return;
		if(type == UnitTypes.NONE) return;
        UnitManager.Instance.RemoveUnits(type, 1, true);
	}

	/// <summary>
	/// Only asks for confirmation. The text differs depending on whether the card is the one
	/// currently training, and the rum price is formatted into it. DequeueProduct runs only from
	/// the dialog's confirm callback.
	/// </summary>
	public void DequeueProductClicked(eCardName type)
	{
		if( eCardName.NONE != type )
		{
			var countryBuff = BuffManager.Instance.GetCurrentCountryBuff();
			var price = CardManager.GetHealingPrice(type);
			if(countryBuff.squad_repair_discount > 0.0f)
			{
				price = price.ApplyPriceDiscount(countryBuff.squad_repair_discount);
			}

			int rumPrice = 0;
			if (price != null)
			{
				price.TryGetPrice(InGameCurrency.RUM, out rumPrice);
			}

			string desc = string.Empty;
			if (_currentBuilding.Data.GetCurrentUnit() == type)
			{
				desc = string.Format(Language.Get("HANGAR_DEQUEUE_DESC"), rumPrice.ToString());
			}
			else
			{
				desc = string.Format(Language.Get("HANGAR_DEQUEUE_DESC2"), rumPrice.ToString());
			}

			GUIManager.Instance.ShowOkCancelDialog(
				string.Format(Language.Get("HANGAR_DEQUEUE_TITLE"), CardManager.GetCardName(type)),
				desc,
				Language.Get("HANGAR_DEQUEUE_REMOVE"),
				Language.Get("HANGAR_DEQUEUE_CANCEL"),
				(dialog) =>
				{
					DequeueProduct(type);
				});
		}
	}

	/// <summary>
	/// On success, the changed queue is saved through SetBuildingData. The screen then updates on a
	/// later frame, when UpdateQueueList sees the count fall to 0.
	/// </summary>
	void DequeueProduct(eCardName type)
	{
		if( eCardName.NONE != type )
		{
			if(!_currentBuilding.Data.RemoveFromQueue( type ))
			{
				Debug.LogWarning("Unit dequeue failed");
			}
			else
			{
				// save data
				BuildingManager.Instance.SetBuildingData( _currentBuilding.Data );
			}
		}
	}

	public void ShowUnitInfo(eCardName type)
	{
	}

	public void EnqueueProductClicked(eCardName type)
	{
		if(type != eCardName.NONE)
			StartCoroutine(EnqueueUnit( type ));
	}

	/// <summary>
	/// Runs as a coroutine so it can wait on the not-enough dialog. It rechecks the price after the
	/// dialog closes, because the player may have gained currency meanwhile, and stops with an
	/// error if still short.
	/// </summary>
	IEnumerator EnqueueUnit(eCardName type)
	{
		if(type == eCardName.NONE) yield break;

		GameManager gameManager = DeltaDNA.Singleton<GameManager>.Instance;
		GUIManager guiManager = GUIManager.Instance;

		var price = CardManager.GetHealingPrice(type);
		if(price == null) yield break;

		var countryBuff = BuffManager.Instance.GetCurrentCountryBuff();
		if(countryBuff.squad_repair_discount > 0.0f)
		{
			price = price.ApplyPriceDiscount(countryBuff.squad_repair_discount);
		}

		if( ! price.HasEnough() )
		{
			if (notEnoughPanel == null)
			{
				notEnoughPanel = guiManager.ShowNotEnoughDialog( price );
			}
			while (guiManager.NotEnoughDialogOpen)
			{
				yield return null;
			}
			if (notEnoughPanel)
			{
				Destroy(notEnoughPanel.gameObject);
			}
		}

		if( ! price.HasEnough() )
		{
			if(GameErrors.Instance)
			{
				GameErrors.Instance.SetError( eGameError.ERROR_OUT_OF_PLASMA );
			}
			yield break;
		}

		// On success, only the damaged list is rebuilt here. The queue rows follow when
		// UpdateAmountLabels sees training population grow. Every barracks of the player's faction
		// refreshes its training bar before the data is saved.
		var result = _currentBuilding.Data.QueueUnit( type );
		if(result)
		{
			// refresh
			ClearListItems( productListItems );
			InitProductList();
			if(BuildingManager.Instance)
			{
				List <Building> hangars = new List <Building> ();

				if (DeltaDNA.Singleton<GameManager>.Instance.Faction == Faction.HUMANS)
				{
					hangars = Building.GetAllBuildingsByType(eBuildingType.BASIC_BARRACKS);
				}
				else
				{
					hangars = Building.GetAllBuildingsByType(eBuildingType.BASIC_BARRACKS_ALIEN);
				}
				foreach(Building b in hangars)
				{
					b.RefreshTrainingBar();
				}
				BuildingManager.Instance.SetBuildingData(_currentBuilding.Data);
			}
		}
	}

	void ClearListItems( List<ProductItem> items )
	{
		for( int i = 0; i < items.Count; ++i )
		{
			var item = items[i];
			if(!item) continue;
			// Detaching first matters because Destroy takes effect at the end of the frame.
			// Without it, a grid reposition in the same frame would still count the row.
			item.cachedTransform.parent = null;
			Destroy(item.gameObject);
		}
		items.Clear();
	}

	public void SelectPreviousBuildingClicked()
	{
		// Wraps backwards: with 3 buildings, index 0 moves to 2.
		if(currentBuildingIndex == -1) return;
		currentBuildingIndex--;
		if(currentBuildingIndex < 0) currentBuildingIndex = buildingListItems.Count - 1;

		var building = buildingListItems[currentBuildingIndex].building;
		SelectBuilding( building );
	}

	public void SelectNextBuildingClicked()
	{
		// Wraps forwards: with 3 buildings, index 2 moves to 0.
		if(currentBuildingIndex == -1) return;
		currentBuildingIndex++;
		if( currentBuildingIndex >= buildingListItems.Count ) currentBuildingIndex = 0;

		var building = buildingListItems[currentBuildingIndex].building;
		SelectBuilding( building );
	}

	/// <summary>
	/// The queue rows and the damaged list are cleared here. Clearing Initialized makes the next
	/// Update run Init for the new building.
	/// </summary>
	public void SelectBuilding( Building building )
	{
		if(! building) return;

		ClearListItems( productQueueItems );
		ClearListItems( productListItems );

		// The building row is not rebuilt. The white and grey tint follows the new selection
		// through UpdateBuildingList, and InitBuildingSelection updates the title on the next
		// Init.
		_currentBuilding = building;

		Initialized = false;
	}
}
