/*
 * Tracks which map sections (GridBlocker objects) are unlocked, and keeps an occupancy grid used
 * to place buildings. Awake makes one instance live and subscribes it to game, building and
 * network events. Once the network is authenticated, the config dataset supplies coin and skull
 * unlock prices. On each stronghold level load the saved unlocked ids are fetched and applied,
 * auto-unlocks run, and on the player's own stronghold InitFreeAreas waits until both buildings
 * and blockers have arrived before marking building footprints as occupied. The placement queries
 * scan the shared AreaGrid with a stack-based maximal-rectangle pass over the per-column heights
 * kept in GridCache.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class BlockerManager : MonoBehaviour {

    /// <summary>
    /// Counts newly unlocked sections only on the player's own stronghold, and only when
    /// countForMission is true. OnDataReceived resets it there before replaying the saved list.
    /// </summary>
    private int PlayerUnBlockedGrids = 0;
    /// <summary>
    /// Coin prices keyed by the first run of digits in each config id. The field stays null until
    /// OnLoadedData runs, so price queries need the config data first.
    /// </summary>
    private Dictionary<int, int> _unlockPrices;
    /// <summary>
    /// Skull prices keyed by section id with the "UNLOCK_AREA_SKULLS_" prefix removed. Keys are
    /// compared ordinally.
    /// </summary>
    private Dictionary<string, int> _unlockSkullPrices;
    /// <summary>
    /// Counts unlocks of sections whose skull price is positive. GetNextUnblockPrice subtracts it
    /// so that skull unlocks do not move the coin price index.
    /// </summary>
    private int UnlockedSkullGrids = 0;
    /// <summary>
    /// Every GridBlocker this manager knows of. LoadData refills it from the scene, and all id
    /// lookups search it linearly.
    /// </summary>
    private List<GridBlocker> Grids = new List<GridBlocker>();
    /// <summary>
    /// Unlocked section ids. IsBlockerUnlocked, the price index and the saved count all read this
    /// list, not the component list below.
    /// </summary>
    private List<string> m_UnBlockedGrids = new List<string>();
    /// <summary>
    /// Unlocked components, kept beside the id list with their own duplicate check. The mission
    /// counter follows this list.
    /// </summary>
    private List<GridBlocker> m_UnBlockedGridBlockers = new List<GridBlocker>();
    /// <summary>
    /// Written as "version" into every save payload.
    /// </summary>
    public static int GRID_DATA_VERSION = 1;
    /// <summary>
    /// True while InitFreeAreas runs, so RequestInitFreeAreas cannot start a second copy.
    /// </summary>
    bool initializing = false;
    private bool buildingsLoaded;
    /// <summary>
    /// Buffers reused by FindFreeSlots to avoid allocating on each call. The returned slot list is
    /// this same object, so the next call clears a caller's earlier result.
    /// </summary>
    private List<Vector3> slots;
    private Stack<Cell> stack;
    private GridCache heightCache;

    private static BlockerManager s_Instance = null;
    /// <summary>
    /// Static occupancy grid shared by all placement queries. OnDataReceived resets it and
    /// SetSubgrid writes to it.
    /// </summary>
    public static AreaGrid grid = new AreaGrid(new Vector3(-28f, 0f, -11f), 1f, 62, 43);

    public static BlockerManager Instance {
        get { return s_Instance; }
    }

    /// <summary>
    /// Returns 0 and logs for an empty or unknown id. The dictionary must already be built by
    /// OnLoadedData.
    /// </summary>
    public int GetNextUnblockPriceSkulls(string ID)
    {
        if(string.IsNullOrEmpty(ID) || !_unlockSkullPrices.ContainsKey(ID))
        {
            Debug.LogError("ID invalid " + ID);
            return 0;
        }
        return _unlockSkullPrices[ID];
    }
    /// <summary>
    /// The price index is the number of unlocked ids minus the skull unlocks. For example, 5
    /// unlocked with 2 bought by skulls reads key 3, and a missing key gives 0.
    /// </summary>
    public int GetNextUnblockPrice() {
        var nextIndex = m_UnBlockedGrids.Count - UnlockedSkullGrids;
        if (_unlockPrices.ContainsKey(nextIndex)) {
            return _unlockPrices[nextIndex];
        }
        return 0;    
    }
    /// <summary>
    /// True only when the id has a skull price above 0. Unknown ids log and return false.
    /// </summary>
    public bool RequiresSkull(string id) {
        if(string.IsNullOrEmpty(id) || !_unlockSkullPrices.ContainsKey(id)) {
            Debug.LogError("Invalid id "+id);
            return false;
        }
        return _unlockSkullPrices[id] > 0;
    }

    public int GetUnlockedGridsAmount() {
        // Only counts on the player's own stronghold. Visiting a stronghold or another player's
        // base reports 0.
        if( GameManager.Instance != null && GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD && GameManager.Instance.CurrentLevel.PlayerId == GameManager.Instance.PlayerId) {
            return PlayerUnBlockedGrids;
        }
        return 0;
    }

    void Awake() {
        // A second instance destroys itself before subscribing to anything, so only the first
        // instance receives events.
        if( BlockerManager.s_Instance != null ) {
            Destroy( this.gameObject );
            return;
        }
        ToolKit.DontDestroyOnLoad( this.gameObject );
        s_Instance = this;
        freeAreasInitialized = false;
        RegisterEvents();
    }
    void OnDestroy() {
        // Only the live instance unsubscribes and clears s_Instance, so destroying a duplicate
        // leaves the live one untouched.
        if ( BlockerManager.Instance == this ) {
            UnRegisterEvents();
            s_Instance = null;
        }
    }
    private void RegisterEvents() {
        GameManager.OnLevelLoaded += LevelLoaded;
        GameManager.OnLevelLoadRequested += LevelLoadStarted;
        BuildingManager.onBuildingsLoaded += OnBuildingsLoaded;
        BuildingManager.onBuildingsRequested += BuildingsRequested;
        // Authentication may already have happened before Awake, so it is handled at once. The
        // subscription after it catches later authentications.
        if(NetworkManager.authenticated) {
            OnNetworkAuthenticated();
        }
        NetworkManager.onAuthenticated += OnNetworkAuthenticated;
    }
    private void UnRegisterEvents() {
        GameManager.OnLevelLoaded -= LevelLoaded;
        GameManager.OnLevelLoadRequested -= LevelLoadStarted;
        BuildingManager.onBuildingsLoaded -= OnBuildingsLoaded;
        BuildingManager.onBuildingsRequested -= BuildingsRequested;
        NetworkManager.onAuthenticated -= OnNetworkAuthenticated;
        // Also detaches the config handler, because OnNetworkAuthenticated may have attached it
        // without the data ever arriving.
        LoadConfigDataRequest.OnDataLoaded -= OnConfigDataLoaded;
    }

    /// <summary>
    /// Uses the dataset directly if it is already cached. Otherwise it subscribes and requests it,
    /// and OnConfigDataLoaded removes itself so it fires once per request.
    /// </summary>
    public void OnNetworkAuthenticated() {
        if(LoadConfigDataRequest.dataLoaded) {
            OnConfigDataLoaded();
        } else {
            LoadConfigDataRequest.OnDataLoaded += OnConfigDataLoaded;
            NetworkManager.Instance.Request(new LoadConfigDataRequest("/dataset", false, 1000));
        }
    }

    private void OnConfigDataLoaded() {
        LoadConfigDataRequest.OnDataLoaded -= OnConfigDataLoaded;
        LoadConfigDataRequest.GetDatasetValue("unlock_price", OnLoadedData);
    }

    /// <summary>
    /// Both dictionaries are replaced before parsing, so earlier prices are dropped even when the
    /// new JSON is null or has no "prices" container; the tables are then left empty.
    /// </summary>
    private void OnLoadedData(string data)
    {
        Debug.Log("Unlock price data received");
        _unlockPrices = new Dictionary<int, int>();
        _unlockSkullPrices = new Dictionary<string, int>(System.StringComparer.Ordinal);
        var element = new JALROTIA_JSONObject(data);
        if(element == null || element.type == JALROTIA_JSONObject.Type.NULL) {
            return;
        }
        var prices = element.GetField("prices");
        if(!prices || !prices.isContainer) {
            return;
        }
        for (var i = 0; i < prices.list.Count; i++)
        {
            var result = prices.list[i];
            if(!result) {
                continue;
            }
            var idField = result.GetField("_id");
            var valueField = result.GetField("value");
            if(idField && valueField) {
                var id = idField.str;
                // An id "UNLOCK_AREA_SKULLS_X" is stored under "X". An id that contains "_SKULLS_"
                // without that exact prefix keeps its full text as the key.
                if(id.Contains("_SKULLS_")) {
                    id = id.Replace("UNLOCK_AREA_SKULLS_", string.Empty);
                    // The JSON number is truncated to int. Dictionary.Add throws on a repeated
                    // key, which ends the parse at that entry.
                    var value = (int)valueField.n;
                    _unlockSkullPrices.Add(id, value);
                } else {
                    // For a non-skull id, only the first digit run counts; "UNLOCK_AREA_7" becomes
                    // key 7. Ids without digits are skipped.
                    var r = new System.Text.RegularExpressions.Regex(@"\d+");

                    var m = r.Match(id);
                    if (m.Success)
                    {
                        var i2 = 0;
                        if (int.TryParse(m.Value, out i2))
                        {
                            var value = (int)valueField.n;
                            _unlockPrices.Add(i2, value);
                        }
                    }
                }
            }
        }
    }

    void BuildingsRequested() {
        // Clears the flag so InitFreeAreas waits for the new building load, not the previous one.
        buildingsLoaded = false;
    }

    void LevelLoadStarted( LevelType levelType ) {
        // From here until OnDataReceived, MarkBuildingAreaAsOccupied and MarkBuildingAreaAsFree
        // ignore changes to the grid that is about to be reset.
        BlockersReceived = false;
    }
    /// <summary>
    /// UnlockedSkullGrids is reset before loading, because OnDataReceived rebuilds it through
    /// AddUnBlockedGrid. Levels other than the three stronghold types load no saved
    /// sections and only apply auto-unlocks.
    /// </summary>
    void LevelLoaded( LevelData levelData ) {
        BlockersReceived = false;
        // Clears the GridBlocker highlight flag for the new level.
        GridBlocker.HighlightRunning = false;
        UnlockedSkullGrids = 0;
        if(levelData.LevelType == LevelType.PLAYER_STRONGHOLD) {
            LoadData(GameManager.Instance.PlayerId);
        } else if(levelData.LevelType == LevelType.ENEMY_STRONGHOLD || levelData.LevelType == LevelType.FRIEND_STRONGHOLD) {
            LoadData(levelData.PlayerId);
        } else {
            CheckForAutoUnlock();
        }
    }

    public void LoadData(string playerId) {
        // The scene's blockers are collected before the id check, so Grids matches the new level
        // even if the request is skipped. On an empty id BlockersReceived stays false, and
        // InitFreeAreas keeps waiting.
        BlockersReceived = false;

        Debug.Log("BlockerManager::LoadData()");
        GridBlocker[] grids = GameObject.FindObjectsOfType<GridBlocker>() as GridBlocker[];
        Grids.Clear();
        foreach(GridBlocker grid in grids) {
            Grids.Add(grid);
        }

        if(string.IsNullOrEmpty(playerId)) {
            Debug.LogError("Need player id to unblock!");
            return;
        }
        // The loading screen tracks this request under "BlockersLoaded".
        var requestId = NetworkManager.Instance.RequestImmediate(new LoadSavedDataRequest("/grids/" + playerId, OnDataReceived, false));
        if(LoadingScreen.instance) {
            LoadingScreen.instance.TrackNetworkRequest("BlockersLoaded", requestId);
        }

    }

    /// <summary>
    /// Set true only at the start of OnDataReceived. It gates InitFreeAreas and the building area
    /// updates.
    /// </summary>
    public bool BlockersReceived {
        get { return _blockersReceived; }
        private set { _blockersReceived = value; }
    }
    private bool _blockersReceived = false;

    /// <summary>
    /// Sets the received flag, clears both unlock lists and resets the occupancy grid. It then
    /// applies each saved id, runs auto-unlock, and on the player's own stronghold starts free-area
    /// setup.
    /// </summary>
    void OnDataReceived(string data) {
        BlockersReceived = true;
        m_UnBlockedGrids.Clear();
        m_UnBlockedGridBlockers.Clear();
        grid.Reset();

        if(GameManager.Instance && GameManager.Instance.CurrentLevel != null) {
            if( GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD && GameManager.Instance.CurrentLevel.PlayerId == GameManager.Instance.PlayerId  ) {
                // Reset before the saved ids are replayed, so the mission count equals the saved
                // unlocks plus any new auto-unlocks that count.
                PlayerUnBlockedGrids = 0;
            }
        }
        else {
            Debug.LogError("CurrentLevel not loaded");
        }

        var element = new JALROTIA_JSONObject(data);
        if(element == null || element.type == JALROTIA_JSONObject.Type.NULL) {
            // With null JSON the method stops here, so neither auto-unlock nor free-area setup
            // runs for this load.
            return;
        }
        var gridsIds = element.GetField("grids");
        if(gridsIds != null && gridsIds.list != null) {
            for(int i = 0; i < gridsIds.list.Count; i++) {
                var result = gridsIds.list[i];
                if(!result) {
                    continue;
                }
                // search for the grid
                GridBlocker foundGrid = null;
                for(int j = 0; j < Grids.Count; j++) {
                    var grid = Grids[j];
                    if(grid && grid.UniqueID == result.str) {
                        foundGrid = grid;
                        break;
                    }
                }
                // Saved ids with no matching blocker in the scene are dropped. Matches are saved
                // with bSkipSaving true so the loaded state is not written back, but they still
                // count for the mission counter.
                if(foundGrid) {
                    foundGrid.Block(false);
                    AddUnBlockedGrid(foundGrid, true);
                }
            }
        }
        
        // Runs after the saved ids are applied, so the ALL-dependencies it checks see the loaded
        // state. Auto-unlocks are saved to the backend.
        CheckForAutoUnlock();
        if( GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD && GameManager.Instance.CurrentLevel.PlayerId == GameManager.Instance.PlayerId  ) {
            RequestInitFreeAreas();
        }
    }

    void OnBuildingsLoaded(bool bEnemyColony) {
        // Only the player's own stronghold sets buildingsLoaded. Elsewhere it stays false and
        // InitFreeAreas is not started from here.
        if(GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD && GameManager.Instance.CurrentLevel.PlayerId == GameManager.Instance.PlayerId) {
            buildingsLoaded = true;
            RequestInitFreeAreas();
        }
    }

    /// <summary>
    /// Called for both unlock and relock. The check reads only the level type, not whose stronghold
    /// it is.
    /// </summary>
    public void SaveToBackend(string gridId, bool unlock)
    {
        // Unlocks are persisted only on PLAYER_STRONGHOLD levels. Changes in other level types stay local.
        if (GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
        {
            return;   
        }

        // Receives the id count after the change, because Add and Remove update the list before
        // calling this method.
        PirateEventCreator.UnlockArea(gridId, m_UnBlockedGrids.Count);
        var data = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
        data.AddField("version", GRID_DATA_VERSION);
        data.AddField("grid", gridId);

        var getParams = new Hashtable();

        getParams.Add("id", GameManager.Instance.PlayerId);
        // The payload is compact JSON holding the data version and the grid id. The unlock flag
        // goes to BlockerSaveRequest separately.
        getParams.Add("data", data.Print(false));

        var secureRequest = new BlockerSaveRequest(unlock, GameManager.Instance.PlayerId, getParams);
        NetworkManager.Instance.SecureRequest(secureRequest);
    }

    public void AddUnBlockedGrid(string gridId, bool bSkipSaving = false, bool countForMission = true) {
        // An id with no blocker in Grids yields null, and the call then does nothing.
        AddUnBlockedGrid(Grids.Where(_ => _.UniqueID == gridId).FirstOrDefault(), bSkipSaving, countForMission);
    }
    /// <summary>
    /// The id list and the component list are checked for duplicates separately. A save happens
    /// only when the id is new, and the mission counter grows only when the component is new. A
    /// replay event is recorded on every call while recording, repeats included.
    /// </summary>
    public void AddUnBlockedGrid(GridBlocker Grid, bool bSkipSaving = false, bool countForMission = true) {
        if(Grid == null) {
            return;
        }
        string gridId = Grid.UniqueID;
        if(_unlockSkullPrices != null && _unlockSkullPrices.ContainsKey(gridId)) {
            if(_unlockSkullPrices[gridId] > 0) {
                ++UnlockedSkullGrids;
            }
        }
        if(!m_UnBlockedGrids.Contains(gridId)) {
            m_UnBlockedGrids.Add( gridId );
            if( true == !bSkipSaving ) {
                SaveToBackend(gridId, true);
            }
        }
        if(!m_UnBlockedGridBlockers.Contains(Grid)) {
            m_UnBlockedGridBlockers.Add(Grid);
            if( countForMission && GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD && GameManager.Instance.CurrentLevel.PlayerId == GameManager.Instance.PlayerId ) {
                PlayerUnBlockedGrids++;
            }
        }
        if(ReplayManager.Instance.IsRecording())
        {
            ReplayManager.Instance.RecordEvent(new UnBlockEvent(Grid.UniqueID));
        }
    }

    /// <summary>
    /// Mirrors AddUnBlockedGrid for relocking: it saves only if the id was present and decrements
    /// the mission counter under the same level rule. No replay event is recorded.
    /// </summary>
    public void RemoveUnBlockedGrid(GridBlocker Grid, bool bSkipSaving = false, bool countForMission = true) {
        if(Grid == null) {
            return;
        }
        string gridId = Grid.UniqueID;
        if(_unlockSkullPrices != null && _unlockSkullPrices.ContainsKey(gridId)) {
            if(_unlockSkullPrices[gridId] > 0) {
                --UnlockedSkullGrids;
            }
        }
        if(m_UnBlockedGrids.Contains(gridId)) {
            m_UnBlockedGrids.Remove(gridId);
            if( true == !bSkipSaving ) {
                SaveToBackend(gridId, false);
            }
        }
        if(m_UnBlockedGridBlockers.Contains(Grid)) {
            m_UnBlockedGridBlockers.Remove(Grid);
            if( countForMission && GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD && GameManager.Instance.CurrentLevel.PlayerId == GameManager.Instance.PlayerId ) {
                PlayerUnBlockedGrids--;
            }
        }
    }
	
    public void AddGridBlocker(GridBlocker grid) {
        // Ignores a blocker already in the list.
        if(!Grids.Contains(grid)) {
            Grids.Add(grid);
        }
    }
    public void RemoveGridBlocker(GridBlocker grid) {
        if(Grids.Contains(grid)) {
            Grids.Remove(grid);
        }
    }
    /// <summary>
    /// Skips destroyed entries and returns the first blocker with a matching id. Returns null when
    /// none matches.
    /// </summary>
    public GridBlocker GetGridBlocker(string id) {
        // search for the grid
        for(int j = 0; j < Grids.Count; j++) {
            var grid = Grids[j];
            if(!grid) {
                continue;
            }
            if(grid.UniqueID == id) {
                return grid;
            }
        }
        return null;
    }

    /// <summary>
    /// Compares by id, so another component with the same UniqueID also counts as unlocked.
    /// </summary>
    public bool IsInUnBlockedGridList(GridBlocker grid) {
        return m_UnBlockedGrids.Contains(grid.UniqueID);
    }

    public bool IsBlockerUnlocked(string UniqueID)
    {
        if (m_UnBlockedGrids.Contains(UniqueID))
        {
            return true;
        }
        return false;
    }

    public int UnblockedGridCount()
    {
        return m_UnBlockedGrids.Count;
    }

    /// <summary>
    /// Scans for other sections that list the parent among their ANY-dependencies. Returns false
    /// when an unlocked one has no other unlocked ANY-dependency.
    /// </summary>
    public bool CanParentBeLocked(GridBlocker parent) {
        // check if another grid has this as an unlock criteria
        foreach(var Grid in Grids) {
            if(Grid == parent)
            {
                continue;
            }
            bool HasParentAsUnlockedDependancy = false;
            foreach( string UnlockedDependancyID in Grid.UnlockDependancyANY ) {
                if( UnlockedDependancyID != parent.UniqueID ) continue;
                HasParentAsUnlockedDependancy = true;
            }
            if( false == HasParentAsUnlockedDependancy ) continue;
            if( false == IsBlockerUnlocked( Grid.UniqueID ) ) continue;
            // Example: B lists A and C as ANY-dependencies and B is unlocked. With C locked, A
            // cannot be locked and false is returned. With C unlocked, B no longer depends on A.
            bool HasOtherUnlockedDependancy = false;
            foreach( string UnlockedDependancyID in Grid.UnlockDependancyANY ) {
                if( UnlockedDependancyID == parent.UniqueID ) continue;
                if( IsBlockerUnlocked( UnlockedDependancyID ) ) {
                    HasOtherUnlockedDependancy = true;
                    break;
                }
            }
            if( false == HasOtherUnlockedDependancy ) return false;
        }
        return true;
    }

    /// <summary>
    /// Returns the first blocker in Grids order that has no dependencies of either kind, treating
    /// null arrays as empty. Returns null when every blocker has dependencies.
    /// </summary>
    public GameObject GetFirstBlocker() {
        foreach(GridBlocker Blocker in Grids) {
            if( Blocker.UnlockDependancyALL != null && Blocker.UnlockDependancyALL.Length > 0 )
                continue;
            if( Blocker.UnlockDependancyANY != null && Blocker.UnlockDependancyANY.Length > 0 )
                continue;
            return Blocker.gameObject;
        }
        return null;
    }

    public bool AnyBlockersUnlocked() {
        return m_UnBlockedGrids != null && m_UnBlockedGrids.Count > 0;
    }

    /// <summary>
    /// Returns the internal list itself, so changes made by a caller alter this manager's state.
    /// </summary>
    public List<GridBlocker> GetAllGridBlockers() {
        return m_UnBlockedGridBlockers;
    }

    /// <summary>
    /// One pass in Grids order. A blocker with an empty ALL list unlocks at once. One that depends
    /// on a section unlocked later in the same pass is caught only if it comes after that section
    /// in the list. Auto-unlocks are saved but not counted for the mission.
    /// </summary>
    public void CheckForAutoUnlock() {
        foreach( GridBlocker Grid in Grids ) {
            if( !Grid ) continue;
            if( Grid.autoUnlock == false || IsBlockerUnlocked( Grid.UniqueID ) == true ) continue;

            bool bDependanciesOpen = true;
            foreach( string DependancysUniqueID in Grid.UnlockDependancyALL ) {
                if( IsBlockerUnlocked( DependancysUniqueID ) == false ) {
                    bDependanciesOpen = false;
                    break;
                }
            }
            
            if( bDependanciesOpen )  {
                Grid.Block(false);
                AddUnBlockedGrid(Grid, false, false);
            }
        }
    }

    public void RequestInitFreeAreas() {
        // A request made while setup is running is dropped, not queued.
        if(initializing) {
            return;
        }
        // Stays false until the coroutine finishes, so readers can tell when the grid is ready.
        freeAreasInitialized = false;
        StartCoroutine(InitFreeAreas());
    }

    public bool freeAreasInitialized { get; private set; }

    private IEnumerator InitFreeAreas() {
        initializing = true;

        // Polls once per frame until both buildings and blocker data are in. Before that, the grid
        // was just reset by OnDataReceived.
        while(buildingsLoaded == false || BlockersReceived == false) {
            yield return null;
        }
        var block = new AreaSubGrid();
        // mark building areas as occupied
        for(int i = 0; i < Building.AllInstances.Count; i++) {
            if(Building.AllInstances[i] != null && Building.AllInstances[i].Data != null) {
                block = GetReservedAreaFor(Building.AllInstances[i]);
                SetSubgrid(block, AreaGrid.Status.Occupied);
            }
        }

        yield return null;

        for(int i = 0, imax = GridBlocker.allInstances.Count; i < imax; i++) {
            var blocker = GridBlocker.allInstances[i];
            if(!blocker) {
                continue;
            }
            if(!blocker.enabled) {
                continue;
            }
            if(blocker.blocked) {
                continue;
            }
        }

        freeAreasInitialized = true;
        initializing = false;
        yield break;
    }

    
    /// <summary>
    /// Subtracts the grid origin only, without dividing by grid.sideLength. The result is in cells
    /// only when a cell is one unit wide.
    /// </summary>
    private UnityEngine.Vector2 FindCornerInGridSpace(UnityEngine.Vector3 corner) {
        var x = corner.x - grid.origin.x;
        var y = corner.z - grid.origin.z;
        return new Vector2(x, y);
    }

    /// <summary>
    /// The outer array is indexed by x and each column by y. Start values are clamped to 0 and
    /// truncated to int. Ends are clipped to the array size per column, and the end is counted from
    /// the clamped start: origin.x −2 with width 5 covers columns 0 to 4.
    /// </summary>
    private void SetSubgrid(AreaSubGrid block, AreaGrid.Status status) {
        int gridWidth = grid.grid.Length;

        // get grid coordinate range
        var originX = Mathf.Max(0, block.origin.x);
        var originY = Mathf.Max(0, block.origin.y);
        var cornerX = (int)(originX + block.gridWidth);
        var cornerY = (int)(originY + block.gridHeight);
        // check out of bounds
        int maxX = Mathf.Min(cornerX, gridWidth);
        for(int x = (int)originX; x < maxX; x++) {
            int maxY = Mathf.Min(cornerY, grid.grid[x].Length);
            for(int y = (int)originY; y < maxY; y++) {
                grid.grid[x][y] = status;
            }
        }
    }
    
    /// <summary>
    /// Uses inclusive maxima. For example, origin.x 1.5 with width 2 spans columns 1 to 2. The y
    /// limit is taken from the last column's length.
    /// </summary>
    public bool IsInsideGrid(AreaSubGrid block) {
        var minX = Mathf.FloorToInt(block.origin.x);
        var minY = Mathf.FloorToInt(block.origin.y);
        var maxX = Mathf.FloorToInt(block.origin.x + block.gridWidth - 1);
        var maxY = Mathf.FloorToInt(block.origin.y + block.gridHeight - 1);

        if(minX < 0 || minY < 0 || maxX >= grid.grid.Length || maxY >= grid.grid[grid.grid.Length - 1].Length) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Any negative cell in range makes the block not free. Parts past the upper edges are clipped
    /// and not checked, and a block of zero size counts as free.
    /// </summary>
    public bool IsGridFree(AreaSubGrid block) {
        var minX = Mathf.FloorToInt(block.origin.x);
        var minY = Mathf.FloorToInt(block.origin.y);
        var maxX = Mathf.FloorToInt(block.origin.x + block.gridWidth);
        var maxY = Mathf.FloorToInt(block.origin.y + block.gridHeight);

        //check what blockers are in this range
        int gridWidth = grid.grid.Length;
        int oMaxX = Mathf.Min(maxX, gridWidth);
        for (int x = minX ; x < oMaxX; x++) {
            int oMaxY = x < 0 ? maxY : Mathf.Min(maxY, grid.grid[x].Length);
            for (int y = minY; y < oMaxY; y++) {
                if (x < 0 || y < 0) {
                    return false;
                }
                AreaGrid.Status status = grid.grid[x][y];
                if (status != AreaGrid.Status.Free) {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Returns true on the first Occupied cell, or on a Blocked cell when checkForBlocked is set.
    /// Only the upper edges are clipped, so origins must not be negative.
    /// </summary>
    public bool IsGridOccupied(ref AreaSubGrid[] blocks, bool checkForBlocked = false) {
        if(blocks == null) {
            return false;
        }
        int gridWidth = grid.grid.Length;
        for(int i = 0; i < blocks.Length; i++) {
            var block = blocks[i];
            int maxX = (int)(block.origin.x + block.gridWidth);
            int maxY = (int)(block.origin.y + block.gridHeight);

            int oMaxX = Mathf.Min(maxX, gridWidth);
            for (int x = (int)block.origin.x; x < oMaxX; x++) {
                int oMaxY = Mathf.Min(maxY, grid.grid[x].Length);
                for (int y = (int)block.origin.y; y < oMaxY; y++) {
                    AreaGrid.Status status = grid.grid[x][y];
                    if (status == AreaGrid.Status.Occupied) {
                        return true;
                    }
                    if (checkForBlocked && status == AreaGrid.Status.Blocked) {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Finds the building by IdHash and reuses the building overload. It returns the id −10 marker
    /// when no building matches.
    /// </summary>
    private AreaSubGrid GetReservedAreaFor(int IdHash) {
        Building trueBuilding = null;
        for(int i = 0 ; i < Building.AllInstances.Count; i++) {
            if(Building.AllInstances[i] != null && Building.AllInstances[i].Data != null && Building.AllInstances[i].Data.IdHash == IdHash) {
                trueBuilding = Building.AllInstances[i];
                break;
            }
        }
        if(trueBuilding != null) {
            return GetReservedAreaFor(trueBuilding);
        }
        return new AreaSubGrid {id = -10};    // we don't have the building
    }

    /// <summary>
    /// Snaps the building centre using the rounded collider width. An even width floors x and z, so
    /// 2 at x 3.7 gives 3. An odd width puts it on a half cell, so 3 at 3.7 gives 3.5. The x parity
    /// is applied to both axes. The size is the ceiling of the extent span. Id −10 marks a missing
    /// building, data or collider.
    /// </summary>
    public AreaSubGrid GetReservedAreaFor(Building building) {
        if(building != null && building.Data != null) {
            Collider buildingCollider = building.cachedCollider;
            if(buildingCollider != null) {
                var block = new AreaSubGrid();
                block.id = building.Data.IdHash;
                // snap us to grid, so thick collider on buildings
                // don't mess up area calculations
                Vector3 initialPosition = building.cachedTransform.position;
                if(Mathf.RoundToInt(buildingCollider.bounds.size.x) % 2 == 0) {
                    initialPosition.x = Mathf.FloorToInt(initialPosition.x);
                    initialPosition.z = Mathf.FloorToInt(initialPosition.z);
                } else {
                    initialPosition.x = Mathf.FloorToInt(initialPosition.x) + 0.5F;
                    initialPosition.z = Mathf.FloorToInt(initialPosition.z) + 0.5F;
                }
                Vector3 buildingMin = initialPosition - new Vector3(buildingCollider.bounds.extents.x, 0f, buildingCollider.bounds.extents.z);
                Vector2 originInGridSpace = FindCornerInGridSpace(buildingMin);

                Vector3 buildingMax = initialPosition + new Vector3(buildingCollider.bounds.extents.x, 0f, buildingCollider.bounds.extents.z);
                Vector2 cornerInGridSpace = FindCornerInGridSpace(buildingMax);

                block.gridWidth = Mathf.CeilToInt(cornerInGridSpace.x - originInGridSpace.x);
                block.gridHeight = Mathf.CeilToInt(cornerInGridSpace.y - originInGridSpace.y);
                block.origin = originInGridSpace;

                return block;
            }
        }
        return new AreaSubGrid {id = -10};
    }

    public AreaSubGrid GetReservedAreaFor(Vector3 centerPos, float size)
    {
        // Uses the same parity rule as the collider overload: an even rounded size floors the
        // centre, any other size moves it to the half cell.
        bool isOdd = Mathf.RoundToInt(size) % 2 == 0;
        if(isOdd) {
            centerPos.x = Mathf.FloorToInt(centerPos.x);
            centerPos.z = Mathf.FloorToInt(centerPos.z);
        } else {
            centerPos.x = Mathf.FloorToInt(centerPos.x) + 0.5F;
            centerPos.z = Mathf.FloorToInt(centerPos.z) + 0.5F;
        }
        var extents = size * 0.5F;
        Vector3 buildingMin = centerPos - new Vector3(extents, 0f, extents);
        Vector2 originInGridSpace = FindCornerInGridSpace(buildingMin);

        Vector3 buildingMax = centerPos + new Vector3(extents, 0f, extents);
        Vector2 cornerInGridSpace = FindCornerInGridSpace(buildingMax);
        var buildingBlock = new AreaSubGrid();

        // always make blocks cover one extra position on the grid
        buildingBlock.gridWidth = (int)(cornerInGridSpace.x - originInGridSpace.x + 1);
        buildingBlock.gridHeight = (int)(cornerInGridSpace.y - originInGridSpace.y + 1);
        buildingBlock.origin = originInGridSpace;
        buildingBlock.id = 0;

        return buildingBlock;
    }

    /// <summary>
    /// Writes Free only for blocks with useGrid set. SetSubgrid overwrites cells unconditionally,
    /// so the last call on a cell wins between this and BlockGridBlocks.
    /// </summary>
    public void RegisterInitialFreeBlocks(ref AreaSubGrid[] blocks) {
        if(blocks == null) {
            return;
        }
        for(int i = 0; i < blocks.Length; i++) {
            var block = blocks[i];
            if(block.useGrid) {
                SetSubgrid(block, AreaGrid.Status.Free);
            }
        }
    }

    public void BlockGridBlocks(ref AreaSubGrid[] blocks) {
        if(blocks == null) {
            return;
        }
        for(int i = 0; i < blocks.Length; i++) {
            var block = blocks[i];
            if(block.useGrid) {
                SetSubgrid(block, AreaGrid.Status.Blocked);
            }
        }
    }

    public void MarkBuildingAreaAsOccupied(Building building) {
        // Ignored until blocker data arrives, because OnDataReceived resets the grid and
        // InitFreeAreas then marks every building anyway.
        if(!BlockersReceived) {
            return;
        }
        var block = GetReservedAreaFor(building);
        // Skips the −10 marker returned for a building without data or collider.
        if(block.id != -10) {
            SetSubgrid(block, AreaGrid.Status.Occupied);
        }
    }

    public void MarkBuildingAreaAsFree(Building building) {
        if(!BlockersReceived) {
            return;
        }
        var block = GetReservedAreaFor(building);
        if(block.id != -10) {
            SetSubgrid(block, AreaGrid.Status.Free);
        }
    }

    /// <summary>
    /// Picks the candidate slot closest to wantedPos by 2D squared distance and drops it to the
    /// ground. If the building's own footprint is free, the only candidate is wantedPos. Returns
    /// false with result untouched when no slot exists.
    /// </summary>
    public bool GetFreePositionFor(ref UnityEngine.Vector3 result, float width, float height, UnityEngine.Vector3 offset, UnityEngine.Vector3 wantedPos, Building building) {
        List<UnityEngine.Vector3> slots = FindFreeSlots(width, height, offset, wantedPos, building);

        if(slots.Count == 0) {
            return false;
        }

        float closestDist = Mathf.Infinity;
        UnityEngine.Vector3 closestPosition = wantedPos;
        for(int i = 0; i < slots.Count; i++) {
            float dist = ToolKit.SqrDistance2D(slots[i], wantedPos);
            if(dist < closestDist) {
                closestDist = dist;
                closestPosition = slots[i];
            }
        }
        result = closestPosition;
        ToolKit.DropToGround(ref result);

        return true;
    }

    /// <summary>
    /// In the rectangle scans, column holds where a run of heights began and row holds the height
    /// before that run.
    /// </summary>
    private struct Cell {
        public int column;
        public int row;

        public Cell(int _column, int _row) {
            this.column = _column;
            this.row = _row;
        }

        /// <summary>
        /// Maps row along x and column along z, both scaled by the cell side from the grid origin.
        /// </summary>
        public UnityEngine.Vector3 toWorld(AreaGrid grid) {
            var r = grid.origin;
            r.x += this.row * grid.sideLength;
            r.z += this.column * grid.sideLength;
            return r;
        }
    }

    private enum AreaAction {
        NONE = 0,
        ADD_RESERVED = 1,
        REMOVE_RESERVED = 2,
    }

    // maximimal rectangle
    // http://stackoverflow.com/questions/3776411/fast-algorithm-for-inscribing-biggest-rectangle-in-black-island-of-image
    // http://www.drdobbs.com/database/the-maximal-rectangle-problem/184410529
    // http://stackoverflow.com/questions/217424/largest-rectangle-in-a-grid
    public List<UnityEngine.Vector3> FindFreeSlots(float width, float height, UnityEngine.Vector3 offset, UnityEngine.Vector3 position, Building building) {
        int widthCol = UnityEngine.Mathf.CeilToInt(width / grid.sideLength);
        int heightRow = UnityEngine.Mathf.CeilToInt(height / grid.sideLength);

        if(stack == null) {
            stack = new Stack<Cell>();
        }

        if(heightCache == null) {
            heightCache = new GridCache(grid.gridHeight);
        }

        stack.Clear();
        heightCache.Clear();

        if(slots == null) {
            slots = new List<Vector3>(64);
        }
        slots.Clear();

        // always process indiviual grid squares
        var block = GetReservedAreaFor(building);
        if(IsInsideGrid(block)) {
            if(IsGridFree(block)) {
                slots.Add(position);
                return slots;
            }
        } else {
            Debug.LogWarning("Building was outside grid " + building.name, building);
        }

        // iterate across the matrix, row by row
        for( int row = 0; row < grid.gridWidth; row++ ) {
            int columnWeIstdHeightForRow = 0;
            heightCache.Aggregate(grid.grid[row]);
            for( int wall = 0; wall <= grid.gridHeight; wall++ ) {
                int directAlongArrayPotentialBlockHeight = heightCache.Get(wall);
                if(directAlongArrayPotentialBlockHeight > columnWeIstdHeightForRow) {
                    stack.Push(new Cell(wall, columnWeIstdHeightForRow));
                    columnWeIstdHeightForRow = directAlongArrayPotentialBlockHeight;
                } else if(directAlongArrayPotentialBlockHeight < columnWeIstdHeightForRow) {
                    Cell cell;
                    do {
                        cell = stack.Pop();

                        var block_width = wall - cell.column;
                        if(block_width >= heightRow && columnWeIstdHeightForRow >= widthCol) {
                            // Each fit adds two candidates at opposite corners of the rectangle,
                            // moved inward by half the footprint.
                            UnityEngine.Vector3 topCorner = new UnityEngine.Vector3(row + 1, 0, cell.column) * grid.sideLength + grid.origin;
                            UnityEngine.Vector3 bottomCorner = new UnityEngine.Vector3(row - columnWeIstdHeightForRow + 1, 0, wall) * grid.sideLength + grid.origin;

                            topCorner.x -= widthCol * 0.5F;
                            topCorner.z += heightRow * 0.5F;

                            bottomCorner.x += widthCol * 0.5F;
                            bottomCorner.z -= heightRow * 0.5F;

                            ToolKit.DropToGround(ref topCorner);
                            ToolKit.DropToGround(ref bottomCorner);

                            slots.Add(topCorner);
                            slots.Add(bottomCorner);
                        }

                        columnWeIstdHeightForRow = cell.row;
                    } while(directAlongArrayPotentialBlockHeight < columnWeIstdHeightForRow);

                    columnWeIstdHeightForRow = directAlongArrayPotentialBlockHeight;

                    // The last popped start is pushed back with the lower height, so the remaining
                    // rectangle keeps that earlier start column.
                    if(columnWeIstdHeightForRow != 0) {
                        stack.Push(cell);
                    }
                }
            }
        }

        return slots;
    }

    /// <summary>
    /// Uses the grid passed in, not the static one, and allocates its own stack and cache each
    /// call. The scan starts at the building's current position minus half its footprint and wraps
    /// around both axes, so the first fit found lies near the building.
    /// </summary>
    public int FindFreeSlotNearPosition(AreaGrid grid, float width, float height, UnityEngine.Vector3 offset, ref UnityEngine.Vector3 Position, Building building) {
        int widthCol = UnityEngine.Mathf.CeilToInt(width / grid.sideLength);
        int heightRow = UnityEngine.Mathf.CeilToInt(height / grid.sideLength);

        UnityEngine.Vector3 retPosition = UnityEngine.Vector3.zero;
        int retFailureScore = 100;
        UnityEngine.Vector3 testDesiredPosition = building.cachedTransform.position;

        var stack = new Stack<Cell>();

        GridCache heightCache = new GridCache(grid.gridHeight);

        var originedPos = testDesiredPosition - grid.origin;
        originedPos.x = originedPos.x / grid.sideLength;
        originedPos.z = originedPos.z / grid.sideLength;

        var halfWidthCol = Mathf.CeilToInt((width / grid.sideLength) * 0.5F);
        var halfHeightRow = Mathf.CeilToInt((height / grid.sideLength) * 0.5F);

        // Start indices are clamped to the grid. A start equal to gridWidth wraps back to row 0 on
        // the first step.
        var min_row = Mathf.Clamp(Mathf.CeilToInt(originedPos.x) - halfWidthCol, 0, grid.gridWidth);
        var min_col = Mathf.Clamp(Mathf.CeilToInt(originedPos.z) - halfHeightRow, 0, grid.gridHeight);

        // iterate across the matrix, row by row
        for(int u = 0; u < grid.gridWidth; u++) {
            int row = u + min_row;
            if(row >= grid.gridWidth) {
                row -= grid.gridWidth;
            }

            int columnWeIstdHeightForRow = 0;
            stack.Clear();
            heightCache.Aggregate(grid.grid[row]);
            // This loop wraps, so open runs are closed with a zero height at the grid end and
            // again after the last wrapped column.
            for(int v = 0; v <= grid.gridHeight + 1; v++) {
                int wall = v + min_col;
                bool closing = wall == grid.gridHeight || v == grid.gridHeight + 1;
                if(wall > grid.gridHeight) {
                    wall -= grid.gridHeight + 1;
                }

                // A closing step feeds height 0, so every open run is popped before the scan moves
                // on.
                int directAlongArrayPotentialBlockHeight = closing ? 0 : heightCache.Get(wall);
                if(directAlongArrayPotentialBlockHeight > columnWeIstdHeightForRow) {
                    stack.Push(new Cell(wall, columnWeIstdHeightForRow));
                    columnWeIstdHeightForRow = directAlongArrayPotentialBlockHeight;
                } else if(directAlongArrayPotentialBlockHeight < columnWeIstdHeightForRow) {
                    Cell cell;
                    do {
                        cell = stack.Pop();

                        var block_width = wall - cell.column;

                        // check if this would work
                        if(block_width >= heightRow && columnWeIstdHeightForRow >= widthCol) {
                            retPosition = grid.origin;

                            retPosition += new UnityEngine.Vector3((row - widthCol + 1) * grid.sideLength, 0, cell.column * grid.sideLength);
                            retPosition -= offset;
                            retPosition += new UnityEngine.Vector3(width * 0.5F, 0, height * 0.5F);

                            Position = retPosition;
                            return 0;
                        } else {
                            // The shortfall in each direction is added. For example, needing 4
                            // columns and 3 rows, a run 2 columns wide and 3 high scores 2. The
                            // lowest score keeps its position.
                            var failureScore = UnityEngine.Mathf.Max(heightRow - block_width, 0) + UnityEngine.Mathf.Max(widthCol - columnWeIstdHeightForRow, 0);
                            if(failureScore < retFailureScore) {
                                retFailureScore = failureScore;
                                retPosition = grid.origin;

                                retPosition += new UnityEngine.Vector3((row - widthCol + 1) * grid.sideLength, 0, cell.column * grid.sideLength);
                                retPosition -= offset;
                                retPosition += new UnityEngine.Vector3(width * 0.5F, 0, height * 0.5F);
                            }
                        }

                        columnWeIstdHeightForRow = cell.row;
                    } while(directAlongArrayPotentialBlockHeight < columnWeIstdHeightForRow);

                    columnWeIstdHeightForRow = directAlongArrayPotentialBlockHeight;

                    if(columnWeIstdHeightForRow != 0) {
                        stack.Push(cell);
                    }
                }
            }
        }

        // With no fit, it returns the best score and its position. If no run was ever checked, it
        // returns 100 and Vector3.zero.
        Position = retPosition;
        return retFailureScore;
    }
}
