using UnityEngine;

/// <summary>
/// One stat row (name, value, bar) of the barracks' unit training panel.
/// </summary>
public class BarracksStatsBar : MonoBehaviour
{
	public UILabel nameLabel;
	public UISprite bar;
}
