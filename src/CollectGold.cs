/*
 * Turns a rotating pickup above a Building into gold when the player releases a touch on it. Awake
 * hooks Collect to the inherited onRelease event, and OnDestroy unhooks it. Collect credits the
 * gold, plays a sound, spawns particles and starts MoveCoin. MoveCoin flies the pickup toward the
 * top-left of the screen and then destroys its GameObject.
 */
using System.Collections;
using UnityEngine;

public class CollectGold : TouchableObject
{
	/// <summary>
	/// Collect does nothing until the spawner sets this through OwnerBuilding.
	/// </summary>
	private Building ownerBuilding;
	public GameObject particleResource;

	public Building OwnerBuilding
	{
		get
		{
			return ownerBuilding;
		}
		set
		{
			ownerBuilding = value;
		}
	}

    public override void Start()
    {
        if (DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.IsHostile())
	    {
	        // On hostile levels only this component is removed, so the GameObject stays but can no
	        // longer be collected.
	        Destroy(this);
		    return;
	    }

        base.Start();

        Vector3 pos = cachedTransform.position;
        Collider cachedCollider1 = cachedCollider;
        // Lifts the pickup by the collider height plus one unit, so a 2-unit-tall collider raises
        // it 3 units.
        if (cachedCollider1)
            pos.y += 1f + cachedCollider1.bounds.size.y;
        cachedTransform.position = pos;
    }

	void Update()
	{
        // Unscaled time keeps the spin at 90 degrees per second even while Time.timeScale is 0.
        cachedTransform.Rotate(0f, 90f * Time.unscaledDeltaTime, 0f);
	}

    void Awake()
    {
        RegisterEvents();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        UnregisterEvents();
    }

    void RegisterEvents()
    {
        onRelease += Collect;
    }

    void UnregisterEvents()
    {
        onRelease -= Collect;
    }

	private void Collect(TouchableObject obj)
	{
		if (ownerBuilding != null &&
	       gameObject != null)
		{
			if (!BuildingManager.Instance.AreGoldStoragesFull())
			{
				// The amount AddGold returns, not the one RequestCollect asks for, drives the 3D
				// message and the mission stat.
				int collectedGold = DeltaDNA.Singleton<GameManager>.Instance.AddGold(ownerBuilding.RequestCollect(), false);
	            AudioManager.sharedInstance.PlaySound("SFX/pick_up_money");
				// Don't destroy right away or this wont work
				StartCoroutine(MoveCoin());
				
				Vector3 position = cachedTransform.position;
	            
				if (particleResource)
				{
					var go = Instantiate(particleResource, position, Quaternion.identity) as GameObject;
					if (go) 
					{
						go.transform.localScale *= 2f;
						if (go != null)
						{
		                    Destroy(go, 2f);
						}
					}
				}
				
				if (collectedGold > 0)
				{
					GUIManager.Instance.ShowCollectMessage3D(collectedGold, "Gold_128px", position, new Color(0.9294118f, 0.9568628f, 0.1333333f));
		            MissionManager.Instance.IncStat(MissionManager.StatsTypes.GOLD_COLLECTED, collectedGold);
	            }
	        }
	        else
	        {
	            string msg = Language.Get("TITANIUM_STORAGE_FULL", "Sheet1");
				GUIManager.Instance.ShowImportantMessage(msg, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
	        }
	    }
	}

	private Vector3 Vec3Lerp(Vector3 a, Vector3 b, float value)
	{
		return new Vector3(Mathf.Lerp(a.x, b.x, value), Mathf.Lerp(a.y, b.y, value), Mathf.Lerp(a.z, b.z, value));
	}
	
	IEnumerator MoveCoin()
	{
		bool bReachedTarget = false;
		Vector3 StartScreenPos = Camera.main.WorldToScreenPoint(cachedTransform.position);
		// The target is in screen pixels: x grows with the aspect ratio (about 89 at 16:9), y sits
		// 32 px below the top, and z places the point 8 units in front of the camera.
		Vector3 TargetScreenPos = new Vector3(Camera.main.aspect * 50f, Camera.main.pixelHeight - 32, 8f);
		float totalTime = 0.35f;
		float time = 1.0f;
		float refreshRate = 0.02f;

		while (!bReachedTarget)
		{
			// Each step adds 0.02/0.35 ≈ 0.057 to the lerp factor. By the 18th step 1 - time ≈
			// 1.03, Mathf.Lerp clamps it so the pickup sits exactly on the target, and the
			// distance check ends the loop.
			time -= refreshRate / totalTime;

			Vector3 ScreenPos = Camera.main.WorldToScreenPoint(cachedTransform.position);
			ScreenPos = Vec3Lerp(StartScreenPos, TargetScreenPos, 1 - time);
			cachedTransform.position = Camera.main.ScreenToWorldPoint(ScreenPos);

			if (Vector3.Distance(TargetScreenPos, ScreenPos) < 1.0f)
			{
				// Done!
				bReachedTarget = true;
			}
			yield return Yielders.Get(refreshRate);
		}

		if (particleResource)
		{
			Vector3 position = cachedTransform.position;
			
			var go = Instantiate(particleResource, position, Quaternion.identity) as GameObject;
			if (go) 
			{
				go.transform.localScale *= 2f;
				if (go != null)
				{
					Destroy(go, 2f);
				}
			}
		}
		
		// Destroying the GameObject runs OnDestroy, which removes the Collect handler.
		Destroy(gameObject);
	}
}
