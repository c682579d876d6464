/*
 * Runs a panel where the player picks a country and raises its flag to gain that country's buff.
 * The static constructor fills three lookup tables that map each COUNTRY to a flag sprite name, a
 * button label key and a buff text key, with human and alien variants sharing sprite and buff
 * keys. Start builds one button per country of the player's faction and preselects a country
 * through the static onCountrySelect action, which each panel subscribes to in Awake. The
 * raise-flag button checks the skull balance and opens a confirm dialog, and on OK
 * CountryChangeConfirmedOK applies the change, charges the price unless the pick is free, and
 * updates the HUD and mansion flags. The static flags selectingCountry and countryPanelVisible
 * publish the panel's state to other code.
 */
using DeltaDNA;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CountryBuffPanel : MonoBehaviour
{
	public UILabel subTitle;

	public UILabel buffLabel;

	public UILabel priceLabel;

	public UISprite countryImage;

	public UITexture alienCountryOverlay;

	public GameObject RaiseFlagButton;

	public GameObject buttonPrefab;

	public UIGrid buttonGrid;

	public UILabel disabledText;

	public GameObject disabledPanel;

	/// <summary>
	/// Country chosen most recently in the panel, shared by all instances. OnCountrySelect sets it
	/// only after the buff text lookup succeeds, and the confirm dialog and
	/// CountryChangeConfirmedOK read it. It is NONE until something is selected.
	/// </summary>
	internal static COUNTRY selectedCountry;

	/// <summary>
	/// Static multicast action: every panel adds its OnCountrySelect in Awake and removes it in
	/// OnDestroy. CreateCountryButtons invokes it once to preselect a country.
	/// </summary>
	internal static Action<COUNTRY> onCountrySelect;

	internal static Action onRaiseFlagConfirm;

	/// <summary>
	/// True from OnEnable until OnDisable, so it tracks whether a panel is currently enabled.
	/// </summary>
	internal static bool countryPanelVisible;

	/// <summary>
	/// Set in OnEnable and cleared only after a confirmed change or in OnDestroy, so disabling the
	/// panel leaves it true.
	/// </summary>
	internal static bool selectingCountry;

	/// <summary>
	/// Flag sprite name per country. GetFlagSprite reads it for the panel image and for the HUD
	/// flag.
	/// </summary>
	public static Dictionary<COUNTRY, string> flagIcon;

	/// <summary>
	/// Label key per country. Its keys decide which buttons are built, and a value is passed to
	/// each button's Init.
	/// </summary>
	public static Dictionary<COUNTRY, string> buttonNames;

	/// <summary>
	/// Localization key of the buff text per country. Many countries share a key; CANADA, CHINA and
	/// TURKEY all map to COUNTRY_BUFF_08.
	/// </summary>
	public static Dictionary<COUNTRY, string> buffTexts;

	/// <summary>
	/// True while the player has no country yet. When true the price label reads as free and no
	/// skulls are checked or deducted. It turns false after the first confirmed change or when
	/// Awake finds an existing country.
	/// </summary>
	private static bool freePurchase;

	/// <summary>
	/// Purchase bar found by name in Start; OnEnable hides its resource display again on later
	/// enables.
	/// </summary>
	private GameObject commonPurchaseBarObj;

	/// <summary>
	/// Runs once per type before first use, filling the tables and then resetting the shared static
	/// state.
	/// </summary>
	static CountryBuffPanel()
	{
		// Each ALIEN_ entry reuses the sprite of its human counterpart, so the two variants look
		// the same here. Only alienCountryOverlay, switched on for the alien faction in
		// OnCountrySelect, sets them apart.
		Dictionary<COUNTRY, string> objs = new Dictionary<COUNTRY, string>()
		{
			{ COUNTRY.ARGENTINA, "1.Argentina copy" },
			{ COUNTRY.AUSTRALIA, "2.Australia copy" },
			{ COUNTRY.AUSTRIA, "3.Austria copy" },
			{ COUNTRY.BELGIUM, "4.Belgium copy" },
			{ COUNTRY.BRAZIL, "5.Brazil copy" },
			{ COUNTRY.CANADA, "6.Canada copy" },
			{ COUNTRY.CHILE, "7.Chile copy" },
			{ COUNTRY.CHINA, "8.China copy" },
			{ COUNTRY.COLOMBIA, "9.Colombia copy" },
			{ COUNTRY.CZECH_REPUBLIC, "10.Czech copy" },
			{ COUNTRY.DENMARK, "11.Denmark copy" },
			{ COUNTRY.ECUADOR, "12.Ecuador copy" },
			{ COUNTRY.EGYPT, "13.Egypt copy" },
			{ COUNTRY.FINLAND, "14.Finland copy" },
			{ COUNTRY.FRANCE, "15.France copy" },
			{ COUNTRY.GERMANY, "16.Germany copy" },
			{ COUNTRY.GREECE, "17.Greece copy" },
			{ COUNTRY.INDIA, "18.India copy" },
			{ COUNTRY.INDONESIA, "19.Indonesia copy" },
			{ COUNTRY.IRAQ, "20.Iraq copy" },
			{ COUNTRY.IRELAND, "21.Ireland copy" },
			{ COUNTRY.ITALY, "22.Italy copy" },
			{ COUNTRY.JAPAN, "23.Japan copy" },
			{ COUNTRY.KUWAIT, "24.Kuwait copy" },
			{ COUNTRY.LEBANON, "25.Lebanon copy" },
			{ COUNTRY.MALAYSIA, "26.Malaysia copy" },
			{ COUNTRY.MEXICO, "27.Mexico copy" },
			{ COUNTRY.MYANMAR, "28.Mayanmar copy" },
			{ COUNTRY.NETHERLANDS, "29.Netherlands copy" },
			{ COUNTRY.NORWAY, "30.Norway copy" },
			{ COUNTRY.PERU, "31.Peru copy" },
			{ COUNTRY.PHILLIPPINES, "32.Philippines copy" },
			{ COUNTRY.POLAND, "33.Poland copy" },
			{ COUNTRY.PORTUGAL, "34.Portugal copy" },
			{ COUNTRY.QATAR, "35.Qatar copy" },
			{ COUNTRY.RUSSIA, "36.Russia copy" },
			{ COUNTRY.SINGAPORE, "37.Singapore copy" },
			{ COUNTRY.SOUTH_AFRICA, "38.South Africa copy" },
			{ COUNTRY.KOREA, "39.South Korea copy" },
			{ COUNTRY.SPAIN, "40.Spain copy" },
			{ COUNTRY.SWEDEN, "41.Sweden copy" },
			{ COUNTRY.SWITZERLAND, "42.Switzerland copy" },
			{ COUNTRY.TAIWAN, "43.Taiwan copy" },
			{ COUNTRY.THAILAND, "44.Thailand copy" },
			{ COUNTRY.TURKEY, "45.Turkey copy" },
			{ COUNTRY.UKRAINE, "46.Ukraine copy" },
			{ COUNTRY.UAE, "47.UAE copy" },
			{ COUNTRY.UK, "48.UK copy" },
			{ COUNTRY.USA, "49.USA copy" },
			{ COUNTRY.VIETNAM, "50.Vietnam copy" },
			{ COUNTRY.BULGARIA, "51.Bulgaria copy" },
			{ COUNTRY.ALIEN_ARGENTINA, "1.Argentina copy" },
			{ COUNTRY.ALIEN_AUSTRALIA, "2.Australia copy" },
			{ COUNTRY.ALIEN_AUSTRIA, "3.Austria copy" },
			{ COUNTRY.ALIEN_BELGIUM, "4.Belgium copy" },
			{ COUNTRY.ALIEN_BRAZIL, "5.Brazil copy" },
			{ COUNTRY.ALIEN_CANADA, "6.Canada copy" },
			{ COUNTRY.ALIEN_CHILE, "7.Chile copy" },
			{ COUNTRY.ALIEN_CHINA, "8.China copy" },
			{ COUNTRY.ALIEN_COLOMBIA, "9.Colombia copy" },
			{ COUNTRY.ALIEN_CZECH_REPUBLIC, "10.Czech copy" },
			{ COUNTRY.ALIEN_DENMARK, "11.Denmark copy" },
			{ COUNTRY.ALIEN_ECUADOR, "12.Ecuador copy" },
			{ COUNTRY.ALIEN_EGYPT, "13.Egypt copy" },
			{ COUNTRY.ALIEN_FINLAND, "14.Finland copy" },
			{ COUNTRY.ALIEN_FRANCE, "15.France copy" },
			{ COUNTRY.ALIEN_GERMANY, "16.Germany copy" },
			{ COUNTRY.ALIEN_GREECE, "17.Greece copy" },
			{ COUNTRY.ALIEN_INDIA, "18.India copy" },
			{ COUNTRY.ALIEN_INDONESIA, "19.Indonesia copy" },
			{ COUNTRY.ALIEN_IRAQ, "20.Iraq copy" },
			{ COUNTRY.ALIEN_IRELAND, "21.Ireland copy" },
			{ COUNTRY.ALIEN_ITALY, "22.Italy copy" },
			{ COUNTRY.ALIEN_JAPAN, "23.Japan copy" },
			{ COUNTRY.ALIEN_KUWAIT, "24.Kuwait copy" },
			{ COUNTRY.ALIEN_LEBANON, "25.Lebanon copy" },
			{ COUNTRY.ALIEN_MALAYSIA, "26.Malaysia copy" },
			{ COUNTRY.ALIEN_MEXICO, "27.Mexico copy" },
			{ COUNTRY.ALIEN_MYANMAR, "28.Mayanmar copy" },
			{ COUNTRY.ALIEN_NETHERLANDS, "29.Netherlands copy" },
			{ COUNTRY.ALIEN_NORWAY, "30.Norway copy" },
			{ COUNTRY.ALIEN_PERU, "31.Peru copy" },
			{ COUNTRY.ALIEN_PHILLIPPINES, "32.Philippines copy" },
			{ COUNTRY.ALIEN_POLAND, "33.Poland copy" },
			{ COUNTRY.ALIEN_PORTUGAL, "34.Portugal copy" },
			{ COUNTRY.ALIEN_QATAR, "35.Qatar copy" },
			{ COUNTRY.ALIEN_RUSSIA, "36.Russia copy" },
			{ COUNTRY.ALIEN_SINGAPORE, "37.Singapore copy" },
			{ COUNTRY.ALIEN_SOUTH_AFRICA, "38.South Africa copy" },
			{ COUNTRY.ALIEN_KOREA, "39.South Korea copy" },
			{ COUNTRY.ALIEN_SPAIN, "40.Spain copy" },
			{ COUNTRY.ALIEN_SWEDEN, "41.Sweden copy" },
			{ COUNTRY.ALIEN_SWITZERLAND, "42.Switzerland copy" },
			{ COUNTRY.ALIEN_TAIWAN, "43.Taiwan copy" },
			{ COUNTRY.ALIEN_THAILAND, "44.Thailand copy" },
			{ COUNTRY.ALIEN_TURKEY, "45.Turkey copy" },
			{ COUNTRY.ALIEN_UKRAINE, "46.Ukraine copy" },
			{ COUNTRY.ALIEN_UAE, "47.UAE copy" },
			{ COUNTRY.ALIEN_UK, "48.UK copy" },
			{ COUNTRY.ALIEN_USA, "49.USA copy" },
			{ COUNTRY.ALIEN_VIETNAM, "50.Vietnam copy" },
			{ COUNTRY.ALIEN_BULGARIA, "51.Bulgaria copy" }
		};
		CountryBuffPanel.flagIcon = objs;
		// Values equal the enum names. In CountryChangeConfirmedOK the value is looked up in the
		// "CountryBuffs" table to name the new country in the success message.
		Dictionary<COUNTRY, string> objs1 = new Dictionary<COUNTRY, string>()
		{
			{ COUNTRY.CANADA, "CANADA" },
			{ COUNTRY.CHINA, "CHINA" },
			{ COUNTRY.FRANCE, "FRANCE" },
			{ COUNTRY.GERMANY, "GERMANY" },
			{ COUNTRY.JAPAN, "JAPAN" },
			{ COUNTRY.RUSSIA, "RUSSIA" },
			{ COUNTRY.UK, "UK" },
			{ COUNTRY.USA, "USA" },
			{ COUNTRY.TURKEY, "TURKEY" },
			{ COUNTRY.GREECE, "GREECE" },
			{ COUNTRY.SPAIN, "SPAIN" },
			{ COUNTRY.SOUTH_AFRICA, "SOUTH_AFRICA" },
			{ COUNTRY.VIETNAM, "VIETNAM" },
			{ COUNTRY.INDIA, "INDIA" },
			{ COUNTRY.THAILAND, "THAILAND" },
			{ COUNTRY.ITALY, "ITALY" },
			{ COUNTRY.NETHERLANDS, "NETHERLANDS" },
			{ COUNTRY.AUSTRALIA, "AUSTRALIA" },
			{ COUNTRY.IRELAND, "IRELAND" },
			{ COUNTRY.BRAZIL, "BRAZIL" },
			{ COUNTRY.BELGIUM, "BELGIUM" },
			{ COUNTRY.PHILLIPPINES, "PHILLIPPINES" },
			{ COUNTRY.DENMARK, "DENMARK" },
			{ COUNTRY.IRAQ, "IRAQ" },
			{ COUNTRY.UAE, "UAE" },
			{ COUNTRY.MEXICO, "MEXICO" },
			{ COUNTRY.SWITZERLAND, "SWITZERLAND" },
			{ COUNTRY.EGYPT, "EGYPT" },
			{ COUNTRY.MALAYSIA, "MALAYSIA" },
			{ COUNTRY.NORWAY, "NORWAY" },
			{ COUNTRY.BULGARIA, "BULGARIA" },
			{ COUNTRY.UKRAINE, "UKRAINE" },
			{ COUNTRY.SWEDEN, "SWEDEN" },
			{ COUNTRY.AUSTRIA, "AUSTRIA" },
			{ COUNTRY.ARGENTINA, "ARGENTINA" },
			{ COUNTRY.CHILE, "CHILE" },
			{ COUNTRY.MYANMAR, "MYANMAR" },
			{ COUNTRY.FINLAND, "FINLAND" },
			{ COUNTRY.KOREA, "KOREA" },
			{ COUNTRY.COLOMBIA, "COLOMBIA" },
			{ COUNTRY.POLAND, "POLAND" },
			{ COUNTRY.KUWAIT, "KUWAIT" },
			{ COUNTRY.SINGAPORE, "SINGAPORE" },
			{ COUNTRY.INDONESIA, "INDONESIA" },
			{ COUNTRY.ECUADOR, "ECUADOR" },
			{ COUNTRY.LEBANON, "LEBANON" },
			{ COUNTRY.PORTUGAL, "PORTUGAL" },
			{ COUNTRY.PERU, "PERU" },
			{ COUNTRY.QATAR, "QATAR" },
			{ COUNTRY.CZECH_REPUBLIC, "CZECH_REPUBLIC" },
			{ COUNTRY.ALIEN_CANADA, "ALIEN_CANADA" },
			{ COUNTRY.ALIEN_CHINA, "ALIEN_CHINA" },
			{ COUNTRY.ALIEN_FRANCE, "ALIEN_FRANCE" },
			{ COUNTRY.ALIEN_GERMANY, "ALIEN_GERMANY" },
			{ COUNTRY.ALIEN_JAPAN, "ALIEN_JAPAN" },
			{ COUNTRY.ALIEN_RUSSIA, "ALIEN_RUSSIA" },
			{ COUNTRY.ALIEN_UK, "ALIEN_UK" },
			{ COUNTRY.ALIEN_USA, "ALIEN_USA" },
			{ COUNTRY.ALIEN_TURKEY, "ALIEN_TURKEY" },
			{ COUNTRY.ALIEN_GREECE, "ALIEN_GREECE" },
			{ COUNTRY.ALIEN_SPAIN, "ALIEN_SPAIN" },
			{ COUNTRY.ALIEN_SOUTH_AFRICA, "ALIEN_SOUTH_AFRICA" },
			{ COUNTRY.ALIEN_VIETNAM, "ALIEN_VIETNAM" },
			{ COUNTRY.ALIEN_INDIA, "ALIEN_INDIA" },
			{ COUNTRY.ALIEN_THAILAND, "ALIEN_THAILAND" },
			{ COUNTRY.ALIEN_ITALY, "ALIEN_ITALY" },
			{ COUNTRY.ALIEN_NETHERLANDS, "ALIEN_NETHERLANDS" },
			{ COUNTRY.ALIEN_AUSTRALIA, "ALIEN_AUSTRALIA" },
			{ COUNTRY.ALIEN_IRELAND, "ALIEN_IRELAND" },
			{ COUNTRY.ALIEN_BRAZIL, "ALIEN_BRAZIL" },
			{ COUNTRY.ALIEN_BELGIUM, "ALIEN_BELGIUM" },
			{ COUNTRY.ALIEN_PHILLIPPINES, "ALIEN_PHILLIPPINES" },
			{ COUNTRY.ALIEN_DENMARK, "ALIEN_DENMARK" },
			{ COUNTRY.ALIEN_IRAQ, "ALIEN_IRAQ" },
			{ COUNTRY.ALIEN_UAE, "ALIEN_UAE" },
			{ COUNTRY.ALIEN_MEXICO, "ALIEN_MEXICO" },
			{ COUNTRY.ALIEN_SWITZERLAND, "ALIEN_SWITZERLAND" },
			{ COUNTRY.ALIEN_EGYPT, "ALIEN_EGYPT" },
			{ COUNTRY.ALIEN_MALAYSIA, "ALIEN_MALAYSIA" },
			{ COUNTRY.ALIEN_NORWAY, "ALIEN_NORWAY" },
			{ COUNTRY.ALIEN_BULGARIA, "ALIEN_BULGARIA" },
			{ COUNTRY.ALIEN_UKRAINE, "ALIEN_UKRAINE" },
			{ COUNTRY.ALIEN_SWEDEN, "ALIEN_SWEDEN" },
			{ COUNTRY.ALIEN_AUSTRIA, "ALIEN_AUSTRIA" },
			{ COUNTRY.ALIEN_ARGENTINA, "ALIEN_ARGENTINA" },
			{ COUNTRY.ALIEN_CHILE, "ALIEN_CHILE" },
			{ COUNTRY.ALIEN_MYANMAR, "ALIEN_MYANMAR" },
			{ COUNTRY.ALIEN_FINLAND, "ALIEN_FINLAND" },
			{ COUNTRY.ALIEN_KOREA, "ALIEN_KOREA" },
			{ COUNTRY.ALIEN_COLOMBIA, "ALIEN_COLOMBIA" },
			{ COUNTRY.ALIEN_POLAND, "ALIEN_POLAND" },
			{ COUNTRY.ALIEN_KUWAIT, "ALIEN_KUWAIT" },
			{ COUNTRY.ALIEN_SINGAPORE, "ALIEN_SINGAPORE" },
			{ COUNTRY.ALIEN_INDONESIA, "ALIEN_INDONESIA" },
			{ COUNTRY.ALIEN_ECUADOR, "ALIEN_ECUADOR" },
			{ COUNTRY.ALIEN_LEBANON, "ALIEN_LEBANON" },
			{ COUNTRY.ALIEN_PORTUGAL, "ALIEN_PORTUGAL" },
			{ COUNTRY.ALIEN_PERU, "ALIEN_PERU" },
			{ COUNTRY.ALIEN_QATAR, "ALIEN_QATAR" },
			{ COUNTRY.ALIEN_CZECH_REPUBLIC, "ALIEN_CZECH_REPUBLIC" }
		};
		CountryBuffPanel.buttonNames = objs1;
		// The alien half repeats the human assignments exactly, so ALIEN_USA gets the same
		// COUNTRY_BUFF_01 text as USA.
		Dictionary<COUNTRY, string> objs2 = new Dictionary<COUNTRY, string>()
		{
			{ COUNTRY.CANADA, "COUNTRY_BUFF_08" },
			{ COUNTRY.CHINA, "COUNTRY_BUFF_08" },
			{ COUNTRY.FRANCE, "COUNTRY_BUFF_06" },
			{ COUNTRY.GERMANY, "COUNTRY_BUFF_03" },
			{ COUNTRY.JAPAN, "COUNTRY_BUFF_03" },
			{ COUNTRY.RUSSIA, "COUNTRY_BUFF_07" },
			{ COUNTRY.UK, "COUNTRY_BUFF_02" },
			{ COUNTRY.USA, "COUNTRY_BUFF_01" },
			{ COUNTRY.TURKEY, "COUNTRY_BUFF_08" },
			{ COUNTRY.GREECE, "COUNTRY_BUFF_01" },
			{ COUNTRY.SPAIN, "COUNTRY_BUFF_06" },
			{ COUNTRY.SOUTH_AFRICA, "COUNTRY_BUFF_03" },
			{ COUNTRY.VIETNAM, "COUNTRY_BUFF_03" },
			{ COUNTRY.INDIA, "COUNTRY_BUFF_07" },
			{ COUNTRY.THAILAND, "COUNTRY_BUFF_02" },
			{ COUNTRY.ITALY, "COUNTRY_BUFF_01" },
			{ COUNTRY.NETHERLANDS, "COUNTRY_BUFF_08" },
			{ COUNTRY.AUSTRALIA, "COUNTRY_BUFF_07" },
			{ COUNTRY.IRELAND, "COUNTRY_BUFF_06" },
			{ COUNTRY.BRAZIL, "COUNTRY_BUFF_03" },
			{ COUNTRY.BELGIUM, "COUNTRY_BUFF_03" },
			{ COUNTRY.PHILLIPPINES, "COUNTRY_BUFF_07" },
			{ COUNTRY.DENMARK, "COUNTRY_BUFF_02" },
			{ COUNTRY.IRAQ, "COUNTRY_BUFF_01" },
			{ COUNTRY.UAE, "COUNTRY_BUFF_08" },
			{ COUNTRY.MEXICO, "COUNTRY_BUFF_02" },
			{ COUNTRY.SWITZERLAND, "COUNTRY_BUFF_06" },
			{ COUNTRY.EGYPT, "COUNTRY_BUFF_03" },
			{ COUNTRY.MALAYSIA, "COUNTRY_BUFF_03" },
			{ COUNTRY.NORWAY, "COUNTRY_BUFF_07" },
			{ COUNTRY.BULGARIA, "COUNTRY_BUFF_02" },
			{ COUNTRY.UKRAINE, "COUNTRY_BUFF_01" },
			{ COUNTRY.SWEDEN, "COUNTRY_BUFF_08" },
			{ COUNTRY.AUSTRIA, "COUNTRY_BUFF_06" },
			{ COUNTRY.ARGENTINA, "COUNTRY_BUFF_06" },
			{ COUNTRY.CHILE, "COUNTRY_BUFF_03" },
			{ COUNTRY.MYANMAR, "COUNTRY_BUFF_03" },
			{ COUNTRY.FINLAND, "COUNTRY_BUFF_07" },
			{ COUNTRY.KOREA, "COUNTRY_BUFF_02" },
			{ COUNTRY.COLOMBIA, "COUNTRY_BUFF_01" },
			{ COUNTRY.POLAND, "COUNTRY_BUFF_08" },
			{ COUNTRY.KUWAIT, "COUNTRY_BUFF_08" },
			{ COUNTRY.SINGAPORE, "COUNTRY_BUFF_06" },
			{ COUNTRY.INDONESIA, "COUNTRY_BUFF_03" },
			{ COUNTRY.ECUADOR, "COUNTRY_BUFF_03" },
			{ COUNTRY.LEBANON, "COUNTRY_BUFF_07" },
			{ COUNTRY.PORTUGAL, "COUNTRY_BUFF_02" },
			{ COUNTRY.PERU, "COUNTRY_BUFF_01" },
			{ COUNTRY.QATAR, "COUNTRY_BUFF_08" },
			{ COUNTRY.CZECH_REPUBLIC, "COUNTRY_BUFF_01" },
			{ COUNTRY.ALIEN_CANADA, "COUNTRY_BUFF_08" },
			{ COUNTRY.ALIEN_CHINA, "COUNTRY_BUFF_08" },
			{ COUNTRY.ALIEN_FRANCE, "COUNTRY_BUFF_06" },
			{ COUNTRY.ALIEN_GERMANY, "COUNTRY_BUFF_03" },
			{ COUNTRY.ALIEN_JAPAN, "COUNTRY_BUFF_03" },
			{ COUNTRY.ALIEN_RUSSIA, "COUNTRY_BUFF_07" },
			{ COUNTRY.ALIEN_UK, "COUNTRY_BUFF_02" },
			{ COUNTRY.ALIEN_USA, "COUNTRY_BUFF_01" },
			{ COUNTRY.ALIEN_TURKEY, "COUNTRY_BUFF_08" },
			{ COUNTRY.ALIEN_GREECE, "COUNTRY_BUFF_01" },
			{ COUNTRY.ALIEN_SPAIN, "COUNTRY_BUFF_06" },
			{ COUNTRY.ALIEN_SOUTH_AFRICA, "COUNTRY_BUFF_03" },
			{ COUNTRY.ALIEN_VIETNAM, "COUNTRY_BUFF_03" },
			{ COUNTRY.ALIEN_INDIA, "COUNTRY_BUFF_07" },
			{ COUNTRY.ALIEN_THAILAND, "COUNTRY_BUFF_02" },
			{ COUNTRY.ALIEN_ITALY, "COUNTRY_BUFF_01" },
			{ COUNTRY.ALIEN_NETHERLANDS, "COUNTRY_BUFF_08" },
			{ COUNTRY.ALIEN_AUSTRALIA, "COUNTRY_BUFF_07" },
			{ COUNTRY.ALIEN_IRELAND, "COUNTRY_BUFF_06" },
			{ COUNTRY.ALIEN_BRAZIL, "COUNTRY_BUFF_03" },
			{ COUNTRY.ALIEN_BELGIUM, "COUNTRY_BUFF_03" },
			{ COUNTRY.ALIEN_PHILLIPPINES, "COUNTRY_BUFF_07" },
			{ COUNTRY.ALIEN_DENMARK, "COUNTRY_BUFF_02" },
			{ COUNTRY.ALIEN_IRAQ, "COUNTRY_BUFF_01" },
			{ COUNTRY.ALIEN_UAE, "COUNTRY_BUFF_08" },
			{ COUNTRY.ALIEN_MEXICO, "COUNTRY_BUFF_02" },
			{ COUNTRY.ALIEN_SWITZERLAND, "COUNTRY_BUFF_06" },
			{ COUNTRY.ALIEN_EGYPT, "COUNTRY_BUFF_03" },
			{ COUNTRY.ALIEN_MALAYSIA, "COUNTRY_BUFF_03" },
			{ COUNTRY.ALIEN_NORWAY, "COUNTRY_BUFF_07" },
			{ COUNTRY.ALIEN_BULGARIA, "COUNTRY_BUFF_02" },
			{ COUNTRY.ALIEN_UKRAINE, "COUNTRY_BUFF_01" },
			{ COUNTRY.ALIEN_SWEDEN, "COUNTRY_BUFF_08" },
			{ COUNTRY.ALIEN_AUSTRIA, "COUNTRY_BUFF_06" },
			{ COUNTRY.ALIEN_ARGENTINA, "COUNTRY_BUFF_06" },
			{ COUNTRY.ALIEN_CHILE, "COUNTRY_BUFF_03" },
			{ COUNTRY.ALIEN_MYANMAR, "COUNTRY_BUFF_03" },
			{ COUNTRY.ALIEN_FINLAND, "COUNTRY_BUFF_07" },
			{ COUNTRY.ALIEN_KOREA, "COUNTRY_BUFF_02" },
			{ COUNTRY.ALIEN_COLOMBIA, "COUNTRY_BUFF_01" },
			{ COUNTRY.ALIEN_POLAND, "COUNTRY_BUFF_08" },
			{ COUNTRY.ALIEN_KUWAIT, "COUNTRY_BUFF_08" },
			{ COUNTRY.ALIEN_SINGAPORE, "COUNTRY_BUFF_06" },
			{ COUNTRY.ALIEN_INDONESIA, "COUNTRY_BUFF_03" },
			{ COUNTRY.ALIEN_ECUADOR, "COUNTRY_BUFF_03" },
			{ COUNTRY.ALIEN_LEBANON, "COUNTRY_BUFF_07" },
			{ COUNTRY.ALIEN_PORTUGAL, "COUNTRY_BUFF_02" },
			{ COUNTRY.ALIEN_PERU, "COUNTRY_BUFF_01" },
			{ COUNTRY.ALIEN_QATAR, "COUNTRY_BUFF_08" },
			{ COUNTRY.ALIEN_CZECH_REPUBLIC, "COUNTRY_BUFF_01" }
		};
		CountryBuffPanel.buffTexts = objs2;
		// Start state: first pick free, nothing selected, panel not shown, not selecting.
		CountryBuffPanel.freePurchase = true;
		CountryBuffPanel.selectedCountry = COUNTRY.NONE;
		CountryBuffPanel.countryPanelVisible = false;
		CountryBuffPanel.selectingCountry = false;
	}

	public CountryBuffPanel()
	{
	}

	/// <summary>
	/// Hooks the raise-flag click and the shared selection action, then decides whether this pick
	/// costs skulls.
	/// </summary>
	private void Awake()
	{
		if (this.RaiseFlagButton != null)
		{
			UIEventListener.Get(this.RaiseFlagButton).onClick += new UIEventListener.VoidDelegate(this.OnRaiseFlagClick);
		}
		CountryBuffPanel.onCountrySelect += new Action<COUNTRY>(this.OnCountrySelect);
		// With an existing country a change costs CountryBuffs.countryChangePrice, shown as a
		// number (a price of 50 reads "50"). Without one, the pick is free, the label shows the
		// localized free text and any earlier selection is reset.
		if (GameManager.Instance.Country != COUNTRY.NONE)
		{
			this.priceLabel.text = CountryBuffs.countryChangePrice.ToString();
			CountryBuffPanel.freePurchase = false;
		}
		else
		{
			CountryBuffPanel.selectedCountry = COUNTRY.NONE;
			this.priceLabel.text = Language.Get("UI_FREE", "Notifications");
			CountryBuffPanel.freePurchase = true;
		}
	}

	/// <summary>
	/// OK callback of the confirm dialog opened by OnRaiseFlagClick. It applies selectedCountry,
	/// charges the player, shows a result dialog and restores the HUD.
	/// </summary>
	private void CountryChangeConfirmedOK(CountryConfirmDialog okCancelDialog)
	{
		// Unity's overloaded equality reports a destroyed component as null, so nothing happens if
		// the panel was destroyed while the dialog was open.
		if (this == null)
		{
			return;
		}
		Debug.Log("OK Clicked");
		if (BuffManager.Instance != null)
		{
			BuffManager.Instance.ChangeCountry(CountryBuffPanel.selectedCountry);
		}
		// Skulls drop only on a paid change with a nonzero price: 120 skulls and a price of 50
		// leave 70. OnRaiseFlagClick already blocked the dialog when the balance was short.
		if (!CountryBuffPanel.freePurchase && CountryBuffs.countryChangePrice != 0)
		{
			GameManager.Instance.Skulls = GameManager.Instance.Skulls - CountryBuffs.countryChangePrice;
		}
		if (GUIManager.Instance)
		{
			string empty = string.Empty;
			string str = string.Empty;
			// The name is looked up from GameManager.Instance.Country after ChangeCountry has run,
			// localized, and substituted for {X} in the UI_COUNTRY_VIDEO message.
			CountryBuffPanel.buttonNames.TryGetValue(GameManager.Instance.Country, out empty);
			empty = Language.Get(empty.ToString(), "CountryBuffs");
			str = Language.Get("TAB_COUNTRY", "CountryBuffs").ToUpper();
			string str1 = Language.Get("UI_COUNTRY_VIDEO", "CountryBuffs").Replace("{X}", empty);
			if (!CountryBuffPanel.freePurchase)
			{
				// Only paid changes are reported, with the price and the localized country name.
				PirateEventCreator.SkullSpecific(PirateEventCreator.SkullUseTarget.CountryChange, CountryBuffs.countryChangePrice, false, empty);
			}
			GUIManager.Instance.ShowOkDialog(str, str1, Language.Get("GAME_CENTER_PROFILE_YES", "Backend"), null, null, 4);
			// Later changes through this panel cost skulls even though this one was free.
			CountryBuffPanel.freePurchase = false;
			CountryBuffPanel.selectingCountry = false;
			// Closes the in-game panel and clears the active building, because the flow ends here.
			GUIManager.Instance.HideCurrentInGamePanel();
			BuildingManager.Instance.activeBuilding = null;
			if (HUDPanel.instance.topList && !HUDPanel.instance.topList.activeSelf)
			{
				HUDPanel.instance.topList.SetActive(true);
			}
			if (HUDPanel.instance.topListIcon)
			{
				// The HUD flag takes its sprite from selectedCountry, not from the country
				// GameManager reports.
				HUDPanel.instance.SetFlagSprite(CountryBuffPanel.GetFlagSprite(CountryBuffPanel.selectedCountry));
			}
		}
		// If a mansion building exists, Show(false) is called on the MansionFlag found under it.
		Building building = Building.GetBuilding(BuildingManager.GetCorrectBuildingType(eBuildingType.MANSION));
		if (building)
		{
			MansionFlag componentInChildren = building.gameObject.transform.GetComponentInChildren<MansionFlag>();
			if (componentInChildren != null)
			{
				componentInChildren.Show(false);
			}
		}
	}

	/// <summary>
	/// Builds the selection buttons under buttonGrid, then preselects a country so the panel opens
	/// with a flag and buff text showing.
	/// </summary>
	private void CreateCountryButtons()
	{
		if (this.buttonPrefab == null)
		{
			return;
		}
		int num = 0;
		// Filtering uses the enum name. Humans get entries without "ALIEN", and every other
		// faction gets only the ALIEN_ entries.
		foreach (KeyValuePair<COUNTRY, string> buttonName in CountryBuffPanel.buttonNames)
		{
			if (GameManager.Instance.Faction == Faction.HUMANS)
			{
				if (buttonName.Key.ToString().Contains("ALIEN"))
				{
					continue;
				}
			}
			else if (!buttonName.Key.ToString().Contains("ALIEN"))
			{
				continue;
			}
			// A prefab instance without a CountrySelectButton component is destroyed and skipped.
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.buttonPrefab);
			if (gameObject == null)
			{
				continue;
			}
			CountrySelectButton component = gameObject.GetComponent<CountrySelectButton>();
			if (component == null)
			{
				UnityEngine.Object.Destroy(gameObject);
			}
			else
			{
				if (this.buttonGrid != null)
				{
					component.transform.parent = this.buttonGrid.transform;
					// Buttons get local Y offsets of 0, 30, 60 and so on before Reposition lays
					// out the grid's children.
					component.transform.localPosition = new Vector3(0f, (float)num, 0f);
					component.transform.localScale = Vector3.one;
					num = num + 30;
				}
				// Init receives the country and its label key. The object is then renamed to the
				// label text that Init set.
				component.Init(buttonName.Key, buttonName.Value);
				gameObject.name = component.countryLabel.text;
			}
		}
		this.buttonGrid.Reposition();
		// Preselects the player's current country. With none it uses ALIEN_CHINA for aliens and UK
		// otherwise.
		if (CountryBuffPanel.onCountrySelect != null)
		{
			COUNTRY country = GameManager.Instance.Country;
			if (country == COUNTRY.NONE)
			{
				country = (GameManager.Instance.IsAlien() ? COUNTRY.ALIEN_CHINA : COUNTRY.UK);
			}
			CountryBuffPanel.onCountrySelect(country);
		}
	}

	/// <summary>
	/// Returns the sprite name, or null with a warning when the country has no entry. Callers
	/// assign the result directly to sprite names.
	/// </summary>
	internal static string GetFlagSprite(COUNTRY country)
	{
		string str;
		if (!CountryBuffPanel.flagIcon.TryGetValue(country, out str))
		{
			Debug.LogWarning(string.Concat(country.ToString(), " icon not found"));
		}
		return str;
	}

	/// <summary>
	/// Shared selection handler: it shows the flag and buff text for the chosen country and records
	/// it in selectedCountry.
	/// </summary>
	private void OnCountrySelect(COUNTRY country)
	{
		string str = string.Empty;
		// NONE hides the buff label, flag, raise button and alien overlay, and leaves
		// selectedCountry unchanged.
		if (country == COUNTRY.NONE)
		{
			this.buffLabel.gameObject.SetActive(false);
			this.countryImage.gameObject.SetActive(false);
			this.RaiseFlagButton.SetActive(false);
			this.alienCountryOverlay.gameObject.SetActive(false);
			return;
		}
		this.buffLabel.gameObject.SetActive(true);
		this.countryImage.gameObject.SetActive(true);
		this.RaiseFlagButton.SetActive(true);
		// The overlay is only switched on here, for the alien faction. Only the NONE branch
		// switches it off.
		if (GameManager.Instance.Faction == Faction.ALIENS)
		{
			this.alienCountryOverlay.gameObject.SetActive(true);
		}
		// If the buff key is missing the widgets stay visible but the old selection is kept.
		if (!CountryBuffPanel.buffTexts.TryGetValue(country, out str))
		{
			Debug.LogWarning(string.Concat(country.ToString(), " button name not found"));
			return;
		}
		if (this.countryImage != null)
		{
			this.countryImage.spriteName = CountryBuffPanel.GetFlagSprite(country);
		}
		if (this.buffLabel != null)
		{
			this.buffLabel.text = Language.Get(str, "CountryBuffs");
		}
		this.buttonGrid.Reposition();
		CountryBuffPanel.selectedCountry = country;
		Debug.Log(string.Concat("Country is ", GameManager.Instance.Country.ToString()));
		// Re-picking the player's current country hides the raise button, so a change to the same
		// country cannot be confirmed.
		if (GameManager.Instance.Country == country)
		{
			this.RaiseFlagButton.SetActive(false);
		}
	}

	/// <summary>
	/// Click handler of the raise-flag button. It either reports a skull shortfall or asks for
	/// confirmation of the change to selectedCountry.
	/// </summary>
	internal void OnRaiseFlagClick(GameObject go)
	{
		if (this == null)
		{
			return;
		}
		// Paid changes need at least the price. A price of 50 with 30 skulls opens the shortfall
		// dialog with 20. Free picks skip the check.
		if (!CountryBuffPanel.freePurchase && GameManager.Instance.Skulls < CountryBuffs.countryChangePrice)
		{
			GUIManager.Instance.ShowNotEnoughSkullsDialog(CountryBuffs.countryChangePrice - GameManager.Instance.Skulls);
		}
		else if (GUIManager.Instance)
		{
			string str = Language.Get("ARE_YOU_SURE", "Notifications").ToUpper();
			string str1 = "UI_COUNTRY_CONFIRM";
			// Humans get the _HUMAN variant of the confirmation text. Any other faction, or a
			// missing GameManager, gets the default text.
			if (GameManager.Instance != null && GameManager.Instance.Faction == Faction.HUMANS)
			{
				str1 = "UI_COUNTRY_CONFIRM_HUMAN";
			}
			// {X} is filled with the localized text for the enum name of selectedCountry.
			string str2 = Language.Get(str1, "CountryBuffs").Replace("{X}", Language.Get(CountryBuffPanel.selectedCountry.ToString(), "CountryBuffs"));
			// OK routes to CountryChangeConfirmedOK; cancel has no callback, so nothing changes.
			GUIManager.Instance.ShowCountryConfirmDialog(str, str2, Language.Get("GAME_CENTER_PROFILE_YES", "Backend"), Language.Get("GAME_CENTER_PROFILE_NO", "Backend"), new Action<CountryConfirmDialog>(this.CountryChangeConfirmedOK), null, 4);
		}
	}

	/// <summary>
	/// Removing the handler from the static action matters: without it the action would keep
	/// calling OnCountrySelect on this destroyed panel.
	/// </summary>
	private void OnDestroy()
	{
		if (this.RaiseFlagButton != null)
		{
			UIEventListener.Get(this.RaiseFlagButton).onClick -= new UIEventListener.VoidDelegate(this.OnRaiseFlagClick);
		}
		CountryBuffPanel.onCountrySelect -= new Action<COUNTRY>(this.OnCountrySelect);
		CountryBuffPanel.selectingCountry = false;
	}

	/// <summary>
	/// Only the visibility flag is cleared here; selectingCountry stays set.
	/// </summary>
	private void OnDisable()
	{
		CountryBuffPanel.countryPanelVisible = false;
	}

	/// <summary>
	/// Unity runs OnEnable before Start, so commonPurchaseBarObj is still null on the first enable.
	/// Only later enables hide the resource display here.
	/// </summary>
	private void OnEnable()
	{
		CountryBuffPanel.selectingCountry = true;
		CountryBuffPanel.countryPanelVisible = true;
		if (this.commonPurchaseBarObj)
		{
			this.commonPurchaseBarObj.GetComponent<CommonPurchaseBar>().VisibleResource(false);
		}
	}

	/// <summary>
	/// Sets the subtitle by faction, builds the buttons, then applies the unlock rules and hides
	/// the purchase bars.
	/// </summary>
	private void Start()
	{
		if (GameManager.Instance.Faction == Faction.ALIENS)
		{
			this.subTitle.text = Language.Get("UI_CHOOSE_COUNTRY_ALIEN", "CountryBuffs");
		}
		else
		{
			this.subTitle.text = Language.Get("UI_CHOOSE_COUNTRY_HUMAN", "CountryBuffs");
		}
		// Must run before the access check: the preselection inside it activates the raise button,
		// and the check below may need to hide it again.
		this.CreateCountryButtons();
		// When locked, the raise button is hidden and disabledText explains the unlock rule. The
		// disabled panel is only switched off when access is allowed.
		if (CountryBuffs.CanBeAccessed())
		{
			NGUITools.SetActive(this.disabledPanel, false);
		}
		else
		{
			if (this.RaiseFlagButton != null)
			{
				NGUITools.SetActive(this.RaiseFlagButton, false);
			}
			if (this.disabledText != null)
			{
				NGUITools.SetActive(this.disabledText.gameObject, true);
				// The message key depends on whether unlocking uses player level or the mansion.
				// {X} becomes unlockLVL, so a value of 5 reads "5".
				if (!CountryBuffs.unlockWithPlayerLVL)
				{
					this.disabledText.text = Language.Get("UI_COUNTRY_DISABLED_MANSION", "CountryBuffs").Replace("{X}", CountryBuffs.unlockLVL.ToString());
				}
				else
				{
					this.disabledText.text = Language.Get("UI_COUNTRY_DISABLED_PLAYER", "CountryBuffs").Replace("{X}", CountryBuffs.unlockLVL.ToString());
				}
			}
		}
		// GameObject.Find only returns active objects, so an inactive bar is not found and stays
		// untouched.
		this.commonPurchaseBarObj = GameObject.Find("BuildingPurchaseBar");
		if (this.commonPurchaseBarObj)
		{
			this.commonPurchaseBarObj.GetComponent<CommonPurchaseBar>().VisibleResource(false);
		}
		// Requires the panel to sit four levels below an object that has a direct child named
		// exactly "CommonPurchaseBar(Clone)". That child is deactivated.
		base.transform.parent.parent.parent.parent.FindChild("CommonPurchaseBar(Clone)").gameObject.SetActive(false);
	}
}
