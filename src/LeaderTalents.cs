using UnityEngine;
/// <summary>
/// Controls the modal window in the Leader Lounge.
/// </summary>
public class LeaderTalents : LeaderStatsBase
{
  // text element which displays the remaining over all talent points
  public UILabel talentPointsLeftText;
  // text element which displays the amount of remaining talent points
  public UILabel talentPointsLeftNumber;
  // text element which displays the price for an resetting
  public UILabel resetPriceText;
  // control to reset talent points
  public GameObject resetPointsButton;
  // element which contains the reset button, going to be hidden on increasing talent points
  public GameObject resetPointsElement;
  // control to apply an increase to talent points
  public GameObject applyButton;
  // control to cancel a talent increase
  public GameObject cancelButton;
  // text element for the apply button
  public UILabel applyLabel;
  // text element for the cancel button
  public UILabel cancelLabel;
  // text element for the reset button
  public UILabel resetLabel;
  // text element for the leader button
  public UILabel leaderLabel;

  private bool ObjectRelationsInitialized;

  private LeaderStatsIndicator statsIND;

  // these properties are used to adapt entire Leader Station lounge state in the case when the Leader Talents UI is in the sight (for example - lock user input)
  private UITabGroup myUITabGroup;
  private UITab shopUITab;
  private UITab talentUITab;
  
  /// <summary>
  /// Reference to the xp bar.
  /// This bar gets updated with current xp.
  /// </summary>
  public XPBar xpBar;
  // total amount of used skill points
  private int usedPoints;
  // game object for playing a skill up particle effect
  private GameObject skillEffectObject;

  /// <summary>
  /// Talent Buttons need to match the index in the TalentGroup.
  /// 0.Health, 1.Dmg, 2.Speed, 3.Active1, 4.Active2, 5.Passive1, 6.Passive2
  /// </summary>
  public SelectLeaderTalent[] talentButtons = new SelectLeaderTalent[7];
  private LeaderTooltipButton[] tooltipButtons = new LeaderTooltipButton[7];

  // UI labels on the buttons for names
  public UILabel[] talentButtonNames = new UILabel[7];
  // UI labels on the buttons for amount
  public UILabel[] talentButtonPoints = new UILabel[7];
  // UI sprites on the buttons for selected option
  public UISprite[] talentButtonSprites = new UISprite[7];
  // UI button for each skill option
  public UIButton[] talentButtonComponents = new UIButton[7];
  // UI sprites which contains the radial progress.
  public UISprite[] radialProgress = new UISprite[7];
  // play particle effects on each talent up.
  private UnityEngine.ParticleSystem[] skillEffects;  
  
  /// <summary>
  /// Enum giving names for each skill type with index
  /// </summary>
  public enum LeaderTalentGroup
  {
    HEALTH = 0,
    DAMAGE = 1,
    SPEED = 2,
    ACTIVE1 = 3,
    ACTIVE2 = 4,
    PASSIVE1 = 5,
    PASSIVE2 = 6
  };

  void Start()
  {
    if (GUIManager.Instance.GetCurrentInGameWindow() != null)
    {
      myUITabGroup = GUIManager.Instance.GetCurrentInGameWindow().GetComponentInChildren<UITabGroup>();
      if (myUITabGroup != null)
      {
        // The lounge's window shows its info, then the leader shop, then the talents.
        Transform shop = myUITabGroup.cachedTransform.FindChild("Tab2");
        if (shop != null)
          shopUITab = shop.GetComponent<UITab>();
        Transform skill = myUITabGroup.cachedTransform.FindChild("Tab3");
        if (skill != null)
          talentUITab = skill.GetComponent<UITab>();
      }
    }

    // With no leader yet the shop tab is forced and the talent tab hidden; this dereferences
    // myUITabGroup, which the block above leaves null when no in-game window or tab group exists.
    if (LeaderManager.Instance.Leader == UnitTypes.NONE)
    {
      myUITabGroup.Select(shopUITab);
      myUITabGroup.Hide(talentUITab);
    }
  }

