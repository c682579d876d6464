using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

using DeltaDNA;

[SelectionBase]
public class Building : TouchableObject
{
	/// <summary>
	/// Clip names for the legacy Animation component. animIdleAlt is the fallback idle for models
	/// without an "Idle" clip, and every idle lookup in this class tries animIdle first and
	/// animIdleAlt second.
	/// </summary>
	public const string animIdle = "Idle";
	public const string animIdleAlt = "Take 001";
	public const string animClick = "Selected";
	public const string animEvent = "Random_Event01";
	public const string animTraining = "Training";
	public const string animTrainingDone = "Training_Complete";
	public const string animShoot = "Shoot";

	/// <summary>
	/// Registry shared by all buildings. AddInstance and RemoveInstance keep it in step with
	/// allInstancesGameObjects, and ClearInstances sets both to null. The properties then rebuild
	/// empty lists on first access.
	/// </summary>
	protected static List<Building> allInstances;
	public static List<Building> AllInstances
	{
		get
		{
			if (allInstances == null)
			{
				allInstances = new List<Building>();
			}
			return allInstances;
		}
	}

	protected static List<GameObject> allInstancesGameObjects;
	public static List<GameObject> AllInstancesGameObjects
	{
		get
		{
			if (allInstancesGameObjects == null)
			{
				allInstancesGameObjects = new List<GameObject>();
			}
			return allInstancesGameObjects;
		}
	}

	// This function should add the instance to the static array if you need one.
	protected static void AddInstance( Building item )
	{		
		// Both lists are created here because ClearInstances may have set them to null. A building
		// that is already registered is ignored, so disabling and re-enabling it still leaves
		// exactly one entry in each list.
		if( allInstances == null )
		{
			allInstances = new List<Building>(  );
		}
		if( allInstancesGameObjects == null )
		{
			allInstancesGameObjects = new List<GameObject>();
		}
		if( allInstances.Contains( item ) )
		{
			return;
		}

		allInstances.Add( item );
		allInstancesGameObjects.Add( item.gameObject );
	}

	/// <summary>
	/// Returns the GameObject of the first registered building of the given type, in registration
	/// order. Destroyed entries are skipped, and the result is null when no building matches.
	/// </summary>
	public static GameObject GetGameobjectOfBuildingType(eBuildingType type)
	{
		foreach(Building building in AllInstances)
		{
			if(building != null && building.buildingType == type && building.cachedGameObject != null)
			{
				return building.cachedGameObject;
			}
		}
		return null;
	}

	/// <summary>
	/// Runs from both OnDisable and OnDestroy, so the same building can arrive here twice. The list
	/// part is guarded by the Contains check, so a second call changes neither list.
	/// </summary>
	protected static void RemoveInstance( Building item )
	{
		if( item == null )
		{
			return;
		}

		// A building that leaves before it is placed, or before its construction has started, is
		// withdrawn on the server at once. Gift barrels and special gifts use their own endpoints,
		// and other own buildings use BuildingRemoveRequest. Enemy and evil-camp buildings send
		// nothing.
		if(NetworkManager.Instance)
		{
			if( !item.Placed || !item.buildingStarted )
			{
				if( item.Data != null && NetworkManager.Instance != null )
				{
					if(item.buildingType == eBuildingType.GIFT_BARREL)
					{
						NetworkManager.Instance.RequestImmediate(new UrlRequest("/removegiftbarrel", new Hashtable { { "id", item.Data.Id } }));
					}
					else if(item.buildingType == eBuildingType.SPECIAL_GIFT)
					{
						NetworkManager.Instance.RequestImmediate(new UrlRequest("/removespecialgift", new Hashtable { { "id", item.Data.Id } }));
					}
					else if(!item.evilCampBuilding && !item.enemyBuilding)
					{
						NetworkManager.Instance.RequestImmediate(new BuildingRemoveRequest(string.Empty, new Hashtable { { "id", item.Data.Id } } ) );
					}
				}
			}
		}

		if( allInstances == null )
		{
			return;
		}

		if( !allInstances.Contains( item ) )
		{
			return;
		}

		allInstances.Remove( item );

		// The GameObject list is matched through cachedGameObject, not by index, because the two
		// lists are only kept in step by adding and removing the same building.
		if(item.cachedGameObject != null)
		{
			allInstancesGameObjects.Remove( item.cachedGameObject );
		}
	}

	/// <summary>
	/// The lists are replaced rather than cleared, so code still holding the old lists keeps their
	/// contents. The next access through AllInstances or AllInstancesGameObjects starts from empty
	/// lists.
	/// </summary>
	public static void ClearInstances()
	{
		allInstances = null;
		allInstancesGameObjects = null;
	}

	/**********************************************/

	public static bool BuildingColliderTest(Building target)
	{
		// Returns true only when the target has a collider and its world bounds overlap no other
		// registered building's collider bounds. Axis-aligned bounds are compared, so a rotated
		// footprint is tested by its enclosing box. A null target or a missing collider gives
		// false.
		if(target == null)
		{
			return false;
		}

		Collider myCollider = target.cachedCollider;
		if (myCollider == null)
		{
			return false;
		}

		for (int i = 0; i < AllInstances.Count; i++)
		{
			Building building = AllInstances[i];
			if (!building)
			{
				continue;
			}

			if (building == target)
			{
				continue;
			}

			Collider curCollider = building.cachedCollider;
			if (!curCollider)
			{
				continue;
			}

			if (curCollider.bounds.Intersects(myCollider.bounds))
			{
				return false;
			}
		}

		return true;
	}

	public static void SetRangeIndicatorActive( bool value )
	{		
		// Decides which buildings get the new indicator state. If any building being moved is a
		// shield generator, or otherwise the radial menu's selected building is one, only shield
		// generators are changed. Otherwise every registered building is changed. Example:
		// dragging a shield generator with value true shows only shield-generator ranges.
		bool placingShieldGenerator = false;
		bool isSelecting = false;
		if (BuildingManager.Instance != null && BuildingManager.Instance.MovedBuildings.Count > 0)
		{
			// The count is read once before the loop starts. If BuildingManager disappears during
			// the loop, the method returns without touching any indicator.
			for (int i = BuildingManager.Instance.MovedBuildings.Count, j = 0; j < i; j++)
			{
				if (BuildingManager.Instance == null)
				{
					return;
				}

				if( BuildingManager.IsShieldGenerator( BuildingManager.Instance.MovedBuildings[j].buildingType ) )
				{
					placingShieldGenerator = true;
				}
			}
		}

		if( placingShieldGenerator == false && RadialMenu.current != null && RadialMenu.current.SelectedBuilding != null && BuildingManager.IsShieldGenerator( RadialMenu.current.SelectedBuilding.buildingType ) )
		{
			isSelecting = true;
		}

		for( int i = 0, cnt = AllInstances.Count; i < cnt; i++ )
		{
			Building building = AllInstances[i];
			if (building)
			{
				if( ( placingShieldGenerator || isSelecting ) && !BuildingManager.IsShieldGenerator( building.buildingType ) )
				{
					continue;
				}
				building.ShowRangeIndicator( value );
			}
		}
	}

	/// <summary>
	/// An infinite radius means any registered building can be returned, and null comes back only
	/// when the registry is empty.
	/// </summary>
	public static Building GetClosestBuilding( Vector3 position )
	{
		return GetClosestBuilding( position, float.PositiveInfinity );
	}

