/*
 * Runs a leaderboard panel that switches between individual and group views and between race,
 * country and alliance lists, fetches each list from the server, and renders it as rows in an NGUI
 * grid. The button handlers set the category and faction, then call LoadData, which cancels any
 * pending list request, posts the query and sends the reply to the callback for the current view.
 * Most callbacks drop replies that are not the last completed request tracked in
 * _lastCategoryRequest, destroy the rows kept in DataList, rebuild the player or tribe lists and
 * render them again. Individual race and country lists merge a fixed top block with a window of
 * players around the caller's own rank, bounded by browseUPindex and browseDOWNindex, which the
 * two Browse methods page through. Group race and country lists go to the world map views instead,
 * and the panel hides HUD buttons from Start until OnDestroy, which also cancels outstanding
 * requests.
 */
#region using directives

using System;
using System.Collections;
using System.Collections.Generic;
using DeltaDNA;
using UnityEngine;

#endregion

public class TopLists : BaseTribePanel
{
    /// <summary>
    /// The selected value decides which request and callback LoadData uses, and which rank the
    /// attack button receives. FACTION is sent to the server as "RACE", COUNTRY as "COUNTRY", and
    /// TRIBES takes a separate tribe request path.
    /// </summary>
    public enum TopListType
    {
        FACTION,
        COUNTRY,
        TRIBES
    }

    /// <summary>
    /// Caps how many tribe rows PopulateTribes creates from the sorted tribe list. The caller's own
    /// tribe is added as one extra row only when its rank lies beyond this cap.
    /// </summary>
    private const int topListAmount = 20;

    public UILabel CountryLabel;
    public UILabel FactionLabel;
    public UILabel LocalTitleLabel;

    #region Tab Groups

    [Header( "Tabs" )]
    public UITabGroup topTabGroup;

    public UITabGroup middleTabGroup;
    public UITabGroup bottomTabGroup;
    public UITabGroup individualbottomTabGroup;

    #endregion

    #region Parent Buttons

    [Header( "Parent Buttons" )]
    public GameObject individualButton;

    public GameObject groupButton;

    public GameObject individualBtnRoots;
    public GameObject groupBtnRoots;

    #endregion

    #region Group Buttons

    [Header( "Group Buttons" )]
    public GameObject mapButton;

    public GameObject countryButton;
    public GameObject allianceButton;

    #endregion

    #region Individual Buttons

    [Header( "Individual Buttons" )]
    public GameObject raceButton;

    public GameObject individualCountryButton;
    public GameObject individualAllianceButton;
    public GameObject toggleRoots;

    public UISprite countryImg;
    public UIWidget flagAlienOverlay;

    public UILabel NoCountryFlagTxt;

    #endregion

    #region toggle Buttons

    [Header( "toggle Buttons" )]
    public UIToggle humanToggle;
    public UIToggle alienToggle;

    #endregion

    #region Other vars

    [Header( "Other" )]
    public UILabel raceBtntxt;

    public UILabel noListTxt;
    public UILabel allianceName;

    /// <summary>
    /// True after the individual parent button and false after the group one. It picks the reply
    /// callback in LoadData, decides whether TRIBES shows the caller's own alliance or all tribes,
    /// and controls whether player rows show an info button.
    /// </summary>
    private bool _individualSelected;
    /// <summary>
    /// Sent as the "faction" field of the top list query. It is set from the caller's own faction
    /// on the individual and country clicks, and from humanToggle in OnToggleChange.
    /// </summary>
    private Faction _selectedFaction;

    #endregion

    public UILabel notAvailableLabel;

    #region public variables

    public UIGrid grid;
    public UIDraggablePanel dragPanel;

    #endregion

    public GameObject _countryInfo;
    public UISprite _countryFlag;
    public GameObject _alienMask;
    public UILabel _buffLabel;

    #region protected variables

    private TopListType _selectedCategory;

    #endregion

    #region private variables

    /// <summary>
    /// Filled from the "country" field by LocalListNameReceived and substituted for {X} in the
    /// local tab and description texts.
    /// </summary>
    private string country = string.Empty;
    /// <summary>
    /// A value of -1 means no request; OnDestroy cancels any other value and resets it.
    /// </summary>
    private int cancelJoinRequestID = -1;
    /// <summary>
    /// Id of the list or browse request whose reply is awaited, or -1 when none. Callbacks compare
    /// it with NetworkManager.LastCompletedRequestID to ignore replies from requests a newer one
    /// replaced, and reset it to -1 once a reply is handled.
    /// </summary>
    private int _lastCategoryRequest = -1;

    public DisplayRudder _rudder;

    #endregion

    #region private

    /// <summary>
    /// Holds every row GameObject instantiated into the grid, so each refresh can DestroyImmediate
    /// the old rows before building new ones. A row that is not added here would stay in the grid
    /// across refreshes.
    /// </summary>
    private List<GameObject> DataList = new List<GameObject>();

    #endregion

    // Battle log Panel
    public GameObject BattleLogButton;
    public GameObject BattleLogPanel;

    #region Player Browsing

    /// <summary>
    /// Lower and upper rank bounds of the nearby-players window shown under the top block.
    /// CompileToplist keeps only nearby players inside them, and the Browse methods send them as
    /// the paging position.
    /// </summary>
    private int browseUPindex;
    private int browseDOWNindex;
    /// <summary>
    /// Makes LoadData call _rudder.Init only on its first run for this panel.
    /// </summary>
    private bool mainRudderInitDone;
    /// <summary>
    /// Prefabs for the up-arrow, down-arrow and player rows. PopulatePlayers loads them lazily into
    /// static fields, so all panel instances share them after the first load.
    /// </summary>
    private static UnityEngine.Object _upArrowRes;
    private static UnityEngine.Object _downArrowRes;
    private static UnityEngine.Object _itemRes;

    public TopListType SelectedCategory
    {
        get { return _selectedCategory; }
    }

    /// <summary>
    /// One leaderboard row. Entries with id "UP-YARRRR-OW" or "DOWN-YARRRR-OW" and rank -1 are
    /// sentinels that PopulatePlayers turns into arrow rows instead of player rows.
    /// </summary>
    public class PlayerData
    {
        public string id = string.Empty;
        public int rank;
        public string name = string.Empty;
        public string ClanId = string.Empty;
        public int notoriety;
        public Faction Faction;
        public COUNTRY Country;
        public string FacebookId = string.Empty;

        public PlayerData()
        {
        }

