using UnityEngine;
public class LeaderTooltipButton : MonoBehaviour 
{
  private Transform mTrans;
  private GameObject mObj;

  public TalentTypes talent;

  /// <summary>
  /// Default tooltip offset of 500 units to the left of the button.
  /// </summary>
  public Vector2 offset = new Vector2(-500, 0);

  internal LeaderTalents lounge;
  internal LeaderShopLeaderTab leaderShop;

  /// <summary>
  /// Static, so one tooltip window is shared by every talent button in both lounges.
  /// </summary>
  private static GameObject tooltipWin;
  private static SimpleTooltip tooltip;
  private bool hide;

  /// <summary>
  /// Needed to reference transform in UIRect.
  /// </summary>
  public Transform cachedTransform
  {
    get
    {
      if (!mTrans)
      {
        mTrans = transform;
      }

      return mTrans;
    }
  }

  /// <summary>
  /// Needed to reference game object in UIPulseScale.
  /// </summary>
  public GameObject cachedGameObject
  {
    get
    {
      if (!mObj)
      {
        mObj = gameObject;
      }

      return mObj;
    }
  }

  /// <summary>
  /// Handles pressed events for button.
  /// shows or hides tootip
  /// </summary>
  /// <param name="go">reference to game object</param>
  /// <param name="press">state of button</param>
  public void HandleEvent(GameObject go, bool press)
  {
    // A release, or a press while hide is set, hides the tooltip and clears the flag, so hide
    // suppresses only one press.
    if (press && !hide)
    {
      ShowTooltip();
    }
    else
    {
      HideTooltip();
      hide = false;
    }
  }

  /// <summary>
  /// Sets talent text for tooltip
  /// Creates Tooltip if it doesnt exist already, else sets it active
  /// </summary>
  public void ShowTooltip()
  {
    // first time we need to init the game object
    if (tooltip == null)
    {
      tooltipWin = Instantiate(Resources.Load("GUI/Panels/TooltipBig")) as GameObject;
      tooltip = tooltipWin.GetComponent<SimpleTooltip>();
    }

    // set parent
    tooltipWin.transform.parent = this.cachedTransform;
    tooltipWin.transform.localScale = Vector3.one;

    tooltipWin.transform.localPosition = Vector3.zero;

    // The level takes pending points into account through the lounge; lounge is null for shop
    // buttons.
    int level = LeaderManager.Instance.GetLeaderTalentLevel(talent, lounge);

    tooltip.SetTextForTalent(talent, level);
    tooltip.SetOffset(offset);
    NGUITools.SetActive(tooltipWin, true);
  }

  /// <summary>
  /// Deativates Tooltip gameobject
  /// </summary>
  public void HideTooltip()
  {
    if (!hide)
    {
      // Recovers the component if the static reference was lost while the window still exists.
      if (!tooltip && tooltipWin)
      {
        tooltip = tooltipWin.GetComponent<SimpleTooltip>();
      }
      if (tooltip)
      {
        tooltip.Deactivate();
      }
    }
  }

  /// <summary>
  /// Gets range value or if not returns an empty string
  /// </summary>
  /// <returns>range as string</returns>
  private string GetRange()
  {
    switch (talent)
    {
      case TalentTypes.STUN:
        // Ranges are read from a fixed leader per talent, not from the current leader.
        return "Range: " + LeaderManager.Instance.GetTalent(talent, UnitTypes.LEADER_CAPTAIN_JACK_BARREL)[SkillModifierType.SPECIAL_RANGE_VALUE];
      case TalentTypes.GROGSHOT:
        return "Range: " + LeaderManager.Instance.GetTalent(talent, UnitTypes.LEADER_BREWMASTER_BOB)[SkillModifierType.SPECIAL_RANGE_VALUE];
      case TalentTypes.SHIELD_OTHERS:
        return "Range: " + LeaderManager.Instance.GetTalent(talent, UnitTypes.LEADER_BREWMASTER_BOB)[SkillModifierType.SPECIAL_RANGE_VALUE];
      case TalentTypes.AND_GROG_FOR_ALL:
        return "Range: " + LeaderManager.Instance.GetTalent(talent, UnitTypes.LEADER_BREWMASTER_BOB)[SkillModifierType.SPECIAL_RANGE_VALUE];
      case TalentTypes.CURSED_SOIL:
        return "Range: " + LeaderManager.Instance.GetTalent(talent, UnitTypes.LEADER_MADAME_JUJU)[SkillModifierType.SPECIAL_RANGE_VALUE];
      case TalentTypes.ZOMBIE_POWDER:
        return "Range: " + LeaderManager.Instance.GetTalent(talent, UnitTypes.LEADER_MADAME_JUJU)[SkillModifierType.SPECIAL_RANGE_VALUE];
      case TalentTypes.FRUIT_BASKET:
        return "Range: " + LeaderManager.Instance.GetTalent(talent, UnitTypes.LEADER_MAXWELL)[SkillModifierType.SPECIAL_RANGE_VALUE];
      default:
        return "";
    }
  }
}
