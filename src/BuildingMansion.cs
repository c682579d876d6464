/*
 * Mansion building that reports its gold and rum storage from its Data. In the player's stronghold
 * it can also carry a bouncing on-screen mission marker that follows it. The value getters feed a
 * storage bar: the minimum is 0, the maximum is the gold storage space and the current value is
 * the gold amount. The value text fills {X} and {Y} with those same two numbers.
 * ShowMissionIndicator creates the marker through GUIManager, LateUpdate moves it to the
 * building's screen position each frame, and OnDisable or ShowMissionIndicator(false) destroys it;
 * the missionIndicator field is the state these share.
 */
using UnityEngine;

public class BuildingMansion : Building 
{
    public GameObject missionIndicatorEffect;
	public float MissionIndicatorHeight = 5.5f;
    private GameObject missionIndicator;
	
	/// <summary>
	/// True while a marker object exists, whether or not it is currently active.
	/// </summary>
	public bool missionIndicatorVisible() {
        return missionIndicator != null;
	}
	

    // ----------------------

    public override string GetValueString()
    {
        // Example: 300 gold with 1000 storage space gives the STORAGE_SPACE text with {X} set to
        // 300 and {Y} set to 1000.
        return Language.Get("STORAGE_SPACE", "Buildings").Replace("{X}", Data.GoldAmount.ToString()).Replace("{Y}", Data.GetGoldStorageSpace(true).ToString());
    }

    public override float GetValueMin()
    {
        return 0;
    }

    public override float GetValueMax()
    {
        return Data.GetGoldStorageSpace(true);
    }

    public override float GetValueCurrent()
    {
        return Data.GoldAmount;
	}

	//---------------------------

	public override bool HasGoldStorageSpace()
	{
		return true;
	}

	public override int GetGoldStorageMaxSpace()
	{
		return Data.GetGoldStorageSpace(true);
	}

	public override int GetGoldStorageSpaceLeft()
	{
		// Example: 1000 space holding 300 gold leaves 700. The result is not clamped.
		return Data.GetGoldStorageSpace(true) - Data.GoldAmount;
	}

	public override int GetGoldAmountInStorage()
	{
		return this.Data.GoldAmount;
	}

	//---------------------

	public override bool HasRumStorageSpace()
	{
		return true;
	}

	public override int GetRumStorageMaxSpace()
	{
		return Data.RumStorageSpace;
	}

	public override int GetRumStorageSpaceLeft()
	{
		// Same calculation as the gold case, using RumStorageSpace and RumAmount.
		return Data.RumStorageSpace - Data.RumAmount;
	}

	public override int GetRumAmountInStorage()
	{
		return Data.RumAmount;
    }

    public override void Start()
    {
        base.Start();
        // Runs after base.Start, so it overrides whatever culling setting the base setup leaves.
        AllowAnimationCulling = false;
    }
	
	public override void OnDisable() 
    {
        base.OnDisable();

		// Destroying the marker and nulling the field means a later ShowMissionIndicator(true)
		// builds a fresh marker instead of holding a reference to a destroyed object.
		if( missionIndicator != null )
		{
			Destroy( missionIndicator );
            missionIndicator = null;
		}
	}
	
	protected override void LateUpdate()
	{
        base.LateUpdate();

        // Inactive markers are skipped. The point MissionIndicatorHeight units above the
        // building's pivot is projected to the screen, and the marker takes its x and y with z
        // kept at 0.
        if (missionIndicator != null && missionIndicator.activeSelf)
		{
			Vector3 pos = cachedTransform.position;
            Vector3 posS = ToolKit.GetPositionOnScreen(pos + Vector3.up * MissionIndicatorHeight);
			missionIndicator.transform.localPosition = new Vector3( posS.x, posS.y, 0);
		}
	}

	internal void ShowMissionIndicator(bool show) {
		// Only the player's stronghold, or no loaded level at all, gets the marker; any other level type
		// returns before showing or hiding.
		if (GameManager.Instance != null && GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD) {
			return;
		}
		
        if( show == true )
        {
            // The marker is created only once. Repeated show calls reuse it and only reactivate it
            // below.
            if( missionIndicator == null )
            {
                missionIndicator = GUIManager.Instance.AddMissionIndicator();
                if(missionIndicator)
            	{
            		MissionIndicator indicator = missionIndicator.GetComponent<MissionIndicator>();
            		if(indicator)
            		{
            			// Gives the marker component a link back to this building.
            			indicator.Building = this;
            		}

					// Reuses the prefab's TweenScale if it has one, otherwise adds one. The tween
					// is set to pulse between scale 0.85 and 1.25 over one second in ping-pong
					// with bounce easing.
					TweenScale tWScale = null;
					tWScale = missionIndicator.GetComponent<TweenScale>();			
					if(tWScale == null)
					{
						tWScale = missionIndicator.AddComponent<TweenScale>();
					}
					if(tWScale != null)
					{
						tWScale.from = new Vector3(0.85f, 0.85f, 0.85f);
						tWScale.to = new Vector3(1.25f, 1.25f, 1.25f);;
						tWScale.duration = 1f;
						tWScale.style = UITweener.Style.PingPong;
						tWScale.method = UITweener.Method.BounceOut;
						tWScale.ResetToBeginning();
						tWScale.enabled = true;
						// Each marker gets a random 0.5 to 1 second start delay, so markers
						// created together do not pulse in step.
						tWScale.delay = Random.Range(0.5f,1f);
					}

            	}
            }
			// Also runs when the marker already existed, so a marker that was deactivated is shown
			// again.
			if (!NGUITools.GetActive(missionIndicator)) {
				NGUITools.SetActive(missionIndicator, true);
			}
        }
        else
        {
            // Hiding destroys the marker outright rather than deactivating it.
            if (missionIndicator != null)
            {
				Destroy(missionIndicator);
				missionIndicator = null;
            }
        }
    }

}
