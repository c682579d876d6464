/*
 * Sets a buff shop section header to the localized name of its buff category, and only when both
 * the label and BuffManager exist.
 */
using UnityEngine;

public class BuffShopItemHeader : MonoBehaviour
{
	public UILabel _header;

	internal void Init(BuffCategory buffCategory)
	{
		if (_header && BuffManager.Instance)
		{
			_header.text = BuffManager.Instance.GetCategoryLocalization(buffCategory);
		}
	}
}
