/*
 * Shows the player's league group. On each enable it requests the group's players, covers the rows
 * with a rudder placeholder and starts a countdown to the brawl end. OnPlayerListReturn parses the
 * reply into promotion and demotion counts, skull rewards per position and player rows, creating
 * row objects as needed. When the reply has no league data and the player has no league yet, it
 * asks the server to add the player. OnLeagueInfoReceived then stores the new league and requests
 * the list again. RewardsButtonClick fills the rewards dialog from the parsed skulls.
 */
using System;
using UnityEngine;
using DeltaDNA;
using System.Collections;
using System.Collections.Generic;

public class ShowMyLeagueGroup : MonoBehaviour
{
    public UILabel header;
    public GameObject _leaguePlayerDisplayPrefab;
    public GameObject _scrollPanel;
    public List<GameObject> _myBrawlPlayersDisplay;
    public List<BrawlPlayerData> _myBrawlPlayersData;

    public UISprite[] _leftBrawlIcon;
    public UILabel _brawlName;
    public UILabel _brawlTimer;

	public GameObject rewardsButton;
	public DisplayRudder _rudderDisplay;

	/// <summary>
	/// Skulls indexed by reward position and sized to the number of reward entries; positions the
	/// reply never mentions stay 0.
	/// </summary>
	private List<int> skull_rewards = new List<int>();

	/// <summary>
	/// Id of the join request sent, or -1 when none was sent; it is reset only when a reply with
	/// league data arrives.
	/// </summary>
	private int _req = -1;

    void Start()
    {
        _myBrawlPlayersDisplay = new List<GameObject>();
        _myBrawlPlayersData = new List<BrawlPlayerData>();

        RaidManager.Instance._attackType = RaidManager.AttackType.BRAWL_MATCH;
        // Division keys start at 1: LeagueLevel 0 gives DIVISION_1_NAME, and a player with no
        // league (-1 or lower) also falls back to 1.
        int iLevelIndex = GameManager.Instance.LeagueLevel + 1;
        if (iLevelIndex < 1) iLevelIndex = 1;
        _brawlName.text = Language.Get("DIVISION_" + iLevelIndex + "_NAME", "Text");

        for (int i = 0; i < _leftBrawlIcon.Length; ++i)
        {
            // Only the icon whose index equals LeagueLevel is shown; with a negative level none
            // is.
            NGUITools.SetActive(_leftBrawlIcon[i].gameObject, GameManager.Instance.LeagueLevel == i);
        }
    }

    void OnEnable()
    {
        header.text = Language.Get("BRAWL_GROUP", "Text");

        //get my brawl friends.
		NetworkManager.Instance.SecureRequest(new GetMyLeaguePlayers(GameManager.Instance.LeagueLevel, GameManager.Instance.LeagueNumber, this.OnPlayerListReturn));
		// The rudder covers the rows and the rewards button until OnPlayerListReturn hides it
		// again.
		DisplayRudder();
        StartCoroutine(UpdateTimer());
    }

    public void RewardsButtonClick()
    {
        if (skull_rewards == null) return;
        if (skull_rewards.Count == 0) { Debug.LogWarning("No rewards"); return; }

        UIPanel panel = GUIManager.Instance.ShowLeagueRewardsDialog();
        Debug.Log("Reward count: " + skull_rewards.Count);
        if (panel != null)
        {
            LeagueSkullRewardsDialog rewards_dialog = panel.GetComponent<LeagueSkullRewardsDialog>();
            if (rewards_dialog != null)
            {
                int entries = 0;
                // Container a shows the reward for position a+1, wrapping to position 0 when that
                // index runs past the list. With four reward entries and four containers,
                // containers 0-2 read positions 1-3 and container 3 reads position 0.
                for (int a = 0; a < rewards_dialog.containers.Length; a++)
                {
                    LeagueSkullRewardsDialog.Container cont = rewards_dialog.containers[a];

                    int skull_index = (a + 1);
                    if (skull_index >= skull_rewards.Count) skull_index = 0;
                    int skull_count = skull_rewards[skull_index];

                    // Zero-skull positions are hidden and do not count toward the layout.
                    if (skull_count == 0)
                    {
                        NGUITools.SetActive(cont.gameObject, false);
                        continue;
                    }

                    // The last container's rank shows a range from the container count to the row
                    // count, for example "4-10" for four containers and ten rows; the others show
                    // a+1.
                    if (cont.rank)
						if (a < rewards_dialog.containers.Length-1)
						{
                        cont.rank.text = (a + 1).ToString();
						}
						else
						{
							cont.rank.text = rewards_dialog.containers.Length.ToString() + "-" + _myBrawlPlayersDisplay.Count.ToString();
						}
					if (cont.skulls)
                        cont.skulls.text = "+" + skull_count ;

                    entries++;
                }

                // The 480-unit height is shared among the shown rows, so three rows get 160 each;
                // with none shown it stays 480.
                float cell = 480;
                if (entries > 0) cell /= entries;
                if (rewards_dialog.grid)
                {
                    rewards_dialog.grid.cellHeight = cell;
                    rewards_dialog.grid.repositionNow = true;
                }
            }
        }
    }

