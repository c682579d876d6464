/*
 * Shows one offer reward as a name label and an icon. SetSprite loads five NGUI atlases from
 * Resources on each call, then picks the atlas and sprite name by reward type. Building icons are
 * derived from the building enum's name.
 */
using UnityEngine;
using DeltaDNA;

public class OfferItem : MonoBehaviour
{
	public UILabel Label;
	public UISprite Image;

	public void Init(OffersManager.Reward reward)
	{
		if(Label)
		{
			Label.text = reward.GetName();
		}

		SetSprite(reward);
	}

	private void SetSprite(OffersManager.Reward reward)
	{
		if(!Image)
		{
			return;
		}

		// Resources.Load returns null for a missing asset, which leaves that atlas null; the
		// switch then assigns that null atlas to the sprite.
		GameObject atlasGO = Resources.Load("Atlas/GUIAtlasNew") as GameObject;
		GameObject miscAtlasGO = Resources.Load("Atlas/MiscAtlas") as GameObject;
		GameObject marketAtlasGO = Resources.Load("Atlas/Market") as GameObject;
		GameObject buildingsAtlasGO = Resources.Load("Atlas/Buildings") as GameObject;
		GameObject unitsAtlasGO = Resources.Load("Atlas/Units") as GameObject;

		UIAtlas atlas = null;
		UIAtlas miscAtlas = null;
		UIAtlas marketAtlas = null;
		UIAtlas buildingAtlas = null;
		UIAtlas unitsAtlas = null;

		if(atlasGO != null)
		{
			atlas = atlasGO.GetComponent<UIAtlas>();
		}
		
		if(miscAtlasGO != null)
		{
			miscAtlas = miscAtlasGO.GetComponent<UIAtlas>();
		}

		if(marketAtlasGO != null)
		{
			marketAtlas = marketAtlasGO.GetComponent<UIAtlas>();
		}

		if(buildingsAtlasGO != null)
		{
			buildingAtlas = buildingsAtlasGO.GetComponent<UIAtlas>();
		}

		if(unitsAtlasGO != null)
		{
			unitsAtlas = unitsAtlasGO.GetComponent<UIAtlas>();
		}

		// A reward type not listed here leaves the Image's current sprite and atlas unchanged.
		switch(reward.Type)
		{
			case OffersManager.RewardType.SKULLS:
			Image.spriteName = "skull_icon";
			Image.atlas = atlas;
			break;

			case OffersManager.RewardType.FILL_UP:
			Image.atlas = miscAtlas;
			Image.spriteName = "Fill_Gold_Rum";
			break;

			case OffersManager.RewardType.BUILDING_UPGRADE:
			Image.spriteName = GetBuildingSprite(reward.GetBuilding());
			Image.atlas = buildingAtlas;
			break;
			
			case OffersManager.RewardType.CARPENTER_UPGRADE:
			Image.spriteName = GetBuildingSprite(eBuildingType.CARPENTER);
			Image.atlas = buildingAtlas;
			break;
			
			case OffersManager.RewardType.DECORATIVE_BUILDING:
			Image.spriteName = GetBuildingSprite(reward.GetBuilding());
			Image.atlas = buildingAtlas;
			break;

			case OffersManager.RewardType.UNLOCK_LEADER:
			// The leader icon comes from UnitManager's round unit sprite, drawn from the units
			// atlas.
			Image.spriteName = UnitManager.Instance.GetRoundUnitSprite(reward.GetLeader());
			Image.atlas = unitsAtlas;
			break;
			
			case OffersManager.RewardType.RESOURCE_BOOST:
			Image.atlas = miscAtlas;
			// Any boost currency other than GOLD shows the rum boost sprite.
			if(reward.GetBoostCurrency() == InGameCurrency.GOLD)
			{
				Image.spriteName = "PearlShop_GoldBoost2";
			}
			else
			{
				Image.spriteName = "PearlShop_RumBoost2";
			}
			break;

			case OffersManager.RewardType.IMMUNITY:
			Image.spriteName = "immunity_icon";
			Image.atlas = marketAtlas;
			break;
		}
	}

	private string GetBuildingSprite(eBuildingType building)
	{
		// For example, eBuildingType.CARPENTER gives "carpenter_icon", which must exist in the
		// buildings atlas.
		return building.ToString().ToLower() + "_icon";
	}
}