        /// <summary>
        /// Used by CompileToplist to build the sentinel entries; Faction and Country keep their
        /// default values.
        /// </summary>
        public PlayerData( string id, int rank, string name, string clanId, int notoriety, string facebookId )
        {
            this.id = id;
            this.rank = rank;
            this.name = name;
            ClanId = clanId;
            this.notoriety = notoriety;
            this.FacebookId = facebookId;

            // Check if we're dealing with facebook id that needs to be unscrambled or unLZFed
            if ( !FacebookId.IsNumber() )
                FacebookId = NetworkManager.LZFDecompress( FacebookId );
        }

        // Creates items from json received from the server, data structure assumed
        public static PlayerData CreateFromJson( JALROTIA_JSONObject obj, int rank )
        {
            // Rank comes from the caller, not from the JSON. Callers pass the 1-based position in
            // the reply, or 0 for browse results, and some of them overwrite it later with a
            // computed rank.
            PlayerData data = new PlayerData();

            data.rank = rank;

            obj.GetField( ref data.id, "_id" );
            obj.GetField( ref data.name, "name" );
            obj.GetField( ref data.ClanId, "tribe" );
            obj.GetField( ref data.notoriety, "notoriety" );
            obj.GetFieldEnum<Faction>( ref data.Faction, "faction", Faction.HUMANS );
            obj.GetFieldEnum<COUNTRY>( ref data.Country, "country_buff", COUNTRY.NONE );
            // A missing "facebook_id" field becomes an empty string before the decompress check
            // below runs.
            data.FacebookId = ( obj[ "facebook_id" ] == null ) ? string.Empty : obj[ "facebook_id" ].str;

            // Check if we're dealing with facebook id that needs to be unscrambled or unLZFed
            if ( !data.FacebookId.IsNumber() )
                data.FacebookId = NetworkManager.LZFDecompress( data.FacebookId );

            return data;
        }
    }

    /// <summary>
    /// targets is the list PopulatePlayers renders, in display order. nearbyPlayers holds players
    /// around the caller's rank from "playerlist" or from browse replies. topListPlayers holds the
    /// "toplist" block, which is always shown first.
    /// </summary>
    List<PlayerData> targets;
    List<PlayerData> nearbyPlayers;
    List<PlayerData> topListPlayers;

    #endregion

    #region World Map

    [Header( "WorldMap" )]
    public TopListWorldMap worldMapUI;

    public TopListWorldCountry worldCountryUI;

    #endregion

    /// <summary>
    /// Tribes from the group tribe list, sorted by notoriety and ranked from 1, which
    /// PopulateTribes renders.
    /// </summary>
    List<TribeData> tribeTargets;

    /// <summary>
    /// Caller's rank from the "playerrank" field of the last individual reply; it is set to -1 when
    /// that reply lacks the field.
    /// </summary>
    int playerRank = 0;

    #region Unity methods

    /// <summary>
    /// Creates the lists before any callback can use them, wires the buttons, shows the caller's
    /// flag or a no-country text, and starts in the group view with the first tab of each group
    /// selected. Most handlers are assigned with =, which replaces any handler already on those
    /// buttons; the battle log button uses +=.
    /// </summary>
    private void Awake()
    {
        targets = new List<PlayerData>();
        nearbyPlayers = new List<PlayerData>();
        topListPlayers = new List<PlayerData>();
        tribeTargets = new List<TribeData>();

        if ( BattleLogButton )
        {
            UIEventListener.Get( BattleLogButton ).onClick += ShowBattleLog;
        }

        if ( notAvailableLabel )
        {
            notAvailableLabel.text = Language.Get( "LIGHTHOUSE_NEEDED_TOPLIST" );
            NGUITools.SetActive( notAvailableLabel.gameObject, false );
        }
        if ( CountryLabel )
        {
            CountryLabel.text = "COUNTRY (Faction)";
        }
        if ( FactionLabel )
        {
            FactionLabel.text = "RACE";
        }

        UIEventListener.Get( individualButton ).onClick = OnIndividualButtonClicked;
        UIEventListener.Get( groupButton ).onClick = OnGroupButtonClicked;

        UIEventListener.Get( raceButton ).onClick = OnRaceButtonClicked;
        // Race and map share one handler, as do both country buttons and both alliance buttons.
        // The individual and group button rows therefore lead to the same loads, and
        // _individualSelected tells the two views apart.
        UIEventListener.Get( mapButton ).onClick = OnRaceButtonClicked;

        UIEventListener.Get( countryButton ).onClick = OnCountryButtonClicked;
        UIEventListener.Get( individualCountryButton ).onClick = OnCountryButtonClicked;

        UIEventListener.Get( allianceButton ).onClick = OnAllianceButtonClicked;
        UIEventListener.Get( individualAllianceButton ).onClick = OnAllianceButtonClicked;

        // Only humanToggle is observed: OnToggleChange derives the faction from humanToggle.value
        // alone.
        humanToggle.onChange.Add( new EventDelegate( OnToggleChange ) );

        // set country flag or a disclaimer if they have none
        string cFlag = CountryBuffPanel.GetFlagSprite( GameManager.Instance.Country );
        // An empty flag sprite name means the caller has no country, so the disclaimer text shows
        // and the flag image hides. The alien overlay is shown only for the ALIENS faction.
        NoCountryFlagTxt.gameObject.SetActive( string.IsNullOrEmpty( cFlag ) );
        countryImg.gameObject.SetActive( !string.IsNullOrEmpty( cFlag ) );
        countryImg.spriteName = cFlag;
        flagAlienOverlay.gameObject.SetActive( GameManager.Instance != null &&
            GameManager.Instance.Faction == Faction.ALIENS );

        // Have the alliancename be set but disabled (incase we don't get a response from the server)
        if ( GameManager.Instance != null )
        {
            allianceName.text = GameManager.Instance.TribeInfo.name;
            allianceName.gameObject.SetActive( false );
        }

        // Every tab group starts on its first tab, matching the FACTION category the handlers load
        // first.
        topTabGroup.Select( 0 );
        middleTabGroup.Select( 0 );
        bottomTabGroup.Select( 0 );
        individualbottomTabGroup.Select( 0 );

        individualBtnRoots.SetActive( false );
        groupBtnRoots.SetActive( true );
    }

    /// <summary>
    /// Lets other code select a top tab by index.
    /// </summary>
    public void SetTopTab( int Idx )
    {
        topTabGroup.Select( Idx );
    }

    /// <summary>
    /// Shows the battle log panel and the "Button_selected" child of its button, which marks the
    /// button as active.
    /// </summary>
    public void ShowBattleLog( GameObject go )
    {
        BattleLogPanel.SetActive( true );
        BattleLogButton.transform.FindChild( "Button_selected" ).gameObject.SetActive( true );
    }

