/*
 * Drives a building's info and upgrade panel: when ParentBuilding is assigned, from Start via the
 * current in-game BuildingPanel, Initialize finds the child widgets by hierarchy path, sets the
 * unlock header for the building type and enables or greys the upgrade button, and UpdateBuilding
 * then fills the title, description, level, price or instant-finish cost, the unlock list and the
 * stat bars. The stat bars share the BarList slots, filled in order either through SetInfo's
 * returned index or through the BarCount counter. Initialize must run before UpdateBuilding,
 * because the update methods write into the labels, grid and bars that Initialize looks up. The
 * panel subscribes to BuildingManager.onBuildingUpgraded and to click events so it can refresh
 * itself, and OnDestroy removes those handlers and destroys the preview image generator.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DeltaDNA;
using UnityEngine;

public class BuildingInfoPanel : MonoBehaviour
{
    /// <summary>
    /// Number of stat bar slots: it sizes BarList, bounds the Healthbar_0 to Healthbar_3 lookup in
    /// Initialize, and is the upper limit that SetInfo and the Update methods check before writing
    /// a slot.
    /// </summary>
    public const int BAR_AMOUNT = 4;
    /// <summary>
    /// Set in OnEnable and cleared in OnDisable only while it still points at this panel, so
    /// disabling an older panel never clears a newer one that has already registered.
    /// </summary>
    public static BuildingInfoPanel instance;

    private Transform mTrans;
    private UIGrid grid;
    public BuildingPanel Panel;
    public UILabel _nextLevelLabel;
    public GameObject buildingImage;
    /// <summary>
    /// Slots are filled by Initialize from the Healthbar_i children; a slot stays null when its
    /// child is not found, which is why readers check each entry before use.
    /// </summary>
    private BuildingInfoHitpoints[] BarList = new BuildingInfoHitpoints[BAR_AMOUNT];
    private Building building;
    public UILabel _priceLabel;
    public UISprite _priceImage;
    public UILabel _priceLabel_2;
    public UISprite _priceImage_2;
    public UILabel InstantUpgradeLabel;
    public UILabel InstantUpgradeTime;
    public UIButton InstantUpgradeBtn;

    public GameObject NextElement;
    public GameObject UpgradeElements;
    public GameObject InstantUpgradeElements;

    public BuildingInfoUpgradeBar InstantUpgradeBar;

    /// <summary>
    /// Its click handler is attached in UpdatePrice and removed in UnregisterEvents, and Initialize
    /// hides it while main tutorials are still pending.
    /// </summary>
    public GameObject cancelButton;     // used to descriminate between a new buildings and an upgrading building
    /// <summary>
    /// A non-null value marks InitBuilding as done; the generator is either found in the scene or
    /// instantiated there, and OnDestroy destroys its GameObject in both cases.
    /// </summary>
    public GameObjectImageGenerator buildingImageGenerator;

    public GameObject UnlockItemTxtObj = null;
    public UILabel UnlockItemTxt = null;
    public UIScrollView NoticeItemScrollView = null;
    public UISprite unlockPanelBG;
    public GameObject UnlockLabelObj;
    public UILabel UnlockLabel;
    public UILabel UnlockCardLabel;
    public UILabel MaxLevelInfo;

    private UILabel Level;
    private UILabel m_currentLevel;
    private UILabel Info;
    private UILabel UpgradeTime;
    private UILabel Statistics;
    /// <summary>
    /// Next free bar index used by UpdateHitpoints, UpdateStorage, UpdateFlow, UpdateQueue,
    /// UpdateRange and UpdateDamage; UpdateHitpoints resets it to 1 and each of the others advances
    /// it once per bar it fills.
    /// </summary>
    private int BarCount;
    /// <summary>
    /// Looked up by name in Start; OnEnable uses it to show the resources again when the panel is
    /// re-enabled.
    /// </summary>
    private GameObject commonPurchaseBarObj;
    public UpgradeButton upgradeButton;

    /// <summary>
    /// Changing the building rebinds the whole panel. The handler is removed before it is added, so
    /// switching buildings never leaves two subscriptions. Initialize runs before UpdateBuilding
    /// because the latter writes into the widgets the former finds. Assigning the same building
    /// again does nothing. Both methods read the building's fields, so the value is expected to be
    /// a real building.
    /// </summary>
    public Building ParentBuilding
    {
        get
        {
            return this.building;
        }
        set
        {
            if (this.building != value)
            {
                BuildingManager.onBuildingUpgraded -= UpgradeFinished;
                this.building = value;
                this.Initialize();
                this.UpdateBuilding();
                BuildingManager.onBuildingUpgraded += UpgradeFinished;
            }
        }
    }

    /// <summary>
    /// Caches the transform on first use so the many FindChild lookups in Initialize reuse one
    /// reference.
    /// </summary>
    public Transform cachedTransform
    {
        get
        {
            if (mTrans == null)
                mTrans = transform;

            return mTrans;
        }
    }

    /// <summary>
    /// True only while an upgrade button was found and it is waiting for the player to confirm.
    /// </summary>
    public bool isInUpgradeConfirmation 
    { 
        get
        {
            return upgradeButton != null && upgradeButton.RequestConfirmation;
        }
    }

    /// <summary>
    /// On the first activation Unity runs OnEnable before Start, so commonPurchaseBarObj is still
    /// null here and Start makes the same call; on later re-enables this branch shows the resources
    /// again.
    /// </summary>
    private void OnEnable()
    {
        instance = this;

        if(commonPurchaseBarObj)
        {
            commonPurchaseBarObj.GetComponent<CommonPurchaseBar>().VisibleResource(true);
        }
    }

    private void OnDisable()
    {
        if (instance == this)
            instance = null;
    }

    /// <summary>
    /// Turns on the mouse and touch camera components under the image generator only while
    /// buildingImage is being dragged; OnDragEnd turns them off again.
    /// </summary>
    private void OnDragStart(GameObject button)
    {
        if (buildingImageGenerator == null || buildingImageGenerator.gameObject == null)
        {
            return;
        }

        buildingImageGenerator.gameObject.GetComponentInChildren<RtsCameraMouse>().enabled = true;
        buildingImageGenerator.gameObject.GetComponentInChildren<RtsCameraTouch>().enabled = true;
    }

    /// <summary>
    /// Also called with a null argument from InitBuilding so that the camera components start
    /// disabled.
    /// </summary>
    private void OnDragEnd(GameObject button)
    {
        if (buildingImageGenerator == null || buildingImageGenerator.gameObject == null)
        {
            return;
        }

        buildingImageGenerator.gameObject.GetComponentInChildren<RtsCameraMouse>().enabled = false;
        buildingImageGenerator.gameObject.GetComponentInChildren<RtsCameraTouch>().enabled = false;
    }

    // Use this for initialization
    private void Start()
    {
        UIPanel inGameBuildings = GUIManager.Instance.GetCurrentInGameWindow();
        if (inGameBuildings == null)
            return;
        
        Panel = inGameBuildings.GetComponent<BuildingPanel>();
        if (Panel)
        {
            ParentBuilding = Panel.ParentBuilding;
        }

        if (_nextLevelLabel != null)
        {
            _nextLevelLabel.text = Language.Get("INFO_NEXT_LEVEL", "Text");
        }

        if (InstantUpgradeBtn != null)
        {
            // Copies this building's type into the tutorial descriptor on the instant-upgrade
            // button.
            TutorialElement element = InstantUpgradeBtn.GetComponent<TutorialElement>();
            if (element != null)
            {
                element.descriptor.buildingType = building.buildingType;
            }
        }

        // The purchase bar is found by GameObject name anywhere in the scene, not under this
        // panel.
        commonPurchaseBarObj = GameObject.Find("BuildingPurchaseBar");
        if (commonPurchaseBarObj)
        {
            commonPurchaseBarObj.GetComponent<CommonPurchaseBar>().VisibleResource(true);
        }
    }

    // bind the building with the imageGenerator and create the image
    private void InitBuilding(){

        // don't reinit
        if (buildingImageGenerator != null) {
            return;
        }

        if (ParentBuilding == null) {
            return;
        }

        buildingImageGenerator = GameObject.FindObjectOfType<GameObjectImageGenerator>();
        if (buildingImageGenerator == null) {

            UnityEngine.Object scrollImage = Resources.Load("GUI/GameObjectImage");
            if (scrollImage) {
                GameObject scrollImageObject = (GameObject)UnityEngine.Object.Instantiate(scrollImage, new Vector3(10000, 10000, 10000), Quaternion.identity);

                // fix the object to the center of the cameras view (in the scrollpanel)
                if (ParentBuilding) {

                    buildingImageGenerator = scrollImageObject.GetComponent<GameObjectImageGenerator>();
                    if (buildingImageGenerator) {

                        // A newly created generator gets this background colour with alpha 0.5. A
                        // reused one, set below, gets the three-component Color, whose alpha is 1.
                        buildingImageGenerator.BackgroundColor = new Color(69.0f/255.0f, 101.0f/255.0f, 123.0f/255.0f, 0.5f);
                        buildingImageGenerator.SetBuilding(ParentBuilding);
                    }
                }

            } else {
                Debug.LogError("Missing GameObjectImage generator texture!");
            }
        }else if (ParentBuilding)
        {
            buildingImageGenerator.BackgroundColor = new Color(69.0f/255.0f, 101.0f/255.0f, 123.0f/255.0f);
            buildingImageGenerator.SetBuilding(ParentBuilding);
        }

        // building and ParentBuilding are the same field; this guard stops the bar and drag setup
        // below when no building is bound.
        if (!building) {
            Debug.LogWarning("Building not set");
            return;
        }

        // assign data to the bars
        for (int i = 0; i < 4; ++i) {
            if (BarList[i] != null) {
                BarList[i].building = building;
            }
        }

        for (int i = 0; i < 4; ++i) {
            if (BarList[i] != null) {
                BarList[i].building = building;
            }
        }

        // UIEventListener.Get returns the listener on buildingImage, adding one if needed; plain
        // assignment replaces any earlier drag handlers instead of stacking them.
        UIEventListener.Get(buildingImage).onDragStart = OnDragStart;
        UIEventListener.Get(buildingImage).onDragEnd = OnDragEnd;
        OnDragEnd(null);
    }

    /// <summary>
    /// Destroys the generator's GameObject even when it was found in the scene rather than created
    /// here, then removes every handler this panel registered.
    /// </summary>
    void OnDestroy(){

        if (buildingImageGenerator){
            GameObject.Destroy(buildingImageGenerator.gameObject);
        }

        UnregisterEvents();
    }

    /// <summary>
    /// Removing a delegate that was never added is a no-op in C#, so this is safe to call even if
    /// UpdatePrice never ran.
    /// </summary>
    void UnregisterEvents(){
    
        if (InstantUpgradeBtn != null)
        {
            UIEventListener.Get(InstantUpgradeBtn.gameObject).onClick -= this.FinishUpgrade;
        }
        BuildingManager.onBuildingUpgraded -= UpgradeFinished;
        
        if(cancelButton){
            UIEventListener.Get(cancelButton).onClick -= OnCancelClicked;
        }
    }

    private void Initialize()
    {
        // InitBuilding runs first so that the preview image exists before the widgets are looked
        // up.
        InitBuilding();

        // Default unlock header: background shown and label object hidden. Each recognised
        // building type below switches to the label and sets its texts; any other type keeps this
        // default.
        unlockPanelBG.enabled = true;
        UnlockLabelObj.SetActive(false);

        if(BuildingManager.IsBarracks(building.buildingType)){

            unlockPanelBG.enabled = false;
            UnlockLabelObj.SetActive(true);
            UnlockLabel.text = Language.Get("BUILDING_UNLOCK_HANGAR", "Sheet1");
            UnlockCardLabel.text = Language.Get("BUILDING_UNLOCK_SQUAD_BLUEPRINT", "Sheet1");
        }
        else if(BuildingManager.IsMadAlchemist(building.buildingType)){

            unlockPanelBG.enabled = false;
            UnlockLabelObj.SetActive(true);
            UnlockLabel.text = Language.Get("BUILDING_UNLOCK_TACTIC", "Sheet1");
            UnlockCardLabel.text = Language.Get("BUILDING_UNLOCK_WEAPON_BLUEPRINT", "Sheet1");
        }
        else if(BuildingManager.IsLeadersLounge(building.buildingType)){

            unlockPanelBG.enabled = false;
            UnlockLabelObj.SetActive(true);
            UnlockLabel.text = Language.Get("BUILDING_UNLOCK_LEADER", "Sheet1");
            UnlockCardLabel.text = Language.Get("BUILDING_UNLOCK_LEADER_BLUEPRINT", "Sheet1");
        }
        else if(BuildingManager.IsBlacksmith(building.buildingType)){

            unlockPanelBG.enabled = false;
            UnlockLabelObj.SetActive(true);
            UnlockLabel.text = Language.Get("BUILDING_UNLOCK_RESEARCH_CENTER", "Sheet1"); 
            UnlockCardLabel.text = Language.Get("BUILDING_UNLOCK_SQUAD_BLUEPRINT", "Sheet1");
        }
        else if(BuildingManager.IsMansion(building.buildingType) ||
            BuildingManager.IsGoldStorage(building.buildingType) ||
            BuildingManager.IsRumStorage(building.buildingType) ||
            BuildingManager.IsRaidCamp(building.buildingType) ||
            BuildingManager.IsDistillery(building.buildingType)){

            unlockPanelBG.enabled = false;
            UnlockLabelObj.SetActive(true);
            // For these types only the card line is shown; the main unlock label is cleared.
            UnlockLabel.text = string.Empty;
            UnlockCardLabel.text = Language.Get("BUILDING_UNLOCK_SQUAD_BLUEPRINT", "Sheet1");
        }

        // Reused for every child lookup below; each result is checked for null because the panel
        // prefab may not contain every path.
        Transform _R = null;    // temporary

        _R = cachedTransform.FindChild("Contents/Info/Content/Info Text");
        if (_R != null)
        {
            Info = _R.GetComponent<UILabel>();
        }

        // statistics
        for (int i = 0; i < BAR_AMOUNT; ++i)
        {
            // Each bar found is hidden here, and SetInfo re-activates only the slots it fills. For
            // example, a building showing only hitpoints and XP uses slots 0 and 1, so slots 2 and
            // 3 stay hidden.
            _R = cachedTransform.FindChild("Contents/UpgradePanel/content/Healthbar_" + i);
            if (_R != null)
            {
                NGUITools.SetActive(_R.gameObject, false);
                BarList[i] = _R.GetComponent<BuildingInfoHitpoints>();
                if (building)
                {
                    BarList[i].building = building;
                }
            }
        }

        _R = cachedTransform.FindChild("Contents/Info/Content/Level_Label");
        if (_R != null)
        {
            Level = _R.GetComponent<UILabel>();
        }

        // This Statistics label under UpgradePanel becomes m_currentLevel, which UpdateBuilding
        // fills with the same level text as Level.
        _R = cachedTransform.FindChild("Contents/UpgradePanel/content/Statistics");
        if (_R != null)
        {
            m_currentLevel = _R.GetComponent<UILabel>();
        }

        // upgrade panel
        _R = cachedTransform.FindChild("Contents/UpgradePanel/content/Upgrade/Button");
        if (_R != null)
        {
            upgradeButton = _R.GetComponent<UpgradeButton>();
            if (upgradeButton)
            {
                upgradeButton.InfoPanel = this;
                // Event-class buildings also lose the upgrade pane, so they show no upgrade
                // controls.
                if (!building || building.buildingClass == eBuildingClass.EVENT)     // disable the upgrade elements pane on unpurchased buildings
                {
                    NGUITools.SetActive(upgradeButton.transform.parent.gameObject, false);
                }
            }
        }

        _R = cachedTransform.FindChild("Contents/UpgradePanel/content/Upgrade/UpgradeTime");
        if (_R != null)
        {
            UpgradeTime = _R.GetComponent<UILabel>();
        }


        _R = cachedTransform.FindChild("Contents/UnLockPanel/content/Statistics");
        if (_R != null)
        {
            Statistics = _R.GetComponent<UILabel>();
        }

        _R = cachedTransform.FindChild("Contents/UnLockPanel/content/Panel/Drag/Panel/Grid");
        if (_R != null)
        {
            grid = _R.GetComponent<UIGrid>();
        }

        string errorMessage = string.Empty;
        // Checks whether the next level (Level + 1) can be built. On failure the button is
        // disabled, its icon is greyed and the method returns early, so the raid-camp lock and the
        // cancel-button hiding below are skipped.
        bool canBuild = BuildingManager.Instance.CanBuild(building.buildingType, building.Level + 1, ref errorMessage, true);
        if (!canBuild && upgradeButton)
        {
            upgradeButton.EnableUpgradeButton(canBuild);
            {
                UISprite icon = !upgradeButton ? null : upgradeButton.GetComponentInChildren<UISprite>();

                if (icon)
                {
                    icon.color = !canBuild ? Color.gray : Color.white;

                }
            }
            
            return;
        }

        if (building && BuildingManager.IsRaidCamp(building.buildingType))
        {
            // A raid camp stays locked from upgrading while it has an active raid mission; missing
            // Data counts as no mission.
            bool lockUpgrade = building.Data != null && building.Data.ActiveRaidMission != null;

            if (upgradeButton)
            {
                upgradeButton.EnableUpgradeButton(!lockUpgrade);
            }

            {
                // The icon tint follows the lock: gray while a mission is running, white
                // otherwise.
                UISprite icon = !upgradeButton ? null : upgradeButton.GetComponentInChildren<UISprite>();

                if (icon)
                {
                    icon.color = !lockUpgrade ? Color.white : Color.gray;

                }
            }
        }

        if(cancelButton){

            // The cancel button is hidden while main tutorials remain or while the TipBlacksmith
            // tutorial is running; otherwise its visibility is left unchanged.
            if(TutorialsManager.Instance.AnyMainTutorialsLeftToDo() || 
                TutorialsManager.Instance.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.TipBlacksmith){

                NGUITools.SetActive(cancelButton, false);
            }
        }
    }

    public void UpdateBuilding()
    {
        // Refreshes everything shown from the bound building: the texts first, then the price
        // area, the unlock list and the stat bars. It is called after binding, after an upgrade
        // event and after an instant finish.
        if (Panel)
            Panel.SetTitle(Language.Get(BuildingLocalization.GetBuildingName(building.buildingType, true), "Buildings"));
        if (Info)
            Info.text = Language.Get(BuildingLocalization.GetBuildingDescription(building.buildingType), "Buildings");
        if (Level)
        {
            // Level 0 shows nothing. For example, at level 3 the LEVEL_X text has {X} replaced by
            // "3" and is upper-cased.
            if (building.Level > 0)
                Level.text = Language.Get("LEVEL_X", "Buildings").Replace("{X}", building.Level.ToString()).ToUpper();
            else
                Level.text = string.Empty;
        }
        // Mirrors the level string from the info tab into the upgrade panel's label.
        if (m_currentLevel)
            m_currentLevel.text = Level.text;

        if (Statistics)
            Statistics.text = Language.Get("STATISTICS", "Buildings");
        UpdatePrice();
        UpdateUnlocks();
        GetUpdates();
    }

    // the Upgrade Panel content
    void UpdateUnlocks()
    {
        // Rebuilds the unlock grid from scratch on every refresh. Without a grid, Initialize found
        // no unlock panel and there is nothing to show.
        if(grid == null){

            return;
        }

        List<GameObject> childList = new List<GameObject>();
        
        Transform t = grid.gameObject.transform;

        for (int i = 0; i < t.childCount; i++){
            Transform child = t.GetChild(i);
            childList.Add(child.gameObject);
        }
        
        for(int i = 0; i < childList.Count; i++){

            GameObject go = childList[i];
            
            if(go == null){
                continue;
            }

            // Unity's Destroy takes effect at the end of the frame, so the old items stay in the
            // hierarchy until then.
            GameObject.Destroy(go);
        }
        childList.Clear();

        UnityEngine.Object prefab  = Resources.Load("GUI/Buttons/UnlockItem");
        GameObject slotObj  = null;

        List<UpgradeNoticeItem> unlockList = new List<UpgradeNoticeItem>();
        
        int maxLevel = BuildingManager.Instance.GetBuildingMaxLevel(building.buildingType);

        // Only below the maximum level is there a next level to list. At max level the list stays
        // empty and the grid ends up with no items.
        if (building.Level < maxLevel) // prevents an out of bounds condition
        {
            // Index 0 is an upgrade header entry, and GetUnlocks appends the items unlocked by the
            // next level after it.
            UpgradeNoticeItem upgradeNoticeItem = new UpgradeNoticeItem();
            upgradeNoticeItem.isLevelUp = false;
            upgradeNoticeItem.imageAtlas = QualitySetter.Instance.MainGUIReferenceAtlas;
            upgradeNoticeItem.imageSprite = "HUD_bar_buymore_button";
            upgradeNoticeItem.text = Language.Get("STATS_UPGRADE", "Buildings");
            upgradeNoticeItem.textColor = new Color(0.498039186f, 0.9490196f, 0.113725491f, 1);
            unlockList.Add(upgradeNoticeItem);

            BuildingManager.Instance.GetUnlocks(ref unlockList, building.buildingType, building.Level + 1);
        }

        for (int i = 0; i < unlockList.Count; ++i)
        {
            UpgradeNoticeItem unlockItem = unlockList[i];
            // The loop skips index 0, so the header entry is never instantiated. For example, a
            // list of the header plus three unlocks produces three UnlockItem objects.
            if (unlockItem == null || i == 0)
            {
                continue;
            }

            slotObj = (GameObject)UnityEngine.Object.Instantiate(prefab);
            grid.AddChild(slotObj.transform);
            slotObj.transform.localScale = Vector3.one;
            UnlockItem unlocks = slotObj.GetComponent<UnlockItem>();
            
            if(unlocks){

                unlocks.Init(unlockItem);
                // Each item's click opens the shared text popup through OnClickNoticeItem, and
                // dragging an item scrolls NoticeItemScrollView.
                unlocks.SetOnClickCb(OnClickNoticeItem);
                unlocks.SetDragScrollView(NoticeItemScrollView);
            }
        }

        // Deactivates and reactivates the grid, then asks it to reposition so the newly added
        // children are laid out.
        grid.gameObject.SetActive(false);
        grid.gameObject.SetActive(true);

        grid.repositionNow = true;
    }

    void OnClickNoticeItem(UnlockItem obj)
    {
        // Shows the shared popup text for the clicked item, placed 0.05 world units above it.
        UnlockItemTxtObj.SetActive(true);
        UnlockItemTxtObj.transform.position = obj.gameObject.transform.position + new Vector3(0.0f, 0.05f);
        UnlockItemTxt.text = obj.Item.text;
    }

    public void UpdateHitpoints(){

        // Fills slot 0 with the current hitpoints against the next level's hitpoints. At max level
        // there is no next-level data, so NextValue becomes 0.
        if(BarList[0] == null){

            return;
        }

        BuildingLevel nextLevel = BuildingManager.Instance.GetBuildingLevelDataFor(building.buildingType, building.Level + 1);

        NGUITools.SetActive(BarList[0].gameObject, true);
        BarList[0].CurrentValue = building.Hitpoints;
        BarList[0].Name = "Hitpoints";
        BarList[0].ImageName = "heart_icon";
        BarList[0].SetImage("heart_icon", 85, 72);
        BarList[0].NextValue = nextLevel == null ? 0 : nextLevel.hitpoints;
        BarList[0].Refresh();

        // Resets the shared counter so that later Update methods append their bars from slot 1.
        BarCount = 1; 
    }


    private void UpdateStorage()
    {
        // Builds a flag set of the storages this building has, then spends one flag per bar, gold
        // before rum.
        StorageType type = StorageType.None;

        if (building.HasGoldStorageSpace())
        {
            type |= StorageType.Gold;
        }

        if (building.HasRumStorageSpace())
        {
            type |= StorageType.Rum;
        }

        BuildingLevel nextLevel = BuildingManager.Instance.GetBuildingLevelDataFor(building.buildingType, building.Level + 1);

        // Stops when the flags are used up, when a slot is missing, or when all BAR_AMOUNT slots
        // are used. For example, starting at BarCount 1 with both flags set, slot 1 gets gold,
        // slot 2 gets rum, and BarCount ends at 3.
        while (BarCount < BAR_AMOUNT)
        {
            BuildingInfoHitpoints bar = BarList[BarCount];
            if (bar == null)
            {
                Debug.LogError("Storage bar object not found");
                break;
            }

            if ((type & StorageType.Gold) != 0)
            {
                type &= ~StorageType.Gold;
                bar.CurrentValue = building.GetGoldStorageMaxSpace();
                // Without next-level data, at max level, the next value shown is 0.
                bar.NextValue = nextLevel == null ? 0 : nextLevel.storage1;
                bar.Name = "Storage";
                bar.ImageName = "Gold_128px";
                bar.SetImage("Gold_128px", 72, 69);
            }
            else if ((type & StorageType.Rum) != 0)
            {
                type &= ~StorageType.Rum;
                bar.CurrentValue = building.GetRumStorageMaxSpace();
                bar.NextValue = nextLevel == null ? 0 : nextLevel.storage2;
                bar.Name = "Storage";
                bar.ImageName = "Rum_128px";
                bar.SetImage("Rum_128px", 83, 91);
            }
            else
            {
                break;
            }

            NGUITools.SetActive(bar.gameObject, true);
            bar.Refresh();
            ++BarCount;
        }
    }

    // keeps all updates in a list with the same look so that they can all be added in index sequence
    void GetUpdates(){

        // Fixed order: hitpoints, gold and rum production, gold and rum storage, internal gold and
        // rum storage, damage, range, carpenters, then XP. Once the index reaches BAR_AMOUNT,
        // later calls return it unchanged, so later stats are dropped. For example, hitpoints,
        // gold production, gold storage, damage and range fill slots 0 to 3 with the first four,
        // and range and XP are not shown.
        BuildingLevel thisLevel = BuildingManager.Instance.GetBuildingLevelDataFor(building.buildingType, building.Level + 0);
        int index = 0;

        index = SetInfo(index, "heart_icon", 75, 75, RadialMenu.UpgradeValueType.Hitpoints);

        if (building.HasGoldProduction()) {
            index = SetInfo(index, "Gold_128px", 75, 75, RadialMenu.UpgradeValueType.GoldProduction);
        }

        if (building.HasRumProduction())
        {
            index = SetInfo(index, "Rum_128px", 75, 75, RadialMenu.UpgradeValueType.RumProduction);
        }

        if (building.HasGoldStorageSpace())
        {
            index = SetInfo(index, "Gold_128px", 75, 75, RadialMenu.UpgradeValueType.GoldStorageSpace);
        }
        
        if (building.HasRumStorageSpace())
        {
            index = SetInfo(index, "Rum_128px", 75, 75, RadialMenu.UpgradeValueType.RumStorageSpace);
        }
        
        if (building.HasInternalGoldStorageSpace())
        {
            index = SetInfo(index, "Gold_128px", 75, 75, RadialMenu.UpgradeValueType.InternalGoldStorageSpace);
        }
        
        if (building.HasInternalRumStorageSpace())
        {
            index = SetInfo(index, "Rum_128px", 75, 75, RadialMenu.UpgradeValueType.InternalRumStorageSpace);
        }

        // Reads building.Data directly, so the bound building is expected to carry its Data object
        // here.
        if (building.Data.GetDamage(UnitTypes.NONE) > 0)
        {
            index = SetInfo(index, "damage_icon", 75, 75, RadialMenu.UpgradeValueType.Damage);
        }
        
        if (building.Data.Range > 0)
        {
            index = SetInfo(index, "range_icon", 75, 75, RadialMenu.UpgradeValueType.Range);
        }

        if (BuildingManager.IsCarpenter(building.buildingType))
        {
            index = SetInfo(index, "HUD_carpenter_icon", 75, 75, RadialMenu.UpgradeValueType.Carpenters);
        }

        index = SetInfo(index, "Icon_XP", 60, 60, RadialMenu.UpgradeValueType.Experience);
    }
    // returns the next index after setting the info
    int SetInfo(int index, string iconName, int width, int height, RadialMenu.UpgradeValueType type){

        // Returns the index unchanged when it is out of range or the slot is empty, so the next
        // stat tries the same slot again instead of skipping one.
        if (index < 0 || index >= BAR_AMOUNT) 
        {
            return index;
        }
        
        BuildingInfoHitpoints bar = BarList[index];
        
        if (!bar) 
        {
            return index;
        }

        int currentValue = 0;
        int upgradeValue = 0;

        // For XP, the current value is the player's total XP and the upgrade value is the XP
        // gained from the next level's building time. At max level both stay 0, and HideAll is set
        // on the bar either way.
        if (type == RadialMenu.UpgradeValueType.Experience) {

            // XP skips the per-building current-value label, so this bar removes its current label
            // first.
            bar.DestroyLabelCurrent();
            // XP is special!
            BuildingLevel nextLevel = BuildingManager.Instance.GetBuildingLevelDataFor(building.buildingType, building.Level + 1);
            
            if (nextLevel != null) {
                
                currentValue = GameManager.Instance.XP;
                upgradeValue = BuildingManager.Instance.GetXPGained(nextLevel.buildingtime); 
            }

            bar.HideAll = true;

        }else{
            currentValue = RadialMenu.GetCurrentValue(building, type);
            upgradeValue = RadialMenu.GetUpgradeValue(building, type);
        }


        NGUITools.SetActive(bar.cachedGameObject, true);

        // The bar shows the current value and the sum after upgrading. For example, current 500
        // with an upgrade of 100 gives a next value of 600.
        int nextValue = currentValue + upgradeValue;        
        bar.CurrentValue = currentValue;
        bar.NextValue = nextValue;

        // The bar name is the upper-cased enum name; for example, GoldProduction becomes
        // "GOLDPRODUCTION".
        string barName = type.ToString().ToUpper();
        if (barName.Equals("DAMAGE") && BuildingManager.IsVooDooTower(building.buildingType))
        {
            barName = "SLOWDOWN";
        }
        else if (barName.Equals("DAMAGE") && BuildingManager.IsShieldGenerator(building.buildingType))
        {
            // For the shield generator, both the name and the values switch to the ShieldAmount
            // stat in place of damage.
            barName = "Shield Amount";

            currentValue = RadialMenu.GetCurrentValue(building, RadialMenu.UpgradeValueType.ShieldAmount);
            upgradeValue = RadialMenu.GetUpgradeValue(building, RadialMenu.UpgradeValueType.ShieldAmount);
            nextValue = currentValue + upgradeValue;
            bar.CurrentValue = currentValue;
            bar.NextValue = nextValue;
        }

        // Hitpoints is renamed to HITPOINTS_TEXT; every other enum name is used as it stands.
        if (barName.Equals("HITPOINTS"))
        {
            barName = "HITPOINTS_TEXT";
        }
        bar.Name = barName;
        // Cleared so that a suffix such as PER_HOUR from an earlier use of this bar does not carry
        // over.
        bar.Suffix = string.Empty;
        bar.ImageName = iconName;
        bar.SetImage(iconName, width, height);
        bar.Refresh();
        index++;

        return index;
    }


    void UpdateFlow()
    {
        // Works like UpdateStorage but for production, gold before rum, taking one bar from
        // BarCount per flag.
        StorageType type = StorageType.None;

        if (building.HasGoldProduction())
        {
            type |= StorageType.Gold;
        }

        if (building.HasRumProduction())
        {
            type |= StorageType.Rum;
        }

        while (BarCount < BAR_AMOUNT)
        {
            BuildingInfoHitpoints bar = BarList[BarCount];
            if (bar == null)
            {
                Debug.LogError("Flow bar object not found");
                break;
            }

            if ((type & StorageType.Gold) != 0)
            {
                type &= ~StorageType.Gold;
                bar.Name = "Gold flow";
                // The gold bar's values are assigned only for a raid camp; for any other gold
                // producer, this loop sets only the name, suffix and image.
                if (BuildingManager.IsRaidCamp(building.buildingType))
                {
                    bar.CurrentValue = BuildingManager.Instance.GetResourceProductionSpeed(building.buildingType, building.Level);
                    bar.NextValue = BuildingManager.Instance.GetResourceProductionSpeed(building.buildingType, building.Level + 1);
                }
                bar.Suffix = "PER_HOUR";
                bar.ImageName = "Gold_128px";
                bar.SetImage("Gold_128px", 72, 69);
            }
            else if ((type & StorageType.Rum) != 0)
            {
                type &= ~StorageType.Rum;
                // Shows the production speed at the current level and at the next level side by
                // side.
                bar.CurrentValue = BuildingManager.Instance.GetResourceProductionSpeed(building.buildingType, building.Level);
                bar.NextValue = BuildingManager.Instance.GetResourceProductionSpeed(building.buildingType, building.Level + 1);
                bar.Suffix = "PER_HOUR";                
                bar.Name = "Rum flow";
                bar.ImageName = "Rum_128px";
                bar.SetImage("Rum_128px", 83, 91);
            }
            else
            {
                break;
            }

            ++BarCount;
            NGUITools.SetActive(bar.gameObject, true);
            bar.Refresh();
        }
    }

    void UpdateQueue()
    {
        // Adds at most one bar, and only when a free slot remains.
        if (BarCount >= BAR_AMOUNT)
        {
            return;
        }

        BuildingInfoHitpoints bar = BarList[BarCount];

        BuildingLevel curLevel = BuildingManager.Instance.GetBuildingLevelDataFor(building.buildingType, building.Level);
        // Buildings with no level data, or with a queue size of 0, get no queue bar, and BarCount
        // does not advance.
        if (curLevel == null)
        {
            return; // don't show for resource stores
        }
        if (curLevel.queuesize == 0)
        {
            return;
        }

        BuildingLevel nextLevel = BuildingManager.Instance.GetBuildingLevelDataFor(building.buildingType, building.Level + 1);
        bar.CurrentValue = curLevel.queuesize;
        // At max level there is no next-level data, so the bar's next value is 0.
        bar.NextValue = nextLevel == null ? 0 : nextLevel.queuesize;
        bar.Name = "Max queue";
        bar.ImageName = "tavern_popcap_icon";
        bar.SetImage("tavern_popcap_icon", 85, 85);
        NGUITools.SetActive(bar.gameObject, true);
        bar.Refresh();
        BarCount++;
    }

    void UpdateRange()
    {
        // Adds one range bar in the next free slot, only when the current level has a range above
        // 0.
        if (BarCount >= BAR_AMOUNT)
        {
            return;
        }

        BuildingInfoHitpoints bar = BarList[BarCount];
        BuildingLevel curLevel = BuildingManager.Instance.GetBuildingLevelDataFor(building.buildingType, building.Level);
        BuildingLevel nextLevel = BuildingManager.Instance.GetBuildingLevelDataFor(building.buildingType, building.Level + 1);

        if (curLevel == null)
        {
            return; // don't show for resource stores
        }

        if (curLevel.range <= 0)
        {
            return;
        }


        bar.CurrentValue = curLevel.range;
        bar.NextValue = nextLevel == null ? 0 : nextLevel.range;
        bar.Name = "Range";
        bar.ImageName = "range_icon";
        bar.SetImage("range_icon", 85, 85);
        NGUITools.SetActive(bar.gameObject, true);
        bar.Refresh();
        BarCount++;
    }

    void UpdateDamage()
    {
        // Adds one damage bar in the next free slot. Levels with damage of 0 or less get none, and
        // that check applies to the shield generator too.
        if (BarCount >= BAR_AMOUNT)
        {
            return;
        }

        BuildingInfoHitpoints bar = BarList[BarCount];
        BuildingLevel curLevel = BuildingManager.Instance.GetBuildingLevelDataFor(building.buildingType, building.Level);
        BuildingLevel nextLevel = BuildingManager.Instance.GetBuildingLevelDataFor(building.buildingType, building.Level + 1);

        if (curLevel == null)
        {
            return; // don't show for resource stores
        }

        if (curLevel.damage <= 0)
        {
            return;
        }


        bar.CurrentValue = curLevel.damage;
        bar.NextValue = nextLevel == null ? 0 : nextLevel.damage;

        // The same slot is relabelled for special towers: the voodoo tower's value is named as
        // slowdown, and the shield generator swaps in shieldHitpoints for both current and next.
        if (BuildingManager.IsVooDooTower(building.buildingType))
        {
            bar.Name = "Slowdown%";
        }
        else if (BuildingManager.IsShieldGenerator(building.buildingType))
        {
            bar.Name = "Shield Amount";
            bar.CurrentValue = curLevel.shieldHitpoints;
            bar.NextValue = nextLevel == null ? 0 : nextLevel.shieldHitpoints;
        }
        else { bar.Name = "Damage"; }
        
        bar.ImageName = "damage_icon";
        bar.SetImage("damage_icon", 85, 85);
        NGUITools.SetActive(bar.gameObject, true);
        bar.Refresh();
        BarCount++;
    }

    public void UpdatePrice()
    {
        // The handler is removed before it is added, so repeated refreshes keep exactly one click
        // handler on each button.
        UIEventListener.Get(InstantUpgradeBtn.gameObject).onClick -= this.FinishUpgrade;
        UIEventListener.Get(InstantUpgradeBtn.gameObject).onClick += this.FinishUpgrade;
        if (cancelButton)
        {
            UIEventListener.Get(cancelButton).onClick -= OnCancelClicked;
            UIEventListener.Get(cancelButton).onClick += OnCancelClicked;
        }

        // Three states follow: at max level all upgrade UI is hidden and MaxLevelInfo is shown;
        // when not upgrading, the next level's price and build time are shown; while upgrading,
        // the skull cost and time left to finish instantly are shown.
        int maxLevel = BuildingManager.Instance.GetBuildingMaxLevel(building.buildingType);

        if (building.Level >= maxLevel)
        {
            if(_nextLevelLabel){
                _nextLevelLabel.gameObject.SetActive(false);    
            }

            if(MaxLevelInfo){

                MaxLevelInfo.gameObject.SetActive(true);
                UnlockLabel.gameObject.SetActive(false);
            }

            if (UpgradeElements)
            {
                NGUITools.SetActive(NextElement, false);
                NGUITools.SetActive(UpgradeElements, false);
            }
            if (InstantUpgradeElements)
            {
                NGUITools.SetActive(InstantUpgradeElements, false);
            }
            return;
        }
        
        StringBuilder builder = new StringBuilder();

        if (building.Upgrading == false)
        {

            if (InstantUpgradeElements)
            {
                NGUITools.SetActive(InstantUpgradeElements, false);

            }
            if (UpgradeElements)
            {
                NGUITools.SetActive(UpgradeElements, true);
            }

            // The price is for the next level (Level + 1), in whichever of the four currencies it
            // contains.
            PriceData price = BuildingManager.Instance.GetPriceForLevel(building.buildingType, building.Level + 1);

            int goldWanted, rumWanted;
            price.TryGetPrice(InGameCurrency.RUM, out rumWanted);
            price.TryGetPrice(InGameCurrency.GOLD, out goldWanted);
            int skullWanted;
            price.TryGetPrice(InGameCurrency.SKULLS, out skullWanted);
            int pearlWanted;
            price.TryGetPrice(InGameCurrency.PEARLS, out pearlWanted);

            if(_priceLabel)
            {
                // The second price line starts hidden and is shown only in the gold-plus-rum case
                // below.
                if (_priceImage_2)
                {
                    NGUITools.SetActive(_priceImage_2.gameObject, false);
                }
                if (_priceLabel_2)
                {
                    NGUITools.SetActive(_priceLabel_2.gameObject, false);
                }

                // When every currency amount is 0 or less, the label shows the free text. A
                // ping-pong scale tween between 1 and 1.25 over one second is added once and
                // reused on later refreshes.
                if (goldWanted <= 0 && rumWanted <= 0 && skullWanted <= 0 && pearlWanted <= 0)
                {
                    _priceLabel.text = Language.Get("LEADER_SELECT_FREE", "Text");

                    TweenScale tweenScale = _priceLabel.cachedGameObject.GetComponent<TweenScale>();
                    if (tweenScale == null)
                    {
                        tweenScale = _priceLabel.cachedGameObject.AddComponent<TweenScale>();
                        tweenScale.from = new Vector3(1.0f, 1.0f, 1.0f);
                        tweenScale.to = new Vector3(1.25f, 1.25f, 1.25f);
                        tweenScale.duration = 1.0f;
                        tweenScale.style = UITweener.Style.PingPong;
                        tweenScale.method = UITweener.Method.EaseInOut;
                        tweenScale.ResetToBeginning();
                        tweenScale.enabled = true;
                        tweenScale.PlayForward();
                    }

                    // material the price bg is gone 
                    if (_priceImage)
                    {
                        NGUITools.SetActive(_priceImage.gameObject, false);
                    }
                }
                else if (skullWanted > 0)
                {
                    builder.Length = 0;
                    builder.Append(skullWanted.ToThousandFormat());
                    _priceLabel.text = builder.ToString();
                    _priceImage.spriteName = "Skulls_128px";
                }
                else if (goldWanted > 0)
                {
                    _priceImage.spriteName = "Gold_128px";
                    builder.Length = 0;
                    builder.Append(goldWanted.ToThousandFormat());
                    _priceLabel.text = builder.ToString();

                    if (rumWanted > 0)
                    {
                        builder.Length = 0;
                        builder.Append(rumWanted.ToThousandFormat());
                        _priceLabel_2.text = builder.ToString();
                        _priceImage_2.spriteName = "Rum_128px";

                        if (_priceImage_2)
                        {
                            NGUITools.SetActive(_priceImage_2.gameObject, true);
                        }
                        if (_priceLabel_2)
                        {
                            NGUITools.SetActive(_priceLabel_2.gameObject, true);
                        }
                    }
                }
                else
                {
                    builder.Length = 0;
                    builder.Append(rumWanted.ToThousandFormat());
                    _priceLabel.text = builder.ToString();
                    _priceImage.spriteName = "Rum_128px";
                }
            }

            if (UpgradeTime)
            {
                BuildingLevel nextLevel = BuildingManager.Instance.GetBuildingLevelDataFor(building.buildingType, building.Level + 1);
                
                if (nextLevel != null)
                {
                    // buildingtime is taken as seconds. For example, 3700 becomes a span of 1
                    // hour, 1 minute and 40 seconds.
                    System.TimeSpan duration = new System.TimeSpan(0, 0, (int)nextLevel.buildingtime);
                    UpgradeTime.text = duration.GetTimeAsString();
                }
            }            

        }else{  // building.upgrading == true

            if (UpgradeElements)
            {
                NGUITools.SetActive(NextElement, false);
                NGUITools.SetActive(UpgradeElements, false);
            }
            if (InstantUpgradeElements)
            {
                NGUITools.SetActive(InstantUpgradeElements, true);
            }
            if (InstantUpgradeBar && InstantUpgradeBar.gameObject)                
            {
                NGUITools.SetActive(InstantUpgradeBar.gameObject, true);
            }

            // Time left on the running construction; both the skull cost and the time label are
            // derived from it.
            TimeSpan duration = building.GetConstructionTimeLeft();

            if (InstantUpgradeLabel)
            {
                // The remaining minutes are converted to a skull cost. Below 1 skull, the free
                // text with the same pulsing tween is shown.
                int skulls = NetworkManager.Instance.TimeToSkulls(duration.TotalMinutes, true);
                if (skulls < 1)
                {
                    InstantUpgradeLabel.text = Language.Get("LEADER_SELECT_FREE", "Text");

                    TweenScale tweenScale = InstantUpgradeLabel.cachedGameObject.GetComponent<TweenScale>();
                    if (tweenScale == null)
                    {
                        tweenScale = InstantUpgradeLabel.cachedGameObject.AddComponent<TweenScale>();
                        tweenScale.from = new Vector3(1.0f, 1.0f, 1.0f);
                        tweenScale.to = new Vector3(1.25f, 1.25f, 1.25f);
                        tweenScale.duration = 1.0f;
                        tweenScale.style = UITweener.Style.PingPong;
                        tweenScale.method = UITweener.Method.EaseInOut;
                        tweenScale.ResetToBeginning();
                        tweenScale.enabled = true;
                        tweenScale.PlayForward();
                    }
                }
                else
                {
                    builder.Length = 0;
                    builder.Append(skulls.ToThousandFormat());
                    InstantUpgradeLabel.text = builder.ToString();
                }

            }

            if (InstantUpgradeTime)
            {

                InstantUpgradeTime.text = duration.GetTimeAsString();
            }
        }

        // move first icon
        if (_priceImage.gameObject.activeInHierarchy && _priceImage_2.gameObject.activeInHierarchy)
        {
            _priceImage.transform.localPosition = new Vector3(390.0f, 608.0f, 0.0f);
            _priceImage_2.transform.localPosition = new Vector3(390.0f, 548.0f, 0.0f);
        }
        else if (_priceImage.gameObject.activeInHierarchy)
        {
            _priceImage.transform.localPosition = new Vector3(390.0f, 578.0f, 0.0f);
        }
        else if (_priceImage_2.gameObject.activeInHierarchy)
        {
            _priceImage_2.transform.localPosition = new Vector3(390.0f, 578.0f, 0.0f);
        }
    }

    /// <summary>
    /// Refreshes on every upgrade event, because the argument is not compared with this panel's
    /// building.
    /// </summary>
    public void UpgradeFinished(Building finishedBuilding)
    {
        UpdateBuilding();
    }

    public void FinishUpgrade(GameObject go)
    {
        // Refreshes only when the instant finish reports success; otherwise the panel is left as
        // it was.
        if (building && building.InstantFinishUpgrade(false))
        {
            UpdateBuilding();
        }
    }

    internal void ShowUpgradeInfos(bool p)
    {
        // Switches the header to the upgrade target level, for example 5 for a building at level
        // 4, and passes the flag on to every bar that exists.
        if (Statistics)
        {
            Statistics.text = Language.Get("UPGRADE_TO_LEVEL", "Buildings").Replace("{X}", (building.Level + 1).ToString());
        }
        for (int i = 0; i < BarList.Length; i++)
        {
            if (BarList[i])
                BarList[i].ShowUpgradeInfo(p);
        }
    }

    void OnCancelClicked(GameObject go)
    {
        // Opens the refund dialog, and OnCancel runs as its callback.
        BuildingManager.Instance.ShowRefundDialog(building, OnCancel);
    }

    void OnCancel(OkDialog dialog)
    {
        // A stale callback does nothing: there must still be a bound building and it must still be
        // upgrading.
        if (building == null)
        {
            return;
        }

        if (building.Upgrading == false)
        {
            return;
        }

        building.CancelUpgrade();

        // After cancelling, the price area is redrawn so the regular upgrade elements replace the
        // instant-finish ones.
        UpdatePrice();
    }
}
