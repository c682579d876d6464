/*
 * Fills a scrolling card-details panel with one row per attribute of the chosen card, using a
 * different layout for unit, leader and power-up cards. Init first clears rows left from an
 * earlier call, then hands off to a builder for the card's type. Each builder asks CreateInfo for
 * rows in display order, and CreateInfo stacks them downward by adding m_infoYPadding to the
 * shared m_currentPaddingY offset. The first row reuses the scene's firstInfo object and later
 * rows are clones of it under the same parent, so ClearOldInfo must run before any rebuild. When a
 * strenthInfo template is assigned, two text blocks are stacked below the rows through
 * CreateStrenthInfo in the same way.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AttributeScreen : MonoBehaviour
{
	/// <summary>
	/// Template row placed in the scene; it becomes the first row and is cloned for every further
	/// row, so ClearOldInfo resets it instead of destroying it.
	/// </summary>
	public DetailsInfo firstInfo;

	/// <summary>
	/// Vertical step added to the running offset for each new row, and for each extra unit line in
	/// GetUnitsCounts.
	/// </summary>
	private float m_infoYPadding = 60f;

	/// <summary>
	/// Optional template for the two text blocks; when it is null, Init skips them entirely.
	/// </summary>
	public StrenthInfo strenthInfo;

	private eCardName m_cardName;

	private UIScrollView m_scrollView;

	private List<DetailsInfo> m_infoList;

	private List<StrenthInfo> m_StrenthInfoList;

	private float m_infoXPadding;

	/// <summary>
	/// Running vertical offset shared by CreateInfo, CreateStrenthInfo and GetUnitsCounts; each new
	/// object is shifted down by the total so far, and ClearOldInfo sets it back to zero.
	/// </summary>
	private float m_currentPaddingY;

	/// <summary>
	/// Running horizontal offset; a nonzero paddingX adds to it and restarts the vertical offset at
	/// zero, which begins a new column.
	/// </summary>
	private float m_currentPaddingX;

	/// <summary>
	/// Rebuilds the whole panel for cardName. A card type other than the three handled creates no
	/// detail rows, only the text blocks.
	/// </summary>
	public void Init(eCardName cardName)
	{
		// Must run before m_infoList is replaced, because it walks the old list to destroy the
		// clones.
		this.ClearOldInfo();
		if (m_scrollView == null)
		{
			m_scrollView = base.GetComponent<UIScrollView>();
		}
		m_infoList = new List<DetailsInfo>();
		m_cardName = cardName;
		CardData cardData = CardManager.GetCardData(m_cardName);
		switch (cardData.Type)
		{
		case eCardType.UNIT:
			this.InitUnitCard();
			break;
		case eCardType.LEADER:
			this.InitLeaderCard();
			break;
		case eCardType.POWERUP:
			this.InitPowerupCard();
			break;
		}
		if (this.strenthInfo != null)
		{
			m_StrenthInfoList = new List<StrenthInfo>();
			// The first block is placed one padding step below the last row that the type builder
			// created.
			StrenthInfo strenthInfo = this.CreateStrenthInfo(m_infoYPadding, 0f);
			strenthInfo._title.text = Language.Get("ATTRIBUTE_STRENGTHS", "Text");
			strenthInfo._Text.text = cardData.GetLocalizedStrength(GameManager.Instance.Faction.ToString());
			// The second block is offset by the first block's text height rather than by the fixed
			// padding, so longer text pushes it further down.
			StrenthInfo strenthInfo2 = this.CreateStrenthInfo(strenthInfo._Text.height, 0f);
			strenthInfo2._title.text = Language.Get("ATTRIBUTE_WEAKNESSES", "Text");
			strenthInfo2._Text.text = cardData.GetLocalizedWeakness(GameManager.Instance.Faction.ToString());
		}
	}

	/// <summary>
	/// Destroys cloned rows and blocks, keeps both templates, and zeroes the offsets. On the first
	/// call nothing has been built yet, so it returns early and leaves the offsets untouched.
	/// </summary>
	private void ClearOldInfo()
	{
		if (m_infoList == null)
		{
			return;
		}
		foreach (DetailsInfo m_info in m_infoList)
		{
			if (m_info != firstInfo)
			{
				UnityEngine.Object.Destroy(m_info.gameObject);
			}
			else
			{
				// The template row is reset rather than destroyed so CreateInfo can reuse it on
				// the next build.
				m_info.Reset();
			}
		}
		if (m_StrenthInfoList != null)
		{
			foreach (StrenthInfo m_StrenthInfo in m_StrenthInfoList)
			{
				if (m_StrenthInfo != strenthInfo)
				{
					UnityEngine.Object.Destroy(m_StrenthInfo.gameObject);
				}
			}
			m_StrenthInfoList.Clear();
			// Moves the block template back to the row template's position, because
			// CreateStrenthInfo shifts it relative to wherever it currently sits.
			strenthInfo.transform.localPosition = firstInfo.transform.localPosition;
		}
		m_infoList.Clear();
		m_currentPaddingY = 0f;
		m_currentPaddingX = 0f;
	}

	/// <summary>
	/// Returns the next row, shifted by the running offset after paddingY (or paddingX) is added to
	/// it. With m_infoYPadding at 60, a builder's first call passes 0 and places the row at offset
	/// 0; the next four calls place rows at 60, 120, 180 and 240 below the template's start. Clones
	/// copy the template's current position before the offset is added.
	/// </summary>
	private DetailsInfo CreateInfo(float paddingY, float paddingX)
	{
		DetailsInfo detailsInfo = null;
		if (m_infoList.Count == 0)
		{
			if (paddingX != 0f)
			{
				m_currentPaddingX += paddingX;
				m_currentPaddingY = 0f;
			}
			else
			{
				m_currentPaddingY += paddingY;
			}
			// The first row is the template itself, moved in place instead of cloned.
			m_infoList.Add(firstInfo);
			firstInfo.transform.localPosition += Vector3.down * m_currentPaddingY + Vector3.right * m_currentPaddingX;
			return firstInfo.GetComponent<DetailsInfo>();
		}
		if (paddingX != 0f)
		{
			m_currentPaddingX += paddingX;
			m_currentPaddingY = 0f;
		}
		else
		{
			m_currentPaddingY += paddingY;
		}
		GameObject gameObject = UnityEngine.Object.Instantiate(firstInfo.gameObject);
		// Passing false keeps the clone's local position equal to the template's, so the offset
		// below is measured from the template.
		gameObject.transform.SetParent(firstInfo.gameObject.transform.parent, false);
		gameObject.transform.localPosition += Vector3.down * m_currentPaddingY + Vector3.right * m_currentPaddingX;
		detailsInfo = gameObject.GetComponent<DetailsInfo>();
		m_infoList.Add(detailsInfo);
		// Recomputes the scroll view bounds after each row is added so that scrolling covers the
		// new content.
		m_scrollView.ResetPosition();
		return detailsInfo;
	}

	/// <summary>
	/// Uses the same stacking as CreateInfo for the text blocks. It starts from the offset left
	/// over from the detail rows, so the blocks continue below them.
	/// </summary>
	private StrenthInfo CreateStrenthInfo(float paddingY, float paddingX)
	{
		StrenthInfo strenthInfo = null;
		if (m_StrenthInfoList.Count == 0)
		{
			m_StrenthInfoList.Add(this.strenthInfo);
			if (paddingX != 0f)
			{
				m_currentPaddingX += paddingX;
				m_currentPaddingY = 0f;
			}
			else
			{
				m_currentPaddingY += paddingY;
			}
			this.strenthInfo.transform.localPosition += Vector3.down * m_currentPaddingY + Vector3.right * m_currentPaddingX;
			return this.strenthInfo.GetComponent<StrenthInfo>();
		}
		if (paddingX != 0f)
		{
			m_currentPaddingX += paddingX;
			m_currentPaddingY = 0f;
		}
		else
		{
			m_currentPaddingY += paddingY;
		}
		GameObject gameObject = UnityEngine.Object.Instantiate(this.strenthInfo.gameObject);
		gameObject.transform.SetParent(this.strenthInfo.transform.parent, false);
		// Clones start from the row template's position, not the block template's, so they share
		// the origin of the detail rows.
		gameObject.transform.localPosition = firstInfo.transform.localPosition;
		gameObject.transform.localPosition += Vector3.down * m_currentPaddingY + Vector3.right * m_currentPaddingX;
		strenthInfo = gameObject.GetComponent<StrenthInfo>();
		m_scrollView.ResetPosition();
		m_StrenthInfoList.Add(strenthInfo);
		return strenthInfo;
	}

	/// <summary>
	/// Builds six rows for a unit card: hit points, damage, range, move speed, attack speed and the
	/// unit list, followed by repair cost and repair time rows. Rows are created before they are
	/// filled, so their order on screen follows the order of the CreateInfo calls.
	/// </summary>
	private void InitUnitCard()
	{
		int cardLevel = CardManager.GetCardLevel(m_cardName);
		bool flag = true;
		bool flag2 = CardManager.CanUpgrade(m_cardName);
		// Level 0 is shown as level 1, and flag turns off the next-level bonus figures.
		if (cardLevel == 0)
		{
			flag = false;
			cardLevel = 1;
		}
		UnitCardData unitCardData = (UnitCardData)CardManager.GetCardData(m_cardName);
		DetailsInfo detailsInfo = CreateInfo(0f, 0f);
		DetailsInfo detailsInfo2 = CreateInfo(m_infoYPadding, 0f);
		DetailsInfo detailsInfo3 = CreateInfo(m_infoYPadding, 0f);
		DetailsInfo detailsInfo4 = CreateInfo(m_infoYPadding, 0f);
		DetailsInfo detailsInfo5 = CreateInfo(m_infoYPadding, 0f);
		DetailsInfo detailsInfo6 = CreateInfo(m_infoYPadding, 0f);
		// GetUnitsCounts may push m_currentPaddingY down by extra lines, which shifts the repair
		// rows created next.
		GetUnitsCounts(cardLevel, detailsInfo6);
		AddRepairCostInfo();
		AddRepairTimeInfo();
		detailsInfo._infoName.text = Language.Get("ATTRIBUTE_HITPOINT", "Text");
		float num = unitCardData.GetHitPoints(cardLevel);
		float num2 = unitCardData.GetHitPoints(cardLevel + 1);
		float incremented_value;
		// A next-level value of zero is treated as no next level, so only the current value is
		// shown. For example, 100 hit points now and 120 at the next level gives AddValue(100,
		// 20).
		if (flag && num2 != 0f)
		{
			incremented_value = num2 - num;
			detailsInfo.AddValue(num, incremented_value);
		}
		else
		{
			detailsInfo.AddValue(num, 0f);
		}
		detailsInfo2._infoName.text = Language.Get("ATTRIBUTE_DAMAGE", "Text");
		float num3 = unitCardData.GetDamage(cardLevel);
		float num4 = unitCardData.GetDamage(cardLevel + 1);
		if (flag && num4 != 0f)
		{
			detailsInfo2.AddValue(num3, num4 - num3);
		}
		else
		{
			detailsInfo2.AddValue(num3, 0f);
		}
		detailsInfo3._infoName.text = Language.Get("ATTRIBUTE_RANGE", "Text");
		detailsInfo3.AddValue(unitCardData.GetRange(cardLevel).ToString(), string.Empty, string.Empty);
		detailsInfo4._infoName.text = Language.Get("ATTRIBUTE_MOVE_SPEED", "Text");
		float movementSpeed = unitCardData.GetMovementSpeed(cardLevel);
		Debug.Log("movementSpeed : " + movementSpeed);
		string value;
		// Maps speed to one of five labels using half-open bands: below 2.5 is very slow, [2.5,3)
		// slow, [3,3.5) average, [3.5,4) fast, and 4 or more very fast. A speed of 3.2 reads
		// average.
		if (movementSpeed < 2.5f)
		{
			value = Language.Get("BUILDING_UI_SPEED_VERY_SLOW", "Buildings");
		}
		else if (movementSpeed >= 2.5f && movementSpeed < 3f)
		{
			value = Language.Get("BUILDING_UI_SPEED_SLOW", "Buildings");
		}
		else if (movementSpeed >= 3f && movementSpeed < 3.5f)
		{
			value = Language.Get("BUILDING_UI_SPEED_AVERAGE", "Buildings");
		}
		else if (movementSpeed >= 3.5f && movementSpeed < 4f)
		{
			value = Language.Get("BUILDING_UI_SPEED_FAST", "Buildings");
		}
		else
		{
			value = Language.Get("BUILDING_UI_SPEED_VERY_FAST", "Buildings");
		}
		detailsInfo4.AddValue(value, string.Empty, string.Empty);
		detailsInfo5._infoName.text = Language.Get("ATTRIBUTE_ATTACK_SPEED", "Text");
		float attackSpeed = unitCardData.GetAttackSpeed(cardLevel);
		Debug.Log("attackSpeed : " + attackSpeed);
		string value2;
		// Uses the same five labels with bands below 0.5, [0.5,0.9), [0.9,1.15), [1.15,1.5), and
		// 1.5 or more. A speed of 1.2 reads fast.
		if (attackSpeed < 0.5f)
		{
			value2 = Language.Get("BUILDING_UI_SPEED_VERY_SLOW", "Buildings");
		}
		else if (attackSpeed >= 0.5f && attackSpeed < 0.9f)
		{
			value2 = Language.Get("BUILDING_UI_SPEED_SLOW", "Buildings");
		}
		else if (attackSpeed >= 0.9f && attackSpeed < 1.15f)
		{
			value2 = Language.Get("BUILDING_UI_SPEED_AVERAGE", "Buildings");
		}
		else if (attackSpeed >= 1.15f && attackSpeed < 1.5f)
		{
			value2 = Language.Get("BUILDING_UI_SPEED_FAST", "Buildings");
		}
		else
		{
			value2 = Language.Get("BUILDING_UI_SPEED_VERY_FAST", "Buildings");
		}
		detailsInfo5.AddValue(value2, string.Empty, string.Empty);
	}

	/// <summary>
	/// Builds five stat rows plus the repair rows for a leader card. Hit points and damage come
	/// from the unit level stats of the leader's unit type at this card level, not from the card
	/// data.
	/// </summary>
	private void InitLeaderCard()
	{
		int cardLevel = CardManager.GetCardLevel(m_cardName);
		bool flag = true;
		bool flag2 = CardManager.CanUpgrade(m_cardName);
		if (cardLevel == 0)
		{
			flag = false;
			cardLevel = 1;
		}
		DetailsInfo detailsInfo = CreateInfo(0f, 0f);
		DetailsInfo detailsInfo2 = CreateInfo(m_infoYPadding, 0f);
		DetailsInfo detailsInfo3 = CreateInfo(m_infoYPadding, 0f);
		DetailsInfo detailsInfo4 = CreateInfo(m_infoYPadding, 0f);
		DetailsInfo detailsInfo5 = CreateInfo(m_infoYPadding, 0f);
		AddRepairCostInfo();
		AddRepairTimeInfo();
		LeaderCardData leaderCardData = (LeaderCardData)CardManager.GetCardData(m_cardName);
		UnitTypes leaderType = leaderCardData.GetLeaderType(cardLevel);
		int unitLevel = leaderCardData.GetUnitLevel(leaderType, cardLevel);
		// With no leader type, the five stat rows are left unfilled; the repair rows are already
		// complete by this point.
		if (leaderType == UnitTypes.NONE)
		{
			return;
		}
		int unitLevel2 = leaderCardData.GetUnitLevel(leaderType, cardLevel + 1);
		UnitLevelStat unitLevelStats = UnitManager.Instance.GetUnitLevelStats(leaderType, unitLevel);
		UnitLevelStat unitLevelStats2 = null;
		// Next-level stats are looked up only when the next card level maps to a unit level that
		// is not below the current one; otherwise both deltas show 0.
		if (unitLevel2 >= unitLevel)
		{
			unitLevelStats2 = UnitManager.Instance.GetUnitLevelStats(leaderType, unitLevel2);
		}
		detailsInfo._infoName.text = Language.Get("ATTRIBUTE_HITPOINT", "Text");
		float maxHitpoints = unitLevelStats.maxHitpoints;
		if (flag && unitLevelStats2 != null)
		{
			detailsInfo.AddValue(maxHitpoints, unitLevelStats2.maxHitpoints - unitLevelStats.maxHitpoints);
		}
		else
		{
			detailsInfo.AddValue(maxHitpoints, 0f);
		}
		detailsInfo2._infoName.text = Language.Get("ATTRIBUTE_DAMAGE", "Text");
		if (flag && unitLevelStats2 != null)
		{
			detailsInfo2.AddValue(unitLevelStats.damage, unitLevelStats2.damage - unitLevelStats.damage);
		}
		else
		{
			detailsInfo2.AddValue(unitLevelStats.damage, 0f);
		}
		detailsInfo3._infoName.text = Language.Get("ATTRIBUTE_RANGE", "Text");
		detailsInfo3.AddValue(leaderCardData.GetRange(cardLevel).ToString(), string.Empty, string.Empty);
		detailsInfo4._infoName.text = Language.Get("ATTRIBUTE_MOVE_SPEED", "Text");
		float movementSpeed = leaderCardData.GetMovementSpeed(cardLevel);
		Debug.Log("movementSpeed : " + movementSpeed);
		string value;
		if (movementSpeed < 2.5f)
		{
			value = Language.Get("BUILDING_UI_SPEED_VERY_SLOW", "Buildings");
		}
		else if (movementSpeed >= 2.5f && movementSpeed < 3f)
		{
			value = Language.Get("BUILDING_UI_SPEED_SLOW", "Buildings");
		}
		else if (movementSpeed >= 3f && movementSpeed < 3.5f)
		{
			value = Language.Get("BUILDING_UI_SPEED_AVERAGE", "Buildings");
		}
		else if (movementSpeed >= 3.5f && movementSpeed < 4f)
		{
			value = Language.Get("BUILDING_UI_SPEED_FAST", "Buildings");
		}
		else
		{
			value = Language.Get("BUILDING_UI_SPEED_VERY_FAST", "Buildings");
		}
		detailsInfo4.AddValue(value, string.Empty, string.Empty);
		detailsInfo5._infoName.text = Language.Get("ATTRIBUTE_ATTACK_SPEED", "Text");
		float attackSpeed = leaderCardData.GetAttackSpeed(cardLevel);
		Debug.Log("attackSpeed : " + attackSpeed);
		string value2;
		if (attackSpeed < 0.5f)
		{
			value2 = Language.Get("BUILDING_UI_SPEED_VERY_SLOW", "Buildings");
		}
		else if (attackSpeed >= 0.5f && attackSpeed < 0.9f)
		{
			value2 = Language.Get("BUILDING_UI_SPEED_SLOW", "Buildings");
		}
		else if (attackSpeed >= 0.9f && attackSpeed < 1.15f)
		{
			value2 = Language.Get("BUILDING_UI_SPEED_AVERAGE", "Buildings");
		}
		else if (attackSpeed >= 1.15f && attackSpeed < 1.5f)
		{
			value2 = Language.Get("BUILDING_UI_SPEED_FAST", "Buildings");
		}
		else
		{
			value2 = Language.Get("BUILDING_UI_SPEED_VERY_FAST", "Buildings");
		}
		detailsInfo5.AddValue(value2, string.Empty, string.Empty);
	}

	/// <summary>
	/// Builds rows for a power-up card: a main effect row, an attack-rate row only for POWERUP6,
	/// radius, number of uses and cooldown, plus the repair rows. Stats come from UnitManager for
	/// the power-up type and level tied to the card level.
	/// </summary>
	private void InitPowerupCard()
	{
		int cardLevel = CardManager.GetCardLevel(m_cardName);
		bool flag = true;
		bool flag2 = CardManager.CanUpgrade(m_cardName);
		if (cardLevel == 0)
		{
			flag = false;
			cardLevel = 1;
		}
		DetailsInfo detailsInfo = CreateInfo(0f, 0f);
		DetailsInfo detailsInfo2 = null;
		if (m_cardName == eCardName.POWERUP6)
		{
			detailsInfo2 = CreateInfo(m_infoYPadding, 0f);
		}
		DetailsInfo detailsInfo3 = CreateInfo(m_infoYPadding, 0f);
		DetailsInfo detailsInfo4 = CreateInfo(m_infoYPadding, 0f);
		DetailsInfo detailsInfo5 = CreateInfo(m_infoYPadding, 0f);
		AddRepairCostInfo();
		AddRepairTimeInfo();
		PowerupCardData powerupCardData = (PowerupCardData)CardManager.GetCardData(m_cardName);
		PowerupType powerup = powerupCardData.GetPowerup(cardLevel);
		int powerupLevel = powerupCardData.GetPowerupLevel(cardLevel);
		int powerupLevel2 = powerupCardData.GetPowerupLevel(cardLevel + 1);
		PowerUpStat consumableStats = UnitManager.Instance.GetConsumableStats(powerup, powerupLevel);
		// A next power-up level of 0 falls back to the current level, which makes every delta zero
		// at the top level.
		if (powerupLevel2 == 0)
		{
			powerupLevel2 = powerupLevel;
		}
		PowerUpStat consumableStats2 = UnitManager.Instance.GetConsumableStats(powerup, powerupLevel2);
		// If either stat lookup fails, only the repair rows are filled.
		if (consumableStats == null || consumableStats2 == null)
		{
			return;
		}
		detailsInfo5._infoName.text = Language.Get("ATTRIBUTE_COOLDOWN", "Text");
		detailsInfo5.AddValue((int)consumableStats.duration + " " + Language.Get("ATTRIBUTE_COOLDOWN_SECONDS", "Text"), string.Empty, string.Empty);
		detailsInfo._infoName.text = Language.Get("WEAPON_TEXT_TYPE_" + consumableStats.text_type, "Text");
		// Time-based effects show stunTime in seconds with a '+' difference; every other effect
		// shows the effect value with a numeric difference.
		if (consumableStats.text_type == "STUN TIME" || consumableStats.text_type == "POWER-UP TIME" || consumableStats.text_type == "CONTROL TIME")
		{
			float num = consumableStats2.stunTime - consumableStats.stunTime;
			if (flag && num != 0f)
			{
				detailsInfo.AddValue(consumableStats.stunTime + " " + Language.Get("ATTRIBUTE_COOLDOWN_SECONDS", "Text"), "+" + num, string.Empty);
			}
			else
			{
				detailsInfo.AddValue(consumableStats.stunTime + " " + Language.Get("ATTRIBUTE_COOLDOWN_SECONDS", "Text"), string.Empty, string.Empty);
			}
		}
		else if (flag)
		{
			detailsInfo.AddValue(consumableStats.effect, consumableStats2.effect - consumableStats.effect);
		}
		else
		{
			detailsInfo.AddValue(consumableStats.effect, 0f);
		}
		if (detailsInfo2 != null)
		{
			detailsInfo2._infoName.text = Language.Get("WEAPON_TEXT_TYPE_ATK_RATE", "Text");
			// The attack-rate row reuses effect as a percentage and shows the increase only when
			// it is positive.
			int num2 = consumableStats2.effect - consumableStats.effect;
			if (flag && num2 > 0)
			{
				detailsInfo2.AddValue(string.Format("{0}%", consumableStats.effect), string.Format("+ {0}%", num2), string.Empty);
			}
			else
			{
				detailsInfo2.AddValue(string.Format("{0}%", consumableStats.effect), string.Empty, string.Empty);
			}
		}
		detailsInfo3._infoName.text = Language.Get("ATTRIBUTE_RADIUS", "Text");
		if (flag)
		{
			detailsInfo3.AddValue(consumableStats.areaOfEffect, consumableStats2.areaOfEffect - consumableStats.areaOfEffect);
		}
		else
		{
			detailsInfo3.AddValue(consumableStats.areaOfEffect, 0f);
		}
		detailsInfo4._infoName.text = Language.Get("ATTRIBUTE_NUMBER_OF_USE", "Text");
		int amount = powerupCardData.GetAmount(cardLevel);
		int amount2 = powerupCardData.GetAmount(cardLevel + 1);
		// A next-level amount of 0 is treated as no next level.
		if (flag && amount2 != 0)
		{
			detailsInfo4.AddValue(amount, amount2 - amount);
		}
		else
		{
			detailsInfo4.AddValue(amount, 0f);
		}
	}

	/// <summary>
	/// Adds a row with the RUM repair price at the current level, using level 1 when the card level
	/// is 0. When the card is owned and a next level is configured, it also shows the rise to the
	/// next level's price.
	/// </summary>
	private void AddRepairCostInfo()
	{
		int cardLevel = CardManager.GetCardLevel(m_cardName);
		bool flag = true;
		if (cardLevel == 0)
		{
			flag = false;
		}
		int num;
		if (CardManager.GetConfigForCard(m_cardName, cardLevel + 1) != null)
		{
			num = 1;
		}
		else
		{
			num = 0;
		}
		bool flag2 = num != 0;
		DetailsInfo detailsInfo = CreateInfo(m_infoYPadding, 0f);
		detailsInfo._infoName.text = Language.Get("ATTRIBUTE_REPAIR_COST", "Text");
		// When no price data comes back, the value stays at 0.
		PriceData priceData = CardManager.GetTotalHealingPrice(m_cardName, cardLevel + 1, true);
		int value = 0;
		if (priceData != null)
		{
			priceData.TryGetPrice(InGameCurrency.RUM, out value);
		}
		int num2 = value;
		priceData = ((cardLevel != 0) ? CardManager.GetTotalHealingPrice(m_cardName, cardLevel, false) : CardManager.GetTotalHealingPrice(m_cardName, 1, false));
		value = 0;
		if (priceData != null)
		{
			priceData.TryGetPrice(InGameCurrency.RUM, out value);
		}
		int num3 = value;
		int num4 = num2 - num3;
		// For example, a current price of 50 and a next price of 80 shows 50 with '+30'. An equal
		// or lower next price shows no bonus.
		if (flag && num4 > 0 && flag2)
		{
			detailsInfo.AddValue("%1" + num3, (num2 != 0) ? ("+" + num4) : string.Empty, string.Empty);
		}
		else
		{
			detailsInfo.AddValue("%1" + num3, string.Empty, string.Empty);
		}
	}

	/// <summary>
	/// Adds a row with the repair time in whole seconds at the current level, using level 1 when
	/// the card level is 0. When the card is owned and a next level is configured, any nonzero
	/// difference is shown after a '+'.
	/// </summary>
	private void AddRepairTimeInfo()
	{
		int cardLevel = CardManager.GetCardLevel(m_cardName);
		bool flag = true;
		if (cardLevel == 0)
		{
			flag = false;
		}
		int num;
		if (CardManager.GetConfigForCard(m_cardName, cardLevel + 1) != null)
		{
			num = 1;
		}
		else
		{
			num = 0;
		}
		bool flag2 = num != 0;
		DetailsInfo detailsInfo = CreateInfo(m_infoYPadding, 0f);
		detailsInfo._infoName.text = Language.Get("ATTRIBUTE_REPAIR_TIME", "Text");
		// The cast to int drops the fraction before the difference is taken.
		int num2 = (int)CardManager.GetTotalHealingTime(m_cardName, cardLevel + 1, true);
		int num3 = 0;
		if (cardLevel == 0)
		{
			num3 = (int)CardManager.GetTotalHealingTime(m_cardName, 1, false);
		}
		else
		{
			num3 = (int)CardManager.GetTotalHealingTime(m_cardName, cardLevel, false);
		}
		if (flag && flag2)
		{
			int num4 = num2 - num3;
			detailsInfo.AddValue(num3 + Language.Get("ATTRIBUTE_REPAIR_SECOND", "Text"), (num4 != 0) ? ("+" + num4) : string.Empty, string.Empty);
		}
		else
		{
			detailsInfo.AddValue(num3 + Language.Get("ATTRIBUTE_REPAIR_SECOND", "Text"), string.Empty, string.Empty);
		}
	}

	/// <summary>
	/// Fills one row with a line per unit type in the card. For each line after the first, it grows
	/// the row's background and the shared vertical offset so later rows clear it; three unit types
	/// add two padding steps and two background heights.
	/// </summary>
	private void GetUnitsCounts(int cardLevel, DetailsInfo info)
	{
		UnitCardData unitCardData = (UnitCardData)CardManager.GetCardData(m_cardName);
		Dictionary<UnitTypes, int> dictionary = new Dictionary<UnitTypes, int>();
		Dictionary<UnitTypes, int> dictionary2 = new Dictionary<UnitTypes, int>();
		UnitTypes[] units = unitCardData.GetUnits(cardLevel);
		for (int i = 0; i < units.Length; i++)
		{
			// Duplicate unit types collapse to a single entry.
			dictionary[units[i]] = unitCardData.GetUnitAmount(units[i], cardLevel);
		}
		bool flag = false;
		UnitTypes[] units2 = unitCardData.GetUnits(cardLevel + 1);
		// An empty array, or one whose first entry is NONE, counts as no next level.
		if (units2.Length > 0 && units2[0] != UnitTypes.NONE)
		{
			flag = true;
			for (int j = 0; j < units2.Length; j++)
			{
				dictionary2[units2[j]] = unitCardData.GetUnitAmount(units2[j], cardLevel + 1);
			}
		}
		info._infoName.text = Language.Get("ATTRIBUTE_UNITS", "Text");
		int num = 0;
		int cardLevel2 = CardManager.GetCardLevel(m_cardName);
		foreach (KeyValuePair<UnitTypes, int> item in dictionary)
		{
			if (num > 0)
			{
				m_currentPaddingY += m_infoYPadding;
				if (info.bg != null)
				{
					info.bg.height += info.bgHight;
				}
			}
			num++;
			string value = Language.Get(UnitLocalization.GetUnitName(item.Key), "Units");
			// The increase shows only when the type exists at the next level with a different
			// count and the real card level is not 0; the cardLevel argument itself was already
			// raised to 1.
			if (flag && dictionary2.ContainsKey(item.Key) && dictionary2[item.Key] - item.Value != 0 && cardLevel2 != 0)
			{
				int num2 = dictionary2[item.Key];
				info.AddValue(value, "+" + (num2 - item.Value), item.Value.ToString());
			}
			else
			{
				info.AddValue(value, string.Empty, item.Value.ToString());
			}
		}
	}
}