    void HideBattleLog( GameObject go )
    {
        BattleLogPanel.SetActive( false );
        BattleLogButton.transform.FindChild( "Button_selected" ).gameObject.SetActive( false );
    }

    /// <summary>
    /// Unity's equality makes a destroyed panel compare equal to null, so a reply that arrives
    /// after the panel is gone stops here. When "available" is true, the country name replaces {X}
    /// in the localized tab and description texts; otherwise both labels keep their current text.
    /// </summary>
    void LocalListNameReceived( string obj )
    {
        if ( this == null )
            return;

        JALROTIA_JSONObject json = new JALROTIA_JSONObject( obj );
        if ( json == null )
            return;

        bool available = false;
        json.GetField( ref available, "available" );

        if ( available )
        {
            json.GetField( ref country, "country" );
            if ( CountryLabel )
            {
                CountryLabel.text = ( Language.Get( "TOP_LIST_LOCAL_TAB" ) ).Replace( "{X}", country );
            }
            if ( LocalTitleLabel )
            {
                LocalTitleLabel.text = ( Language.Get( "TOP_LIST_LOCAL_DESC" ) ).Replace( "{X}", country );
            }
        }
    }

    /// <summary>
    /// HUD buttons hidden here are shown again in OnDestroy, so the two calls bracket the panel's
    /// lifetime.
    /// </summary>
    private void Start()
    {
        HUDElement.HideAllHudButtons();

        if ( _rudder )
            _rudder.Init( _rudder.gameObject );
    }

    /// <summary>
    /// Cancels any outstanding requests so their callbacks do not run against a destroyed panel,
    /// then resets the ids to -1.
    /// </summary>
    private void OnDestroy()
    {
        if ( cancelJoinRequestID != -1 )
        {
            if ( NetworkManager.Instance )
                NetworkManager.Instance.CancelRequest( cancelJoinRequestID );

            cancelJoinRequestID = -1;
        }

        if ( _lastCategoryRequest != -1 )
        {
            if ( NetworkManager.Instance )
                NetworkManager.Instance.CancelRequest( _lastCategoryRequest );

            _lastCategoryRequest = -1;
        }

        HUDElement.ShowAllHudButtons();
    }

    #endregion

    #region Button callbacks

    /// <summary>
    /// Switches to the individual button row with the faction toggles visible. It starts from the
    /// caller's own faction and the FACTION list, resets the bottom tab and loads that list.
    /// </summary>
    private void OnIndividualButtonClicked( GameObject go )
    {
        _individualSelected = true;

        individualBtnRoots.SetActive( true );
        groupBtnRoots.SetActive( false );
        toggleRoots.SetActive( true );

        _selectedFaction = GameManager.Instance.Faction;

        // The toggle shows the faction being listed: it is on for humans and off for aliens.
        humanToggle.value = _selectedFaction == Faction.HUMANS;

        _selectedCategory = TopListType.FACTION;

        individualbottomTabGroup.Select( 0 );

        allianceName.gameObject.SetActive( false );

        LoadData( _selectedCategory );
    }

    /// <summary>
    /// Returns to the group button row and the FACTION list, and leaves _selectedFaction as it was.
    /// </summary>
    private void OnGroupButtonClicked( GameObject go )
    {
        _individualSelected = false;

        individualBtnRoots.SetActive( false );
        groupBtnRoots.SetActive( true );

        _selectedCategory = TopListType.FACTION;
        bottomTabGroup.Select( 0 );
        allianceName.gameObject.SetActive( false );
        LoadData( _selectedCategory );
    }

    /// <summary>
    /// Loads the race list for the current _selectedFaction and shows the toggles so the faction
    /// can be changed.
    /// </summary>
    private void OnRaceButtonClicked( GameObject go )
    {
        _selectedCategory = TopListType.FACTION;
        toggleRoots.SetActive( true );

        allianceName.gameObject.SetActive( false );

        LoadData( _selectedCategory );
    }

    /// <summary>
    /// Resets the faction to the caller's own and hides the toggles, so a country list is always
    /// requested with the caller's faction.
    /// </summary>
    private void OnCountryButtonClicked( GameObject go )
    {
        _selectedCategory = TopListType.COUNTRY;
        _selectedFaction = GameManager.Instance.Faction;

        toggleRoots.SetActive( false );

        allianceName.gameObject.SetActive( false );

        LoadData( _selectedCategory );
    }

    /// <summary>
    /// The alliance name label appears only in individual mode, where LoadData fetches the caller's
    /// own tribe; group mode lists all tribes instead.
    /// </summary>
    private void OnAllianceButtonClicked( GameObject go )
    {
        _selectedCategory = TopListType.TRIBES;

        toggleRoots.SetActive( false );

        if ( _individualSelected )
            allianceName.gameObject.SetActive( true );

        LoadData( _selectedCategory );
    }

