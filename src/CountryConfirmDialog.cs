/// <summary>
/// Yes/no dialog for raising a country flag; shows the flag of the country being picked and runs
/// the pressed button's callback, then closes and clears GUIManager's open-dialog flag.
/// </summary>
public class CountryConfirmDialog : TwoButtonDialog<CountryConfirmDialog>
{
	public UISprite flagSprite;

	void Start()
	{
		if (flagSprite && CountryBuffPanel.selectedCountry != COUNTRY.NONE)
		{
			flagSprite.spriteName = CountryBuffPanel.GetFlagSprite(CountryBuffPanel.selectedCountry);
		}
	}
}
