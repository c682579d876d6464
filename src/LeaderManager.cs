/*
 * Holds each leader's static data and the player's progress with it, and reads and writes that
 * progress on the server. Config comes from the shared config dataset: XP levels from
 * "leaderxplevels" and the upgrade and talent tables from "leader_skills", parsed by
 * OnLeadersLoaded into playerLeaders. Parsing then either migrates the older single-leader fields
 * of playerData or requests the "/leaders/<playerId>" record, whose loader coroutine waits until
 * the XP table is ready. Most properties read or write the entry of selectedLeader. Saves are
 * queued through requestID so that only one leader save request is in flight at a time. It also
 * combines active and passive talent modifiers and swaps in a new squad leader during battle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using CodeStage.AntiCheat.ObscuredTypes;
using DeltaDNA;
using UnityEngine;

/// <summary>
/// Singleton component that persists across scene loads. The per-leader getters return defaults
/// when no leader is selected, but most setters index playerLeaders directly with selectedLeader,
/// so they need a selected leader that is present as a key.
/// </summary>
public class LeaderManager : MonoBehaviour
{
    /// <summary>
    /// Base value that LeaderLevelUp and SetLeaderData start from before adding each level's
    /// rewardskillpoints. For example, at level 3 the result is 1 plus the rewards of levels 1, 2
    /// and 3.
    /// </summary>
    private const int STARTING_SKILL_POINTS = 1;

    /// <summary>
    /// Raised by the Leader_Skillpoints setter on every assignment, including indirectly through
    /// LeaderLevelUp.
    /// </summary>
    public static Action onLeaderSkillpointValueChanged;
    /// <summary>
    /// Raised by the Leader setter after the new selection has been queued for saving.
    /// </summary>
    public static Action onLeaderChanged;

    /// <summary>
    /// The currently selected leader. NONE means no selection, and every getter then returns its
    /// fallback value.
    /// </summary>
    private UnitTypes selectedLeader;
    
    /// <summary>
    /// XP table keyed by level number and rebuilt empty on each LoadConfig. GetLevelByExp and the
    /// skillpoint sums expect the keys to run from 1 upward with no gaps.
    /// </summary>
    public Dictionary<int, LeaderXPLevelData> leaderXPLevels;

    /// <summary>
    /// One entry per leader parsed from "leader_skills". It may also hold a NONE key with a
    /// COMINGSOON placeholder, which Save and CreateLeaderData skip.
    /// </summary>
    private Dictionary<UnitTypes, LeaderTypeData> playerLeaders = new Dictionary<UnitTypes, LeaderTypeData>(UnitTypesComparer.Instance);
    
    /// <summary>
    /// Reset prices taken from the game parameters; ResetData hands out this same instance.
    /// </summary>
    private LeaderResetData resetData = new LeaderResetData();

    
    /// <summary>
    /// Respawn penalty in seconds, since SetLeaderRespawnTime passes it to AddSeconds. It is public
    /// and can be changed from outside, and it is clamped back down to leaderRespawnTimeFromServer
    /// when read.
    /// </summary>
    public int leaderRespawnTime;
    /// <summary>
    /// Upper bound for leaderRespawnTime, set only by SetConfigValues.
    /// </summary>
    private int leaderRespawnTimeFromServer;
    
    /// <summary>
    /// Id of the pending leader save request, or -1 when none is pending. SaveRoutine waits while
    /// it is zero or more, and RequestSucceeded and ReloadLeaderData reset it.
    /// </summary>
    private int requestID = -1;

    /// <summary>
    /// XP snapshot taken by RaidStart_LeaderXPSave at raid start.
    /// </summary>
    public int previousXP;

    /// <summary>
    /// Level snapshot taken together with previousXP.
    /// </summary>
    public int previousLevel;
    
    //sprite names for talents.
    public static Dictionary<TalentTypes, string> LeaderSkillSpriteNamesPerType = new Dictionary<TalentTypes, string>
    {
        { TalentTypes.NONE, string.Empty },
        { TalentTypes.HEALTH, "health_icon" },
        { TalentTypes.DAMAGE, "damage_icon" },
        { TalentTypes.SPEED, "speed_icon" },
        { TalentTypes.BUCKSHOT, "Battle_leader_skill_buckshot" },
        { TalentTypes.TRUE_SHOT, "Battle_leader_skill_trueshot" },
        { TalentTypes.QUICKEN, "Battle_leader_skill_quicken" },
        { TalentTypes.SNIPER, "Battle_leader_skill_sniper" },
        { TalentTypes.SMASH, "Battle_leader_skill_smash" },
        { TalentTypes.STUN, "Battle_leader_skill_stun" },
        { TalentTypes.WEAPON_TRAINING, "Battle_leader_skill_weapontraining" },
        { TalentTypes.ARMORED, "Battle_leader_skill_armored" },
        { TalentTypes.GROGSHOT, "Battle_leader_skill_grogshot" },
        { TalentTypes.SHIELD_OTHERS, "Battle_leader_skill_shieldothers" },
        { TalentTypes.AND_GROG_FOR_ALL, "Battle_leader_skill_grogforall" },
        { TalentTypes.TACTICIAN, "Battle_leader_skill_tactician" },
        { TalentTypes.ZOMBIE_POWDER, "Battle_leader_skill_zombiepowder" },
        { TalentTypes.CURSED_SOIL, "Battle_leader_skill_cursedsoil" },
        { TalentTypes.FEAST_OF_SOULS, "Battle_leader_skill_feastofsouls" },
        { TalentTypes.FEAST_OF_VITALITY, "Battle_leader_skill_feastofvitality" },
        { TalentTypes.FRUIT_BASKET, "Battle_leader_skill_fruitbasket" },
        { TalentTypes.IRONBEARD, "Battle_leader_skill_ironbeard" },
        { TalentTypes.BOMBSUIT, "Battle_leader_skill_bombsuit" },
        { TalentTypes.GUNPOWDER, "Battle_leader_skill_gunpowder" }
    };


    //sprite names for leaders.
    public static Dictionary<UnitTypes, string> LeaderTypeSpriteNamesPerType = new Dictionary<UnitTypes,string>(UnitTypesComparer.Instance)
    {
        { UnitTypes.NONE, string.Empty },
        { UnitTypes.LEADER_WALKER_LE_PLANC, "walker_de_planc_face" },
        { UnitTypes.LEADER_CAPTAIN_JACK_BARREL, "jack_barrel_face" },
        { UnitTypes.LEADER_BREWMASTER_BOB, "brewmasterbob_face" },
        { UnitTypes.LEADER_MADAME_JUJU, "madame_juju_face" },
        { UnitTypes.LEADER_MAXWELL, "maxwell_face" }
    };

	/// <summary>
	/// Written as "version" into every leader document that Save, CreateLeaderData and
	/// CreateLeaderDataFromOldData send.
	/// </summary>
	public static int LEADER_VERSION = 3;
	/// <summary>
	/// Compared with the number of UNLOCKED leaders in a loaded record. Any other count makes the
	/// loader convert the UNLOCKED leaders to BOUGHT.
	/// </summary>
	public static int LEADER_AMOUNT = 5;
    /// <summary>
    /// Caps the Leader_XPLevel setter, and makes GetCurrentXPProgress report a full bar.
    /// SetLeaderData uses its own literal 25 for the top level.
    /// </summary>
    public static int LEADER_MAX_LEVEL = 25;

    static private LeaderManager s_Instance = null;

    /// <summary>
    /// Null until the first Awake, and again after that instance is destroyed.
    /// </summary>
    static public LeaderManager Instance { get { return s_Instance; } }

    /// <summary>
    /// The first instance registers itself and is kept across scene loads. Any later instance
    /// destroys its own GameObject and returns false, so its Awake never subscribes to any event.
    /// </summary>
    private bool CreateSingleton() {
		if (s_Instance != null) {
			Destroy (gameObject);
			return false;
		}
		ToolKit.DontDestroyOnLoad (gameObject);
		s_Instance = this; //Set the instance variable on first load.
		return true;
	}
    
    /// <summary>
    /// Returns the stored object itself, so changes a caller makes to it change the prices this
    /// class uses.
    /// </summary>
    public LeaderResetData ResetData
    {
        get
        {
            return resetData;
        }
    }
    /// <summary>
    /// Picks which four SkillModifierType keys (flat, flat reduce, percent, percent reduce)
    /// GetTalentModifier reads from the talent tables.
    /// </summary>
    public enum SkillModifierCategorys
    {
        BASEDAMAGE,
        RANGE_HEAL,
        RECEIVED_DAMAGE,
        AREA,
        COOLDOWN,
        DAMAGE,
        DURATION,
        RANGE,
        SPEEDUP,
        HITPOINTS,
        AMOUNT
    };

    /// <summary>
    /// The singleton check runs first so that duplicates subscribe to nothing. The handler is
    /// subscribed before the PlayerLoaded check, so loading happens whether the player loads before
    /// or after this component. LoadConfig runs now if already authenticated and again on every
    /// later onAuthenticated.
    /// </summary>
    void Awake ()
    {
	    if (!CreateSingleton ()) {
            return;
        }
        // Load on logged in
		GameManager.onPlayerLoaded += OnPlayerLoaded;
	    if (GameManager.PlayerLoaded) {
            OnPlayerLoaded ();
        }
        	if(NetworkManager.authenticated) {
		    LoadConfig ();
	    }
        	NetworkManager.onAuthenticated += LoadConfig;
    }

    /// <summary>
    /// Only the registered instance unsubscribes, because duplicates never subscribed. Both
    /// OnDataLoaded handlers are removed in case a config request is still pending.
    /// </summary>
    void OnDestroy ()
    {
        if (s_Instance == this) {
            s_Instance = null;
            
            NetworkManager.onAuthenticated -= LoadConfig;
            GameManager.onPlayerLoaded -= OnPlayerLoaded;
            LoadConfigDataRequest.OnDataLoaded -= OnLeaderXPLevelsLoaded;
            LoadConfigDataRequest.OnDataLoaded -= OnLeaderDataLoaded;
        }
    }

    /// <summary>
    /// Rebuilds the XP table, which stays empty and LeaderXPLevelsLoaded stays false until the
    /// dataset callback fills it. Then it reads the four game parameters and applies them through
    /// SetConfigValues.
    /// </summary>
    public void LoadConfig ()
    {
        Debug.Log ("LeaderManager::LoadConfig()");
        
        leaderXPLevels = new Dictionary<int, LeaderXPLevelData>();
        LoadLeaderXPLevels();

        Debug.Log("LeaderManager::LoadLeaderRespawnData()");
        LoadLeaderRespawnData ();
        Debug.Log ("LeaderManager::LoadConfig() ended");


        // Each missing parameter stays 0. The .n value is cut to an int, so for example 3.7
        // becomes 3.
        int resetBase = 0;
        if (LocalGame.HasGameParameter("LEADER_RESET_BASE"))
        {
            resetBase = (int)LocalGame.GetGameParameterValue("LEADER_RESET_BASE").n;
        }
        int resetMax = 0;
        if (LocalGame.HasGameParameter("LEADER_RESET_MAX"))
        {
            resetMax = (int)LocalGame.GetGameParameterValue("LEADER_RESET_MAX").n;
        }
        int resetIncrease = 0;
        if (LocalGame.HasGameParameter("LEADER_RESET_INCREASE"))
        {
            resetIncrease = (int)LocalGame.GetGameParameterValue("LEADER_RESET_INCREASE").n;
        }
        int respawnTime = 0;
        if (LocalGame.HasGameParameter("LEADER_RESPAWN_TIME"))
        {
            respawnTime = (int)LocalGame.GetGameParameterValue("LEADER_RESPAWN_TIME").n;
        }
        SetConfigValues(resetBase, resetMax, resetIncrease, respawnTime);
    }

    /// <summary>
    /// Sets both respawn fields to the same value, so the server copy becomes the ceiling that
    /// later reads clamp leaderRespawnTime to.
    /// </summary>
    public void SetConfigValues(int resetBase, int resetMax, int resetIncrease, int respawnTime)
    {
        leaderRespawnTime = respawnTime; 
        leaderRespawnTimeFromServer = respawnTime;
        
        resetData.resetPriceBase = resetBase;
        resetData.resetPriceMax = resetMax;
        resetData.resetPriceInc = resetIncrease;
    }

    /// <summary>
    /// Needs a non-empty player id. If the config dataset has already arrived, parsing starts at
    /// once; otherwise it waits for OnDataLoaded after sending a new config request.
    /// </summary>
    private void OnPlayerLoaded ()
    {
        Debug.Log("LeaderManager::OnPlayerLoaded()");
        string playerID = Singleton<GameManager>.Instance.PlayerId;
        if (playerID == string.Empty) {
            Debug.LogError (name + ".OnPlayerLoaded() No player id!");
            return;
        }

        if (LoadConfigDataRequest.dataLoaded) {
            OnLeaderDataLoaded ();
        } else {
            LoadConfigDataRequest.OnDataLoaded += OnLeaderDataLoaded;
            NetworkManager.Instance.Request (new LoadConfigDataRequest ());
        }
    }
    
    /// <summary>
    /// Unsubscribes before fetching, so a later OnDataLoaded raise does not parse the leader skills
    /// again. The value arrives asynchronously in OnLeadersLoaded.
    /// </summary>
    private void OnLeaderDataLoaded(){
        LoadConfigDataRequest.OnDataLoaded -= OnLeaderDataLoaded;
        LoadConfigDataRequest.GetDatasetValue ("leader_skills", OnLeadersLoaded);
    }
    
    /// <summary>
    /// Turns the "skills" list into one LeaderBaseData per leader and stores each in a fresh
    /// LeaderTypeData. Only newly added entries start LOCKED; replaced ones keep nothing of their
    /// old progress. It then either migrates the old player fields or loads the player's saved
    /// leader record. A null or empty response, or a missing "skills" list, leaves playerLeaders
    /// unchanged and loads no progress.
    /// </summary>
    public void OnLeadersLoaded (string data)
    {
        // no response received
        if (string.IsNullOrEmpty (data)) {
            return;
        }

        JALROTIA_JSONObject j = new JALROTIA_JSONObject (data);
        
        // Counts the leaders parsed in this call; the placeholder loop below compares it with the
        // dictionary size.
        int i = 0;
        JALROTIA_JSONObject j2 = j["skills"];
        
        // No data for some reason.
        if (j2 == null || j2.list == null)
        {
            return;
        }
        
        foreach (JALROTIA_JSONObject n in j2.list)
        {
            UnitTypes unitType = UnitTypes.NONE;
            JALROTIA_JSONObject j3 = n["LEADER"];
            
            // No leader defined.
            if (j3 == null || !j3.IsString)
            {
           	    continue;
            }
		
            // Maps the DE_PLANC spelling onto the enum name LE_PLANC so either spelling parses.
            // The same mapping appears wherever saved leader names are read.
            if (j3.str == "LEADER_WALKER_DE_PLANC")
            {
			    j3.str = "LEADER_WALKER_LE_PLANC";
		    }

            // Entries whose name is not a UnitTypes value are logged and skipped without touching
            // playerLeaders.
            if (!ToolKit.TryParseEnum(ref unitType, j3.str))
            {
                Debug.LogWarning("Leader not defined " + j3.str);
                continue;
            }

            LeaderBaseData leaderBase = new LeaderBaseData();
            leaderBase.leaderType = unitType;
            // The price is cut to an int.
            leaderBase.unlockPrice = (int)n["UNLOCK_PRICE"].n;

            // Base damage, hitpoints and speed are filled later by the coroutine, once UnitManager
            // has its backend data. Until then leaderBase keeps its default base values.
            StartCoroutine(LoadBaseStats(leaderBase));
            
            // The position in each JSON list is used as the upgrade level index. Null items leave
            // that level at its default value.
            for(int hpiter=0;hpiter<n["hitpoints"].list.Count;hpiter++) {
                JALROTIA_JSONObject hitpointsJson = n["hitpoints"].list[hpiter];
                if(hitpointsJson==null) continue;
                leaderBase.hitpointsUpgrades[hpiter] = (int)hitpointsJson["amount"].n;
            }

            for(int dmgiter=0;dmgiter<n["damage"].list.Count;dmgiter++) {
                JALROTIA_JSONObject damageJson = n["damage"].list[dmgiter];
                if(damageJson==null) continue;
                leaderBase.damageUpgrades[dmgiter] = (int)damageJson["amount"].n;
            }

            for(int spditer=0;spditer<n["movementspeed"].list.Count;spditer++) {
                JALROTIA_JSONObject speedJson = n["movementspeed"].list[spditer];
                if(speedJson==null) continue;
                leaderBase.speedUpgrades[spditer] = (int)speedJson["amount"].n;
            }
			
			// Fixes the slot order: active 1, active 2, passive 1, passive 2 as indices 0 to 3.
			// points_skills, the talent getters and GetTalentByIndex all use this order. Each
			// string is both the talent name and the key of that talent's per-level list in the
			// same entry.
			string[] skillStrings = new string[]{ n["ACTIVE_SKILL1"].str, n["ACTIVE_SKILL2"].str, n["PASSIVE_SKILL1"].str, n["PASSIVE_SKILL2"].str};
			// Counts down from 3 to 0. The order does not matter, because each pass writes only
			// its own slot.
			for(int skillIter = skillStrings.Length; skillIter-- > 0;) {
				TalentBase talent = new TalentBase();
				// If the string is not a TalentTypes value, talentType keeps whatever TalentBase
				// gives it by default.
				ToolKit.TryParseEnum(ref talent.talentType, skillStrings[skillIter]);
				for (int talentIter = 0; talentIter < n[skillStrings[skillIter]].list.Count; talentIter++) {
					JALROTIA_JSONObject talentList = n[skillStrings[skillIter]].list[talentIter];
					if(talentList==null) continue;
					// Each level's modifier dictionary is cleared and refilled. "LEVEL" is skipped
					// and unrecognised keys are dropped. For example, the second list item
					// {"LEVEL":2,"BASEDAMAGE_PERCENT":1.2} becomes skillLevels[1] =
					// {BASEDAMAGE_PERCENT: 1.2}.
					talent.skillLevels[talentIter].Clear();
					for (int stat = 0; stat < talentList.keys.Count; stat++) {
						string key = talentList.keys[stat];
						if(key == "LEVEL") continue;
						SkillModifierType mod = SkillModifierType.NONE;
						ToolKit.TryParseEnum(ref mod, key);
						if(mod!=SkillModifierType.NONE) {
							talent.skillLevels[talentIter].Add(mod, talentList[key].n);
						}
					}
				}
				leaderBase.skills[skillIter] = talent;
			}

            LeaderTypeData typeData = new LeaderTypeData();
            
            typeData.leaderData = leaderBase;
            
            // A leader that is already known gets a fresh entry, replacing the earlier one
            // completely. An unknown leader is added as LOCKED.
            if (playerLeaders.ContainsKey(leaderBase.leaderType))
            {
                playerLeaders[leaderBase.leaderType] = typeData;
            }
            else if(!playerLeaders.ContainsKey(leaderBase.leaderType))
            {
                typeData.BuyState = BuyStates.LOCKED;
                playerLeaders.Add(leaderBase.leaderType, typeData);
            }

            i++;
        }
        // Runs only when the dictionary holds more entries than this call parsed. Even then it
        // adds at most one NONE placeholder marked COMINGSOON, because of the ContainsKey guard.
        for (int x = i; x < playerLeaders.Count; x++)
        {
            LeaderTypeData newData = new LeaderTypeData();
            LeaderBaseData leaderBase = new LeaderBaseData();
            leaderBase.leaderType = UnitTypes.NONE;

            newData.leaderData = leaderBase;
            newData.BuyState = BuyStates.COMINGSOON;
		    try{
			    if(!playerLeaders.ContainsKey(UnitTypes.NONE))
				    playerLeaders.Add(UnitTypes.NONE, newData);
		    }catch(Exception e){Debug.LogError(e.ToString());}// Should not be any exceptions but this was added because sometimes we got one.
        }
        
        // The id is checked again because this callback arrives asynchronously after
        // OnPlayerLoaded.
        string playerID = Singleton<GameManager>.Instance.PlayerId;
        if (playerID == string.Empty) {
            Debug.LogError (name + ".OnPlayerLoaded() No player id!");
            return;
        }
        
        // A leader still stored in the older playerData fields is migrated into the new record.
        // Otherwise the saved per-player leader record is requested.
        if(Singleton<GameManager>.Instance.playerData.Leader!=UnitTypes.NONE){
            CreateLeaderDataFromOldData();
        } else {
            var req = new LoadSavedDataRequest ("/leaders/" + playerID, OnPlayerLeaderLoaded);
            NetworkManager.Instance.SecureRequest(req);
        }
    }

    /// <summary>
    /// Polls once per frame until UnitManager reports its backend data. If there are no level stats
    /// for this leader type, the base values stay unchanged.
    /// </summary>
    IEnumerator LoadBaseStats (LeaderBaseData leaderBase)
    {
    	while(!UnitManager.Instance.IsDataLoadedFromBackend()) {
	    	yield return null;
    	}
    	
    	UnitLevelStat stat =  UnitManager.Instance.GetUnitLevelStats(leaderBase.leaderType);
	    if(stat!=null) {
	    	leaderBase.baseDamage = stat.damage;
	    	leaderBase.baseHitpoints = stat.maxHitpoints;
		    leaderBase.baseSpeed = stat.walkSpeed;
	    }
    }
    
    /// <summary>
    /// Runs the parsing in a coroutine so it can wait for the XP table.
    /// </summary>
    public void OnPlayerLeaderLoaded (string data)
    {
        StartCoroutine(OnPlayerLeaderLoadedCoroutine(data));
    }
    
    /// <summary>
    /// SetLeaderData and the xpnext lookups need leaderXPLevels, so parsing waits for it. If the XP
    /// dataset comes back empty, the flag stays false and this coroutine keeps waiting.
    /// </summary>
    private IEnumerator OnPlayerLeaderLoadedCoroutine(string data){
	    
	    while(!LeaderXPLevelsLoaded) {
		    yield return null;
	    }
	    
        // No saved record yet, so every leader is created UNLOCKED and saved.
        if (data == null || data.Equals(string.Empty) || data.Equals("null"))
        {
            CreateLeaderData();
        }
        else
        {
            JALROTIA_JSONObject json = new JALROTIA_JSONObject (data);
            JALROTIA_JSONObject selectedLeader = json["selected_leader"];
            // A missing, non-string or unknown selected_leader leaves the selection at NONE.
            if (selectedLeader && selectedLeader.IsString) {
	            
				if(selectedLeader.str=="LEADER_WALKER_DE_PLANC") {
					selectedLeader.str="LEADER_WALKER_LE_PLANC";
				}
				
                if(!ToolKit.TryParseEnum(ref this.selectedLeader, selectedLeader.str)) {
					Debug.LogWarning("Leader not defined "+selectedLeader.str);
					this.selectedLeader = UnitTypes.NONE;
				}
            } else {
            	this.selectedLeader = UnitTypes.NONE;
            }
            
            int leader_unlocked_amount = 0;
            // Entries without a string "leader" field, with an unknown name, or with NONE are
            // skipped.
            foreach (JALROTIA_JSONObject jsonLeader in json["leaders"].list)
            {
                JALROTIA_JSONObject leaderId = jsonLeader["leader"];
                if (!leaderId || !leaderId.IsString) {
                	continue;
                }
                
				if(leaderId.str=="LEADER_WALKER_DE_PLANC") {
					leaderId.str="LEADER_WALKER_LE_PLANC";
				}
				
                UnitTypes unitType = UnitTypes.NONE;
                if(!ToolKit.TryParseEnum(ref unitType, leaderId.str)) {
                	Debug.LogWarning("Leader not defined "+leaderId.str);
					continue;
                }
                
                if (unitType == UnitTypes.NONE) {
                	continue;
                }
            
                LeaderTypeData currentLeader = null;
                // A saved leader missing from playerLeaders ends the whole coroutine. Leaders
                // after it are not read, and the unlocked-count step below does not run.
                if (!playerLeaders.TryGetValue(unitType, out currentLeader)) {
                	Debug.LogError("Loaded leader does not exist!");
                	yield break;
                }
                
		        if(currentLeader == null) {
                    Debug.LogError("Loaded leader does not exist!");
                    yield break;
                }
                // A missing or unparsable lockstate counts as LOCKED.
                currentLeader.BuyState = jsonLeader.GetEnum("lockstate", BuyStates.LOCKED);

                // Only BOUGHT leaders carry progress fields in the record.
                if (currentLeader.BuyState == BuyStates.BOUGHT) {
                    currentLeader.skillpoints = (int)jsonLeader["skillpoints"].n;
                    currentLeader.points_damage = (int)jsonLeader["points_damage"].n;
                    currentLeader.points_hitpoints = (int)jsonLeader["points_hitpoints"].n;
                    currentLeader.points_movement = (int)jsonLeader["points_movement"].n;
                    currentLeader.points_skills[0] = (int)jsonLeader["points_active1"].n;
                    currentLeader.points_skills[1] = (int)jsonLeader["points_active2"].n;
                    currentLeader.points_skills[2] = (int)jsonLeader["points_passive1"].n;
                    currentLeader.points_skills[3] = (int)jsonLeader["points_passive2"].n;
                    currentLeader.resets = (int)jsonLeader["resets"].n;
                    try
                    {
                        // Uses the same fi-FI culture that Save formats with. A missing, empty or
                        // "null" value, or a FormatException, sets the respawn time to now, so the
                        // leader counts as alive.
                        if (jsonLeader["respawntime"] != null && !jsonLeader["respawntime"].str.Equals(string.Empty) && !jsonLeader["respawntime"].str.Equals("null"))
                        {
                            currentLeader.respawnTime = Convert.ToDateTime(jsonLeader["respawntime"].str, new CultureInfo("fi-FI"));
                        } else
                        {
                            currentLeader.respawnTime = NetworkManager.Now;
                        }
                    }
                    catch (FormatException e)
                    {
                        Debug.LogError("Format conversion of respawn time failed, setting respawn time to 0. " + e.ToString());
                        currentLeader.respawnTime = NetworkManager.Now;
                    }
                    currentLeader.xplevel = (int)jsonLeader["xplevel"].n;
                    currentLeader.xp = (int)jsonLeader["xp"].n;
                    if (leaderXPLevels.ContainsKey(currentLeader.xplevel + 1))
                    {
                        currentLeader.xpnext = leaderXPLevels[currentLeader.xplevel + 1].requiredxp;
                    } 
                    // Recomputes the level from xp, which overwrites the stored xplevel and
                    // xpnext. skillpoints becomes 1 plus the rewards up to that level. For
                    // example, with required xp 0, 100 and 300 and xp 150, the level is 2 and
                    // skillpoints is 1 plus the rewards of levels 1 and 2.
                    SetLeaderData(GetLevelByExp(currentLeader.xp), unitType);
                }
                else if (currentLeader.BuyState == BuyStates.UNLOCKED)
                {
                	leader_unlocked_amount++;
                }
            }
            
            // A record with exactly five UNLOCKED leaders, as CreateLeaderData writes, stays as it
            // is. With any other count, every UNLOCKED leader becomes BOUGHT at level 1 with zero
            // points and respawn time now, and the result is saved.
            if(leader_unlocked_amount!=LEADER_AMOUNT) {
	            foreach(LeaderTypeData leader in playerLeaders.Values) {
		            if(leader.BuyState==BuyStates.UNLOCKED) {
		                leader.BuyState = BuyStates.BOUGHT;        
                        leader.skillpoints = 0;
                        leader.points_damage = 0;
                        leader.points_hitpoints = 0;
                        leader.points_movement = 0;
                        leader.points_skills[0] = 0;
                        leader.points_skills[1] = 0;
                        leader.points_skills[2] = 0;
                        leader.points_skills[3] = 0;
                        leader.resets = 0;
                        leader.respawnTime = NetworkManager.Now;
                        leader.xplevel = 1;
                        leader.xp = 0;
                        if (leaderXPLevels.ContainsKey(leader.xplevel + 1)) {
                            leader.xpnext = leaderXPLevels[leader.xplevel + 1].requiredxp;
                        }
                        SetLeaderData(GetLevelByExp(leader.xp), leader.Leader); 
                    }
	            }
	            SaveLeaderData();
            }
            
        }
    }

    /// <summary>
    /// Starts a coroutine, so the GameObject must be active. Each call results in exactly one later
    /// Save.
    /// </summary>
    public void SaveLeaderData ()
    {
        StartCoroutine(SaveRoutine());
    }

    /// <summary>
    /// When requestID returns to -1, the first resumed routine sends its Save and sets requestID
    /// again. Other routines resuming in the same frame then see it and keep waiting, so the saves
    /// go out one at a time. Each Save sends the state as it is at sending time.
    /// </summary>
    IEnumerator SaveRoutine ()
    {
        while(requestID>=0) {
            yield return null;
        }
        Save();
    }
    
    /// <summary>
    /// Serialises the selection and every real leader. The NONE placeholder and COMINGSOON entries
    /// are left out, and only BOUGHT leaders include progress fields, in the same field names the
    /// loader reads. The returned request id holds later saves until RequestSucceeded.
    /// </summary>
    private void Save ()
    {
        JALROTIA_JSONObject jsonMain = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
        jsonMain.AddField("version", LEADER_VERSION);
        jsonMain.AddField("playerid", Singleton<GameManager>.Instance.PlayerId);
        jsonMain.AddField("selected_leader", this.selectedLeader.ToString());
          
        JALROTIA_JSONObject leaders = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.ARRAY);
        foreach (LeaderTypeData leader in playerLeaders.Values) {
            if (leader.Leader == UnitTypes.NONE || leader.BuyState == BuyStates.COMINGSOON) {
                continue;
            }
            JALROTIA_JSONObject json = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
            json.AddField("leader", leader.Leader.ToString());
            json.AddField("lockstate", leader.BuyState.ToString());
            if (leader.BuyState == BuyStates.BOUGHT)
            {
                json.AddField("xp", leader.xp);
                json.AddField("xplevel", leader.xplevel);
                json.AddField("skillpoints", leader.skillpoints);
                json.AddField("points_damage", leader.points_damage);
                json.AddField("points_hitpoints", leader.points_hitpoints);
                json.AddField("points_movement", leader.points_movement);
                json.AddField("points_active1", leader.points_skills[0]);
                json.AddField("points_active2", leader.points_skills[1]);
                json.AddField("points_passive1", leader.points_skills[2]);
                json.AddField("points_passive2", leader.points_skills[3]);
                json.AddField("resets", leader.resets);
                json.AddField("respawntime", leader.respawnTime.ToString(new CultureInfo("fi-FI")));
            }
            leaders.Add(json);
        }
        
        jsonMain.AddField("leaders", leaders);
        
        requestID = NetworkManager.Instance.SecureRequest(new LeaderSaveRequest(Singleton<GameManager>.Instance.PlayerId, new Hashtable{{"data", jsonMain.Print(false)}}, RequestSucceeded));
    }
    
    /// <summary>
    /// Moves the older single-leader playerData into the per-leader record. The old leader becomes
    /// BOUGHT and is selected, and all others become LOCKED; a NONE old leader would make all of
    /// them UNLOCKED. The record sent has level 1 and zero points, while memory keeps xp, xplevel
    /// and the summed skillpoints. Its completion callback reloads the record, and the loader then
    /// derives level and points from xp. The request id is not stored, so saves do not wait for
    /// this request.
    /// </summary>
    public void CreateLeaderDataFromOldData(){
	    UnitTypes leader = Singleton<GameManager>.Instance.playerData.Leader;
	    int xp = Singleton<GameManager>.Instance.playerData.Leader_XP;
	    int xplevel = Singleton<GameManager>.Instance.playerData.Leader_XPLevel;
	    // Sums the unspent and the spent damage, hitpoints and movement points of the old data.
	    int skillpoints = Singleton<GameManager>.Instance.playerData.Leader_Skillpoints+
		    Singleton<GameManager>.Instance.playerData.Leader_Points_Damage+
		    Singleton<GameManager>.Instance.playerData.Leader_Points_Hitpoints+
		    Singleton<GameManager>.Instance.playerData.Leader_Points_Movement;
	    // These four are read through this class's properties, so they belong to the current
	    // selectedLeader and are 0 when it is NONE.
	    skillpoints += Leader_Points_Active1+Leader_Points_Active2+Leader_Points_Passive1+Leader_Points_Passive2;
	    
	    JALROTIA_JSONObject jsonMain = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
        jsonMain.AddField("version", LEADER_VERSION);
        jsonMain.AddField("playerid", Singleton<GameManager>.Instance.PlayerId);
        jsonMain.AddField("selected_leader", leader.ToString());
        jsonMain.AddField("upgrade_old", 1);
          
        JALROTIA_JSONObject leaders = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.ARRAY);
        foreach (LeaderTypeData leaderdata in playerLeaders.Values) {
            if (leaderdata.Leader == UnitTypes.NONE || leaderdata.BuyState == BuyStates.COMINGSOON) {
                continue;
            }
            JALROTIA_JSONObject json = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
            json.AddField("leader", leaderdata.Leader.ToString());
            if(leader==UnitTypes.NONE) {
                leaderdata.BuyState = BuyStates.UNLOCKED;
                json.AddField("lockstate", leaderdata.BuyState.ToString());
            } else {
	            if (leaderdata.Leader == leader) {
	                leaderdata.BuyState = BuyStates.BOUGHT;
	                leaderdata.xp = xp;
	                leaderdata.xplevel = xplevel;
	                leaderdata.skillpoints = skillpoints;
	                leaderdata.respawnTime = NetworkManager.Now; 
	                selectedLeader = leader;
	                json.AddField("lockstate", BuyStates.BOUGHT.ToString());
	                json.AddField("xp", xp);
	                json.AddField("xplevel", 1);
	                json.AddField("skillpoints", 0);
	                json.AddField("points_damage", 0);
	                json.AddField("points_hitpoints", 0);
	                json.AddField("points_movement", 0);
	                json.AddField("points_active1", 0);
	                json.AddField("points_active2", 0);
	                json.AddField("points_passive1", 0);
	                json.AddField("points_passive2", 0);
	                json.AddField("resets", 0);
	                json.AddField("respawntime", NetworkManager.Now.ToString(new CultureInfo("fi-FI")));
	            } else {
	                leaderdata.BuyState = BuyStates.LOCKED;
	                json.AddField("lockstate", leaderdata.BuyState.ToString());
	            }
            }
            leaders.Add(json);
        }
        
        jsonMain.AddField("leaders", leaders);
        
        // ReloadLeaderData requests the record again once the migration save completes.
        NetworkManager.Instance.SecureRequest(new LeaderSaveRequest(Singleton<GameManager>.Instance.PlayerId, new Hashtable{{"data", jsonMain.Print(false)}}, ReloadLeaderData));

        // The old fields are cleared and saved right after the request is sent, without waiting
        // for its result.
        Singleton<GameManager>.Instance.playerData.LeaderResets = 0;
        Singleton<GameManager>.Instance.playerData.Leader_Skillpoints = 0;
        Singleton<GameManager>.Instance.playerData.Leader_XP = 0;
        Singleton<GameManager>.Instance.playerData.Leader_Points_Movement = 0;
        Singleton<GameManager>.Instance.playerData.Leader_Points_Hitpoints = 0;
        Singleton<GameManager>.Instance.playerData.Leader_Points_Damage = 0;
        Singleton<GameManager>.Instance.playerData.Leader_XPLevel = 1;
        Singleton<GameManager>.Instance.playerData.Leader_RespawnTime = NetworkManager.Now;
        Singleton<GameManager>.Instance.playerData.Leader = UnitTypes.NONE;
        Singleton<GameManager>.Instance.SavePlayerData ();
	}
    
	/// <summary>
	/// New-player record: selection NONE and every real leader UNLOCKED, both in memory and in the
	/// record sent. The request id is stored, so a later SaveLeaderData waits until this request
	/// completes.
	/// </summary>
	public void CreateLeaderData(){
        JALROTIA_JSONObject jsonMain = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
        jsonMain.AddField("version", LEADER_VERSION);
        jsonMain.AddField("playerid", Singleton<GameManager>.Instance.PlayerId);
        jsonMain.AddField("selected_leader", UnitTypes.NONE.ToString());
          
        JALROTIA_JSONObject leaders = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.ARRAY);
        foreach (LeaderTypeData leader in playerLeaders.Values) {
            if (leader.Leader == UnitTypes.NONE || leader.BuyState == BuyStates.COMINGSOON) {
                continue;
            }
            JALROTIA_JSONObject json = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
            json.AddField("leader", leader.Leader.ToString());
            leader.BuyState = BuyStates.UNLOCKED;
            json.AddField("lockstate", leader.BuyState.ToString());
            leaders.Add(json);
        }
        jsonMain.AddField("leaders", leaders);
        
        requestID = NetworkManager.Instance.SecureRequest(new LeaderSaveRequest(Singleton<GameManager>.Instance.PlayerId, new Hashtable{{"data", jsonMain.Print(false)}}, RequestSucceeded));
	}

    /// <summary>
    /// The response body is not used. Resetting requestID releases any waiting SaveRoutine.
    /// </summary>
    void RequestSucceeded (string data)
    {
        requestID = -1; 
    }
    
    /// <summary>
    /// Completion of the migration save. It clears requestID and then loads the record that was
    /// just written, going through the normal loader.
    /// </summary>
    void ReloadLeaderData (string data)
    {
        requestID = -1;
        string playerID = Singleton<GameManager>.Instance.PlayerId;
        if (playerID == string.Empty) {
            Debug.LogError (name + ".OnPlayerLoaded() No player id!");
            return;
        }
        var req = new LoadSavedDataRequest ("/leaders/" + playerID, OnPlayerLeaderLoaded);
        NetworkManager.Instance.SecureRequest(req);
    }
    
    //Save current leader XP before raid to allow xp fix for leaderhurting.
    public void RaidStart_LeaderXPSave(){
	    // Read through the properties, so both values are 0 when no leader is selected.
	    previousXP = Leader_XP;
	    previousLevel = Leader_XPLevel;
    }

    /// <summary>
    /// Set to true only after a non-empty XP dataset has been parsed.
    /// </summary>
    public bool LeaderXPLevelsLoaded { get; private set; }
    /// <summary>
    /// Clears the flag first, then reads the dataset at once if it is already loaded; otherwise it
    /// subscribes and requests it.
    /// </summary>
    public void LoadLeaderXPLevels ()
    {
        LeaderXPLevelsLoaded = false;
        if (LoadConfigDataRequest.dataLoaded) {
            OnLeaderXPLevelsLoaded ();
        } else {
            LoadConfigDataRequest.OnDataLoaded += OnLeaderXPLevelsLoaded;
            NetworkManager.Instance.Request (new LoadConfigDataRequest ());
        }
    }

    /// <summary>
    /// Unsubscribes before the fetch so a later OnDataLoaded raise does not parse again.
    /// </summary>
    private void OnLeaderXPLevelsLoaded ()
    {
        LoadConfigDataRequest.OnDataLoaded -= OnLeaderXPLevelsLoaded;
        LoadConfigDataRequest.GetDatasetValue ("leaderxplevels", OnLeaderXPLevelsReceived);
    }

    private void OnLeaderXPLevelsReceived (string data)
    {
        // no response received
        if (string.IsNullOrEmpty (data)) {
            return;
        }
        
        LoadLeaderXPLevelsFromJSON (new JALROTIA_JSONObject (data));
        LeaderXPLevelsLoaded = true;
    }

    /// <summary>
    /// An item is stored only when it has all three fields. A later item with the same xplevel
    /// overwrites an earlier one.
    /// </summary>
    private void LoadLeaderXPLevelsFromJSON (JALROTIA_JSONObject j)
    {
        if (j == null) {
            Debug.LogError (".LoadLeaderXPLevelsFromJSON() got nothing");
            return;
        }

        JALROTIA_JSONObject items = j.GetField ("leaderxplevels");

        // No data for some reason.
        if (items == null || items.list == null) {
            return;
        }

        for (int i = 0; i < items.list.Count; i++) {
            JALROTIA_JSONObject json = items.list[i];
            if (!json) {
                continue;
            }

            LeaderXPLevelData data = new LeaderXPLevelData ();

            if (!json.GetField (ref data.xplevel, "xplevel")) {
                Debug.LogWarning ("Leader xplevel invalid. Skipping this");
                continue;
            }
            
            if (!json.GetField (ref data.requiredxp, "requiredxp")) {
                Debug.LogWarning ("Leader requiredxp invalid");
                continue;
            }

            if (!json.GetField (ref data.rewardskillpoints, "rewardskillpoints")) {
                Debug.LogWarning ("Leader rewardskillpoints invalid");
                continue;
            }

            leaderXPLevels[data.xplevel] = data;
        }
    }

    /// <summary>
    /// Levels up once for each consecutive next level whose required xp is at or below the current
    /// XP. For example, at level 2 with 350 xp, where level 3 needs 300 and level 4 needs 600, it
    /// levels to 3 and stops.
    /// </summary>
    public void CheckLeaderXPLevel ()
    {
        int oldLevel = Leader_XPLevel;
        int i = oldLevel + 1;
        for(;;)
        {
            if (!leaderXPLevels.ContainsKey(i)) {
                break;
            }

            if (leaderXPLevels[i].requiredxp > Leader_XP) {
                break;
            }

            LeaderLevelUp(i);
            i++;
        }
    }

    /// <summary>
    /// Indices below 1 become 1, and a level missing from the table is logged and ignored. xpnext
    /// is first set to this level's requirement; the Leader_XPLevel setter then replaces it with
    /// the next level's requirement when that level exists. Skillpoints are recomputed from
    /// scratch, which needs every level from 1 to i in the table, and the setter raises
    /// onLeaderSkillpointValueChanged.
    /// </summary>
    public void LeaderLevelUp (int i)
    {
        if (i < 1) {
            i = 1;
        }

        if (!leaderXPLevels.ContainsKey(i)) {
            Debug.LogError ("(Leader) Can't level up to " + i);
            return;
        }

        Leader_XPNext = leaderXPLevels[i].requiredxp;
        Leader_XPLevel = i;
        Leader_Skillpoints = STARTING_SKILL_POINTS;
        
        for (int j = 0; j < i; ++j )
        {
            Leader_Skillpoints += leaderXPLevels[j+1].rewardskillpoints;
        }
    }
    
    /// <summary>
    /// Does the same as LeaderLevelUp for any leader, without raising events or refreshing the HUD.
    /// Below 25 it reads level i+1; at 25 or above xpnext is this level's own requirement.
    /// </summary>
    public void SetLeaderData(int i, UnitTypes leader)
    {
        if (i < 1) {
            i = 1;
        }

        if (!leaderXPLevels.ContainsKey(i)) {
            Debug.LogError ("(Leader) Can't level up to " + i);
            return;
        }
        
        if(i<25) {
           playerLeaders[leader].xpnext = leaderXPLevels[i+1].requiredxp;
        } else {
            playerLeaders[leader].xpnext = leaderXPLevels[i].requiredxp;
        }
	   playerLeaders[leader].xplevel = i;
	   playerLeaders[leader].skillpoints = STARTING_SKILL_POINTS;
	   
	   for (int j = 0; j < i; ++j )
	   {
		   playerLeaders[leader].skillpoints += leaderXPLevels[j+1].rewardskillpoints;
	   }
    }

    /// Clamps the leader respawn time to the value received from the server.
    public void LoadLeaderRespawnData ()
    {
        // Clamps only downward; a value below the server value is kept.
        if (leaderRespawnTime > leaderRespawnTimeFromServer)
        {
            leaderRespawnTime = leaderRespawnTimeFromServer;
        }
    }

    /// <summary>
    /// Setting the leader, even to the same value, queues a save, raises onLeaderChanged and posts
    /// a "leaderselected" event to "/events/&lt;playerId&gt;".
    /// </summary>
    public UnitTypes Leader{
    	get {
    		return selectedLeader;
    	}
    	set {
    		selectedLeader = value;
    		SaveLeaderData();
    		if(onLeaderChanged!=null) onLeaderChanged();
    		
		    JALROTIA_JSONObject jsonMain = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
	        jsonMain.AddField("eventtype","leaderselected");
	        jsonMain.AddField("leader",value.ToString());
    		
    		NetworkManager.Instance.SecureRequest(new UrlRequest("/events/" + DeltaDNA.Singleton<GameManager>.Instance.PlayerId, new Hashtable(){{"data", jsonMain.Print(false)}}));
    	}
    }
    
    /// <summary>
    /// Setting XP logs a warning, levels the leader up through CheckLeaderXPLevel, which never
    /// lowers the level, and then saves. The setter needs a selected leader.
    /// </summary>
    public int Leader_XP {
    	get {
    		if(selectedLeader!=UnitTypes.NONE) {
	    		return playerLeaders[selectedLeader].xp;
    		}
    			
    		
    		return 0;
    	}
    	set {
    		Debug.LogWarning("Leader " + selectedLeader +"  XP set to "+value);

    		playerLeaders[selectedLeader].xp = value;
            CheckLeaderXPLevel();
	    	SaveLeaderData();
    	}
    }
    
    public int Leader_XPLevel {
    	get {
    		if(selectedLeader!=UnitTypes.NONE) {
	    		return playerLeaders[selectedLeader].xplevel;
    		}
    			
    		
    		return 0;
    	}
    	// Values above LEADER_MAX_LEVEL are not stored, but xpnext is still updated when level
    	// value+1 exists in the table.
    	set {
    		if(value <= LEADER_MAX_LEVEL) {
    			playerLeaders[selectedLeader].xplevel = value;
		    	HUDPanel.instance.forceRefresh = true;
    		}
            if (leaderXPLevels.ContainsKey(value + 1))
            {
                Leader_XPNext = leaderXPLevels[value+1].requiredxp;
            }
    	}
    }
    
    public int Leader_XPNext{
    	get { 
    		if(selectedLeader!=UnitTypes.NONE){
    		 return playerLeaders[selectedLeader].xpnext;
    		}
    		
    		
    		return 0;
    	
    	
		}
		// Only stores the value; LeaderLevelUp and the Leader_XPLevel setter keep it in step with
		// the XP table.
		set {
			playerLeaders[selectedLeader].xpnext = value;
		}
    }
    
    /// <summary>
    /// Sets the leader skillpoints.
    /// </summary>
    public int Leader_Skillpoints {
    	get {
    		if(selectedLeader!=UnitTypes.NONE) {
	    		return playerLeaders[selectedLeader].skillpoints;
    		}
    			
    		return 0;
    	}
    	// Raises onLeaderSkillpointValueChanged on every assignment, even when the value is
    	// unchanged.
    	set {
    		playerLeaders[selectedLeader].skillpoints = value;
		    if(onLeaderSkillpointValueChanged!=null) onLeaderSkillpointValueChanged();
    	}
    }

    /// <summary>
    /// Sets the number of skillpoints used for leader's damage.
    /// </summary>
    public int Leader_Points_Damage {
    	get {
	    	if(selectedLeader!=UnitTypes.NONE) {
	    		return playerLeaders[selectedLeader].points_damage;
	    	}
    		return 0;
    	}
    	// None of the point setters save; callers must call SaveLeaderData themselves.
    	set {
    		playerLeaders[selectedLeader].points_damage = value;
    	}
    }

    /// <summary>
    /// Sets the number of skillpoints used for leader's hitpoints.
    /// </summary>
    public int Leader_Points_Hitpoints {
    	get {
    		if(selectedLeader!=UnitTypes.NONE) {
	    		return playerLeaders[selectedLeader].points_hitpoints;
    		}
    		return 0;
    	}
    	set {
    		playerLeaders[selectedLeader].points_hitpoints = value;
    	}
    }
    
    /// <summary>
    /// Sets the number of skillpoints used for leader's movementspeed.
    /// </summary>
    public int Leader_Points_Movement {
    	get {
	    	if(selectedLeader!=UnitTypes.NONE) {
	    		return playerLeaders[selectedLeader].points_movement;
	    	}
    		return 0;
    	}
    	set {
    		playerLeaders[selectedLeader].points_movement = value;
    	}
    }
    
    /// <summary>
    /// Gets the leader damage.
    /// </summary>
    public int Leader_Damage{
    	// Derived by LeaderTypeData from its base stats and spent points; 0 when no leader is
    	// selected.
    	get {
		    if(selectedLeader!=UnitTypes.NONE) {
	    		return playerLeaders[selectedLeader].GetDamage ();
		    }
    		return 0;
    	}
    }

    /// <summary>
    /// Gets the leader hitpoints.
    /// </summary>
    public int Leader_Hitpoints{
    	get {
    		if(selectedLeader!=UnitTypes.NONE) {
	    		return playerLeaders[selectedLeader].GetHP();
    		}
    		return 0;
    	}
    }
    
    /// <summary>
    /// Gets the leader speed.
    /// </summary>
    public float Leader_Speed{
    	get {
	    	if(selectedLeader!=UnitTypes.NONE) {
	    		return playerLeaders[selectedLeader].GetSpeed ();
	    	}
    		return 0;
    	}
    }
    
    
	/// <summary>
	/// Sets the number of skillpoints used for leader's first talent.
	/// </summary>
    public int Leader_Points_Active1 {
    	get {
	    	if(selectedLeader!=UnitTypes.NONE) {
	    		return playerLeaders[selectedLeader].points_skills[0];
	    	}
    		return 0;
    	}
    	set {
      		playerLeaders[selectedLeader].points_skills[0] = value;
    	}
    }

	/// <summary>
	/// Sets the number of skillpoints used for leader's second talent.
	/// </summary>
    public int Leader_Points_Active2 {
    	get {
    		if(selectedLeader!=UnitTypes.NONE) {
	    		return playerLeaders[selectedLeader].points_skills[1];
    		}
    		return 0;
    	}
    	set {
    		playerLeaders[selectedLeader].points_skills[1] = value;
    	}
    }

	/// <summary>
	/// Sets the number of skillpoints used for leader's first passive talent.
	/// </summary>
    public int Leader_Points_Passive1 {
    	get {
    		if(selectedLeader!=UnitTypes.NONE) {
	    		return playerLeaders[selectedLeader].points_skills[2];
    		}
    		return 0;
    	}
    	set {
    		playerLeaders[selectedLeader].points_skills[2] = value;
    	}
    }

	/// <summary>
	/// Sets the number of skillpoints used for leader's second passive talent.
	/// </summary>
    public int Leader_Points_Passive2 {
    	get {
    		if(selectedLeader!=UnitTypes.NONE) {
	    		return playerLeaders[selectedLeader].points_skills[3];
    		}
    		return 0;
    	}
    	set {
    		playerLeaders[selectedLeader].points_skills[3] = value;
    	}
    }
    
    /// <summary>
    /// Sets the number of times the leader has been reset.
    /// </summary>
    public int LeaderResets
    {
        get
        {
    		if(selectedLeader!=UnitTypes.NONE) {
		        return playerLeaders[selectedLeader].resets;
    		}
    		return 0;
    	}
    	set {
	        playerLeaders[selectedLeader].resets = value;
        }
    }

	/// <summary>
	/// Gets or sets the leader respawn time.
	/// </summary>
    public DateTime Leader_RespawnTime
    {
        // With no leader selected it returns DateTime.MaxValue, so a comparison with now treats
        // the leader as never respawned.
        get
        {
    		if(selectedLeader!=UnitTypes.NONE) {
		        return playerLeaders[selectedLeader].respawnTime;
    		}
    		return DateTime.MaxValue;
        }
        set
        {
    	    // Stored without saving; SetLeaderRespawnTime and RespawnLeader both save.
    	    playerLeaders[selectedLeader].respawnTime = value;
        }
    }
    
    
    public TalentTypes Passive_Talent
    {
        get
        {
            // When both passive slots have points, slot 2 wins because it is checked last. For
            // example, points 3 and 1 give Passive_Talent_2. With no points in either slot, or no
            // leader, the result is NONE.
            TalentTypes talent = TalentTypes.NONE;
            if (Leader != UnitTypes.NONE)
            {
                if (Instance.Leader_Points_Passive1 > 0)
                {
                    talent = Instance.Passive_Talent_1;
                }

                if (Instance.Leader_Points_Passive2 > 0)
                {
                    talent = Instance.Passive_Talent_2;
                }
            }

            return talent;
        }
    }
    
    public TalentTypes Active_Talent_1 {
    	get {
    		// The talent slots use the parse order: 0 and 1 are actives, 2 and 3 are passives.
    		if(selectedLeader!=UnitTypes.NONE)
    			return playerLeaders[selectedLeader].leaderData.skills[0].talentType;
    		else
    			return TalentTypes.NONE;
    	}
    }
    
    public TalentTypes Active_Talent_2 {
    	get {
    		if(selectedLeader!=UnitTypes.NONE)
    			return playerLeaders[selectedLeader].leaderData.skills[1].talentType;
    		else
    			return TalentTypes.NONE;
    	}
    }
    
    public TalentTypes Passive_Talent_1 {
    	get {
    		if(selectedLeader!=UnitTypes.NONE)
    			return playerLeaders[selectedLeader].leaderData.skills[2].talentType;
    		else
    			return TalentTypes.NONE;
    	}
    }
    
    public TalentTypes Passive_Talent_2 {
    	get {
    		if(selectedLeader!=UnitTypes.NONE)
    			return playerLeaders[selectedLeader].leaderData.skills[3].talentType;
    		else
    			return TalentTypes.NONE;
    	}
    }
    
    //get the talent value from skill types (skill points) not level value.
    public int GetLeaderTalentLevel(TalentTypes talent, LeaderTalents lounge = null)  
    {
        // With a lounge, it reads original plus additional values: index 0 to 2 for health, damage
        // and speed, and 3 to 6 for each leader's four talents in slot order. Without one, health,
        // damage and speed come from the selected leader, while each talent reads its own leader's
        // slot whatever the selection. Any other talent gives 0.
        int amount = 0;
        if (lounge != null)
        {
            switch (talent)
            {
                case TalentTypes.HEALTH:amount = lounge.originalValues[0]+lounge.additionalValues[0];break;
                case TalentTypes.DAMAGE:amount = lounge.originalValues[1] + lounge.additionalValues[1]; break;
                case TalentTypes.SPEED:amount = lounge.originalValues[2] + lounge.additionalValues[2]; break;
                case TalentTypes.BUCKSHOT: amount = lounge.originalValues[3] + lounge.additionalValues[3]; break;
                case TalentTypes.TRUE_SHOT: amount = lounge.originalValues[4] + lounge.additionalValues[4]; break;
                case TalentTypes.QUICKEN: amount = lounge.originalValues[5] + lounge.additionalValues[5]; break;
                case TalentTypes.SNIPER:amount = lounge.originalValues[6] + lounge.additionalValues[6]; break;
                case TalentTypes.SMASH: amount = lounge.originalValues[3] + lounge.additionalValues[3]; break;
                case TalentTypes.STUN: amount = lounge.originalValues[4] + lounge.additionalValues[4]; break;
                case TalentTypes.WEAPON_TRAINING: amount = lounge.originalValues[5] + lounge.additionalValues[5]; break;
                case TalentTypes.ARMORED: amount = lounge.originalValues[6] + lounge.additionalValues[6]; break;
                case TalentTypes.GROGSHOT: amount = lounge.originalValues[3] + lounge.additionalValues[3]; break;
                case TalentTypes.SHIELD_OTHERS: amount = lounge.originalValues[4] + lounge.additionalValues[4]; break;
                case TalentTypes.AND_GROG_FOR_ALL: amount = lounge.originalValues[5] + lounge.additionalValues[5]; break;
                case TalentTypes.TACTICIAN: amount = lounge.originalValues[6] + lounge.additionalValues[6]; break;
                case TalentTypes.ZOMBIE_POWDER: amount = lounge.originalValues[3] + lounge.additionalValues[3]; break;
                case TalentTypes.CURSED_SOIL: amount = lounge.originalValues[4] + lounge.additionalValues[4]; break;
                case TalentTypes.FEAST_OF_SOULS: amount = lounge.originalValues[5] + lounge.additionalValues[5]; break;
                case TalentTypes.FEAST_OF_VITALITY: amount = lounge.originalValues[6] + lounge.additionalValues[6]; break;
                case TalentTypes.FRUIT_BASKET: amount = lounge.originalValues[3] + lounge.additionalValues[3]; break;
                case TalentTypes.IRONBEARD: amount = lounge.originalValues[4] + lounge.additionalValues[4]; break;
                case TalentTypes.GUNPOWDER: amount = lounge.originalValues[5] + lounge.additionalValues[5]; break;
                case TalentTypes.BOMBSUIT: amount = lounge.originalValues[6] + lounge.additionalValues[6]; break;
            }
        }
        else
        {
            switch (talent)
            {
                case TalentTypes.HEALTH: amount = Instance.GetHealthPoints(Instance.Leader); break;
                case TalentTypes.DAMAGE: amount = Instance.GetDamagePoints(Instance.Leader); break;
                case TalentTypes.SPEED: amount = Instance.GetSpeedPoints(Instance.Leader); break;
                case TalentTypes.BUCKSHOT: amount = Instance.GetSkillsPoints(UnitTypes.LEADER_WALKER_LE_PLANC, 0); break;
                case TalentTypes.TRUE_SHOT: amount = Instance.GetSkillsPoints(UnitTypes.LEADER_WALKER_LE_PLANC, 1); break;
                case TalentTypes.QUICKEN: amount = Instance.GetSkillsPoints(UnitTypes.LEADER_WALKER_LE_PLANC, 2); break;
                case TalentTypes.SNIPER: amount = Instance.GetSkillsPoints(UnitTypes.LEADER_WALKER_LE_PLANC, 3); break;
                case TalentTypes.SMASH: amount = Instance.GetSkillsPoints(UnitTypes.LEADER_CAPTAIN_JACK_BARREL, 0); break;
                case TalentTypes.STUN: amount = Instance.GetSkillsPoints(UnitTypes.LEADER_CAPTAIN_JACK_BARREL, 1); break;
                case TalentTypes.WEAPON_TRAINING: amount = Instance.GetSkillsPoints(UnitTypes.LEADER_CAPTAIN_JACK_BARREL, 2); break;
                case TalentTypes.ARMORED: amount = Instance.GetSkillsPoints(UnitTypes.LEADER_CAPTAIN_JACK_BARREL, 3); break;
                case TalentTypes.GROGSHOT: amount = Instance.GetSkillsPoints(UnitTypes.LEADER_BREWMASTER_BOB, 0); break;
                case TalentTypes.SHIELD_OTHERS: amount = Instance.GetSkillsPoints(UnitTypes.LEADER_BREWMASTER_BOB, 1); break;
                case TalentTypes.AND_GROG_FOR_ALL: amount = Instance.GetSkillsPoints(UnitTypes.LEADER_BREWMASTER_BOB, 2); break;
                case TalentTypes.TACTICIAN: amount = Instance.GetSkillsPoints(UnitTypes.LEADER_BREWMASTER_BOB, 3); break;
                case TalentTypes.ZOMBIE_POWDER: amount = Instance.GetSkillsPoints(UnitTypes.LEADER_MADAME_JUJU, 0); break;
                case TalentTypes.CURSED_SOIL: amount = Instance.GetSkillsPoints(UnitTypes.LEADER_MADAME_JUJU, 1); break;
                case TalentTypes.FEAST_OF_SOULS: amount = Instance.GetSkillsPoints(UnitTypes.LEADER_MADAME_JUJU, 2); break;
                case TalentTypes.FEAST_OF_VITALITY: amount = Instance.GetSkillsPoints(UnitTypes.LEADER_MADAME_JUJU, 3); break;
                case TalentTypes.FRUIT_BASKET: amount = Instance.GetSkillsPoints(UnitTypes.LEADER_MAXWELL, 0); break;
                case TalentTypes.IRONBEARD: amount = Instance.GetSkillsPoints(UnitTypes.LEADER_MAXWELL, 1); break;
                case TalentTypes.GUNPOWDER: amount = Instance.GetSkillsPoints(UnitTypes.LEADER_MAXWELL, 2); break;
                case TalentTypes.BOMBSUIT: amount = Instance.GetSkillsPoints(UnitTypes.LEADER_MAXWELL, 3); break;
            }
        }
        return amount;
    }
    
    /// <summary>
    /// Gets the leader reset price.
    /// </summary>
    public int GetLeaderResetPrice
    {
        get
        {
            // Only the base price is returned; the max and increase values are stored but not used
            // here.
            return resetData.resetPriceBase;
        }
    }
    
    /// <summary>
    /// Gets the leader destroyed penalty.
    /// </summary>
    public int GetLeaderRespawnPenalty ()
    {
        // Clamps the stored penalty to the server value before returning it, in seconds.
        if (leaderRespawnTime > leaderRespawnTimeFromServer) {
            leaderRespawnTime = leaderRespawnTimeFromServer;
        }
        
        return leaderRespawnTime;
    }
    
    
    /// <summary>
    /// Gets the leader skillpoint sum used.
    /// </summary>    
    public int GetLeaderUsedSkillpoints ()
    {
        if(selectedLeader!=UnitTypes.NONE) {
	        // Sum of the points given, as computed by LeaderTypeData; 0 with no selection.
	        return playerLeaders[selectedLeader].GivenSkillpointSum;
        }
        return 0;
    }
    
    /// <summary>
    /// Gets the leader single talent skillpoint sum used.
    /// </summary>
    public int GetLeaderUsedSkillpoints (LeaderTalents.LeaderTalentGroup skill)
    {
        // Does not check for a NONE selection; it indexes playerLeaders directly.
        switch (skill)
        {
            case LeaderTalents.LeaderTalentGroup.DAMAGE:
                return playerLeaders[selectedLeader].points_damage;
            case LeaderTalents.LeaderTalentGroup.HEALTH:
                return playerLeaders[selectedLeader].points_hitpoints;
            case LeaderTalents.LeaderTalentGroup.SPEED:
                return playerLeaders[selectedLeader].points_movement;
            case LeaderTalents.LeaderTalentGroup.ACTIVE1:
                return playerLeaders[selectedLeader].points_skills[0];
            case LeaderTalents.LeaderTalentGroup.ACTIVE2:
                return playerLeaders[selectedLeader].points_skills[1];
            case LeaderTalents.LeaderTalentGroup.PASSIVE1:
                return playerLeaders[selectedLeader].points_skills[2];
            case LeaderTalents.LeaderTalentGroup.PASSIVE2:
                return playerLeaders[selectedLeader].points_skills[3];
            default:
                return 0;
        }
    }

    /// <summary>
    /// A leader is alive once its respawn time is at or before now. The type must be a key in
    /// playerLeaders.
    /// </summary>
    public bool isLeaderAlive (UnitTypes leaderType)
    {
        if (leaderType == UnitTypes.NONE) {
            return false;
        }

        return playerLeaders[leaderType].respawnTime <= NetworkManager.Now;
    }
    
    /// <summary>
    /// Only the five leader types read the dictionary; any other unit reports LOCKED.
    /// </summary>
    public BuyStates GetLeaderState(UnitTypes leaderType)
    {
        int index = LeaderTypeToIndex(leaderType);
        if (index >= 0)
        {
            return playerLeaders[leaderType].BuyState;
        }
        return BuyStates.LOCKED;
    }
    
    /// <summary>
    /// Counts BOUGHT and UNLOCKED entries, so the COMINGSOON placeholder never counts.
    /// </summary>
    public int GetNumberOfUnlockedLeaders()
    {
        if (playerLeaders == null)
        {
            return 0;
        }
        int amount = 0;
        foreach (KeyValuePair<UnitTypes, LeaderTypeData> data in playerLeaders)
        {
            if (data.Value.BuyState == BuyStates.BOUGHT || data.Value.BuyState == BuyStates.UNLOCKED)
            {
                amount++;
            }
        }
        
        return amount;
    }
    
    /// <summary>
    /// Ignores non-leader types and does not save the change.
    /// </summary>
    public void SetLeaderState(UnitTypes leaderType, BuyStates state)
    {
        int index = LeaderTypeToIndex(leaderType);
        if (index >= 0)
        {
            playerLeaders[leaderType].BuyState = state;
        }
    }
    
    public bool UnitIsLeader(UnitTypes unit)
    {
        int index = LeaderTypeToIndex(unit);
        if (index >= 0)
        {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Throws for a missing key; GetData is the variant that returns null instead.
    /// </summary>
    public LeaderTypeData GetLeaderByUnit(UnitTypes unit)
    {
        return playerLeaders[unit];
    }
    
    /// <summary>
    /// Returns a multiplier, 1.0 meaning no buff. The unit only chooses which talent to look for:
    /// both the passive check and the value come from the selected leader.
    /// </summary>
    public float GetLeaderDamageBuffPercents(UnitTypes unit)
    {
        switch (unit)
        {
            case UnitTypes.LEADER_CAPTAIN_JACK_BARREL:
                if (Passive_Talent == TalentTypes.WEAPON_TRAINING)
                {
                    return playerLeaders[selectedLeader].GetSkillStat(TalentTypes.WEAPON_TRAINING, SkillModifierType.BASEDAMAGE_PERCENT);
                }
                return 1.0f;
            case UnitTypes.LEADER_WALKER_LE_PLANC:
                if (Passive_Talent == TalentTypes.SNIPER)
                {
                    return playerLeaders[selectedLeader].GetSkillStat(TalentTypes.SNIPER, SkillModifierType.BASEDAMAGE_PERCENT);
                }
                return 1.0f;
            case UnitTypes.LEADER_MAXWELL:
                if (Passive_Talent == TalentTypes.GUNPOWDER)
                {
                    return playerLeaders[selectedLeader].GetSkillStat(TalentTypes.GUNPOWDER, SkillModifierType.BASEDAMAGE_PERCENT);
                }
                return 1.0f;
            default:
                return 1.0f;
        }
    }
    
    public float GetLeaderSpeedBuffPercents(UnitTypes unit)
    {
        return 1.0f;
    }
    
    /// <summary>
    /// Get current or preview leader talent for upgrade menu.
    /// </summary>
    public float GetDamageBuffPreview(UnitTypes unit, int level)
    {
        // Jack Barrel and Walker always preview their own talent at the given level, while Maxwell
        // needs GUNPOWDER as the current passive. The dictionary indexer throws if that level has
        // no BASEDAMAGE_PERCENT.
        switch (unit)
        {
            case UnitTypes.LEADER_CAPTAIN_JACK_BARREL:
                return GetTalentByLevel(TalentTypes.WEAPON_TRAINING, unit, level)[SkillModifierType.BASEDAMAGE_PERCENT];
            case UnitTypes.LEADER_WALKER_LE_PLANC:
                return GetTalentByLevel(TalentTypes.SNIPER, unit, level)[SkillModifierType.BASEDAMAGE_PERCENT];
            case UnitTypes.LEADER_MAXWELL:
                if (Passive_Talent == TalentTypes.GUNPOWDER)
                {
                    return GetTalentByLevel(TalentTypes.GUNPOWDER, unit, level)[SkillModifierType.BASEDAMAGE_PERCENT];
                }
                return 1.0f;
            default:
                return 1.0f;
        } 
    }
    
    public float GetLeaderArmorBuffPercents(UnitTypes unit)
    {
        switch (unit)
        {
            // Checks the selected leader's passive talent but reads the value from the given
            // unit's entry.
            case UnitTypes.LEADER_CAPTAIN_JACK_BARREL:
                if (Passive_Talent == TalentTypes.ARMORED)
                {
                    return playerLeaders[unit].GetSkillStat(TalentTypes.ARMORED,SkillModifierType.RECEIVED_DAMAGE_PERCENT);
                }
                return 1.0f;

            default:
                return 1.0f;
        }
    }
    
    //only the bombsuit talent gives a hitpoint boost
    public float GetLeaderHitpointsBuffPercents(UnitTypes unit)
    {
        switch (unit)
        {
            case UnitTypes.LEADER_MAXWELL:
                if (Passive_Talent == TalentTypes.BOMBSUIT)
                {
                    // Returned as a multiplier on hitpoints; 1.0 means no change.
                    return playerLeaders[unit].GetSkillStat(TalentTypes.BOMBSUIT, SkillModifierType.HITPOINTS_PERCENT);
                }
                return 1.0f;
            default:
                return 1.0f;
        }
    }
  
    /// <summary>
    /// Get talent values.
    /// </summary>
    public Dictionary<SkillModifierType,float> GetTalent(TalentTypes talent, UnitTypes unit){
        // Throws if the unit has no entry in playerLeaders.
        return playerLeaders[unit].GetTalent(talent);
    }

    public int GetDamagePoints(UnitTypes unit){
        // Unknown units give 0 here; GetSkillsPoints also needs an index from 0 to 3.
        if(!playerLeaders.ContainsKey(unit)) return 0;
        return playerLeaders[unit].points_damage;
    }
    
    public int GetHealthPoints(UnitTypes unit){
        if(!playerLeaders.ContainsKey(unit)) return 0;
        return playerLeaders[unit].points_hitpoints;
    }
    
    public int GetSpeedPoints(UnitTypes unit){
        if(!playerLeaders.ContainsKey(unit)) return 0;
        return playerLeaders[unit].points_movement;
    }
    
    public int GetSkillsPoints(UnitTypes unit, int index){
        if(!playerLeaders.ContainsKey(unit)) return 0;
        return playerLeaders[unit].points_skills[index];
    }    
    
    /// <summary>
    /// Sets respawn time for current leader
    /// </summary>
    public void SetLeaderRespawnTime()
    {
        // Sets the respawn time to now plus the penalty and saves. For example, a 600-second
        // penalty makes the leader respawn ten minutes from now. Nothing happens with no
        // selection.
        if(selectedLeader!=UnitTypes.NONE) {
           playerLeaders[selectedLeader].respawnTime= NetworkManager.Now.AddSeconds(GetLeaderRespawnPenalty());
           SaveLeaderData();
        }
    }
    
    public double LeaderTimeToRespawnInMinutes ()
    {
        if(selectedLeader!=UnitTypes.NONE) {
	        // Negative once the respawn time has passed.
	        return (playerLeaders[selectedLeader].respawnTime - NetworkManager.Now).TotalMinutes;
        }
    	return 0;
    }
	
	/// <summary>
	/// Respawns the current leader.
	/// </summary>
    public void RespawnLeader (int pricePaid)
    {
        RespawnLeader(selectedLeader, pricePaid);
    }
    
    /// <summary>
    /// Respawns the given leader.
    /// </summary>
    public void RespawnLeader (UnitTypes type, int pricePaid)
    {
        // Setting the respawn time to now makes isLeaderAlive true right away; the change is
        // saved.
        if(type==UnitTypes.NONE) {
            return;
        }
        
        playerLeaders[type].respawnTime= NetworkManager.Now;
        SaveLeaderData();
    }
    
    /// <summary>
    /// Makes target squad member into a leader.
    /// </summary>
    public void SwitchLeader(SquadMemberAI newLeader)
    {
        // Stops without any change if the new leader, the current leader or its squad is null.
        if(newLeader == null)
        {
            return;
        }

        // Get the current squad leader.
        SquadMemberAI currentLeader = SquadManager.Instance.GetLeader();
        if(currentLeader == null)
        {
            return;
        }
        
        // Get squad the current leader belongs to.
        Squad currentLeaderSquad = currentLeader.GetSquad();
        if(currentLeaderSquad == null)
        {
            return;
        }

        // Move the new leader to the current leaders position.
        // Reroute the new leader out of his squad and under the leader's squad.
        newLeader.cachedTransform.position = currentLeader.cachedTransform.position;
        newLeader.cachedTransform.rotation = currentLeader.cachedTransform.rotation;
        currentLeaderSquad.AddMember(newLeader);
        // The old leader leaves the member list before the squad reassigns its highest member, so
        // it cannot be picked again.
        currentLeaderSquad.m_Members.Remove(currentLeader);

        // Remove the current leader and reassign the highest squad member.
        currentLeader.Remove();
        currentLeaderSquad.ReAssignHighestSquadMember();
        newLeader.StartAI();

        // Synchronize the new leader to be in his proper state.
        SquadMemberAI.States currentLeaderState = currentLeader.GetCurrentState();
        if (currentLeaderState == SquadMemberAI.States.SpecialAttack)
        {
            currentLeaderState = currentLeader.GetPreviousState();
        }
        if(currentLeaderState == SquadMemberAI.States.WaitForOrders)
        {
            newLeader.ChangeState(SquadMemberAI.States.WaitForOrders);
        }
        else if(currentLeaderState == SquadMemberAI.States.Retreat)
        {
            newLeader.ChangeState(SquadMemberAI.States.Retreat);
        }
        else if(currentLeaderState ==  SquadMemberAI.States.Idle)
        {
            newLeader.ChangeState(SquadMemberAI.States.Idle);
        }
        else
        {
            newLeader.ChangeState(SquadMemberAI.States.FindPath);
        }
        // Finally resync the squad leader count.
        SquadManager.Instance.OnUnitDestroyed(currentLeader);
    }
    
    /// <summary>
    /// Gets time until the current leader has respawned.
    /// </summary>
    public TimeSpan LeaderTimespanToRespawn ()
    {
        return LeaderTimespanToRespawn(selectedLeader);
    }

    public TimeSpan LeaderTimespanToRespawn (UnitTypes leader)
    {
        // Zero when no leader is given or the leader is already alive.
        TimeSpan ret = new TimeSpan (0);

        if (leader != UnitTypes.NONE && playerLeaders[leader].respawnTime > NetworkManager.Now) {
            ret = playerLeaders[leader].respawnTime - NetworkManager.Now;
        }

        return ret;
    }
    
    /// <summary>
    /// Get talent values of current leader by target talent category. 
    /// useful for easily getting multiple versions of the same value from leader.
    /// value is altered depending on primary/secondary active skill.
    /// </summary>
    /// <param name="leaderType"> Leader type on leader. </param>
    /// <param name="category"> Type of leader skill modifiers. </param>
    /// <param name="primary"> True for primary active talent, false for secondary active talent. </param>
    public float GetTalentModifier (UnitTypes leaderType, SkillModifierCategorys category, bool primary)
    {
        // Only the five leader types get a value; other types log an error and return -1. The
        // category chooses four modifier keys, defaulting to the BASEDAMAGE set.
        if (LeaderTypeToIndex(leaderType) >= 0)
        {
            //get values from enums based on the category enum
            SkillModifierType valueenum = SkillModifierType.BASEDAMAGE_VALUE;
            SkillModifierType reducevalueenum = SkillModifierType.BASEDAMAGE_REDUCE_VALUE;
            SkillModifierType percentvalueenum = SkillModifierType.BASEDAMAGE_PERCENT;
            SkillModifierType reducepercentvalueenum = SkillModifierType.BASEDAMAGE_REDUCE_PERCENT;
            
            switch (category)
            {
                case SkillModifierCategorys.AREA:
                    valueenum = SkillModifierType.SPECIAL_AREA_VALUE;
                    reducevalueenum = SkillModifierType.SPECIAL_AREA_REDUCE_VALUE;
                    percentvalueenum = SkillModifierType.SPECIAL_AREA_PERCENT;
                    reducepercentvalueenum = SkillModifierType.SPECIAL_AREA_REDUCE_PERCENT;
                    break;
                case SkillModifierCategorys.BASEDAMAGE:
                    valueenum = SkillModifierType.BASEDAMAGE_VALUE;
                    reducevalueenum = SkillModifierType.BASEDAMAGE_REDUCE_VALUE;
                    percentvalueenum = SkillModifierType.BASEDAMAGE_PERCENT;
                    reducepercentvalueenum = SkillModifierType.BASEDAMAGE_REDUCE_PERCENT;
                    break;
                case SkillModifierCategorys.COOLDOWN:
                    valueenum =  SkillModifierType.SPECIAL_COOLDOWN_VALUE;
                    reducevalueenum = SkillModifierType.SPECIAL_COOLDOWN_REDUCE_VALUE;
                    percentvalueenum = SkillModifierType.SPECIAL_COOLDOWN_PERCENT;
                    reducepercentvalueenum = SkillModifierType.SPECIAL_COOLDOWN_REDUCE_PERCENT;
                    break;
                case SkillModifierCategorys.DAMAGE:
                    valueenum = SkillModifierType.SPECIAL_DAMAGE_VALUE;
                    reducevalueenum = SkillModifierType.SPECIAL_DAMAGE_REDUCE_VALUE;
                    percentvalueenum = SkillModifierType.SPECIAL_DAMAGE_PERCENT;
                    reducepercentvalueenum = SkillModifierType.SPECIAL_DAMAGE_REDUCE_PERCENT;
                    break;
                case SkillModifierCategorys.DURATION:
                    valueenum = SkillModifierType.SPECIAL_DURATION_VALUE;
                    reducevalueenum = SkillModifierType.SPECIAL_DURATION_REDUCE_VALUE;
                    percentvalueenum = SkillModifierType.SPECIAL_DURATION_PERCENT;
                    reducepercentvalueenum = SkillModifierType.SPECIAL_DURATION_REDUCE_PERCENT;
                    break;
                case SkillModifierCategorys.RANGE:
                    valueenum = SkillModifierType.SPECIAL_RANGE_VALUE;
                    reducevalueenum = SkillModifierType.SPECIAL_RANGE_REDUCE_VALUE;
                    percentvalueenum = SkillModifierType.SPECIAL_RANGE_PERCENT;
                    reducepercentvalueenum = SkillModifierType.SPECIAL_RANGE_REDUCE_PERCENT;
                    break;
                case SkillModifierCategorys.RANGE_HEAL:
                    valueenum = SkillModifierType.RANGE_HEAL_VALUE;
                    reducevalueenum = SkillModifierType.RANGE_HEAL_REDUCE_VALUE;
                    percentvalueenum = SkillModifierType.RANGE_HEAL_PERCENT;
                    reducepercentvalueenum = SkillModifierType.RANGE_HEAL_REDUCE_PERCENT;
                    break;
                case SkillModifierCategorys.RECEIVED_DAMAGE:
                    valueenum = SkillModifierType.RECEIVED_DAMAGE_VALUE;
                    reducevalueenum = SkillModifierType.RECEIVED_DAMAGE_REDUCE_VALUE;
                    percentvalueenum = SkillModifierType.RECEIVED_DAMAGE_PERCENT;
                    reducepercentvalueenum = SkillModifierType.RECEIVED_DAMAGE_REDUCE_PERCENT;
                    break;
                case SkillModifierCategorys.SPEEDUP:
                    valueenum = SkillModifierType.SPEED_VALUE;
                    reducevalueenum = SkillModifierType.SPEED_REDUCE_VALUE;
                    percentvalueenum = SkillModifierType.SPEED_PERCENT;
                    reducepercentvalueenum = SkillModifierType.SPEED_REDUCE_PERCENT;
                    break;
                case SkillModifierCategorys.HITPOINTS:
                    valueenum = SkillModifierType.HITPOINTS_VALUE;
                    reducevalueenum = SkillModifierType.HITPOINTS_REDUCE_VALUE;
                    percentvalueenum = SkillModifierType.HITPOINTS_PERCENT;
                    reducepercentvalueenum = SkillModifierType.HITPOINTS_REDUCE_PERCENT;
                    break;
                case SkillModifierCategorys.AMOUNT:
                    valueenum = SkillModifierType.AMOUNT_VALUE;
                    reducevalueenum = SkillModifierType.AMOUNT_REDUCE_VALUE;
                    percentvalueenum = SkillModifierType.AMOUNT_PERCENT;
                    reducepercentvalueenum = SkillModifierType.AMOUNT_REDUCE_PERCENT;
                    break;
            }


            // The primary request uses slot 0 and the secondary uses slot 1, each only when that
            // slot has points; otherwise -1 is passed on. If GetTalentByIndex then yields NONE,
            // the method logs an error and returns -1.
            int activeIndex=-1;
            //switch primary or secondary skill
            if(primary && playerLeaders[leaderType].points_skills[0]>0) {
	            activeIndex = 0;
            } else if(!primary && playerLeaders[leaderType].points_skills[1]>0) {
	            activeIndex = 1;
            }
            
            
            TalentTypes activeTalent = playerLeaders[leaderType].GetTalentByIndex(activeIndex);
            if(activeTalent!=TalentTypes.NONE)
            {

                float value = 0;
                float reducevalue = 0;
                float percentvalue = 0;
                float reducepercent = 0;
                
                float a=0,b=0,c=0,d=0;
	            Dictionary<SkillModifierType, float> activeSkillData = Instance.GetTalent(activeTalent, leaderType);
	            
                if (activeSkillData != null)
                {
                    activeSkillData.TryGetValue(valueenum,out a);
                    activeSkillData.TryGetValue(reducevalueenum,out b);
                    activeSkillData.TryGetValue(percentvalueenum,out c);
                    activeSkillData.TryGetValue(reducepercentvalueenum,out d);
                }

                //Passive skill check above a point.
                int passiveindex = -1;
                // Passive slot 2 wins here when both passives have points, which is the opposite
                // priority of Passive_Talent.
                if(playerLeaders[leaderType].points_skills[2]>0) {
                    passiveindex = 2;
                } else if(playerLeaders[leaderType].points_skills[3]>0) {
                    passiveindex = 3;
                }
                
                
	            TalentTypes passiveTalent = playerLeaders[leaderType].GetTalentByIndex(passiveindex);
                if(passiveTalent != TalentTypes.NONE) {
                    Dictionary<SkillModifierType, float> passiveSkilData = Instance.GetTalent(passiveTalent, leaderType);
                    if(passiveSkilData != null)
                    {
                        passiveSkilData.TryGetValue(valueenum,out value);
                        passiveSkilData.TryGetValue(reducevalueenum,out reducevalue);
                        passiveSkilData.TryGetValue(percentvalueenum,out percentvalue);
                        passiveSkilData.TryGetValue(reducepercentvalueenum,out reducepercent);
                    }
                }

                //calculate the final value from the active and passive skill modifiers
                float finalvalue = 0; //should not be 0 by ending

                // Worked example: active flat 50, passive reduce 10, active percent 1.2 and
                // passive percent 1.5 give (50 - 10) × 1.8 = 72. Without flat values, the result
                // is just 1.8.
                float valueSum = a != 0 ? a : value;

                float reducevalueSum = reducevalue + b;

                float basepercent = 0;

                // Both percents set means they multiply. Only GROGSHOT with AND_GROG_FOR_ALL adds
                // them, so 0.3 and 0.2 give 0.5.
                if (percentvalue != 0 && c != 0)
                {
                    if (activeTalent == TalentTypes.GROGSHOT && passiveTalent == TalentTypes.AND_GROG_FOR_ALL)
                    {
                        //grogshot and grog for all add their percent values together
                        basepercent = percentvalue + c;
                    }
                    else
                    {
                        //multipy active and passive if both have the same type
                        basepercent = percentvalue * c;
                    }
                }
                else
                {
                    //if only one has the value of type, just get the one with the value
                    basepercent = percentvalue != 0 ? percentvalue : c;
                }

                float basereducepercent = 0;
                if (reducepercent!=0 && d!=0)
                {
                    basereducepercent = d * reducepercent;
                }
                else
                {
                    basereducepercent = d != 0 ? d : reducepercent;
                }

                // A zero flat result falls back to the percent and then to the reduce percent. A
                // non-zero one is multiplied by whichever of these is set.
                finalvalue = (valueSum - reducevalueSum);
                
                if (finalvalue==0)
                {
                    finalvalue = basepercent;
                }
                else
                {
                    if (basepercent!=0)
                    {
                        finalvalue = finalvalue*basepercent;
                    }
                }

                if (finalvalue==0)
                {
                    finalvalue = basereducepercent;
                }
                else
                {
                    if (basereducepercent!=0)
                    {
                        finalvalue = finalvalue*basereducepercent;
                    }
                }
                // A zero or negative result is logged and returned as -1, the same failure value
                // as an unsupported type.
                if (finalvalue <= 0)
                {
                    Debug.LogWarning("Retrieving " +category+ " talent modifiers failed "+finalvalue);
                    return -1;
                }
                return finalvalue;
            }
        }

        Debug.LogError ("Talent modifiers are not in use for type " + leaderType);
        return -1;
    }
    
    //for ability tooltip scripts
    public TalentTypes TalentByUnit (UnitTypes unit, int index)
    {
        // Returns NONE for NONE or unknown units instead of throwing.
        if (unit == UnitTypes.NONE || !playerLeaders.ContainsKey(unit))
		{
			return  TalentTypes.NONE;
		}

        return playerLeaders[unit].GetTalentByIndex(index);
    }

    public Dictionary<SkillModifierType, float> GetTalentByLevel (TalentTypes talent, UnitTypes unit, int level)
    {
        // The level is clamped to 0 to 7 before the lookup.
        if (level > 7) {
            level = 7;
        }
        if (level < 0) {
            level = 0;
        }
        return playerLeaders[unit].GetTalentByLevel(talent,level);
    }
    
    /// <summary>
    /// Counts how many of levels 1 to Count need no more than exp. With required xp 0, 100 and 300,
    /// exp 150 gives 2, and exp above 300 gives 3. If level 1 needs more than exp, the result is 0.
    /// It expects the keys 1 to Count to exist.
    /// </summary>
    public int GetLevelByExp (int exp)
    {
        int index = 1;
        int level = 0;
        while (index < leaderXPLevels.Count + 1)
        {
            level = leaderXPLevels[index].requiredxp;
            if (exp >= level)
            {
                index++;
                continue;
            }
            break;
        }
        return index - 1;
    }

    

    /// <summary>
    /// Accepts leaders and default units.
    /// </summary>
    public int GetLeaderUnlockPrice (UnitTypes unit)
    {
        // Missing entries give the defaults: price 0, state COMINGSOON, xp 0 and level 1.
        LeaderTypeData type = GetData(unit);
        return (type == null) ? 0 : type.GetUnlockPrice ();
    }
    
    /// <summary>
    /// Accepts leaders and default units.
    /// </summary>
    public BuyStates GetLeaderBuyState (UnitTypes unit)
    {
        LeaderTypeData type = GetData(unit);
        return (type == null) ? BuyStates.COMINGSOON : type.BuyState;
    }

    public int GetXP (UnitTypes unit)
    {
        LeaderTypeData type = GetData(unit);
        return (type == null) ? 0 : type.xp;
    }
    
    public int GetLevel (UnitTypes unit)
    {
        LeaderTypeData type = GetData(unit);
        return (type == null) ? 1 : type.xplevel;
    }

    public LeaderTypeData GetData (UnitTypes unit)
    {
        if (unit == UnitTypes.NONE) {
            return null;
        }

        LeaderTypeData ret = null;
        playerLeaders.TryGetValue (unit, out ret);

        return ret;
    }

    /// <summary>
    /// Fraction of the way through the current level. For example, level 2 needs 100 and level 3
    /// needs 300, so xp 150 gives 50 / 200 = 0.25. NONE, missing data, the max level and gaps in
    /// the table all give 1.
    /// </summary>
    public float GetCurrentXPProgress (UnitTypes unit)
    {
        if (unit == UnitTypes.NONE) {
            return 1f;
        }

        LeaderTypeData data = GetData(unit);
        if (data == null) {
            return 1f;
        }
        
        if (data.xplevel == LEADER_MAX_LEVEL) {
            return 1f;
        }

        int level = GetLevel(unit);
        LeaderXPLevelData previousData, nextData;
        if (leaderXPLevels.TryGetValue(level, out previousData) && leaderXPLevels.TryGetValue(level + 1, out nextData)) {
            // Both required XP levels exist.
            return (float)(data.xp - previousData.requiredxp) / (float)(nextData.requiredxp - previousData.requiredxp);
        }

        return 1f;
    }

    /// <summary>
    /// Gives the next level's requirement, or the current level's at the top. The current level
    /// must be in the table.
    /// </summary>
    public int GetXPNext (UnitTypes unit)
    {
        if (unit == UnitTypes.NONE || !playerLeaders.ContainsKey(unit)) {
            return 0;
        }
        if (leaderXPLevels.ContainsKey(GetLevel(unit) + 1))
        {
            return leaderXPLevels[GetLevel(unit) + 1].requiredxp;
        }
        return leaderXPLevels[GetLevel(unit)].requiredxp;
    }

    /// <summary>
    /// A leader is at max level when the table has no next level.
    /// </summary>
    public bool GetLeaderIsMaxLevel (UnitTypes unit)
    {
        if (unit == UnitTypes.NONE || !playerLeaders.ContainsKey(unit)) {
            return false;
        }

        return !leaderXPLevels.ContainsKey(GetLevel(unit) + 1);
    }
    
    /// <summary>
    /// The level is clamped to at most 9. Relative mode gives the step from the previous level,
    /// with the level at least 1; for example, 30 at level 2 and 20 at level 1 give 10. Absolute
    /// mode clamps the level to at least 0.
    /// </summary>
    public int GetDamageUpgrade (UnitTypes unit, int level, bool relative = false)
    {
        if (unit == UnitTypes.NONE || !playerLeaders.ContainsKey(unit)) {
            return 0;
        }
        if (level > 9) {
            level = 9;
        }
        if (relative) {
            if(level<1)
                level = 1;
            return playerLeaders[unit].leaderData.damageUpgrades[level] - playerLeaders[unit].leaderData.damageUpgrades[level-1];
        } else {
            if(level<0)
                level = 0;
                
            return playerLeaders[unit].leaderData.damageUpgrades[level];
        }
    }
    
    public int GetHitpointsUpgrade (UnitTypes unit, int level, bool relative = false)
    {
        if (unit == UnitTypes.NONE || !playerLeaders.ContainsKey(unit)) {
            return 0;
        }
        if (level > 9) {
            level = 9;
        }
        if (relative) {
            if(level<1)
                level = 1;
            return playerLeaders[unit].leaderData.hitpointsUpgrades[level] - playerLeaders[unit].leaderData.hitpointsUpgrades[level-1];
        } else {
            if(level<0)
                level = 0;
            return playerLeaders[unit].leaderData.hitpointsUpgrades[level];
        }
    }
    
    public float GetSpeedUpgrade (UnitTypes unit, int level, bool relative = false)
    {
        if (unit == UnitTypes.NONE || !playerLeaders.ContainsKey(unit)) {
            return 0;
        }
        if (level > 9) {
            level = 9;
        }
        if (relative) {
            if(level<1)
                level = 1;
            return playerLeaders[unit].leaderData.speedUpgrades[level] - playerLeaders[unit].leaderData.speedUpgrades[level-1];
        } else {
            if(level<0)
                level = 0;
            return playerLeaders[unit].leaderData.speedUpgrades[level];
        }
    }

    public static bool IsLeader (UnitTypes unit)
    {
        return LeaderTypeToIndex (unit) >= 0;
    }

    /// <summary>
    /// Fixes the five leader types to indices 0 to 4; every other unit gives -1, which is how
    /// IsLeader and the state helpers tell leaders apart.
    /// </summary>
    public static int LeaderTypeToIndex (UnitTypes unit)
    {
        switch (unit) {
        case UnitTypes.LEADER_WALKER_LE_PLANC:
            return 0;
        case UnitTypes.LEADER_CAPTAIN_JACK_BARREL:
            return 1;
        case UnitTypes.LEADER_BREWMASTER_BOB:
            return 2;
        case UnitTypes.LEADER_MADAME_JUJU:
            return 3;
        case UnitTypes.LEADER_MAXWELL:
            return 4;
        default:
            return -1;
        }
    }

    /// <summary>
    /// The inverse of LeaderTypeToIndex; any index outside 0 to 4 gives NONE.
    /// </summary>
    public static UnitTypes IndexToLeaderType (int index)
    {
        switch (index) {
        case 0:
            return UnitTypes.LEADER_WALKER_LE_PLANC;
        case 1:
            return UnitTypes.LEADER_CAPTAIN_JACK_BARREL;
        case 2:
            return UnitTypes.LEADER_BREWMASTER_BOB;
        case 3:
            return UnitTypes.LEADER_MADAME_JUJU;
        case 4:
            return UnitTypes.LEADER_MAXWELL;
        default:
            return UnitTypes.NONE;
        }
    }
}
