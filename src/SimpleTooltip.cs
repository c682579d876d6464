/*
 * Shows an NGUI tooltip with a header and a description and animates it open and closed by scaling
 * an offset transform. Callers fill the labels through SetText or one of the SetTextFor methods,
 * which build localized strings from game managers and colour values with NGUI markup. Update
 * moves displayTimer up toward fadeTime while showing and down toward zero after Deactivate, and
 * uses the ratio as the scale. When a closing tooltip reaches zero scale, its GameObject is
 * deactivated, so showing it again needs the caller to reactivate it before SetText.
 */
using UnityEngine;
using System.Text;

public class SimpleTooltip : MonoBehaviour
{
    /// <summary>
    /// True while the tooltip is closing; Update then shrinks it and deactivates the object at zero
    /// scale, and SetText clears it again.
    /// </summary>
    private bool _deactivate = false;
    /// <summary>
    /// Kept between 0 and fadeTime by the clamp in Update, so displayTimer / fadeTime is always a
    /// scale from 0 to 1.
    /// </summary>
    private float displayTimer = 0;        // Current time in seconds that the elements have been on/off

    /// <summary>
    /// Set in Awake; NonSerialized keeps Unity from saving these in the scene or prefab or showing
    /// them in the inspector.
    /// </summary>
    [System.NonSerialized]
    public GameObject cachedGameObject;
    [System.NonSerialized]
    public Transform cachedTransform;

    public UILabel _header   = null;        // Label to display the title
    public UILabel _description = null;
    /// <summary>
    /// The transform that is scaled open and closed and positioned by SetOffset; if it is missing,
    /// Update returns early and nothing animates.
    /// </summary>
    public Transform _offset = null;

    /// <summary>
    /// Invoked by OnClick after the tooltip has started closing.
    /// </summary>
    public System.Action   onTooltipClicked;

    /// <summary>
    /// Seconds for a full grow or shrink between scale 0 and 1.
    /// </summary>
    private float fadeTime = 0.075f;

    /// <summary>
    /// Clearing _deactivate here reverses a fade-out that is still running, but it does not
    /// reactivate a GameObject that Update has already switched off.
    /// </summary>
    public void SetText(string header, string desc)
    {
        _header.text = header;
        _description.text = desc;
        _deactivate = false;
    }

    public void SetFadeTime(float time)
    {
        // The 0.01 floor keeps the division in Update from dividing by zero or by a negative time.
        fadeTime = Mathf.Max(0.01f, time);
    }

    public void SetOffset(Vector2 offset)
    {
        if (_offset)
        {
            _offset.localPosition = new Vector3(offset.x, offset.y, 0);
        }
    }

    void Awake()
    {
        cachedGameObject = gameObject;
        cachedTransform = transform;

        // Falls back to a direct child named Offset when none was assigned in the inspector.
        if (_offset == null)
            _offset = cachedTransform.FindChild("Offset");

        _deactivate = false;
        displayTimer = 0;

        if (_offset)
        {
            // Starting at zero scale makes the first frames grow the tooltip open.
            _offset.localScale = Vector3.zero;
        }
    }

    void Update()
    {
        // Without an offset the tooltip never animates and never switches itself off.
        if (!_offset) return;

        // Sign of the timer step: +1 grows the tooltip, -1 shrinks it.
        float offsetMod = 1;

        // Deactivate the elements after time has passed
        if (_deactivate)
        {
            offsetMod = -1;
        }

        // Unscaled time keeps the animation running while Time.timeScale is 0. Example with
        // fadeTime 0.075 and 0.025 s frames while showing: 0, 0.025, 0.05, 0.075, then it stays at
        // 0.075.
        displayTimer = Mathf.Clamp(displayTimer + Time.unscaledDeltaTime * offsetMod, 0, fadeTime);

        // At displayTimer 0.05 and fadeTime 0.075 the scale is about 0.667.
        float scaleVal = displayTimer / fadeTime;

        _offset.localScale = new Vector3(scaleVal, scaleVal, 1);

        // The clamp lands the timer exactly on 0, so this equality test is reached once a fade-out
        // ends.
        if (_deactivate && scaleVal == 0)
        {
            NGUITools.SetActive(gameObject, false);
        }
    }

