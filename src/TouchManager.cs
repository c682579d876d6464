using System.Collections;

using UnityEngine;

/// <summary>
/// Singleton that manages all touch based inputs. Converts into mouse tap if you play on desktop.
/// </summary>
public class TouchManager : MonoBehaviour
{
    public static bool _allowMultiTap;


    //Singleton
    static TouchManager s_Instance = null;

    //public accessor to static instance variable,
    public static TouchManager Instance
    {
        get { return s_Instance; }
    }


    ///Singleton creation.
    bool CreateSingleton()
    {
        if (s_Instance != null)
        {
            Destroy(gameObject);
            return false;
        }

        ToolKit.DontDestroyOnLoad(gameObject);
        s_Instance = this;

        return true;
    }

    public bool isDebug;

    /// <summary>
    /// Gets a value indicating whether this instance is pressed (not over UI).
    /// </summary>
    /// <value><c>true</c> if this instance is pressed; otherwise, <c>false</c>.</value>
    public bool IsPressed { get { return isPressed; } }

    /// <summary>
    /// Gets a value indicating whether this instance is held.
    /// </summary>
    /// <value><c>true</c> if this instance is held; otherwise, <c>false</c>.</value>
    public bool IsHeld { get { return isHeld; } }

    /// <summary>
    /// Gets the held timer.
    /// </summary>
    /// <value>The held timer.</value>
    public float HeldTimer { get { return heldTimer; } }

    /// <summary>
    /// Gets the mouse position on enter.
    /// </summary>
    /// <value>The mouse position on enter.</value>
    public Vector3 MousePosOnEnter { get { return mousePosOnEnter; } }

    /// <summary>
    /// Gets the mouse position on release.
    /// </summary>
    /// <value>The mouse position on release.</value>
    public Vector3 MousePosOnRelease { get { return mousePosOnRelease; } }

    /// <summary>
    /// Gets the mouse position on held.
    /// </summary>
    /// <value>The mouse position on held.</value>
    public Vector3 MousePosOnHeld { get { return mousePosOnHeld; } }

    /// <summary>
    /// Gets the last mouse position on held.
    /// </summary>
    /// <value>The last mouse position on held.</value>
    public Vector3 LastMousePosOnHeld { get { return lastMousePosOnHeld; } }

    /// <summary>
    /// Last ground raycast's hit data.
    /// </summary>
    RaycastHit hitGround = new RaycastHit();

    public Vector3 HitPointGround
    {
        get { return hitGround.point; }
    }

    public RaycastHit HitDataGround
    {
        get { return hitGround; }
    }

    /// <summary>
    /// Last raycast's hit point.
    /// </summary>
    public Vector3 HitPoint
    {
        get { return hit.point; }
    }

    /// <summary>
    /// Last raycast's hit point on release.
    /// </summary>
    public Vector3 HitPointOnRelease
    {
        get { return hitOnRelease.point; }
    }

    /// <summary>
    /// Last raycast's hit point while held.
    /// </summary>
    public Vector3 HitPointOnHeld
    {
        get { return GetHitpoint(mousePosOnHeld, ToolKit.GroundLayerMask); }
    }

    /// <summary>
    /// Last raycast's hit data.
    /// </summary>
    public RaycastHit HitData
    {
        get { return hit; }
    }

    public RaycastHit HitOnReleaseData
    {
        get { return hitOnRelease; }
    }

    public void OverrideHitData(RaycastHit overrideHit)
    {
        hit = overrideHit;
    }

    //Flags
    bool isPressed;
    bool isHeld;
    float heldTimer;

    //Inputs
    Vector3 mousePosOnEnter;
    Vector3 mousePosOnRelease;
    Vector3 mousePosOnHeld;
    Vector3 lastMousePosOnHeld;

    float multitapDelay;

    [System.NonSerialized]
    public int layerGUI;
    public GameObject hitObject;
    //Public inspector variables
    public LayerMask Mask;

    //private vars
    RaycastHit hit;
    RaycastHit hitOnRelease;
    Ray ray;
    Ray rayOnRelease;

    //Target manager
    public GameObject heldObject;

