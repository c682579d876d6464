/*
 * Records a level session as a ReplayRecord, uploads it when it qualifies, and plays a finished or
 * downloaded record back by running its timed events from a coroutine. StartRecording opens
 * m_CurrentRecord, RecordEvent appends to it, and StopRecording closes it and moves it into
 * m_ReplayRecord. LoadReplay fills m_ReplayRecord asynchronously from the server instead.
 * StartPlayback needs m_ReplayRecord set and no recording running; PlayLoop then executes events
 * as their timestamps pass and ends through StopPlayback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using ICSharpCode.SharpZipLib.Zip;
using System.Reflection;
using System.Linq;

////////////////////////////////////////////////////////////
////////////////////////////////////////////////////////////
//// ReplayManager
////////////////////////////////////////////////////////////
////////////////////////////////////////////////////////////

public class ReplayManager : MonoBehaviour
{
	/// <summary>
	/// Non-null exactly while a recording is in progress; IsRecording and most guards below depend
	/// on this.
	/// </summary>
	private ReplayRecord	m_CurrentRecord;
	/// <summary>
	/// Playback source: either the last finished recording or a downloaded replay.
	/// </summary>
	private ReplayRecord	m_ReplayRecord;
	/// <summary>
	/// Set by PlayLoop once the loading screen is gone and cleared by StopPlayback.
	/// </summary>
	private bool			m_Replaying       = false;
	/// <summary>
	/// Kept so RestartPlayback can stop the running loop before launching a new one.
	/// </summary>
	private Coroutine		m_PlayLoopRoutine = null;
	/// <summary>
	/// Server id of the last uploaded replay; empty until OnReplaySaved receives an insertId.
	/// </summary>
	private string			m_ReplayInsertId = string.Empty;

	public System.Action	OnReplayRestartCb;

	////////////////////////////////////////////////////////////

    private static ReplayManager s_Instance = null;

    public static ReplayManager Instance
    {
        get
        {
            return s_Instance;
        }
    }

	////////////////////////////////////////////////////////////

	internal string GetReplayInsertId()
	{
		return m_ReplayInsertId;
	}

	////////////////////////////////////////////////////////////
	////////////////////////////////////////////////////////////
	//// Singleton Creation
	////////////////////////////////////////////////////////////
	////////////////////////////////////////////////////////////

    private bool CreateSingleton()
    {
        // A second instance destroys its own GameObject and the first one stays registered.
        if (s_Instance != null)
        {
            Destroy(gameObject);
			return false;
        }
		
		// Survives scene loads so a record made in one level can be played in another.
		ToolKit.DontDestroyOnLoad(gameObject);
        s_Instance = this;
        
		return true;
    }

    private void Awake()
    {
		if(!CreateSingleton())
			return;
    }

	////////////////////////////////////////////////////////////
	////////////////////////////////////////////////////////////
	//// Recording
	////////////////////////////////////////////////////////////
	////////////////////////////////////////////////////////////

	internal void StartRecording()
	{
		Debug.Log(name + ": Recording starts.");
		
		m_CurrentRecord = new ReplayRecord();
		m_CurrentRecord.m_AttackerId   = GameManager.Instance.PlayerId;
		m_CurrentRecord.m_AttackerName = GameManager.Instance.PlayerName;
		m_CurrentRecord.m_VictimId     = GameManager.Instance.CurrentLevel.PlayerId;
		m_CurrentRecord.m_VictimName   = GameManager.Instance.CurrentLevel.PlayerName;
		m_CurrentRecord.m_SceneName    = BuildScenes.Instance.GetSceneNameByID(GameManager.Instance.CurrentLevel.LevelIdx);
		m_CurrentRecord.m_LevelType    = GameManager.Instance.CurrentLevel.LevelType;
		m_ReplayInsertId               = string.Empty;
	}

	////////////////////////////////////////////////////////////

	internal void StartEventTimer()
	{
		if(IsRecording() == false)
		{
			Debug.LogWarning(name + ": Tried to start event timer but not recording!");
			return;
		}
		
		m_CurrentRecord.StartEventTimer();
	}
	
	////////////////////////////////////////////////////////////

	internal bool IsEventTimerRunning()
	{
		return m_CurrentRecord == null ? false : m_CurrentRecord.IsEventTimerRunning();
	}

	////////////////////////////////////////////////////////////

	internal bool IsRecording()
	{
		return m_CurrentRecord != null;
	}

	////////////////////////////////////////////////////////////

	internal void StopRecording(bool bWon)
	{
		if(IsRecording() == false)
		{
			return;
		}

		Debug.Log(name + ": Recording ends.");
		// Appended before the save check so the end marker is both saved and counted in
		// GetEventCount.
		RecordEvent(new EndEvent());
		m_CurrentRecord.m_AttackerWon = bWon;

		if(ShouldSaveRecording())
			SaveRecording();
		else
			Debug.Log(name + ": Not worth saving.");

		// The finished record becomes playable at once, whether or not it was uploaded.
		m_ReplayRecord = m_CurrentRecord;
		m_CurrentRecord = null;
	}
	
	////////////////////////////////////////////////////////////

	private bool ShouldSaveRecording()
	{
		if(IsRecording() == false)
		{
			return false;
		}

		// Only stronghold levels are worth keeping.
		if(m_CurrentRecord.m_LevelType != LevelType.ENEMY_STRONGHOLD && m_CurrentRecord.m_LevelType != LevelType.FRIEND_STRONGHOLD)
		{
			return false;
		}
		
		// The EndEvent is counted here, so a session with only two recorded events, e.g. one
		// action plus the end marker, is dropped.
		if(m_CurrentRecord.GetEventCount() <= 2)
			return false;
		
		if(m_CurrentRecord.m_Duration < 10)
			return false;
		
		return true;
	}

	private void SaveRecording()
	{
		Debug.Log(name + ": SAVING");
		JALROTIA_JSONObject recording = m_CurrentRecord.Save();
		recording.AddField("AttackId", RaidManager.Instance.GetLastAttackId());

		// When uploads are disabled the record is still kept locally by StopRecording.
		if(NetworkManager.ReplaysEnabled)
		{
			NetworkManager.Instance.SecureRequest(
				new UrlRequest(
					"/replay/" + GameManager.Instance.PlayerId,
					new Hashtable() {
						{ "data", recording.Print(false) }
					},
					OnReplaySaved
				)
			);
		}
			
		// Cleared so GetReplayInsertId stays empty until the server answers.
		m_ReplayInsertId = string.Empty;
	}

	private void OnReplaySaved(string data)
	{
		JALROTIA_JSONObject dataJSON = new JALROTIA_JSONObject(data);
		if(dataJSON.HasField("insertId"))
		{
			m_ReplayInsertId = dataJSON["insertId"].str;
		}
        // Without an insertId in the response, the empty id is written onto the record.
        // m_ReplayRecord is the just-saved record unless a LoadReplay replaced it before the reply
        // arrived.
        if (m_ReplayRecord != null)
            m_ReplayRecord.m_Id = m_ReplayInsertId;
		Debug.Log(name + ".OnReplaySaved() Replay saved with id " + m_ReplayInsertId);
	}

	////////////////////////////////////////////////////////////

	internal void RecordEvent(ReplayEvent replayEvent)
	{
		if(IsRecording() == false)
		{
			Debug.LogWarning(name + ".RecordEvent() Received event while not recording!");
			return;
		}
		m_CurrentRecord.RecordEvent(replayEvent);
	}

	////////////////////////////////////////////////////////////
	////////////////////////////////////////////////////////////
	//// Loading
	////////////////////////////////////////////////////////////
	////////////////////////////////////////////////////////////

	internal void LoadReplay(string replayId)
	{
		// Cleared first so IsAnyReplayLoaded and StartPlayback see no record until the response is
		// parsed.
		m_ReplayRecord = null;
		NetworkManager.Instance.Request(new UrlRequest("/replaydata/" + replayId, null, OnReplayDataReceived));
	}

	private void OnReplayDataReceived(string data)
	{
		JALROTIA_JSONObject dataJSON = new JALROTIA_JSONObject(data);
		if(dataJSON != null)
		{
			m_ReplayRecord = new ReplayRecord();
			// A record that fails to load is discarded, leaving no replay loaded.
			if(m_ReplayRecord.Load(dataJSON) == false)
			{
				m_ReplayRecord = null;
                Debug.LogError(name + "OnReplayDataReceived() Failed to Load!");
			}
		}
	}
	
	////////////////////////////////////////////////////////////
	////////////////////////////////////////////////////////////
	//// Getters
	////////////////////////////////////////////////////////////
	////////////////////////////////////////////////////////////

	internal ReplayRecord GetActiveRecording()
	{
		// Returns the live record during recording, otherwise the finished or loaded one, which
		// may be null.
		if(IsRecording())
			return m_CurrentRecord;
		else
			return m_ReplayRecord;
	}

	////////////////////////////////////////////////////////////

	internal bool IsReplaying()
	{
		if(m_Replaying)
		{
			return true;
		}

        // Being in a REPLAY level also counts, which covers the time before PlayLoop sets
        // m_Replaying, such as while the loading screen is up.
        if (GameManager.Instance != null && GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.REPLAY)
        {
            return true;
        }

		return false;
	}

	////////////////////////////////////////////////////////////

	internal bool IsAnyReplayLoaded()
	{
		return (m_ReplayRecord != null);
	}

	////////////////////////////////////////////////////////////

	internal bool IsReplayLoaded(string replayId)
	{
		return (m_ReplayRecord != null && m_ReplayRecord.m_Id == replayId);
	}

	////////////////////////////////////////////////////////////

	internal string GetPlaybackSceneName()
	{
		if(m_ReplayRecord == null)
		{
			return string.Empty;
		}

		return m_ReplayRecord.m_SceneName;
	}	

	/// <summary>
	/// Whole seconds left, rewritten every frame by PlayLoop.
	/// </summary>
	private int m_PlaybackTimeLeft;
	internal int GetPlaybackTimeLeft()
	{
		if(!m_Replaying)
		{
			return 0;
		}
		return m_PlaybackTimeLeft;
	}


	////////////////////////////////////////////////////////////
	////////////////////////////////////////////////////////////
	//// Playback
	////////////////////////////////////////////////////////////
	////////////////////////////////////////////////////////////

	internal void StartPlayback()
	{
		if(IsRecording() || m_ReplayRecord == null)
		{
			Debug.LogWarning(name + ": Can't start playback right now.");
			return;
		}
		
		m_PlayLoopRoutine = StartCoroutine(PlayLoop());
	}
	
	////////////////////////////////////////////////////////////

	private IEnumerator PlayLoop()
	{
		if(m_ReplayRecord.GetEventCount() <= 0)
		{
			Debug.LogWarning(name + ".PlayLoop() Nothing to play");
			yield break;
		}
		m_ReplayRecord.Reset();

        
        // Target count compared with the number of executed SpawnBuildingEvents to tell when all
        // buildings are in place.
        int buildingAmount = m_ReplayRecord.GetEventCountByType();

        // Waits for the loading screen plus one more frame so event time zero starts once the
        // scene is shown.
        while (GUIManager.Instance.loadingSreenIsOn)
        {
            yield return null;
        }
        yield return null;

		Debug.Log(name + ": Starting Playback of " + m_ReplayRecord.GetEventCount() + " Events.");
		m_Replaying = true;
		
		float fTime = 0;
		float fStartTime = Time.time;
		
		int idx = 0;
		ReplayEvent currentEvent = m_ReplayRecord.GetEvent(idx);
		// These counts last the whole playback, so the loaded callback fires once the last building
		// spawn is reached, however many frames the spawns take.
		int buildingCount = 0;
		bool buildingsSpawned = false;
		bool buildingsSpawningNotified = false;
		while(true)
		{
			fTime = Time.time - fStartTime;
			// Truncated to an int: a duration of 60 with 12.7 elapsed gives 47.
			m_PlaybackTimeLeft = (int)(m_ReplayRecord.m_Duration - fTime);
			
			// Runs every event whose timestamp has passed, so several can fire in one frame; the
			// m_Replaying check stops the batch if playback is stopped midway.
			while((currentEvent != null) && (currentEvent.m_Time < fTime) && m_Replaying)
			{
				currentEvent.Execute();

                if (currentEvent is SpawnBuildingEvent)
                {
                    buildingCount++;
                    // With a target of zero no increment ever matches, so the buildings-loaded
                    // callback never fires.
                    if (!buildingsSpawned && buildingCount == buildingAmount)
                    {
                        buildingsSpawned = true;
                    }
                }

                if (buildingsSpawned && !buildingsSpawningNotified)
                {
                    // Passes true unless the current level is PLAYER_STRONGHOLD; notified once per
                    // playback.
                    if(BuildingManager.onBuildingsLoadedReplay != null && GameManager.Instance.CurrentLevel != null)
                        BuildingManager.onBuildingsLoadedReplay(GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD);
                    buildingsSpawningNotified = true;
                }



				idx++;
				currentEvent = m_ReplayRecord.GetEvent(idx);
			}
			
			// Ends when GetEvent returns null past the last event or playback was stopped
			// elsewhere.
			if(currentEvent == null || !m_Replaying)
				break;
			
			yield return null;
		}
		
		m_PlaybackTimeLeft = 0;
		Debug.Log(name + ": End of playback loop");
		StopPlayback();
	}
	
	////////////////////////////////////////////////////////////
	
	private void StopPlayback()
	{
		// Repeated calls do nothing; the first one restores normal speed and refreshes the speed
		// button label.
		if(m_Replaying)
		{
			m_Replaying = false;
			GameManager.Instance.SpeedFactor = 1;
			ReplaySpeedButton replaySpeedButton = FindObjectOfType<ReplaySpeedButton>();

			if(replaySpeedButton != null)
			{
				replaySpeedButton.UpdateLabel();
			}

			Debug.Log(name + ": Playback ends.");
		}
	}
	
	////////////////////////////////////////////////////////////
	
	internal void RestartPlayback()
	{
		Debug.Log(name + ".RestartPlayback() *********** RESTART **********");

		// Reset playback state
		StopPlayback();
		// Stopping the old coroutine prevents two loops executing events on the same record.
		if(m_PlayLoopRoutine != null)
			StopCoroutine(m_PlayLoopRoutine);
		m_PlayLoopRoutine = null;

		// Clean existing functional objects that we know about
		object[] existingBSa = 		FindObjectsOfType(typeof (BaseSoldierAI));		foreach(BaseSoldierAI obj 	in existingBSa) 	Destroy(obj.gameObject);	//units
		// Removes units, buildings, rubble and pickups made by earlier events so the replay
		// respawns into an empty scene.
		object[] existingBa = 		FindObjectsOfType(typeof (Building));			foreach(Building obj 		in existingBa) 		Destroy(obj.gameObject);		//buildings
		object[] existingRa = 		FindObjectsOfType(typeof (Rubble));				foreach(Rubble obj 			in existingRa) 		Destroy(obj.gameObject);	//rubble
		object[] existingPa = 		FindObjectsOfType(typeof (Pickup));				foreach(Pickup obj 			in existingPa) 		Destroy(obj.gameObject);	//pickups

        // Reset speedfactor back to normal to match with restart playback
        GameManager.Instance.SpeedFactor = 1;

        // Start playing again from the beginning
		StartPlayback();
        // Fired after StartPlayback, even if StartPlayback refused to start.
        if (OnReplayRestartCb != null)
            OnReplayRestartCb();
	}

	/// <summary>
	/// Unity calls this after a scene load; stopping here also makes a running PlayLoop exit on its
	/// next check of m_Replaying.
	/// </summary>
	private void OnLevelWasLoaded(int level)
	{
		if(m_Replaying)
		{
			Debug.Log(name + ": End of playback because level changed.");
			StopPlayback();
		}
	}
}