    /// <summary>
    /// NGUI sends OnClick to the object it clicks. Deactivate runs before the callback, so a
    /// handler that calls SetText cancels the fade-out.
    /// </summary>
    void OnClick()
    {
        Deactivate();
        
        if (onTooltipClicked != null)
        {
            onTooltipClicked();
        }
    }

    public void Deactivate()
    {
        _deactivate = true;
    }

    /// <summary>
    /// Fills the tooltip for a HUD element from the Tooltips language table.
    /// </summary>
    public void SetTextForElement(eHUDElement type)
    {
        // NGUI colour tags; the "[-]" that closes each value restores the previous colour.
        string colorBlue = "[00F8FF]";          // Title and general color
        string colorRed = "[F80000]";           // Negative value
        string colorGreen = "[00F800]";          // Positive value

        string header = string.Empty;
        string description = string.Empty;

        // The GOLD branch reads the RAID_CAMP flow and the titanium buff; the RUM branch below has
        // the same shape with DISTILLERY and the plasma buff.
        if (type == eHUDElement.GOLD) 
        {
            float titaniumPerHourBase = BuildingManager.Instance.GetFlow(eBuildingType.RAID_CAMP);
            float productionGain = GameManager.Instance.GetTitaniumProductionBuff();
            float titaniumPerHour = titaniumPerHourBase * productionGain;
            // A buff of exactly 1 uses colorBlue, above 1 colorGreen, below 1 colorRed.
            string flowColor = productionGain > 1 ? colorGreen : productionGain < 1 ? colorRed : colorBlue;

            header = Language.Get("TOOLTIP_TITANIUM_HEADER", "Tooltips");
            // {X} becomes a new line, the colour and the whole number of units per hour. Example:
            // base 90 with buff 0.5 gives 45 in colorRed. The cast to int drops any fraction, so
            // 179.9 shows as 179.
            description = Language.Get("TOOLTIP_TITANIUM_DESCRIPTION", "Tooltips").Replace("{X}", string.Format("\n{0}{1}[-]", flowColor, (int)titaniumPerHour));
        }
        else if (type == eHUDElement.RUM) 
        {
            float plasmaPerHourBase = BuildingManager.Instance.GetFlow(eBuildingType.DISTILLERY);
            float productionGain = GameManager.Instance.GetPlasmaProductionBuff();
            float plasmaPerHour = plasmaPerHourBase * productionGain;
            string flowColor = productionGain > 1 ? colorGreen : productionGain < 1 ? colorRed : colorBlue;

            header = Language.Get("TOOLTIP_PLASMA_HEADER", "Tooltips");
            description = Language.Get("TOOLTIP_PLASMA_DESCRIPTION", "Tooltips").Replace("{X}", string.Format("\n{0}{1}[-]", flowColor, (int)plasmaPerHour));
        }
        else if (type != eHUDElement.DEFENSIVE_POINTS && type != eHUDElement.NONE)
        {
            header = Language.Get("TOOLTIP_" + type.ToString() + "_HEADER", "Tooltips");
            description = Language.Get("TOOLTIP_" + type.ToString() + "_DESCRIPTION", "Tooltips");
        }

        SetText(header, description);
    }

    /// <summary>
    /// Looks up the consumable's name and its _DESC text in the Text table under the upper-cased
    /// enum name.
    /// </summary>
    public void SetTextForConsumable(PowerupType type)
    {
        string trimmedString = Language.Get(type.ToString().ToUpper(), "Text");

        string description = Language.Get(type.ToString().ToUpper() + "_DESC", "Text");

        // Only the two grog types fill {X} with the consumable's effect and {Y} with its duration,
        // both from UnitManager.
        if (type == PowerupType.BottleOfGrog || type == PowerupType.GangBottleOfGrog)
        {
            description = description.Replace("{X}", UnitManager.Instance.GetConsumableEffect(type).ToString()).Replace("{Y}", UnitManager.Instance.GetConsumableDuration(type).ToString());
        }

        SetText(trimmedString, description);
    }

