using System;
using UnityEngine;

/// <summary>
/// Country button of the country buff panel: shows the country's name and flag; a tap previews
/// that country on every panel listening (CountryBuffPanel.onCountrySelect). The previewed one is
/// highlighted.
/// </summary>
public class CountrySelectButton : MonoBehaviour
{
	public UILabel countryLabel;
	public UISprite flagSprite;
	public GameObject selectedHighlight;

	private COUNTRY _country = COUNTRY.NONE;

	public void Init(COUNTRY country, string countryName)
	{
		_country = country;
		if (countryLabel)
		{
			countryLabel.text = Language.Get(countryName, "CountryBuffs");
		}
		if (flagSprite)
		{
			flagSprite.spriteName = CountryBuffPanel.GetFlagSprite(country);
		}
	}

	void OnEnable()
	{
		CountryBuffPanel.onCountrySelect += OnCountrySelected;
	}

	void OnDisable()
	{
		CountryBuffPanel.onCountrySelect -= OnCountrySelected;
	}

	private void OnCountrySelected(COUNTRY country)
	{
		if (selectedHighlight)
		{
			NGUITools.SetActive(selectedHighlight, country == _country);
		}
	}

	void OnClick()
	{
		if (CountryBuffPanel.onCountrySelect != null)
		{
			CountryBuffPanel.onCountrySelect(_country);
		}
	}
}
