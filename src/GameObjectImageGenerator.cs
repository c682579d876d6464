/*
 * Shows one preview model under this object's transform, frames it with a camera and puts it on
 * the "TextureRenderer" layer so the camera's render texture shows only that model. Each public
 * Set method (unit, building, chest, globe) destroys the previous preview and any globe overlay,
 * loads a prefab, places it at this object's local origin and may start an animation. It then
 * calls a fit method, which computes distanceToCenter and either drives the RtsCamera or moves the
 * camera directly. Update watches for a new targetTransform and snaps the RtsCamera onto it.
 * TargetObject, targetTransform, distanceToCenter and rtsCamera are the state shared between the
 * Set methods, the fit methods and Update.
 */
using UnityEngine;

using System.Collections.Generic;

public class GameObjectImageGenerator : MonoBehaviour
{

    /// <summary>
    /// Its targetTexture is what GetRenderTexture hands out. The fit methods and Update use it
    /// without a null check, so it must be assigned before any Set call.
    /// </summary>
    public Camera mCamera;
    /// <summary>
    /// Each fit method overwrites this with mCamera's RtsCamera component. When it is set, Update
    /// makes it follow targetTransform.
    /// </summary>
    public RtsCamera rtsCamera;
    /// <summary>
    /// The current preview instance. Each Set call destroys and replaces it, and it stays null when
    /// the prefab fails to load.
    /// </summary>
    private GameObject TargetObject;
    /// <summary>
    /// Update compares this with the RtsCamera's follow target to tell that a new preview was
    /// placed.
    /// </summary>
    private Transform targetTransform;
    private Transform mTrans;
    /// <summary>
    /// Only SetLeaderLoungeUnit assigns this, when the unit has matching idle clips.
    /// </summary>
    private PlayRandomAnimation randomAnimation;
    /// <summary>
    /// FitEathToCamera moves this globe child under the camera, so destroying the globe does not
    /// remove it. DestroyGlobeOverlay has to clean it up separately.
    /// </summary>
    private Transform globeOverlay;
    public bool RenderOnlyWhenCameraMoved;
    /// <summary>
    /// Written by the fit methods and applied to the RtsCamera by Update.
    /// </summary>
    public float distanceToCenter = 2f;

    /// <summary>
    /// Channels are given on a 0–255 scale and divided by 255, so for example 69 becomes about
    /// 0.27.
    /// </summary>
    public Color BackgroundColor = new Color( (float) 69 / 255, (float) 101 / 255, (float) 123 / 255 );

    /// <summary>
    /// Looks up transform once and reuses the cached reference afterwards.
    /// </summary>
    public Transform cachedTransform
    {
        get
        {
            if (mTrans == null)
                mTrans = transform;
            return mTrans;
        }
    }


    private void DestroyGlobeOverlay()
    {
        if (globeOverlay != null)
            Destroy(globeOverlay.gameObject);
        globeOverlay = null;
    }

    private void Awake()
    {
    }

    /// <summary>
    /// Returns null when no camera is assigned.
    /// </summary>
    public RenderTexture GetRenderTexture()
    {
        if(mCamera == null)
            return null;
        return mCamera.targetTexture;
    }
    
    /// <summary>
    /// Spawns the unit through SetUnit with no named animation. It then attaches a
    /// PlayRandomAnimation that picks among every clip on the root Animation whose name contains
    /// the idle prefix. Child Animations are not searched, and nothing is added when no clip
    /// matches.
    /// </summary>
    public void SetLeaderLoungeUnit(UnitTypes type)
    {
        if (type == UnitTypes.NONE)
        {
            return;
        }

        //Set Unit
        SetUnit(type);

        if(TargetObject == null)
            return;

        List<string> animations = new List<string>();
        
        //Simple unit hack.
        Animation anim = TargetObject.GetComponent<Animation>();
        if (anim)
        {
            foreach (AnimationState state in anim)
            {
                if (state.name.Contains("Leaders_Lounge_UI_Idle_0"))
                {
                    animations.Add(state.name);
                    
                }
            }
            if (animations.Count > 0)
            {
                // The component is added to the freshly instantiated preview, so it is destroyed
                // together with that preview on the next Set call.
                randomAnimation = TargetObject.AddComponent<PlayRandomAnimation>();
                randomAnimation.CrossFade = 0.3f;
                randomAnimation.Initialize(animations.ToArray());
            }
        }
    }

