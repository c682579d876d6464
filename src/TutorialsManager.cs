/*
 * Keeps one persistent manager that loads the player's finished tutorials and hints from the
 * server, builds a tutorial or hint object for each unfinished one by reflection from its enum
 * name, and then runs them. Setting CurrentMode to WAITING starts a coroutine that polls for the
 * highest-priority ready tutorial. That moves the mode to STARTING_TUTORIAL, which launches
 * RunTutorial, and RunTutorial calls the tutorial's Run once per frame until it completes or
 * aborts and the mode returns to WAITING. Tutorials with priority 10000 or more form the main
 * path, and lower-priority ones are held back until that path is done. Game code asks the Can* and
 * Is* methods, which defer to the running tutorial. Highlight, click and destroyed-building lists
 * are shared with tutorials and reported to the UI through static events. The order is: Start
 * registers events, player load triggers LoadTutorialProgress, and its callback sets WAITING.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;

public class TutorialsManager : MonoBehaviour
{
	/// <summary>
	/// States of the manager; changing them through CurrentMode starts the search and start
	/// coroutines, while RunTutorial writes the backing field directly.
	/// </summary>
	public enum Mode
	{
		NONE,
		WAITING,
		STARTING_TUTORIAL,
		IN_TUTORIAL,
		ALL_COMPLETED
	}

	/// <summary>
	/// Apart from NONE and LAST_ITEM, each name is both the saved data key and the basis of the
	/// class name created on load. Names containing "FTUE" are used as they are, and all others get
	/// a "Tutorial" prefix. LAST_ITEM bounds the loops over the enum.
	/// </summary>
	public enum Tutorial
	{
		NONE,
		FTUE_SelectFaction,
		FTUE_Narrative,
		FTUE_Storages,
		FTUE_FirstAttack,
		FTUE_Tavern,
		FTUE_Reward,
		FTUE_End,
		HiringFirstBatchOfScallywags,
		FirstEvilPirateCampRaid,
		ConstructingTavern,
		Missions,
		TipImmunity,
        TipBlacksmith,
		TipDefencesBuildingWalls,
		TipLeader,
		TipLeaderDied,
		TipFacebook,
		TipBadAttacker,
		TipWorstAttacker,
		TipBadDefender,
		TipWorseDefender,
		TipWorstDefender,
        TipClubbersInCombat,
        TipScoundrelsInCombat,
        TipMadAlchemistFirstTime,
		StPatrick,
        Sea4Consumable,
        BombardmentConsumable,
		MadAlchemist,
        Easter,
        ShowMeHow,
        RifleTower,
        TipRegrowForest,
        CountryBuffSelection,
        BattleLog,

		LAST_ITEM
	}

	/// <summary>
	/// Each value except NONE and LAST_ITEM is a saved data key, and its class is looked up as
	/// "Hint" plus the name, so DragMe maps to HintDragMe.
	/// </summary>
	public enum Hint
	{
		NONE,
		CollectGold,
		CollectRum,
		DragMe,
		DailyCardGame,
		LAST_ITEM
	}
	
	public enum HintStyle
	{
		NONE,
		TAP,
		DRAG
	}

	/// <summary>
	/// Backing field for both ManagerMode and CurrentMode; assigning it directly skips the setter's
	/// side effects.
	/// </summary>
	Mode currentMode;
	public Mode ManagerMode
	{
		get { return currentMode; }
	}

	private List<Tutorial> TutorialsCompleted = new List<Tutorial>();
	private List<Tutorial> TutorialsTodo = new List<Tutorial>();

	public TutorialGuideBase GuideScreen { get; private set; }

	private List<Hint> HintsCompleted = new List<Hint>();
	private List<Hint> HintsTodo = new List<Hint>();

	/// <summary>
	/// Holds instances only for tutorials still to do when progress loaded. MainTutorials is the
	/// subset with priority of at least 10000, and AnyMainTutorialsLeftToDo checks it.
	/// </summary>
	private List<TutorialBase> AllTutorials = new List<TutorialBase>();
	private List<TutorialBase> MainTutorials = new List<TutorialBase>();
	private List<HintBase> AllHints = new List<HintBase>();

	/// <summary>
	/// Each entry pairs a target descriptor with an optional source descriptor (null for plain
	/// highlights); the entries are rebuilt from the caller's arguments when added.
	/// </summary>
	private List<Tuple<TutorialElementDescriptor, TutorialElementDescriptor>> Highlights = 
		new List<Tuple<TutorialElementDescriptor, TutorialElementDescriptor>>();

	/// <summary>
	/// Elements reported through TutorialElementClicked; cleared whenever a tutorial starts,
	/// completes or aborts.
	/// </summary>
	private List<TutorialElementDescriptor> ClickedElements = new List<TutorialElementDescriptor>();
	private List<eBuildingType> BuildingsDestroyed = new List<eBuildingType>();

	private List<Hint> HintHighlights = new List<Hint>();

	public bool m_immunitytip;
	public int tutorialEventStep;
	public GameObject topListsButton;
	public List<int> collectedProgressReward;
	public bool m_isTutorialCompleted = true;
	public string currentPvELevelID = string.Empty;

	/// <summary>
	/// Cached half-second wait used between polls for the next ready tutorial.
	/// </summary>
	private WaitForSeconds CheckForNextTutorialWait;
	
	private bool fillEmptyTutorialSounds;

	public bool FreshBeginning { get; private set; }

	/// <summary>
	/// Returns false only while main-path tutorials remain and the player is on a fresh start, so
	/// the first raid cannot end early.
	/// </summary>
	public bool AllowRaidToEnd()
	{
		if (!AnyMainTutorialsLeftToDo())
			return true;

		if (FreshBeginning)
			return false;

		return true;
	}

	/// <summary>
	/// Each Can* gate allows the action when no tutorial is running and otherwise asks the running
	/// tutorial.
	/// </summary>
	public bool CanQuit()
	{
		if (CurrentTutorial == null)
			return true;

		return CurrentTutorial.AllowQuitting();
	}

	public bool CanHireUnits(UnitTypes type = UnitTypes.NONE)
	{
		if (CurrentTutorial == null)
			return true;

		return CurrentTutorial.AllowUnitHiring(type);
	}

	public bool CanSpawnUnits()
	{
		if (CurrentTutorial == null)
			return true;

		return CurrentTutorial.AllowSpawning();
	}

	public bool CanShowRadialMenu(Building building)
	{
		if (CurrentTutorial == null)
			return true;

		return CurrentTutorial.AllowBuildingRadialMenu(building);
	}

	public bool CanDestroyBuilding(Building building)
	{
		if (CurrentTutorial == null)
			return true;

		return CurrentTutorial.AllowBuildingDestroying(building);
	}

	public bool CanSlowDown()
	{
		if (CurrentTutorial == null)
			return true;

		return CurrentTutorial.AllowBulletTime();
	}

	public bool CanOpenBattleMenu()
	{
		if (CurrentTutorial == null)
			return true;

		return CurrentTutorial.AllowBattleMenu();
	}

	/// <summary>
	/// Inverted form of the gate: nothing is locked when no tutorial runs, and otherwise a category
	/// is locked when the tutorial does not allow it.
	/// </summary>
	public bool IsBuildingShopCategoryLocked(eBuildingShopCategory category)
	{
		if (CurrentTutorial == null)
			return false;

		return !CurrentTutorial.AllowBuildingShopCategory(category);
	}

	BlackScreen blackScreen;
	public void SetBlackScreen(BlackScreen screen)
	{
		blackScreen = screen;
	}

	public BlackScreen GetBlackScreen()
	{
		return blackScreen;
	}

	/// <summary>
	/// The singleton
	/// </summary>
	private static TutorialsManager s_Instance;

	/// <summary>
	/// Static property to access TutorialsManager object 
	/// </summary>
	public static TutorialsManager Instance
	{
		get { return s_Instance; }
	}

	/// <summary>
	/// Creates the singleton instance.
	/// </summary>
	/// <returns>true if there is no previous instance of TutorialsManager on the scene. False otherwise.</returns>
	private bool CreateSingleton()
	{
		if (s_Instance != null)
		{
			Destroy(gameObject);
			return false;
		}
		ToolKit.DontDestroyOnLoad(gameObject);
		s_Instance = this;
		return true;
	}

	public void Awake()
	{
		// A duplicate returns here so it never resets the live instance's flags or wait object.
		if (!CreateSingleton())
			return;

		CheckForNextTutorialWait = Yielders.Get(0.5f);
		
		ForcedStart = false;
		m_ProgressLoaded = false;
		m_ProgressLoading = false;
	}

	public void Start()
	{
		// Registering here rather than in Awake means duplicates destroyed in Awake never
		// subscribe.
		RegisterEvents();
	}

	public void OnDestroy()
	{
		// Only the live instance clears the static reference and unsubscribes, so a destroyed
		// duplicate leaves the singleton untouched.
		if (s_Instance == this)
		{
			s_Instance = null;

			Debug.Log("-= TutorialsManager:OnDestroy() =-");

			UnregisterEvents();
		}
	}
	
	void OnPlayerLoaded()
	{
		LoadTutorialProgress();
	}
	
	bool waitingForNextTutorial = false;
	bool tutorialRunning = false;
	
	/// <summary>
	/// Assigning the current value again does nothing, so setting WAITING twice cannot start a
	/// second search coroutine.
	/// </summary>
	public Mode CurrentMode
	{
		get { return currentMode; }
		set
		{
			if (currentMode == value)
				return;

			currentMode = value;

			switch (currentMode)
			{
			case Mode.WAITING:
				{
					// The flag guards against a second polling coroutine while one is still
					// waiting.
					if (!waitingForNextTutorial)
						StartCoroutine(CheckForNextTutorial());
				}
				break;
			case Mode.STARTING_TUTORIAL:
				{
					// ReadyToStart was chosen by GetNextTutorial during the polling that led here.
					if (ReadyToStart != null)
					{
						int result = CanStartTutorial(ReadyToStart);
						switch (result)
						{
							case -1:
							{
								Debug.Log("TutorialsManager:Mode - Starting tutorial: " + ReadyToStart.GetTutorialType().ToString() + " Previous mode was incorrect to start");
								waitingForNextTutorial = false;
								CurrentMode = Mode.WAITING;
							} break;
							// The tutorial was already complete and CanStartTutorial has finished
							// it. The flag is cleared first because this setter runs synchronously
							// inside CheckForNextTutorial while that flag is still true, and
							// otherwise the new WAITING would not start another search.
							case -2:
							{
								waitingForNextTutorial = false;
								CurrentMode = Mode.WAITING;
							} break;
							case 0:
							{
								Debug.Log("TutorialsManager: Tutorial: " + ReadyToStart.GetTutorialType().ToString() + " Starting");
								// Per-tutorial state is cleared before the new tutorial runs. The
								// guide reference is dropped unless its character is meant to
								// stay.
								ClearHighlights();
								ClearClickedElements();
								ClearDestroyedBuildings();
								
								if (GuideScreen && !GuideScreen.CharacterStay)
									GuideScreen = null;
								
								// The mode stays STARTING_TUTORIAL until RunTutorial sets
								// IN_TUTORIAL on its first step.
								if (ReadyToStart != null)
									StartCoroutine(RunTutorial(ReadyToStart));
								
							} break;
						}
					}
				} break;
			case Mode.IN_TUTORIAL:
				{
					//the tutorial is running 
				} break;
			}
		}
	}
	
	public void SkipTutorials()
	{
	}
	
	/// <summary>
	/// Linear search of the loaded instances; returns null for tutorials that were already
	/// completed at load, because those were never added.
	/// </summary>
	TutorialBase GetTutorialByID( Tutorial tutorialId )
	{
		foreach(TutorialBase tutorial in AllTutorials)
		{
			if(tutorial != null && tutorial.GetTutorialType() == tutorialId)
			{
				return tutorial;
			}
		}
		
		return null;
	}

	private bool m_ProgressLoading = false;
	public bool m_ProgressLoaded = false;
	public void LoadTutorialProgress()
	{
		// Prevents overlapping requests; m_ProgressLoaded stays false until the callback finishes.
		if (m_ProgressLoading)
			return;

		m_ProgressLoading = true;
		m_ProgressLoaded = false;
		
		int requestId = NetworkManager.Instance.RequestImmediate(
			new LoadSavedDataRequest("/tutorialprogress/" + DeltaDNA.Singleton<GameManager>.Instance.PlayerId, OnCompletedTutorialsReceived));
		if(LoadingScreen.instance)
			LoadingScreen.instance.TrackNetworkRequest("TutorialProgressLoaded", requestId);
	}
	
	/// <summary>
	/// Reset first writes "false" for every tutorial and hint key, then each name in the server's
	/// "tutorial" list is set to "true", so local flags match the server.
	/// </summary>
	void OnCompletedTutorialsReceived(string data)
	{
		Reset();

		JALROTIA_JSONObject tutorialsObject = new JALROTIA_JSONObject(data); 
		if (tutorialsObject != null)
		{
			Debug.Log(name + ".OnCompletedTutorialsReceived() " + tutorialsObject.Print());
		
			if(tutorialsObject.HasField("tutorial"))
			{
				foreach (JALROTIA_JSONObject tutorial in tutorialsObject.GetField("tutorial").list)
				{
					GameDataManager.Instance.SetData(tutorial.str, "true");
				}
			}
			
			collectedProgressReward = new List<int>();
			JALROTIA_JSONObject rewards = tutorialsObject.GetField("rewards");
			if (rewards != null && rewards.list != null)
			{
				int value = 0;
				foreach (JALROTIA_JSONObject reward in rewards.list)
				{
					// TryParse leaves 0 on failure, so an unparsable reward entry is stored as 0
					// rather than skipped.
					int.TryParse(reward.str, out value);

					collectedProgressReward.Add(value);
				}
			}
		}

		// Walks the enum from the last tutorial down. AllTutorials therefore ends up in reverse
		// enum order, which decides ties in GetHightestPriorityTutorial.
		for (int i = (int)Tutorial.LAST_ITEM-1; i >= 0; i--)
		{
			Tutorial tut = (Tutorial)i;
			
			// Check if the values are in the region we expect them to be
			switch (tut)
			{
				case Tutorial.NONE:
				case Tutorial.LAST_ITEM:
				{
					continue;
				}

				default:
				{
					// get the values, 
					bool specificTutorialIsDone = GameDataManager.Instance.GetDataBool(tut.ToString());
					if (!specificTutorialIsDone)
					{
						if(!TutorialsTodo.Contains(tut))
							TutorialsTodo.Add(tut);
					}
					else
					{
						if(!TutorialsCompleted.Contains(tut))
						{
							TutorialsCompleted.Add(tut);
						}
					}

					string cName = tut.ToString();
					
					// For example, FTUE_Narrative looks up type "FTUE_Narrative" and Missions
					// looks up "TutorialMissions". Type.GetType with a bare name only searches the
					// calling assembly and the core library.
					string type = (cName.Contains("FTUE")) ? cName : "Tutorial" + cName;
					Type theType = Type.GetType(type);
					
					// Make sure the input is valid type
					if (theType != null)
					{
						// Instantiate the input tutorial type and store it in our container
						TutorialBase temp = Activator.CreateInstance(theType) as TutorialBase;
						if (temp != null)
						{
							// A completed tutorial's fresh instance gets OnComplete but is not
							// kept.
							if (TutorialsCompleted.Contains(tut))
								temp.OnComplete();
							
							if (TutorialsTodo.Contains(tut))
							{
								AllTutorials.Add(temp);
								
								// Priority 10000 is the threshold between main-path tutorials and
								// event or tip tutorials.
								if (temp.GetPriority() >= 10000)
									MainTutorials.Add(temp);
							}
						}
						else
						{
							Debug.LogWarning("TutorialsManager:LoadTutorialProgress() - Tried to Instanciate: " + type + " Type found but instanciation failed - removing from todo");
							if (TutorialsTodo.Contains(tut))
								TutorialsTodo.Remove(tut);
						}
					}
					else
					{
						Debug.LogWarning("TutorialsManager:LoadTutorialProgress() - Tried to get type: " + type + " No such tutorial class type found - removing from todo");
						if (TutorialsTodo.Contains(tut))
							TutorialsTodo.Remove(tut);
					}
				} break;
			}
		}
		
		for (int i = (int)Hint.LAST_ITEM-1; i >= 0; i--)
		{
			Hint hint = (Hint)i;
			
			// Check if the values are in the region we expect them to be
			switch (hint)
			{
				// Control hints go here
				case Hint.NONE:
				case Hint.LAST_ITEM:
				{
					continue;
				}
				default:
				{
					// get the values, 
					bool specificHintIsDone = GameDataManager.Instance.GetDataBool(hint.ToString());
					if (!specificHintIsDone)
					{
						if(!HintsTodo.Contains(hint))
							HintsTodo.Add(hint);
					}
					else
					{
						if(!HintsCompleted.Contains(hint))
						{
							HintsCompleted.Add(hint);
						}
					}

					// Only unfinished hints are instantiated; finished ones only appear in
					// HintsCompleted.
					if (HintsTodo.Contains(hint))
					{
						string cName = hint.ToString();
						
						string type = "Hint" + cName;
						Type theType = Type.GetType(type);
						
						// Make sure the input is valid type
						if (theType != null)
						{
							// Instantiate the input hint type and store it in our container
							HintBase temp = Activator.CreateInstance(theType) as HintBase;
							
							if (temp != null)
							{
								AllHints.Add(temp);
							}
							else
							{
								Debug.LogWarning("TutorialsManager:LoadTutorialProgress() - Tried to Instanciate: " + type + " Type found but instanciation failed - removing from todo");
								HintsTodo.Remove(hint);
							}
						}
						else
						{
							Debug.LogWarning("TutorialsManager:LoadTutorialProgress() - Tried to get type: " + type + " No such hint class type found - removing from todo");
							HintsTodo.Remove(hint);
						}
					}
				} break;
			}
		}
		
		if (DeltaDNA.Singleton<GameManager>.Instance.HasPlayerName)
		{
			HUDElement.Unlock(eHUDElement.PLAYER_NAME);
		}

		// Starts the tutorial search; the hint loop below runs alongside it in its own coroutine.
		CurrentMode = Mode.WAITING;
		StartCoroutine(CheckHints());

		// Set only at the end, so callers polling m_ProgressLoaded see true after every list and
		// object is in place.
		m_ProgressLoaded = true;
		m_ProgressLoading = false;
	}
	
	/// <summary>
	/// Marks a tutorial done without running it: reports it, sets its data key and moves it between
	/// lists. It does nothing if the tutorial is already complete, and it does not call SaveData.
	/// </summary>
	public void InsertNewTutorialAsDone(Tutorial t)
	{
		if (!TutorialsCompleted.Contains(t))
		{
			NetworkManager.Instance.Request(new TutorialCompletedRequest(DeltaDNA.Singleton<GameManager>.Instance.PlayerId, 
				new System.Collections.Hashtable() { {"tutorial", t.ToString()} }));
			
			GameDataManager.Instance.SetData(t.ToString(), "true");
			
			TutorialsTodo.Remove(t);
			TutorialsCompleted.Add(t);
		}
	}

	/// <summary>
	/// Writes "false" to every tutorial and hint key and clears highlight, hint, click and
	/// destroyed-building state. The tutorial and hint lists are left as they are.
	/// </summary>
	public void Reset()
	{
		// Clear all the current data
		for (int i = 0; i < (int)Tutorial.LAST_ITEM; i++)
		{
			Tutorial tut = (Tutorial)i;
			
			// Check if the values are in the region we expect them to be
			switch (tut)
			{
				case Tutorial.NONE:
				case Tutorial.LAST_ITEM:
				{
					continue;
				}
				default:
				{
					GameDataManager.Instance.SetData(tut.ToString(), "false");
					 
				} break;
			}
		}
		
		for (int i = 0; i < (int)Hint.LAST_ITEM; i++)
		{
			Hint hint = (Hint)i;
			
			// Check if the values are in the region we expect them to be
			switch (hint)
			{
				// Control hints go here
				case Hint.NONE:
				case Hint.LAST_ITEM:
				{
					continue;
				}
				default:
				{
					GameDataManager.Instance.SetData(hint.ToString(), "false");
				} break;
			}
		}

		ClearHighlights();
		ClearHints();
		ClearClickedElements();
		ClearDestroyedBuildings();
		// HUD unlocks are reset only when the FirstRun flag is set, but the HUD is shown either
		// way.
		if (GameDataManager.Instance.GetDataBool("FirstRun"))
		{
			HUDElement.ResetUnlocked();
		}
		
		HUDElement.ShowHud();
	}
	
	public bool IsWaitingForNextTutorial()
	{
		return waitingForNextTutorial;
	}
	
	IEnumerator CheckForNextTutorial()
	{
		if (waitingForNextTutorial)
		{
			Debug.LogError("Already waiting for next tutorial", 0);
			yield break;
		}

		waitingForNextTutorial = true;

		// Wait until we have an attack notice before checking for the next tutorial
		while (!DeltaDNA.Singleton<GameManager>.Instance.hasAttackNoticeReceived)
		{
			yield return null;
		}
		
		TutorialBase nextTutorial = null;
		while ((nextTutorial = GetNextTutorial()) == null && TutorialsTodo.Count > 0)
		{
			yield return CheckForNextTutorialWait;
		}

		while (GUIManager.Instance.loadingSreenIsOn)
			yield return null;

		if (TutorialsTodo.Count <= 0)
			CurrentMode = Mode.ALL_COMPLETED;
		else
			CurrentMode = Mode.STARTING_TUTORIAL;

		// Cleared after the mode change, because that change can synchronously start another
		// search that must see this coroutine as still waiting.
		waitingForNextTutorial = false;
	}
	
	/// <summary>
	/// Drives every pending hint once per frame: it starts hints that are ready, runs those in
	/// progress, and removes finished ones. The loop ends when the list is empty.
	/// </summary>
	IEnumerator CheckHints()
	{
		while (AllHints.Count > 0)
		{
			bool someComplete = false;
			// Iterates backwards so RemoveHint's RemoveAt does not shift hints not yet visited
			// this frame.
			for (int i = AllHints.Count - 1; i >= 0; i--)
			{
				HintBase hBase = AllHints[i];
				
				if (hBase == null)
					continue;
				
				if (!hBase.IsRunning && hBase.IsReadyToStart())
				{
					hBase.Start();
				}
				
				if (hBase.IsRunning && !hBase.IsComplete)
				{
					hBase.Run();
				}
				else if (hBase.IsRunning && hBase.IsComplete)
				{
					someComplete = RemoveHint(i);
				}
			}
			
			// Saves at most once per frame, no matter how many hints finished.
			if (someComplete)
				GameDataManager.Instance.SaveData();
			
			yield return null;
		}
		Debug.Log("TutorialsManager: Checked and ALL HINTS COMPLETED");
	}
	
	/// <summary>
	/// Removes the hint at the given index and marks it as completed.
	/// </summary>
	/// <param name="Index">Index of the hint in the hint list</param>
	/// <returns>bool indicating if something was removed</returns>
	bool RemoveHint(int Index)
	{
		if (Index < 0 || Index >= AllHints.Count)
		{
			Debug.LogWarning("Index out of bounds");
			return false;
		}
		
		NetworkManager.Instance.Request(new TutorialCompletedRequest(DeltaDNA.Singleton<GameManager>.Instance.PlayerId, 
			new System.Collections.Hashtable() { {"tutorial", AllHints[Index].GetHintType().ToString()} }));
		
		GameDataManager.Instance.SetData(AllHints[Index].GetHintType().ToString(), "true");
		
		AllHints.RemoveAt(Index);
		return true;
	}

	/// <summary>
	/// True while a tutorial is set, not complete and not flagged to abort; RunTutorial's loop
	/// depends on it.
	/// </summary>
	private bool IsCurrentValid
	{
		get{ return (CurrentTutorial != null && CurrentTutorial.IsComplete() == false 
					&& CurrentTutorial.ShouldAbort == false); }
	}

	TutorialBase CurrentTutorial;
	/// <summary>
	/// Only one tutorial runs at a time: a second call waits until tutorialRunning is cleared. The
	/// mode field is set directly, so the setter's switch does not run.
	/// </summary>
	IEnumerator RunTutorial(TutorialBase tutorial)
	{
		while (tutorialRunning)
			yield return null;
		
		tutorialRunning = true;
		
		currentMode = Mode.IN_TUTORIAL;
		
		CurrentTutorial = tutorial;

		// PrepareFirstRun is skipped for a tutorial that is already complete or aborting.
		if (IsCurrentValid)
			CurrentTutorial.PrepareFirstRun();
		
		while (IsCurrentValid)
		{
			while (GUIManager.Instance.loadingSreenIsOn)
				yield return null;

			// Tutorial steps are paused while the colony optimizer is busy.
			while (BuildingManager.Instance.optimizerRunning) // don't run call run tutorial stuff when updating the colony
				yield return null;

			// Checked again because the loading screen may have come back on while waiting for the
			// optimizer.
			if (!GUIManager.Instance.loadingSreenIsOn)
				CurrentTutorial.Run();
		   
			yield return null;
		}

		while (GUIManager.Instance.loadingSreenIsOn)
			yield return null;

		if (CurrentTutorial != null && CurrentTutorial.ShouldAbort == false)
		{
			CompleteTutorial(CurrentTutorial);
		}
		else
		{
			ClearClickedElements();
			ClearHighlights();
			ClearDestroyedBuildings();
			if (GuideScreen != null && GuideScreen.gameObject != null)
			{
				Destroy(GuideScreen.gameObject);
				GuideScreen = null;
			}
			
			CurrentTutorial = null;
			
			//As the starting coroutine sets the mode into the WAITING we need to check if this is the case or not
			if (currentMode == Mode.IN_TUTORIAL)
				CurrentMode = Mode.WAITING;
		}
		
		tutorialRunning = false;
	}
	
	private TutorialBase ReadyToStart;
	/// <summary>
	/// Collects every loaded tutorial that is still to do and ready to start, then keeps the
	/// highest-priority one in ReadyToStart.
	/// </summary>
	TutorialBase GetNextTutorial()
	{
		ReadyToStart = null;
		
		List<TutorialBase> readyHolder = null;

		// Highest priority with same type of check (RequiredPrereqs or Prereqs)
		for (int i = 0, iC = AllTutorials.Count; i < iC; ++i)
		{
			TutorialBase tut = AllTutorials[i];

			if (tut == null)
				continue;

			bool found = true;
			for (int j = 0; j < TutorialsTodo.Count; j++)
			{
				Tutorial todoTut = TutorialsTodo[j];
				if (todoTut == tut.GetTutorialType())
				{
					found = false;
					break;
				}
			}
			if (found)
				continue;

			if (tut.IsReadyToStart())
			{
				if (readyHolder == null)
					readyHolder = new List<TutorialBase>();

				readyHolder.Add(tut);
			}
		}

		if (readyHolder != null)
		{
			if (readyHolder.Count > 1)
			{
				ReadyToStart = GetHightestPriorityTutorial(ref readyHolder);
			}
			else
			{
				ReadyToStart = readyHolder[0];
			}
		}

		// For example, if TipLeader is the only ready tutorial and a main tutorial with priority
		// 10000 is still to do, null is returned and polling continues.
		if (ReadyToStart != null && ReadyToStart.GetPriority() < 10000 && AnyMainTutorialsLeftToDo())
		{
			Debug.Log("TutorialsManager - GetNextTutorial() - Wanted to start an 'event' tutorial but main path not complete yet");
			ReadyToStart = null;
		}

		return ReadyToStart;
	}

	public bool AnyMainTutorialsLeftToDo()
	{
		if (TutorialsTodo == null || TutorialsTodo.Count == 0)
			return false;
		
		for (int i = MainTutorials.Count - 1; i >= 0; --i)
		{
			TutorialBase main = MainTutorials[i];
			if (main == null)
				continue;
			
			for (int j = TutorialsTodo.Count - 1; j >= 0; --j)
			{
				Tutorial todo = TutorialsTodo[j];
				if (todo == main.GetTutorialType())
					return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Keeps the first tutorial with a strictly higher priority, so on a tie the earlier list entry
	/// wins. Because of the reverse load order, that is the one later in the enum. Null entries are
	/// skipped, and an empty list gives null.
	/// </summary>
	TutorialBase GetHightestPriorityTutorial(ref List<TutorialBase> tutorials)
	{
		if (tutorials == null)
			return null;

		TutorialBase result = null;
		int highestPriority = int.MinValue;

		foreach (TutorialBase tut in tutorials)
		{
			if (tut == null) continue;

			int tutP = tut.GetPriority();
			if (tutP > highestPriority)
			{
				result = tut;
				highestPriority = tutP;
			}
		}

		return result;
	}

	/// <summary>
	/// Checks whether any unfinished, ready tutorial has a priority strictly above the given value.
	/// </summary>
	public bool IsHigherPriorityReadyToStart( int priority )
	{
		for (int i = 0; i < AllTutorials.Count; ++i)
		{
			if (AllTutorials[i] == null)
				continue;
				
			if (TutorialsTodo.Contains(AllTutorials[i].GetTutorialType()) == false)
				continue;

			if (AllTutorials[i].IsReadyToStart() && AllTutorials[i].GetPriority() > priority)
				return true;
		}

		return false;
	}
	
	/// <summary>
	/// Returns -1 when the mode is not STARTING_TUTORIAL. It returns -2 after completing a tutorial
	/// that is already complete, and 0 when the tutorial may run.
	/// </summary>
	int CanStartTutorial(TutorialBase tutorial)
	{
		if (CurrentMode != Mode.STARTING_TUTORIAL)
		{
			return -1;
		}
			
		if (tutorial.IsComplete())
		{
			CompleteTutorial(tutorial);
			return -2;
		}

		return 0;
	}
	
	public void CompleteTutorial(TutorialBase tutorial)
	{
		if (GameDataManager.Instance == null)
			return;
		
		if (tutorial != null)
		{
			NetworkManager.Instance.Request(new TutorialCompletedRequest(DeltaDNA.Singleton<GameManager>.Instance.PlayerId, 
				new System.Collections.Hashtable() { {"tutorial", tutorial.GetTutorialType().ToString()} }));
			
			GameDataManager.Instance.SetData(tutorial.GetTutorialType().ToString(), "true");
			
			if (TutorialsTodo != null)
				TutorialsTodo.Remove(tutorial.GetTutorialType());
			
			if (TutorialsCompleted != null)
				TutorialsCompleted.Add(tutorial.GetTutorialType());
			
			tutorial.OnComplete();

			GameDataManager.Instance.SaveData();
			
			Debug.Log("TutorialsManager:CompleteTutorial() - Completed: " + tutorial.ToString());
			ClearClickedElements();
			ClearDestroyedBuildings();
			ClearHighlights();
			if (GuideScreen != null && GuideScreen.gameObject != null && !GuideScreen.CharacterStay)
			{
				Destroy(GuideScreen.gameObject);
				GuideScreen = null;
			}
			
			// Finishing the narrative ends the fresh-start state, so AllowRaidToEnd starts to
			// allow raids to end.
			if (tutorial.GetTutorialType() == Tutorial.FTUE_Narrative)
				FreshBeginning = false;
			
			CurrentTutorial = null;
			
			//As the starting coroutine sets the mode into the WAITING we need to check if this is the case or not
			if (currentMode == Mode.IN_TUTORIAL)
				CurrentMode = Mode.WAITING;
		}
	}
	
	public Tutorial GetCurrentRunningTutorial()
	{
		if (CurrentTutorial != null)
			return CurrentTutorial.GetTutorialType();
		
		return Tutorial.NONE;
	}

	/// <summary>
	/// Forwards to the two-argument overload with no source element.
	/// </summary>
	public void HighlightElement(ref TutorialElementDescriptor hl, bool blue = true)
	{
		HighlightElement(hl, null, blue);
	}

	/// <summary>
	/// Hides the target building's icon, then adds the pair unless an equal target and source pair
	/// is already stored. Listeners are notified only for new pairs, with the colour flag.
	/// </summary>
	public void HighlightElement(TutorialElementDescriptor hlTo, TutorialElementDescriptor hlFrom, bool blue = true)
	{
		if (Highlights == null)
			return;
		
		if(hlTo.buildingType != eBuildingType.NONE)
		{
			if(Building.GetBuilding(hlTo.buildingType) != null)
			{
				Building.GetBuilding(hlTo.buildingType).showIcon = false;
			}
		}
		
		for (int i = 0; i < Highlights.Count; i++)
		{
			Tuple<TutorialElementDescriptor, TutorialElementDescriptor> item = Highlights[i];
			if (item.First == hlTo && item.Second == hlFrom)
				return;
		}

		TutorialElementDescriptor t = new TutorialElementDescriptor(hlTo);
		TutorialElementDescriptor f = (hlFrom != null) ? new TutorialElementDescriptor(hlFrom) : null;
		
		Tuple<TutorialElementDescriptor, TutorialElementDescriptor> element = 
			new Tuple<TutorialElementDescriptor, TutorialElementDescriptor>(t, f);
		
		Highlights.Add(element);

		if (onElementHighlightAdded != null)
			onElementHighlightAdded.Invoke(element, blue);
	}
	
	/// <summary>
	/// Each stored pair is reported as removed before the list is emptied, so listeners can undo
	/// their highlights.
	/// </summary>
	public void ClearHighlights()
	{
		if (onElementHighlightRemoved != null)
			for (int i = 0; i < Highlights.Count; i++)
			{
				onElementHighlightRemoved.Invoke(Highlights[i]);
			}
		
		Highlights.Clear();
	}
	
	public void ChangeHighlightBehavior(ref TutorialElementDescriptor hl)
	{
		if (onElementHighlightBehaviourChange != null)
			onElementHighlightBehaviourChange.Invoke(hl);
	}

	/// <summary>
	/// Returns the click count stored on the matching highlight, which TutorialElementClicked keeps
	/// updated, or 0 when the element is not highlighted.
	/// </summary>
	public int GetClickAmount(ref TutorialElementDescriptor elementDescriptor)
	{
		for (int i = 0; i < Highlights.Count; i++)
		{
			Tuple<TutorialElementDescriptor, TutorialElementDescriptor> item = Highlights[i];
			if (elementDescriptor == item.First)
				return item.First.clickAmount;
		}
		
		return 0;
	}

	/// <summary>
	/// Returns the required click count of the matching highlight, or 0 when the element is not
	/// highlighted.
	/// </summary>
	public int GetRequiredAmount(ref TutorialElementDescriptor elementDescriptor)
	{
		for (int i = 0; i < Highlights.Count; i++)
		{
			Tuple<TutorialElementDescriptor, TutorialElementDescriptor> item = Highlights[i];
			if (elementDescriptor == item.First)
				return item.First.requiredAmount;
		}
		
		return 0;
	}
	
	/// <summary>
	/// Returns the whole stored pair for a highlighted target, or null, so callers also get the
	/// source element.
	/// </summary>
	public Tuple<TutorialElementDescriptor, TutorialElementDescriptor> ShouldHighlight(ref TutorialElementDescriptor elementDescriptor)
	{
		for (int i = 0; i < Highlights.Count; i++)
		{
			Tuple<TutorialElementDescriptor, TutorialElementDescriptor> item = Highlights[i];
			if (elementDescriptor == item.First)
				return item;
		}
		
		return null;
	}
	
	public bool ShouldHighlight(Hint hint)
	{
		for (int i = 0, count = HintHighlights.Count; i < count; i++)
		{
			Hint item = HintHighlights[i];
			if (item == hint)
			{
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Adds a hint highlight only once and notifies listeners only when it was new.
	/// </summary>
	public void HighlightHint(Hint hintToHighlight)
	{
		if (!ShouldHighlight(hintToHighlight))
		{
			HintHighlights.Add(hintToHighlight);

			if (onHintHighlightAdded != null)
				onHintHighlightAdded.Invoke(hintToHighlight);
		}
	}
	
	public void ClearHints()
	{
		if (onHintHighlightRemoved != null)
			for (int i = 0, count = HintHighlights.Count; i < count; i++)
			{
				Hint item = HintHighlights[i];
				onHintHighlightRemoved.Invoke(item);

			}
		
		HintHighlights.Clear();
	}
	
	public void RemoveHintHighlight(Hint hintToRemove)
	{
		if (HintHighlights != null && HintHighlights.Contains(hintToRemove))
		{
			HintHighlights.Remove(hintToRemove);
			
			if (onHintHighlightRemoved != null)
				onHintHighlightRemoved.Invoke(hintToRemove);
		}
	}

	/// <summary>
	/// Forwards the click to every pending hint; each hint decides whether the clicked value
	/// concerns it.
	/// </summary>
	public void HintClicked(Hint clicked)
	{
		if (AllHints != null)
		{
			foreach (HintBase hint in AllHints)
			{
				hint.OnHintClicked(clicked);
			}
		}
	}

	#region TutorialElements
	
	/// <summary>
	/// Static events that UI code subscribes to, so highlights can be shown and removed without a
	/// reference to the manager.
	/// </summary>
	public static System.Action<Tuple<TutorialElementDescriptor, TutorialElementDescriptor>, bool> onElementHighlightAdded;
	public static System.Action<Tuple<TutorialElementDescriptor, TutorialElementDescriptor>> onElementHighlightRemoved;
	public static System.Action<TutorialElementDescriptor> onElementHighlightBehaviourChange;
	public static System.Action<Hint> onHintHighlightAdded;
	public static System.Action<Hint> onHintHighlightRemoved;

	void RegisterEvents()
	{
		BuildingManager.onBuildingsLoaded += OnBuildingsLoaded;
		GameManager.OnLevelLoaded += LevelLoaded;
		GameManager.onPlayerLoaded += OnPlayerLoaded;

		// Covers a player that finished loading before this manager subscribed, since the event
		// would not fire again.
		if (GameManager.PlayerLoaded)
			OnPlayerLoaded();
	}
	void UnregisterEvents()
	{
		BuildingManager.onBuildingsLoaded -= OnBuildingsLoaded;
		GameManager.OnLevelLoaded -= LevelLoaded;
		GameManager.onPlayerLoaded -= OnPlayerLoaded;
	}
	
	bool m_bBuildingsLoaded;
	/// <summary>
	/// Set on any colony load, enemy or own; nothing here sets it back to false.
	/// </summary>
	void OnBuildingsLoaded(bool bEnemyColony)
	{
		m_bBuildingsLoaded = true;
	}
	
	LevelData CurrentLevelData;
	/// <summary>
	/// Drops UI tutorial highlights from the previous level and records the level type used by the
	/// In* checks.
	/// </summary>
	public void LevelLoaded(LevelData levelData)
	{
		if (GUIManager.Instance != null)
		{
			GUIManager.Instance.RemoveTutorialHighlights();
		}

		CurrentLevelData = levelData;
	}
	
	/// <summary>
	/// Records the element once, then copies its click count onto the matching stored highlight so
	/// GetClickAmount reports the new value.
	/// </summary>
	public void TutorialElementClicked(TutorialElementDescriptor hl)
	{
		if (!IsElementClicked(ref hl))
			ClickedElements.Add(hl);

		for (int i = 0; i < Highlights.Count; i++)
		{
			Tuple<TutorialElementDescriptor, TutorialElementDescriptor> item = Highlights[i];
			if (hl == item.First)
			{
				item.First.clickAmount = hl.clickAmount;
			}
		}
	}

	public void ClearClickedElements()
	{
		if (ClickedElements != null)
			ClickedElements.Clear();
	}

	public void ClearDestroyedBuildings()
	{
		if (BuildingsDestroyed != null)
			BuildingsDestroyed.Clear();
	}

	public bool IsElementClicked(ref TutorialElementDescriptor element)
	{
		for (int i = 0; i < ClickedElements.Count; i++)
		{
			TutorialElementDescriptor clicked = ClickedElements[i];
			if (element == clicked)
				return true;
		}

		return false;
	}
	
	/// <summary>
	/// Besides returning the result, stores it in m_isTutorialCompleted for other code to read.
	/// </summary>
	public bool IsTutorialComplete(Tutorial tutorial)
	{
		if (TutorialsCompleted != null)
		{
			for (int i = 0; i < TutorialsCompleted.Count; i++)
			{
				if(TutorialsCompleted[i] == tutorial)
				{
					m_isTutorialCompleted = true; 
					return true;
				}
			}
		}

		m_isTutorialCompleted = false;
		return false;
	}
	
	/// <summary>
	/// Requires the managers, level data and a finished building load, and only then checks the
	/// level type.
	/// </summary>
	public bool InPlayerStronghold()
	{
		if (BuildingManager.Instance == null || DeltaDNA.Singleton<GameManager>.Instance == null)
			return false;
		
		if (CurrentLevelData == null)
			return false;
		
		if (!m_bBuildingsLoaded)
			return false;
		
		if (CurrentLevelData.LevelType != LevelType.PLAYER_STRONGHOLD)
			return false;
	
		return true;
	}

	public bool InMapView()
	{
		return GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.MAP;
	}

	public bool InEvilPirateCamp()
	{
		if (CurrentLevelData == null)
			return false;
		
		if (CurrentLevelData.LevelType != LevelType.EVIL_PIRATE_CAMP)
			return false;
		
		return true;
	}
	
	public bool InEnemyStronghold()
	{
		if (CurrentLevelData == null)
			return false;
		
		if (CurrentLevelData.LevelType != LevelType.ENEMY_STRONGHOLD)
			return false;
		
		return true;
	}
	
	public bool InFriendStronghold()
	{
		if (CurrentLevelData == null)
			return false;
		
		if (CurrentLevelData.LevelType != LevelType.FRIEND_STRONGHOLD)
			return false;
		
		return true;
	}
	
	public bool ReadyToStartBuildingBase()
	{
		if (BlockerManager.Instance == null)
			return false;

		if (!BlockerManager.Instance.AnyBlockersUnlocked())
			return false;
		
		return true;
	}
	
	public bool IsBuildingConstructed(eBuildingType type)
	{
		if (m_bBuildingsLoaded && BuildingManager.Instance != null && BuildingManager.Instance.GetBuildingLevel(type) >= 1)
			return true;
		
		return false;
	}
	
	/// <summary>
	/// Maps the type through GetCorrectBuildingType before asking whether it is under construction.
	/// </summary>
	public bool IsBuildingBeingUpgraded(eBuildingType type)
	{
		return (m_bBuildingsLoaded && BuildingManager.Instance != null && BuildingManager.Instance.isBuildingUnderConstruction(BuildingManager.GetCorrectBuildingType(type)));
	}
	
	public bool IsBuildingUpgraded(eBuildingType type, int level)
	{
		if (m_bBuildingsLoaded && BuildingManager.Instance != null && BuildingManager.Instance.GetBuildingLevel(type) >= level)
			return true;
		
		return false;
	}
	
	#endregion
	#region GuideCharacter
	/// <summary>
	/// Uses the alien guide when the player's faction is ALIENS and the human guide otherwise.
	/// </summary>
	public void ShowTutorialGuide(string textToDisplay, bool characterStay = false, string audioClipFile = null, bool flip = false)
	{
		eTutorialGuide guideType = eTutorialGuide.HUMAN_FACTION;
		if (DeltaDNA.Singleton<GameManager>.Instance.Faction == Faction.ALIENS)
			guideType = eTutorialGuide.ALIEN_FACTION;

		ShowTutorialGuide(guideType, textToDisplay, characterStay, audioClipFile, flip);
	}

	/// <summary>
	/// Replaces a guide that is not meant to stay but reuses one that is. The text is looked up in
	/// the "Tutorial" language sheet before display.
	/// </summary>
	public void ShowTutorialGuide(eTutorialGuide guideType, string textToDisplay, bool characterStay = false, string audioClipFile = null, bool flip = false)
	{
		if (GuideScreen && !GuideScreen.CharacterStay)
		{
			Destroy(GuideScreen.gameObject);
			GuideScreen = null;
		}

		if (GuideScreen == null)
		{
			UIPanel pnl = GUIManager.Instance.ShowTutorialGuide();
			if (pnl != null)
				GuideScreen = pnl.GetComponent<TutorialGuideBase>();
		}
		
		if (GuideScreen != null)
		{
			GuideScreen.SetType(guideType);
			if (flip)
				GuideScreen.Flip();
			string theText = GetText(textToDisplay, "Tutorial");
			GuideScreen.Init(theText, characterStay);
		}
	}

	/// <summary>
	/// Shared buffer reset on each GetText call, so returned strings must be used before the next
	/// call overwrites it.
	/// </summary>
	StringBuilder sb = new StringBuilder();
	private string GetText(string text, string sheet = null)
	{
		sb.Length = 0;
		sb.Append(Language.Get(text, sheet == null ? "Tutorial" : sheet));
		
		// Both lower- and upper-case placeholders are replaced with the player's name.
		sb.Replace("{playername}", DeltaDNA.Singleton<GameManager>.Instance.PlayerName);
		sb.Replace("{PLAYERNAME}", DeltaDNA.Singleton<GameManager>.Instance.PlayerName);
		
		return sb.ToString();
	}
	
	/// <summary>
	/// With no guide on screen there is nothing to wait for, so it reports ready.
	/// </summary>
	public bool GuideReadyForAdvancement(eTutorialGuide guide)
	{
		if (GuideScreen != null)
		{
			return GuideScreen.ReadyForAdvancement;
		}
		
		return true;
	}
	
	public void DismissGuide(eTutorialGuide guide, bool force = false)
	{
		if (GuideScreen != null)
		{
			if (GuideScreen != null)
			{
				// Forcing clears CharacterStay so the dismiss also removes a guide that would
				// otherwise stay.
				if (force)
					GuideScreen.CharacterStay = false;
				
				GuideScreen.DismissClicked(false);
			}
		}
	}
	
	#endregion

	/// <summary>
	/// Decides whether this is a fresh start from the completed list. For a returning player it
	/// finishes a pending FTUE_SelectFaction, then resets game and unit data and loads the
	/// stronghold.
	/// </summary>
	public void StartGame()
	{
		Debug.Log("TutorialsManager::StartGame()");

		if (ManagerMode != Mode.WAITING && ManagerMode != Mode.ALL_COMPLETED)
		{
			Debug.LogWarning("TutorialsManager:StartGame() - Manager isn't ready to start the game! - results maybe odd");
		}
		
		if (TutorialsCompleted == null || TutorialsTodo == null)
		{
			Debug.LogWarning("TutorialsManager:StartGame() - Completed / Todo list was null");
		}

		// A fresh start is any player with no completed tutorials at all.
		if (TutorialsCompleted != null && TutorialsCompleted.Count <= 0)
		{
			FreshBeginning = true;
			
			Debug.Log("TutorialsManager:StartGame() - No tutorials completed, fresh beginning is a go");
		}
		else
		{
			Debug.Log("TutorialsManager:StartGame() - Some tutorials were already completed, setting 'FTUE_SelectFaction' as finished");
			if (TutorialsTodo != null && TutorialsTodo.Contains(Tutorial.FTUE_SelectFaction))
			{
				FreshBeginning = false;
				
				// Make sure we complete the FTUE_SelectFaction tutorial if it exists
				foreach(TutorialBase tut in AllTutorials)
				{
					if (tut.GetTutorialType() == Tutorial.FTUE_SelectFaction)
					{
						CompleteTutorial(tut);
						break;
					}
				}
			}
			else
			{
				Debug.Log("TutorialsManager:StartGame() - Todo list was null or it doesn't contain 'FTUE_SelectFaction'");
				FreshBeginning = false;
			}
		}
		
		GameDataManager.Instance.ResetData();
		UnitManager.Instance.ResetData();

		DeltaDNA.Singleton<GameManager>.Instance.LoadStuff();
		
		GUIManager.Instance.HideHUD();
		GUIManager.Instance.HideCurrentInGamePanel();
		
		// A fresh or forced start resets HUD unlocks and loads the fixed starting stronghold
		// scene; otherwise the player's own stronghold scene loads.
		if (FreshBeginning || ForcedStart)
		{
			FreshBeginning = true;
			HUDElement.ResetUnlocked();
			DeltaDNA.Singleton<GameManager>.Instance.LoadLevel("Human_Stronghold", LevelType.PLAYER_STRONGHOLD);
		}
		else
		{
			DeltaDNA.Singleton<GameManager>.Instance.LoadLevel(GameManager.GetPlayerStrongholdScene(), LevelType.PLAYER_STRONGHOLD);
		}
	}

	int destroyedBuildingAmount;

	public bool ForcedStart { get; set; }

	/// <summary>
	/// Destroyed buildings are only recorded while a tutorial is running. The counter keeps growing
	/// while the list is cleared between tutorials.
	/// </summary>
	internal void BuildingDestroyed( eBuildingType eBuildingType)
	{
		if (CurrentMode != Mode.IN_TUTORIAL)
			return;

		if (BuildingsDestroyed != null)
			BuildingsDestroyed.Add(eBuildingType);

		destroyedBuildingAmount++;
	}

	internal bool isBuildingDestroyed(eBuildingType eBuildingType)
	{
		// Maps the type to its enemy equivalent before the lookup, because destroyed buildings are
		// recorded as enemy types.
		return BuildingsDestroyed != null && BuildingsDestroyed.Contains(BuildingManager.GetEnemyBuildingType(eBuildingType));
	}

	internal int getDestroyedBuildingAmount()
	{
		return destroyedBuildingAmount;
	}

	/// <summary>
	/// Blocks further unlocking only while main-path tutorials remain and at least one blocker is
	/// already unlocked; for example, the first unlock is allowed and the second is not until the
	/// main path ends.
	/// </summary>
	internal bool IsBlockUnlockingAllowed()
	{
		if (AnyMainTutorialsLeftToDo() && BlockerManager.Instance != null && BlockerManager.Instance.AnyBlockersUnlocked())
			return false;

		return true;
	}
	
	internal bool IsConstructionAllowed(eBuildingType type, int level)
	{
		if (CurrentTutorial == null)
			return true;
		
		return CurrentTutorial.AllowConstruction(type, level);
	}
	
	internal GameObject SpawnEnemy(UnityEngine.Object res, Vector3 pos)
	{
		// Offsets the spawn by a random amount between -0.5 and 0.5 on x and z, so enemies spawned
		// at the same point do not overlap exactly.
		var go = Instantiate(res, pos + new Vector3(UnityEngine.Random.value - 0.5f, 0, UnityEngine.Random.value - 0.5f), Quaternion.identity) as GameObject;
		return go;
	}

}
