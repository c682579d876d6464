/*
 * Shows the brawl top list for one of six divisions. OnEnable fills the viewer's summary and opens
 * the viewer's own division. ShowTopFromLeague, also called by the division buttons, records
 * currentLeague, hides the rows behind a loading display and requests that division's list.
 * OnTopListReturn sorts the reply by points and writes it into reusable row objects. currentLeague
 * is the state that decides whether fight buttons appear.
 */
using System.Collections.Generic;
using UnityEngine;


public class ShowLeagueTopListPanel : MonoBehaviour
{
    public UILabel header;
    public MainPlayerDisplay _mainPlayer;
    public GameObject _leaguePlayerDisplayPrefab;
    public GameObject _noPlayersInList;
    public DisplayRudder _rudderDisplay;
    public List<GameObject> _topPlayersDisplay;
    JALROTIA_JSONObject[] _players;

    public ShowLeagueToplist _division1Button;
    public ShowLeagueToplist _division2Button;
    public ShowLeagueToplist _division3Button;
    public ShowLeagueToplist _division4Button;
    public ShowLeagueToplist _division5Button;
    public ShowLeagueToplist _division6Button;
    public UILabel _topPlayersLabel;

    /// <summary>
    /// Division most recently requested through ShowTopFromLeague. OnTopListReturn compares it with
    /// the viewer's league.
    /// </summary>
    int currentLeague;
    void Start()
    {
        if (!GUIManager.Instance) return;

        _topPlayersDisplay = new List<GameObject>();
    }


    void OnEnable()
    {
        _mainPlayer._playerName.text = GameManager.Instance.PlayerName;
        _mainPlayer._brawlPoints.text = GameManager.Instance.LeagueBrawlPoints.ToString();
        _mainPlayer.ShowTrophy(GameManager.Instance.LeagueLevel);
        header.text = Language.Get("BRAWL_DIVISIONS");
        _rudderDisplay.Init(this.gameObject, new Vector3(900, 450, 0), new Vector3(2.0f, 2.0f, 2.0f));
        NetworkManager.Instance.SecureRequest(new GetLeagueTopList(GameManager.Instance.LeagueLevel, OnTopListReturn, null, false));
        SetActiveButton(GameManager.Instance.LeagueLevel);
        ShowTopFromLeague(GameManager.Instance.LeagueLevel);
    }

    public void OnTopListReturn(string data)
    {
        // Stops the handler when the panel has been destroyed before the reply arrives.
        if (this == null || this.gameObject == null) return;
        _rudderDisplay.SetActive(false);

        var json = new JALROTIA_JSONObject(data);

        // A missing or empty "players" list shows the empty notice and hides every row. The
        // loading display is already off at this point.
        if (json["players"] == null || json["players"].Count == 0)
        {
            _noPlayersInList.SetActive(true);

            for (int i = 0; i < _topPlayersDisplay.Count; i++)
                _topPlayersDisplay[i].SetActive(false);

            return;
        }
        else
            _noPlayersInList.SetActive(false);

        _players = json["players"].list.ToArray();

        // Rows are only ever added, never removed. Rows beyond the reply's count stay as
        // DisplayRudder left them.
        if (_players.Length > _topPlayersDisplay.Count)
            Init(_players.Length);

        var sortedList = new List<BrawlPlayerData>();

        for (var i = 0; i < _players.Length; i++)
        {
            var b = new BrawlPlayerData();
            b.playerID = _players[i]["_id"].str;
            b.playerName = _players[i]["name"].str;
            b.brawlPoints = (int)_players[i]["brawl_pts"].n;

            sortedList.Add(b);
        }
        // Sorts by descending brawl points, e.g. 500, 1200, 800 become 1200, 800, 500 with ranks
        // 1, 2, 3. List.Sort is not stable, so the order of tied players is not fixed.
        sortedList.Sort(
            delegate(BrawlPlayerData p1, BrawlPlayerData p2)
            {
                return p2.brawlPoints.CompareTo(p1.brawlPoints);
            }

        );

        for (var i = 0; i < sortedList.Count; i++)
        {
            var player = _topPlayersDisplay[i].GetComponent<LeaguePlayerDisplay>();
            // Only the first three sorted rows get a place marker.
            switch (i)
            {
                case 0:
                    {
                        player._firstPlace.gameObject.SetActive(true);

                        break;
                    }
                case 1:
                    {
                        player._secondPlace.gameObject.SetActive(true);
                        break;
                    }
                case 2:
                    {
                        player._thirdPlace.gameObject.SetActive(true);
                        break;
                    }
                default:
                    {
                        break;
                    }

            }

            player.gameObject.SetActive(true);
            player._playerName.text = sortedList[i].playerName;
            player._rankNumber.text = "" + (i + 1);
            player._brawlPoints.text = sortedList[i].brawlPoints.ToString();

            // A fight button appears only while viewing the viewer's own division, and never on
            // the viewer's own row. It receives that player's id, name and the top-list source.
            if (currentLeague == GameManager.Instance.LeagueLevel
                && !sortedList[i].playerID.Equals(GameManager.Instance.PlayerId))
            {
                NGUITools.SetActive(player._fightPlayer.gameObject, true);
                player._fightPlayer.SetData(sortedList[i].playerID, sortedList[i].playerName);
                player._fightPlayer.SetSource(PirateEventCreator.VisitSource.TournamentTopList);
            }
            else
            {
                NGUITools.SetActive(player._fightPlayer.gameObject, false);
            }
        }
    }