    /// <summary>
    /// Appends one grid row per entry in targets and does not remove existing rows, so each caller
    /// destroys DataList first when the grid must be rebuilt. It also shows the scroll panel and
    /// hides both world map views, since player rows and map views are exclusive.
    /// </summary>
    private void PopulatePlayers()
    {
        if ( targets != null && grid != null && grid.transform != null )
        {
            if ( _upArrowRes == null )
                _upArrowRes = Resources.Load( "GUI/Buttons/Toplist_UpArrow" );
            if ( _downArrowRes == null )
                _downArrowRes = Resources.Load( "GUI/Buttons/Toplist_DownArrow" );
            if ( _itemRes == null )
                _itemRes = Resources.Load( "GUI/Buttons/Toplist_Item" );

            dragPanel.gameObject.SetActive( true );
            worldMapUI.gameObject.SetActive( false );
            worldCountryUI.gameObject.SetActive( false );

            int counter = 0;

            foreach ( PlayerData player in targets )
            {
                // Sentinel ids become arrow rows, whose ToplistBrowse component gets this panel as
                // parentPanel. Any row whose prefab failed to load is skipped.
                if ( player.id == "UP-YARRRR-OW" )
                {
                    if ( !_upArrowRes )
                        continue;
                    GameObject playerItem = Instantiate( _upArrowRes ) as GameObject;

                    if ( playerItem != null )
                    {
                        playerItem.transform.parent = grid.transform;
                        playerItem.transform.localPosition = Vector3.zero;
                        playerItem.transform.localScale = Vector3.one;

                        DataList.Add( playerItem );

                        ToplistBrowse bwp = playerItem.GetComponent<ToplistBrowse>();

                        if ( bwp )
                            bwp.parentPanel = this;
                    }
                }
                else if ( player.id == "DOWN-YARRRR-OW" )
                {
                    if ( !_downArrowRes )
                        continue;
                    GameObject playerItem = Instantiate( _downArrowRes ) as GameObject;

                    if ( playerItem != null )
                    {
                        playerItem.transform.parent = grid.transform;
                        playerItem.transform.localPosition = Vector3.zero;
                        playerItem.transform.localScale = Vector3.one;

                        DataList.Add( playerItem );

                        ToplistBrowse bwp = playerItem.GetComponent<ToplistBrowse>();

                        if ( bwp )
                            bwp.parentPanel = this;
                    }
                }
                else
                {
                    if ( !_itemRes )
                        continue;
                    GameObject playerItem = Instantiate( _itemRes ) as GameObject;

                    if ( playerItem == null || playerItem.transform == null )
                        continue;

                    // For a player in a clan, a separate tribe info request fetches the emblem,
                    // and the row is placed right away with the prefab's emblem until the reply
                    // arrives. The reply re-checks the panel and the row, because a refresh may
                    // destroy both before it comes back.
                    if ( player.ClanId != string.Empty )
                    {
                        NetworkManager.Instance.Request( new GetTribeInfoRequest( player.ClanId, true, obj =>
                        {
                            if ( this == null )
                                return;

                            if ( string.IsNullOrEmpty( obj ) )
                                return;

                            if ( playerItem == null || playerItem.transform == null )
                                return;

                            TopListItem tribeItem = playerItem.GetComponent<TopListItem>();
                            if ( tribeItem == null )
                                return;

                            JALROTIA_JSONObject tribeJson = new JALROTIA_JSONObject( obj );

                            // Emblem values used when the tribe JSON lacks the matching field.
                            EmblemColor _emblemColor1 = EmblemColor.DarkBlue;
                            EmblemColor _emblemColor2 = EmblemColor.LightGreen;
                            int symbol = 1;

                            if ( tribeJson.HasField( "primary_color" ) )
                                ToolKit.TryParseEnum<EmblemColor>( ref _emblemColor1, tribeJson[ "primary_color" ].str );
                            if ( tribeJson.HasField( "secondary_color" ) )
                                ToolKit.TryParseEnum<EmblemColor>( ref _emblemColor2, tribeJson[ "secondary_color" ].str );
                            if ( tribeJson.HasField( "symbol" ) )
                                symbol = (int)tribeJson[ "symbol" ].n;

                            // Set emblem colors and symbol
                            tribeItem.ClanIcon.color = EnumToColor( _emblemColor1 );
                            tribeItem.ClanEdge.color = EnumToColor( _emblemColor2 );
                            tribeItem.ClanSymbol.color = EnumToColor( _emblemColor2 );
                            // The symbol number picks the sprite by name; for example, symbol 3
                            // gives "Emblem_symbol_3".
                            tribeItem.ClanSymbol.spriteName = "Emblem_symbol_" + symbol;
                        } ) );
                    }
                    else
                    {
                        TopListItem ii = playerItem.GetComponent<TopListItem>();

                        if ( ii )
                        {
                            // A player without a clan gets placeholder text, and the emblem parts
                            // are set to 0.2 alpha so the empty emblem looks faded.
                            ii.ClanNameLabel.text = Language.Get( "CHAT_EMPTY_STRING", "Text" );
                            ii.ClanIcon.alpha = ii.ClanSymbol.alpha = ii.ClanEdge.alpha = 0.2f;
                        }
                    }

                    playerItem.transform.parent = grid.transform;
                    playerItem.transform.localPosition = Vector3.zero;
                    playerItem.transform.localScale = Vector3.one;

                    // Update the item
                    TopListItem itemScript = playerItem.GetComponent<TopListItem>();
                    if ( itemScript )
                    {
                        itemScript.PlayerId = player.id;
                        itemScript.parentPanel = this;
                        // The attack button receives the real rank for race and country lists, and
                        // 0 for alliance member lists.
                        if ( _selectedCategory == TopListType.FACTION || _selectedCategory == TopListType.COUNTRY )
                            itemScript.InitAttackButton( player.name, player.rank );
                        else
                            itemScript.InitAttackButton( player.name, 0 );

                        // The info button is shown only in individual mode.
                        itemScript.SetInfoButtonVisibility( _individualSelected );
                        UpdatePlayerItem( player, itemScript );
                    }

                    DataList.Add( playerItem );

                    ++counter;
                }
            }

            if ( grid )
            {
                // Reposition lays out the new children now, and repositionNow asks the grid to lay
                // them out again on its next update.
                grid.Reposition();
                grid.repositionNow = true;
            }
        }
    }

    /// <summary>
    /// Fills the labels of one player row; an empty name shows the localized placeholder instead.
    /// The row whose id equals GameManager.Instance.PlayerId gets the BGMe background, and every
    /// other row gets BGGrey. The flag hides when Country is NONE, and its alien overlay shows for
    /// ALIENS.
    /// </summary>
    private void UpdatePlayerItem( PlayerData player, TopListItem itemScript )
    {
        if ( itemScript == null )
            return;

        if ( itemScript.ClanNameLabel )
            itemScript.ClanNameLabel.text = player.name == string.Empty ? Language.Get( "CHAT_EMPTY_STRING", "Text" ) : player.name;

        if ( itemScript.ClanNotorietyLabel )
            itemScript.ClanNotorietyLabel.text = player.notoriety.ToString();

        if ( itemScript.ClanPositionLabel )
            itemScript.ClanPositionLabel.text = player.rank.ToString();

        bool isself = player.id == GameManager.Instance.PlayerId;
        if ( itemScript.BGGrey )
            NGUITools.SetActive( itemScript.BGGrey, !isself );

        if ( itemScript.BGMe )
            NGUITools.SetActive( itemScript.BGMe, isself );

        if ( itemScript.flagImg )
        {
            itemScript.flagImg.gameObject.SetActive( player.Country != COUNTRY.NONE );
            if ( player.Country != COUNTRY.NONE )
            {
                itemScript.flagImg.spriteName = CountryBuffPanel.GetFlagSprite( player.Country );
                itemScript.flagOverlay.gameObject.SetActive( player.Faction == Faction.ALIENS );
            }
        }
    }

    #endregion

    #region Data querying