    // delegate implementation for when there is a press
    public static System.Action<GameObject> onPress;
    // delegate implementation for when there is a release event
    public static System.Action<GameObject> onRelease;
    // delegate caller for when we show or hide hud
    public static System.Action onHudShowHide;
    public static System.Action onTouchMovesCamera;

    [System.NonSerialized]
    public bool TouchOnGUI;

    private bool m_touchDisabled;
    private Coroutine m_timedEnableRoutine;

    // Use this for initialization
    void Awake()
    {
        // A duplicate instance has already destroyed its own GameObject, so it must not set up
        // fields or subscribe to onTouchMovesCamera.
        if (!CreateSingleton()) { return; }
        mousePosOnEnter = Vector3.zero;
        mousePosOnRelease = Vector3.zero;
        mousePosOnHeld = Vector3.zero;

        // Layer index used to build the bit mask for the interface-only raycast. For example,
        // layer 5 gives the mask 1 << 5 = 32.
        layerGUI = LayerMask.NameToLayer("NGUI");

        // A camera-moving touch clears heldObject, so the current hold no longer sends OnHeld or
        // OnRelease to that object.
        onTouchMovesCamera += OnTouchMovesCamera;

        if (isDebug) { Debug.Log(this + " Created"); }
    }

    void OnDestroy()
    {
        // Only the registered instance clears the static reference and unsubscribes. A destroyed
        // duplicate never subscribed and must leave the live singleton in place.
        if (s_Instance == this)
        {
            s_Instance = null;
            onTouchMovesCamera -= OnTouchMovesCamera;
        }
    }

    void OnTouchMovesCamera()
    {
        heldObject = null;
    }

    /// <summary>
    /// Returns true only when a world object on Mask is hit. A hit on the interface layer sets
    /// TouchOnGUI and returns false, so presses on interface elements never reach scene objects.
    /// </summary>
    bool PerformRayCast(Vector3 touchPos)
    {
        if (Camera.main == null)
        {
            return false;
        }
        int guiLayerMask = 1 << layerGUI;
        if (GUIManager.Instance != null && GUIManager.Instance.uiCamera != null)
        {
            ray = GUIManager.Instance.uiCamera.ScreenPointToRay(touchPos);
            if (Physics.Raycast(ray, Mathf.Infinity, guiLayerMask))
            {
                TouchOnGUI = true;
                return false;
            }
        }
        TouchOnGUI = false;

        // The active tooltip is closed only when the touch falls on the world, not on the
        // interface.
        if (HUDElementTooltip.tooltipInstance != null)
        {
            HUDElementTooltip.tooltipInstance.Deactivate();
        }

        ray = Camera.main.ScreenPointToRay(touchPos);

        // The ground hit is stored separately from the Mask hit, so HitPointGround stays current
        // even when no touchable object is under the finger.
        Physics.Raycast(ray, out hitGround, Mathf.Infinity, ToolKit.GroundLayerMask);

        return Physics.Raycast(ray, out hit, Mathf.Infinity, Mask);
    }
    bool PerformRayCastOnRelease(Vector3 touchPos)
    {
        if (Camera.main == null)
        {
            return false;
        }
        int guiLayerMask = 1 << layerGUI;
        if (GUIManager.Instance != null && GUIManager.Instance.uiCamera != null)
        {
            rayOnRelease = GUIManager.Instance.uiCamera.ScreenPointToRay(touchPos);
            if (Physics.Raycast(rayOnRelease, Mathf.Infinity, guiLayerMask))
            {
                TouchOnGUI = true;
                return false;
            }
        }
        TouchOnGUI = false;

        rayOnRelease = Camera.main.ScreenPointToRay(touchPos);

        RaycastHit releaseHit;
        // This unmasked raycast records whatever collider is under the release point in hitObject,
        // independent of Mask.
        if (Physics.Raycast(rayOnRelease, out releaseHit)) // NGUI_DA: 0020
        {
            hitObject = releaseHit.collider.gameObject;
        }
        else
        {
            hitObject = null;
        }

        Physics.Raycast(rayOnRelease, out hitGround, Mathf.Infinity, ToolKit.GroundLayerMask);

        return Physics.Raycast(rayOnRelease, out hitOnRelease, Mathf.Infinity, Mask);
    }

