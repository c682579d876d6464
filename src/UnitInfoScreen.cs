/*
 * Fills a unit info window for one unit type. Init reads the unit's level and the stats for that
 * level and the next one from UnitManager, then sets the sprite, localized texts, stat boxes,
 * window title, abbreviation labels and the rendered unit image. Every label is optional and
 * skipped when unassigned. The current box shows absolute stats, and the next box shows the change
 * from the current level.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitInfoScreen : MonoBehaviour
{
	[Header("Misc labels")]
	public UILabel windowTitle;
	public List<UILabel> unitAbNames;

	[Header("Unit image")]
	public UISprite unitSprite;
	public UILabel unitNameLabel;
	public UILabel unitLevelLabel;

	[Header("Details label")]
	public UILabel unitDetailsTitleLabel;

	[Header("Unit flavor test")]
	public UILabel unitFlavorLabel;

	[Header("Unit strengths")]
	public UILabel unitStrengthLabel;
	public UILabel unitWeaknessLabel;
	public UILabel unitDescriptionLabel;

	[Header("Current Level")]
	public UIWidget currentLevelBox;
	public UILabel currentLevelTitle;
	public UILabel currentLevelHitpointsAmount;
	public UILabel currentLevelDamageAmount;
	public UILabel currentLevelSpeedAmount;
	public UILabel currentLevelRangeAmount;

	[Header("Next Level")]
	public UIWidget nextLevelBox;
	public UILabel nextLevelTitle;
	public UILabel nextLevelHitpointsAmount;
	public UILabel nextLevelDamageAmount;
	public UILabel nextLevelExperienceAmount;
	public UILabel nextLevelUpgradeLabel;

	public GameObjectImageGenerator unitImageGenerator;
	PanelContainer.ContainerID previousScreen;

	public void Init(UnitTypes unitType, string buildingName)
	{
		UnitManager manager = UnitManager.Instance;

		int currentLevel = manager.GetUnitLevel(unitType);
		UnitLevelStat currentStats = manager.GetUnitLevelStats(unitType, currentLevel);
		// The next level's stats are looked up by currentLevel + 1, and UpdateLabels decides from
		// them whether a next box is shown.
		UnitLevelStat nextStats = manager.GetUnitLevelStats(unitType, currentLevel + 1);

		SwitchSprite(unitType, currentLevel);

		UpdateLabels(unitType, currentStats, nextStats);

		if (windowTitle != null)
		{
			windowTitle.text = buildingName;
		}

		if (unitAbNames != null)
		{
			for (int i=0; i<unitAbNames.Count; i++)
			{
				unitAbNames[i].text = UnitLocalization.GetUnitAbbreviationName(unitType);
			}
		}

		InitUnitImage(unitType);
	}

	void SwitchSprite(UnitTypes unitType, int level)
	{
		if (unitSprite)
		{
			unitSprite.spriteName = UnitManager.Instance.GetBarracksUnitSprite(unitType);

			// Only the alien faction with a QualitySetter present gets a new atlas; otherwise the
			// atlas assigned to the sprite stays.
			if (DeltaDNA.Singleton<GameManager>.Instance.Faction == Faction.ALIENS && QualitySetter.Instance)
			{
				unitSprite.atlas = QualitySetter.Instance.RenderAtlas_alien;
			}
			// Called after the sprite and atlas change so that the widget takes on the new
			// sprite's native size.
			unitSprite.MakePixelPerfect();
		}

		if (unitLevelLabel)
		{
			unitLevelLabel.text = level.ToString();
		}
	}

	void UpdateLabels(UnitTypes unitType, UnitLevelStat currentStats, UnitLevelStat nextStats)
	{
		if (unitDetailsTitleLabel)
		{
			unitDetailsTitleLabel.text = Language.Get("UNITS_DETAILS", "Units");
		}

		if (unitNameLabel)
		{
			unitNameLabel.text = Language.Get(UnitLocalization.GetUnitName(unitType), "Units");
		}

		if (unitDescriptionLabel)
		{
			unitDescriptionLabel.text = Language.Get(UnitLocalization.GetUnitDescription(unitType), "Units");
		}

		if (unitFlavorLabel)
		{
			unitFlavorLabel.text = Language.Get(UnitLocalization.GetUnitInfo(unitType), "Units");
		}

		if (unitStrengthLabel)
		{
			// The key is the enum value's name followed by _STRENGTH, and the same pattern is used
			// for _WEAKNESS, _SPEED and _RANGE.
			unitStrengthLabel.text = Language.Get(unitType + "_STRENGTH", "Units");
		}

		if (unitWeaknessLabel)
		{
			unitWeaknessLabel.text = Language.Get(unitType + "_WEAKNESS", "Units");
		}

		if (currentStats.level == 0) // its max level!
		{
			// At max level the next-level record is shown in the current box, and the next box is
			// hidden further down.
			currentStats = nextStats;
			nextStats = null;
		}

		if (currentStats != null)
		{
			if (currentLevelBox)
			{
				NGUITools.SetActive(currentLevelBox.cachedGameObject, true);
			}

			if (currentLevelTitle)
			{
				// The title is the unit name, a dash, then the LEVEL_X text with {X} replaced by
				// the level, such as 3.
				currentLevelTitle.text = Language.Get(UnitLocalization.GetUnitName(unitType), "Units") + "-" + Language.Get("LEVEL_X", "Buildings").Replace("{X}", currentStats.level.ToString());
			}

			if (currentLevelHitpointsAmount)
			{
				currentLevelHitpointsAmount.text = NumberFormat.ToThousandFormat(currentStats.maxHitpoints);
			}

			if (currentLevelDamageAmount)
			{
				currentLevelDamageAmount.text = NumberFormat.ToThousandFormat(currentStats.damage);
			}

			if (currentLevelSpeedAmount)
			{
				currentLevelSpeedAmount.text = Language.Get(unitType + "_SPEED", "Units");
			}

			if (currentLevelRangeAmount)
			{
				// The range is printed with one decimal: 2.5 gives "2.5" and 3 gives "3.0".
				currentLevelRangeAmount.text = Language.Get(unitType + "_RANGE", "Units").Replace("{X}", currentStats.attackRange.ToString("0.0"));
			}
		}
		else
		{
			// With no stats at all, both boxes are hidden and the method stops here.
			if (currentLevelBox)
			{
				NGUITools.SetActive(currentLevelBox.cachedGameObject, false);
			}

			if (nextLevelBox)
			{
				NGUITools.SetActive(nextLevelBox.cachedGameObject, false);
			}

			return;
		}

		if (nextStats != null)
		{
			if (nextLevelBox)
			{
				NGUITools.SetActive(nextLevelBox.cachedGameObject, true);
			}

			if (nextLevelTitle)
			{
				nextLevelTitle.text = Language.Get(UnitLocalization.GetUnitName(unitType), "Units") + "-" + Language.Get("LEVEL_X", "Buildings").Replace("{X}", nextStats.level.ToString());
			}

			if (nextLevelHitpointsAmount)
			{
				// Shows the gain, not the total: 1200 next and 1000 current gives "+" followed by
				// 200 in thousand format.
				nextLevelHitpointsAmount.text = "+" + NumberFormat.ToThousandFormat(nextStats.maxHitpoints-currentStats.maxHitpoints);
			}

			if (nextLevelDamageAmount)
			{
				nextLevelDamageAmount.text = "+" + NumberFormat.ToThousandFormat(nextStats.damage - currentStats.damage);
			}

			if (nextLevelExperienceAmount)
			{
				// The XP text comes from the Level upgrade stat for the next level; if there is
				// none, the label is emptied.
				UpgradeStat stat = UnitManager.Instance.GetUpgradeStat(unitType, UpgradeType.Level, nextStats.level);
				if (stat != null)
				{
					nextLevelExperienceAmount.text = "+" + NumberFormat.ToThousandFormat(stat.xpIncrease);
				}
				else
				{
					nextLevelExperienceAmount.text = string.Empty;
				}
			}
		}
		else if (nextLevelBox)
		{
			// With no next level, only the next box is hidden.
			NGUITools.SetActive(nextLevelBox.cachedGameObject, false);
		}
	}

	void InitUnitImage(UnitTypes unitType)
	{
		// Once a generator is assigned, later Init calls reuse it and only switch the unit shown.
		if (unitImageGenerator != null)
		{
			unitImageGenerator.SetUnit(unitType, string.Empty);
			return;
		}
		// With no generator assigned, any instance in the scene is used; failing that, one is made
		// from the GUI/GameObjectImage resource.
		unitImageGenerator = (GameObjectImageGenerator) GameObject.FindObjectOfType<GameObjectImageGenerator>();
		if (unitImageGenerator == null)
		{
			Object genResource = Resources.Load("GUI/GameObjectImage");
			if (genResource)
			{
				// The new generator is placed at (10000, 10000, 10000), well away from the origin.
				GameObject generatorObj = (GameObject) Object.Instantiate(genResource, new Vector3(10000, 10000, 10000), Quaternion.identity);
				unitImageGenerator = generatorObj.GetComponent<GameObjectImageGenerator>();
				if (unitImageGenerator)
				{
					// The alpha of 0 makes the image background transparent.
					unitImageGenerator.BackgroundColor = new Color(0.27058825f, 0.39607844f, 0.48235294f, 0f);
					unitImageGenerator.SetUnit(unitType, string.Empty);
				}
			}
			else
			{
				Debug.LogError("Missing GameObjectImage generator texture!");
			}
		}
		else
		{
			unitImageGenerator.BackgroundColor = new Color(0.27058825f, 0.39607844f, 0.48235294f, 0f);
			unitImageGenerator.SetUnit(unitType, string.Empty);
		}
	}
}
