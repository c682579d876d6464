/*
 * Runs the social menu window: it picks one of two tab groups depending on whether the player
 * belongs to a gang, shows the gang profile or the creation panel, and routes tab and button
 * actions to the profile, creation, search and friends panels. Init must run first; it registers
 * the single live instance, hooks the buttons and the GameManager events that keep the gang and
 * friend badge counts current, and hides the HUD. OnDestroy unhooks them and shows the HUD again
 * unless the gang profile panel is current.
 */
using UnityEngine;

public class SocialHubMenu : MenuWindow
{
    public static SocialHubMenu Instance { get; private set; }
    public UITabGroup _allianceTabGrounp;
    public GangProfile _profilePanel;
    public CreateGang _creationPanel;
    public SearchPanel _searchPanel;
    public FriendsPanel _friendsPanel;
    public GameObject _createGang;
    public GameObject _searchGang;
    public GameObject _gangIndicator;
    public UILabel _gangIndicatorLabel;
    public GameObject _friendsIndicator;
    public UILabel _friendsIndicatorLabel;
    public DisplayRudder _rudder;
    /// <summary>
    /// The tab group chosen by UpdataTabs; OnDestroy unhooks ChangeTabs from it.
    /// </summary>
    private UITabGroup  m_activeTabGroup;

    /// <summary>
    /// displayTab defaults to -1 here, and UpdataTabs selects a tab only for values above -1.
    /// </summary>
    internal override void Init( int displayTab = -1 )
    {
        HUDPanel.instance.HideSocialIndicator();
        if(_rudder)
        {
            _rudder.Init(_rudder.gameObject);
        }
        CreateSingleton();

        if (_createGang)
        {
            UIEventListener.Get(_createGang).onClick += CreateGang;
        }

        if (_searchGang)
        {
            UIEventListener.Get(_searchGang).onClick += SearchGang;
        }
        UpdateGangIndicator();
        UpdateFriendIndicator();

        GameManager.OnFriendInvitesUpdated += UpdateFriendIndicator;
        GameManager.OnFriendsUpdated += UpdateFriendIndicator;
        GameManager.OnGangInvitationsUpdated += UpdateGangIndicator;
        GameManager.OnGangUpdated += UpdateGangIndicator;
        HUDElement.HideHud();
        UpdataTabs(displayTab);
    }

    /// <summary>
    /// A non-empty TribeId means the player is in a gang, so the alliance tab group and profile are
    /// shown; otherwise the default tab group and creation panel. ChangeTabs is hooked only when
    /// the chosen group is active in the hierarchy, matching the check in OnDestroy.
    /// </summary>
    public void UpdataTabs(int displayTab = 0)
    {
        NGUITools.SetActive(_creationPanel.gameObject, false);
        NGUITools.SetActive(_profilePanel.gameObject, false);
        if (GameManager.Instance.TribeId != string.Empty)
        {
            _tabGroup.CloseTabGroup();
            _allianceTabGrounp.gameObject.SetActive(true);
            m_activeTabGroup = _allianceTabGrounp;
        }
        else
        {
            _allianceTabGrounp.CloseTabGroup();
            _tabGroup.gameObject.SetActive(true);
            m_activeTabGroup = _tabGroup;
        }

        if (m_activeTabGroup != null && m_activeTabGroup.gameObject.activeInHierarchy)
        {
            m_activeTabGroup.OnChange += ChangeTabs;
        }

        if (GameManager.Instance.TribeId != string.Empty)
        {
            ShowProfile();
        }
        else
        {
            CreateGang(null);
        }

        // With the -1 that Init passes by default, no tab is selected here.
        if (displayTab > -1)
        {
            SetTabActive(displayTab, m_activeTabGroup);
        }

    }

    private void OnDestroy()
    {
        if (_createGang)
        {
            UIEventListener.Get(_createGang).onClick -= CreateGang;
        }

        if (_searchGang)
        {
            UIEventListener.Get(_searchGang).onClick -= SearchGang;
        }

        if ( m_activeTabGroup && m_activeTabGroup.gameObject.activeInHierarchy )
        {
	        m_activeTabGroup.OnChange -= ChangeTabs;
        }        
        if (GameManager.Instance)
        {
            GameManager.OnFriendInvitesUpdated -= UpdateFriendIndicator;
            GameManager.OnFriendsUpdated -= UpdateFriendIndicator;
            GameManager.OnGangInvitationsUpdated -= UpdateGangIndicator;
            GameManager.OnGangUpdated -= UpdateGangIndicator;
        }

        // The HUD stays hidden when the gang profile panel is the current in-game panel.
        if (GUIManager.Instance && GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.GANGPROFILE)
        {
            HUDElement.ShowHud();
        }
    }