    /// <summary>
    /// Single entry point for every list change. It refreshes the country buff box, shows the
    /// loading indicator, cancels the previous list request, and then starts the request that
    /// matches the category and view. The matching callback turns the indicator off and rebuilds
    /// the rows; LoadData itself clears rows only for the no-country case.
    /// </summary>
    public void LoadData( TopListType listType )
    {
        string cFlag = CountryBuffPanel.GetFlagSprite( GameManager.Instance.Country );
        // The flag and buff text show only when country buffs are accessible and the caller has a
        // flag sprite; otherwise the whole country info object is hidden. The alien mask shows
        // only for the ALIENS faction.
        if ( CountryBuffs.CanBeAccessed() && !String.IsNullOrEmpty( cFlag ) )
        {
            _countryFlag.spriteName = cFlag;
            string buffTxt = CountryBuffPanel.buffTexts[ GameManager.Instance.Country ];
                _buffLabel.text = Language.Get( buffTxt, "CountryBuffs" );
                if ( GameManager.Instance.Faction == Faction.ALIENS )
                {
                    _alienMask.SetActive( true );
                }
                else
                {
                    _alienMask.SetActive( false );
                }
        }
        else
        {
            _countryInfo.SetActive( false );
        }

        // The rudder is initialized once and then activated for the duration of each request;
        // every reply callback except OnMyTribeReceived turns it off.
        if ( !mainRudderInitDone && _rudder )
        {
            _rudder.Init( _rudder.gameObject );
            mainRudderInitDone = true;
        }
        if ( _rudder )
            _rudder.SetActive(true, -10);

        if ( notAvailableLabel )
        {
            NGUITools.SetActive( notAvailableLabel.gameObject, false );
        }

        _selectedCategory = listType;
        NGUITools.SetActive( LocalTitleLabel.gameObject, false );
        // TRIBES leaves categoryString at "RACE", but the TRIBES branch below does not use it.
        string categoryString = "RACE";
        switch ( listType )
        {
            case TopListType.FACTION:
                categoryString = "RACE";
                break;
            case TopListType.COUNTRY:
                categoryString = "COUNTRY";
                break;
        }

        // Cancelling the previous request keeps its reply from rebuilding the grid after the
        // category has changed.
        if ( _lastCategoryRequest != -1 )
            NetworkManager.Instance.CancelRequest( _lastCategoryRequest );

        // In individual mode, TRIBES fetches the caller's tribe with its members through
        // OnPlayerTribeReceived; without a tribe, that method is called directly with an empty
        // string to show the no-alliance text. Group mode requests the tribes top list through
        // OnTribesReceived.
        if ( listType == TopListType.TRIBES )
        {
            if ( _individualSelected )
            {
                if ( GameManager.Instance.TribeId != string.Empty )
                {
                    _lastCategoryRequest = NetworkManager.Instance.Request( new GetTribeInfoRequest( GameManager.Instance.TribeId,
                        false, OnPlayerTribeReceived ) );
                }
                else
                {
                    // show message that they are not in a tribe now.
                    OnPlayerTribeReceived( string.Empty );
                }
            }
            else
            {
                _lastCategoryRequest = NetworkManager.Instance.Request( new GetTopListRequest( "tribes", 120, OnTribesReceived ) );
            }
        }
        else
        {
            // Body of the query: a JSON object with "type", "individual" and "faction", printed
            // compactly into the "data" POST field. Both views post to the same URL and differ
            // only in the callback.
            JALROTIA_JSONObject j = new JALROTIA_JSONObject();
            j.AddField( "type", categoryString );
            j.AddField( "individual", _individualSelected );
            j.AddField( "faction", _selectedFaction.ToString() );

            UrlRequest req = null;
            if ( _individualSelected )
            {
                // An individual country list needs a country, so the caller without one gets the
                // message and an emptied grid, and no request is sent.
                if ( _selectedCategory == TopListType.COUNTRY && GameManager.Instance.Country == COUNTRY.NONE )
                {
                    if ( _rudder )
                        _rudder.SetActive( false );
                    noListTxt.text = Language.Get( "LEADERBOARD_NO_COUNTRY_SELECT", "Text" );
                    noListTxt.gameObject.SetActive( true );
                    targets.Clear();
                    topListPlayers.Clear();
                    nearbyPlayers.Clear();
                    for ( int i = 0; i < DataList.Count; i++ )
                        DestroyImmediate( DataList[ i ] );
                    DataList.Clear();
                    return;
                }

                string url = "/top_list/" + GameManager.Instance.PlayerId;

                System.Collections.Hashtable postData = new System.Collections.Hashtable();
                postData.Add( "data", j.print( false ) );

                req = new UrlRequest( url, postData, OnDataReceived );
            }
            else
            {
                string url = "/top_list/" + GameManager.Instance.PlayerId;

                System.Collections.Hashtable postData = new System.Collections.Hashtable();
                postData.Add( "data", j.print( false ) );

                req = new UrlRequest( url, postData, OnGroupDataReceived );

                // hide the world map during the request
                if ( _selectedCategory == TopListType.FACTION )
                    worldCountryUI.gameObject.SetActive( false );
                else
                    worldMapUI.gameObject.SetActive( false );

                // The country view's list is cleared before every group request, whichever
                // category is selected.
                worldCountryUI.DestroyList();
            }

            _lastCategoryRequest = NetworkManager.Instance.Request( req );
        }
    }

    /// <summary>
    /// Reply for group race and country lists. Entries are ranked by their 1-based position, and
    /// the list goes to worldMapUI for FACTION or worldCountryUI for COUNTRY, so no grid rows are
    /// created here; old rows are only destroyed. An "offline" reply returns early and leaves the
    /// current lists untouched.
    /// </summary>
    void OnGroupDataReceived( string data )
    {
        noListTxt.gameObject.SetActive( false );

        if ( this == null )
            return;

        // A reply whose id is not the awaited request belongs to a replaced request and is
        // ignored.
        if ( _lastCategoryRequest != -1 && NetworkManager.Instance.LastCompletedRequestID != _lastCategoryRequest )
            return;

        if ( data == "offline" )
            return;

        _lastCategoryRequest = -1;

        targets.Clear();
        topListPlayers.Clear();
        nearbyPlayers.Clear();
        for ( int i = 0; i < DataList.Count; i++ )
        {
            DestroyImmediate( DataList[ i ] );
        }
        DataList.Clear();

        JALROTIA_JSONObject json = new JALROTIA_JSONObject( data );
        if ( json.HasField( "toplist" ) && json[ "toplist" ].isContainer )
        {
            int total = json[ "toplist" ].list.Count;
            for ( int i = 0; i < total; i++ )
            {
                JALROTIA_JSONObject obj = json[ "toplist" ].list[ i ];
                PlayerData newData = PlayerData.CreateFromJson( obj, i + 1 );
                targets.Add( newData );
            }
        }
        if ( _selectedCategory == TopListType.FACTION )
            worldMapUI.Init( targets );
        else
            worldCountryUI.Init( targets );

        if ( _rudder )
            _rudder.SetActive( false );
    }

