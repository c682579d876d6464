using UnityEngine;

/// <summary>
/// Widgets of one unit slot in the tavern: the unit's picture, its count, its shadow (big or
/// small) and its info text. TavernUnits fills them.
/// </summary>
public class TavernUnitInfo : MonoBehaviour
{
	public UISprite Unit;
	public UILabel amount;
	public UISprite BigShadow;
	public UISprite SmallShadow;
	public GameObject info;
	public UILabel infoText;
}
