/*
 * Drives the search tab of the social screen, searching either gangs or players on the server and
 * listing up to twenty matches. Button clicks and input submission go through SetSearchType and
 * Submit, which sends one request at a time, tracked by _searchRequestID. The response callbacks
 * parse JSON into TribeData or PlayerData lists, and ShowResults instantiates a Search_Item prefab
 * per row under _resultList. The search type, query, threshold and gang-fullness filter live in
 * static fields, so Restore on a later panel instance can replay the last search. UpdateList
 * refreshes friend status on player rows whenever GameManager reports friend invite changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public class SearchPanel : BaseTribePanel
{
    /// <summary>
    /// Upper bound on rows instantiated per search; both ShowResults loops stop once this many rows
    /// exist, however many the server returned.
    /// </summary>
    private const int MAX_SHOWN = 20;
    public GameObject _searchBanner;
    public GameObject _typeSelect;
    public GameObject _backButton;
    public GameObject _gangButton;
    public GameObject _playerButton;
    public GameObject _searchButton;
    public GameObject _showGangsButton;
    public UILabel _showGangsLabel;
    public GameObject _minimumGloryButton;
    public UILabel _minimumGloryLabel;
    public UIInput _searchNameInput;
    public UILabel _resultsLabel;
    public GameObject _resultList;
    public UIGrid _resultListTable;
    public DisplayRudder _rudder;
    public UIDraggablePanel searchDragPanel;
    /// <summary>
    /// Static, like _query, _score, _minimumGlory and _restoreShowGangType, so the last search
    /// settings outlive this panel and Restore can reapply them.
    /// </summary>
    private static eSearchType _searchType = eSearchType.GANG;
    /// <summary>
    /// Rows currently shown; ClearResults destroys every entry and empties the list before a new
    /// set is built.
    /// </summary>
    private List<GameObject> _resultItems = new List<GameObject>();
    /// <summary>
    /// -1 means no request is in flight; Submit refuses to start another while it holds an id, and
    /// ShowResults or OnDisable set it back to -1.
    /// </summary>
    private int _searchRequestID = -1;
    private static string _query = String.Empty;
    private static string _score = String.Empty;
    /// <summary>
    /// Written only in the gang ShowResults, from the label text, so Restore brings back the
    /// threshold of the last gang search that returned.
    /// </summary>
    private static int _minimumGlory = 0;
    private static eShowGang _restoreShowGangType = eShowGang.ALL;
    /// <summary>
    /// Per-instance filter state, unlike the static restore copy; SetGangType keeps it and the
    /// label in step.
    /// </summary>
    private eShowGang _showGangsType;
    public enum eSearchType
    {
        NONE,
        GANG,
        PLAYER,
    }
    private enum eShowGang
    {
        ALL,
        NOT_FULL
    }
    /// <summary>
    /// Every handler hooked here is unhooked in OnDestroy. Reset runs before the banner is turned
    /// on because Reset hides it.
    /// </summary>
    private void Awake()
    {
        if (_gangButton)
        {
            UIEventListener.Get(_gangButton).onClick += SetSearchType;
        }
        if (_playerButton)
        {
            UIEventListener.Get(_playerButton).onClick += SetSearchType;
        }
        if (_backButton)
        {
            UIEventListener.Get(_backButton).onClick += SetSearchType;
        }
        if (_searchButton)
        {
            UIEventListener.Get(_searchButton).onClick += Search;
        }
        if (_minimumGloryButton)
        {
            UIEventListener.Get(_minimumGloryButton).onClick += ChangeGlory;
        }
        if (_showGangsButton)
        {
            UIEventListener.Get(_showGangsButton).onClick += ChangeGangType;
        }
        // The friend-invite event is static and is subscribed only when a GameManager exists;
        // OnDestroy removes it regardless, which does nothing if it was never added.
        if (GameManager.Instance)
        {
            GameManager.OnFriendInvitesUpdated += UpdateList;
        }
        if ( _rudder )
        {
            _rudder.Init(_rudder.gameObject);
        }
        Reset();
        NGUITools.SetActive(_searchBanner, true);
        if ( _searchNameInput )
        {
            _searchNameInput.defaultText = Language.Get("ALLIANCE_SEARCH_ENTER_NAME");
            // Submitting the input field takes the same path as the search button.
            EventDelegate.Add( _searchNameInput.onSubmit, Submit );
        }
    }


    private void OnDestroy()
    {
	    if ( _searchNameInput )
	    {
		    EventDelegate.Remove( _searchNameInput.onSubmit, Submit );
	    }
	    if (_gangButton)
        {
            UIEventListener.Get(_gangButton).onClick -= SetSearchType;
        }
        if (_playerButton)
        {
            UIEventListener.Get(_playerButton).onClick -= SetSearchType;
        }
        if (_backButton)
        {
            UIEventListener.Get(_backButton).onClick -= SetSearchType;
        }
        if (_searchButton)
        {
            UIEventListener.Get(_searchButton).onClick -= Search;
        }
        if (_minimumGloryButton)
        {
            UIEventListener.Get(_minimumGloryButton).onClick -= ChangeGlory;
        }
        if (_showGangsButton)
        {
            UIEventListener.Get(_showGangsButton).onClick -= ChangeGangType;
        }
        if (NetworkManager.Instance)
        {
            NetworkManager.Instance.CancelRequest(_searchRequestID);
        }
        GameManager.OnFriendInvitesUpdated -= UpdateList;
    }

    /// <summary>
    /// Cancels the pending request and clears the id so a search can start again when the panel is
    /// re-enabled; otherwise Submit would keep returning early.
    /// </summary>
    private void OnDisable()
    {
        if (NetworkManager.Instance)
        {
            NetworkManager.Instance.CancelRequest(_searchRequestID);
            _searchRequestID = -1;
        }
    }

    /// <summary>
    /// Returns the controls to defaults: empty name, threshold "0" via ChangeGlory with null, all
    /// gangs, type chooser and banner hidden, no rows. Callers turn the right element back on
    /// afterwards.
    /// </summary>
    private void Reset()
    {
        _searchNameInput.value = string.Empty;
        ChangeGlory(null);
        SetGangType(eShowGang.ALL);
        NGUITools.SetActive(_typeSelect, false);
        NGUITools.SetActive(_searchBanner, false);
        ClearResults();
    }

    /// <summary>
    /// Replays the saved static settings. SetSearchType must come first because it calls Reset,
    /// which would wipe the name and threshold restored after it.
    /// </summary>
    public void Restore()
    {
        SetSearchType(_searchType);
        _searchNameInput.value = _query;
        _minimumGloryLabel.text = _minimumGlory.ToString();
        SetGangType(_restoreShowGangType);

        // Sends the search at once; Submit does nothing if the saved type is NONE.
        Search(null);
    }

    /// <summary>
    /// Click handler shared by the gang, player and back buttons; the clicked object picks the
    /// type, and any other sender is ignored.
    /// </summary>
    private void SetSearchType(GameObject go)
    {
        if (go == _gangButton)
        {
            SetSearchType(eSearchType.GANG);
        } else if (go == _playerButton)
        {
            SetSearchType(eSearchType.PLAYER);
        } else if (go == _backButton)
        {
            SetSearchType(eSearchType.NONE);
        }
    }

    /// <summary>
    /// Reset runs first, so switching type discards the previous input and results. The
    /// player_search timetrack starts on PLAYER and is stopped on GANG or NONE.
    /// </summary>
    public void SetSearchType(eSearchType type)
    {
        Reset();
        _searchType = type;
        switch (_searchType)
        {
            case eSearchType.PLAYER:
                NGUITools.SetActive(_searchBanner, true);
                _resultsLabel.text = Language.Get("UI_LABEL_SEARCH_PLAYERS");
                PirateEventCreator.StartTimetrack("player_search");
                break;
            case eSearchType.GANG:
                PirateEventCreator.StopTimetrack("player_search");
                NGUITools.SetActive(_searchBanner, true);
                _resultsLabel.text = Language.Get("UI_BUTTON_SEARCH_GANGS");
                break;
            case eSearchType.NONE:
                PirateEventCreator.StopTimetrack("player_search");
                NGUITools.SetActive(_typeSelect, true);
                break;
        }
    }

    /// <summary>
    /// The label text itself is the state: each click moves to the next value in the cycle 0, 600,
    /// 1000, 1200, 1500, 2000, then back to 0. A null sender, as from Reset, forces "0"; text
    /// outside the cycle is left unchanged.
    /// </summary>
    private void ChangeGlory(GameObject go)
    {
        if (go == null)
        {
            _minimumGloryLabel.text = "0";
            return;
        }
        switch (_minimumGloryLabel.text)
        {
            case "0":
                _minimumGloryLabel.text = "600";
                break;
            case "600":
                _minimumGloryLabel.text = "1000";
                break;
            case "1000":
                _minimumGloryLabel.text = "1200";
                break;
            case "1200":
                _minimumGloryLabel.text = "1500";
                break;
            case "1500":
                _minimumGloryLabel.text = "2000";
                break;
            case "2000":
                _minimumGloryLabel.text = "0";
                break;
        }
    }

    /// <summary>
    /// Toggles between ALL and NOT_FULL on each click.
    /// </summary>
    private void ChangeGangType(GameObject go)
    {
        switch (_showGangsType)
        {
            case eShowGang.ALL:
                SetGangType(eShowGang.NOT_FULL);
                break;
            case eShowGang.NOT_FULL:
                SetGangType(eShowGang.ALL);
                break;
        }
    }

    private void SetGangType(eShowGang type)
    {
        switch (type)
        {
            case eShowGang.ALL:
                _showGangsLabel.text = Language.Get("UI_LABEL_SHOW_GANGS_ALL");
                break;
            case eShowGang.NOT_FULL:
                _showGangsLabel.text = Language.Get("UI_LABEL_SHOW_GANGS_NOT_FULL");
                break;
        }
        _showGangsType = type;
    }

    /// <summary>
    /// Wraps Submit in the click-handler signature; the sender is ignored.
    /// </summary>
    public void Search(GameObject go)
    {
        Submit();
    }

    [global::System.Reflection.Obfuscation( Feature = "renaming" )]
    void Submit()
    {
        // Drops the call while a previous request is pending, so repeated clicks or Enter presses
        // send only one request.
        if ( _searchRequestID != -1 )
        {
            return;
        }
        // Query and threshold are stored in the static fields before sending, so the callbacks and
        // a later Restore read the same values.
        _query = ( !_searchNameInput ? string.Empty : _searchNameInput.value );
        _query = NetworkManager.SanitizeString(_query);
        _score = (!_minimumGloryLabel ? string.Empty : _minimumGloryLabel.text);

        switch (_searchType)
        {
            case eSearchType.GANG:
                // The name is URL-escaped while the threshold is appended as the label text. For
                // example, if sanitizing leaves "red fox" and the threshold is 600, the path
                // becomes /tribes?search=red+fox&score=600.
                _searchRequestID = NetworkManager.Instance.SecureRequest(new UrlRequest("/tribes?search=" + UnityEngine.WWW.EscapeURL(_query) + "&score=" + _score,null, OnGangSearchCompleted) );
                break;

            case eSearchType.NONE:
                // Returns before the rudder and clearing below, so the type chooser screen is left
                // untouched.
                return;

            case eSearchType.PLAYER:
                // Spaces do not count toward the minimum: " a b" has 2 characters and is sent,
                // while " a " has 1 and shows the message instead.
                int nameLength = _query.Replace(" ", string.Empty).Length;
                if (nameLength < 2)
                {
                    string error = Language.Get("UI_LABEL_MINIMUM_CHARACTERS").Replace("{X}", "2");
                    GUIManager.Instance.ShowImportantMessage(error, ShowMeHowManager.ShowMeHow.NONE);
                    return;
                }
                else
                {
                    // Player searches send the name as a form field, with the local player's id in
                    // the path.
                    _searchRequestID = NetworkManager.Instance.SecureRequest(new UrlRequest("/player_search/" + GameManager.Instance.PlayerId, new Hashtable() { { "name", _query } }, OnPlayerSearchCompleted));
                }
                break;
        }
        // Shows the rudder while waiting; both ShowResults overloads hide it again.
        if ( _rudder )
        {
            _rudder.SetActive(true);
        }

        // Hides the banner and old rows until the response arrives; ShowResults turns the banner
        // back on.
        NGUITools.SetActive( _searchBanner.gameObject, false);
        ClearResults();
    }

    /// <summary>
    /// Unity's overloaded equality makes a destroyed component compare equal to null, which the
    /// check below relies on. The label then shows the query the search was sent with.
    /// </summary>
    private void OnGangSearchCompleted(string data)
    {
        // my panel has already been destroyed
        if (this == null)
        {
            return;
        }

        JALROTIA_JSONObject response = new JALROTIA_JSONObject(data);
        List<TribeData> tribes = new List<TribeData>();
        ParseTribeResults(response, ref tribes, true);
        _resultsLabel.text = Language.Get("UI_RESULTS_FOR").Replace("{X}", _query);
        ShowResults(tribes);
    }

    private void OnPlayerSearchCompleted(string data)
    {
        // my panel has already been destroyed
        if (this == null)
        {
            return;
        }

        JALROTIA_JSONObject response = new JALROTIA_JSONObject(data);
        List<PlayerData> players = new List<PlayerData>();
        ParsePlayerResults(response, ref players);

        _resultsLabel.text = Language.Get("UI_RESULTS_FOR").Replace("{X}", _query);
        ShowResults(players);
    }

    /// <summary>
    /// One player row from the search response. The constructor keeps a numeric FacebookId as it is
    /// and passes any other value through NetworkManager.LZFDecompress.
    /// </summary>
    private struct PlayerData
    {
        public PlayerData(string id, int rank, string name, string clanId, int notoriety, string facebookId)
        {
            this.id = id;
            this.rank = rank;
            this.name = name;
            ClanId = clanId;
            this.notoriety = notoriety;
            FacebookId = facebookId;
            if (!FacebookId.IsNumber())
            {
                FacebookId = NetworkManager.LZFDecompress(FacebookId);
            }
        }

        public string          id;
        public int           rank;
        public string           name;
        public string          ClanId;
        public int          notoriety;
        public string          FacebookId;
    }
    /// <summary>
    /// Appends one PlayerData per entry of the "players" array that has an "_id"; other entries are
    /// skipped. Missing name, tribe or facebook_id fields become empty strings, a missing notoriety
    /// becomes 0, and rank is always 0. If "players" is absent or not a container, a warning is
    /// logged and results is left unchanged.
    /// </summary>
    private void ParsePlayerResults(JALROTIA_JSONObject j, ref List<PlayerData> results)
    {
        int resultCount = 0;
        if (j.HasField("players") && j["players"].isContainer)
        {
            resultCount = j["players"].list.Count;
            for (int index = 0; index < resultCount; index++)
            {
                JALROTIA_JSONObject jalrotiaTribe = j["players"].list[index];
                if (jalrotiaTribe == null || !jalrotiaTribe.HasField("_id"))
                    continue;

                PlayerData tribe = new PlayerData(
                    jalrotiaTribe["_id"].str,
                    0,
                    jalrotiaTribe["name"] == null ? string.Empty : jalrotiaTribe["name"].str,
                    jalrotiaTribe["tribe"] == null ? string.Empty : jalrotiaTribe["tribe"].str,
                    jalrotiaTribe["notoriety"] == null ? 0 : (int)jalrotiaTribe["notoriety"].n,
                    jalrotiaTribe["facebook_id"] == null ? string.Empty : jalrotiaTribe["facebook_id"].str
                    );
                results.Add(tribe);
            }
        }
        else
        {
            Debug.LogWarning("Could not interpret JSON from nearbyplayers");
        }
    }

    /// <summary>
    /// Rebuilds the gang rows. It also copies the current threshold and gang filter into the static
    /// restore fields and clears _searchRequestID so the next search can be sent.
    /// </summary>
    private void ShowResults(List<TribeData> results)
    {
        ClearResults();
        int resultCount = 0;
        // TryParse leaves _minimumGlory at 0 if the label text is not a number.
        Int32.TryParse(_minimumGloryLabel.text, out _minimumGlory); //For restoring previous search settings
        _restoreShowGangType = _showGangsType;

        if ( _rudder )
        {
            _rudder.SetActive(false);
        }

        Object searchItemPrefab = Resources.Load("GUI/Buttons/Search_Item");
        if (searchItemPrefab != null && _resultList != null && _resultList.transform != null)
        {
            // Sorts the caller's list in place, highest notoriety first, so the cap below keeps
            // the top entries.
            results.Sort(( x, y ) => y.notoriety.CompareTo(x.notoriety));
            foreach ( TribeData tribe in results )
            {
                // The threshold is exclusive: with 600 selected a gang at 600 is skipped and one
                // at 601 is shown.
                if ( tribe.notoriety > _minimumGlory)
                {
                    // With NOT_FULL only gangs below MembersMax pass; 19 of 20 is shown, 20 of 20
                    // is not.
                    if ( _showGangsType == eShowGang.ALL || tribe.members < tribe.MembersMax)
                    {
                        GameObject resultObj = (GameObject)Instantiate(searchItemPrefab);
                        TribeListItem itemScript = resultObj.GetComponent<TribeListItem>();
                        SearchItem searchItem = resultObj.GetComponent<SearchItem>();
                        // The same prefab serves gangs and players; here SearchItem's gang part is
                        // shown and its player part hidden.
                        NGUITools.SetActive(searchItem._gangObject, true);
                        NGUITools.SetActive(searchItem._playerObject, false);

                        if (resultObj != null)
                        {
                            ++resultCount;
                            // After reparenting, local position and scale are reset so the grid
                            // lays out every row alike.
                            resultObj.transform.parent = _resultList.transform;
                            resultObj.transform.localPosition = Vector3.zero;
                            resultObj.transform.localScale = Vector3.one;
                            if (itemScript)
                            {
                                UpdateTribeItem(tribe, itemScript);
                                itemScript.TribeId = tribe.id;
                                itemScript.parentPanel = this;
                            }
                            _resultItems.Add(resultObj);
                        }

                        // Stops after MAX_SHOWN rows even if more gangs pass the filters.
                        if (resultCount >= MAX_SHOWN)
                        {
                            _resultListTable.Reposition();
                            break;
                        }
                    }
                }
            }
            if ( _resultListTable )
            {
                _resultListTable.Reposition();
            }
        }

        // Filters can leave no rows even when the server returned gangs; the no-results text then
        // replaces the label.
        if (resultCount == 0)
        {
            _resultsLabel.text = Language.Get("UI_LABEL_NO_RESULTS_FOR").Replace("{X}", _query);
        }

        NGUITools.SetActive(_searchBanner.gameObject, true);
        _searchRequestID = -1;
        // Scrolls the list back to its start for the new rows.
        if ( searchDragPanel != null )
        {
            searchDragPanel.ResetPosition();
        }
    }

    /// <summary>
    /// Rebuilds the player rows in server order with no threshold or fullness filter, marks the
    /// local player's own row, and then sets friend statuses through UpdateList once all rows
    /// exist.
    /// </summary>
    private void ShowResults(List<PlayerData> results)
    {
        ClearResults();
        int resultCount = 0;

        if ( _rudder )
        {
            _rudder.SetActive(false);
        }

        Object searchItemPrefab = Resources.Load("GUI/Buttons/Search_Item");
        if (searchItemPrefab != null && _resultList != null && _resultList.transform != null)
        {
            
            foreach (PlayerData player in results)
            {
                GameObject resultObj = (GameObject)Instantiate(searchItemPrefab);
                TopListItem itemScript = resultObj.GetComponent<TopListItem>();
                GangLogo logoScript = resultObj.GetComponent<GangLogo>();
                SearchItem searchItem = resultObj.GetComponent<SearchItem>();
                NGUITools.SetActive(searchItem._gangObject, false);
                NGUITools.SetActive(searchItem._playerObject, true);
                searchItem.SetPlayerId( player.id );
                searchItem.IsSelf( player.id == GameManager.Instance.PlayerId );

                if (resultObj != null)
                {
                    ++resultCount;
                    resultObj.transform.parent = _resultList.transform;
                    resultObj.transform.localPosition = Vector3.zero;
                    resultObj.transform.localScale = Vector3.one;
                    if (itemScript && logoScript)
                    {
                        UpdatePlayerItem(player, itemScript, logoScript);
                    }
                    _resultItems.Add(resultObj);
                }


                if (resultCount >= MAX_SHOWN)
                {
                    // repositionNow asks the grid to lay out its children on its next update
                    // rather than at once.
                    _resultListTable.repositionNow = true;
                    break;
                }
            }

            if ( _resultListTable )
            {
                _resultListTable.repositionNow = true;
            }
        }

        if (resultCount == 0)
        {
            _resultsLabel.text = Language.Get("UI_LABEL_NO_RESULTS_FOR").Replace("{X}", _query);
        }
        // Runs after the rows are built so each new row gets its friend status.
        UpdateList();
        NGUITools.SetActive(_searchBanner.gameObject, true);
        _searchRequestID = -1;
    }

    /// <summary>
    /// Fills the shared list-item labels with player values: name, notoriety and rank, which
    /// ParsePlayerResults sets to 0. The logo uses the player's tribe id, and BGMe replaces BGGrey
    /// on the local player's row.
    /// </summary>
    private void UpdatePlayerItem(PlayerData player, TopListItem itemScript, GangLogo logoScript)
    {

        if (itemScript == null)
        {
            return;
        }

        if (itemScript.ClanNameLabel)
        {
            itemScript.ClanNameLabel.text = player.name;
        }

        if (itemScript.ClanNotorietyLabel)
        {
            itemScript.ClanNotorietyLabel.text = player.notoriety.ToString();
        }
        
        if (itemScript.ClanPositionLabel)
        {
            itemScript.ClanPositionLabel.text = player.rank.ToString();
        }

        itemScript.PlayerId = player.id;

        if (logoScript)
        {
            logoScript.SetID(player.ClanId);
        }

        bool is_you = player.id == GameManager.Instance.PlayerId;
        if (itemScript.BGGrey)
        {
            NGUITools.SetActive(itemScript.BGGrey, !is_you);
        }
        if (itemScript.BGMe)
        {
            NGUITools.SetActive(itemScript.BGMe, is_you);
        }
    }

    /// <summary>
    /// Sets each player row's friend button state; being a friend takes precedence over a sent
    /// invitation. Rows without a TopListItem, a SearchItem or a PlayerId are skipped. Also runs on
    /// GameManager.OnFriendInvitesUpdated.
    /// </summary>
    private void UpdateList()
    {
        foreach (GameObject obj in _resultItems)
        {
            TopListItem friendItem = obj.GetComponent<TopListItem>();
            SearchItem searchItem = obj.GetComponent<SearchItem>();
            if (friendItem && searchItem && !string.IsNullOrEmpty(friendItem.PlayerId))
            {
                if (GameManager.Instance.GetFriendsInfo().Any(f => f.id == friendItem.PlayerId))
                {
                    searchItem.Status = SearchItem.FriendStatus.REMOVE;
                }
                else if (GameManager.Instance.friendInvitationsSent.Any(f => f.toID == friendItem.PlayerId))
                {
                    searchItem.Status = SearchItem.FriendStatus.PENDING;
                }
                else
                {
                    searchItem.Status = SearchItem.FriendStatus.ADD;
                }
            }
        }
    }

    /// <summary>
    /// DestroyImmediate removes the rows at once rather than at the end of the frame, so rows built
    /// and laid out in the same frame are not mixed with old ones.
    /// </summary>
    private void ClearResults()
    {
        for (int i = 0; i < _resultItems.Count; ++i)
        {
            DestroyImmediate( _resultItems[i] );
        }
        _resultItems.Clear();
    }
}