  /// <summary>
  /// Unhooks the handlers InitGameObjectRelations added, so the listeners do not keep calling into
  /// a destroyed lounge.
  /// </summary>
  void OnDestroy()
  {
    if (resetPointsButton)
    {
      UIEventListener.Get(resetPointsButton).onClick -= ResetPoints;
    }

    if (applyButton)
    {
      UIEventListener.Get(applyButton).onClick -= ApplySkills;
    }

    foreach (var but in talentButtonComponents)
    {
      if (but)
      {
        // Removes the same tooltip delegate that was added through talentButtons; each component
        // must carry a LeaderTooltipButton or this throws.
        UIEventListener.Get(but.gameObject).onPress -= but.GetComponent<LeaderTooltipButton>().HandleEvent;
      }
    }
    

    // The image generator is destroyed along with the lounge, even when it was found in the scene
    // rather than created here.
    if (leaderImage)
    {
      Destroy(leaderImage.gameObject);
    }

    if (skillEffectObject)
    {
      Destroy(skillEffectObject);
      skillEffectObject = null;
      skillEffects = null;
    }
  }

  /// <summary>
  /// Initialize objects and event handlers.
  /// </summary>
  private void InitGameObjectRelations()
  {
    // OnEnable calls Init every time the window opens; this guard keeps handlers from being added
    // twice, which would fire ApplySkills or ResetPoints twice per click.
    if (ObjectRelationsInitialized)
    {
      return;
    }
    ObjectRelationsInitialized = true;

    var anchor = null as Transform;

    if (resetPointsButton)
    {
      UIEventListener.Get(resetPointsButton).onClick += ResetPoints;
    }

    if (applyButton)
    {
      UIEventListener.Get(applyButton).onClick += ApplySkills;
    }

    foreach (var but in talentButtons)
    {
      UIEventListener.Get(but.gameObject).onPress += but.GetComponent<LeaderTooltipButton>().HandleEvent;
    }
    

    // The placeholder anchor is destroyed once the stats bar takes its place, so this lookup only
    // succeeds on the first run.
    anchor = cachedTransform.FindChild("Stats_InsertHere");
    var gObj = Resources.Load("GUI/Bars/LeaderStats");
    if (gObj && anchor)
    {
      var obj = Instantiate(gObj, anchor.transform.position, Quaternion.identity) as GameObject;
      statsIND = obj.GetComponent<LeaderStatsIndicator>();
      statsIND.talents = this;
      obj.transform.parent = anchor.parent;
      obj.transform.localScale = Vector3.one;
      Destroy(anchor.gameObject);
    }       

    // Upper-casing runs once, so repeated enables do not touch already converted labels.
    applyLabel.text = applyLabel.text.ToUpper();
    cancelLabel.text = cancelLabel.text.ToUpper();
    resetLabel.text = resetLabel.text.ToUpper();

    if (talentPointsLeftText != null)
    {
      talentPointsLeftText.text = Language.Get("UI_LEADER_SKILL_LEADER_POINTS");
    }
  }