    public void OnPlayerListReturn(string data)    //parse my brawl players
    {
        // Unity reports a destroyed component as null, so a reply arriving after this panel was
        // destroyed is ignored.
        if (this == null) { return; }
        // An empty or "null" reply means no group was found. Only a player with no league and no
        // join request sent triggers AddPlayerToLeague, whose reply goes to OnLeagueInfoReceived.
        if (string.IsNullOrEmpty(data) || data == "null")
        {
            if (GameManager.Instance.LeagueLevel < 0 && _req == -1)
            {
                _req = NetworkManager.Instance.SecureRequest(new AddPlayerToLeague(GameManager.Instance.PlayerId, this.OnLeagueInfoReceived));
            }
            return;
        }

        JALROTIA_JSONObject rawData = new JALROTIA_JSONObject(data);
        if (rawData == null || rawData.IsNull || !rawData.HasField("league_data"))
        {
            if (GameManager.Instance.LeagueLevel < 0 && _req == -1)
            {
                _req = NetworkManager.Instance.SecureRequest(new AddPlayerToLeague(GameManager.Instance.PlayerId, this.OnLeagueInfoReceived));
            }
            return;
		}

		// Valid data clears the join marker and removes the rudder placeholder.
		_req = -1;
		if (_rudderDisplay != null) _rudderDisplay.SetActive (false);

		// Counts of top rows promoted and bottom rows demoted, read from league_info; they stay 0
		// if those fields are absent.
		int brawl_prom = 0, brawl_dem = 0;
        List<JALROTIA_JSONObject> players = null;
        List<JALROTIA_JSONObject> rewards = null;

        if (!rawData.IsNull)
        {
            if (rawData.HasField("league_info"))
            {
                JALROTIA_JSONObject league_info = rawData.GetField("league_info");
                league_info.GetField(ref brawl_prom, "brawl_promo");
                league_info.GetField(ref brawl_dem, "brawl_demot");
            }
            else
            {
                // Missing league_info, league_data or league_rewards, or a malformed reward entry,
                // all end the same way: log, close the current in-game panel and clear the active
                // building.
                Debug.LogError("No league promotion/demotion information received!");
                GUIManager.Instance.HideCurrentInGamePanel();
                BuildingManager.Instance.activeBuilding = null;
                return;
            }

            if (rawData.HasField("league_data"))
            {
                JALROTIA_JSONObject league_data = rawData.GetField("league_data");
                if (league_data.HasField("players"))
                {
                    players = league_data["players"].list; // for ALL players create player display
                }
            }
            else
            {
                Debug.LogError("No league players received!");
                GUIManager.Instance.HideCurrentInGamePanel();
                BuildingManager.Instance.activeBuilding = null;
                return;
            }

            if (rawData.HasField("league_rewards"))
            {
                rewards = rawData["league_rewards"].list;
            }
            else
            {
                Debug.LogError("No league rewards received!");
                GUIManager.Instance.HideCurrentInGamePanel();
                BuildingManager.Instance.activeBuilding = null;
                return;
            }

            // Rebuilt for each reply with one slot per reward entry before the entries fill their
            // positions.
            skull_rewards.Clear();
            for (int i = 0; i < rewards.Count; i++)
            {
                skull_rewards.Add(0);
            }
            // The rewards button is shown only when the reply lists at least one reward.
            if (rewards.Count > 0 && rewardsButton != null)
                NGUITools.SetActive(rewardsButton, true);
            else
                NGUITools.SetActive(rewardsButton, false);
            foreach (JALROTIA_JSONObject reward in rewards)
            {
                if (reward.HasField("league_reward_position") && reward.HasField("league_reward_skulls"))
                {
                    int pos = reward.GetInt("league_reward_position", -1);
                    // Positions outside 0 to count-1 are skipped with a warning, for example
                    // position 5 when there are five entries.
                    if (pos < 0 || pos >= skull_rewards.Count)
                    {
                        Debug.LogWarning("Reward position out of range: " + pos);
                        continue;
                    }
                    int skulls = reward.GetInt("league_reward_skulls", 0);
                    skull_rewards[pos] = skulls;
                }
                else
                {
                    Debug.LogError("No league rewards for this position found!");
                    GUIManager.Instance.HideCurrentInGamePanel();
                    BuildingManager.Instance.activeBuilding = null;
                    return;
                }

            }

            // The row pool only grows: rows are created for extra players, and existing rows are
            // reused.
            if (players.Count > _myBrawlPlayersDisplay.Count)
                Init(players.Count);

            if (_myBrawlPlayersData == null)
                _myBrawlPlayersData = new List<BrawlPlayerData>();
            _myBrawlPlayersData.Clear();
            for (int i = 0, imax = players.Count; i < imax; ++i)
            {
                JALROTIA_JSONObject player = players[i];
                // Null player entries are skipped, so row i shows the i-th valid player and ranks
                // follow the reply order.
                if (!player || player.IsNull) continue;

                BrawlPlayerData mbp = new BrawlPlayerData();
                mbp.playerID = player.GetString("_id", string.Empty);
                mbp.playerName = player.GetString("name", string.Empty);
                mbp.brawlPoints = player.GetInt("brawl_pts", 0);
                _myBrawlPlayersData.Add(mbp);
            }

            LeaguePlayerDisplay myBrawlPlayer;
            for (int i = 0; i < _myBrawlPlayersData.Count; i++)
            {
                myBrawlPlayer = _myBrawlPlayersDisplay[i].GetComponent<LeaguePlayerDisplay>();

                // The first three rows switch on their place badges.
                switch (i)
                {
                    case 0: myBrawlPlayer._firstPlace.gameObject.SetActive(true); break;
                    case 1: myBrawlPlayer._secondPlace.gameObject.SetActive(true); break;
                    case 2: myBrawlPlayer._thirdPlace.gameObject.SetActive(true); break;
                }
                myBrawlPlayer.gameObject.SetActive(true);
                myBrawlPlayer._playerName.text = _myBrawlPlayersData[i].playerName;
                myBrawlPlayer._rankNumber.text = string.Empty + (i + 1);
                myBrawlPlayer._brawlPoints.text = _myBrawlPlayersData[i].brawlPoints.ToString();
                // Other players' rows get a fight button that visits that player from the
                // tournament group; the player's own row hides it.
                if (!_myBrawlPlayersData[i].playerID.Equals(GameManager.Instance.PlayerId))
                {
                    myBrawlPlayer._fightPlayer.SetData(_myBrawlPlayersData[i].playerID, _myBrawlPlayersData[i].playerName, true);
                    myBrawlPlayer._fightPlayer.SetSource(PirateEventCreator.VisitSource.TournamentMyGroup);
                    NGUITools.SetActive(myBrawlPlayer._fightPlayer.gameObject, true);
                }
                else
                {
                    NGUITools.SetActive(myBrawlPlayer._fightPlayer.gameObject, false);
                }

                if (GameManager.Instance.IsCurrentPlayer(_myBrawlPlayersData[i].playerID))
                {
                    myBrawlPlayer._background.spriteName = "lists_bg_stripe_me";
                }

                // mark players that will be demoted/promoted.
                if (i < brawl_prom)
                {
                    // With 10 players, brawl_prom 3 and brawl_dem 2, rows 0-2 get up arrows, rows
                    // 8-9 get down arrows and the rest get none; promotion wins where the ranges
                    // overlap.
                    NGUITools.SetActive(myBrawlPlayer._upArrow.gameObject, true);
                    NGUITools.SetActive(myBrawlPlayer._downArrow.gameObject, false);
                }
                else if (i >= players.Count - brawl_dem)
                {
                    NGUITools.SetActive(myBrawlPlayer._upArrow.gameObject, false);
                    NGUITools.SetActive(myBrawlPlayer._downArrow.gameObject, true);
                }
                else
                {
                    NGUITools.SetActive(myBrawlPlayer._upArrow.gameObject, false);
                    NGUITools.SetActive(myBrawlPlayer._downArrow.gameObject, false);
                }
            }
        }
        else
        {
            Debug.LogError("OnPlayerListReturn() got nothing!");
            GUIManager.Instance.HideCurrentInGamePanel();
            BuildingManager.Instance.activeBuilding = null;
        }
    }

