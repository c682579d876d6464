/*
 * Event shop building that cannot be attacked. Start builds a hidden sparkle effect, fixes the
 * level at 1, adds an event duration bar and disables the collider outside the player's own
 * stronghold. Each frame, Update shows a bouncing indicator while an event runs and has not been
 * seen. LateUpdate keeps that indicator over the building on screen, and OnDestroy and OnDisable
 * hide it again. Pressing the building plays the sparkles before the base press handling.
 */
using System;
using System.Reflection;
using UnityEngine;

public class BuildingSpecialShop : Building {
    private GameObject specialIndicator;
    public float SpecialIndicatorHeight = 5.5f;

    private GameObject eventBar;
    public GameObject sparkleSource;
    private GameObject sparkleObj;
    private ParticleSystem sparkles;

    public bool specialIndicatorVisible() {
        // True only while an indicator exists and its object is active.
        return specialIndicator != null && specialIndicator.activeSelf;
    }

    public override bool Attackable(bool consumable = false) {
        return false;
    }

    public override void Start() {
        // Caches the world position once at start.
        position = cachedTransform.position;

        // create the event sparkle object
        if (sparkleSource) {
            sparkleObj = Instantiate(sparkleSource, transform.position, transform.rotation ) as GameObject;
            if (sparkleObj) {
                // The particle system is expected on the sparkle object's first child.
                Transform child = sparkleObj.transform.GetChild(0);
                if (child) 
                    sparkles = child.GetComponent<ParticleSystem>();
            }
        }
        // Sparkles stay stopped and hidden until the building is pressed.
        if (sparkles && sparkleObj) {
            sparkles.Stop();
            sparkleObj.SetActive(false);
        }
        // set the level and mark as activated
        Level = 1;
        buildable = true;
        // create the event duration bar
        UIPanel panel = GUIManager.Instance.AddEventDurationBar();
        if (panel) {
            EventDurationBarStronghold hudScript = panel.GetComponent<EventDurationBarStronghold>();
            if (hudScript) {
                // The bar is told which building it belongs to; eventBar keeps its object so
                // OnDestroy can remove it.
                hudScript.building = this;
                eventBar = hudScript.gameObject;
            }
        }
        // set the collider
        if (GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD) {
            // When visiting a level other than the player's stronghold, the collider is disabled
            // so the shop cannot be tapped, and it is marked as a friend's building.
            cachedCollider.enabled = false;
            friendBuilding = true;
        } else {
            friendBuilding = false;
        }
        Initialized = true;
    }

    protected override void Update () {
        // Re-shows the indicator whenever it is hidden while an unseen event is running in the
        // player's stronghold.
        if (!specialIndicatorVisible() && GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD
            && GameManager.Instance.isEventRunning && !GameManager.Instance.eventSeen)
        {
            ShowSpecialIndicator(true);
        }
    }

    protected override void LateUpdate() {
        base.LateUpdate();
        
        if (specialIndicatorVisible()) {
            Vector3 pos = cachedTransform.position;
            // Projects a point SpecialIndicatorHeight units above the building to the screen and
            // drops the depth so the UI element sits at z 0.
            Vector3 indPos = ToolKit.GetPositionOnScreen(pos + Vector3.up * SpecialIndicatorHeight);
            specialIndicator.gameObject.transform.localPosition = new Vector3(indPos.x, indPos.y, 0);
        }
    }

    internal void ShowSpecialIndicator(bool show) {
        // Indicators exist only in the player's stronghold; a missing GameManager or level is also
        // a no-op.
        if (GameManager.Instance == null || GameManager.Instance.CurrentLevel == null || GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD) {
            return;
        }
        if (show) {
            // An existing indicator is reused instead of adding another one.
            if (specialIndicator == null) {
                specialIndicator = GUIManager.Instance.AddSpecialIndicator();
            }
            if (specialIndicator) {
                NGUITools.SetActive(specialIndicator, true);

				TweenScale scaleTween = null;

                scaleTween = specialIndicator.GetComponent<TweenScale>();

                if (scaleTween == null) {
					scaleTween = specialIndicator.AddComponent<TweenScale>();
                }
				if (scaleTween != null) {
					// Pulses between 0.85 and 1.25 scale over one second, ping-ponging, after a
					// random delay of 0.5 to 1 second.
					scaleTween.from     = new Vector3(0.85f, 0.85f, 0.85f);
					scaleTween.to       = new Vector3(1.25f, 1.25f, 1.25f);
					scaleTween.duration = 1f;
					scaleTween.style    = UITweener.Style.PingPong;
					scaleTween.method   = UITweener.Method.BounceOut;
					scaleTween.ResetToBeginning();
					scaleTween.enabled  = true;   
					scaleTween.delay    = UnityEngine.Random.Range(0.5f, 1.0f);
				}
            }
        } else {
            GUIManager.Instance.HideSpecialIndicator();
            // The reference is dropped so the next show fetches an indicator from GUIManager
            // again.
            specialIndicator = null;
        }
    }

    public override void OnDestroy() {
        if (eventBar) {
            Destroy(eventBar);
        }
        if (GUIManager.Instance) {
            GUIManager.Instance.HideSpecialIndicator();
        }
        specialIndicator = null;
        base.OnDestroy();
    }

    public override void OnDisable() {
        base.OnDisable();
        if (GUIManager.Instance) {
            GUIManager.Instance.HideSpecialIndicator();
        }
        specialIndicator = null;
    }



    [ObfuscationAttribute(Feature = "renaming")]
    public override void OnPress() {
        // Starts the sparkles before the base press handling runs.
        if (sparkles && sparkleObj) {
            sparkleObj.SetActive(true);
            sparkles.Play();
        }
        base.OnPress();
    }
}