  /// <summary>
  /// Initializes our textures on screen.
  /// If there is no leader yet, stock image is presented.
  /// </summary>
  private void Init()
  {    
    InitGameObjectRelations();

    // Snapshot of the committed points in TalentGroup order; additionalValues holds pending,
    // unapplied increments for the same seven slots.
    this.originalValues = new int[]
      {
        LeaderManager.Instance.Leader_Points_Hitpoints,
        LeaderManager.Instance.Leader_Points_Damage,
        LeaderManager.Instance.Leader_Points_Movement,
        LeaderManager.Instance.Leader_Points_Active1,
        LeaderManager.Instance.Leader_Points_Active2,
        LeaderManager.Instance.Leader_Points_Passive1,
        LeaderManager.Instance.Leader_Points_Passive2
      };
    this.additionalValues = new int[7];

    // Init the image generator
    leaderImage = FindObjectOfType<GameObjectImageGenerator>();

    if (leaderImage)
    {
      leaderImage.BackgroundColor = new Color(74f / 255f, 77f / 255f, 74f / 255f, 0);

      //Add the leader to the image that is being displayed in the landscape leaderstation
      if (LeaderManager.Instance.Leader != UnitTypes.NONE)
        leaderImage.SetLeaderLoungeUnit(LeaderManager.Instance.Leader);
      else
        leaderImage.SetLeaderLoungeUnit(UnitTypes.LEADER_WALKER_LE_PLANC);
    }
    else  // this should never happen...
    {
      // Fallback generator is spawned far off-screen at 10000 on each axis so its render camera
      // does not show up in the visible scene.
      Object imageObject = Resources.Load("GUI/GameObjectImage");

      if (imageObject)
      {
        GameObject imageGameObject = (GameObject)Instantiate(imageObject, new Vector3(10000, 10000, 10000), Quaternion.identity);
        leaderImage = imageGameObject.GetComponent<GameObjectImageGenerator>();

        if (leaderImage)
        {
          leaderImage.BackgroundColor = new Color(74f / 255f, 77f / 255f, 74f / 255f, 0);

          if (LeaderManager.Instance.Leader != UnitTypes.NONE)
            leaderImage.SetLeaderLoungeUnit(LeaderManager.Instance.Leader);
          else
            leaderImage.SetLeaderLoungeUnit(UnitTypes.LEADER_WALKER_LE_PLANC);
        }
      }
      else
      {
        Debug.LogError("Missing GameObjectImage generator texture!");
      }
    }

    if (leaderImage)
    {
      if (Leader3DImage == null)
      {
        var L3DImage = transform.FindChild("Leader3DImage");
        Leader3DImage = L3DImage != null ? L3DImage.GetComponent<EnableBuildingCamera>() : null;
      }

      if (Leader3DImage)
      {
        Leader3DImage.buildingCamera = leaderImage.rtsCamera;
      }
    }
    // Called even without a leader, in which case the bar refreshes with UnitTypes.NONE.
    xpBar.Refresh(LeaderManager.Instance.Leader);
    InitTalentButtons();
  }

  /// <summary>
  /// Load leader data and display on Leader Buttons
  /// </summary>
  void OnEnable()
  {
    // We need to update our leaders talent each time we enter the window
    Debug.Log("Initializing Talent");
    Init();
    Refresh();
  }  

  /// <summary>
  /// Initializes the Talent Buttons.
  /// Sets Sprite with correct name.
  /// Sets text on Tooltip
  /// </summary>
  private void InitTalentButtons()
  {    
    // Talent buttons need to be in order:
    // HEALTH,
    // DAMAGE,
    // SPEED,
    // ACTIVE1,
    // ACTIVE2,
    // PASSIVE1,
    // PASSIVE2

    int refStatsLength = 3;

    // Indices 0 to 6 are addressed directly below, so fewer than seven buttons would throw; in
    // that case setup stops with a warning.
    if (talentButtons.Length < 7)
    {
      Debug.LogWarning("Talent button amount incorrect");
      return;
    }

    talentButtons[(int)LeaderTalentGroup.HEALTH].talent = TalentTypes.HEALTH;
    talentButtons[(int)LeaderTalentGroup.DAMAGE].talent = TalentTypes.DAMAGE;
    talentButtons[(int)LeaderTalentGroup.SPEED].talent = TalentTypes.SPEED;
    // Slots 3 to 6 take the leader's own skills, so their talent type changes per leader while
    // slots 0 to 2 are fixed.
    talentButtons[refStatsLength].talent = LeaderManager.Instance.Active_Talent_1;
    talentButtons[refStatsLength + 1].talent = LeaderManager.Instance.Active_Talent_2;
    talentButtons[refStatsLength + 2].talent = LeaderManager.Instance.Passive_Talent_1;
    talentButtons[refStatsLength + 3].talent = LeaderManager.Instance.Passive_Talent_2;

    for (int i = 0; i < talentButtons.Length; i++)
    {
      tooltipButtons[i] = talentButtons[i].GetComponent<LeaderTooltipButton>();
      tooltipButtons[i].talent = talentButtons[i].talent; 
      tooltipButtons[i].lounge = this;
    }

    SetLeaderImage(LeaderManager.Instance.Leader);
      
    // The loop covers only slots 3 to 6, because the fixed stats keep static icons and names; j is
    // advanced but never read.
    int j = 0;
    while (refStatsLength < talentButtons.Length)
    {
      if (refStatsLength > 2 && talentButtonSprites[refStatsLength] != null)
      {
        talentButtonSprites[refStatsLength].spriteName = this.GetTalentIconName(talentButtons[refStatsLength].talent);
      }

      if (talentButtonNames[refStatsLength] != null)
      {
        talentButtonNames[refStatsLength].text = Language.Get("LEADER_SKILL_NAME_" + talentButtons[refStatsLength].talent.ToString().ToUpper());
      }

      if (talentButtonPoints[refStatsLength] != null)
      {
        talentButtonPoints[refStatsLength].text = originalValues[refStatsLength].ToString();
      }

      refStatsLength++;
      j++;
      j = j < 4 ? j : 0;
    }
  }