    /// <summary>
    /// Tests the ray only against the colliders of the buildings being moved, because those
    /// buildings are inactive and an ordinary scene raycast would not find them. Entries without a
    /// collider are skipped.
    /// </summary>
    bool PerformRayCastForMovingBuilding(Vector3 touchPos)
    {
        if (Camera.main == null)
        {
            return false;
        }

        if (!BuildingManager.Instance.IsBuildingBeingMoved())
        {
            return false;
        }
        int guiLayerMask = 1 << layerGUI;
        if (GUIManager.Instance != null && GUIManager.Instance.uiCamera != null)
        {
            ray = GUIManager.Instance.uiCamera.ScreenPointToRay(touchPos);
            if (Physics.Raycast(ray, Mathf.Infinity, guiLayerMask))
            {
                TouchOnGUI = true;
                return false;
            }
        }
        TouchOnGUI = false;

        ray = Camera.main.ScreenPointToRay(touchPos);

        for (int i = 0, cnt = BuildingManager.Instance.MovedBuildings.Count; i < cnt; i++)
        {
            Collider coll = BuildingManager.Instance.MovedBuildings[i].cachedCollider;
            if (!coll)
            {
                continue;
            }

            // The first building collider hit wins, and its data goes into hit, the field read by
            // HandleInitialPress.
            if (coll.Raycast(ray, out hit, Mathf.Infinity))
            {
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// When nothing on the mask is hit, this returns (0, -10000, 0) rather than zero, so callers
    /// can tell a miss from a hit at the origin.
    /// </summary>
    Vector3 GetHitpoint(Vector3 touchPos, LayerMask mask)
    {
        if (Camera.main == null)
        {
            return Vector3.zero;
        }

        Ray tmpRay = Camera.main.ScreenPointToRay(touchPos);

        RaycastHit tmpHit;
        if (Physics.Raycast(tmpRay, out tmpHit, Mathf.Infinity, mask))
        {
            return tmpHit.point;
        }
        return new Vector3(0, -10000, 0);
    }

    /// <summary>
    /// Disabling touch also blocks NGUI input. TimedEnable clears the local block after 2 seconds.
    /// </summary>
    internal void SetEnabled(bool state)
    {
        m_touchDisabled = !state;
        UICamera.inputDisabled = !state;
        if (m_touchDisabled)
            m_timedEnableRoutine = StartCoroutine(TimedEnable());
        else if (m_timedEnableRoutine != null)
        {
            StopCoroutine(m_timedEnableRoutine);
            m_timedEnableRoutine = null;
        }
    }

    /// <summary>
    /// Only m_touchDisabled is cleared here. UICamera.inputDisabled is left as SetEnabled set it.
    /// </summary>
    IEnumerator TimedEnable()
    {
        yield return new WaitForSeconds(2f);
        m_touchDisabled = false;
        if (SpaceWeaponCamera.Instance != null)
        {
            SpaceWeaponCamera.Instance.RestoreMainCam();
        }
    }

    public bool isEnabled = true;

    /// <summary>
    /// Update method computes the touch state and calls onPress, onHold and onReleas automatically
    /// </summary>
    public void Update()
    {
        // if we touch too early when we are loading up the game
        if (m_touchDisabled) { return; }

        // The editor, Windows players and web players read the mouse. Every other platform reads
        // touches.
        if (Application.isEditor || Application.platform == RuntimePlatform.WindowsPlayer || Application.isWebPlayer)
        {
            UpdateDesktop();
        }
        else
        {
            UpdateMobile();
        }

        // Press state is split into four cases by isPressed and isHeld. isPressed follows the raw
        // input, and isHeld is set only after HandleInitialPress runs, so the first frame of a
        // press sees pressed but not yet held.
        if (isPressed && false == isHeld && !GUIManager.Instance.loadingSreenIsOn)		//actual start of press and hold
        {
            HandleInitialPress();

        }
        else if (BattleControl.cardDrag && !isPressed && isHeld && !GUIManager.Instance.loadingSreenIsOn)
        {
            HandleInitialPress(true);
        }
        else if (isPressed && isHeld && !GUIManager.Instance.loadingSreenIsOn)		//press and held
        {
            heldTimer += Time.deltaTime;
            if (heldObject)
            {
                TouchableObject t = heldObject.GetComponent<TouchableObject>();

                if (t)
                {
                    t.OnHeld();
                }
                else
                {
                    heldObject.SendMessage("OnHeld", SendMessageOptions.DontRequireReceiver);		//Script exisitng in target object
                }
            }
        }
        else if (!isPressed && isHeld && !GUIManager.Instance.loadingSreenIsOn)	//release
        {
            // The release raycast refreshes hitObject, hitGround and hitOnRelease before onRelease
            // fires, so listeners can read them from the handler.
            PerformRayCastOnRelease(mousePosOnRelease);

            if (null != onRelease)
            {
                onRelease(heldObject);
            }

            if (heldObject)
            {
                TouchableObject t = heldObject.GetComponent<TouchableObject>();

                if (t)
                {
                    t.OnRelease();
                }
                else
                {
                    heldObject.SendMessage("OnRelease", SendMessageOptions.DontRequireReceiver);		//Script exisitng in target object
                }
            }

            // Clearing heldObject and isHeld here ends the hold. Without it the release branch
            // would run again on the next frame.
            heldObject = null;
            isHeld = false;
            heldTimer = 0;
        }
        else if (!isPressed && !isHeld && GUIManager.Instance && !GUIManager.Instance.loadingSreenIsOn)		//nothing pressed
        {
            mousePosOnEnter = Vector3.zero;
            mousePosOnRelease = Vector3.zero;
            mousePosOnHeld = Vector3.zero;
            lastMousePosOnHeld = Vector3.zero;
            heldTimer = 0;
        }


    }
    void UpdateDesktop()
    {
        // Mouse button 0 stands in for a single touch. Down and up each record their screen
        // position once.
        if (Input.GetMouseButtonDown(0))
        {
            isPressed = true;
            mousePosOnEnter = Input.mousePosition;
        }
        else if (Input.GetMouseButtonUp(0))
        {
            isPressed = false;
            mousePosOnRelease = Input.mousePosition;
        }

        // Positions are tracked only after a press has become a hold. The previous value moves to
        // lastMousePosOnHeld, which gives a per-frame delta.
        if (isHeld)
        {
            lastMousePosOnHeld = mousePosOnHeld;
            mousePosOnHeld = Input.mousePosition;
        }
    }
    void UpdateMobile()
    {
        //Handle Touchs
        for (int i = 0; i < Input.touchCount; i++)
        {
            if (Input.GetTouch(i).phase == TouchPhase.Began)
            {
                isPressed = true;
                mousePosOnEnter = Input.GetTouch(i).position;
            }
            else if (Input.GetTouch(i).phase == TouchPhase.Ended)
            {
                isPressed = false;
                mousePosOnRelease = Input.GetTouch(i).position;
            }

            if (isHeld)
            {
                lastMousePosOnHeld = mousePosOnHeld;
                mousePosOnHeld = Input.GetTouch(i).position;
            }
        }
    }
    /// <summary>
    /// Toggles the HUD. On the map panel it only raises onHudShowHide and leaves showing and hiding
    /// to the listeners.
    /// </summary>
    internal void HideAllGui()
    {
        if (GUIManager.Instance == null || HUDPanel.instance == null)
        {
            return;
        }

        if (GUIManager.Instance != null && GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.MAP)
        {
            if (onHudShowHide != null)
            {
                onHudShowHide();
            }

            multitapDelay = 1;
            return;
        }

        // The HUD's active state decides the direction of the toggle. The layer is shown or hidden
        // only outside the player's own stronghold.
        if (NGUITools.GetActive(HUDPanel.instance))
        {
            GUIManager.Instance.HideHUD();
            GUIManager.Instance.HideIndicators();

            // if its not in state stronghold
            if (!GameManager.Instance.IsInPlayerStronghold())
                HUDPanel.instance.ShowLayer(HUDPanel.instance.CurrentLayer, false);

            multitapDelay = 1;
        }
        else
        {
            if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.MAP)
            {
                if (onHudShowHide != null)
                    onHudShowHide();
                return;
            }

            GUIManager.Instance.ShowHUD();
            GUIManager.Instance.ShowIndicators();

            if (!GameManager.Instance.IsInPlayerStronghold())
            {
                HUDPanel.instance.ShowLayer(HUDPanel.instance.CurrentLayer, true);

                // In an enemy stronghold the battle HUD is restored, and onLeaderSpawned is raised
                // again when a leader already exists.
                if (HUDPanel.instance.CurrentLayer == HUDPanel.Layer.ENEMY_STRONGHOLD)
                {
                    GUIManager.Instance.ShowBattleHud();

                    if (SquadManager.Instance.IsLeaderSpawned && SquadManager.onLeaderSpawned != null)
                        SquadManager.onLeaderSpawned();
                }
            }

            multitapDelay = 1;
        }
    }

    /// <summary>
    /// Handles the initial press. Triggers the <see cref="TouchManager.onPress"/> delegate
    /// and the attached <see cref="TouchableObject"/> OnPress event.
    /// </summary>
    void HandleInitialPress(bool releasePos = false)
    {
        // The moving-building raycast is tried first, and the normal raycast runs only if it finds
        // nothing, so a dragged building takes priority over objects behind it.
        bool resultOk = false;
        // if a building is moved we need to obtaint its colliders, as the building itself is inactive and we cant get them with the
        // normal ray cast
        if (BuildingManager.Instance.IsBuildingBeingMoved())
        {
            resultOk = PerformRayCastForMovingBuilding(releasePos ? mousePosOnRelease : mousePosOnEnter);
        }

        if (!resultOk)
        {
            resultOk = PerformRayCast(releasePos ? mousePosOnRelease : mousePosOnEnter);
        }

        if (resultOk)
        {
            // if touched UI hide the building info
            // (behind UI && no UI)
			bool avoid = false;
            if (GUIManager.Instance != null)
            {
                GUIManager.Instance.CloseRadialMenu();
                GUIManager.Instance.CloseUnlockDialog();
                // While any of these panels is open, the press does not pick a held object and
                // raises neither onPress nor the object's OnPress.
                if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.BUILDING_INFO_WINDOW ||
                    GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.SETTINGS ||
                    GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.TOPLISTS ||
                    GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.USESKULLSDIALOG ||
                    GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.BATTLELOG ||
                    GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.CONSTRUCTION_MENU ||
                    GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.DOLLAR_SHOP ||
                    GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.FACEBOOKLOGIN ||
                    GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.RANDOM_PVP_BATTLE ||
                    GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.YESNO)
                {
                    avoid = true;
                }
                
                // A press away from the interface closes the current in-game panel, except the
                // chat window.
                if (!UICamera.isOverUI && GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.CHAT_WINDOW)
                {
                    GUIManager.Instance.HideCurrentInGamePanel();
                }
            }
            
            if (!avoid)
            {
                // hit may come from either raycast. A missing collider leaves heldObject null, and
                // onPress still fires with null.
                heldObject = hit.collider ? hit.collider.gameObject : null;


                if (null != onPress)
                {
					onPress(heldObject);
                }

                if (heldObject)
                {
                    // TouchableObject gets a direct call. Other objects get a SendMessage that
                    // does not require a receiver.
                    TouchableObject t = heldObject.GetComponent<TouchableObject>(); // if NULL NGUI_DA: 0020

                    if (t)
                    {
                        t.OnPress();
                    }
                    else
                    {
                        heldObject.SendMessage("OnPress", SendMessageOptions.DontRequireReceiver);		//Script exisitng in target object
                    }
                }
            }
        }

        // These always run, even when nothing was hit, so the press becomes a hold and this method
        // is not called again until release.
        heldTimer = 0;
        // Hold tracking starts at the press point, or at the release point for a card drop, so the
        // first held delta is zero.
        mousePosOnHeld = lastMousePosOnHeld = !releasePos ? mousePosOnEnter : mousePosOnRelease;
        isHeld = true;
    }
}