    /// <summary>
    /// A level of -1 means the leader's current level for this talent, read from LeaderManager.
    /// </summary>
    public void SetTextForTalent(TalentTypes talent, int level = -1)
    {
        if (level == -1)
        {
            level = LeaderManager.Instance.GetLeaderTalentLevel(talent);
        }

        string talentHeader;
        string description;

        GetTalentDescription(talent, level, out talentHeader, out description);

        SetText(talentHeader, description);
    }

    /// <summary>
    /// Builds the header and description for a talent at the given level. Each branch turns values
    /// from LeaderManager into display strings: mainValue for {V}, then a current value at level -
    /// 1 and a next value at level for {Y}, {Z} and {W}. The builder then joins the base _DESC
    /// text, a current-level section and a next-level section.
    /// </summary>
    private void GetTalentDescription(TalentTypes talent, int level, out string header, out string description)
    {
        string key = string.Empty;
        // HEALTH, DAMAGE and SPEED use the LEADER_SKILL_ prefix and every other talent uses
        // LEADER_SKILL_NAME_. The same key is the stem for the _DESC, _CURRENT_DESC and _NEXT_DESC
        // texts.
        if (talent == TalentTypes.HEALTH
            || talent == TalentTypes.DAMAGE
            || talent == TalentTypes.SPEED)
        {
            key = "LEADER_SKILL_" + talent.ToString();
        }
        else
        {
            key = "LEADER_SKILL_NAME_" + talent.ToString();
        }

        header = Language.Get(key, "Text");

        // A single colour tag wraps every inserted value.
        string color = "[00F8FF]";

        // Each value stays null unless a branch fills it, and a null value leaves its section or
        // placeholder out. Each IsPercentage flag adds a % before the closing tag.
        // IsPercentageNewValue applies to {Y} in both the current and the next section.
        string mainValue = null;
        bool IsPercentageMainValue = false;
        string oldValue = null;
        string newValue = null;
        bool IsPercentageNewValue = false;

        string oldValue2 = null;
        string newValue2 = null;
        bool IsPercentageNewValue2 = false;

        string oldValue3 = null;
        string newValue3 = null;
        bool IsPercentageNewValue3 = false;

        // HEALTH, DAMAGE and SPEED show a next value only below level 9; the other talents stop at
        // level 5. At level 0 there is no current section.
        if (talent == TalentTypes.HEALTH)
        {
            if (level > 0)
            {
                int old = LeaderManager.Instance.GetHitpointsUpgrade(LeaderManager.Instance.Leader, level - 1);
                oldValue = old.ToString();
            }

            if (level < 9)
            {
                int upgr = LeaderManager.Instance.GetHitpointsUpgrade(LeaderManager.Instance.Leader, level);
                newValue = upgr.ToString();
            }
        }
        else if (talent == TalentTypes.DAMAGE)
        {
            if (level > 0)
            {
                int old = LeaderManager.Instance.GetDamageUpgrade(LeaderManager.Instance.Leader, level - 1);
                oldValue = old.ToString();
            }

            if (level < 9)
            {
                int upgr = LeaderManager.Instance.GetDamageUpgrade(LeaderManager.Instance.Leader, level);
                newValue = upgr.ToString();
            }
        }
        else if (talent == TalentTypes.SPEED)
        {
            // SPEED is shown as a percent after rounding only, with no scaling by 100.
            IsPercentageNewValue = true;

            if (level > 0)
            {
                int old = Mathf.RoundToInt(LeaderManager.Instance.GetSpeedUpgrade(LeaderManager.Instance.Leader, level - 1));
                oldValue = old.ToString();
            }

            if (level < 9)
            {
                int upgr = Mathf.RoundToInt(LeaderManager.Instance.GetSpeedUpgrade(LeaderManager.Instance.Leader, level));
                newValue = upgr.ToString();
            }
        }
        else if (talent == TalentTypes.BUCKSHOT)
        {
            // Fractions are scaled by 100 for display, so 0.25 shows as 25%.
            IsPercentageNewValue = true;

            if (level > 0)
            {
                int old = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_WALKER_LE_PLANC, level - 1)[SkillModifierType.SPECIAL_DAMAGE_PERCENT] * 100);
                oldValue = old.ToString();
            }

