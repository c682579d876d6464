using UnityEngine;

/// <summary>
/// One upgrade slot of the radial menu: a price or stat label with its currency icon.
/// </summary>
public class UpgradeInfoObject : MonoBehaviour
{
	public UILabel PriceLabel;
	public UISprite CurrencyIcon;

	private GameObject _cachedGameObject;

	public GameObject CachedGameObject
	{
		get
		{
			if (_cachedGameObject == null)
			{
				_cachedGameObject = gameObject;
			}
			return _cachedGameObject;
		}
	}
}