    /// <summary>
    /// Reply for the caller's own tribe in individual mode. Old rows are always removed first, so
    /// an empty string leaves only the no-alliance message. Otherwise each entry of "members"
    /// becomes a row, and the sorted list is rendered.
    /// </summary>
    void OnPlayerTribeReceived( string data )
    {
        // remove stuff
        targets.Clear();
        topListPlayers.Clear();
        nearbyPlayers.Clear();
        for ( int i = 0; i < DataList.Count; i++ )
        {
            DestroyImmediate( DataList[ i ] );
        }
        DataList.Clear();

        if ( data == string.Empty )
        {
            noListTxt.text = Language.Get( "LEADERBOARD_NO_ALLIANCE_CREATE", "Text" );
            noListTxt.gameObject.SetActive( true );
        }
        else
        {
            noListTxt.gameObject.SetActive( false );
        }

        if ( _rudder )
            _rudder.SetActive( false );

        if ( this == null )
            return;

        if ( _lastCategoryRequest != -1 && NetworkManager.Instance.LastCompletedRequestID != _lastCategoryRequest )
            return;

        if ( data == "offline" )
            return;

        _lastCategoryRequest = -1;

        JALROTIA_JSONObject json = new JALROTIA_JSONObject( data );

        if ( json[ "members" ] != null )
        {
            if ( json[ "members" ].isContainer )
            {
                int i = 0;
                int total = json[ "members" ].list.Count;
                while ( i < total )
                {
                    JALROTIA_JSONObject obj = json[ "members" ].list[ i ];

                    string playerId = GetString( obj, "id" );

                    // ++i gives a 1-based rank by position in "members" and also advances the
                    // loop.
                    PlayerData newData = PlayerData.CreateFromJson( obj, ++i );
                    targets.Add( newData );
                }
            }
        }

        // Members are sorted by notoriety, highest first. Ranks are not renumbered, so each keeps
        // its position in the reply.
        targets.Sort( ( x, y ) => { return -x.notoriety.CompareTo( y.notoriety ); } );

        PopulatePlayers();
    }

    /// <summary>
    /// Reply for individual race and country lists. It rebuilds topListPlayers from "toplist" and
    /// nearbyPlayers from "playerlist". Without a "playerrank" it shows only the top block; with
    /// one, it computes nearby ranks and the browse window, then merges both in CompileToplist.
    /// </summary>
    private void OnDataReceived( string data )
    {
        noListTxt.gameObject.SetActive( false );

        if ( this == null )
            return;

        if ( _rudder )
            _rudder.SetActive( false );

        if ( _lastCategoryRequest != -1 && NetworkManager.Instance.LastCompletedRequestID != _lastCategoryRequest )
            return;

        if ( data == "offline" )
            return;

        targets.Clear();
        topListPlayers.Clear();
        nearbyPlayers.Clear();
        for ( int i = 0; i < DataList.Count; i++ )
        {
            DestroyImmediate( DataList[ i ] );
        }
        DataList.Clear();

        JALROTIA_JSONObject json = new JALROTIA_JSONObject( data );

        if ( json.HasField( "toplist" ) && json[ "toplist" ].isContainer )
        {
            int total = json[ "toplist" ].list.Count;
            for ( int i = 0; i < total; i++ )
            {
                JALROTIA_JSONObject obj = json[ "toplist" ].list[ i ];
                // Entries without "_id" are skipped, but i still advances, so ranks follow the
                // position in the reply; if entry 2 lacks "_id", the next one kept gets rank 3.
                if ( obj == null || !obj.HasField( "_id" ) )
                    continue;

                topListPlayers.Add( PlayerData.CreateFromJson( obj, ( i + 1 ) ) );
            }
        }

        // Index of the caller inside "playerlist", or -1 when the caller is not in it.
        int playerRankinList = -1;
        if ( json.HasField( "playerrank" ) )
        {
            playerRank = (int)json[ "playerrank" ].n;
        }
        else
        {
            playerRankinList = -1;
            playerRank = -1;
        }

        if ( json.HasField( "playerlist" ) && json[ "playerlist" ].isContainer )
        {
            int total = json[ "playerlist" ].list.Count;
            for ( int i = 0; i < total; i++ )
            {
                JALROTIA_JSONObject obj = json[ "playerlist" ].list[ i ];
                if ( obj == null || !obj.HasField( "_id" ) )
                    continue;

                if ( obj[ "_id" ].str == GameManager.Instance.PlayerId )
                    playerRankinList = i;

                nearbyPlayers.Add( PlayerData.CreateFromJson( obj, i + i ) );
            }
        }

        // playerRank is a field and is set to -1 when the response carries no "playerrank". The
        // branch taken here depends only on the current response.
        if ( playerRank == -1 )
        {
            // With no rank for the caller, only the top block is shown and nearbyPlayers is
            // ignored.
            foreach( PlayerData dataEvent in topListPlayers )
            {
                targets.Add( dataEvent );
            }

            PopulatePlayers();
            if ( dragPanel )
                dragPanel.ResetPosition();
            return;
        }
        else
        {
            // make sure the nearbyPlayers have their rank calculated.
            int max = playerRankinList + 1;
            // Counts the nearby entries that come after the caller; for example, 7 entries with
            // the caller at index 3 give max 4 and missingCount 3.
            int missingCount = nearbyPlayers.Count - max;

            for ( int i = 0; i < nearbyPlayers.Count; i++ )
            {
                PlayerData tt = nearbyPlayers[ i ];
                // Ranks count outward from the caller's rank. With playerRank 57 and the caller at
                // index 3, indexes 0, 3 and 6 get ranks 54, 57 and 60. When the caller is missing
                // from the list (index -1), index i gets playerRank + i + 1.
                tt.rank = playerRank + ( i - playerRankinList );
                nearbyPlayers[ i ] = tt;
            }
            // Sets the rank window. With playerRank 57, missingCount 3 and a top block of 20, the
            // window runs from 55 to 59. With missingCount 0 it runs from 53 to 57. With
            // missingCount 5 or more it starts at playerRank - 2, ends at least 4 ranks higher,
            // and never ends below the top block's size.
            if ( missingCount < 5 )
            {
                browseDOWNindex = Mathf.Max( playerRank + Mathf.Min( missingCount, 2 ), topListPlayers.Count );
                browseUPindex = Mathf.Max( 0, browseDOWNindex - 4 );
            }
            else
            {
                browseUPindex = Mathf.Max( 0, playerRank - 2 );
                browseDOWNindex = Mathf.Max( browseUPindex + 4, topListPlayers.Count );
            }
            _lastCategoryRequest = -1;
            // Nothing is merged when the top block is empty, so targets stays cleared.
            if ( topListPlayers.Count > 0 )
                CompileToplist();
        }
        
        if ( dragPanel )
            dragPanel.ResetPosition();
    }