  /// <summary>
  /// Updates the text and sprite informations
  /// </summary>
  private void Refresh()
  {
    leaderLabel.text = Language.Get(LeaderManager.Instance.Leader.ToString());

    if (talentPointsLeftNumber)
    {
      // usedPoints counts only pending points, not committed ones; SkillSelected and ApplySkills
      // rely on it being recomputed here.
      usedPoints = 0;
      for (int i = 0; i < additionalValues.Length; i++)
      {
        usedPoints += additionalValues[i];
      }
      // Points left = earned minus already spent minus pending, for example 12 - 7 - 2 = 3.
      talentPointsLeftNumber.text = (LeaderManager.Instance.Leader_Skillpoints - LeaderManager.Instance.GetLeaderUsedSkillpoints() - usedPoints).ToString();
    }

    if (resetPriceText)
    {
      resetPriceText.text = LeaderManager.Instance.GetLeaderResetPrice.ToString();
    }

    bool applyMode = false;
    // Stats cap at 10 and skills at 5, matching the caps enforced in SkillSelected.
    var maxTalentPoints = 10;

    for (int i = 0; i < additionalValues.Length; i++)
    {
      if (additionalValues[i] > 0)
      {
        applyMode = true;
      }
    }

    // Apply and Cancel show only while something is pending; Reset is hidden at the same time so a
    // reset cannot wipe pending picks.
    NGUITools.SetActive(applyButton, applyMode);
    NGUITools.SetActive(cancelButton, applyMode);
    NGUITools.SetActive(resetPointsElement, !applyMode);

    for (int i = 0; i < talentButtons.Length; i++)
    {                                                                                
      if (talentButtonPoints[i] != null)
      {
        maxTalentPoints = i < 3 ? 10 : 5;
        talentButtonPoints[i].text = (originalValues[i] + additionalValues[i]).ToString() + "/" + maxTalentPoints;
        if (radialProgress[i] != null)
          radialProgress[i].fillAmount = Mathf.Min((float)GetUsedTalentPoints(i) / (float)maxTalentPoints, 1);
      }
    }

    if (statsIND != null)
    {
      statsIND.Refresh();
    }

    // Setting Health, Speed & Damage permanently to unlocked.
    if (talentButtonComponents[0] != null && talentButtonComponents[1] != null && talentButtonComponents[2] != null && talentButtonSprites[0] != null && talentButtonSprites[1] != null && talentButtonSprites[2])
    {
      // The three base stats unlock after 2 points in total, counting committed plus pending.
      if (LeaderManager.Instance.GetLeaderUsedSkillpoints() + usedPoints >= 2)
      {
        SetTalentAppearance(0, true);
        SetTalentAppearance(1, true);
        SetTalentAppearance(2, true);
      }
      else
      {
        SetTalentAppearance(0, false);
        SetTalentAppearance(1, false);
        SetTalentAppearance(2, false);
      }
    }

    if (talentButtonComponents[3] != null && talentButtonComponents[4] != null && talentButtonSprites[3] != null && talentButtonSprites[4] != null)
    {
      // Active 1 always unlocked
      SetTalentAppearance(3, true);
      // Active 2 unlocks at 5 total points, or stays lit once it holds any point even after other
      // counts change.
      if (GetUsedTalentPoints(4) > 0)
      {
          SetTalentAppearance(4, true);
      }
      else
      {
          if (LeaderManager.Instance.GetLeaderUsedSkillpoints() + usedPoints >= 5)
          {
              SetTalentAppearance(4, true);
          }
          else
          {
              SetTalentAppearance(4, false);
          }
      }
    }
    else
    {
      Debug.LogWarning("talentButtonComponents has null value");
    }

    if (talentButtonComponents[5] != null && talentButtonComponents[6] != null)
    {
      // The passives are exclusive: once either one has points, only the one holding points stays
      // enabled. Both open at 10 total points.
      if (GetUsedTalentPoints(5) > 0 || GetUsedTalentPoints(6) > 0)
      {
        // The decision tests Passive1 alone, so Passive1 wins if both ever hold points.
        if (originalValues[5] + additionalValues[5] != 0)
        {
          SetTalentAppearance(5, true);
          SetTalentAppearance(6, false);
        }
        else
        {
          SetTalentAppearance(5, false);
          SetTalentAppearance(6, true);
        }
      }
      else
      {
        if (LeaderManager.Instance.GetLeaderUsedSkillpoints() + usedPoints >= 10)
        {
          SetTalentAppearance(5, true);
          SetTalentAppearance(6, true);
        }
        else
        {
          SetTalentAppearance(5, false);
          SetTalentAppearance(6, false);
        }
      }
    }
  }