    /// <summary>
    /// Appends rows from the current count up to newSize under the scroll panel, stacked 115 units
    /// apart from y 800, so row 2 sits at y 570.
    /// </summary>
    void Init(int newSize)
    {
        for (int i = _myBrawlPlayersDisplay.Count; i < newSize; ++i)
        {
            GameObject newBrawlPlayer = Instantiate(_leaguePlayerDisplayPrefab) as GameObject;
            newBrawlPlayer.transform.parent = _scrollPanel.transform;
            Vector3 pos = Vector3.zero;
            pos.y = 800 + -115 * i;
            newBrawlPlayer.transform.localPosition = pos;
            newBrawlPlayer.transform.localScale = Vector3.one;
            _myBrawlPlayersDisplay.Add(newBrawlPlayer);
        }
    }

    /// <summary>
    /// Updates the countdown once per second from the brawl end time converted to UTC; when time is
    /// up it clears the text and ends.
    /// </summary>
    IEnumerator UpdateTimer()
    {
        while(true)
        {
            TimeSpan timeLeft = GameManager.Instance.BrawlEndTime.ToUniversalTime() - NetworkManager.Now;
            if(timeLeft > TimeSpan.Zero)
            {
                _brawlTimer.text = Language.Get("UI_DURATION","Text").Replace("{X}",ToolKit.GetTimeAsString(timeLeft));
                yield return new WaitForSeconds(1f);
            }
            else
            {
                _brawlTimer.text = string.Empty;
                break;
            }
        }
    }