    /// <summary>
    /// Appends every entry with "_id" from "players" to nearbyPlayers with rank 0, and the callers
    /// then assign ranks. Callers clear nearbyPlayers first. When "players" is missing, a warning
    /// is logged and nothing is added.
    /// </summary>
    private void ProcessBrowseJSON( string data, bool removeOld = false )
    {
        JALROTIA_JSONObject json = new JALROTIA_JSONObject( data );
        int total = 0;
        if ( json.HasField( "players" ) && json[ "players" ].isContainer )
        {
            total = json[ "players" ].list.Count;
            for ( int i = 0; i < (int)total; i++ )
            {
                JALROTIA_JSONObject obj = json[ "players" ].list[ i ];
                if ( obj == null || !obj.HasField( "_id" ) )
                    continue;
                nearbyPlayers.Add( PlayerData.CreateFromJson( obj, 0 ) );
            }
        }
        else
        {
            Debug.LogWarning( "Could not interpret JSON from nearbyplayers" );
        }
    }

    /// <summary>
    /// Builds targets as the full top block followed by the nearby players whose rank lies inside
    /// the window and above the top block. With a top block of 20, a window of 55 to 59 and nearby
    /// ranks 54 to 60, ranks 55 to 59 are added. It returns early when the awaited request is not
    /// the last one completed.
    /// </summary>
    private void CompileToplist()
    {
        if ( _lastCategoryRequest != -1 && NetworkManager.Instance.LastCompletedRequestID != _lastCategoryRequest )
            return;

        for ( int i = 0; i < topListPlayers.Count; i++ )
        {
            targets.Add( topListPlayers[ i ] );
        }

        // Start index into nearbyPlayers; with 20 top entries and browseUPindex 55 it is max(0, 21
        // - 55) = 0.
        int index = Mathf.Max( 0, topListPlayers.Count + 1 - browseUPindex );
        for ( int i = index; i < nearbyPlayers.Count; i++ )
        {
            if ( nearbyPlayers[ i ].rank > browseUPindex - 1 &&
                 nearbyPlayers[ i ].rank < browseDOWNindex + 1 &&
                 nearbyPlayers[ i ].rank > topListPlayers.Count )
                targets.Add( nearbyPlayers[ i ] );
        }

        // An up arrow goes between the top block and the nearby players when their ranks leave a
        // gap; for example, top rank 20 followed by rank 55 inserts it at index 20.
        if ( topListPlayers.Count > 1 && targets.Count > 1 &&
            targets.Count > topListPlayers.Count && targets[ topListPlayers.Count ].rank > targets[ topListPlayers.Count - 1 ].rank + 1 )
            targets.Insert( topListPlayers.Count, new PlayerData( "UP-YARRRR-OW", -1, string.Empty, string.Empty, -1, string.Empty ) );
        if ( nearbyPlayers.Count > 0 ) // last one in the list is a 'yarow (down)'
            targets.Add( new PlayerData( "DOWN-YARRRR-OW", -1, string.Empty, string.Empty, -1, string.Empty ) );

        PopulatePlayers();

        _lastCategoryRequest = -1;
    }

    /// <summary>
    /// Requests the players above the current window, starting from browseUPindex. The URL segment
    /// is "faction" for FACTION, "country" for COUNTRY, and "humans" otherwise.
    /// </summary>
    public void BrowseUpNearbyPlayers()
    {
        string url = "humans";
        if ( _selectedCategory == TopListType.FACTION )
            url = "faction";
        else if ( _selectedCategory == TopListType.COUNTRY )
        {
            url = "country";
        }

        string fullUrl = $"/prev_players/{GameManager.Instance.PlayerId}/{browseUPindex}/{url}";
        _lastCategoryRequest = NetworkManager.Instance.Request( new CacheableUrlRequest( fullUrl, null, PreviousPlayersReceived, false, 60 ) );
    }

    /// <summary>
    /// Handles the page above the window. Old rows and nearby players are cleared, but
    /// topListPlayers is kept, so CompileToplist adds the top block again. With browseUPindex 55, a
    /// top block of 20 and 5 players returned, the new window is 50 to 54 and the players get ranks
    /// 50 to 54.
    /// </summary>
    private void PreviousPlayersReceived( string data )
    {
        if ( this == null )
            return;

        if ( _lastCategoryRequest != -1 && NetworkManager.Instance.LastCompletedRequestID != _lastCategoryRequest )
            return;

        targets.Clear();
        nearbyPlayers.Clear();
        for ( int i = 0; i < DataList.Count; i++ )
        {
            DestroyImmediate( DataList[ i ] );
        }
        DataList.Clear();

        ProcessBrowseJSON( data );

        if ( nearbyPlayers.Count > 0 )
        {
            browseDOWNindex = Mathf.Max( browseUPindex - 1, topListPlayers.Count );
            browseUPindex = Mathf.Max( 0, browseDOWNindex - nearbyPlayers.Count + 1 );
        }

        for ( int i = 0; i < nearbyPlayers.Count; i++ )
        {
            PlayerData tt = nearbyPlayers[ i ];
            tt.rank = browseUPindex + i;
            nearbyPlayers[ i ] = tt;
        }
        _lastCategoryRequest = -1;
        CompileToplist();
    }

    /// <summary>
    /// Requests the players below the current window, starting from browseDOWNindex, using the same
    /// URL segment choice as BrowseUpNearbyPlayers.
    /// </summary>
    public void BrowseDownNearbyPlayers()
    {
        string url = "humans";
        if ( _selectedCategory == TopListType.FACTION )
            url = "faction";
        else if ( _selectedCategory == TopListType.COUNTRY )
        {
            url = "country";
        }

        string fullUrl = $"/next_players/{GameManager.Instance.PlayerId}/{browseDOWNindex}/{url}";
        _lastCategoryRequest = NetworkManager.Instance.Request( new CacheableUrlRequest( fullUrl, null, NextPlayersReceived, false, 60 ) );
    }