  /// <summary>
  /// Helper for buttons.
  /// Sets the used values as they are meant to be.
  /// </summary>
  /// <param name="index">reference to index element which is going to be modifyed.</param>
  /// <param name="state">true for used state</param>
  private void SetTalentAppearance(int index, bool state)
  {
    if (talentButtonPoints[index] != null)
    {
      // Disabled state uses half-transparent black text and removes the outline.
      talentButtonPoints[index].color = state ? Color.white : (Color)new Vector4(0f, 0f, 0f, 0.5f);
      talentButtonPoints[index].effectStyle = state ? UILabel.Effect.Outline8 : UILabel.Effect.None;
    }

    if (talentButtonNames[index] != null)
    {      
      talentButtonNames[index].color = state ? Color.white : (Color)new Vector4(0f, 0f, 0f, 0.5f);
      talentButtonNames[index].effectStyle = state ? UILabel.Effect.Outline8 : UILabel.Effect.None;
    }

    if (radialProgress[index] != null)
    {
      radialProgress[index].color = state ? Color.green : (Color)new Vector4(0f, 0f, 0f, 0.5f);
    }

    if (talentButtons[index] != null)
    {
      // The button flag is what actually blocks selection; the rest is only visual.
      talentButtons[index].disabled = !state;
    }

    if (radialProgress[index] != null)
    {
      NGUITools.SetActive(radialProgress[index].gameObject, state);
    }

    if (talentButtonSprites[index])
    {
      talentButtonSprites[index].color = !state ? (Color)new Vector4(0.5f, 0.5f, 0.5f, 0.5f) : Color.white;
    }
  }