	/// <summary>
	/// Shows the rudder placeholder at (900, 450, 0) with scale 2, and hides the rewards button and
	/// every existing row while the player list loads.
	/// </summary>
	private void DisplayRudder()
	{
		if(_rudderDisplay == null){return;}

		if (rewardsButton != null)
			NGUITools.SetActive(rewardsButton, false);

		_rudderDisplay.Init(this.gameObject, new Vector3(900, 450,0), new Vector3(2, 2, 2));
		for(int i = 0; i < _myBrawlPlayersDisplay.Count; i++)
		{
			NGUITools.SetActive(_myBrawlPlayersDisplay[i], false);
		}
		_rudderDisplay.SetActive(true);
	}

	/// <summary>
	/// Stores the league level and number from the join reply, with the JSON numbers cast to int,
	/// reinitialises times and asks for the player list again. _req stays set, so a second empty
	/// reply sends no further join request.
	/// </summary>
	private void OnLeagueInfoReceived(string data)
	{
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);

		if (json.HasField( "brawl_lvl" )) {
			GameManager.Instance.playerData.LeagueLevel = (int) json["brawl_lvl"].n;
		}
		if (json.HasField( "brawl_nr" )) {
			GameManager.Instance.playerData.LeagueNumber = (int) json["brawl_nr"].n;
		}
		GameManager.Instance.InitTimes(true);
	
		NetworkManager.Instance.SecureRequest(new GetMyLeaguePlayers(GameManager.Instance.LeagueLevel, GameManager.Instance.LeagueNumber, this.OnPlayerListReturn));
	}
}