    /// <summary>
    /// Keeps one live menu: an existing instance's GameObject is destroyed before this one takes
    /// its place.
    /// </summary>
    private void CreateSingleton()
    {
        if (Instance != null)
        {
            Destroy(Instance.gameObject);
        }
        Instance = this;
    }

    public void ShowProfile()
    {
        NGUITools.SetActive(_creationPanel.gameObject, false);
        NGUITools.SetActive(_profilePanel.gameObject, true);
        _profilePanel.Init(GameManager.Instance.TribeId);
    }

    public void HideProfile()
    {
        _profilePanel.Hide();
    }

    /// <summary>
    /// Unity's overloaded equality makes a destroyed menu compare equal to null, so event calls
    /// after destruction do nothing. Without a gang the badge counts gang invitations; an officer
    /// or leader sees pending applications, so 3 shows "3"; other members never see the badge.
    /// </summary>
    public void UpdateGangIndicator()
    {
        if (this == null)
        {
            return;
        }
        if (!GameManager.Instance || !_gangIndicatorLabel)
        {
            NGUITools.SetActive(_gangIndicator, false);
            return;
        }
        int indicatorCount = 0;
        if (string.IsNullOrEmpty(GameManager.Instance.TribeId))
        {
            indicatorCount = GameManager.Instance.GangInvitations.Count;
        }
        else
        {
            TribeBasicInfo tribBasicInfo = GameManager.Instance.playerData.TribeInfo;
            if ( tribBasicInfo.role == BaseTribePanel.TribeRole.OFFICER || GameManager.Instance.playerData.TribeInfo.role == BaseTribePanel.TribeRole.LEADER)
            {
                indicatorCount = GameManager.Instance.GangApplicationCount;
            }
        }
        if (indicatorCount > 0)
        {
            NGUITools.SetActive(_gangIndicator, true);
            _gangIndicatorLabel.text = indicatorCount.ToString();
        }
        else
        {
            NGUITools.SetActive(_gangIndicator, false);
        }

    }

    private void UpdateFriendIndicator()
    {
        UpdateFriendIndicator(string.Empty);
    }

    /// <summary>
    /// Counts received friend invitations; the name argument is not used.
    /// </summary>
    private void UpdateFriendIndicator(string name)
    {
        if (this == null)
        {
            return;
        }

        if (_friendsIndicator && _friendsIndicatorLabel)
        {
            int indicatorCount = GameManager.Instance.friendInvitationsReceived.Count;
            if (indicatorCount > 0)
            {
                NGUITools.SetActive(_friendsIndicator, true);
                _friendsIndicatorLabel.text = indicatorCount.ToString();
            }
            else
            {
                NGUITools.SetActive(_friendsIndicator, false);
            }
        }
    }

    public void RemoveFriendInvite(GameObject invite)
    {
        _friendsPanel.RemoveFriend(invite);
    }

    /// <summary>
    /// Same as CreateGang except that it passes true to InitTribeCreation.
    /// </summary>
    public void ModifyGang(GameObject go)
    {
        HideProfile();
        _creationPanel.InitTribeCreation(true);
    }
    private void CreateGang(GameObject go)
    {
        HideProfile();
        _creationPanel.InitTribeCreation(false);
    }

    /// <summary>
    /// Opens tab 2, the search tab, then sets the type; SetSearchType resets the search panel's
    /// input and results.
    /// </summary>
    public void SearchGang(GameObject go)
    {
        SetTabActive(2);
        _searchPanel.SetSearchType(SearchPanel.eSearchType.GANG);
    }

    public void SearchPlayer(GameObject go)
    {
        SetTabActive(2);
        _searchPanel.SetSearchType(SearchPanel.eSearchType.PLAYER);
    }

    public void OpenCreateGang()
    {
        SetTabActive(1);
        CreateGang(null);
    }

    public void AllianceDetailScreen()
    {
        SetTabActive(0, m_activeTabGroup);
    }

    /// <summary>
    /// Switching to tab 2 reruns the search with the saved static settings; Submit ignores it if
    /// the type is NONE or a request is pending.
    /// </summary>
    void ChangeTabs(int index)
    {
        if ( _rudder )
        {
            _rudder.SetActive( false );
        }
        if (index == 2)
        {
            _searchPanel.Search(null);
        }
    }
}
