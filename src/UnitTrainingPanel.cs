/*
 * Holds the assigned widgets and data for one unit entry in a barracks panel: name, sprite, price,
 * currency, amount, info, train button and stat bars. It has no behaviour of its own.
 */
using UnityEngine;

public class UnitTrainingPanel : MonoBehaviour
{
	
	public BuildingBarracksPanel ParentPanel;
	
	public UnitTypes UnitType;
	public UnitStat UnitStats;
	
	public UILabel UnitName;
	public UISprite UnitSprite;
	
	public UILabel Price;
	public UISprite Currency;
	
	public UILabel Amount;
	
	public UISprite Background;
	public UISprite ButtonBackground;
	
	public UILabel Info;
	public HireButton TrainButton;
	
	public BarracksStatsBar[] StatBars;
}