	public static Building GetBuildingByID(string id)
	{
		// Linear search on data.Id; the first match wins. Buildings without data are skipped, so
		// an id that exists only on the server gives null.
		for (int i = 0; i < AllInstances.Count; i++)
		{
			if(AllInstances[i].data != null)
			{
				if(AllInstances[i].data.Id == id)
				{
					return AllInstances[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Distance is measured on the ground plane (x, z) from each building's cached position field,
	/// not its transform. Every hit shrinks the search radius to that distance, so the building
	/// kept last is the nearest, and the strict less-than keeps the earlier one on a tie. Example:
	/// radius 5 and buildings at 3 and then 2 units: 3 is kept, then 2 &lt; 3 replaces it.
	/// </summary>
	public static Building GetClosestBuilding( Vector3 position, float fClosestDistance )
	{
		Building closestBuilding = null;

		for (int i = 0; i < AllInstances.Count; i++)
		{
			Building building = AllInstances[i];

			Vector2 buildingPos = new Vector2(building.position.x, building.position.z );
			Vector2 originPos = new Vector2(position.x, position.z );
			float sqrMagn       = ( buildingPos - originPos ).sqrMagnitude;
						
			if( sqrMagn < fClosestDistance * fClosestDistance  )
			{
				closestBuilding  = building;
				fClosestDistance = Mathf.Sqrt( sqrMagn );
			}
		}

		return closestBuilding;
	}

	public static Building GetBuilding(eBuildingType type)
	{
		// Scans in registration order, and the implicit bool skips Unity objects that have already
		// been destroyed.
		for (int i = 0; i < AllInstances.Count; i++)
		{
			Building building = AllInstances[i];
			if (!building)
			{
				continue;
			}

			if (building.buildingType == type)
			{
				return building;
			}
		}
		return null;
	}

	public static Building GetBuilding(eBuildingType type, int minimumLevel)
	{
		// Same scan as GetBuilding(type), but a building must also have Level of at least
		// minimumLevel. A building under construction is level 0, so it only matches when
		// minimumLevel is 0 or less.
		for (int i = 0; i < AllInstances.Count; i++)
		{
			Building building = AllInstances[i];
			if (!building)
			{
				continue;
			}

			if (building.buildingType == type && building.Level >= minimumLevel)
			{
				return building;
			}
		}
		return null;
	}

	public static List<Building> GetAllBuildingsByType(eBuildingType type)
	{
		// A new list is built on every call, so callers may change it freely. The result is empty
		// when nothing matches.
		List<Building> result = new List<Building>();

		for (int i = 0; i < AllInstances.Count; i++)
		{
			Building building = AllInstances[i];
			if (building.buildingType == type)
				result.Add(building);
		}

		return result;
	}

	public static bool GetBuildingsInRange( out List<Building> result, Vector3 position, float range )
	{
		// Each building's distance is taken from position to the nearest point of its collider
		// bounds, measured in 2D, so a large building counts as soon as any edge is in range. A
		// building without a collider falls back to its transform position. Exactly at range is
		// excluded. The list is always non-null, and the return value reports whether it is
		// non-empty.
		result = new List<Building>();

		float sqrRange = range * range;

		for (int i = 0; i < AllInstances.Count; i++)
		{
			Building building = AllInstances[i];
			if (building == null)
			{
				continue;
			}

			float sqrDist = ToolKit.SqrDistance2D( position, building.ClosestPointOnBounds( position ) );
			if( sqrDist < sqrRange )
			{
				result.Add( building );
			}
		}
		return result.Count > 0;
	}

	/**********************************************************************************/

	//Define building type specific settings:
	[Header("Building Info")]
	public eBuildingType buildingType;                      // This is probably what the main-script (i.c. BuildingManager.cs or HotspotManager.cs) is searching for.
	public eEventType buildingEvent;

	[Header("Collisions")]
	public LayerMask BuildCollisionLayer;					// This will be important for the visuals of building into the environment (and cause we cannot build into water stuff).

	[Header("Icons")]
	public string IconName;                                 // We need to set almost everything manually, cause naming could be a bit awkward.
	public string IconAtlasName;

	[Header("GUI prefab locations")]
	public string guiPrefabPath1;                           // Having more than 1(2?)these gui scenes is maybe of use to vary buildings with more than 2 Tabs (i.c. Collector, Producer, Builder, Carer and Singler).
	public string guiPrefabPath2;
	public string guiPrefabPath3;

	[Header("Particles")]
	private GameObject destroyedParticle;
	public GameObject DestructionParticle;
	public GameObject ConstructionHighlight;
	public GameObject ConstructionFinishedEffect;
	/// <summary>
	/// Loaded once, by the first Start outside a friend stronghold, and shared by every building
	/// that has no DestructionParticle of its own.
	/// </summary>
	private static GameObject DefaultDestructionParticles;

	[Header("Sounds")]
	public AudioClip constructionSound;
	public AudioClip activationSound;
	public List<string> AttackSounds;

	/// <summary>
	/// Record stored through BuildingManager. HasData gates Update, and UpdateData copies this
	/// component's state into it.
	/// </summary>
	protected BuildingData data;
	private bool placed;
	protected Collider _aiCollider;

	[System.NonSerialized]
	public bool enemyBuilding;                              // for recognition of own or enemy building via enemyBuilding == true/false.
	protected bool friendBuilding;
	protected bool evilCampBuilding;

	[Header("Level")]
	public string[] levelPrefabsString;                     // These strings will tell the script where to find the "Model/Prefab" when the building levels up. So first level is placeholder (construction yard) prefab, the latter are more like the real level prefabs.
	public float levelRotation;

	[System.NonSerialized]
	public Vector3 position;
	[System.NonSerialized]
	public Vector3 originalPosition;

	[Header("Miscellaneous")]
	public Animation anim;
	public bool buildingStarted;
	private GameObject upgradeIndicator;
	protected bool canPlace;
	private bool m_bDestroyed;

	public eBuildingClass buildingClass = eBuildingClass.GENERIC; // This may be useful for grouping the buildings and add functionality to it (attackable, stunaffectable, movable, etc.).

	public string destructionSound = "SFX/building_destroyed_wood_0";
	public bool showIcon = true;

	/// <summary>
	/// Vertex ranges that Highlight recolours. CalculateNormals fills it, and
	/// ClearInvalidMeshColorIndices removes entries whose meshes were destroyed.
	/// </summary>
	private List<ColorIndices> colorIndices = new List<ColorIndices>();
	public int evilLevel = 1;                               // temporary evil building level

	public bool LoadFromAssetBundle = true;
	protected bool AllowAnimationCulling = true;
	/// <summary>
	/// Buildings overlapping this one's footprint. _AttachAnchors refills it each time the grid
	/// says the spot is taken, and GetBlockers exposes it.
	/// </summary>
	protected List<Building> buildingBlockers = new List<Building>();
	public bool canMove = true;
	/// <summary>
	/// Both hitpoint fields are overwritten from the level table by LevelUp and ReloadLevelData.
	/// MiscUpdate refills m_iHitpoints every frame on own, non-friend buildings.
	/// </summary>
	public int maxHitpoints = 100;
	private int   m_iHitpoints = 100;
	public bool bPlayRandomAnimations = true;

	[Header("Rubble")]
	public string RubbleModelName = string.Empty;

	protected bool prevCanPlace = true;

	/// <summary>
	/// Length in seconds of the current upgrade. StartUpgrade sets it from the next level's data,
	/// and UpdateConstructionBar divides the time left by it.
	/// </summary>
	private float m_fbuildingTime = 10.0f;

	public float explosionForce = 1f;
	public float explosionDuration = 1f;

	/// <summary>
	/// Forces the box collider height to 6 for defence buildings and 4 for others, keeping width
	/// and depth. A kinematic Rigidbody is added if missing, so the collider follows the transform
	/// without physics moving it. Only own buildings subscribe to upgrade and language events, but
	/// every building subscribes to the visit-to-attack switch. The range indicator starts hidden.
	/// </summary>
	protected virtual void Awake()
	{
		// If no Building Placeholder was assigned, create one with the Box Collider component.
		BoxCollider bb = cachedCollider as BoxCollider;
		if( bb )
		{
			Vector3 size = bb.size;

			if (buildingClass == eBuildingClass.DEFENCE)
				size.y = 6.0f;
			else
				size.y = 4.0f;

			bb.size = size;
		}
		

		Rigidbody rb = GetComponent<Rigidbody>();
		if( !rb )
		{
			rb = gameObject.AddComponent<Rigidbody>();
		}

		rb.isKinematic = true;

		if (!myShield)
			myShield = GetComponent<ShieldBuilding> ();

		if (!enemyBuilding)
		{
			RegisterEvents();
		}

		GameManager.onChangedFromVisitToAttack += AttackStarted;

		InitRangeIndicator();
		InitConstructionVisualizerPlane();
		ShowRangeIndicator(false);

		if(cachedGameObject != null)
		{
			TutorialElement element = cachedGameObject.AddComponent<TutorialElement>();
			if(element != null)
			{
				element.descriptor = new TutorialElementDescriptor(eHLElement.BUILDING,
													buildingType,
													eHighlightBehaviour.ONLY_IF_NO_WINDOW_VISIBLE);
			}
		}

	}

	/// <summary>
	/// Runs when the game switches from visiting to attacking. It enables the AI collider so units
	/// can target the building, rebuilds defenders, marks the building as an enemy and turns its
	/// health bar red. It then unsubscribes from every event, this one included, so it runs at most
	/// once.
	/// </summary>
	protected virtual void AttackStarted()
	{
		if(_aiCollider)
		{
			_aiCollider.enabled = true;
		}

		RemoveDefenders();
		SpawnDefenders();
		SetEnemy();

		ChangeHealthBarColor( Color.red );

		enabled = true;

		UnregisterEvents();
	}

	/// <summary>
	/// Looks for a child named "FilledBar" under the health bar and tints its sprite. A missing
	/// bar, child or sprite leaves everything unchanged.
	/// </summary>
	private void ChangeHealthBarColor(Color color)
	{
		if(!healthBar)
		{
			return;
		}

		Transform sprite = healthBar.transform.FindChild( "FilledBar" );
		if( !sprite )
		{
			return;
		}

		UISprite uiSprite = sprite.GetComponent<UISprite>();
		if( uiSprite != null )
		{
			uiSprite.color = color;
		}
	}

	/// <summary>
	/// Shield state. While hasShield is set and shieldDestroyed is not, Takehit takes damage from
	/// shieldHitPoints instead of hitpoints.
	/// </summary>
	internal int maxShieldHitPoints;
	internal int shieldHitPoints;
	internal bool shieldDestroyed;
	internal bool hasShield;
	public ShieldBuilding myShield;
	private float NextTakeHitSpawn;

	private void InitRangeIndicator()
	{
		// Range indicators exist only in the player's own or a friend's stronghold. One is added
		// only for buildings whose range is above zero, so ShowRangeIndicator does nothing for the
		// rest. Once created it is not recreated here.
		if (BuildingManager.Instance == null || (DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD &&  DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.LevelType != LevelType.FRIEND_STRONGHOLD))
		{
			return;
		}

		if (_rangeIndicator == null)
		{
			float range = GetRange();
			if (range > 0.0f)
			{
				Debug.Log("Initialize range indicator with range " + range, this);
				_rangeIndicator = gameObject.AddComponent<RangeIndicator>();
				_rangeIndicator.Init(range, cachedTransform, GetType() == typeof(BuildingShieldGenerator));
			}
		}
	}

	private static UnityEngine.Object ConstructionVisualizerPlaneRes;
	public static Material SharedConstructionVisualizerMat;
	protected GameObject ConstructionVisualizerPlane;
	protected SkinnedMeshRenderer ConstructionVisualizerPlaneRenderer;
	/// <summary>
	/// The rigged plane prefab and its material are created once and shared statically by every
	/// building. The plane's vertex alpha starts at zero. The plane is centred under the collider
	/// bounds at the building's height and lies flat at 90 degrees on x. Its size is twice the
	/// bounds extents divided by the building's local scale; example: extents 2 by 3 at unit scale
	/// give a 4 by 6 plane. The method does nothing while a plane exists, which is why LevelUp
	/// destroys and clears it first.
	/// </summary>
	protected virtual void InitConstructionVisualizerPlane()
	{
		if(ConstructionVisualizerPlane == null)
		{
			if(!ConstructionVisualizerPlaneRes)
			{
				ConstructionVisualizerPlaneRes = ResourceManager.Load("Misc/Plane_Rigged");
			}

			ConstructionVisualizerPlane = Instantiate(ConstructionVisualizerPlaneRes) as GameObject;
			ConstructionVisualizerPlaneRenderer = ConstructionVisualizerPlane.GetComponentInChildren<SkinnedMeshRenderer>();
			ConstructionVisualizerPlane.name = "Construction Visualizer Plane";

			if (SharedConstructionVisualizerMat == null)
			{
				Shader _shader = Shader.Find("RaidsOfGlory/VisualizerPlane");
				if (_shader != null)
				{
					SharedConstructionVisualizerMat = new Material(_shader);
					SharedConstructionVisualizerMat.hideFlags = HideFlags.DontSave;
					SharedConstructionVisualizerMat.name = "Construction Visualizer Plane Material";
				}
				else
				{
					Debug.LogError("Couldn't find RaidsOfGlory/VisualizerPlane shader", this);
				}
			}

			if (ConstructionVisualizerPlaneRenderer)
			{
				ConstructionVisualizerPlaneRenderer.sharedMaterial = SharedConstructionVisualizerMat;

				Color[] colors = new Color[ConstructionVisualizerPlaneRenderer.sharedMesh.vertexCount];
				for (int i = 0; i < colors.Length; i++)
				{
					colors[i] = new Color(1, 1, 1, 0);
				}
				ConstructionVisualizerPlaneRenderer.sharedMesh.colors = colors;
			}

			ConstructionVisualizerPlane.transform.parent = transform;
			ConstructionVisualizerPlane.transform.localPosition = Vector3.zero;

			ConstructionVisualizerPlane.transform.position = new Vector3(cachedCollider.bounds.center.x, 0, cachedCollider.bounds.center.z);
			ConstructionVisualizerPlane.transform.position = new Vector3(ConstructionVisualizerPlane.transform.position.x,
																										transform.position.y + 0.0f,
																										ConstructionVisualizerPlane.transform.position.z);

			ConstructionVisualizerPlane.transform.localScale = new Vector3(cachedCollider.bounds.extents.x / transform.localScale.x,
																			cachedCollider.bounds.extents.z / transform.localScale.y,
																			1) * 2;

			ConstructionVisualizerPlane.transform.eulerAngles = new Vector3(90, 0, 0);
		}
	}
	public void ShowRangeIndicator(bool status)
	{
		// Reads the range again on every call, so a level change shows the new radius without
		// rebuilding the indicator.
		if (!_rangeIndicator)
			return;
		_rangeIndicator.ShowRangeIndicator(status, GetRange());
	}

	public bool RangeIndicatorVisible()
	{
		if (!_rangeIndicator)
			return false;

		return _rangeIndicator.IsVisible();
	}

	public virtual float GetRange()
	{
		// Clamped to level 1 or higher, so a building still under construction (level 0) shows its
		// level-1 range. Returns 0 when the table has no entry for that level.
		int level = Mathf.Max(Level, 1);
		BuildingLevel data = BuildingManager.Instance.GetBuildingLevelDataFor(this.buildingType, level);

		if (data == null)
			return 0.0f;

		return data.range;
	}

	/// <summary>
	/// Endless coroutine started in Start. Every 10 to 30 seconds, if the model has an idle clip
	/// and random animations are on, it plays the event clip once and queues a crossfade back to
	/// whichever idle exists. Unity stops it when the object is disabled or destroyed.
	/// </summary>
	protected IEnumerator RandomAnimationEvent()
	{
		while (true)
		{
			yield return Yielders.Get(UnityEngine.Random.Range(10f, 30f));
			if (this.anim != null)
			{
				if (this.anim.GetClip(Building.animIdle) || this.anim.GetClip(Building.animIdleAlt))
				{
					if (this.bPlayRandomAnimations)
					{
						this.PlayAnimation(Building.animEvent, false);

						if (this.anim.GetClip(Building.animIdle) != null)
						{
							this.anim.CrossFadeQueued(Building.animIdle, 0.1f);
						}
						else if (this.anim.GetClip(Building.animIdleAlt) != null)
						{
							this.anim.CrossFadeQueued(Building.animIdleAlt, 0.1f);
						}
					}
				}
			}
		}
	}

	public virtual void OnEnable()
	{
		// Registering on enable and unregistering on disable means a building deactivated by
		// Takehit's destruction drops out of every static query.
		AddInstance(this);
	}

	public virtual void OnDisable()
	{
		RemoveInstance(this);
	}

	public virtual void RemoveCollectible()
	{
	}

	public override void OnDestroy()
	{
		// Skipped entirely while the application is quitting. Otherwise it refreshes storage
		// totals and moves root-script children far away. It then releases the merged mesh, UI
		// bars, indicators and rubble before unregistering.
		if (GameManager.ApplicationIsQuitting)
			return;

		base.OnDestroy();

		if(BuildingManager.Instance)
		{
			BuildingManager.Instance.InvalidateStorages();
		}

		RootScript[] rootScripts = GetComponentsInChildren<RootScript>();
		if (rootScripts != null && rootScripts.Length > 0)
		{
			for (int i = 0; i < rootScripts.Length; i++)
			{
				RootScript rootScript = rootScripts[i];
				if (rootScript)
				{
					rootScript.transform.position = Vector3.one * -10000.0f;
				}
			}
		}

		if(m_MeshMerger != null)
		{
			m_MeshMerger.RemoveMesh(cachedGameObject);
		}


		if (healthBar)
		{
			if (GUIManager.Instance)
			{
				GUIManager.Instance.RemoveHealthBar(healthBar);
			}
			healthBar = null;
		}

		if(constructionBar != null && constructionBar.gameObject != null)
		{
			Destroy(constructionBar.gameObject);
		}

		if (trainingBar != null)
			trainingBar.Destroy();
		trainingBar = null;

		if (raidMissionBar != null)
			raidMissionBar.Destroy();
		raidMissionBar = null;

		if (consumableBar != null)
			consumableBar.Destroy();
		consumableBar = null;

		if (_rangeIndicator != null)
			Destroy(_rangeIndicator);

		if (FreeUpgradeIndicator != null)
			Destroy(this.FreeUpgradeIndicator);

		if (_rubble != null)
			Destroy(_rubble);

		RemoveInstance(this);
		UnregisterEvents();
	}

	/// <summary>
	/// Only upgrade and language events are subscribed here; the attack switch is subscribed in
	/// Awake. UnregisterEvents removes all three, and removing a handler that was never added has
	/// no effect.
	/// </summary>
	protected void RegisterEvents()
	{
		onUpgradeFinished += UpgradeEnd;
		Language.onLanguageChanged += LanguageChanged;
	}

	protected void UnregisterEvents()
	{
		onUpgradeFinished -= UpgradeEnd;
		GameManager.onChangedFromVisitToAttack -= AttackStarted;
		Language.onLanguageChanged -= LanguageChanged;
	}

	private void LanguageChanged()
	{
		// Uses Unity's overloaded equality, which is true once the object is destroyed, because
		// the static language event can still call a destroyed building.
		if (this == null)
		{
			return;
		}

		UpdateBars( true );
	}

	public void SetEnemy()
	{
		// A building is enemy, evil camp or friend. Each of these setters assigns all three flags
		// so that only one combination holds.
		friendBuilding = false;
		evilCampBuilding = false;
		enemyBuilding = true;
	}

	public void SetEvil()
	{
		friendBuilding = false;
		enemyBuilding = true;
		evilCampBuilding = true;
	}

	public void SetFriend()
	{
		enemyBuilding = false;
		evilCampBuilding = false;
		friendBuilding = true;
	}

	public HealthBar GetHealthBar()
	{
		return healthBar;
	}

	public HealthBar GetShieldBar()
	{
		return shieldBar;
	}

	public override void Start()
	{
		// The position is cached before base.Start. SetLevelModel(true) loads the model
		// asynchronously, so the model appears a few frames later. The first child holding a
		// BuildingBase becomes DirtBase and loses its collider. Initialized is set last, after
		// placement data, particles and off-mesh links are ready.
		position = cachedTransform.position;
		base.Start();
		StartCoroutine(RandomAnimationEvent());

		if (DeltaDNA.Singleton<GameManager>.Instance != null && DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel != null && DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.LevelType == LevelType.EVIL_PIRATE_CAMP)
		{
			SetEvil();
		}

		SetLevelModel(true);

		foreach(Transform child in this.cachedTransform)
		{
			DirtBase = child.GetComponentInChildren<BuildingBase>();

			if(this.DirtBase  != null)
			{
				Collider collider = this.DirtBase.GetComponent<Collider>();
				if(collider != null)
				{
					DestroyObject(collider);
				}

				break;
			}
		}

		// We are in a friend stronghold and are still damaged from last query: disable!
		if (DeltaDNA.Singleton<GameManager>.Instance != null && DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel != null && DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD && data != null)
		{
			// The level is clamped to 1 or higher so buildings still under construction are
			// compared with level-1 hitpoints. Anything below full is hidden rather than shown
			// damaged.
			int maxHP = BuildingManager.Instance.GetBuildingHitPointsMax(buildingType, Mathf.Max(1, data.Level));
			if (m_iHitpoints < maxHP)
			{
				HideBuilding();
				Debug.Log(this.name + " is rubble, hp " + m_iHitpoints + "/" + this.maxHitpoints);
			}
		}

		if (DeltaDNA.Singleton<GameManager>.Instance != null && DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel != null && DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.LevelType != LevelType.FRIEND_STRONGHOLD)
		{
			if (DefaultDestructionParticles == null)
			{
				DefaultDestructionParticles = ResourceManager.Load("Particles/Explosions/Buildings_Explosion") as GameObject;
			}

			if (this.DestructionParticle == null)
			{
				this.DestructionParticle = DefaultDestructionParticles;
			}
		}

		NextTakeHitSpawn = Time.time;

		if(BuildingManager.Instance)
		{
			BuildingManager.Instance.InvalidateStorages();
		}

		InitOffmeshLinks();

		Initialized = true;
	}

	public void UpdateCostOverride()
	{
		// Sets the pathfinding cost of crossing the building's off-mesh links from its remaining
		// hitpoints: 0.002 per hitpoint, at least 1.5. Example: 500 hp gives 1.0, raised to 1.5,
		// and 2000 hp gives 4.0. After a retreat order the cost becomes 99999 so routes avoid the
		// building. It runs after InitOffmeshLinks and after every hit.
		if(offMeshLinks != null && SquadManager.Instance != null)
		{
			for(int i = 0, cnt = offMeshLinks.Count; i < cnt; i++)
			{
				OffMeshLink offmeshLink = offMeshLinks[i];
				if(offmeshLink == null)
				{
					continue;
				}

				if(SquadManager.Instance.RetreatOrderGiven)
				{
					offmeshLink.costOverride = 99999.0f;
				}
				else
				{
					offmeshLink.costOverride = Mathf.Max(1.5f, ((Hitpoints)*0.002f));
				}
			}
		}
	}

	protected void InitOffmeshLinks()
	{
		// Each endpoint of every off-mesh link is dropped to the ground and snapped to walkable
		// navmesh within 0.5 units. If either end fails, the link is deactivated. The list stays
		// null when the building has no links, and UpdateCostOverride checks for that. MoveTo runs
		// this again after every move.
		OffMeshLink[] offmeshLinkComponents = GetComponents<OffMeshLink>();
		if(offmeshLinkComponents.Length == 0)
		{
			offMeshLinks = null;
			return;
		}

		offMeshLinks = new List<OffMeshLink>(offmeshLinkComponents.Length);
		UnityEngine.AI.NavMeshHit hit;
		// Single-bit area mask for the "Walkable" navmesh area, so sampling only accepts walkable
		// ground.
		int areaMask = 1 << UnityEngine.AI.NavMesh.GetAreaFromName("Walkable");
		for (int i = 0; i < offmeshLinkComponents.Length; i++)
		{
			OffMeshLink offmeshLink = offmeshLinkComponents[i];
			if (!offmeshLink)
			{
				continue;
			}

			offMeshLinks.Add(offmeshLink);

			bool validA = false;
			bool validB = false;

			if(offmeshLink.startTransform)
			{
				Vector3 pos = offmeshLink.startTransform.position;
				if(ToolKit.DropToGround(ref pos))
				{
					if (UnityEngine.AI.NavMesh.SamplePosition(pos, out hit, 0.5f, areaMask))
					{
						offmeshLink.startTransform.position = hit.position;
						validA = true;
					}
				}
			}

			if (offmeshLink.endTransform)
			{
				Vector3 pos = offmeshLink.endTransform.position;
				if(ToolKit.DropToGround(ref pos))
				{
					if (UnityEngine.AI.NavMesh.SamplePosition(pos, out hit, 0.5f, areaMask))
					{
						offmeshLink.endTransform.position = hit.position;
						validB = true;
					}
				}
			}

			if(!validA || !validB)
			{
				Debug.Log("Offmeshlink not valid.", this);
				offmeshLink.activated = false;
				offmeshLink.UpdatePositions();
			}
			else
			{
				offmeshLink.autoUpdatePositions = true;
				offmeshLink.UpdatePositions();
			}
		}

		UpdateCostOverride();
	}

	private void UpgradeEnd(Building building)
	{
		// onUpgradeFinished passes the finished building. Every subscribed building receives the
		// call, so others return here. The effect is spawned at this building and destroyed after
		// 3 seconds.
		if (building != this)
			return;


		if (this.ConstructionFinishedEffect != null)
		{
			GameObject go = (GameObject)Instantiate(this.ConstructionFinishedEffect);
			if (go)
			{
				go.transform.position = this.cachedTransform.position;
				go.transform.localScale = Vector3.one;
				Destroy(go, 3);
			}
		}
	}

	protected virtual void LateUpdate()
	{
		// Runs after movement for the frame. Both bars are anchored 1.5 units above the pivot, and
		// the shield bar sits 50 screen units above the health bar.
		if (healthBar && healthBar.enabled)
		{
			Vector3 worldPos = cachedTransform.position;
			Vector3 screenPos = ToolKit.GetPositionOnScreen(worldPos + Vector3.up * 1.5f);

			healthBar.cachedTransform.localPosition = new Vector3(screenPos.x, screenPos.y, 0);
		}

		if (shieldBar && shieldBar.enabled)
		{
			var worldPos = cachedTransform.position;
			var screenPos = ToolKit.GetPositionOnScreen(worldPos + Vector3.up * 1.5f);

			shieldBar.cachedTransform.localPosition = new Vector3(screenPos.x, screenPos.y + 50f, 0);
		}

		UpdateBars();
	}

	public void UpdateBars(bool force = false)
	{
		// Works only in the player's own stronghold, and the building type picks one bar: the
		// alchemist gets the consumable bar and the raid camp gets the raid-mission bar. Barracks,
		// shooting range, blacksmith and outpost get the training bar. force makes each bar
		// rebuild its time text.
		if (DeltaDNA.Singleton<GameManager>.Instance && DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel != null && (DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD))
		{
			if (Upgrading)
			{
				UpdateConstructionBar(force);
			}

			if (BuildingManager.IsMadAlchemist(this.buildingType))
			{
				UpdateConsumableBar();
			}
			else
			{
				if (BuildingManager.IsRaidCamp(this.buildingType))
				{
					UpdateRaidMissionIndicator(force);
				}
				else
				{
					if (BuildingManager.IsBarracks(this.buildingType) || BuildingManager.IsShootingRange(this.buildingType) || BuildingManager.IsBlacksmith(this.buildingType) || BuildingManager.IsOutpost(this.buildingType))
						UpdateTrainingBar(force);
				}
			}
		}
	}

	public void ShowBars()
	{
		// Shows the bars that OpenRadialMenu hid, once the radial menu is no longer the current
		// panel. hiddenBars makes this happen only once per menu visit.
		if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.RADIAL_MENU && hiddenBars == true)
		{
			SetConstructionBarVisible(true);
			SetTrainingBarVisible(true);
			SetRaidMissionBarVisible(true);
			SetConsumableActionBarVisible(true);
			hiddenBars = false;
		}
	}

	private void RegisterUpgradeBuilding()
	{
		// Called every frame while upgrading. Once server time passes ConstructionReady and the
		// building is not being dragged, it is handed to BuildingUpgradeManager. Nothing is handed
		// over while the application restarts.
		if (!enemyBuilding && Upgrading && !BuildingManager.Instance.IsBuildingBeingMoved(this) && NetworkManager.Now >= ConstructionReady)
		{
			
			if(DeltaDNA.Singleton<GameManager>.Instance != null && !GameManager.ApplicationIsRestarting)
			{
				BuildingUpgradeManager.Instance.AddUpgradeBuilding(this);
			}
		}
	}

	public void UpdateConstruction()
	{
		// Uses the same conditions as RegisterUpgradeBuilding. Analytics fire only if LevelUp
		// actually raised the level, which it does not do when the next level has no data. The
		// camera then jumps to the building.
		if (!enemyBuilding && Upgrading && !BuildingManager.Instance.IsBuildingBeingMoved(this) && NetworkManager.Now >= ConstructionReady)
		{
			if(DeltaDNA.Singleton<GameManager>.Instance != null && !GameManager.ApplicationIsRestarting)
			{
				int levelBefore = this.Level;
				this.LevelUp();

				if (levelBefore != this.Level)
					LevelUpEvents(levelBefore);

				if(RtsCamera.instance)
				{
					RtsCamera.instance.JumpTo(cachedTransform, true);
                    RtsCamera.instance.ForcedUpdate();
                }
			}
			else
			{
				Debug.LogWarning("Skip building levelup, application is going down!");
			}
		}
	}

	public void UpdateMoving()
	{
		// Runs every frame while this building is being dragged. The dirt base is hidden and
		// placement is checked again. MOVE_ACTIVE falls back to MOVE once the touch is released.
		if(!enemyBuilding && canMove && BuildingManager.Instance.IsBuildingBeingMoved(this))
		{
			if(DirtBase != null)
			{
				DirtBase.gameObject.SetActive(false);
			}
			_AttachAnchors();

			if(moveMode == eBuildingMoveMode.MOVE_ACTIVE)
			{
				// In MOVE, a short tap (previous hold of 0.3 s or less) moves the building to the
				// point the tap's ray hits on the build-collision layers. A tap that hits an NGUI
				// widget is ignored. The hold time is stored at the end so the next frame can
				// judge the touch that just ended.
				if(!TouchManager.Instance || !TouchManager.Instance.IsHeld)
				{
					MoveMode = eBuildingMoveMode.MOVE;
				}
			}
			else
			if(moveMode == eBuildingMoveMode.MOVE)
			{
				if(TouchManager.Instance.MousePosOnRelease != Vector3.zero && mousePreviousHeldTime <= 0.3f && GUIManager.Instance != null && GUIManager.Instance.uiCamera != null)
				{
					RaycastHit hit;
					Ray ray;
					int layerMask = 1 << LayerMask.NameToLayer("NGUI");
					ray = GUIManager.Instance.uiCamera.ScreenPointToRay(TouchManager.Instance.MousePosOnEnter);
					if (!Physics.Raycast(ray, out hit, float.PositiveInfinity, layerMask))
					{
						ray = Camera.main.ScreenPointToRay(TouchManager.Instance.MousePosOnEnter);
						if (Physics.Raycast(ray, out hit, float.PositiveInfinity, BuildCollisionLayer))
						{
							Vector3 worldPos = hit.point;
							MoveTo(worldPos);
						}
					}
				}
			}

			mousePreviousHeldTime = TouchManager.Instance.HeldTimer;
		}
		else if(!enemyBuilding && DirtBase && !DirtBase.gameObject.activeSelf)
		{
			DirtBase.gameObject.SetActive( true );
		}
	}

	private float mousePreviousHeldTime = 1.0f;

	protected virtual void Update()
	{
		// Nothing happens until data is assigned. The order is: bars, upgrade handling, then
		// removing the scaffold and showing the real model once the upgrade ends, then dragging.
		// Enemy and friend buildings stop before MiscUpdate.
		if (!HasData)
			return;

		ShowBars();

		if(Upgrading)
		{
			RegisterUpgradeBuilding();
			CreateGenericWalls();
		}

		if(!Upgrading && _genericBuildingConstruction != null)
		{
			Destroy(_genericBuildingConstruction);
			if(buildingModel != null)
				buildingModel.SetActive(true);

			_genericBuildingConstruction = null;
		}

		if (BuildingManager.Instance.IsBuildingBeingMoved(this))
		{
			UpdateMoving();
		}

		if (enemyBuilding || friendBuilding)
			return;

		if (HasData )
		{
			MiscUpdate();
		}
	}

	public void MiscUpdate()
	{
		// Own buildings are refilled to full hitpoints and shield every frame, so damage never
		// persists in the home base. Finished raid missions are also collected here.
		if( HasData)
		{
			int levelTemp = data.Level;
			
			if (levelTemp < 1)
				levelTemp = 1;
			
			// Restock hitpoints and shield
			if (m_iHitpoints < maxHitpoints)
				m_iHitpoints = maxHitpoints;
			
			if (shieldHitPoints < maxShieldHitPoints)
				shieldHitPoints = maxShieldHitPoints;

			if (data.ActiveRaidMission != null)
				CheckRaidMission();
		}
	}

	private void LevelUpEvents(int oldLevel)
	{
		// Reports the level just reached (oldLevel + 1) with its prices. A skull-priced upgrade,
		// other than the well, is reported as decoration or carpenter skull use, and any other
		// skull-priced type sends nothing here. Every other upgrade is reported with all four
		// currencies. The mansion also reports the level reached.
		PriceData prices = BuildingManager.Instance.GetPriceForLevel(buildingType, oldLevel + 1);
		eBuildingCategory eType = BuildingManager.Instance.GetBuildingCategoryFor(buildingType);
		int gold, rum;
		prices.TryGetPrice(InGameCurrency.RUM, out rum);
		prices.TryGetPrice(InGameCurrency.GOLD, out gold);
		int skulls;
		prices.TryGetPrice(InGameCurrency.SKULLS, out skulls);
		int pearls;
		prices.TryGetPrice(InGameCurrency.PEARLS, out pearls);

		if (skulls > 0 && this.buildingType != eBuildingType.WELL)
		{
			if (eType == eBuildingCategory.DECORATION)
				PirateEventCreator.DecorativeItems(this.buildingType.ToString(), skulls);
			else if (BuildingManager.IsCarpenter(this.buildingType))
				PirateEventCreator.SkullSpecific(PirateEventCreator.SkullUseTarget.Carpenter, skulls, false, "Carpenter_" + this.Level);
		}
		else
			PirateEventCreator.UpgradeBuilding(eType, this.buildingType, this.Level, gold, false, rum, skulls, pearls, DeltaDNA.Singleton<GameManager>.Instance.MansionLevel);

		if (BuildingManager.IsMansion(this.buildingType))
		{
			PirateEventCreator.ReachedLevel(PirateEventCreator.LevelUpType.MansionLevel, Level, 0, 0, 0);
		}

	}
	private void UpdateConstructionBar(bool forceUpdate)
	{
		if (!Upgrading)
			return;

		if (DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
			return;

		// The bar is created on first use, and a prefab without a ConstructionBar script is
		// destroyed again. A new bar starts hidden if the radial menu is open and forces its first
		// text update.
		if (constructionBar == null && constructionBarScript == null)
		{
			constructionBar = GUIManager.Instance.AddConstructionBar();
			if(constructionBar != null)
			{
				constructionBarScript = constructionBar.cachedGameObject.GetComponent<ConstructionBar>();
				if(constructionBarScript != null)
				{
					constructionBarScript.Reset();
				}
				else
				{
					Destroy(constructionBar.cachedGameObject);
					return;
				}

				ConstructionBarFinish finishBarScript = constructionBar.cachedGameObject.GetComponentInChildren<ConstructionBarFinish>();
				if (finishBarScript)
				{
					finishBarScript._building = this;
				}

				if(GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU)
				{
					SetConstructionBarVisible(false);
				}
				forceUpdate = true;
			}
		}

		if(constructionBar != null && constructionBarScript != null)
		{
			Vector3 worldPos = cachedTransform.position;
			Vector3 screenPos = ToolKit.GetPositionOnScreen(worldPos);
			constructionBar.cachedTransform.localPosition = new Vector3(screenPos.x, screenPos.y, 0);
			TimeSpan timeLeft = GetConstructionTimeLeft();
			float seconds = (float)timeLeft.TotalSeconds;
			seconds = Mathf.Max( seconds, 0.0f );

			// Example: a 300-second build with 75 seconds left gives 1 - 75/300 = 0.75. The cap
			// keeps the fill at 1 or below.
			float progress = 1.0f - ((float) seconds / m_fbuildingTime);
			if (progress > 1.0f)
				progress = 1.0f;
			

			float diff = 0.0f;
			// The time text is rebuilt only when the shown unit ticks over: hours when a day or
			// more is left, minutes at 10 minutes or more, seconds below that. CBUpdateCheck holds
			// the time left at the last rebuild. Example: 12:10 left after a rebuild at 13:05
			// gives a minute difference of 1, so the text is rebuilt.
			if(timeLeft.TotalDays >= 1)
			{
				diff = (float)(Math.Floor(CBUpdateCheck.TotalHours) - Math.Floor(timeLeft.TotalHours));
			}
			else if(timeLeft.TotalMinutes >= 10)
			{
				diff = (float)(Math.Floor(CBUpdateCheck.TotalMinutes) - Math.Floor(timeLeft.TotalMinutes));
			}
			else
			{
				diff = (float)(Math.Floor(CBUpdateCheck.TotalSeconds) - Math.Floor(timeLeft.TotalSeconds));
			}
			
			if(forceUpdate || Mathf.Abs(diff) >= 1)
			{
				string timeStr = ToolKit.GetTimeAsString(timeLeft);
				constructionBarScript.UpdateBar(progress, ref timeStr);
				CBUpdateCheck = timeLeft;
			}
			else
			{
				constructionBarScript.UpdateBar(progress);
			}
		}
	}

	public virtual void ShowUpgradeIndicator()
	{	
		// The sign shows only when the building has an AI collider, is not an event building and
		// the radial menu is closed. It must not be a wall, and a carpenter must be free unless
		// this is a carpenter. It must be above level 0 and not upgrading, and no main tutorial
		// may be pending. The next level must be buildable and affordable.
		if (_aiCollider == null )
			return;

		if (this.buildingClass == eBuildingClass.EVENT)
			return;

		bool shouldShow = true;
		if(GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU)
		{
			shouldShow = false;
		}

		if(shouldShow && BuildingManager.IsWall(this.buildingType))
		{
			shouldShow = false;
		}
		
		if(shouldShow && !BuildingManager.IsCarpenter(this.buildingType) && BuildingManager.Instance.GetAvailableCarpenters() <= 0)
		{
			shouldShow = false;
		}

		if(shouldShow && Upgrading || Level == 0)
		{
			shouldShow = false;
		}

		if(shouldShow && TutorialsManager.Instance != null && TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
		{
			shouldShow = false;
		}
		
		if(shouldShow && !BuildingManager.Instance.CanBuild(this.buildingType, Level+1))
		{
			shouldShow = false;
		}
		
		if(shouldShow)
		{
			shouldShow = BuildingManager.Instance.CanAfford(this.buildingType, Level+1);
		}
		
		if(shouldShow)
		{
			if(upgradeIndicator)
			{
				if(!upgradeIndicator.activeSelf)
				{
					Vector3 position = upgradeIndicator.transform.localPosition;
					position.y = 0;
					upgradeIndicator.transform.localPosition = position;
					upgradeIndicator.SetActive(true);
				}
			}
			else
			{
				// Created once. Footprints wider than 1 unit get the standard sign and narrower
				// ones get the mines sign, placed at the (-x, +z) corner of the collider bounds.
				GameObject prefab = null;
				string folder = LoadFromAssetBundle ? "buildings" : null;
				if(cachedCollider.bounds.size.x > 1)
					prefab = ResourceManager.Load("Buildings/UpgradeSign/UpgradeSign", folder) as GameObject;
				else
					prefab = ResourceManager.Load("Buildings/UpgradeSign/UpgradeSign_Mines", folder) as GameObject;
				if(prefab)
				{
					upgradeIndicator = (GameObject)Instantiate(prefab);
					Transform transform = upgradeIndicator.transform;
					transform.parent = cachedTransform;
					transform.localRotation = prefab.transform.localRotation;
					transform.localScale = prefab.transform.localScale;
					transform.localPosition = cachedCollider ? new Vector3(-cachedCollider.bounds.extents.x, 0f, cachedCollider.bounds.extents.z) : new Vector3(-1f, 0, 1f);
					CalculateNormals(upgradeIndicator);
				}
			}
		}
		else if(upgradeIndicator)
		{
			// Hidden by moving it to y -100000 and deactivating it. Showing it later puts y back
			// to 0.
			if(this.upgradeIndicator.activeSelf)
			{
				Vector3 position = upgradeIndicator.transform.localPosition;
				position.y = -100000;
				upgradeIndicator.transform.localPosition = position;
				upgradeIndicator.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Prefab shown instead of the model while upgrading. Update destroys the instance and shows
	/// the model again once Upgrading turns false.
	/// </summary>
	public GameObject _genericBuildingConstructionRes = null;
	private GameObject _genericBuildingConstruction = null;
	private GameObject BuildingUpgradedParticle;

	private void UpdateRaidMissionIndicator(bool forceUpdate)
	{
		if (GUIManager.Instance == null)
			return;

		if (GUIManager.Instance.GetCurrentLevelType() != LevelType.PLAYER_STRONGHOLD)
			return;

		// Progress is 1 minus time left over total mission time, clamped to 0..1. The text refresh
		// follows the same hour, minute and second rule as the construction bar, using
		// RBUpdateCheck. The bar is destroyed once no mission is active.
		if (this.data != null && this.data.ActiveRaidMission != null)
		{
		 
			if (this.raidMissionBar == null)
			{
				this.raidMissionBar = new RaidMissionBar(this);
				forceUpdate = true;
			}

			if (this.raidMissionBar != null)
			{
				TimeSpan timeLeft = this.data.GetRaidTimeLeft();
				TimeSpan totalTime = this.data.GetRaidTimeTotal(this.data.ActiveRaidMission.data.Duration);
				float timeLeftSecs = (float)timeLeft.TotalSeconds;
				float totalTimeSecs = (float)totalTime.TotalSeconds;
				timeLeftSecs = Mathf.Max(timeLeftSecs, 0.0f);
				float progress = Mathf.Clamp01(1.0f - (timeLeftSecs / totalTimeSecs));

				double diff = 0.0f;
				if (timeLeft.TotalDays >= 1.0)
				{
					diff = Math.Floor(RBUpdateCheck.TotalHours) - Math.Floor(timeLeft.TotalHours);
				}
				else
				{
					if (timeLeft.TotalMinutes >= 10.0)
					{
						diff = Math.Floor(RBUpdateCheck.TotalMinutes) - Math.Floor(timeLeft.TotalMinutes);
					}
					else
					{
						diff = Math.Floor(RBUpdateCheck.TotalSeconds) - Math.Floor(timeLeft.TotalSeconds);
					}
				}

				if (forceUpdate || diff >= 1.0)
				{
					string timeStr = ToolKit.GetTimeAsString(timeLeft);
					this.raidMissionBar.UpdateBar(progress, ref timeStr);
					this.RBUpdateCheck = timeLeft;
				}
				else
				{
					this.raidMissionBar.UpdateBar(progress);
				}
			}

		}
		else
		{
			if (this.raidMissionBar != null)
			{
				this.raidMissionBar.Destroy();
				this.raidMissionBar = null;
			}
		}
	}

	private TimeSpan LBUpdateCheck;
	/// <summary>
	/// Time left at each bar's last text rebuild. It is compared in whole hours, minutes or seconds
	/// to decide when the text must change.
	/// </summary>
	private TimeSpan RBUpdateCheck;
	private TimeSpan CBUpdateCheck;

	private void UpdateConsumableBar()
	{
		if (GUIManager.Instance == null)
			return;

		if (GUIManager.Instance.GetCurrentLevelType() != LevelType.PLAYER_STRONGHOLD)
			return;

		// An upgrade takes priority over brewing. Upgrade progress is computed in minutes and
		// brewing progress in seconds, and brewing shows full progress when the total is 0. The
		// time text is rebuilt every frame. The bar is removed when nothing is brewing or
		// upgrading.
		if (BuildingManager.IsMadAlchemist(this.buildingType) && (UnitManager.Instance.IsAnyConsumableBeingBrewed() || UnitManager.Instance.IsAnyConsumableBeingUpgraded()))
		{
			if (this.consumableBar == null)
			{
				this.consumableBar = new ConsumableActionBar(this);

				if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU)
				{
					SetConsumableActionBarVisible(false);
				}
			}

			if (this.consumableBar != null)
			{
				if (UnitManager.Instance.IsAnyConsumableBeingUpgraded() == true)
				{
					float totalTimeMins = UnitManager.Instance.GetUpgradeTimeInMinsToNextLevel(UnitManager.Instance.GetUpgradedConsumable());
					TimeSpan timeLeft = UnitManager.Instance.GetConsumableUpgradeTimeLeft();
					float minutesLeft = (float)timeLeft.TotalMinutes;
					minutesLeft = Mathf.Max(minutesLeft, 0.0f);
					float progress = Mathf.Clamp01(1.0f - (minutesLeft / totalTimeMins));

					string timeStr = ToolKit.GetTimeAsString(timeLeft);
					this.consumableBar.UpdateBar(progress, ref timeStr);
				}
				else if(UnitManager.Instance.IsAnyConsumableBeingBrewed())
				{
					TimeSpan timeLeft = UnitManager.Instance.GetBrewQueueTimeLeft();
					float totalBrewTimeSecs = UnitManager.Instance.TotalBrewInSeconds;
					float timeLeftSecs = (float)timeLeft.TotalSeconds;
					float progress = 1.0f;
					if(totalBrewTimeSecs > 0)
					{
						progress = Mathf.Clamp01(1.0f - (Mathf.Max(timeLeftSecs, 0.0f) / totalBrewTimeSecs));
					}
					string timeStr = ToolKit.GetTimeAsString(timeLeft);
					this.consumableBar.UpdateBar(progress, ref timeStr);
				}
			}
		}
		else
		{
			if (this.consumableBar != null)
			{
				this.consumableBar.Destroy();
				this.consumableBar = null;
			}
		}
	}

	private void CheckRaidMission()
	{
		// Once server time passes the mission end, the mission's gold is added. With probability
		// Skullchance, skulls are added too. The mission is then cleared and the data saved. It
		// runs only from MiscUpdate, so only own buildings collect.
		if (this.data.ActiveRaidMission == null)
			return;

		if (NetworkManager.Instance == null)
			return;

		if (NetworkManager.Instance.IsTimePassed(NetworkManager.Now, this.data.ActiveRaidMission.missionEndTime))
		{
			MissionManager.RaidCampMission mission = this.data.ActiveRaidMission.data;
			if (mission != null)
			{
				DeltaDNA.Singleton<GameManager>.Instance.AddGold(mission.Gold, false);
				int givenSkulls = 0;
				if (UnityEngine.Random.value <= mission.Skullchance)
				{
					// Unity's integer Random.Range excludes its upper bound, so the +1 makes
					// Skullmax reachable. Example: min 2, max 4 gives 2, 3 or 4.
					givenSkulls = UnityEngine.Random.Range(mission.Skullmin, mission.Skullmax + 1);
					DeltaDNA.Singleton<GameManager>.Instance.Skulls += givenSkulls;
				}
			}

			this.data.ActiveRaidMission = null;

			UpdateData(true, false);
		}
	}

	private void UpdateTrainingBar(bool forceUpdate)
	{
		// Waits for unit data from the backend. Barracks keep a bar while the main barracks can
		// hire and has queued units, and the blacksmith keeps one while a unit upgrade runs. The
		// bar updates itself; when neither holds, it is destroyed.
		if (data == null)
		{
			return;
		}
		if (UnitManager.Instance.IsDataLoadedFromBackend() == false)
		{
			return;
		}

		if (((BuildingManager.mainBarracks.CanHireUnits() && BuildingManager.mainBarracks.data.GetUnitQueueCount() > 0 && BuildingManager.IsBarracks(this.buildingType))
			|| (BuildingManager.IsBlacksmith(this.buildingType) == true && UnitManager.Instance != null && UnitManager.Instance.IsUpgrading() == true)))
		{
			if (this.trainingBar == null)
			{
				this.trainingBar = new TrainingBar(this);

				if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU)
				{
					SetTrainingBarVisible(false);
				}
			}

			if(this.trainingBar != null)
				this.trainingBar.Update(forceUpdate);
		}
		else
		{
			if (this.trainingBar != null)
			{
				this.trainingBar.Destroy();
				this.trainingBar = null;
			}
		}
	}

	public virtual void PlaceBuilding(bool sendToNetwork, bool playConstructionSound)
	{
		// Acts only on a movable building that is currently being dragged. On a valid spot, an
		// unstarted building must be affordable, and carpenters are priced by the count after this
		// one (current + 1). If it is not affordable the method returns and the building stays in
		// move mode. Otherwise a free token is used up if present and the price is paid.
		if(!canMove)
			return;

		if (BuildingManager.Instance == null || !BuildingManager.Instance.IsBuildingBeingMoved(this))
		{
			return;
		}

		bool placementDone = false;

		if(CanPlace())
		{
			if (!buildingStarted)
			{
				bool carpenterBuilding = BuildingManager.IsCarpenter(buildingType);
				bool canAfford = carpenterBuilding ? BuildingManager.Instance.CanAfford(buildingType, BuildingManager.Instance.GetCarpenterAmount() + 1) : BuildingManager.Instance.CanAfford(buildingType, 1);

				if (canAfford == false)
					return;

				buildingStarted = true;
				
				if (OffersManager.Instance.HasFreeBuildingToken(this.buildingType))
				{
					OffersManager.Instance.RemoveFreeBuildingToken(this.buildingType);
				}

				if(carpenterBuilding)
				{
					BuildingManager.Instance.PayBuilding(buildingType, BuildingManager.Instance.GetCarpenterAmount() + 1);
				}
				else
				{
					BuildingManager.Instance.PayBuilding(buildingType, 1);
				}
			}

			if (BlockerManager.Instance != null)
			{
				BlockerManager.Instance.MarkBuildingAreaAsOccupied(this);
			}
			
			// We are done!
			ResetMoving();
		

			// Placing a level-0 building starts its construction, except for the mansion types.
			// BeginUpgrading saves the data itself, so placementDone skips the second save further
			// down.
			if (Level <= 0)
			{
				if (playConstructionSound)
				{
					AudioManager.sharedInstance.PlaySound(constructionSound, cachedGameObject, AudioRolloffMode.Linear, 15f, 50f);
				}
				
				if(data.Type != eBuildingType.MANSION && data.Type != eBuildingType.MANSION_ALIEN)
				{
					placementDone = true;
					BeginUpgrading();
				}
			}

			if (data.Type == eBuildingType.LEPRECHAUN_STATUE)
			{
				DeltaDNA.Singleton<GameManager>.Instance.eventStatueLevel++;
			}
			
			
			// We need to tell the data to proceed as we're no longer moving it.
			Placed = true;
			if(this.data.Upgrading)
			{
				eBuildingCategory buildingCat = BuildingManager.Instance.GetBuildingCategoryFor(this.buildingType);
				if (buildingCat == eBuildingCategory.PEARLSHOP)
					PurchaseFromPearlShop(buildingCat);
			}
		}
		else
		{
			// On an invalid spot, the footprint is still marked at the current position and move
			// mode ends.
			if(BlockerManager.Instance != null )
			{
				BlockerManager.Instance.MarkBuildingAreaAsOccupied( this );
			}
			ResetMoving();
		}
		// We do upgrade first so if it takes a new building we do not flag ourselves for update.
		if(!placementDone)
		{
			UpdateData(sendToNetwork);
		}
		
		// Recreate the defenders
		RemoveDefenders();
		
		SpawnDefenders();

		if(ConstructionHighlight != null)
		{
			Destroy(ConstructionHighlight);
		}
	}

	public void ResetMoving()
	{
		// Undoes what StartMove set up: the building leaves the moved list, range indicators are
		// hidden, and the gift spawn zones are hidden again.
		BuildingManager.Instance.RemoveFromMovedBuilding( this );
		SetRangeIndicatorActive(false);
		if (buildingType == eBuildingType.GIFT_BARREL || buildingType == eBuildingType.SPECIAL_GIFT)
		{
			BuildingManager.Instance.ShowSpawnZones(false);
		}
	}

	private void PurchaseFromPearlShop(eBuildingCategory buildingCat)
	{
		
		// Only the two miniature ship types map to purchase ids (1 and 2); other pearl-shop
		// buildings send nothing. The store entry is found by a localizationKey equal to the enum
		// name, and its price is truncated to int.
		int id = 0;
		switch (this.buildingType)
		{
			case eBuildingType.MINIATURE_SHIP2:
				id = 1;
				break;
			case eBuildingType.MINIATURE_SHIP3:
				id = 2;
				break;
		}

		if (id > 0)
		{
			List<StoreData> list = DeltaDNA.Singleton<GameManager>.Instance.StoreDatas[StoreCategory.PEARL];
			if (list != null)
			{
				string bType = this.buildingType.ToString();
				StoreData storeItem = list.Find((StoreData item)=> item.localizationKey == bType);
				if(storeItem != null)
				{
					int pearlCost = (int)storeItem.price;
					
					PirateEventCreator.PearlShopPurchase(StoreCategory.PEARL, InGameCurrency.DECORATIVE, id, pearlCost);
				}
			}
		}
	}

	public bool InstantFinishUpgrade( bool adSeen = false )
	{
		if(GameManager.ApplicationIsRestarting)
		{
			Debug.LogWarning("Skip insta-finish, application is going down!");
			return false;
		}

		// The skull cost comes from the minutes left, and a watched ad makes it free. Skulls are
		// checked and taken before LevelUp, and analytics fire only if the level changed. Example:
		// cost 20 with 15 skulls shows the dialog with a shortfall of 5 and returns false.
		TimeSpan left = (this.ConstructionReady - NetworkManager.Now);
		int skullCost = NetworkManager.Instance.TimeToSkulls(left.TotalMinutes, true);

		if (adSeen)
		{
			skullCost = 0;
		}

		if(DeltaDNA.Singleton<GameManager>.Instance.Skulls >= skullCost)
		{
			DeltaDNA.Singleton<GameManager>.Instance.Skulls -= skullCost;

			// The skull-use target depends on the job: upgrading an existing building,
			// constructing a carpenter, or constructing anything else.
			int skullUseTarget = (Level > 0) ? 6 : ((BuildingManager.IsCarpenter(this.buildingType)) ? 9 : 5 );
			PirateEventCreator.SkullSpecific((PirateEventCreator.SkullUseTarget)skullUseTarget, skullCost, true, this.buildingType.ToString() + "_" + (this.Level + 1));

			// If this is the tutorial Give the building for free
			if(TutorialsManager.Instance.AnyMainTutorialsLeftToDo() )
			{
				TutorialsManager.Tutorial runningTutorial = TutorialsManager.Instance.GetCurrentRunningTutorial();
				switch(runningTutorial)
				{
					case TutorialsManager.Tutorial.FTUE_Storages:
					{
						if(buildingType == eBuildingType.GOLD_STORAGE)
						{
							PirateEventCreator.FirstTimeExperience(24); // "Instantly Finish upgrade (optional)"
						}
					}
					break;
				}

			}

			int lvlBefore = Level;
			LevelUp();

			if (lvlBefore != Level)
				LevelUpEvents(lvlBefore);

			return true;
		}

		GUIManager.Instance.ShowNotEnoughSkullsDialog((skullCost - DeltaDNA.Singleton<GameManager>.Instance.Skulls));
		return false;
	}

	public void ReloadLevelData()
	{
		// Reapplies the current level's stats (m_Level, not the next level) without changing the
		// level, and refills hitpoints. Storage-increase events fire only when space grew. Only
		// shield generators take shield values. UpdateData(false) pushes only if something
		// differs.
		BuildingLevel data = BuildingManager.Instance.GetBuildingLevelDataFor(this.buildingType, m_Level);
		if(data != null)
		{
			Debug.Log("Building:ReloadLevelData() - setting data");
			int storageSpace1Before = this.data.GetGoldStorageSpace(true);
			int storageSpace2Before = this.data.RumStorageSpace;

			this.data.GoldStorageSpace = data.storage1;
			this.data.RumStorageSpace = data.storage2;

			if (this.data.GetGoldStorageSpace(true) > storageSpace1Before)
				DeltaDNA.Singleton<GameManager>.Instance.GoldStorageIncreased();

			if (this.data.RumStorageSpace > storageSpace2Before)
				DeltaDNA.Singleton<GameManager>.Instance.RumStorageIncreased();

			int maxHitpoints = data.hitpoints;
			Debug.Log(this.name + " HP: " + maxHitpoints + "/" + this.maxHitpoints);
			this.m_iHitpoints = maxHitpoints;
			this.maxHitpoints = maxHitpoints;
			this.data.HitPoints = maxHitpoints;

			if (BuildingManager.IsShieldGenerator(this.buildingType))
			{
				int hp = data.shieldHitpoints;
				this.shieldHitPoints = hp;
				this.maxShieldHitPoints = hp;
				this.data.ShieldHitPoints = hp;
			}

			this.data.ItemStorageSpace = data.itemStorageAmount;
			this.data.Range = data.range;
			this.data.SetDamage(data.damage);
			this.data.FireRate = data.attackspeed;
            this.data.DamageFalloff = data.damageFalloff;
            this.data.RangeFalloff = data.rangeFalloff;

			UpdateData(false);
		}
		else
		{
			Debug.Log("Building:ReloadLevelData() - Level data was null");
		}
	}

	internal void SetShieldAmount(int maxShield)
	{
		// Sets both current and maximum shield, and disables the existing shield bar's component.
		this.maxShieldHitPoints = maxShield;
		this.shieldHitPoints = maxShield;

		if(shieldBar)
		{
			shieldBar.enabled = false;
		}
	}

	protected void LevelUp()
	{
		// Needs data and a BuildingManager. EndUpgrading runs before Level is raised, and the
		// Level setter swaps in the new model. The next level's storage, hitpoints, range, damage
		// and fire rate are then copied and saved. onBuildingUpgraded fires, and ChestManager gets
		// AddPlayerXP as its callback. Without next-level data only EndUpgrading runs and the
		// level stays the same.
		if(data == null)
		{
			return;
		}

		if(BuildingManager.Instance == null)
		{
			return;
		}

		BuildingManager.Instance.previousUpgradeBuilding = transform;

		if(constructionBar != null && constructionBar.gameObject != null)
		{
			Destroy(constructionBar.gameObject);
			constructionBar = null;
		}
		
		if(BuildingUpgradedParticle == null)
		{
			BuildingUpgradedParticle = ResourceManager.Load("Particles/BuildingUpgradeFinishedParticle") as GameObject;
		}

		AudioManager.sharedInstance.PlaySound("SFX/building_ready", SoundInterruptType.DontInterrupt);

		if (BuildingUpgradedParticle != null)
		{
			StartCoroutine(ShowParticleAfterLoadingScreen());
		}

		BuildingLevel levelData = BuildingManager.Instance.GetBuildingLevelDataFor(this.buildingType, m_Level + 1);
		if (levelData != null)
		{
			if( BuildingManager.IsMansion(this.buildingType) )
			{
				PlayerPrefs.SetInt("ProductionBuildingIndicator", 0);
				PlayerPrefs.SetInt("DefenseBuildingIndicator", 0);
				PlayerPrefs.SetInt("ProductionBuildingIndicator", 0);
				PlayerPrefs.Save();
			}

			EndUpgrading();
			Level += 1;


			Debug.Log("Level UP!");

			int storageSpace1Before = this.data.GetGoldStorageSpace(true);
			int storageSpace2Before = this.data.RumStorageSpace;
            
			this.data.GoldStorageSpace = levelData.storage1;
			this.data.RumStorageSpace = levelData.storage2;

			if (this.data.GetGoldStorageSpace(true) > storageSpace1Before)
				DeltaDNA.Singleton<GameManager>.Instance.GoldStorageIncreased();

			if (this.data.RumStorageSpace > storageSpace2Before)
				DeltaDNA.Singleton<GameManager>.Instance.RumStorageIncreased();

			int hitpoints = levelData.hitpoints;
			m_iHitpoints = hitpoints;
			maxHitpoints = hitpoints;
			this.data.ItemStorageSpace = levelData.itemStorageAmount;
			this.data.Range = levelData.range;
			this.data.SetDamage(levelData.damage);
			this.data.FireRate = levelData.attackspeed;

			UpdateData(true);

			if(BuildingManager.onBuildingUpgraded != null)
			{
				BuildingManager.onBuildingUpgraded(this);
			}

			ChestManager.BuildingUpgraded(this, AddPlayerXP);



			// make sure damage is correctly set to new building
			this.data.HitPoints = hitpoints;


			SetRangeIndicatorActive(false);

		}
		else
		{
			Debug.LogWarning("No level data for: " + this.buildingType.ToString() + " for level: " + (this.m_Level + 1) );
			EndUpgrading();
		}
		




		// Recreate the defenders
		RemoveDefenders();
		
		SpawnDefenders();

		// An existing indicator is hidden. Otherwise one is created now, because a building with
		// no range at the old level may have one at the new level.
		if(_rangeIndicator != null)
		{
			_rangeIndicator.ShowRangeIndicator(false, 0f);
		}
		else
		{
			InitRangeIndicator();
		}

		// The plane is rebuilt because its size follows the collider, which SwitchModel may have
		// resized for the new model.
		if(ConstructionVisualizerPlane != null)
		{
			Destroy(ConstructionVisualizerPlane);
		}
		ConstructionVisualizerPlane = null;
		InitConstructionVisualizerPlane();
		BuildingManager.Instance.InvalidateStorages();
	}

	void AddPlayerXP()
	{
		// Skip this if this building has been destroyed
		if(this == null)
		{
			return;
		}

		int xp = BuildingManager.Instance.GetXPGained(this.BuildingTime);
		if (xp >= 0 && DeltaDNA.Singleton<GameManager>.Instance.IsInPlayerStronghold())
		{
			DeltaDNA.Singleton<GameManager>.Instance.XP += xp;


			if(cachedTransform != null)
			{
				GUIManager.Instance.ShowCollectMessage3D(xp, "xp_icon_small", cachedTransform.position, new Color(75/255f, 219/255f, 121/255f), string.Empty, true);
			}
		}
	}

	IEnumerator ShowParticleAfterLoadingScreen()
	{
		// Polls once per second until the loading screen is off, so the upgrade effect is not
		// played behind it.
		while(GUIManager.Instance && GUIManager.Instance.loadingSreenIsOn)
		{
			yield return Yielders.Get(1.0f);
		}
		ObjectPoolManager.CreatePooledParticle(BuildingUpgradedParticle, cachedTransform.position, Quaternion.identity, 1f, 6);
	}

	public virtual void UpdateData(bool bImportant = true, bool bForceFull = false )
	{
		// Saves only in the player's own stronghold, with data present, outside evil camps and
		// replays, and never for the special shop. Type, position and rotation are copied only
		// when the building is not being dragged (or bForceFull), so a drag never saves in-between
		// positions. Level and upgrading changes invalidate BuildingManager's cached totals. With
		// bImportant at its default of true, the data is pushed even when nothing changed.
		if(DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel == null || DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
		{
			return;
		}

		if(data == null || evilCampBuilding || ReplayManager.Instance.IsReplaying())
		{
			return;
		}

		if(buildingType == eBuildingType.SPECIAL_SHOP)
		{
			return;
		}

		bool bChanged = false;

		if(data.Level != Level)
		{
			data.Level = Level;
			bChanged = true;
			if(BuildingManager.Instance)
			{
				if(BuildingManager.IsMansion(data.Type))
				{
					BuildingManager.Instance.InvalidateMansionLevel();
				}
				else
				if(BuildingManager.IsCarpenter(data.Type))
				{
					BuildingManager.Instance.InvalidateCarpenterAmount();
				}
			}
		}

		if(!BuildingManager.Instance.IsBuildingBeingMoved(this) || bForceFull)
		{
			if(data.Type != buildingType)
			{
				data.Type = buildingType;
				bChanged = true;
			}

			if(data.Position != cachedTransform.position)
			{
				data.Position = cachedTransform.position;
				bChanged = true;
			}

			if(data.Rotation != cachedTransform.rotation)
			{
				data.Rotation = cachedTransform.rotation;
				bChanged = true;
			}
		}

		if (data.HitPoints != m_iHitpoints)
		{
			data.HitPoints = m_iHitpoints;
			bChanged = true;
		}
		
		// If we are upgrading the building we're not adding it to the data.
		if(data.Upgrading != Upgrading)
		{
			if(BuildingManager.Instance)
			{
				BuildingManager.Instance.InvalidateConstructionCount();
				if(BuildingManager.IsMansion(data.Type))
				{
					BuildingManager.Instance.InvalidateMansionLevel();
				}
				else
				if(BuildingManager.IsCarpenter(data.Type))
				{
					BuildingManager.Instance.InvalidateCarpenterAmount();
				}
			}
			data.Upgrading = Upgrading;
			bChanged = true;
		}

		if (data.ConstructionStarted != ConstructionStarted)
		{ 
			data.ConstructionStarted = ConstructionStarted;
			bChanged = true;
		}

		if (bChanged || bImportant)
		{
			BuildingManager.Instance.SetBuildingData(data);
		}
	}

	[System.Reflection.ObfuscationAttribute(Feature = "renaming")]
	public override void OnHeld()
	{
		// Ignores enemy buildings, friend buildings other than the gift sign, non-buildable
		// buildings, multi-touch, open windows and immovable buildings. If not yet dragging, a
		// building with constructed or removed markers stays put. Otherwise holding longer than
		// 0.3 s while no other building moves starts a drag.
		if (enemyBuilding ||(friendBuilding && buildingType != eBuildingType.GIFT_SIGN))
		{
			return;
		}

		if(!buildable)
		{
			return;
		}

		if(Input.touchCount > 1 || GUIManager.Instance.AnyInGameWindowVisible())
		{
			return;
		}

		if(!canMove)
		{
			return;
		}

		if(!BuildingManager.Instance)
		{
			return;
		}

		if(!BuildingManager.Instance.canTouchBuilding)
		{
			return;
		}

		if( BuildingManager.Instance.IsBuildingBeingMoved(this) == false )
		{
			// We do one more check on holding just so we dont move buildings that are constructed.
			if(GetComponentInChildren<BuildingConstructed>() != null || GetComponentInChildren<BuildingRemoved>() != null)
			{
				return;
			}

			if (BuildingManager.Instance.IsBuildingBeingMoved() == false && TouchManager.Instance.HeldTimer > 0.3f)
			{
				StartMove();
			}
		}
		else
		{
			BuildingManager.Instance.isBuildingHeld = true;

			MoveMode = eBuildingMoveMode.MOVE_ACTIVE;
			if(BuildingManager.Instance.IsBuildingBeingMoved(this))
			{
				// While dragging, a new ray is cast only after the pointer moves more than one
				// screen unit. The build-collision layers are tried first and the ground second,
				// and heldOffset keeps the grabbed point under the finger.
				float holdDist = Vector3.Distance(lastPosOnHeld, TouchManager.Instance.MousePosOnHeld);
				if(holdDist > 1)
				{
					lastPosOnHeld = TouchManager.Instance.MousePosOnHeld;
					Ray ray = Camera.main.ScreenPointToRay(TouchManager.Instance.MousePosOnHeld);

					RaycastHit hit;
					// First trace if we are hitting a building
					if (Physics.Raycast(ray, out hit, float.PositiveInfinity, BuildCollisionLayer))
					{
						Vector3 worldPos = hit.point + heldOffset;
						MoveTo(worldPos);
					}
					// Then trace the ground
					else if(ToolKit.TraceGround(ray, ref hit))
					{
						Vector3 worldPos = hit.point + heldOffset;
						MoveTo(worldPos);
					}
				}
			}
		}
	}

	private Vector3 lastPosOnHeld;
	private Vector3 heldOffset = Vector3.zero;

	[System.Reflection.ObfuscationAttribute(Feature = "renaming")]
	public override void OnPress()
	{
		// Freezing the camera for this frame keeps a drag on the building from panning the view.
		if(RtsCamera.instance && BuildingManager.Instance.IsBuildingBeingMoved(this))
		{
			RtsCamera.instance.FreezeForThisFrame = true;
		}
		if(!enemyBuilding)
		{
			if(friendBuilding)
			{
				if(Attackable())
				{
					RequestBuildingWindow();
				}
			}
			else
			{
				RequestBuildingWindow();
			}

			// The offset from the touched ground point to the building's pivot is kept flat.
			// Example: building at (10, 0, 10) touched at (11, 0, 9) gives (-1, 0, 1).
			Ray ray = Camera.main.ScreenPointToRay(TouchManager.Instance.MousePosOnEnter);
			RaycastHit hit = new RaycastHit();
			if (ToolKit.TraceGround(ray, ref hit))
			{
				heldOffset = cachedTransform.position - hit.point;
				heldOffset.y = 0.0f;
			}
			else
			{
				heldOffset = Vector3.zero;
			}
		}
	}

	[System.Reflection.ObfuscationAttribute(Feature = "renaming")] 
	public override void OnRelease()
	{
		// Enemy buildings never open the menu. OpenRadialMenu still needs the request set by
		// OnPress, which StartMove clears when a press becomes a drag.
		heldOffset = Vector3.zero;
		if(!enemyBuilding && !friendBuilding)
		{
			OpenRadialMenu();
		}
		else if(friendBuilding)
		{
			OpenRadialMenu();
		}
	}
	protected bool requestOpenBuildingWindow = false;
	public void RequestBuildingWindow()
	{
		// The request is cleared first and set again only when the building is not being dragged.
		// The click clip plays and is followed by a queued crossfade to whichever idle clip
		// exists.
		requestOpenBuildingWindow = false;
		if(BuildingManager.Instance.IsBuildingBeingMoved(this))
		{
			return;
		}

		requestOpenBuildingWindow = true;


		if (this.anim)
		{
			if (this.anim.GetClip(Building.animIdle) || this.anim.GetClip(Building.animIdleAlt))
			{
				this.PlayAnimation(Building.animClick, false);

				if (this.anim.GetClip(Building.animIdle) != null)
				{
					this.anim.CrossFadeQueued(Building.animIdle, 0.1f);
				}
				else if (this.anim.GetClip(Building.animIdleAlt) != null)
				{
					this.anim.CrossFadeQueued(Building.animIdleAlt, 0.1f);
				}
			}
		}
	}

	public void CloseRadialMenu()
	{
		ShowRangeIndicator(false);
	}

	public void OpenRadialMenu()
	{
        
		// Aborts in enemy strongholds and without a window request. It also aborts without data
		// (except the mermaid type), while any building is moving, when the tutorial forbids it,
		// when the menu is already open or when a highlight is active.
		if (DeltaDNA.Singleton<GameManager>.Instance.IsInEnemyStronghold() == true)
		{
			return;
		}

			
		if (!requestOpenBuildingWindow || (Data == null && buildingType != eBuildingType.BRAWL_MERMAID))
		{
			return;
		}
		if(BuildingManager.Instance.IsBuildingBeingMoved())
		{
			return;
		}
		
		if(TutorialsManager.Instance.CanShowRadialMenu( this ) == false)
		{
			return;
		}


		if(GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU)
		{
			return;
		}

        if(UICamera.HasHightLightObj != null)
        {
            return;
        }
		// The upgrade sign is destroyed, not hidden; ShowUpgradeIndicator creates it again later.
		if(upgradeIndicator)
		{
			Destroy(upgradeIndicator);
		}

		if (this.activationSound != null)
		{
			AudioManager.sharedInstance.playSfx(activationSound, SoundInterruptType.DontInterrupt);
		}
		else
		{
			AudioManager.sharedInstance.PlaySound("SFX/menu_click_01");
		}

		if(RtsCamera.instance)
		{
			RtsCamera.instance.JumpTo(cachedTransform.position);
            RtsCamera.instance.ForcedUpdate();
        }
		UIPanel panel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.RADIAL_MENU, true);
		if (panel != null)
		{
			RadialMenu rMenu = panel.GetComponent<RadialMenu>();
			rMenu.Init(this);

			// Toggle notification icon
			if(showIcon)
			{
                if(BuildingManager.IsBlacksmith(this.buildingType) && CardManager.IsAbleToUpgradeCard())
                {
                    rMenu.NotifIcon.SetActive(true);
                }
                else if (BuildingManager.IsBarracks(this.buildingType) && CardManager.IsDamagedCard())
                {
                    rMenu.NotifIcon.SetActive(true);
                }
                else
                {
                    rMenu.NotifIcon.SetActive(false);
                }
			}
			else
			{
				rMenu.NotifIcon.SetActive(false);
			}
			RemoveCollectible();

			SetConstructionBarVisible(false);
			SetTrainingBarVisible(false);
			SetRaidMissionBarVisible(false);
			SetConsumableActionBarVisible(false);
			hiddenBars = true;

			ShowRangeIndicator(true);
		}
	}

	private bool hiddenBars;

	/// <summary>
	/// Moves this building to a new location. Can force the position or not.
	/// </summary>
	/// <param name="position">The position to move to.</param>
	/// <param name="bForceMove">Should we forcefully move or not.</param>
	public virtual void MoveTo( Vector3 position, bool bForceMove = false, bool snapToGrid = true, bool useAnchor = true)
	{
		AreaSubGrid prevGridArea = new AreaSubGrid(Vector2.zero, 0, 0);

		if (BlockerManager.Instance)
		{
			prevGridArea = BlockerManager.Instance.GetReservedAreaFor(this);
		}

		// Snapping floors x and z to whole units. A footprint whose rounded x size is even sits on
		// integer lines, and an odd one is shifted to half-unit centres. Example: x 3.7 with width
		// 3 gives 3.5, and with width 2 gives 3. The x size decides for z as well.
		Vector3 newPosition = snapToGrid ? new Vector3(Mathf.FloorToInt(position.x), position.y, Mathf.FloorToInt(position.z)) : position;

		if (snapToGrid && cachedCollider)
		{
			bool even = Mathf.RoundToInt( cachedCollider.bounds.size.x ) % 2 == 0;
			if(even)
			{
				newPosition.x = Mathf.FloorToInt(newPosition.x);
				newPosition.z = Mathf.FloorToInt(newPosition.z);
			}
			else
			{
				newPosition.x = Mathf.FloorToInt(newPosition.x) + 0.5f;
				newPosition.z = Mathf.FloorToInt(newPosition.z) + 0.5f;
			}
		}

		if (ToolKit.DropToGround(ref newPosition))
		{
		}

		bool newPositionValid = true;

		// The new position is applied only when forced or while this building is being dragged.
		// Placement is then rechecked, the cached position refreshed and off-mesh links rebuilt.
		if (bForceMove || BuildingManager.Instance.IsBuildingBeingMoved(this))
		{
			this.cachedTransform.position = newPosition;

			if (newPositionValid == true)
			{
				_AttachAnchors();
				this.position = this.cachedTransform.position;

				InitOffmeshLinks();
			}
		}

		// The move sound plays only when the reserved grid origin changed and the previous
		// reservation had a size.
		AreaSubGrid curGridArea;
		if (BlockerManager.Instance)
		{
			curGridArea = BlockerManager.Instance.GetReservedAreaFor(this);
			bool slotChanged = curGridArea.origin != prevGridArea.origin;
			if ((prevGridArea.gridWidth != 0 || prevGridArea.gridHeight != 0) && slotChanged)
			{
				AudioManager.sharedInstance.playSfx("SFX/move_building", SoundInterruptType.DontInterrupt);
			}
		}
	}

	public void UpdateHealthBar()
	{
		if(healthBar != null)
		{
			healthBar.UpdateBar(m_iHitpoints);
		}
	}

	public void UpdateShieldhBar()
	{
		if(shieldBar != null)
		{
			shieldBar.UpdateBar(shieldHitPoints);
		}
	}

	public virtual bool Attackable(bool consumable = false)
	{
		// The base class reports every building as attackable, whatever the argument.
		return true;
	}

	[System.NonSerialized]
	private DamageMessage currentDamage;
	public virtual void Takehit(int damage, GameObject attacker, eWeaponTypes attackerWeapon, bool bReplayHit = false)
	{
		// Hits on a destroyed building are ignored. During a replay only hits flagged as replay
		// hits apply, so replayed damage comes only from recorded events. The first hit creates
		// the shield bar while a shield stands, and the health bar otherwise.
		if (this.Destroyed) return;
		if (m_iHitpoints == 0)
			return;

		bool isReplaying = ReplayManager.Instance.IsReplaying();
		if(isReplaying && !bReplayHit)
		{
			return;
		}

		if (hasShield && !shieldDestroyed && shieldBar==null && GUIManager.Instance != null) 
		{
			shieldBar = GUIManager.Instance.AddHealthBar(Color.blue, 0, this.maxShieldHitPoints, this.shieldHitPoints);
			if(shieldBar != null && shieldBar.cachedGameObject != null)
			{
				shieldBar.cachedGameObject.name = name + "_ShieldBar";
			}
		} 
		else if (healthBar==null && GUIManager.Instance != null) 
		{
			healthBar = GUIManager.Instance.AddHealthBar(Color.red, 0, this.maxHitpoints, this.m_iHitpoints);
			if(healthBar != null && healthBar.cachedGameObject != null)
			{
				healthBar.cachedGameObject.name = name + "_HealthBar";
			}
		}

        if(!isReplaying)
        {
		    // Loot is taken before hitpoints fall, because GiveLoot divides the damage by the
		    // hitpoints left.
		    GiveLoot(damage);
        }

		bool isEnraged = false;
		SquadMemberAI attackerAI = (attacker == null ? null : attacker.GetComponent<SquadMemberAI>());
		if(attackerAI)
		{
			isEnraged = attackerAI.IsEnraged();
		}

		UnitTypes unitType = attackerAI ? attackerAI.unitType : UnitTypes.NONE;

		int _realDamage = 0;

		if (hasShield && !shieldDestroyed)
		{
			_realDamage = Mathf.Min(shieldHitPoints, damage);

			if(unitType == UnitTypes.CANNON_UNIT)
			{
				MissionManager.Instance.IncStat(MissionManager.StatsTypes.LASER_SHIELD_DAMAGE, _realDamage );
			}

			// The shield takes the whole hit, and nothing carries over to hitpoints. Example:
			// shield 30, hit 50 leaves shield 0 and hitpoints unchanged.
			shieldHitPoints = Mathf.Clamp(shieldHitPoints - damage, 0, maxShieldHitPoints);

			if (myShield != null)
			{
				if (shieldHitPoints <= 0)
				{
					_realDamage = shieldHitPoints;

					if (myShield != null) myShield.DestroyShield ();

					if(shieldBar)
					{
						GUIManager.Instance.RemoveHealthBar(shieldBar);
						shieldBar = null;
					}
				}
				else
				{
					if (myShield != null) myShield.ShieldHit(); //Shield effect when shieldHitPoints still above 0;
				}
			}
		}
		else
		{
			// The displayed damage is capped at the hitpoints left, but a killing blow shows the
			// full maximum. Example: 40 of 200 hp and a hit of 100 leave 0 hp and show 200.
			_realDamage = Mathf.Min(m_iHitpoints, damage);
			m_iHitpoints = Mathf.Clamp(m_iHitpoints - damage, 0, maxHitpoints);
			if(m_iHitpoints <= 0)
			{
				_realDamage = maxHitpoints;
			}
		}

		Color dmgColor = enemyBuilding ? Color.white : Color.red;
		if (DamageMessage.useAdditiveMessages)
		{
			// With additive messages, hits add to the live message, capped at maxHitpoints. On a
			// kill the message lingers 0.5 s, grows and slows, and stops following the building
			// that is about to vanish.
			if(currentDamage == null || currentDamage.lifeTime <= 0)
			{
				currentDamage = DamageMessage.Init(cachedTransform, _realDamage);
				if(currentDamage != null)
				{
					currentDamage.SetColor(dmgColor);
				}
			}
			else
			{
				int currentAmount = Mathf.Min(currentDamage.currentAmount + _realDamage, maxHitpoints);
				currentDamage.SetAmount(currentAmount);
			}
			
			if(currentDamage != null)
			{
				if(isEnraged)
				{
					currentDamage.SetColor(Color.yellow);
				}

				if(m_iHitpoints <= 0)
				{
					currentDamage.lifeTime = 0.5f;
					currentDamage.scale = 1.25f;
					currentDamage.fadeOutSpeed *= 0.5f;
					currentDamage.speedY *= 0.25f;

					currentDamage.SetFollowTarget(null);
				}
			}
		}
		else
		{
			DamageMessage obj = DamageMessage.Init(cachedTransform, _realDamage);
			if(obj != null)
			{
				obj.SetColor(dmgColor);
			}
		}

		UpdateHealthBar();
		UpdateShieldhBar();
		UpdateCostOverride();

		if (ReplayManager.Instance.IsRecording())
		{
			// A kill is recorded as 99999 damage so playback always destroys the building,
			// whatever its hitpoints are then.
			ReplayManager.Instance.RecordEvent(new TakeHitBuildingEvent(this.cachedGameObject, ((m_iHitpoints <= 0) ? 99999 : damage), attackerWeapon));
		}

		if (m_iHitpoints <= 0)
		{
			// m_bDestroyed makes the raid percentage and rewards count only once per building.
			if (m_bDestroyed == false)
			{
				if(!isReplaying && RaidManager.Instance != null)
				{
					if( RaidManager.Instance.AffectsRaidPercentage( this ) )
					{
						RaidManager.Instance.DestroydEnemyBuildings++;
					}
					RaidManager.Instance.AddRewardByBuildingType(this, unitType);
				}
			}
			
			if(!isReplaying)
			{
				if (DeltaDNA.Singleton<GameManager>.Instance.IsInEnemyStronghold() )
				{

					JALROTIA_JSONObject obj = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
					obj.AddField("building_id", this.data.Id);

					NetworkManager.Instance.Request(new UrlRequest("/building_destroyed/" + DeltaDNA.Singleton<GameManager>.Instance.PlayerId, new Hashtable { { "data", obj.Print(false) } }));
				}
			}
			
			if(this.DestructionParticle != null)
			{
				Vector3 pos = Vector3.zero;
				pos = cachedTransform.position;
				
				ObjectPoolManager.CreatePooledParticle(DestructionParticle, pos, Quaternion.identity, 1, 6);
			}

			if (AudioManager.sharedInstance != null)
			{
				if(string.IsNullOrEmpty(destructionSound))
				{
					destructionSound = "SFX/building_destroyed_wood_0";
				}

				AudioManager.sharedInstance.PlaySound(destructionSound, SoundInterruptType.Interrupt);
			}

			if (ExplosionRipple.sharedInstance != null)
			{
				ExplosionRipple.sharedInstance.AddForce(this.position, this.explosionForce, this.explosionDuration, true);
			}

			m_bDestroyed = true;
			if (this.EnableRubble == true)
			{
				this.SpawnRubble();
			}

			if(!isReplaying)
			{
				SpawnPickup();
			}
			
			// The building is moved far away and deactivated, which runs OnDisable and takes it
			// out of the registry. Shield generators and onBuildingDestroyed listeners are told
			// last.
			RootScript[] rootScripts = this.GetComponentsInChildren<RootScript>();
			if (rootScripts != null && rootScripts.Length > 0)
			{
				for (int i = 0; i < rootScripts.Length; i++)
				{
					RootScript rootScript = rootScripts[i];
					if (rootScript)
					{
						rootScript.transform.position = Vector3.one * -10000.0f;
					}
				}
			}
			else
			{
				this.cachedTransform.position = Vector3.one * -10000.0f;
			}

			if(healthBar)
			{
				GUIManager.Instance.RemoveHealthBar(healthBar);
				healthBar = null;
			}

			cachedGameObject.SetActive(false);
			RemoveDefenders();

			if(this is BuildingShieldGenerator)
			{
				(this as BuildingShieldGenerator).OnGeneratorDestroyed(this);
			}

			if(BuildingManager.onBuildingDestroyed != null)
			{
				BuildingManager.onBuildingDestroyed(this);
			}
		}
	}

	/// <summary>
	/// Defensive traps will not count towards destroying a base
	/// </summary>
	/// <returns><c>true</c>, if defensive trap was ised, <c>false</c> otherwise.</returns>

	public virtual bool IsDefensiveTrap()
	{
		// Only defence-class buildings can qualify, and then only the listed mine, trap, bomb,
		// defensive-unit and gift types.
		if (this.buildingClass != eBuildingClass.DEFENCE)
			return false;

		switch (this.buildingType)
		{
			case eBuildingType.MINE:
			case eBuildingType.MINE_ALIEN:
			case eBuildingType.PIRATE_TRAP:
			case eBuildingType.PIRATE_TRAP_ALIEN:
			case eBuildingType.DEFENSIVE_UNIT_SCALLYWAG:
			case eBuildingType.DEFENSIVE_UNIT_SCOUNDREL:
			case eBuildingType.DEFENSIVE_UNIT_CLUBBER:
			case eBuildingType.DEFENSIVE_UNIT_SEADOG:
			case eBuildingType.BOMB_O_CLOCK:
			case eBuildingType.BOMB_O_CLOCK_ALIEN:
			case eBuildingType.GIFT_SIGN:
			case eBuildingType.SPECIAL_GIFT:
			case eBuildingType.GIFT_BARREL:
				return true;
		}

		return false;
	}

	private void GiveLoot(int damage)
	{
		// Loot comes only from enemy buildings with hitpoints left. The share is damage over
		// current hitpoints, capped at 1. Each resource gives ceil(raidable × share × buffs),
		// clamped to what remains, and that amount is removed from the raidable total.
		if (data == null)
			return;
		if (m_iHitpoints <= 0)
			return;

		if (ReplayManager.Instance.IsReplaying())
		{
			return;
		}

		float damagePercentage = Mathf.Clamp01((float)damage / (float)m_iHitpoints);

		if (enemyBuilding)
		{
			float cleverAccountingBuffAmount = 1f;
			float waterItDownBuffAmount = 1f;
			float combatResourcesBuffAmount = 1f;

			if (BuffManager.Instance)
			{
				cleverAccountingBuffAmount = BuffManager.Instance.GetBuffAmountByID(true, BuffID.CLEVER_ACCOUNTING);
				waterItDownBuffAmount = BuffManager.Instance.GetBuffAmountByID(true, BuffID.WATER_IT_DOWN);
				combatResourcesBuffAmount = BuffManager.Instance.GetBuffAmountByType(true, buffYieldType.COMBAT_RESOURCE_BOOST);
			}

			if (RaidableGold > 0)
			{
				// Example with no buffs: 1000 raidable gold and 300 hp, a hit of 60 gives 0.2, so
				// 200 gold, leaving 800 and 240 hp. The next hit of 60 gives 0.25 of 800, again
				// 200. A killing hit has share 1 and takes the rest.
				int amount = Mathf.Clamp(Mathf.CeilToInt(RaidableGold * damagePercentage * waterItDownBuffAmount * combatResourcesBuffAmount), 0, RaidableGold);

				if (amount > 0)
				{
					if(RaidManager.Instance)
					{
						RaidManager.Instance.AddCollectedGold(amount);
					}
					RaidableGold -= amount;
				}
			}

			if (RaidableRum > 0)
			{
				int amount = Mathf.Clamp(Mathf.CeilToInt(RaidableRum * damagePercentage * cleverAccountingBuffAmount * combatResourcesBuffAmount), 0, RaidableRum);

				if (amount > 0)
				{
					if(RaidManager.Instance)
					{
						RaidManager.Instance.AddCollectedRum(amount);
					}
					RaidableRum -= amount;
				}
			}
		}
	}

	private void UpdateUpgradeNotification()
	{
		CancelUpgradeNotification();

		float buildingTime = 0;
		
		BuildingLevel bLevelData = BuildingManager.Instance.GetBuildingLevelDataFor(this.buildingType, this.Level +1);
        if (bLevelData != null)
		{
            buildingTime = bLevelData.buildingtime;
		}
		
		System.DateTime upgradeEnd = ConstructionStarted.AddSeconds(buildingTime);
		
		int inSeconds = 0;
		if(upgradeEnd > NetworkManager.Now)
		{
			inSeconds = (int)(upgradeEnd-NetworkManager.Now).TotalSeconds;
		}
	}

	private void CancelUpgradeNotification()
	{
		// Needs data, because the notification group is keyed by the building's id.
		NotificationManager.Instance.CancelScheduledNotificationsByGroup("Construction_" + data.Id);
	}

	protected virtual void StartUpgrade(bool bAddScaffold)
	{
		// Non-buildable buildings never upgrade. A level-0 building is also flagged as
		// constructing. Walls get no scaffold.
		if(!buildable)
		{
			return;
		}

		m_bUpgrading = true;

		if (m_Level <= 0)
		{
			m_bConstructing = true;
		}

		if (bAddScaffold && buildingClass != eBuildingClass.WALL)
			CreateGenericWalls();

		// Ready time is start plus the next level's build time. Without level data the build time
		// is 0 and the upgrade is ready at once.
		ConstructionStarted = NetworkManager.Now;
		float buildingTime = 0;
		
		BuildingLevel levelData = BuildingManager.Instance.GetBuildingLevelDataFor(this.buildingType, this.Level +1);
		if (levelData != null)
		{
			buildingTime = levelData.buildingtime;
		}
		BuildingTime = buildingTime;
		ConstructionReady = ConstructionStarted.AddSeconds(buildingTime);
		UpdateData();
		
		
		if(cachedGameObject != null)
		{
			UnityEngine.Object particle = null;
			// Footprints whose width plus depth is under 5 get the small construction particle,
			// and larger ones get the large one. It is parented to the building and destroyed
			// after BuildingTime seconds.
			if(cachedCollider.bounds.size.x + cachedCollider.bounds.size.z < 5)
			{
				particle = ResourceManager.Load("Particles/Construction");
			}
			else
			{
				particle = ResourceManager.Load("Particles/ConstructionLarge");
			}
			
			if(particle)
			{
				destroyedParticle = Instantiate(particle, cachedTransform.position,Quaternion.identity) as GameObject;
				if(destroyedParticle != null)
				{
					destroyedParticle.transform.parent = cachedTransform;
					Destroy(destroyedParticle, BuildingTime);
				}
			}
		}

		AudioManager.sharedInstance.playSfx("SFX/upgrade_building", SoundInterruptType.DontInterruptButInterruptOthers);
	}

	protected IEnumerator PreloadLevelModels()
	{
		// The file index is clamped to the last prefab. After the async preload finishes, one more
		// frame passes before SetLevelModel(false) builds from the loaded resource.
		string file = (levelPrefabsString.Length <= Level) ? levelPrefabsString[levelPrefabsString.Length-1] : levelPrefabsString[Level];
		string folder = (LoadFromAssetBundle ? "buildings" : null);

		AsyncOperation request = ResourceManager.Preload(file, folder);
		while (request != null && !request.isDone)
		{
			yield return null;
		}

		yield return null;
		SetLevelModel(false);
	}

	public void CreateScaffolds()
	{
		return;
	}

	private void CreateGenericWalls()
	{
		// Called every frame while upgrading. The scaffold is created once, after switching to the
		// current level's model. The real model is then hidden and taken out of the mesh merger
		// while the scaffold shows.
		if (_genericBuildingConstructionRes != null && _genericBuildingConstruction == null)
		{
			SwitchModel(Level);
			_genericBuildingConstruction = Instantiate(_genericBuildingConstructionRes, Vector3.zero, Quaternion.identity) as GameObject;
			_genericBuildingConstruction.transform.SetParent(transform, false);
			CalculateNormals(_genericBuildingConstruction);
		}

		if (_genericBuildingConstruction != null && this.buildingModel != null && this.buildingModel.activeSelf == true)
		{
			this.buildingModel.SetActive(false);

			if(m_MeshMerger != null)
			{
				m_MeshMerger.RemoveMesh(cachedGameObject);
			}
		}

	}

	public virtual void SetLevelModel( bool Init )
	{
		// LevelModelLoaded stays false until a model is in place, and Init defers the work to the
		// preload coroutine. Level 0 shows prefab index 1 and checks placement without building
		// indicators. The Level setter calls this, so every level assignment builds the model
		// again.
		LevelModelLoaded = false;

		if(!buildable)
		{
			return;
		}

		if (Init == true)
		{
			StartCoroutine(PreloadLevelModels());
			return;
		}

		if (levelPrefabsString.Length > 0)
		{			

			if (Level == 0)
			{
				CreateScaffolds();

				SwitchModel(1);
                CheckPlacement();
				LevelModelLoaded = true;
				return;
			}

			// I have had a strange bug with the model actually beeing set back to empty, probably because this is the only place where I change the model
			if (this.buildingScaffolds)
			{
				Destroy(buildingScaffolds);
				this.buildingScaffolds = null;
			}

            SwitchModel(Level);

            if (enemyBuilding)
			{
				HideDefensiveBuilding();
			}
		}

		InitRangeIndicator();
		InitConstructionVisualizerPlane();

		LevelModelLoaded = true;
	}
	protected virtual void SwitchModel(int level)
	{
		// Example: 3 prefabs at level 5 load index 2, the last entry.
		string base_folder = (LoadFromAssetBundle ? "buildings" : null);

        GameObject prefab = (levelPrefabsString.Length <= level) ? (ResourceManager.Load(levelPrefabsString[levelPrefabsString.Length-1], base_folder) as GameObject) : (ResourceManager.Load(levelPrefabsString[level], base_folder) as GameObject);
		SwitchModel(prefab);
	}

	protected void SwitchModel(GameObject prefab)
	{
		// The new model's collider becomes the AI collider, and its box center and size are copied
		// to the building's own box collider so the footprint matches the model. The AI collider
		// is disabled in own and friend strongholds until AttackStarted. The carpenter branch
		// casts this building to BuildingConstructionDronePad.
		if (!prefab)
		{
			return;
		}

		// Remove the previous model
		RemoveBuildingModel();

		// Create the new model
		buildingModel = (GameObject)Instantiate(prefab);
		if (!buildingModel)
		{
			return;
		}

		if( buildingType == eBuildingType.CARPENTER )
		{
			BuildingConstructionDronePad bcpad = (BuildingConstructionDronePad)(object)this;
			bcpad.FindMyDrone();
		}

		buildingModel.transform.parent = cachedTransform;
		buildingModel.transform.rotation = cachedTransform.rotation;

		this.AiCollider = buildingModel.GetComponent<Collider>();

		BoxCollider bb = cachedCollider as BoxCollider;
		BoxCollider prefabCollider = this.AiCollider as BoxCollider;
		if(prefabCollider != null)
		{
			bb.center = prefabCollider.center;
			bb.size = prefabCollider.size;
		}

		if(this._aiCollider != null && DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel != null )
		{
			if( DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD ||
				DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD)
			{
				_aiCollider.enabled = false;
			}
		}

		if (this.levelRotation != 0.0f)
		{
			buildingModel.transform.rotation *= Quaternion.Euler(0, this.levelRotation, 0);
		}


		// we need this for the move line to be in the same spot as the placement grid, if this building the point has a offset
		buildingModel.transform.localPosition = prefab.transform.localPosition;

		CalculateNormals(buildingModel);

		// The old Animation is destroyed and removed from culling. The new one starts its idle at
		// a random time, so neighbouring buildings do not move in step.
		if (anim != null)
		{
			if (AllowAnimationCulling)
			{
				AnimationCulling.sharedInstance.Remove(anim);
			}
			Destroy(anim);
		}

		anim = buildingModel.GetComponent<Animation>() ?? buildingModel.GetComponentInChildren<Animation>();

		if (anim != null)
		{
			if (anim.GetClip(Building.animIdle))
			{
				anim[Building.animIdle].time = UnityEngine.Random.Range(0, anim[Building.animIdle].length);
			}
			if (anim.GetClip(Building.animIdleAlt))
			{
				anim[Building.animIdleAlt].time = UnityEngine.Random.Range(0, anim[Building.animIdleAlt].length);
			}
		}

		if(this.anim)
		{
			InitAnimation();
		}
	}

	protected void RemoveBuilding()
	{
		// Vector2.down converts to (0, -10000, 0), so the building drops far below the map before
		// it is deactivated.
		cachedTransform.localPosition = Vector2.down * 10000.0f;
		cachedGameObject.SetActive(false);
	}

	protected void RemoveBuildingModel()
	{
		// The old model is pushed away and deactivated. For carpenters the drone is parented to
		// that old model's transform.
		Building building = this;
		if(!buildingModel)
		{
			return;
		}

		buildingModel.transform.localPosition = Vector2.down * 10000.0f;
		buildingModel.SetActive(false);
		if( buildingType == eBuildingType.CARPENTER )
		{
			BuildingConstructionDronePad bcpad = (BuildingConstructionDronePad)(object)building;
			bcpad.SetDroneParent(buildingModel.transform);
		}
	}

	public void SetVertexColorIndices(Mesh me, int start, int end)
	{
		// Records a vertex range for Highlight. CalculateNormals registers the full range of each
		// mesh found.
		ColorIndices ci = new ColorIndices(me,start,end);
		colorIndices.Add(ci);
	}

	public void ClearInvalidMeshColorIndices()
	{
		// Walks backwards so RemoveAt keeps the remaining indices valid. Unity's null check
		// catches destroyed meshes.
		for(int i = colorIndices.Count-1; i >= 0; i--)
		{
			if(colorIndices[i].mesh == null)
			{
				colorIndices.RemoveAt(i);
			}
		}
	}

	public static void CalculateNormals(GameObject obj)
	{
		// Collects the shared meshes of every MeshFilter and SkinnedMeshRenderer under obj. Their
		// vertex ranges are registered only when obj itself has a Building. Each vertex alpha is
		// set to 0, matching HighlightStatus.OFF, and written back only if something changed.
		// Editing shared meshes changes every object that uses them.
		if (!obj)
		{
			return;
		}

		Building building = obj.GetComponent<Building>();

		List<Mesh> meshes = new List<Mesh>();

		MeshFilter[] renderers = obj.GetComponentsInChildren<MeshFilter>();
		foreach( MeshFilter mf in renderers )
		{
			if( mf.sharedMesh != null )
			{
				meshes.Add( mf.sharedMesh );
				if(building)
				{
					building.SetVertexColorIndices(mf.sharedMesh, 0, mf.sharedMesh.vertexCount);
				}
			}
		}
		
		SkinnedMeshRenderer[] skinneds = obj.GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach( SkinnedMeshRenderer smr in skinneds )
		{
			if(smr.sharedMesh != null)
			{
				meshes.Add( smr.sharedMesh );
				if(building)
				{
					building.SetVertexColorIndices(smr.sharedMesh, 0, smr.sharedMesh.vertexCount);
				}
			}
		}
		
		for( int i = 0; i < meshes.Count; i++ )
		{
			Mesh mesh = meshes[i];
			Color32[] colors = mesh.colors32;
			bool overwrite = false;
			for( int j = 0, cnt = colors.Length; j < cnt ; j++ )
			{
				Color32 col = colors[ j ];
				if( col.a != 0 )
				{
					col.a = 0;
					colors[ j ] = col;
					overwrite = true;
				}
			}

			if( overwrite )
			{
				mesh.colors32 = colors;
			}
			mesh.RecalculateNormals();
		}		
	}

	private void InitAnimation()
	{
		// The click, event and training-done clips go on layer 1 in Once mode, so they play over
		// the idle on layer 0 and stop after one pass.
		if (!anim)
		{
			return;
		}

		if (AllowAnimationCulling)
		{
			AnimationCulling.sharedInstance.Add(anim);
		}

		if (anim[animClick])
		{
			anim[animClick].layer = 1;
			anim[animClick].wrapMode = WrapMode.Once;
		}

		if (anim[animEvent])
		{
			anim[animEvent].layer = 1;
			anim[animEvent].wrapMode = WrapMode.Once;
		}

		if (anim[animTrainingDone])
		{
			anim[animTrainingDone].layer = 1;
			anim[animTrainingDone].wrapMode = WrapMode.Once;
		}

		if (anim.GetClip(animIdle) != null)
		{
			anim.Play(animIdle);
		}
		else if (anim.GetClip(animIdleAlt) != null)
		{
			anim.Play(animIdleAlt);
		}
	}

	public void CheckPlacement()
	{
		_AttachAnchors();
	}

	protected virtual void _AttachAnchors()
	{
		// A building at height 0.25 or lower can never be placed. Its grid area must lie inside
		// the grid and be free. When the area is taken, the overlapping buildings are collected as
		// blockers. Without a BlockerManager only the height test applies.
		canPlace = true;
		buildingBlockers.Clear();

		if (cachedTransform.position.y <= 0.25f)
		{
			canPlace = false;
		}

		BlockerManager blockerManager = BlockerManager.Instance;
		if (canPlace && blockerManager)
		{
			AreaSubGrid area = blockerManager.GetReservedAreaFor(this);
			if (blockerManager.IsInsideGrid(area))
			{
				canPlace = blockerManager.IsGridFree(area);
				if (!canPlace)
				{
					FindOverlappingBuildings();
				}
			}
			else
			{
				canPlace = false;
			}
		}

		prevCanPlace = canPlace;
	}

	private void FindOverlappingBuildings()
	{
		// Equal bounds are tested as well as intersecting ones, and every registered building
		// other than this one is checked.
		if (cachedCollider == null || buildingBlockers == null)
		{
			return;
		}

		List<Building> instances = allInstances;
		if (instances == null || instances.Count == 0)
		{
			return;
		}

		for (int i = 0, cnt = allInstances.Count; i < cnt; i++)
		{
			Building other = instances[i];
			if (other == null || other.cachedCollider == null)
			{
				continue;
			}

			if (other == this)
			{
				continue;
			}

			if (cachedCollider.bounds == other.cachedCollider.bounds || cachedCollider.bounds.Intersects(other.cachedCollider.bounds))
			{
				buildingBlockers.Add(other);
			}
		}
	}

	private void HideBuilding()
	{
		// Both the merged mesh and every child renderer are switched, because a merged building is
		// drawn through MeshMerger.
		if (m_MeshMerger)
		{
			m_MeshMerger.SetVisible(cachedGameObject, false);
		}

		Renderer[] renderers = cachedGameObject.GetComponentsInChildren<Renderer>();
		foreach (Renderer rend in renderers)
		{
			rend.enabled = false;
		}
	}

	private void ShowBuilding()
	{
		if (m_MeshMerger)
		{
			m_MeshMerger.SetVisible(cachedGameObject, true);
		}

		Renderer[] renderers = cachedGameObject.GetComponentsInChildren<Renderer>();
		foreach (Renderer rend in renderers)
		{
			if (rend != null)
			{
				rend.enabled = true;
			}
		}
	}

	private void SpawnRubble()
	{
		// Nothing spawns when no rubble name is set. The rubble is left unparented at the
		// building's position, and UndoFakeDestroy or OnDestroy removes it.
		if (string.IsNullOrEmpty(RubbleModelName))
		{
			return;
		}

		_rubble = null;
		UnityEngine.Object rubbleRes = ResourceManager.Load(RubbleModelName, "buildings");
		if (rubbleRes)
		{
			_rubble = Instantiate(rubbleRes, cachedTransform.position, Quaternion.identity) as GameObject;
			CalculateNormals(_rubble);
		}
	}

	public void FakeDestroy()
	{
		// Leaves the building's state, hitpoints and registration untouched; only the visuals
		// change, and UndoFakeDestroy reverses them.
		SpawnRubble();
		HideBuilding();
	}

	public void UndoFakeDestroy()
	{
		if (_rubble != null)
		{
			Destroy(_rubble);
			_rubble = null;
		}

		ShowBuilding();
	}

	public void CheckUnitQueuePool()
	{
		// Dequeues every unit whose time has passed in one call, so returning after a while hires
		// several at once. Each hire saves data, fires onUnitHired and plays the done clip. The
		// loop stops if a dequeue fails, and needs data to be present.
		if (NetworkManager.Instance == null)
		{
			return;
		}

		int hiredCount = 0;
		while (data.IsTraining() && NetworkManager.Instance.IsTimePassed(NetworkManager.Now, data.UnitQueueNextTime))
		{
			eCardName cardName;
			bool dequeued = data.DeQueueUnit(out cardName);
			if (!dequeued)
			{
				break;
			}

			hiredCount++;
			UpdateData(true, false);

			if (onUnitHired != null)
			{
				onUnitHired(this);
			}

			this.PlayAnimation(animTrainingDone, false);
			this.PlayAnimation(animIdle, false);
		}

		if (hiredCount > 0)
		{
			BuildingManager.Instance.SetBuildingData(data);
		}
	}

	public virtual void CreatedUnit(UnitTypes type) { }

	public virtual void PlayInstaFinishParticles() { }

	public virtual void CreatedUnit(Dictionary<UnitTypes, int> allTypes) { }

	public void PlayAnimation(string animName, bool randomTimeOffset = false)
	{
		// A clip already playing is not restarted. The 0.1 s crossfade stops all other clips, and
		// randomTimeOffset starts the clip at a random point.
		if (!anim)
		{
			return;
		}

		if (anim.IsPlaying(animName))
		{
			return;
		}

		if (anim.GetClip(animName))
		{
			if (randomTimeOffset)
			{
				anim[animName].time = UnityEngine.Random.Range(0f, anim[animName].length);
			}
			anim.CrossFade(animName, 0.1f, PlayMode.StopAll);
		}
	}

	public virtual void StartMove()
	{
		// Requires the building-move HUD feature to be unlocked. The footprint is freed first so
		// the building does not block its own new spot. The window request is cleared so releasing
		// the drag opens no menu.
		if (!HUDElement.IsUnlocked(eHUDElement.BUILDING_MOVE))
		{
			return;
		}

		if (BlockerManager.Instance != null)
		{
			BlockerManager.Instance.MarkBuildingAreaAsFree(this);
		}

		BuildingManager.Instance.MoveBuilding(this);
		MoveMode = eBuildingMoveMode.MOVE_ACTIVE;
		requestOpenBuildingWindow = false;

		if (buildingType == eBuildingType.GIFT_BARREL || buildingType == eBuildingType.SPECIAL_GIFT)
		{
			BuildingManager.Instance.ShowSpawnZones(true);
		}
		else
		{
			BuildingManager.Instance.ShowPlacementGrid(true);
		}
	}

	public virtual BuildingPanel OpenBuildingPanel(int tab = -1)
	{
		// Returns null when no panel opens. The tab defaults to -1, and opening the leader's
		// lounge also starts analytics time tracking.
		UIPanel panel = null;
		if (cachedGameObject)
		{
			BuildingManager.Instance.activeBuilding = cachedGameObject;
		}

		panel = GUIManager.Instance.ShowNewInGamePanel(PanelContainer.ContainerID.BUILDING_INFO_WINDOW);
		if (panel != null)
		{
			BuildingPanel buildingPanel = panel.GetComponent<BuildingPanel>();
			if (buildingPanel)
			{
				buildingPanel.ParentBuilding = this;
				buildingPanel.Init(tab);
				buildingPanel.SetTitle(GetBuildingName());

				if (BuildingManager.IsLeadersLounge(buildingType))
				{
					PirateEventCreator.StartTimetrack("leaders");
				}
			}
			return buildingPanel;
		}
		return null;
	}

	public string GetBuildingName()
	{
		return Language.Get(BuildingLocalization.GetBuildingName(buildingType, true), "Buildings");
	}

	public TimeSpan GetConstructionTimeLeft()
	{
		// Never negative: the result is zero once the ready time has passed.
		TimeSpan timeLeft = new TimeSpan(0L);
		if (ConstructionReady > NetworkManager.Now)
		{
			timeLeft = ConstructionReady - NetworkManager.Now;
		}
		return timeLeft;
	}

	public void SetConstructionBarVisible(bool visible)
	{
		// Toggles the bar only when its state differs from the requested one.
		if (constructionBar && constructionBar.cachedGameObject.activeSelf != visible)
		{
			NGUITools.SetActive(constructionBar.cachedGameObject, visible);
		}
	}

	public bool IsDefensiveBuilding()
	{
		return BuildingManager.IsAntiAirTower(buildingType)
			|| BuildingManager.IsBombOClock(buildingType)
			|| BuildingManager.IsCannonTower(buildingType)
			|| BuildingManager.IsRocketLauncher(buildingType)
			|| BuildingManager.IsMine(buildingType)
			|| BuildingManager.IsPirateTrap(buildingType)
			|| BuildingManager.IsRifleTower(buildingType)
			|| BuildingManager.IsShieldGenerator(buildingType)
			|| BuildingManager.IsVooDooTower(buildingType)
			|| BuildingManager.IsWall(buildingType)
			|| BuildingManager.IsWallCorner(buildingType);
	}

	public void SetTrainingBarVisible(bool visible)
	{
		if (trainingBar != null)
		{
			trainingBar.SetVisible(visible);
		}
	}

	public void SetRaidMissionBarVisible(bool visible)
	{
		if (raidMissionBar != null)
		{
			raidMissionBar.SetVisible(visible);
		}
	}

	public void SetConsumableActionBarVisible(bool visible)
	{
		if (consumableBar != null)
		{
			consumableBar.SetVisible(visible);
		}
	}

	private void SpawnPickup()
	{
		// Skipped for defence tests, walls, replays and pending main tutorials. The chance equals
		// pickupprobability: a value of 0.3 spawns 30% of the time. During the Easter event the
		// event pickup spawns one unit lower. Spawns are recorded while a replay is recording.
		if (DeltaDNA.Singleton<GameManager>.Instance.IsTestingDefenses() || buildingClass == eBuildingClass.WALL || BuildingManager.Instance == null || ReplayManager.Instance.IsReplaying() || TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
		{
			return;
		}

		BuildingLevel levelData = BuildingManager.Instance.GetBuildingLevelDataFor(buildingType, m_Level);
		if (levelData == null)
		{
			return;
		}

		if (UnityEngine.Random.value > levelData.pickupprobability)
		{
			return;
		}

		GameObject pickup = null;
		if (!TutorialsManager.Instance.AnyMainTutorialsLeftToDo() && DeltaDNA.Singleton<GameManager>.Instance.isEventRunning && DeltaDNA.Singleton<GameManager>.Instance.currentEvent == eEventType.EASTER)
		{
			pickup = Instantiate(Resources.Load("Collectables/EasterPickup"), cachedTransform.position - Vector3.up, Quaternion.identity) as GameObject;
			if (pickup)
			{
				EventPickup eventPickup = pickup.GetComponent<EventPickup>();
				if (eventPickup)
				{
					eventPickup.ConfigureFromBuildingLevel(levelData);
					eventPickup.transform.localScale = Vector3.one;

					if (ReplayManager.Instance.IsRecording())
					{
						ReplayManager.Instance.RecordEvent(new SpawnPickupEvent(pickup, eventPickup.m_ItemLevel));
					}
				}
			}
		}
		else
		{
			pickup = Instantiate(Resources.Load("Collectables/Pickup"), cachedTransform.position, Quaternion.identity) as GameObject;
			if (pickup)
			{
				TreasurePickup treasurePickup = pickup.GetComponent<TreasurePickup>();
				if (treasurePickup)
				{
					treasurePickup.ConfigureFromBuildingLevel(levelData);

					if (ReplayManager.Instance.IsRecording())
					{
						ReplayManager.Instance.RecordEvent(new SpawnPickupEvent(pickup, treasurePickup.m_ItemLevel));
					}
				}
			}
		}
	}

	internal void RefreshTrainingBar()
	{
		if (trainingBar != null)
		{
			trainingBar.Refresh();
		}
	}

	/// <summary>
	/// Vertex range within one mesh whose alpha Highlight sets.
	/// </summary>
	private struct ColorIndices
	{				
		public Mesh mesh;//vertex colors are stored in this
		public int startIdx;//the start index for vertex colors in the mesh
		public int endIdx;//the end index for the vertex colors
		
		public ColorIndices(Mesh me, int _startIdx, int _endIdx)
		{
			mesh = me;
			startIdx = _startIdx;
			endIdx = _endIdx;
		}
	}

	public enum HighlightStatus
	{
		OFF,
		RED,
		GREEN,
	}

	public HighlightStatus currentHighlightStatus { get; private set; }
	
	public void Highlight(HighlightStatus status)
	{
		// Setting the same status again does nothing. The alphas become bytes: RED 0.5 × 255 =
		// 127.5, truncated to 127; GREEN 255; OFF 0.
		if(currentHighlightStatus == status)
		{
			return;
		}

		currentHighlightStatus = status;
		
		switch(status)
		{
		case HighlightStatus.RED:
			{
				SetVertexAlpha(0.5f);
			}
			break;
		case HighlightStatus.GREEN:
			{
				SetVertexAlpha(1.0f);
			}
			break;
		case HighlightStatus.OFF:
			{
				SetVertexAlpha(0.0f);
			}
			break;
		}
	}
	
	private void SetVertexAlpha(float a)
	{	
		// The loop stops at the mesh's vertex count even if the stored range is longer, and writes
		// the colours back only when one changed.
		byte alpha = (byte)(a * 255.0f);

		for(int i = 0; i < colorIndices.Count; ++i)
		{
			if(colorIndices[i].mesh == null)
			{
				continue;
			}

			Color32[] c = colorIndices[i].mesh.colors32;
			bool poked = false;
			for(int j = colorIndices[i].startIdx; j < colorIndices[i].endIdx && j < c.Length; ++j)
			{
				if(c[j].a == alpha)
				{
					continue;
				}
				c[j].a = alpha;
				poked = true;
			}
			if(poked)
			{
				colorIndices[i].mesh.colors32 = c;
			}
		}
	}
	
	public bool Placed
	{
		get { return placed; }
		set 
		{ 
			placed = value;	
		}
	}
	
	private int m_Level = 0;
	
	private float m_StunTimer;
	private Coroutine m_StunRoutine;

	/// <summary>
	/// Upgrade length in seconds. StartUpgrade sets it, and AddPlayerXP turns it into XP.
	/// </summary>
	public float BuildingTime
	{
		get { return m_fbuildingTime; }
		set { m_fbuildingTime = value; }
	}			

	public DateTime ConstructionReady
	{
		get { return constructionReady; }
		set {constructionReady = value;}
	}

	public DateTime ConstructionStarted
	{
		get { return constructionStarted; }
		set {constructionStarted = value;}
	}

	// For the building fires
	internal BuildingFires buildingFire;

	public Collider AiCollider
	{
		// Falls back to the building's own collider when the model supplied none. HasAiCollider
		// reports which case applies.
		get
		{
			if (_aiCollider)
			{
				return _aiCollider;
			}

			return cachedCollider;
		}
		set
		{
			_aiCollider = value;
		}
	}

	public bool HasAiCollider
	{
		get
		{
			return (_aiCollider != null);
		}
	}

	public bool m_bUpgrading;
	public bool Upgrading
	{
		get { return m_bUpgrading; }
		set { m_bUpgrading = value; }
		
	}

	public bool m_bConstructing = false;
	public void BeginUpgrading()
	{
		// Does nothing when already upgrading, being dragged or not buildable. onUpgradeBegin
		// fires before StartUpgrade. The carpenter-asleep count rises by one here and falls by one
		// in EndUpgrading. Carpenter buildings are not sent to StartConstructing.
		if (m_bUpgrading)
		{
			return;
		}

		// Skip if this very building is beeing moved.
		if (BuildingManager.Instance.IsBuildingBeingMoved(this) || !buildable)
		{
			return;
		}

		if (onUpgradeBegin != null)
		{
			onUpgradeBegin(this);
		}

		this.StartUpgrade(true);

		m_bUpgrading = true;
		BuildingManager.Instance.UpdateCarpenterAsleep(1);
		if (OffersManager.Instance.HasBuildingUpgradeToken(this.buildingType))
		{
			OffersManager.Instance.RemoveFreeBuildingUpgradeToken(this.buildingType);
		}

		// Carpenter IS NOT returned to hq when constructing/upgrading
		if (this.buildingType != eBuildingType.CARPENTER && this.buildingType != eBuildingType.CARPENTER_ALIEN)
		{
			BuildingManager.Instance.StartConstructing(this.cachedGameObject);
		}
	}

	public void EndUpgrading()
	{
		// Also cancels the notification and fires onUpgradeFinished, which own buildings answer in
		// UpgradeEnd with the finish effect.
		if(this.destroyedParticle)
			GameObject.Destroy(this.destroyedParticle);

		CancelUpgradeNotification();
		m_bUpgrading = false;

		if (m_bConstructing)
		{
			m_bConstructing = false;
		}

		BuildingManager.Instance.UpdateCarpenterAsleep(-1);
		if (onUpgradeFinished != null)
		{
			this.onUpgradeFinished(this);
		}

	}

	private bool bMerged;
	protected MeshMerger m_MeshMerger;

	public bool merged
	{
		get { return bMerged; }
		set { bMerged = value; }
	}

	[NonSerializedAttribute]
	public bool Initialized = false;

	public virtual void SetMerged(MeshMerger mm = null)
	{
		// Stores the merger so later model changes and destruction can remove or hide this
		// building's mesh in it.
		bMerged = true;
		m_MeshMerger = mm;
	}

	public eBuildingMoveMode MoveMode
	{
		get { return moveMode; }
		set { moveMode = value; }
	}

	public float m_UpgradeIconOffset = 0.0f;
	[NonSerializedAttribute]
	public bool LevelModelLoaded = false;
	[NonSerializedAttribute]
	public GameObject buildingModel;
	[NonSerializedAttribute]
	public GameObject buildingScaffolds;

	private eBuildingMoveMode moveMode;

	protected RangeIndicator _rangeIndicator;

	public Transform centerAnchor;

	public BuildingBase DirtBase = null;
	internal GameObject buildingIndicator;

	private int raidableGold = 0;
	public int RaidableGold
	{
		get { return raidableGold; }
		set { raidableGold = value; }
	}

	private int raidableRum = 0;
	public int RaidableRum
	{
		get { return raidableRum; }
		set { raidableRum = value; }
	}

	public bool buildable = false;//flag to see if it has a normal construction phase. false for bomb clocks etc. but true for cannon towers which are built without the production being halted and by the carpenter that is free

	HealthBar healthBar;
	HealthBar shieldBar;

	UIPanel constructionBar;
	ConstructionBar constructionBarScript;
	TrainingBar trainingBar;
	RaidMissionBar raidMissionBar;
	ConsumableActionBar consumableBar;
	List<OffMeshLink> offMeshLinks = null;

	private DateTime constructionReady;
	private DateTime constructionStarted;

	public Action<Building> onUpgradeBegin;

	public Action<Building> onUpgradeFinished;

	public Action<Building> onUnitHired;

	/////////////////////////// Rubble

	public bool EnableRubble = false;
	private GameObject _rubble = null;

	public int Hitpoints
	{
		get { return m_iHitpoints; }
		set { m_iHitpoints = value; }
	}

	public bool Destroyed
	{
		// Derived only from hitpoints, so raising Hitpoints above 0 makes the building count as
		// intact again.
		get { return m_iHitpoints <= 0; }
	}


	public bool IsStunned()
	{
		return (m_StunTimer > 0.0f);
	}

	public int Level
	{
		get { return m_Level; }
		// Every assignment rebuilds the model through SetLevelModel(false); InitLevel sets the
		// level without that.
		set
		{
			m_Level = value;
			SetLevelModel(false);
		}
	}

	public int InitLevel
	{
		set { this.m_Level = value; }
	}

	public virtual bool HasGoldStorageSpace() { return false; }
	public virtual bool HasInternalGoldStorageSpace() { return false; }
	public virtual int GetGoldStorageMaxSpace() { return 0; }
	public virtual int GetGoldStorageSpaceLeft() { return 0; }
	public virtual int GetGoldAmountInStorage() { return 0; }

	public virtual bool HasGoldProduction() { return false; }

    public virtual bool HasRumStorageSpace() { return false; }
    public virtual bool HasInternalRumStorageSpace() { return false; }
    public virtual int GetRumStorageMaxSpace() { return 0; }
    public virtual int GetRumStorageSpaceLeft() { return 0; }
    public virtual int GetRumAmountInStorage() { return 0; }

    public virtual bool HasRumProduction() { return false; }

	public virtual bool CanHireUnits()      { return false; }
	public virtual bool CanUpgradeUnits()	{ return false; }

	public virtual string GetValueString() 	{ return string.Empty; }
	public virtual float  GetValueMin() 	{ return 0f; }
	public virtual float  GetValueMax() 	{ return 0f; }
	public virtual float  GetValueCurrent() { return 0f; }
	
	public virtual int RequestCollect() { return 0; }						// Collect NOW!

	public virtual bool CanPlace() { return canPlace; }						// Used to check if a building can be placed or not
	public List<Building> GetBlockers() { return buildingBlockers; }		// finding its blockers.

	public virtual bool CanMove() { return canMove; }
	public bool HasData { get { return data != null; } }

	public BuildingData Data { get { return data; } set { data = value; } }

	public GameObject FreeUpgradeIndicator;

	public bool IsControlled { get; private set;}
	private Coroutine m_ControlledRoutine;
	
	public void SetControlled(float fDuration)
	{
		// Calling again while controlled restarts the timer. The effect object lives for
		// fDuration, and IsControlled is true for the same time.
		if ( this.IsControlled && m_ControlledRoutine != null )
		{
			base.StopCoroutine(m_ControlledRoutine);
		}
		
		UnityEngine.Object pPrefab = Resources.Load("Particles/SpaceWeapons/MindControl");
		if (pPrefab)
		{
			GameObject tmp = Instantiate( pPrefab, this.transform.position, Quaternion.identity ) as GameObject;
			if ( tmp)
			Destroy (tmp, fDuration);
		}

		m_ControlledRoutine = base.StartCoroutine( ControlledCoroutine( fDuration ) );
	}
	
	public IEnumerator ControlledCoroutine( float fDuration )
	{
		this.IsControlled = true;
		yield return Yielders.Get(fDuration);
		this.IsControlled = false;
	}
	
	public void Stun( float fTime )
	{
		// Inactive buildings ignore stuns. A shorter stun never cuts a longer one short, and a
		// longer one restarts the countdown. Example: 2 s left, Stun(1) is ignored and Stun(3)
		// restarts at 3.
		if( !cachedGameObject.activeSelf )
			return;

		if( m_StunTimer > 0.0f )
		{
			if ( fTime < m_StunTimer ) return;
			if ( m_StunRoutine != null ) StopCoroutine( m_StunRoutine );
		}
		
		m_StunTimer = fTime;
		m_StunRoutine = StartCoroutine( StunLoop() );
	}

	public void Stun( float fTime, Vector3 vSource )
	{

		if( !cachedGameObject.activeSelf )
			return;

		if( m_StunTimer > 0.0f )
		{
			if ( fTime < m_StunTimer ) return;
			if ( m_StunRoutine != null ) StopCoroutine( m_StunRoutine );
		}

		m_StunTimer = fTime;

		float fDist = Vector3.Distance( vSource, this.cachedTransform.position );
		// The delay grows with distance from the source, 0.016 s per unit: 25 units wait 0.4 s. A
		// source at the world origin gives no delay.
		float fDelay = fDist * 0.016f;

		Vector3 vv = vSource;
		
		if( vv.magnitude == 0.0f )
			fDelay = 0.0f;
			
		m_StunRoutine = StartCoroutine( StunLoop( fDelay ) );
	
	}
	

	
	IEnumerator StunLoop( float fDelay = 0.0f )
	{
		// Counts the stun down by frame time after the delay; IsStunned stays true until it
		// reaches zero.
		if ( fDelay > 0.0f )
		{
			yield return Yielders.Get(fDelay);
		}

		SetStunFx( 0.6f );

		while (true)
		{
			m_StunTimer -= Time.deltaTime;
			if (m_StunTimer <= 0.0f)
				break;
			yield return null;
		}

		SetStunFx( 0.0f );
	}
	
	void SetStunFx( float fFxStr = 1.0f )
	{
	}

	internal void CancelUpgrade()
	{
		if(constructionBar != null && constructionBar.gameObject != null)
		{
			Destroy(constructionBar.gameObject);
			constructionBar = null;
		}
		
		EndUpgrading();
		// The data leaves the upgrade first: the refund saves the storages' data, this one included.
		UpdateData();
		// Refunds the price of the level the upgrade was heading to, m_Level + 1.
		PriceData price = BuildingManager.Instance.GetPriceForLevel(buildingType, m_Level + 1);
		BuildingManager.Instance.Refund(price);
		UpdateData();
	}

	public PriceData GetUpgradePriceToLevel(int NextLevel)
	{
		// Returns null when the level table has no entry for NextLevel.
		BuildingLevel levelData = BuildingManager.Instance.GetBuildingLevelDataFor(this.buildingType, NextLevel);

		if (levelData != null)
		{
			return levelData.price;
		}
		return null;
	}

	public virtual void SpawnDefenders()
	{
		
	}

	protected virtual void RemoveDefenders()
	{
		
	}	

	internal virtual bool HideDefensiveBuilding() { return false; }
	
	internal void BoostHitpoints(int amount)
	{
		// Raises the maximum and refills hitpoints to it, so any damage taken is healed too.
		maxHitpoints += amount;
		Hitpoints = maxHitpoints;
	}

	public virtual void UnitSpawned(UnitTypes type) { }
	public virtual void UnitSpawned(Dictionary<UnitTypes, int> allTypes) { }

	public Vector3 ClosestPointOnBounds(Vector3 pos)
	{
		// Falls back to the transform position when there is no collider, as GetBuildingsInRange
		// relies on.
		if(cachedCollider == null)
		{
			return cachedTransform.position;
		}

		return cachedCollider.ClosestPointOnBounds(pos);
	}
}