  /// <summary>
  /// Callback when the reset button is pressed.
  /// Resets all talent points in exchange for skulls.
  /// </summary>
  /// <param name="go">reference to button object gets even handled</param>
  private void ResetPoints(GameObject go)
  {
    // A reset needs more than one used point, because a reset leader still holds the free point in
    // Active 1.
    if (LeaderManager.Instance.GetLeaderUsedSkillpoints() <= 1)
      return;

    Debug.Log("Resetting Leader talent values");

    int skulls = LeaderManager.Instance.GetLeaderResetPrice;
    if (GameManager.Instance.Skulls < skulls)
    {
      GUIManager.Instance.ShowNotEnoughSkullsDialog(skulls - GameManager.Instance.Skulls);
      return;
    }
    else
    {
      // Analytics events are sent before skulls are deducted, and both use the same price.
      GameManager.Instance.LeaderResets++;
      PirateEventCreator.SkullSpecific(PirateEventCreator.SkullUseTarget.LeaderTalentReset, skulls, false, LeaderManager.Instance.Leader.ToString());
      PirateEventCreator.CurrencyUse(InGameCurrency.SKULLS, skulls, "Reset leader points for " + LeaderManager.Instance.Leader.ToString());
      GameManager.Instance.Skulls -= skulls;

      LeaderManager.Instance.Leader_Points_Hitpoints = 0;
      LeaderManager.Instance.Leader_Points_Damage = 0;
      LeaderManager.Instance.Leader_Points_Movement = 0;
      // Active 1 is reset to 1 rather than 0, matching its always-unlocked state in Refresh.
      LeaderManager.Instance.Leader_Points_Active1 = 1;
      LeaderManager.Instance.Leader_Points_Active2 = 0;
      LeaderManager.Instance.Leader_Points_Passive1 = 0;
      LeaderManager.Instance.Leader_Points_Passive2 = 0;
      // Reapplies the current level after clearing points, presumably to rebuild the derived
      // leader stats.
      LeaderManager.Instance.LeaderLevelUp(LeaderManager.Instance.Leader_XPLevel);
      // Both snapshots are rebuilt from the manager so pending values cannot survive a reset.
      this.originalValues = new int[]
      {
        LeaderManager.Instance.Leader_Points_Hitpoints,
        LeaderManager.Instance.Leader_Points_Damage,
        LeaderManager.Instance.Leader_Points_Movement,
        LeaderManager.Instance.Leader_Points_Active1, 
        LeaderManager.Instance.Leader_Points_Active2,
        LeaderManager.Instance.Leader_Points_Passive1, 
        LeaderManager.Instance.Leader_Points_Passive2
      };
      this.additionalValues = new int[7];

      LeaderManager.Instance.SaveLeaderData();
    }

    SetLeaderImage(LeaderManager.Instance.Leader);
    Refresh();
  }

  /// <summary>
  /// Callback for button click for a certain element.
  /// This gets evented in OnButtonPressed and the overhanded parameters are overtaken here.
  /// </summary>
  /// <param name="talentClicked">reference which skill type is addressed</param>
  /// <param name="skill">related skill type</param>
  internal void SkillSelected(LeaderTalentGroup talentClicked, TalentTypes skill)
  {
    // Strictly greater, so a click with no free point left is ignored.
    if (LeaderManager.Instance.Leader_Skillpoints > usedPoints + LeaderManager.Instance.GetLeaderUsedSkillpoints())
    {
      int maxTalentPoints = 5;

      if (talentClicked == LeaderTalentGroup.DAMAGE || talentClicked == LeaderTalentGroup.HEALTH || talentClicked == LeaderTalentGroup.SPEED)
        maxTalentPoints = 10;

      // The cap counts committed points for this slot plus pending ones, so a stat at 9 of 10
      // accepts one more.
      if (additionalValues[(int)talentClicked] + LeaderManager.Instance.GetLeaderUsedSkillpoints(talentClicked) < maxTalentPoints)
        additionalValues[(int)talentClicked]++;
      else
        return;
    }
    else
    {
      return;
    }

    Refresh();
  }

