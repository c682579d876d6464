/*
 * Fills the buff shop grid when the shop opens. Start takes the parent building from the current
 * in-game window's BuildingPanel and then builds the list. PopulateMissions sorts the shared buff
 * list by category and priority and skips buffs outside the three shop categories. It then puts a
 * header before the first buff of each category, followed by one card per buff.
 */
using System;
using System.Collections.Generic;
using DeltaDNA;
using UnityEngine;


public class BuffShop : MonoBehaviour
{
	public GameObject BuffShopItemObj;
	public GameObject BuffShopHeaderObj;
	Building building = null;
	
	public GameObject grid;
	public UIGrid uiGrid;
	

	public Building ParentBuilding
	{
		get { return building; }
		set
		{
			if(building!=value)
			{
				building = value;
			}
		}
	}
	
	void Start()
	{
		if(GUIManager.Instance)
		{
			UIPanel _currentInGameWindow = GUIManager.Instance.GetCurrentInGameWindow();
			if(_currentInGameWindow!=null)
			{
				BuildingPanel bp = _currentInGameWindow.GetComponent<BuildingPanel>();
				if(bp)
				{
					ParentBuilding = bp.ParentBuilding;
				}
				
				// The list is built whenever a current in-game window exists, whether or not that
				// window has a BuildingPanel.
				PopulateMissions();
			}
		}
	}
	private void PopulateMissions()
	{
		// Create enough mission items to fill the grids
		if (null == BuffManager.Instance || null == BuffShopItemObj)
			return;
		
		List<StaticBuff> staticBuffData = BuffManager.Instance._buffStats;
		BuffCategory currentCategory = BuffCategory.NONE;
		GameObject itemGO = null;
		BuffShopItem itemBuffShopItem = null;
		BuffShopItemHeader itemBuffShopItemHeader = null;
		
		if(null != staticBuffData)
		{
			// Sort so the boost is first in the list
			staticBuffData.Sort((StaticBuff a, StaticBuff b)=>
          	{
				// This sorts BuffManager's own list in place. Category is compared first and
				// priority only breaks ties, so two stronghold buffs with priorities 2 and 1 end
				// up as 1 then 2.
				return a.category != b.category ? a.category.CompareTo(b.category) : a.priority.CompareTo(b.priority);
			});
			
			int curBuffIdx = 0;
			float accTimeTaken = 0;
			// The loop also stops once the Time.deltaTime added on each pass sums to 30.
			while ( curBuffIdx < staticBuffData.Count && accTimeTaken < 30)
			{
				accTimeTaken += Time.deltaTime;
				if(staticBuffData[curBuffIdx].category != BuffCategory.BUFF_SHOP_STRONGHOLD && 
				   staticBuffData[curBuffIdx].category != BuffCategory.BUFF_SHOP_TACTICS &&
				   staticBuffData[curBuffIdx].category != BuffCategory.BUFF_SHOP_UNITS)
				{
					curBuffIdx++;
					continue;
				}
				
				// A header does not advance curBuffIdx, so the next pass sees the same buff with
				// currentCategory now matching and creates its card.
				if(currentCategory!=staticBuffData[curBuffIdx].category)
				{
					currentCategory = staticBuffData[curBuffIdx].category;
					
					// Add a header instead of a card
					if(BuffShopHeaderObj!=null)
					{
						itemGO = ((GameObject)Instantiate(BuffShopHeaderObj));
					}
				}
				else
				{
					currentCategory = staticBuffData[curBuffIdx].category;
					itemGO = ((GameObject)Instantiate(BuffShopItemObj));
				}
				
				if(null != itemGO)
				{
					// try the item properly as a buff item
					itemBuffShopItem = itemGO.GetComponent<BuffShopItem>();
					
					if(itemBuffShopItem!=null)
					{
						itemBuffShopItem._parentPanel = this;
						itemBuffShopItem.Init(staticBuffData[curBuffIdx].ID);
						++curBuffIdx;
					}
					else
					{
						// if it has not been added as a buff, it will be added as a header
						itemBuffShopItemHeader = itemGO.GetComponent<BuffShopItemHeader>();
						if(itemBuffShopItemHeader != null)
						{
							itemBuffShopItemHeader.Init(staticBuffData[curBuffIdx].category);
						}
					}
					
					itemGO.transform.parent = grid.transform;
					itemGO.transform.localPosition = Vector3.zero;
					itemGO.transform.localScale = Vector3.one;
				}
				
				uiGrid.repositionNow = true;
			}
		}
	}
}
