/*
 * Grants chests and cards in response to game events. Init loads spawn rules from the server and
 * subscribes once to PvE wins, PvP wins and level-up panel closes; each event checks the rules
 * and, on a match, asks the server to add a chest or card. Each grant response is parsed into a
 * Chest and pushed on a stack, and inside the stronghold the newest chest is popped and opened
 * with any pending titanium, plasma and cold fusion. Building upgrades and the tutorial chest
 * share one static finish callback that fires when the reward panel closes.
 */
using DeltaDNA;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChestManager
{
    /// <summary>
    /// Rules parsed from the chest_spawns response and rebuilt on each Init, so events that arrive
    /// before the response find nothing to match.
    /// </summary>
    private static List<ChestSpawn> _chestSpawns = new List<ChestSpawn>();
    /// <summary>
    /// Chests received but not yet opened; a stack, so GetNextChest returns the most recent one
    /// first.
    /// </summary>
    private static Stack<Chest> _chests = new Stack<Chest>();
    /// <summary>
    /// Keeps the event subscriptions to one set however many times Init runs.
    /// </summary>
    private static bool callbacksInitialized = false;
    /// <summary>
    /// Holds one pending callback only: a later BuildingUpgraded or GetFtueChest replaces it, and
    /// it is cleared after it fires.
    /// </summary>
    private static Action m_onChestFinishCb;
    /// <summary>
    /// Pending resource amounts handed to the next Chest.Open and zeroed right after it.
    /// </summary>
    private static int m_coldFusion;
    private static int m_titanium;
    private static int m_plasma;

    public static void Init()
    {
        _chestSpawns.Clear();
        _chests.Clear();
        NetworkManager.Instance.Request(new UrlRequest("/cardsystem/chest_spawns", null, new Action<string>(OnChestSpawnsLoaded), false, 0));
        if (!callbacksInitialized)
        {
            callbacksInitialized = true;
            RaidManager.OnPveBattleWon += new Action<int, string>(PveLevelCompleted);
            RaidManager.OnPvpBattleWon += new Action<int, int>(PvpLevelCompleted);
            GameManager.OnLevelUpPanelClose += new Action<int>(PlayerLevelUp);
        }
    }

    private static void OnChestSpawnsLoaded(string data)
    {
        _chestSpawns.Clear();
        // The payload is read as a JSON array; each element becomes one ChestSpawn.
        JALROTIA_JSONObject obj2 = new JALROTIA_JSONObject(data, -2, false, false);
        if (obj2 != null)
        {
            for (int i = 0; i < obj2.list.Count; i++)
            {
                ChestSpawn item = new ChestSpawn(obj2[i]);
                _chestSpawns.Add(item);
            }
        }
    }

    public static void BuildingUpgraded(Building building, Action onChestFinishCb = null)
    {
        // Stored before the search so that a matching chest can fire it from OnChestPanelDone
        // after the reward panel closes.
        m_onChestFinishCb = onChestFinishCb;
        bool flag = false;
        for (int i = 0; i < _chestSpawns.Count; i++)
        {
            ChestSpawn spawn = _chestSpawns[i];
            if ((spawn != null) && spawn.FillsBuildingRequirements(building.buildingType, building.Level))
            {
                flag = true;
                FindChest(spawn.ChestId, 0);
                // Only the first matching rule grants a chest.
                break;
            }
        }
        // No rule matched, so the caller is released at once instead of waiting on a panel that
        // will not open.
        if (!flag && (m_onChestFinishCb != null))
        {
            m_onChestFinishCb();
            m_onChestFinishCb = null;
        }
    }

    private static void PveLevelCompleted(int stars, string levelId)
    {
        if (stars >= 3)
        {
            CampaignMissions campaignMissions = GameManager.Instance.CampaignMissions;
            if (campaignMissions != null)
            {
                for (int i = 0; i < _chestSpawns.Count; i++)
                {
                    ChestSpawn spawn = _chestSpawns[i];
                    if ((spawn != null) && spawn.FillsPveRequirements(levelId))
                    {
                        CampaignMissions.CampaignMissionData data = campaignMissions.FindCampaignMissionDataWithId(levelId);
                        // The drop chance falls as the level's perfect wins grow: 0 gives 100, 1
                        // gives 50, 2 gives 25, 3 or more gives 3.
                        int num2 = 100;
                        if (data.PerfectWins == 1)
                        {
                            num2 = 50;
                        }
                        else if (data.PerfectWins == 2)
                        {
                            num2 = 0x19;
                        }
                        else if (data.PerfectWins >= 3)
                        {
                            num2 = 3;
                        }
                        // Range(0, 100) yields 0 to 99, so a threshold of 50 passes on 51 of 100
                        // rolls and 100 always passes. The loop has no break, so each matching
                        // rule gets its own roll.
                        if (UnityEngine.Random.Range(0, 100) <= num2)
                        {
                            GiveCard(spawn.CardId, spawn.Amount, 0);
                        }
                    }
                }
            }
        }
    }

    private static void PvpLevelCompleted(int stars, int mansionLevel)
    {
        // Defense tests and wins under three stars grant nothing; otherwise the first rule for
        // this mansion level grants its chest.
        if (!GameManager.Instance.IsTestingDefenses() && (stars >= 3))
        {
            for (int i = 0; i < _chestSpawns.Count; i++)
            {
                ChestSpawn spawn = _chestSpawns[i];
                if ((spawn != null) && spawn.FillsPvpRequirements(mansionLevel))
                {
                    FindChest(spawn.ChestId, 0);
                    break;
                }
            }
        }
    }

    private static void PlayerLevelUp(int level)
    {
        // Runs when the level-up panel closes; the first rule for the new level grants its chest.
        for (int i = 0; i < _chestSpawns.Count; i++)
        {
            ChestSpawn spawn = _chestSpawns[i];
            if ((spawn != null) && spawn.FillsPlayerLevelRequirements(level))
            {
                FindChest(spawn.ChestId, 0);
                break;
            }
        }
    }

    /// <summary>
    /// Sends add set to false and hands the raw response to the caller instead of OnChestReceived,
    /// so nothing is pushed or opened; it also zeroes the pending cold fusion.
    /// </summary>
    public static void FindChestContents(string id, Action<string> onReceived)
    {
        m_coldFusion = 0;
        JALROTIA_JSONObject obj3 = new JALROTIA_JSONObject();
        obj3.AddField("chest_id", id);
        obj3.AddField("add", false);
        NetworkManager instance = NetworkManager.Instance;
        string url = "/cardsystem/chest/" + GameManager.Instance.PlayerId;
        Hashtable arguments = new Hashtable();
        arguments.Add("data", obj3.ToString());
        instance.Request(new UrlRequest(url, arguments, onReceived, false, 0));
    }

    /// <summary>
    /// Asks the server to add the chest, and the response goes through OnChestReceived. The
    /// coldfusion argument replaces whatever amount was pending.
    /// </summary>
    public static void FindChest(string id, int coldfusion = 0)
    {
        m_coldFusion = coldfusion;
        JALROTIA_JSONObject obj3 = new JALROTIA_JSONObject();
        obj3.AddField("chest_id", id);
        obj3.AddField("add", true);
        NetworkManager instance = NetworkManager.Instance;
        string url = "/cardsystem/chest/" + GameManager.Instance.PlayerId;
        Hashtable arguments = new Hashtable();
        arguments.Add("data", obj3.ToString());
        instance.Request(new UrlRequest(url, arguments, new Action<string>(ChestManager.OnChestReceived), false, 0));
    }

    /// <summary>
    /// Follows the same path as FindChest, but names a card and amount on the card endpoint; the
    /// response is still handled as a chest.
    /// </summary>
    internal static void GiveCard(string id, int amount, int coldfusion = 0)
    {
        m_coldFusion = coldfusion;
        JALROTIA_JSONObject obj3 = new JALROTIA_JSONObject();
        obj3.AddField("card_id", id);
        obj3.AddField("amount", amount);
        NetworkManager instance = NetworkManager.Instance;
        string url = "/cardsystem/card/" + GameManager.Instance.PlayerId;
        Hashtable arguments = new Hashtable();
        arguments.Add("data", obj3.ToString());
        instance.Request(new UrlRequest(url, arguments, new Action<string>(ChestManager.OnChestReceived), false, 0));
    }

    private static void OnChestReceived(string data)
    {
        Chest item = new Chest(new JALROTIA_JSONObject(data, -2, false, false));
        if (item != null)
        {
            _chests.Push(item);
        }
        // Outside the stronghold the chest stays on the stack for a later GetNextChest, and the
        // pending amounts are kept.
        if (GameManager.Instance.IsInPlayerStronghold())
        {
            Chest nextChest = GetNextChest();
            if (nextChest != null)
            {
                nextChest.Open(true, 0, m_titanium, m_plasma, m_coldFusion, new RewardPanel.FinishedCallback(ChestManager.OnChestPanelDone));
                m_titanium = 0;
                m_plasma = 0;
                m_coldFusion = 0;
            }
        }
    }

    private static void OnFtueChestReceived(string data)
    {
        int amount = 0;
        if (TutorialProgress.instance != null)
        {
            amount = TutorialProgress.instance.skullRewardAmount;
        }
    }

    /// <summary>
    /// Passed to Chest.Open as the panel's finish callback; it fires the stored callback once and
    /// then clears it.
    /// </summary>
    public static void OnChestPanelDone()
    {
        if (m_onChestFinishCb != null)
        {
            m_onChestFinishCb();
            m_onChestFinishCb = null;
        }
    }

    public static Chest GetNextChest()
    {
        if (_chests.Count <= 0)
        {
            return null;
        }
        return _chests.Pop();
    }

    /// <summary>
    /// Pads the tutorial chest with the free storage room for each resource: gold 300 against
    /// storage 1000 sets titanium to 700. When a resource already fills its storage, the earlier
    /// pending value is kept.
    /// </summary>
    public static void GetFtueChest(Action finishCb)
    {
        m_onChestFinishCb = finishCb;
        m_coldFusion = TutorialProgress.instance.skullRewardAmount;
        int goldAmount = GameManager.Instance.GetGoldAmount();
        int storageSpace = BuildingManager.Instance.GoldStorageSpace;
        if ((goldAmount - storageSpace) < 0)
        {
            m_titanium = storageSpace - goldAmount;
        }
        int rumAmount = GameManager.Instance.GetRumAmount();
        int num3 = BuildingManager.Instance.RumStorageSpace;
        if ((rumAmount - num3) < 0)
        {
            m_plasma = num3 - rumAmount;
        }
        JALROTIA_JSONObject obj3 = new JALROTIA_JSONObject();
        obj3.AddField("step", 0x65);
        NetworkManager instance = NetworkManager.Instance;
        string url = "/cardsystem/ftue/" + GameManager.Instance.PlayerId;
        Hashtable arguments = new Hashtable();
        arguments.Add("data", obj3.ToString());
        instance.RequestImmediate(new UrlRequest(url, arguments, new Action<string>(ChestManager.OnChestReceived), false, 0));
    }

    public static void PurchaseChest(string chest)
    {
        FindChest(chest, 0);
    }

    public static int GetChestAmount()
    {
        if (_chests == null)
        {
            return 0;
        }
        return _chests.Count;
    }

    /// <summary>
    /// Rules of other kinds keep a default PveRequirement whose LevelId is null, so they never
    /// equal a non-null id.
    /// </summary>
    public static List<ChestSpawn> GetChestByLevelID(string levelId)
    {
        List<ChestSpawn> list = new List<ChestSpawn>();
        for (int i = 0; i < _chestSpawns.Count; i++)
        {
            if (_chestSpawns[i].GetPveLevelID() == levelId)
            {
                list.Add(_chestSpawns[i]);
            }
        }
        return list;
    }
}