    void Init(int newSize)
    {
        // Adds rows from the current count up to newSize, parented to this panel, at y = 630 - 120
        // * i. For example, row 0 sits at 630 and row 4 at 150.
        for (var i = _topPlayersDisplay.Count; i < newSize; i++)
        {
            var objClone = (GameObject)GameObject.Instantiate(_leaguePlayerDisplayPrefab);
            objClone.transform.parent = this.gameObject.transform;
            var ypos = new Vector3();
            ypos.y = (int)630 + -120 * i;
            objClone.transform.localPosition = ypos;
            objClone.transform.localScale = Vector3.one;
            _topPlayersDisplay.Add(objClone);
        }

    }

    public void ShowTopFromLeague(int leagueLevel)
    {
        currentLeague = leagueLevel;
        DisplayRudder();
        // Division names are 1-based, so leagueLevel 0 uses DIVISION_1_NAME.
        _topPlayersLabel.text = Language.Get("BRAWL_TOP").Replace("{X}", Language.Get("DIVISION_" + (leagueLevel + 1) + "_NAME"));
        NetworkManager.Instance.SecureRequest(new GetLeagueTopList(leagueLevel, OnTopListReturn, null, false));
        SetActiveButton(leagueLevel);
    }

    /// <summary>
    /// All six highlights are cleared and then the one for level 0 to 5 is set. Any other value
    /// leaves none highlighted.
    /// </summary>
    void SetActiveButton(int leagueLevel)
    {
        _division1Button.Activate(false);
        _division2Button.Activate(false);
        _division3Button.Activate(false);
        _division4Button.Activate(false);
        _division5Button.Activate(false);
        _division6Button.Activate(false);
        switch (leagueLevel)
        {
            case (0):
                {
                    _division1Button.Activate(true);
                    break;
                }
            case (1):
                {
                    _division2Button.Activate(true);
                    break;
                }
            case (2):
                {
                    _division3Button.Activate(true);
                    break;
                }
            case (3):
                {
                    _division4Button.Activate(true);
                    break;
                }
            case (4):
                {
                    _division5Button.Activate(true);
                    break;
                }
            case (5):
                {
                    _division6Button.Activate(true);
                    break;
                }
        }

    }

    /// <summary>
    /// Hides the empty notice and all rows and shows the loading display, which OnTopListReturn
    /// turns off.
    /// </summary>
    void DisplayRudder()
    {
        _noPlayersInList.SetActive(false);

        for (int i = 0; i < _topPlayersDisplay.Count; i++)
            _topPlayersDisplay[i].SetActive(false);

        _rudderDisplay.SetActive(true);
    }
}