    /// <summary>
    /// Does nothing unless SetLeaderLoungeUnit attached a PlayRandomAnimation.
    /// </summary>
    public void OverrideRandomAnimation(string animation)
    {
        if (randomAnimation)
        {
            randomAnimation.OverrideOneTime(animation);
        }
    }

    /// <summary>
    /// Replaces the preview with the decorative prefab for a unit type. AnimationName is optional:
    /// an empty string skips animation. Returning early on NONE leaves the current preview in
    /// place, while a failed prefab load leaves no preview at all.
    /// </summary>
    public void SetUnit(UnitTypes type, string AnimationName = "")
    {
        if (type == UnitTypes.NONE)
        {
            return;
        }
        
        if (TargetObject != null)
        {
            Destroy(TargetObject);
        }
        TargetObject = null;
        DestroyGlobeOverlay();
        
        int damagePoints = 0;
        int healthPoints = 0;

        // Leaders read their stats from LeaderManager. Other units read them from an upgrade
        // table, and missing entries keep the value 0.
        if (LeaderManager.Instance.UnitIsLeader(type))
        {
            damagePoints = LeaderManager.Instance.GetDamagePoints(type);
            healthPoints = LeaderManager.Instance.GetHealthPoints(type);
        }
        else
        {
            Dictionary<UnitTypes, Dictionary<UpgradeType, int>> upgrades;
            
            // A player stronghold uses the player's own upgrades; every other level type uses the
            // defender table.
            if (GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
            {
               Debug.Log(name + ": Spawning defenders using PlayerUpgrades"); 
               upgrades = UnitManager.Instance.PlayerUpgrades;
            }
            else
            {
                Debug.Log(name + ": Spawning defenders using DefenderUpgrades");
                upgrades = UnitManager.Instance.DefenderUpgrades;
            }
            
            if (upgrades.ContainsKey(type))
            {
                if (upgrades[type].ContainsKey(UpgradeType.Damage))
                {
                    damagePoints = upgrades[type][UpgradeType.Damage];
                }
                if (upgrades[type].ContainsKey(UpgradeType.Hitpoints))
                {
                    healthPoints = upgrades[type][UpgradeType.Hitpoints];
                }
            }
        }


        // The alien flag comes from the player's faction, and healthPoints is passed as the third
        // argument of the prefab lookup.
        Object prefab = UnitManager.Instance.GetDecorativePrefabForUnitType(type, GameManager.Instance.Faction == Faction.ALIENS, healthPoints);

		if (prefab == null)
		{
			return;
		}

        // The explicit cast throws if the loaded object is not a GameObject.
        TargetObject = (GameObject)Object.Instantiate(prefab);
       
        
        if (TargetObject == null)
        {
            return;
        }

        // set the transform of the targetObject
        targetTransform = TargetObject.transform;
        // Parenting and then zeroing the local pose puts the model at this object's origin.
        // FitTargetToCamera measures its distances from that point.
        targetTransform.parent = cachedTransform;
        targetTransform.localPosition = Vector3.zero;
        targetTransform.localRotation = Quaternion.identity;
        targetTransform.localScale = Vector3.one;

        //Find max mesh bounds size. We need to scale up the prefabs for the first maid.
        Renderer[] rendererComponents = targetTransform.GetComponentsInChildren<Renderer>();

        // max is the largest bounds extents length, half a bounds diagonal, over all renderers.
        // For example, extents (1,1,1) give about 1.73, which is under 2.5, so the model is
        // doubled in size.
        float max = 0;
        for (int i = 0; i < rendererComponents.Length; i++)
        {
            Bounds b = rendererComponents[i].bounds;
            float curr = b.extents.magnitude;
            if (max < curr)
            {
                max = rendererComponents[i].bounds.extents.magnitude;
            }
        }

        if (max < 2.5)
        {
            targetTransform.localScale = Vector3.one * 2;
        }

        //Adding idle animation (if possible)
        if (AnimationName != string.Empty)
        {
            //Try to play animations
            Animation anim = TargetObject.GetComponent<Animation>();
            // The root Animation is tried first, then the first Animation found in the children.
            if (anim == null)
            {
                anim = TargetObject.GetComponentInChildren<Animation>();
            }
            if (anim != null)
            {
                // A missing clip or a missing Animation only logs an error; the model is still
                // fitted to the camera.
                if (anim.GetClip(AnimationName) != null)
                    anim.Play(AnimationName);
                else
                {
                    Debug.LogError("Tried to play an animation the target does not have!");
                }
            }
            else
            {
                Debug.LogError("Tried to play an animation on an object without animation component!");
            }
        }

        FitTargetToCamera();

        // Runs after fitting, so it replaces the meshSize/2 height offset that FitTargetToCamera
        // set for this unit.
        if (type == UnitTypes.FIRST_MAID && rtsCamera)
        {
            //move the maid below the field.
            rtsCamera.Offset = new Vector3(rtsCamera.Offset.x, 0, rtsCamera.Offset.z);
        }
    }


    // Sets the building static mesh as a render target
    public void SetBuilding(Building b)
    {
        if(b == null)
            return;

        if(TargetObject != null)
        {
            Destroy(TargetObject);
        }

        TargetObject = null;
        
        DestroyGlobeOverlay();
        GameObject prefab = null;

        // For these four defensive building types the preview shows the unit the building spawns,
        // passing playerArmorLevel as the third argument, instead of the building model.
        if (b.buildingType == eBuildingType.DEFENSIVE_UNIT_CLUBBER ||
            b.buildingType == eBuildingType.DEFENSIVE_UNIT_SCALLYWAG ||
            b.buildingType == eBuildingType.DEFENSIVE_UNIT_SCOUNDREL ||
            b.buildingType == eBuildingType.DEFENSIVE_UNIT_SEADOG)
        {
            // This cast assumes that buildings of these types are DefensiveUnit instances; any
            // other runtime type throws.
            DefensiveUnit defensiveUnit = (DefensiveUnit)b;
            UnitTypes currentUnit = defensiveUnit.UnitToSpawn;
            
            prefab = UnitManager.Instance.GetDecorativePrefabForUnitType(currentUnit, GameManager.Instance.Faction == Faction.ALIENS, defensiveUnit.playerArmorLevel) as GameObject;
        }
        else
        {
            // Levels past the end of the prefab list use the last entry. For example, Level 5 with
            // three paths loads index 2.
            int level = b.Level >= b.levelPrefabsString.Length ? b.levelPrefabsString.Length - 1 : b.Level;
            string path = b.levelPrefabsString[level];
            
            // The "as" cast yields null for assets that are not GameObjects, and that ends the
            // method at the null check below.
            prefab = ResourceManager.Load(path) as GameObject;
        }
        
        if (prefab == null)
            return;

        TargetObject = (GameObject)Instantiate(prefab);

        if (TargetObject == null)
            return;

        // set the transform of the targetObject
        targetTransform = TargetObject.transform;
        // Local scale is not reset here, unlike in the path overload.
        targetTransform.parent = cachedTransform;
        targetTransform.localPosition = Vector3.zero;
        targetTransform.localRotation = Quaternion.identity;
        
        // check for and setup animation
        Animation anim = TargetObject.GetComponent<Animation>();
        if (anim == null)
        {
            anim = TargetObject.GetComponentInChildren<Animation>();
        }
        // Idle is preferred and Random_Event01 is the fallback. Loop mode is set even when neither
        // clip exists.
        if (anim)
        {
            if (anim.GetClip("Idle"))
            {
                anim.Play("Idle");
            }
            else if (anim.GetClip("Random_Event01"))
            {
                anim.Play("Random_Event01");
            }
            anim.wrapMode = WrapMode.Loop;
        }


        FitTargetToCamera();
    }

    // Sets the building static mesh as a render target
    public void SetBuilding(string path)
    {
        // A null path returns before the old preview is destroyed, so the previous model stays on
        // screen.
        if(path == null)
            return;

        if(TargetObject != null)
        {
            Destroy(TargetObject);
        }

        TargetObject = null;
        Object prefab = null;


        DestroyGlobeOverlay();
        prefab = Resources.Load(path);

        if(prefab == null)
            return;

        TargetObject = (GameObject)Instantiate(prefab);

        if(TargetObject == null)
            return;

        // set the transform of the targetObject
        targetTransform = TargetObject.transform;
        targetTransform.parent = cachedTransform;
        targetTransform.localPosition = Vector3.zero;
        targetTransform.localRotation = Quaternion.identity;
        targetTransform.localScale = Vector3.one;

        // check for and setup animation
        Animation anim = TargetObject.GetComponent<Animation>();
        if (anim == null)
        {
            anim = TargetObject.GetComponentInChildren<Animation>();
        }
        if (anim)
        {
            if (anim.GetClip("Idle"))
            {
                anim.Play("Idle");
            }
            else if (anim.GetClip("Random_Event01"))
            {
                anim.Play("Random_Event01");
            }
            anim.wrapMode = WrapMode.Loop;
        }


        FitTargetToCamera();
    }

    // Sets the chest mesh as a render target
    public void SetChest(string path, int scale, string animName, OffersManager.Offer offer)
    {
        // A null path returns before any cleanup, so the previous preview and globe overlay
        // remain.
        if(path == null)
            return;
        DestroyGlobeOverlay();

        if(TargetObject != null)
        {
            Destroy(TargetObject);
        }

        TargetObject = null;
        Object prefab = null;


        prefab = Resources.Load(path);

        if(prefab == null)
            return;

        TargetObject = (GameObject)Instantiate(prefab);

        if(TargetObject == null)
            return;

        // set the transform of the targetObject
        targetTransform = TargetObject.transform;
        targetTransform.parent = cachedTransform;
        targetTransform.localPosition = Vector3.zero;
        targetTransform.localRotation = Quaternion.identity;
        // The chest scales uniformly by the integer scale, and the extra prefabs inherit that
        // scale through parenting.
        targetTransform.localScale = Vector3.one * scale;
        
        // Records which reward prefabs were added so each appears once. The skull prefab added
        // next is not recorded in it.
        HashSet<string> addedPrefabNames = new HashSet<string>();
        
        AddOfferExtraPrefab("SpecialOffers/OfferSkulls_Prefab", targetTransform);
        
        for (int i = 0; i < offer.Rewards.Count; i++)
        {
            // A FILL_UP reward shows both the rum and the gold prefab.
            if (offer.Rewards[i].Type == OffersManager.RewardType.FILL_UP)
            {
                if (!addedPrefabNames.Contains("SpecialOffers/OfferRum_Prefab"))
                {
                    addedPrefabNames.Add("SpecialOffers/OfferRum_Prefab");
                    AddOfferExtraPrefab("SpecialOffers/OfferRum_Prefab", targetTransform);
                }
                
                if (!addedPrefabNames.Contains("SpecialOffers/OfferGold_Prefab"))
                {
                    addedPrefabNames.Add("SpecialOffers/OfferGold_Prefab");
                    AddOfferExtraPrefab("SpecialOffers/OfferGold_Prefab", targetTransform);
                }
                
                continue;
            }

            // Reward types that GetPrefabName does not map yield an empty name. That empty name is
            // still added to the set and counted, although AddOfferExtraPrefab ignores it.
            string prefabName = GetPrefabName(offer.Rewards[i]);
            if (!addedPrefabNames.Contains(prefabName))
            {
                addedPrefabNames.Add(prefabName);
                AddOfferExtraPrefab(prefabName, targetTransform);
            }
        }

        // One distinct reward entry adds the extra skulls. For example, a single IMMUNITY reward
        // gives a count of 1, so the extra skulls are added. A FILL_UP gives a count of 2, so they
        // are not.
        if (addedPrefabNames.Count == 1)
        {
            AddOfferExtraPrefab("SpecialOffers/OfferSkullsExtra_Prefab", targetTransform);
        }
        
        // check for and setup animation
        Animation anim = TargetObject.GetComponentInChildren<Animation>();
        // Loop mode is set even when animName is not a clip on the Animation.
        if (anim)
        {
            if (anim.GetClip(animName))
            {
                anim.Play(animName);
            }
            anim.wrapMode = WrapMode.Loop;
        }

        FitTargetToCamera();
    }
    
    /// <summary>
    /// Maps a reward to its offer prefab path. A resource boost picks gold or rum by its currency,
    /// and other types return an empty string.
    /// </summary>
    private string GetPrefabName(OffersManager.Reward reward)
    {
        switch (reward.Type)
        {
            case OffersManager.RewardType.CARPENTER_UPGRADE:
                return "SpecialOffers/OfferCarpenter_Prefab";
            
            case OffersManager.RewardType.IMMUNITY:
                return "SpecialOffers/OfferImmunity_Prefab";
                
            case OffersManager.RewardType.RESOURCE_BOOST:
                if (reward.GetBoostCurrency() == InGameCurrency.GOLD)
                {
                    return "SpecialOffers/OfferGold_Prefab";
                }
                
                return "SpecialOffers/OfferRum_Prefab";    
                
            default:
                return string.Empty;
        }
    }
    
    /// <summary>
    /// Skips empty names and failed loads without any message. Each extra is placed at the parent's
    /// origin with unit local scale.
    /// </summary>
    private void AddOfferExtraPrefab(string prefabName, Transform parent)
    {
        if (prefabName == string.Empty)
        {
            return;
        }

        Object prefab = null;

        prefab = Resources.Load(prefabName);

        if(prefab == null)
        {
            return;
        }

        GameObject extraObject = (GameObject)Instantiate(prefab);

        if(extraObject == null)
        {
            return;
        }

        // set the transform
        Transform extraTransform = extraObject.transform;
        extraTransform.parent = parent;
        extraTransform.localPosition = Vector3.zero;
        extraTransform.localRotation = Quaternion.identity;
        extraTransform.localScale = Vector3.one;
    }

    /// <summary>
    /// Starts from a minimum size of 2 and skips renderers with very small bounds (extents
    /// sqrMagnitude under 0.1). For each remaining renderer, dist is half the larger distance from
    /// this object to its bounds' max or min corner. The largest dist above the current size wins,
    /// and that renderer's centre becomes the look point. Example: corners 6 and 1 units away give
    /// dist 3, and meshSize becomes 3.2 after padding.
    /// </summary>
    private void FitTargetToCamera()
    {
        // find the mesh and fit it to the camera
        float meshSize = 2;
        Renderer[] meshRenders = TargetObject.GetComponentsInChildren<Renderer>();

        Vector3 middle = new Vector3(0,0,0);

        // Find closest point
        for (int i = 0; i < meshRenders.Length; i++)
        {
            Renderer rend = meshRenders[i];

            if (rend == null)
            {
                continue;
            }

            if (rend.bounds.extents.sqrMagnitude < 0.1f)
            {
                continue;
            }

            float distMax = Mathf.Abs((rend.bounds.max - cachedTransform.position).magnitude);
            float distMin = Mathf.Abs((rend.bounds.min - cachedTransform.position).magnitude);
            float dist = Mathf.Max(distMax, distMin) * 0.5f;

            if (dist > meshSize)
            {
                middle = rend.bounds.center;
                meshSize = dist;
            }
        }

        // The padding is applied before the camera distance below is worked out from meshSize and
        // half the field of view. Example: meshSize 2.2 with fieldOfView 60 gives 2.2 / sin 30° =
        // 4.4.
        meshSize = meshSize + 0.2f;

        // get the distance so that the mesh proportionnaly fits on the screen based on the height
        distanceToCenter = meshSize / Mathf.Sin(Mathf.Deg2Rad * (mCamera.fieldOfView / 2));

        rtsCamera = mCamera.GetComponent<RtsCamera>();

        // position the camera in front of the mesh on Z axis
        // facing the mesh in -Z axis
        mCamera.backgroundColor = BackgroundColor;
        if (rtsCamera)
        {
            // The camera is raised by half the mesh size and pitched toward the chosen centre.
            // Update later sets Rotation to 140 and Tilt to 30 when it snaps the camera onto a new
            // target.
            rtsCamera.Offset = new Vector3(0, meshSize / 2, 0);
            rtsCamera.Distance = distanceToCenter;
            Quaternion look = Quaternion.LookRotation(middle - rtsCamera.transform.position);
            rtsCamera.Tilt = look.eulerAngles.x;
        }
        else
        {
            // Without an RtsCamera, the camera is moved along its current line to this object,
            // stopping distanceToCenter away, and turned to face it.
            Vector3 normal = (cachedTransform.position - mCamera.transform.position).normalized;
            mCamera.transform.position = cachedTransform.position - normal * distanceToCenter;
            mCamera.transform.rotation = Quaternion.LookRotation(normal);
        }
        
        SetLayerRecursively(TargetObject, LayerMask.NameToLayer("TextureRenderer"));
    }

    /// <summary>
    /// Walks the hierarchy depth-first, setting the layer on every descendant.
    /// </summary>
    void SetLayerRecursively(GameObject obj, int newLayer)
    {
        if (obj == null)
            return;

        obj.layer = newLayer;

        Transform childrenTransform = obj.transform;
        for (int i = 0; i < childrenTransform.childCount; ++i)
        {
            Transform child = childrenTransform.GetChild(i);
            if (child == null)
                continue;
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }

    void Update()
    {
        // Once the camera's transform reports no change, the camera is disabled, and nothing in
        // this class turns it back on.
        if (RenderOnlyWhenCameraMoved && mCamera.enabled)
        {
            if (!mCamera.transform.hasChanged)
            {
                mCamera.enabled = false;
            }
        }

	    // A new preview snaps the camera into place with smoothing off, then smoothing is turned
	    // back on so later moves ease.
	    if (rtsCamera && rtsCamera.FollowTarget != targetTransform)
	    {
	        rtsCamera.Smoothing = false;
	        rtsCamera.Follow(targetTransform, true);

	        rtsCamera.Rotation = 140;
	        rtsCamera.Tilt = 30;
	        rtsCamera.Distance = distanceToCenter;
	        rtsCamera.CurrDistance = distanceToCenter;
	        rtsCamera.ForcedUpdate();

	        rtsCamera.Smoothing = true;
	    }
    }
    
    /// <summary>
    /// Loads the globe prefab and returns ten level-marker transforms found by fixed child paths;
    /// an entry is null where its path is absent. Returns null when the prefab does not load.
    /// </summary>
    public Transform[] SetEarth()
    {
        if (TargetObject != null)
        {
            Destroy(TargetObject);
        }

        TargetObject = null;
        Object prefab = null;

        DestroyGlobeOverlay();
        prefab = Resources.Load("Globe");

        if (prefab == null)
        {
            return null;
        }

        TargetObject = (GameObject)Instantiate(prefab);

        // The markers are looked up before the globe is parented and scaled, but they are child
        // transforms, so they follow it.
        Transform[] markersLocations = new[]
        {
            TargetObject.transform.FindChild("globe_geo_01/level1_rot/level1"), 
            TargetObject.transform.FindChild("globe_geo_01/level2_rot/level2"),
            TargetObject.transform.FindChild("globe_geo_01/level3_rot/level3"),
            TargetObject.transform.FindChild("globe_geo_01/level4_rot/level4"),
            TargetObject.transform.FindChild("globe_geo_01/level5_rot/level5"),
            TargetObject.transform.FindChild("globe_geo_01/level6_rot/level6"),
            TargetObject.transform.FindChild("globe_geo_01/level7_rot/level7"),
            TargetObject.transform.FindChild("globe_geo_01/level8_rot/level8"),
            TargetObject.transform.FindChild("globe_geo_01/level9_rot/level9"),
            TargetObject.transform.FindChild("globe_geo_01/level10_rot/level10")
        };

        if (TargetObject == null)
        {
            return null;
        }

        // set the transform of the targetObject
        targetTransform = TargetObject.transform;
        targetTransform.parent = cachedTransform;
        targetTransform.localPosition = Vector3.zero;
        targetTransform.localRotation = Quaternion.identity;
        targetTransform.localScale = Vector3.one;

        //Find max mesh bounds size.
        Renderer[] rendererComponents = targetTransform.GetComponentsInChildren<Renderer>();

        // Uses the same small-model doubling as SetUnit: a largest extents length under 2.5
        // doubles the scale.
        float max = 0;
        for (int i = 0; i < rendererComponents.Length; i++)
        {
            Bounds b = rendererComponents[i].bounds;
            float curr = b.extents.magnitude;
            if (max < curr)
            {
                max = rendererComponents[i].bounds.extents.magnitude;
            }
        }

        if (max < 2.5)
        {
            targetTransform.localScale = Vector3.one * 2;
        }

        FitEathToCamera();

        return markersLocations;
    }
    
    /// <summary>
    /// Follows FitTargetToCamera but shrinks each distance to a tenth and uses a fixed camera
    /// distance of 7. It then detaches the overlay, so this must run after the globe is
    /// instantiated.
    /// </summary>
    private void FitEathToCamera()
    {
        // find the mesh and fit it to the camera
        float meshSize = 2;
        Renderer[] meshRenders = TargetObject.GetComponentsInChildren<Renderer>();

        Vector3 middle = new Vector3(0, 0, 0);

        // Find closest point
        for (int i = 0; i < meshRenders.Length; i++)
        {
            Renderer rend = meshRenders[i];

            if (rend == null)
            {
                continue;
            }

            if (rend.bounds.extents.sqrMagnitude < 0.1f)
            {
                continue;
            }

            float distMax = Mathf.Abs((rend.bounds.max - cachedTransform.position).magnitude);
            float distMin = Mathf.Abs((rend.bounds.min - cachedTransform.position).magnitude);
            float dist = Mathf.Max(distMax, distMin) * 0.1f;

            if (dist > meshSize)
            {
                middle = rend.bounds.center;
                meshSize = dist;
            }
        }

        meshSize = meshSize + 0.2f;

        distanceToCenter = 7;

        rtsCamera = mCamera.GetComponent<RtsCamera>();

        // position the camera in front of the mesh on Z axis
        // facing the mesh in -Z axis
        mCamera.backgroundColor = BackgroundColor;
        if (rtsCamera)
        {
            rtsCamera.Offset = new Vector3(0, 0, 0);
            // The pitch comes from a direction shifted 100 units upward. Setting both tilt limits
            // to 10 then pins the tilt range.
            Quaternion look = Quaternion.LookRotation(middle - rtsCamera.transform.position - new Vector3(0, -100, 0));
            rtsCamera.Tilt = look.eulerAngles.x;
            rtsCamera.MaxTilt = 10;
            rtsCamera.MinTilt = 10;
        }
        else
        {
            Vector3 normal = (cachedTransform.position - mCamera.transform.position).normalized;
            mCamera.transform.position = cachedTransform.position - normal * distanceToCenter;
            mCamera.transform.rotation = Quaternion.LookRotation(normal);
        }
        
        SetLayerRecursively(TargetObject, LayerMask.NameToLayer("TextureRenderer"));

        // The overlay becomes a camera child 5.5 units ahead at a fixed scale, so it stays put
        // while the globe moves. It moves after the layer change, so it keeps the TextureRenderer
        // layer. A globe without this child throws here.
        Transform overlayTransform = TargetObject.transform.FindChild("globe_geo_01/globeOverlay");
        overlayTransform.parent = mCamera.transform;
        globeOverlay = overlayTransform;
        overlayTransform.localEulerAngles = Vector3.zero;
        overlayTransform.localPosition = new Vector3(0f, 0f, 5.5f);
        overlayTransform.localScale = new Vector3(2.205f, 2.205f, 2.205f);
    }
}
