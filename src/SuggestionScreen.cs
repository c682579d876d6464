/*
 * Fetches the tribes suggested for the current player each time the panel is enabled, keeps those
 * of the player's faction, sorts them by notoriety from high to low and adds up to MAX_SHOWN list
 * items under _resultList. _requestID holds the pending request; -1 means none is in flight.
 * OnEnable only sends a request when none is pending, and ShowResults sets it back to -1.
 * OnDestroy cancels the request and shows the HUD buttons again unless the current in-game panel
 * is GANGPROFILE.
 */
using UnityEngine;
using System.Collections.Generic;


public class SuggestionScreen : BaseTribePanel
{
    private const int MAX_SHOWN = 20;

    public GameObject _resultList;
    public UIGrid _resultListTable;
    public DisplayRudder _rudder;
    public UISprite _cardImg;

    private List<GameObject> _resultItems = new List<GameObject>();
    
    /// <summary>
    /// -1 means no request is in flight.
    /// </summary>
    private int _requestID = -1;

    void Start ()
    { 
        if(_cardImg)
        {
            // With no GameManager instance, or any faction but ALIENS, the default card atlas is
            // used.
            if(DeltaDNA.Singleton<GameManager>.Instance != null && DeltaDNA.Singleton<GameManager>.Instance.Faction == Faction.ALIENS)
            {
                _cardImg.atlas = QualitySetter.Instance.CardStoreAtlas_alien;
            }
            else
            {
                _cardImg.atlas = QualitySetter.Instance.CardStoreAtlas;
            }
        }

    }

    void OnEnable ()
    {        
        if(_rudder)
            _rudder.Init(_rudder.gameObject);
        
        // The old list is cleared on every enable, even when a request is still pending; that
        // request's callback then fills it.
        ClearResults();

        // If the panel is enabled again while a request is pending, no second request is sent.
        if (_requestID == -1)
        {
            _requestID = NetworkManager.Instance.RequestImmediate(new UrlRequest("/tribes/suggested/" + DeltaDNA.Singleton<GameManager>.Instance.PlayerId, null, OnSearchCompleted, false));
        }
    }

    void OnDestroy()
    {
        if(NetworkManager.Instance)
            NetworkManager.Instance.CancelRequest(_requestID);
            
            if(GUIManager.Instance && GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.GANGPROFILE)
            {
                HUDElement.ShowAllHudButtons();
            }
            
            
    }

    /// <summary>
    /// Unity's overloaded equality makes a destroyed component compare equal to null, which is what
    /// the check below relies on.
    /// </summary>
    void OnSearchCompleted(string data)
    {
        // Becuase the tribe page is not destroyed when not used, and the network request could be cancelled later,
        // we need this check to avoid problems.
        if (this == null)
            return;

        JALROTIA_JSONObject obj = new JALROTIA_JSONObject(data);
        
        List<TribeData> results = new List<TribeData>();
        
        // Null records, records that ParseTribe turns down and tribes of another faction are all
        // dropped.
        for (int i = 0, imax = obj.list.Count; i<imax; i++)
        {
            JALROTIA_JSONObject currentRecord = obj.list[i];
            if (currentRecord == null) {
                continue;
            }
            
            TribeData? td = ParseTribe(currentRecord, i);
            if (td != null) {
                if (td.Value.mFaction == DeltaDNA.Singleton<GameManager>.Instance.Faction)
                    results.Add((TribeData) td);
            }
        }
        
        ShowResults(results);
    }

    private void ClearResults()
    {
        for (var i = 0; i < _resultItems.Count; i++)
        {
            DestroyImmediate(_resultItems[i]);
        }
        _resultItems.Clear();
    }

    private void ShowResults(List<TribeData> results)
    {
        ClearResults();

        int count = 0;

        if(_rudder)
            _rudder.SetActive(false);

        // If the prefab or the list parent is missing, nothing is added, but the rudder is still
        // hidden and _requestID is still reset.
        Object searchItemSample = Resources.Load("GUI/Buttons/Search_Item");
        if (searchItemSample != null && _resultList != null && _resultList.transform != null)
        {
            // Higher notoriety comes first: tribes with 50 and 80 end up in the order 80, 50.
            results.Sort(delegate(TribeData x, TribeData y)
            {
                return y.notoriety.CompareTo(x.notoriety);
            });


            foreach (TribeData result in results)
            {
                GameObject item = (GameObject)Instantiate(searchItemSample);
                TribeListItem listItem = item.GetComponent<TribeListItem>();

                SearchItem searchItem = item.GetComponent<SearchItem>();
                NGUITools.SetActive(searchItem._gangObject, true);
                NGUITools.SetActive(searchItem._playerObject, false);

                if (item != null)
                {
                    count++;

                    item.transform.parent = _resultList.transform;
                    item.transform.localPosition = Vector3.zero;
                    item.transform.localScale = Vector3.one;
                    if (listItem)
                    {
                        UpdateTribeItem(result, listItem);
                        listItem.TribeId = result.id;
                        listItem.parentPanel = this;
                    }
                    _resultItems.Add(item);
                }

                // With 25 results the loop stops after the 20th item is added.
                if (count >= MAX_SHOWN)
                {
                    _resultListTable.repositionNow = true;
                    break;
                }
            }
            if (_resultListTable)
            {
                _resultListTable.repositionNow = true;
            }
        }
        // Reset so that the next OnEnable sends a new request.
        _requestID = -1;
    }
}
