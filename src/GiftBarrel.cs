using UnityEngine;
using System;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Buried gift chest on a building. Only collectable in the player's own stronghold; elsewhere it
/// only plays the bury effect and shows the hidden mark.
/// </summary>
public class GiftBarrel : TouchableObject
{
    /// <summary>
    /// Obscured values so the amounts are not held as plain ints in memory.
    /// </summary>
    private ObscuredInt m_GoldAmount;
    private ObscuredInt m_RumAmount;
    private ObscuredInt m_SkullAmount;
    private string      m_Message = string.Empty;
    public GameObject   m_CollectParticleResource;
    public string       m_CollectSfx = "SFX/pick_up_money";

    public Animation    ChestAnimatorComponent; // assign on the prefab for nice animations (open etc.)
    public GameObject   ChestRoot;              // assign this on the prefab - for hiding the thing when not revealed
    public Renderer     HiddenMarkRenderer;     // assign this on the prefab - for showing the X on the map indicating the hidden chest
    public GameObject   BuryParticleEffect;     // assign this on the prefab - for showing the particles when revealing the chest

    public Building m_Building = null;
    private bool m_Collectable;

    // max values are used when nothing is saved on the server side
    public float m_GoldAmountPercentFromMax = 0.01f;
    public float m_RumAmountPercentFromMax  = 0.01f;

    /// <summary>
    /// These getters convert the obscured values back to plain ints on every read.
    /// </summary>
    public int  GoldAmount      { get { return m_GoldAmount; } }
    public int  RumAmount       { get { return m_RumAmount; } }
    public int  SkullAmount     { get { return m_SkullAmount; } }
    public string  Message      { get { return m_Message; }   }

    // names and ids since the gift barrel has a random user assigned to it
    public string PlayerName
    {
        // Falls back to an empty string before Start has found the parent building.
        get { return m_Building ? m_Building.Data.messageAuthorName : string.Empty; }
    }
    public string PlayerId
    {
        get { return m_Building ? m_Building.Data.messageAuthor : string.Empty; }
    }

    private void Awake()
    {
        Debug.Log("Gift Awake");
    }

    /// <summary>
    /// Order matters: the building must be found before the amounts are read from its Data.
    /// </summary>
    public override void Start()
    {
        if (ChestAnimatorComponent == null)
        {
            Debug.LogWarning("No animator component. Let's just hide this thing");
            if (ChestRoot != null)
            {
                // Moving the root far away hides the chest while keeping it active.
                ChestRoot.transform.localPosition = Vector3.one * -10000; // hide the chest
            }
        }
        else if (ChestAnimatorComponent.GetClip("Build"))
        {
            ChestAnimatorComponent.Play("Build");
        }
        else
        {
            Debug.LogWarning("Chect 'build' animation not found!");
        }

        // make sure the building exists (it contains the gold / rum amounts)
        m_Building = NGUITools.FindInParents<Building>(this.gameObject);
        // Exact type match only, so a subclass of BuildingGiftBarrel would not get this back
        // reference.
        if (typeof(BuildingGiftBarrel) == m_Building.GetType())
        {
            (m_Building as BuildingGiftBarrel).m_GiftBarrel = this;
        }

        // Decides the whole lifecycle: every collect path returns early when this is false.
        m_Collectable = GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD;

        if (m_Collectable)
        {
            if (ChestRoot != null)
            {
                ChestRoot.transform.localPosition = Vector3.one * -10000; // hide the chest
            }

            // get the amount of gold and/or rum that's enclosed in the barrel
            m_GoldAmount = m_Building.Data.giftGoldAmount != 0 ? m_Building.Data.giftGoldAmount : (int)(m_GoldAmountPercentFromMax * BuildingManager.Instance.GoldStorageSpace); // default value is the same as in the XML, but we have to calculate it because of the talent tree
            m_RumAmount  = m_Building.Data.giftRumAmount  != 0 ? m_Building.Data.giftRumAmount  : (int)(m_RumAmountPercentFromMax  * BuildingManager.Instance.RumStorageSpace);  // same here
            // Skulls have no fallback, so zero stays zero and no skull message is shown.
            m_SkullAmount = m_Building.Data.giftSkullsAmount;
            m_Message = m_Building.Data.messageText;
            // A tap on the barrel digs it up.
            onPress += touched => BeginCollect();
        }
        else
        {
            if (HiddenMarkRenderer)
            {
                HiddenMarkRenderer.enabled = false;
            }
            if (AudioManager.sharedInstance)
            {
                AudioManager.sharedInstance.playSfx("SFX/treasure_chest_bury", SoundInterruptType.DontInterrupt);
            }
            if (BuryParticleEffect)
            {
                var effect = UnityEngine.Object.Instantiate(BuryParticleEffect, transform.position + Vector3.up, Quaternion.identity) as GameObject;
                GameObject.Destroy(effect, 2.0f);
            }

            // The mark appears once the build clip has finished, or right away when there is no
            // clip.
            float buildLength = (ChestAnimatorComponent != null && ChestAnimatorComponent["Build"] != null) ? ChestAnimatorComponent["Build"].length : 0f;
            Invoke("ShowHiddenMark", buildLength);
        }

        base.Start();
    }

