/*
 * Shows a pulsing gang-consumable indicator above this object when UnitManager reports one, but
 * only in stronghold levels and not during replays. The last accepted powerup, name and visibility
 * live in static fields, so a handler created later shows the indicator again in Start. LateUpdate
 * keeps the indicator's screen position following the object while it is active.
 */
using System;
using UnityEngine;


public class GangConsumableIndicatorHandler : MonoBehaviour
{

    private GameObject GCDonationIndicator;
    private Vector3 GCDIndicatorPosOnScreen;
    internal static GangConsumableIndicatorHandler instance = null;
    public float GCDonationIndicatorHeight = 5.5f;
    private static bool _visible = false;
    private static string _name = string.Empty;
    private static PowerupType _type = PowerupType.GangBottleOfGrog;

    /// <summary>
    /// Shared by every handler: an ID accepted by any of them is ignored by all of them until a
    /// different ID arrives.
    /// </summary>
    public static string lastID = string.Empty;

    #region INITIALIZE

    //////////////////////////  local vars  //////////////////////
    private Transform mTrans;
    private GameObject mObj;

    public Transform cachedTransform { get { if (!mTrans) mTrans = transform; return mTrans; } }

    public GameObject cachedGameObject { get { if (!mObj) mObj = gameObject; return mObj; } }

    void Start()
    {
        instance = this;

        UnitManager.OnGangConsumableReceived += new Action<PowerupType, string, string>(ShowIndicator);

        if (_visible)
            ShowIndicator(_type, _name);
    }

    void OnDestroy()
    {
        instance = null;

        // Removal works with a new delegate because delegates compare equal by target and method.
        UnitManager.OnGangConsumableReceived -= new Action<PowerupType, string, string>(ShowIndicator);

        NGUITools.SetActive(GCDonationIndicator, false);
    }
    void LateUpdate()
    {
        if (GCDonationIndicator != null && GCDonationIndicator.activeSelf)
        {
            // Projects a point GCDonationIndicatorHeight units above the object onto the screen
            // and drops z, so the indicator lies in the UI plane.
            GCDIndicatorPosOnScreen = ToolKit.GetPositionOnScreen(cachedTransform.position + Vector3.up * GCDonationIndicatorHeight);
            GCDIndicatorPosOnScreen.z = 0;
            GCDonationIndicator.gameObject.transform.localPosition = GCDIndicatorPosOnScreen;
        }
    }
    #endregion

    void ShowIndicator(PowerupType powerUp, string name, string ID)
    {
        if (ID == lastID) return;

        if (ShowIndicator(powerUp, name))
        {
            // State is recorded only after a successful show, so a report rejected because of the
            // level or a missing indicator can be retried with the same ID.
            lastID = ID;
            _name = name;
            _type = powerUp;
            _visible = true;
        }
    }
    internal bool ShowIndicator(PowerupType powerUp, string name)
    {
        // Indicators show only in PLAYER_STRONGHOLD levels and never during a replay; a false return leaves the
        // saved state unchanged.
        if (GameManager.Instance == null || GameManager.Instance.CurrentLevel == null || GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD || ReplayManager.Instance.IsReplaying())
        {
            return false;
        }

        // The indicator object comes from GUIManager on first use, and again after HideIndicator
        // clears it.
        if (GCDonationIndicator == null)
            GCDonationIndicator = GUIManager.Instance.AddGCIndicator();

        if (GCDonationIndicator == null)
        {
            return false;
        }
        var gci = GCDonationIndicator.GetComponent<GangConsumableIndicator>();
        if (gci != null)
        {
            gci.ownerBuilding = transform;
            gci.handler = this;
            gci.Init(powerUp, name);
        }

        if (GCDonationIndicator)
        {
            NGUITools.SetActive(GCDonationIndicator, true);
            TweenScale ts = null;
            ts = GCDonationIndicator.GetComponent<TweenScale>();
            if (ts == null)
                ts = GCDonationIndicator.AddComponent<TweenScale>();
            if (ts != null)
            {
                // Pulses between 0.85 and 1.25 scale with a one-second duration, after a random
                // start delay of 0.5 to 1 second.
                ts.from = new Vector3(0.85f, 0.85f, 0.85f);
                ts.to = new Vector3(1.25f, 1.25f, 1.25f);
                ts.duration = 1f;
                ts.style = UITweener.Style.PingPong;
                ts.method = UITweener.Method.BounceOut;
                ts.ResetToBeginning();
                ts.enabled = true;
                ts.delay = UnityEngine.Random.Range(0.5f, 1f);
            }
        }
        return true;
    }
    internal void HideIndicator()
    {
        // Unity's equality reports a destroyed component as null, so calls made after destruction
        // return here.
        if (this == null) return;

        // Cleared before the level check, so a later handler will not show the indicator again
        // even when nothing is hidden here.
        _visible = false;
        if (GUIManager.Instance == null || GameManager.Instance == null || GameManager.Instance.CurrentLevel == null || GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
        {
            return;
        }

        GUIManager.Instance.HideGCIndicator();
        GCDonationIndicator = null;
    }
}
