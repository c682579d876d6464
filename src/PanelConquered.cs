/*
 * Builds and drives the end-of-battle results panel: it shows the outcome, the loot, stars, raid
 * progress and the damaged squad cards, and offers an ad bonus. Callers are expected to call
 * SetVictory and SetLoot before Start runs, because Start reads _victory and the gold and rum
 * label text those calls leave behind. Start then fills the card grid and stars, reports the
 * result to RaidManager and starts timed coroutines. The resource labels double as the running
 * totals: IncreaseResourceValues parses their text back each frame while it counts up an ad bonus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BiUnity;

public class PanelConquered : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so only the newest panel is reachable; an earlier panel's GameObject is
    /// destroyed when a new one wakes.
    /// </summary>
    public static PanelConquered Instance { get; private set; }

    public UILabel labelTitle;
    public UILabel labelTitle_forground;
    public UILabel _goldLabel;
    public UILabel _rumLabel;
    public UILabel _brawlPointsLabel;
    public UILabel _skullLabel;
    public UILabel _watchAdLabel;
    public GameObject _watchAdButton;
    public UISprite _rum;
    public UISprite _skull;
    public UISprite _brawlPoints;
    public GameObject _notorietyContainer;
    public GameObject _notorietyInfo;
    public UILabel _notorietyLabel;
    public GameObject goldflowContainer;
    public UILabel goldflowLabel;
    public GameObject textContainer;
    public GameObject lootContainer;
    public GameObject button;
    public GameObject Stage1;
    public GameObject Stage2;
    public GameObject Reward;
    public GameObject[] fireworks;
    public GameObject leaderContainer;

    private GameObjectImageGenerator leader3DImageGen;
    public UITexture leader3DImage;
    public UISprite leaderImage;

    public UISlider xpSlider;
    public UILabel xpLabel;
    public UILabel xpLevel;

    public GameObject jalrotiaStarRoot;
    public GameObject survivorsRoot;
    public GameObject NoDamageLabel;
    
    /// <summary>
    /// Looked up in Start from the child path Stage2/DamageInfo/content/ScrollView/Grid; when that
    /// path is missing it stays null and no damage cards are listed.
    /// </summary>
    UIGrid grid;
    /// <summary>
    /// False until SetVictory runs; Start reads it to choose defeat tutorials, to report to
    /// RaidManager and to trigger the victory effect.
    /// </summary>
    private bool _victory;
    private UIAtlas miscAtlas;
    
    public UIStretch mask;
    public UIStretch BG;
    public UILabel lostUnits; //LostUnits
    public UITexture labelImage;
    
    /// <summary>
    /// Corner sprites are switched to the defeat frame art by SetVictory on a loss; the backgrounds
    /// list below is switched the same way.
    /// </summary>
    public List<UISprite> stage2Coners = new List<UISprite>();
    public List<UISprite> stage2BackGrounds = new List<UISprite>();

    public GameObject victoryStateRoot;
    public GameObject defeatStateRoot;
    
    public UILabel damageTxt;
    public UILabel defeatDesc;

    public GameObject collectRoot;
    public UILabel collectGoldTxt;
    public UILabel collectRumTxt;

    public GameObject VictoryFX;
    public GameObject DefeatFX;
    public GameObject SmokeFX;
    /// <summary>
    /// The defeat smoke is instantiated with no parent, so it would outlive this panel; OnDestroy
    /// destroys it explicitly.
    /// </summary>
    private GameObject defeatFxObj;
    public bool Victory
    {
        get
        {
            return _victory;
        }
    }
    /// <summary>
    /// Unhooks the static ad event so the event no longer calls back into a destroyed panel.
    /// </summary>
    private void OnDestroy()
    {
        RaidManager.onBattleAdSeen -= OnBattleEndAdSeen;
        if (defeatFxObj != null)
        {
            GameObject.Destroy(defeatFxObj);
        }
    }

    void Awake()
    {
        // Destroying the older panel runs its OnDestroy, which removes its ad handler and its
        // smoke effect.
        if (Instance != null)
        {
            Destroy(Instance.gameObject);
        }
        Instance = this;
    }

    void Start()
    {
        // Every Pickup left in the scene is told to AutoCollect as soon as the panel starts.
        foreach (Pickup pickup in GameObject.FindObjectsOfType(typeof(Pickup)) as Pickup[])
        {
            pickup.AutoCollect();
        }

        if (mask)
        {
            mask.uiCamera = NGUITools.FindCameraForLayer(1024);
        }

        if (BG)
        {
            BG.uiCamera = NGUITools.FindCameraForLayer(1024);
        }

        RaidManager.onBattleAdSeen += OnBattleEndAdSeen;

        if (lootContainer)
        {
            NGUITools.SetActive(lootContainer, false);
        }

        if (textContainer)
        {
            NGUITools.SetActive(textContainer, true);
        }
        
        if (button)
        {
            NGUITools.SetActive(button, false);
        }
        
        // The ad button is shown only when battle-end ads are on, the gold or rum label is not
        // "0", and no main tutorial is left; for example, gold "0" and rum "25" still show it.
        // Because it compares label text, it sees what SetLoot wrote before Start.
        if (_watchAdButton && AdController._showBattleEndAd)
        {
            if (_goldLabel.text != "0" || _rumLabel.text != "0")
            {
                if (!TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
                {
                    NGUITools.SetActive(_watchAdButton, true);
                    if (_watchAdLabel)
                    {
                        // The {X} placeholder in the localized text is replaced by the bonus
                        // percent from AdController.
                        _watchAdLabel.text = Language.Get("AD_BATTLE_END", "Text").Replace("{X}", AdController._battleEndPercentBonus.ToString());
                    }
                }
                else
                {
                    NGUITools.SetActive(_watchAdButton, false);
                }
            }
            else
            {
                NGUITools.SetActive(_watchAdButton, false);
            }
        }
        else
        {
            NGUITools.SetActive(_watchAdButton, false);
        }

        NGUITools.SetActive(Stage2, true);

        GameObjectUtils.FindChild(Stage2, "Loot").GetComponent<PanelAnimation>().PlayAnimations();
        GameObjectUtils.FindChild(Stage2, "DamageInfo").GetComponent<PanelAnimation>().PlayAnimations();
        
        MissionManager.Instance.SaveQuestsData(true);

        if (Reward)
        {
            // With chests pending, the Reward view replaces the plain button; otherwise the button
            // is the exit. The button field is used without a null check in both branches, so it
            // must be assigned.
            int chests = ChestManager.GetChestAmount();

            if (chests != 0)
            {
                Reward.SetActive(true);
                button.SetActive(false);
            }
            else
            {
                Reward.SetActive(false);
                button.SetActive(true);
            }
        }
        else
        {
            button.SetActive(true);
        }

        GameObject item1 = null;

        {
            UnityEngine.Object prefab = ResourceManager.Load("GUI/Panels/Cards/CardBase");
            Transform gridTrans = transform.FindChild("Stage2/DamageInfo/content/ScrollView/Grid");

            grid = gridTrans != null ? gridTrans.GetComponent<UIGrid>() : null;
            if (prefab && grid)
            {
                // Despite its name, this counts cards that pass every filter and get a tile; a
                // count of zero shows NoDamageLabel.
                int noDamageCardCount = 0;
                // Null cards, undamaged cards, cards whose names are keys in allDamages and
                // power-up cards are skipped; each remaining card gets a CardBase tile at 0.6
                // scale under the grid.
                for (int i = 0, maxSize = CardManager.PlayersCards.Count; i < maxSize; i++)
                {
                    var playCard = CardManager.PlayersCards[i];

                    if (playCard == null)
                    {
                        continue;
                    }

                    if (playCard.GetDamagedAmount() <= 0)
                    {
                        continue;
                    }

                    //for debuff cards
                    if (RaidManager.Instance.allDamages.ContainsKey(playCard.Name))
                    {
                        continue;
                    }

                    CardData cardData = CardManager.GetCardData(playCard.Name);
                    if (cardData.Type == eCardType.POWERUP)
                    {
                        continue;
                    }

                    // The count rises before the CardUIBase check, so a tile without that
                    // component is still counted and left in the grid unfilled.
                    ++noDamageCardCount;
                    
                    item1 = GameObject.Instantiate(prefab, grid.transform.position, Quaternion.identity) as GameObject;
                    item1.transform.parent = grid.transform;
                    item1.transform.localPosition = Vector3.zero;
                    item1.transform.localScale = Vector3.one * 0.6f;

                    CardUIBase cardUI = item1.GetComponent<CardUIBase>();
                    if (cardUI == null)
                    {
                        continue;
                    }
                    
                    cardUI.SetRarity(playCard.Name);
                    cardUI.SetCardArt(playCard.Name);
                    cardUI.SetProgress(playCard.Amount, CardManager.GetCurrentCardAmount(cardData.Name));
                    cardUI.SetLevel(playCard.Level);
                    // Only the health percentage depends on IsDamaged; rarity, art, progress and
                    // level are always set.
                    if (playCard.IsDamaged())
                    {
                        cardUI.SetHealth(playCard.GetHealPercent());
                    }
                }

                if (noDamageCardCount == 0)
                {
                    NoDamageLabel.SetActive(true);
                }
                else
                {
                    NoDamageLabel.SetActive(false);
                }
            }

            // item1 is reused here for the star root. All three stars are hidden first and then
            // the first N are shown from GetStarAmount; for example, 2 shows One and Two and
            // leaves Three hidden.
            item1 = this.transform.FindChild("Stage2/Loot/JALROTIA_Stars").gameObject;
            if (item1 != null)
            {
                Transform first = item1.transform.FindChild("VictoryRoot/One");
                UISprite stageStar1 = first != null ? first.GetComponent<UISprite>() : null;
                NGUITools.SetActive(stageStar1.gameObject, false);

                Transform second = item1.transform.FindChild("VictoryRoot/Two");
                UISprite stageStar2 = second != null ? second.GetComponent<UISprite>() : null;
                NGUITools.SetActive(stageStar2.gameObject, false);

                Transform third = item1.transform.FindChild("VictoryRoot/Three");
                UISprite stageStar3 = third != null ? third.GetComponent<UISprite>() : null;
                NGUITools.SetActive(stageStar3.gameObject, false);

                int starAmount = RaidManager.Instance.GetStarAmount();

                if (starAmount >= 1)
                    NGUITools.SetActive(stageStar1.gameObject, true);
                if (starAmount >= 2)
                    NGUITools.SetActive(stageStar2.gameObject, true);
                if (starAmount >= 3)
                    NGUITools.SetActive(stageStar3.gameObject, true);

                // Only the wording of NoDamageLabel changes with the star count; whether it is
                // visible was decided by the card count above.
                if (starAmount == 3)
                    NoDamageLabel.GetComponent<UILabel>().text = Language.Get("TOTAL_VICTORY_NO_DAMAGED_SQUAD", "Text");
                else
                    NoDamageLabel.GetComponent<UILabel>().text = Language.Get("VICTORY_NO_DAMAGED_SQUAD", "Text");

                Transform valueArea = item1.transform.Find("VictoryRoot/PercentLabel");
                UILabel percentLabel = valueArea != null ? valueArea.GetComponent<UILabel>() : null;
                if (percentLabel)
                {
                    // Values of 100 or more are shown as exactly "100%", so 120 becomes "100%"
                    // while 73 stays "73%".
                    if (RaidManager.Instance.RaidProgressPercent >= 100)
                    {
                        percentLabel.text = "100%";
                    }
                    else
                    {
                        percentLabel.text = RaidManager.Instance.RaidProgressPercent + "%";
                    }
                }
            }

            GameObject misc = Resources.Load("Atlas/MiscAtlas") as GameObject;
            if (misc != null)
                miscAtlas = misc.GetComponent<UIAtlas>();
        }

        string iconName = "PearlShop_Pearl_Currency";

        if (_skullLabel)
        {
            // This text is the starting point that IncreaseResourceValues parses when pearls from
            // an ad are added.
            _skullLabel.text = RaidManager.Instance.GetCollectedPearls().ToString();
        }

        LeaderManager.Instance.SaveLeaderData();
        // ShowInfo swaps the text container for the loot container after two seconds, undoing the
        // initial state set earlier in Start.
        StartCoroutine(ShowInfo());

        // Defeat guides depend on the last campaign mission. Missions 2 and 7 are shown once,
        // guarded by PlayerPrefs flags. Mission 4 has no flag and shows its guide again on every
        // such loss while exactly one basic barracks exists. The key is the faction name plus a
        // suffix, such as faction + "_LEVEL2_DEFEAT".
        if (!_victory && TutorialsManager.Instance != null)
        {
            if (RaidManager.LastCampaignId == "CAMPAIGN1_MISSION2" && !PlayerPrefs.HasKey("FTUE_LEVEL2_DEFEAT"))
            {
                PlayerPrefs.SetInt("FTUE_LEVEL2_DEFEAT", 1);
                string guideKey = GameManager.Instance.Faction.ToString() + "_LEVEL2_DEFEAT";
                TutorialsManager.Instance.ShowTutorialGuide(GameManager.Instance.IsAlien() ? eTutorialGuide.ALIEN_FACTION : eTutorialGuide.HUMAN_FACTION, guideKey, false, null, false);
            }
            else if (RaidManager.LastCampaignId == "CAMPAIGN1_MISSION4" && BuildingManager.Instance.GetAmountOfBuilding(eBuildingType.BASIC_BARRACKS, true) == 1)
            {
                string guideKey = GameManager.Instance.Faction.ToString() + "_LEVEL4_DEFEAT";
                TutorialsManager.Instance.ShowTutorialGuide(GameManager.Instance.IsAlien() ? eTutorialGuide.ALIEN_FACTION : eTutorialGuide.HUMAN_FACTION, guideKey, false, null, false);
            }
            else if (RaidManager.LastCampaignId == "CAMPAIGN1_MISSION7" && !PlayerPrefs.HasKey("FTUE_LEVEL7_DEFEAT"))
            {
                PlayerPrefs.SetInt("FTUE_LEVEL7_DEFEAT", 1);
                string guideKey = GameManager.Instance.Faction.ToString() + "_LEVEL7_DEFEAT";
                TutorialsManager.Instance.ShowTutorialGuide(GameManager.Instance.IsAlien() ? eTutorialGuide.ALIEN_FACTION : eTutorialGuide.HUMAN_FACTION, guideKey, false, null, false);
            }
        }

        // RaidManager is told the outcome only after the panel content and tutorials are set up.
        RaidManager.Instance.RaidEnded(_victory);

        if (_victory)
        {
            // On victory the HUD victory effect follows half a second later.
            StartCoroutine(ShowVictoyExplode());
        }
    }

    private void Update()
    {
        // Escape triggers the ReturnHome component on Stage2/Reward/RewardButton, as if it were
        // clicked; a missing button only logs a warning.
        if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
        {
            Transform rewardBtn = this.transform.FindChild("Stage2/Reward/RewardButton");
            if (null != rewardBtn)
            {
                ReturnHome rw = rewardBtn.GetComponent<ReturnHome>();
                if (null != rw)
                {
                    rw.OnClick();
                }
            }
            else
            {
                Debug.LogWarning("Unable to find the \"ReturnHome\" button");
            }
        }
    }

    private IEnumerator ShowVictoyExplode()
    {
        yield return new WaitForSeconds(0.5f);
        HUDPanel.instance.ShowVictoryEffect();
    }

    /// <summary>
    /// On victory it waits two seconds before swapping Stage1 for Stage2 and replaying both Stage2
    /// animations; on defeat it swaps at once.
    /// </summary>
    private IEnumerator ShowStage2()
    {
        if (_victory)
        {
            yield return new WaitForSeconds(2.0f);
        }
        if (Stage1 && Stage2)
        {
            NGUITools.SetActive(Stage1, false);
            NGUITools.SetActive(Stage2, true);
            GameObjectUtils.FindChild(Stage2, "Loot").GetComponent<PanelAnimation>().PlayAnimations();
            GameObjectUtils.FindChild(Stage2, "DamageInfo").GetComponent<PanelAnimation>().PlayAnimations();
        }
    }

    /// <summary>
    /// Toggles the three effect objects together; any that are unassigned are skipped.
    /// </summary>
    public void VisibleFX(bool visible)
    {
        if(VictoryFX != null)
        {
            VictoryFX.SetActive(visible);
        }
        if (DefeatFX != null)
        {
            DefeatFX.SetActive(visible);
        }
        if (SmokeFX != null)
        {
            SmokeFX.SetActive(visible);
        }
    }

    private IEnumerator ShowInfo()
    {
        yield return new WaitForSeconds(2.0f);
        if (lootContainer)
        {
            NGUITools.SetActive(lootContainer, true);
        }
        if (textContainer)
        {
            NGUITools.SetActive(textContainer, false);
        }
    }

    /// <summary>
    /// Both title labels must be assigned or neither is changed; they get the same text and color.
    /// </summary>
    public void SetTitle(string textTitle, Color color)
    {
        if (!labelTitle || !labelTitle_forground)
        {
            return;
        }
        labelTitle.text = textTitle;
        labelTitle.color = color;

        labelTitle_forground.text = textTitle;
        labelTitle_forground.color = color;
    }
    
    /// <summary>
    /// Rum is shown only in regular battles. A brawl match hides rum and shows brawl points read from
    /// RaidManager, so the rum argument is unused there. The ad button is only turned on here,
    /// never off.
    /// </summary>
    internal void SetLoot(int gold, int rum)
    {
        if (_goldLabel)
        {
            _goldLabel.text = gold.ToString();
        }

        // Attack types other than these two set only gold and leave the rum and brawl views as
        // they are.
        if (RaidManager.Instance._attackType == RaidManager.AttackType.REGULAR_PVP_BATTLE)
        {
            if (_rumLabel)
            {
                _rumLabel.text = rum.ToString();
            }

            if (_brawlPointsLabel)
            {
                _brawlPointsLabel.gameObject.SetActive(false);
            }

            if (_brawlPoints)
            {
                _brawlPoints.gameObject.SetActive(false);
            }
        }
        else if (RaidManager.Instance._attackType == RaidManager.AttackType.BRAWL_MATCH)
        {
            if (_rumLabel)
            {
                _rumLabel.gameObject.SetActive(false);
            }

            if (_rum)
            {
                _rum.gameObject.SetActive(false);
            }

            if (_brawlPointsLabel)
            {
                _brawlPointsLabel.text = RaidManager.Instance.GetCollectedBrawlPoints().ToString();
            }
        }

        // Unlike Start, this check uses the passed amounts rather than label text; if a condition
        // fails, the button is left as it was.
        if (_watchAdButton && AdController._showBattleEndAd)
        {
            if (gold > 0 || rum > 0)
            {
                if (!TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
                {
                    NGUITools.SetActive(_watchAdButton, true);
                    if (_watchAdLabel)
                    {
                        _watchAdLabel.text = Language.Get("AD_BATTLE_END", "Text").Replace("{X}", AdController._battleEndPercentBonus.ToString());
                    }
                }
            }
        }
    }

    internal void ShowNotoriety(int notoriety)
    {
    }

    internal void HideNotoriety()
    {
    }

    /// <summary>
    /// The amount is shown as a rate per hour, for example 250 becomes "250/h". HideGoldflow only
    /// hides the container and keeps the label text.
    /// </summary>
    internal void ShowGoldflow(int amount)
    {
        if (goldflowContainer)
        {
            NGUITools.SetActive(goldflowContainer, true);
        }

        if (goldflowLabel)
        {
            goldflowLabel.text = amount + "/h";
        }
    }

    internal void HideGoldflow()
    {
        if (goldflowContainer)
        {
            NGUITools.SetActive(goldflowContainer, false);
        }
    }


    /// <summary>
    /// Stores the outcome and restyles the panel for it. A victory before the FTUE_Tavern tutorial
    /// is complete records two FTUE events, using the aliens keys for the ALIENS faction and the
    /// human keys otherwise. The state roots, damage title, description, collect root and collect
    /// labels are used without null checks.
    /// </summary>
    internal void SetVictory(bool victory, bool isRetreat)
    {
        _victory = victory;

        if (_victory && !TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_Tavern))
        {
            string m_sEventKeyFTUE = "410_FTUE_HUMAN_VICTORY";
            if (GameManager.Instance.Faction == Faction.ALIENS)
            {
                m_sEventKeyFTUE = "410_FTUE_ALIENS_VICTORY";
            }
            PirateEventCreator.RecordFTUE(m_sEventKeyFTUE);

            m_sEventKeyFTUE = "420_FTUE_HUMAN_CONFIRM_VICTORY";
            if (GameManager.Instance.Faction == Faction.ALIENS)
            {
                m_sEventKeyFTUE = "420_FTUE_ALIENS_CONFIRM_VICTORY";
            }
            PirateEventCreator.RecordFTUE(m_sEventKeyFTUE);
        }

        victoryStateRoot.SetActive(victory);
        defeatStateRoot.SetActive(!victory);
        if (!victory)
        {
            for(int i = 0;i< stage2Coners.Count;i++)
            {
                stage2Coners[i].spriteName = "Panel_Frame_Curved_Corner_Decor_Defeat";
            }

            for(int i = 0;i< stage2BackGrounds.Count;i++)
            {
                stage2BackGrounds[i].spriteName = "Icon_BG_Large_BLACK_9Slice";
            }

            damageTxt.color = new Color(0.8156863f, 0.33333334f, 0.20784314f);
            damageTxt.text = Language.Get("VICTORY_UI_DAMAGE_TITLE", "Text");

            // A retreat keeps the collect section visible; only an outright loss hides it.
            if (isRetreat)
            {
                defeatDesc.text = Language.Get("VICTORY_UI_RETREAT_DESC", "Text");
            }
            else
            {
                defeatDesc.text = Language.Get("VICTORY_UI_LOST_DESC", "Text");
                collectRoot.SetActive(false);
            }

            // The smoke is created at most once, even if SetVictory is called again.
            if (defeatFxObj == null)
            {
                defeatFxObj = GameObject.Instantiate(Resources.Load("Particles/GUI/smoke_debris_LR")) as GameObject;
            }
        }

        string content = Language.Get("VICTORY_UI_COLLECT_DESC", "Text");
        // The localized text is appended after "{0} ", so collecting 150 gold gives "150 "
        // followed by that text.
        collectRumTxt.text = string.Format("{0} " + content, RaidManager.Instance.GetCollectedRum());
        collectGoldTxt.text = string.Format("{0} " + content, RaidManager.Instance.GetCollectedGold());
    }
    
    /// <summary>
    /// Spawns up to 20 random firework prefabs parented to the panel, each destroyed after two
    /// seconds, with 0.3 to 0.6 seconds between them. It stops early if the chosen entry is null.
    /// </summary>
    private IEnumerator ShowFireworks()
    {
        if (fireworks == null)
            yield break;

        const float Height = 974.0f;
        const float Width = 718;
        int fireworksShown = 0;
        while (fireworksShown < 20)
        {
            GameObject resource = fireworks[UnityEngine.Random.Range(0, fireworks.Length)];

            if (resource == null)
            {
                yield break;
            }
            GameObject particle = (GameObject)Instantiate(resource, Vector3.zero, Quaternion.identity);

            if (particle)
            {
                // The sign of the sine of a random angle picks the side at random. The magnitude
                // is 0 to 974 for y and 500 to 718 for x, so bursts never appear near the vertical
                // centre line.
                float y = Mathf.Sign(Mathf.Sin(UnityEngine.Random.Range(0, Mathf.PI * 2))) * UnityEngine.Random.Range(0, Height);
                float x = Mathf.Sign(Mathf.Sin(UnityEngine.Random.Range(0, Mathf.PI * 2))) * UnityEngine.Random.Range(500f, Width);

                particle.transform.parent = transform;
                particle.transform.localScale = Vector3.one;
                particle.transform.localPosition = new Vector3(x, y, 0);

                Destroy(particle, 2.0f);
            }
            ++fireworksShown;
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.3f, 0.6f));
        }
    }

    /// <summary>
    /// Runs when RaidManager raises the ad-seen event. It hides the ad button, turns the gold, rum
    /// and pearl labels green and counts the bonus onto them; those three labels must be assigned.
    /// </summary>
    private void OnBattleEndAdSeen(int extraGold, int extraRum, int extraPearls)
    {
        if (_watchAdButton)
        {
            NGUITools.SetActive(_watchAdButton, false);
        }

        _goldLabel.color = Color.green;
        _rumLabel.color = Color.green;
        _skullLabel.color = Color.green;

        StartCoroutine(IncreaseResourceValues(extraGold, extraRum, extraPearls));
    }

    /// <summary>
    /// Counts the extras onto the labels, one step per frame.
    /// </summary>
    private IEnumerator IncreaseResourceValues(int extraGold, int extraRum, int extraPearls)
    {
        int currentGoldAmount = 0;
        int currentRumAmount = 0;
        int currentPearlsAmount = 0;

        int increaseRate = 1;

        // The step size depends on the larger of gold or rum. The checks run in ascending order,
        // so the last one that passes wins: over 100 gives 11, over 1000 gives 51, over 10000
        // gives 101. Pearls always rise by one per frame.
        if (extraGold > 100 || extraRum > 100)
        {
            increaseRate = 11;
        }

        if (extraGold > 1000 || extraRum > 1000)
        {
            increaseRate = 51;
        }

        if (extraGold > 10000 || extraRum > 10000)
        {
            increaseRate = 101;
        }

        while (extraGold > 0 || extraRum > 0 || extraPearls > 0)
        {
            // The totals are read back from the label text each frame, so the labels hold the
            // state between frames. Text that does not parse counts as 0.
            int.TryParse(_goldLabel.text, out currentGoldAmount);
            int.TryParse(_rumLabel.text, out currentRumAmount);
            int.TryParse(_skullLabel.text, out currentPearlsAmount);

            // When less than a full step remains, the rest is added at once. For extraGold 250 at
            // step 11, 22 frames add 242 and the 23rd frame adds the last 8. For extraRum 40, the
            // fourth frame adds the last 7.
            if (extraGold <= increaseRate)
            {
                currentGoldAmount += extraGold;
                extraGold = 0;
            }
            else
            {
                currentGoldAmount += increaseRate;
                extraGold -= increaseRate;
            }

            if (extraRum <= increaseRate)
            {
                currentRumAmount += extraRum;
                extraRum = 0;
            }
            else
            {
                currentRumAmount += increaseRate;
                extraRum -= increaseRate;
            }

            if (extraPearls > 0)
            {
                currentPearlsAmount += 1;
                extraPearls -= 1;
            }

            _goldLabel.text = currentGoldAmount.ToString();
            _rumLabel.text = currentRumAmount.ToString();
            _skullLabel.text = currentPearlsAmount.ToString();
            yield return null;
        }
    }
}