    /// <summary>
    /// Reveals the chest and opens the gift dialog one second later; it does nothing outside the
    /// stronghold.
    /// </summary>
    public void BeginCollect()
    {
        if (!m_Collectable)
            return;

        Debug.Log("Gift BeginCollect");

        if (AudioManager.sharedInstance)
        {
            AudioManager.sharedInstance.playSfx("SFX/treasure_chest_reveal", SoundInterruptType.DontInterrupt);
        }

        if (ChestRoot != null)
        {
            ChestRoot.transform.localPosition = Vector3.zero; // show the chest
        }

        if (HiddenMarkRenderer)
        {
            HiddenMarkRenderer.enabled = false;
        }

        if (ChestAnimatorComponent != null && ChestAnimatorComponent.GetClip("Revealed") != null)
        {
            ChestAnimatorComponent.Play("Revealed");
        }
   
        // The one-second delay lets the reveal animation play before the dialog covers it.
        Invoke("CollectPopUp", 1.0f);
    }

    void ShowHiddenMark()
    {
        if (HiddenMarkRenderer)
        {
            HiddenMarkRenderer.enabled = true;
        }

        if (ChestRoot != null)
        {
            ChestRoot.transform.localPosition = Vector3.one * -10000; // hide the chest
        }
    }   
    
    // the barrel has been collected and will be removed from the map - ready to store up new rewards for the next visit
    private void Collect()
    {
        if (!m_Collectable)
            return;

        Debug.Log("Gift Collect");

        // play sound
        if (AudioManager.sharedInstance)
        {
            AudioManager.sharedInstance.playSfx(m_CollectSfx, SoundInterruptType.DontInterrupt);
        }

        // Do visuals
        if (m_CollectParticleResource)
        {
            var instance = UnityEngine.Object.Instantiate(m_CollectParticleResource, transform.position + Vector3.up, Quaternion.identity) as GameObject;
            GameObject.Destroy(instance, 2.0f);
        }

        // Notify gui manager and player
        if (GUIManager.Instance != null)
        {
            // user name message
            string giftGiverMessage = string.Empty;
            if (m_Building)
            {
                // The giver line is attached only to the first message shown, then cleared, so it
                // never repeats.
                giftGiverMessage = Language.Get("TREASURE_CHEST_MESSAGE", "Text").Replace("{X}", m_Building.Data.messageAuthorName);
            }

            CollectMessage msg = null;
            // Each shown message moves the next one 60 units down, so gold, rum and skulls stack
            // without overlapping.
            Vector3 startOffset = Vector3.zero;
            if (m_GoldAmount > 0)
            {
                // check if our gold storages are full
                if (!BuildingManager.Instance.AreGoldStoragesFull())
                {
                    GameManager.Instance.AddGold((int)m_GoldAmount, false);
                    if (MissionManager.Instance) MissionManager.Instance.IncStat(MissionManager.StatsTypes.GOLD_COLLECTED, (int)m_GoldAmount);
                    msg = GUIManager.Instance.ShowCollectMessage3D(m_GoldAmount, "Gold_128px", cachedTransform.position, Color.white, giftGiverMessage, true);
                }
                else
                {
                    // show message
                    msg = GUIManager.Instance.ShowCollectMessage3D(0, "Gold_128px", cachedTransform.position, Color.white, giftGiverMessage, true);
                }
                if (msg)
                {
                    msg.SetOffset(startOffset);
                    startOffset.y -= 60;
                }
                giftGiverMessage = string.Empty;
            }
            if (m_RumAmount > 0)
            {
                // check if our rum storages are full
                if (!BuildingManager.Instance.AreRumStoragesFull())
                {
                    GameManager.Instance.AddRum((int)m_RumAmount, false);
                    if (MissionManager.Instance) MissionManager.Instance.IncStat(MissionManager.StatsTypes.RUM_COLLECTED, (int)m_RumAmount);
                    msg = GUIManager.Instance.ShowCollectMessage3D(m_RumAmount, "Rum_128px", cachedTransform.position, Color.white, giftGiverMessage, true);
                }
                else
                {
                    // show message
                    msg = GUIManager.Instance.ShowCollectMessage3D(0, "Rum_128px", cachedTransform.position, Color.white, giftGiverMessage, true);
                }
                if (msg)
                {
                    msg.SetOffset(startOffset);
                    startOffset.y -= 60;
                }
                giftGiverMessage = string.Empty;
            }
            if (m_SkullAmount > 0)
            {
                GameManager.Instance.Skulls += m_SkullAmount;
                msg = GUIManager.Instance.ShowCollectMessage3D(m_SkullAmount, "Skulls_128px", cachedTransform.position, Color.white, giftGiverMessage, true);
                if (msg)
                {
                    msg.SetOffset(startOffset);
                }
            }
        }
        
        // Runs even when GUIManager is missing, so the barrel is removed whether or not anything
        // was shown.
        RemoveBarrel();
    }

    // gets called shortly after showing off the treasure barrel contents
    private void CollectPopUp()
    {
        if (!m_Collectable)
            return;

        GUIManager.Instance.ShowReceiveGiftDialog(this);
    }

    public void HideBarrel()
    {
        // hide the chest and show the hidden mark
        ShowHiddenMark();
        if (ChestRoot != null)
        {
            ChestRoot.transform.localPosition = Vector3.one * -10000; // hide the chest
        }
    }

    /// <summary>
    /// In the stronghold the building itself is destroyed; otherwise only this object is, and the
    /// building stays.
    /// </summary>
    public void RemoveBarrel()
    {
        // remove and destroy the barrel
        if (m_Building != null && m_Collectable)
        {
            BuildingManager.Instance.DestroyBuilding(m_Building);
        }
        else
        {
            Debug.LogWarning(this.name + ": RemoveBarrel() failed");
            GameObject.Destroy(this.gameObject);
        }
    }

    private void ShowImportantMessage(string key)
    {
        string message          = Language.Get(key, "Sheet1");

        GUIManager.Instance.ShowImportantMessage(message, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
    }
}