    /// <summary>
    /// Handles the page below the window. With browseDOWNindex 59 and 5 players returned, the new
    /// window is 60 to 64 and the players get ranks 60 to 64. An empty page keeps the current
    /// targets: old rows are destroyed and the same list is rendered again.
    /// </summary>
    private void NextPlayersReceived( string data )
    {
        if ( this == null )
            return;

        if ( _lastCategoryRequest != -1 && NetworkManager.Instance.LastCompletedRequestID != _lastCategoryRequest )
            return;

        nearbyPlayers.Clear();
        for ( int i = 0; i < DataList.Count; i++ )
        {
            DestroyImmediate( DataList[ i ] );
        }
        DataList.Clear();

        ProcessBrowseJSON( data );

        if ( nearbyPlayers.Count > 0 )
        {
            browseUPindex = browseDOWNindex + 1;
            browseDOWNindex = browseUPindex + nearbyPlayers.Count - 1;
            targets.Clear();
        }
        else
        {
            // When there is no further page, a last entry with rank -1 is the down-arrow sentinel,
            // and removing it leaves no arrow at the bottom.
            if ( targets[ targets.Count - 1 ].rank == -1 )
                targets.RemoveAt( targets.Count - 1 );

            _lastCategoryRequest = -1;
            PopulatePlayers();
            return; // if no more players to browse go back...
        }

        for ( int i = 0; i < nearbyPlayers.Count; i++ )
        {
            PlayerData tt = nearbyPlayers[ i ];
            tt.rank = browseUPindex + i;
            nearbyPlayers[ i ] = tt;
        }
        _lastCategoryRequest = -1;
        CompileToplist();
    }

    #endregion

    /// <summary>
    /// Opens the profile of the given player in the player profile container.
    /// </summary>
    internal override void ShowPlayerInfo( string playerId )
    {
        GUIManager.Instance.ShowProfile( playerId, PanelContainer.ContainerID.PLAYERPROFILE );
    }

    #region TRIBES

    /// <summary>
    /// Reply for the group tribes list. Tribes are parsed, sorted by notoriety and ranked from 1.
    /// If the caller is in a tribe, that tribe's own rank is fetched before rendering; otherwise
    /// the list renders right away.
    /// </summary>
    private void OnTribesReceived( string data )
    {
        noListTxt.gameObject.SetActive( false );
        worldCountryUI.gameObject.SetActive( false );
        worldMapUI.gameObject.SetActive( false );

        if ( this == null )
            return;

        if ( _rudder )
            _rudder.SetActive( false );

        if ( _lastCategoryRequest != -1 && NetworkManager.Instance.LastCompletedRequestID != _lastCategoryRequest )
            return;

        tribeTargets.Clear();
        for ( int i = 0; i < DataList.Count; i++ )
        {
            DestroyImmediate( DataList[ i ] );
        }
        DataList.Clear();

        JALROTIA_JSONObject json = new JALROTIA_JSONObject( data );
        ParseTribeResults( json, ref tribeTargets, false );
        // Sorted highest notoriety first and then numbered; notoriety 900, 700 and 400 get ranks
        // 1, 2 and 3.
        tribeTargets.Sort( ( p1, p2 ) => { return p2.notoriety.CompareTo( p1.notoriety ); } );
        for ( int i = 0; i < tribeTargets.Count; ++i )
        {
            TribeData tribe = tribeTargets[ i ];
            tribe.rank = i + 1;
            tribeTargets[ i ] = tribe;
        }

        if ( GameManager.Instance.TribeId != string.Empty )
        {
            NetworkManager.Instance.Request( new UrlRequest( "/triberank/" + GameManager.Instance.TribeId, null, OnMyTribeReceived ) );
        }
        else
        {
            PopulateTribes();
        }
        _lastCategoryRequest = -1;
    }

    /// <summary>
    /// A missing "rank" gives -1, and PopulateTribes then does not add the caller's tribe as an
    /// extra row.
    /// </summary>
    void OnMyTribeReceived( string data )
    {
        JALROTIA_JSONObject json = new JALROTIA_JSONObject( data );
        int rank = ( json[ "rank" ] == null ) ? -1 : (int)json[ "rank" ].n;
        TribeData? myTribe = ParseTribe( json[ "tribe" ], rank );
        PopulateTribes( myTribe );
    }

    /// <summary>
    /// Renders at most topListAmount tribes from tribeTargets, then the caller's own tribe when it
    /// ranks below that cap. Rank 35 adds a 21st row, while rank 12 adds nothing because that tribe
    /// is already among the first 20.
    /// </summary>
    void PopulateTribes( TribeData? myTribe = null )
    {
        UnityEngine.Object res = Resources.Load( "GUI/Buttons/Tribe_Item" );

        if ( res != null && targets != null && grid != null && grid.transform != null )
        {
            int counter = 0;

            foreach( var tribe in tribeTargets )
            {
                CreateTribeItem( res, tribe );
                counter++;

                if ( counter == topListAmount )
                    break;
            }

            if ( myTribe.HasValue )
            {
                TribeData tribe = myTribe.Value;
                if ( tribe.rank > topListAmount )
                    CreateTribeItem( res, tribe );
            }

            if ( grid )
                grid.repositionNow = true;
        }
    }

    /// <summary>
    /// Creates one tribe row under the grid, fills it from the TribeData, and adds it to DataList
    /// so the next refresh destroys it.
    /// </summary>
    void CreateTribeItem( UnityEngine.Object res, TribeData tribe )
    {
        GameObject item = (GameObject)Instantiate( res );

        if ( item != null && grid != null )
        {

            item.transform.parent = grid.transform;
            item.transform.localPosition = Vector3.zero;
            item.transform.localScale = Vector3.one;

            TribeListItem script = item.GetComponent<TribeListItem>();
            if ( script )
            {
                UpdateTribeItem( tribe, script );
                script.TribeId = tribe.id;
                script.parentPanel = this;
            }

            DataList.Add( item );
            script.Init( tribe.rank );
        }
    }
    #endregion

    #region Events

    /// <summary>
    /// Maps the human toggle to a faction, with on for humans and off for aliens, then reloads the
    /// race list for that faction.
    /// </summary>
    public void OnToggleChange()
    {
        if(humanToggle.value)
        {
            _selectedFaction = Faction.HUMANS;
        }
        else
        {
            _selectedFaction = Faction.ALIENS;
        }
        OnRaceButtonClicked( null );
    }
    #endregion
}