            if (level < 5)
            {
                int upgr = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_WALKER_LE_PLANC, level)[SkillModifierType.SPECIAL_DAMAGE_PERCENT] * 100);
                newValue = upgr.ToString();
            }
        }
        else if (talent == TalentTypes.TRUE_SHOT)
        {
            IsPercentageNewValue = true;

            if (level > 0)
            {
                int old = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_WALKER_LE_PLANC, level - 1)[SkillModifierType.SPECIAL_DAMAGE_PERCENT] * 100);
                oldValue = old.ToString();
            }

            if (level < 5)
            {
                int upgr = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_WALKER_LE_PLANC, level)[SkillModifierType.SPECIAL_DAMAGE_PERCENT] * 100);
                newValue = upgr.ToString();
            }
        }
        else if (talent == TalentTypes.QUICKEN)
        {
            // QUICKEN shows the cooldown value rounded to a whole number, with no percent.
            if (level > 0)
            {
                int old = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_WALKER_LE_PLANC, level - 1)[SkillModifierType.SPECIAL_COOLDOWN_REDUCE_VALUE]);
                oldValue = old.ToString();
            }

            if (level < 5)
            {
                int upgr = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_WALKER_LE_PLANC, level)[SkillModifierType.SPECIAL_COOLDOWN_REDUCE_VALUE]);
                newValue = upgr.ToString();
            }
        }
        else if (talent == TalentTypes.SNIPER)
        {
            IsPercentageNewValue = true;

            if (level > 0)
            {
                // Multipliers are shown as the gain above 1, so 1.15 becomes (1.15 - 1) * 100 =
                // 15%.
                int old = Mathf.RoundToInt((LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_WALKER_LE_PLANC, level - 1)[SkillModifierType.BASEDAMAGE_PERCENT] - 1) * 100);
                oldValue = old.ToString();
            }

            if (level < 5)
            {
                int upgr = Mathf.RoundToInt((LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_WALKER_LE_PLANC, level)[SkillModifierType.BASEDAMAGE_PERCENT] - 1) * 100);
                newValue = upgr.ToString();
            }
        }
        else if (talent == TalentTypes.SMASH)
        {
            IsPercentageNewValue = true;

            if (level > 0)
            {
                int old = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_CAPTAIN_JACK_BARREL, level - 1)[SkillModifierType.SPECIAL_DAMAGE_PERCENT] * 100);
                oldValue = old.ToString();
            }

            if (level < 5)
            {
                int upgr = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_CAPTAIN_JACK_BARREL, level)[SkillModifierType.SPECIAL_DAMAGE_PERCENT] * 100);
                newValue = upgr.ToString();
            }

        }
        else if (talent == TalentTypes.STUN)
        {
            if (level > 0)
            {
                int old = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_CAPTAIN_JACK_BARREL, level - 1)[SkillModifierType.SPECIAL_DURATION_VALUE]);
                oldValue = old.ToString();
            }

            if (level < 5)
            {
                int upgr = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_CAPTAIN_JACK_BARREL, level)[SkillModifierType.SPECIAL_DURATION_VALUE]);
                newValue = upgr.ToString();
            }
        }
        else if (talent == TalentTypes.WEAPON_TRAINING)
        {
            IsPercentageNewValue = true;

            if (level > 0)
            {
                int old = Mathf.RoundToInt((LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_CAPTAIN_JACK_BARREL, level - 1)[SkillModifierType.BASEDAMAGE_PERCENT] - 1) * 100);
                oldValue = old.ToString();
            }

            if (level < 5)
            {
                int upgr = Mathf.RoundToInt((LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_CAPTAIN_JACK_BARREL, level)[SkillModifierType.BASEDAMAGE_PERCENT] - 1) * 100);
                newValue = upgr.ToString();
            }
        }
        else if (talent == TalentTypes.ARMORED)
        {
            IsPercentageNewValue = true;

            if (level > 0)
            {
                // Received-damage factors are shown as the reduction, so 0.8 becomes (1 - 0.8) *
                // 100 = 20%.
                int old = Mathf.RoundToInt((1f - LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_CAPTAIN_JACK_BARREL, level - 1)[SkillModifierType.RECEIVED_DAMAGE_PERCENT]) * 100);
                oldValue = old.ToString();
            }

            if (level < 5)
            {
                int upgr = Mathf.RoundToInt((1f - LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_CAPTAIN_JACK_BARREL, level)[SkillModifierType.RECEIVED_DAMAGE_PERCENT]) * 100);
                newValue = upgr.ToString();
            }
        }
        else if (talent == TalentTypes.GROGSHOT)
        {
            IsPercentageNewValue = true;

            if (level > 0)
            {
                int old = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_BREWMASTER_BOB, level - 1)[SkillModifierType.RANGE_HEAL_PERCENT] * 100);
                oldValue = old.ToString();
            }

            if (level < 5)
            {
                int upgr = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_BREWMASTER_BOB, level)[SkillModifierType.RANGE_HEAL_PERCENT] * 100);
                newValue = upgr.ToString();
            }
        }
        else if (talent == TalentTypes.SHIELD_OTHERS)
        {
            IsPercentageNewValue = true;

            // The {V} duration is read from the entry at level - 1, the same entry the
            // current-level value uses.
            int mainVal = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_BREWMASTER_BOB, level - 1)[SkillModifierType.SPECIAL_DURATION_VALUE]);
            mainValue = mainVal.ToString();

            if (level > 0)
            {
                int old = Mathf.RoundToInt((1f - LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_BREWMASTER_BOB, level - 1)[SkillModifierType.RECEIVED_DAMAGE_PERCENT]) * 100);
                oldValue = old.ToString();
            }

            if (level < 5)
            {
                int upgr = Mathf.RoundToInt((1f - LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_BREWMASTER_BOB, level)[SkillModifierType.RECEIVED_DAMAGE_PERCENT]) * 100);
                newValue = upgr.ToString();
            }
        }
        else if (talent == TalentTypes.AND_GROG_FOR_ALL)
        {
            IsPercentageNewValue = true;

            if (level > 0)
            {
                int old = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_BREWMASTER_BOB, level - 1)[SkillModifierType.RANGE_HEAL_PERCENT] * 100);
                oldValue = old.ToString();
            }

            if (level < 5)
            {
                int upgr = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_BREWMASTER_BOB, level)[SkillModifierType.RANGE_HEAL_PERCENT] * 100);
                newValue = upgr.ToString();
            }
        }
        else if (talent == TalentTypes.TACTICIAN)
        {
            IsPercentageNewValue = true;

            if (level > 0)
            {
                int old = Mathf.RoundToInt((1f - LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_BREWMASTER_BOB, level - 1)[SkillModifierType.RECEIVED_DAMAGE_PERCENT]) * 100);
                oldValue = old.ToString();
            }

            if (level < 5)
            {
                int upgr = Mathf.RoundToInt((1f - LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_BREWMASTER_BOB, level)[SkillModifierType.RECEIVED_DAMAGE_PERCENT]) * 100);
                newValue = upgr.ToString();
            }
        }
        else if (talent == TalentTypes.ZOMBIE_POWDER)
        {
            // ZOMBIE_POWDER fills a {V} duration and three percent pairs: a damage gain for {Y}, a
            // speed gain for {Z} and a scaled damage-reduce value for {W}.
            int mainVal = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_MADAME_JUJU, level - 1)[SkillModifierType.SPECIAL_DURATION_VALUE]);
            mainValue = mainVal.ToString();

            IsPercentageNewValue = true;
            IsPercentageNewValue2 = true;
            IsPercentageNewValue3 = true;

            if (level > 0)
            {
                int old = Mathf.RoundToInt((LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_MADAME_JUJU, level - 1)[SkillModifierType.BASEDAMAGE_PERCENT] - 1) * 100);
                oldValue = old.ToString();

                int old2 = Mathf.RoundToInt((LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_MADAME_JUJU, level - 1)[SkillModifierType.SPEED_PERCENT] - 1) * 100);
                oldValue2 = old2.ToString();

                int old3 = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_MADAME_JUJU, level - 1)[SkillModifierType.RECEIVED_DAMAGE_REDUCE_VALUE] * 100);
                oldValue3 = old3.ToString();
            }

            if (level < 5)
            {
                int upgr = Mathf.RoundToInt((LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_MADAME_JUJU, level)[SkillModifierType.BASEDAMAGE_PERCENT] - 1) * 100);
                newValue = upgr.ToString();

                int upgr2 = Mathf.RoundToInt((LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_MADAME_JUJU, level)[SkillModifierType.SPEED_PERCENT] - 1) * 100);
                newValue2 = upgr2.ToString();

                // The third next-level value is multiplied by 100, as is the matching
                // current-level value, so both are shown as percents.
                int upgr3 = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_MADAME_JUJU, level)[SkillModifierType.RECEIVED_DAMAGE_REDUCE_VALUE] * 100);
                newValue3 = upgr3.ToString();
            }
        }
        else if (talent == TalentTypes.CURSED_SOIL)
        {
            int mainVal = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_MADAME_JUJU, level - 1)[SkillModifierType.SPECIAL_DURATION_VALUE]);
            mainValue = mainVal.ToString();


            if (level > 0)
            {
                int old = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_MADAME_JUJU, level - 1)[SkillModifierType.SPECIAL_DAMAGE_VALUE]);
                oldValue = old.ToString();
            }

            if (level < 5)
            {
                int upgr = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_MADAME_JUJU, level)[SkillModifierType.SPECIAL_DAMAGE_VALUE]);
                newValue = upgr.ToString();
            }
        }
        else if (talent == TalentTypes.FEAST_OF_SOULS)
        {
            if (level > 0)
            {
                // FEAST_OF_SOULS keeps one decimal instead of rounding, so 2.5 shows as "2.5".
                float old = LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_MADAME_JUJU, level - 1)[SkillModifierType.SPECIAL_COOLDOWN_REDUCE_VALUE];
                oldValue = old.ToString("0.0");
            }

            if (level < 5)
            {
                newValue = LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_MADAME_JUJU, level)[SkillModifierType.SPECIAL_COOLDOWN_REDUCE_VALUE].ToString("0.0");
            }
        }
        else if (talent == TalentTypes.FEAST_OF_VITALITY)
        {
            IsPercentageNewValue = true;

            if (level > 0)
            {
                int old = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_MADAME_JUJU, level - 1)[SkillModifierType.RANGE_HEAL_PERCENT] * 100);
                oldValue = old.ToString();
            }

            if (level < 5)
            {
                int upgr = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_MADAME_JUJU, level)[SkillModifierType.RANGE_HEAL_PERCENT] * 100);
                newValue = upgr.ToString();
            }
        }
        else if (talent == TalentTypes.FRUIT_BASKET)
        {
            // FRUIT_BASKET shows its {V} as a percent, while the current and next amounts are
            // plain counts.
            IsPercentageMainValue = true;

            int mainVal = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_MAXWELL, level - 1)[SkillModifierType.SPECIAL_DAMAGE_PERCENT] * 100);
            mainValue = mainVal.ToString();

            if (level > 0)
            {
                int old = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_MAXWELL, level - 1)[SkillModifierType.AMOUNT_VALUE]);
                oldValue = old.ToString();
            }

            if (level < 5)
            {
                int upgr = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_MAXWELL, level)[SkillModifierType.AMOUNT_VALUE]);
                newValue = upgr.ToString();
            }
        }
        else if (talent == TalentTypes.IRONBEARD)
        {
            // IRONBEARD fills {Y} with base damage and {Z} with hitpoints, both without a percent
            // because their flags stay false.
            int mainVal = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_MAXWELL, level - 1)[SkillModifierType.SPECIAL_DURATION_VALUE]);
            mainValue = mainVal.ToString();


            if (level > 0)
            {
                int old = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_MAXWELL, level - 1)[SkillModifierType.BASEDAMAGE_VALUE]);
                oldValue = old.ToString();

                int old2 = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_MAXWELL, level - 1)[SkillModifierType.HITPOINTS_VALUE]);
                oldValue2 = old2.ToString();
            }

            if (level < 5)
            {
                int upgr = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_MAXWELL, level)[SkillModifierType.BASEDAMAGE_VALUE]);
                newValue = upgr.ToString();

                int upgr2 = Mathf.RoundToInt(LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_MAXWELL, level)[SkillModifierType.HITPOINTS_VALUE]);
                newValue2 = upgr2.ToString();
            }
        }
        else if (talent == TalentTypes.GUNPOWDER)
        {
            IsPercentageNewValue = true;

            if (level > 0)
            {
                int old = Mathf.RoundToInt((LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_MAXWELL, level - 1)[SkillModifierType.BASEDAMAGE_PERCENT] - 1) * 100);
                oldValue = old.ToString();
            }

            if (level < 5)
            {
                int upgr = Mathf.RoundToInt((LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_MAXWELL, level)[SkillModifierType.BASEDAMAGE_PERCENT] - 1) * 100);
                newValue = upgr.ToString();
            }
        }
        else if (talent == TalentTypes.BOMBSUIT)
        {
            IsPercentageNewValue = true;

            if (level > 0)
            {
                int old = Mathf.RoundToInt((LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_MAXWELL, level - 1)[SkillModifierType.HITPOINTS_PERCENT] - 1) * 100);
                oldValue = old.ToString();
            }

            if (level < 5)
            {
                int upgr = Mathf.RoundToInt((LeaderManager.Instance.GetTalentByLevel(talent, UnitTypes.LEADER_MAXWELL, level)[SkillModifierType.HITPOINTS_PERCENT] - 1) * 100);
                newValue = upgr.ToString();
            }
        }

        StringBuilder builder = new StringBuilder();

        // The base description is added only if the language table has it; the level sections
        // below are appended either way.
        if (Language.HasKey(key + "_DESC", "Text"))
        {
            builder.Append(Language.Get(key + "_DESC", "Text"));
            if (!string.IsNullOrEmpty(mainValue))
            {
                // {V} is replaced across the whole text so far, which at this point is only the
                // base description.
                builder.Replace("{V}", color + mainValue + (!IsPercentageMainValue ? "[-]" : "%[-]"));
            }
        }

        if (!string.IsNullOrEmpty(oldValue))
        {
            // index marks where this section starts. The range-limited replaces below touch only
            // the new text, so placeholders with the same names in earlier text keep their values.
            int index = builder.Length;
            builder.AppendLine().AppendLine();
            builder.Append(Language.Get(key + "_CURRENT_DESC", "Text"));
            // {X} in the current section is the level itself; the next section below uses level +
            // 1.
            builder.Replace("{X}", level.ToString(), index, builder.Length - index);
            builder.Replace("{Y}", color + oldValue + (!IsPercentageNewValue ? "[-]" : "%[-]"), index, builder.Length - index);

            // {Z} and {W} are replaced only when their values exist; otherwise the placeholders
            // stay in the text as written.
            if (!string.IsNullOrEmpty(oldValue2))
            {
                builder.Replace("{Z}", color + oldValue2 + (!IsPercentageNewValue2 ? "[-]" : "%[-]"), index, builder.Length - index);
            }

            if (!string.IsNullOrEmpty(oldValue3))
            {
                builder.Replace("{W}", color + oldValue3 + (!IsPercentageNewValue3 ? "[-]" : "%[-]"), index, builder.Length - index);
            }
        }

        if (!string.IsNullOrEmpty(newValue))
        {
            int index = builder.Length;
            builder.AppendLine().AppendLine();
            builder.Append(Language.Get(key + "_NEXT_DESC", "Text"));
            // Example: at level 2 the current section shows 2 with the values from entry 1, and
            // this section shows 3 with the values from entry 2.
            builder.Replace("{X}", (level + 1).ToString(), index, builder.Length - index);
            builder.Replace("{Y}", color + newValue + (!IsPercentageNewValue ? "[-]" : "%[-]"), index, builder.Length - index);

            if (!string.IsNullOrEmpty(newValue2))
            {
                builder.Replace("{Z}", color + newValue2 + (!IsPercentageNewValue2 ? "[-]" : "%[-]"), index, builder.Length - index);
            }

            if (!string.IsNullOrEmpty(newValue3))
            {
                builder.Replace("{W}", color + newValue3 + (!IsPercentageNewValue3 ? "[-]" : "%[-]"), index, builder.Length - index);
            }
        }

        // The finished text goes back through the out parameter, and SetTextForTalent passes it to
        // SetText.
        description = builder.ToString();
    }

}