  /// <summary>
  /// Retrieves used talent points for a certain talent
  /// </summary>
  /// <param name="index">index of the talent to retrieve talent points for</param>
  /// <returns>value of talent points</returns>
  private int GetUsedTalentPoints(int index)
  {
    if (index < additionalValues.Length)
    {
      return (originalValues[index] + additionalValues[index]);
    }
    
    Debug.LogWarning("Index is OUTSIDE RANGE");
    return 0;
  }

  /// <summary>
  /// Sets added talent levels to current
  /// Play an talent up effect on screen.
  /// </summary>
  /// <param name="go">reference to sending object</param>
  internal void ApplySkills(GameObject go)
  {
    // Nothing pending means no save, effect or sound.
    if (usedPoints == 0)
      return;

    // The order of these additions must match LeaderTalentGroup indices.
    LeaderManager.Instance.Leader_Points_Hitpoints += additionalValues[(int)LeaderTalentGroup.HEALTH];
    LeaderManager.Instance.Leader_Points_Damage += additionalValues[(int)LeaderTalentGroup.DAMAGE];
    LeaderManager.Instance.Leader_Points_Movement += additionalValues[(int)LeaderTalentGroup.SPEED];
    LeaderManager.Instance.Leader_Points_Active1 += additionalValues[(int)LeaderTalentGroup.ACTIVE1];
    LeaderManager.Instance.Leader_Points_Active2 += additionalValues[(int)LeaderTalentGroup.ACTIVE2];
    LeaderManager.Instance.Leader_Points_Passive1 += additionalValues[(int)LeaderTalentGroup.PASSIVE1];
    LeaderManager.Instance.Leader_Points_Passive2 += additionalValues[(int)LeaderTalentGroup.PASSIVE2];

    // Pending points are cleared before the snapshot is re-read, so Refresh sees them as
    // committed, not counted twice.
    for (int i = 0; i < additionalValues.Length; i++)
    {
      additionalValues[i] = 0;
    }

    originalValues[0] = LeaderManager.Instance.Leader_Points_Hitpoints;
    originalValues[1] = LeaderManager.Instance.Leader_Points_Damage;
    originalValues[2] = LeaderManager.Instance.Leader_Points_Movement;
    originalValues[3] = LeaderManager.Instance.Leader_Points_Active1;
    originalValues[4] = LeaderManager.Instance.Leader_Points_Active2;
    originalValues[5] = LeaderManager.Instance.Leader_Points_Passive1;
    originalValues[6] = LeaderManager.Instance.Leader_Points_Passive2;

    LeaderManager.Instance.SaveLeaderData();
    SetLeaderImage(LeaderManager.Instance.Leader);

    ShowApplySkillsEffect();

    Refresh();
  }

  // play a particle effect when applying skills.
  private void ShowApplySkillsEffect()
  {
    // The effect object is created once and reused; it is destroyed in OnDestroy.
    if (!skillEffectObject)
    {
      var effectObject   = Resources.Load("Particles/Misc/LeaderUpgradeParticle");
      skillEffectObject  = Instantiate(effectObject) as GameObject;
      if (GUIManager.Instance.uiAnchor)
      {
        var skillTransform = skillEffectObject.transform;
        skillTransform.parent = GUIManager.Instance.uiAnchor.transform;
      }

      skillEffects = skillEffectObject.GetComponentsInChildren<ParticleSystem>();
    }

    if (skillEffects != null)
    {
      for (int i = 0; i < skillEffects.Length; i++)
      {
        ParticleSystem effect = skillEffects[i];
        effect.Play();
      }
    }

    if (leaderImage)
    {
      leaderImage.OverrideRandomAnimation("Leaders_Lounge_UI_Cheer");
    }

    AudioManager.sharedInstance.PlaySound("gain_level");
  }

  /// <summary>
  /// Clears all additioinal values
  /// clears additional values and raization an refresh.
  /// </summary>
  internal void CancelSelection()
  {
    for (int i = 0; i < additionalValues.Length; i++)
    {
      additionalValues[i] = 0;
    }

    Refresh();
  }
}
