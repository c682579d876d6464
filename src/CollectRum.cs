/*
 * Collects rum from a BuildingDistillery when the player releases a touch on this rotating pickup.
 * Awake hooks Collect to the inherited onRelease event, and OnDestroy unhooks it. Collect credits
 * the rum through the GameManager, plays a sound, spawns particles and starts MoveCoin. MoveCoin
 * flies the pickup toward a point near the top of the screen and destroys the GameObject when it
 * arrives.
 */
using System.Collections;
using UnityEngine;

public class CollectRum : TouchableObject
{
	private BuildingDistillery ownerBuilding;
	public GameObject particleResource;

	public BuildingDistillery OwnerBuilding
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
	        // On hostile levels only this component is removed, leaving a pickup that cannot be
	        // collected.
	        Destroy(this);
		    return;
	    }

	    base.Start();

	    if (gameObject != null)
	    {
		    Vector3 position = gameObject.transform.position;
		    // This pickup lifts by the collider height plus two units and grows 1.5 times, so a
		    // 1-unit collider raises it 3 units. It expects a Collider on the same GameObject.
		    position.y += 2f + gameObject.GetComponent<Collider>().bounds.size.y;
		    gameObject.transform.position = position;
		    gameObject.transform.localScale *= 1.5f;
	    }
    }

	void Update()
	{
		if (gameObject != null)
		{
            // Scaled delta time, so the spin stops whenever Time.timeScale is 0.
            gameObject.transform.Rotate(0f, 90 * Time.deltaTime, 0f);
		}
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
            // With full rum storage nothing is credited and the pickup remains; the player only
            // sees the storage message.
            if (!BuildingManager.Instance.AreRumStoragesFull())
            {
                // The value AddRum returns, not the requested amount, feeds the 3D message and the
                // RUM_COLLECTED stat.
                int collectedPlasma = DeltaDNA.Singleton<GameManager>.Instance.AddRum(ownerBuilding.RequestCollect(), false);
                // Don't destroy right away or this wont work
                StartCoroutine(MoveCoin());

				AudioManager.sharedInstance.PlaySound("SFX/collect_rum");
				
	            if (particleResource)
	            {
					Vector3 position = gameObject.transform.position;
	                GameObject rumParticle = Instantiate(particleResource, position, Quaternion.identity) as GameObject;
					if (rumParticle) 
					{
						if (rumParticle != null)
						{
		                     Destroy(rumParticle, 2f);
						}
	                }
                }
				
				if (collectedPlasma > 0)
				{
					GUIManager.Instance.ShowCollectMessage3D(collectedPlasma, "Rum_128px", cachedTransform.position, new Color(0.9176471f, 0.3960784f, 0.03921569f));
		            MissionManager.Instance.IncStat(MissionManager.StatsTypes.RUM_COLLECTED, collectedPlasma);
	            }
	        }
	        else
	        {
	            string msg = Language.Get("PLASMA_STORAGE_FULL", "Sheet1");
				GUIManager.Instance.ShowImportantMessage(msg, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
	        }
	    }
	}
	
	// Helpers
	
	private Vector3 Vec3Lerp(Vector3 a, Vector3 b, float value)
	{
		return new Vector3(Mathf.Lerp(a.x, b.x, value), Mathf.Lerp(a.y, b.y, value), Mathf.Lerp(a.z, b.z, value));
	}
	
	IEnumerator MoveCoin()
	{
		bool bReachedTarget = false;
        Vector3 StartScreenPos = Camera.main.WorldToScreenPoint(transform.position);
        // The target x is the aspect ratio times 400 px, about 711 at 16:9, so rum flies much
        // further right than gold. The target y is 32 px below the top of the screen.
        Vector3 TargetScreenPos = new Vector3(Camera.main.aspect * 400f, Camera.main.pixelHeight - 32, 8f);
	    float totalTime = 0.35f;
	    float time = 1.0f;
	    float refreshRate = 0.02f;

	    while (!bReachedTarget)
	    {
		    // The lerp factor grows by 0.02/0.35 ≈ 0.057 per step and Mathf.Lerp clamps it at 1,
		    // so the pickup reaches the target within 18 steps.
		    time -= refreshRate / totalTime;

			Vector3 ScreenPos = Camera.main.WorldToScreenPoint(transform.position);
	        ScreenPos = Vec3Lerp(StartScreenPos, TargetScreenPos, 1 - time);
		    transform.position = Camera.main.ScreenToWorldPoint(ScreenPos);
		    
		    if (Vector3.Distance(TargetScreenPos, ScreenPos) < 1.0f)
		    {
				// Done!
				bReachedTarget = true;
			}
	        yield return Yielders.Get(refreshRate);
		}

	    if (particleResource)
	    {
			Vector3 position = gameObject.transform.position;
	        GameObject rumParticle = Instantiate(particleResource, position, Quaternion.identity) as GameObject;
			if (rumParticle) 
			{
				if (rumParticle != null)
				{
		             Destroy(rumParticle, 2f);
				}
            }
        }

		// OnDestroy then runs and removes the onRelease handler.
		Destroy(gameObject);
	}
}
