/*
 * Turns a patch of map into a touchable area that starts blocked, can be unlocked for a price, and
 * can later be locked again ("regrown") when the rules allow it. At Start it builds one flat mesh
 * over its enabled sub-grids and registers with BlockerManager. It also creates the highlight
 * materials and turns its dependency IDs into parent lists, and each parent records it back as a
 * child. A release on the area runs Clicked, which checks game state and dependencies, highlights
 * the area and opens a yes/no dialog; YesClicked charges skulls or gold, updates BlockerManager
 * and calls Block to flip the state. Coroutines fade a per-instance material in or out, one static
 * pulse loop animates the shared highlight materials, and CanUnblock and CanBlock cache their
 * answers once per frame.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class GridBlocker : TouchableObject
{
    /// <summary>
    /// Key that GetBlocker matches. Other blockers' dependency arrays refer to this blocker by it,
    /// and BlockerManager is asked about price and unlock state with it.
    /// </summary>
    public string UniqueID = string.Empty;
    /// <summary>
    /// Only sub-grids with useGrid set get mesh, but the whole array goes to BlockerManager for
    /// occupancy, blocking and freeing.
    /// </summary>
    public AreaSubGrid[] subGrids;

    /// <summary>
    /// Filled from UnlockDependancyALL by ResetDependancies; CanUnblock reads the string array
    /// rather than this list.
    /// </summary>
    public List<GridBlocker> UnlockGameObjectALL = new List<GridBlocker>();
    /// <summary>
    /// Filled from UnlockDependancyANY; AnyParentUnlocked reads this list to see whether another
    /// parent keeps a child reachable.
    /// </summary>
    public List<GridBlocker> UnlockGameObjectANY = new List<GridBlocker>();
    [NonSerialized]
    public ForestIndicator indicator;
    /// <summary>
    /// Block shows these objects while the area is blocked and hides them once it is open.
    /// </summary>
    public List<GameObject> UnlockTargets;

    /// <summary>
    /// Every ID here must be unlocked before CanUnblock returns true; CanUnblock indexes the array
    /// directly, so it must be non-null when that runs.
    /// </summary>
    public string[] UnlockDependancyALL;
    /// <summary>
    /// At least one ID here must be unlocked too, so a null or empty array makes CanUnblock false.
    /// </summary>
    public string[] UnlockDependancyANY;

    public bool autoUnlock;
    public bool blocked = true;

    /// <summary>
    /// Awake adds each blocker here and OnDestroy removes it; GetBlocker scans this list, so
    /// dependency IDs only resolve to blockers that have already woken.
    /// </summary>
    public static List<GridBlocker> allInstances = new List<GridBlocker>();

    /// <summary>
    /// importantChildren is fed by the ALL links and children by the ANY links; only children is
    /// walked by AllChildrenLocked.
    /// </summary>
    public List<GridBlocker> importantChildren = new List<GridBlocker>();
    public List<GridBlocker> children = new List<GridBlocker>();

    /// <summary>
    /// Mean of every generated vertex; GetCenterPosition uses the collider bounds instead.
    /// </summary>
    public Vector3 centerPos { get; private set; }

    /// <summary>
    /// Frame stamps for the CanUnblock/CanBlock caches; Time.frameCount never equals -1, so the
    /// first call always computes.
    /// </summary>
    int updateUnblockFrame = -1;
    int updateBlockFrame = -1;

    /// <summary>
    /// Static, so every blocker shares these three; the first blocker to Start creates them from
    /// its renderer's material.
    /// </summary>
    private static Material sharedMaterial = null;
    private static Material highlightMaterial = null;
    private static Material highlightEmptyMaterial = null;
    /// <summary>
    /// Per instance, so each blocker's fade alpha moves independently of the shared pulse.
    /// </summary>
    private Material fadeHighlightMaterial = null;
    private Renderer mRenderer;

    private bool bHighlightEnable = false;
    public static bool HighlightRunning = false;

    /// <summary>
    /// Pulse value written by UpdateHighlighting, sin(t*5)*0.25+0.75, so it stays between 0.5 and
    /// 1.0.
    /// </summary>
    private static float alpha = 0;
    /// <summary>
    /// Alpha units per second; at 1, a fade from full to zero takes about one second.
    /// </summary>
    private static float fadeSpeed = 1f;
    private static float pulseSpeed = 5f;
    private float currentAlpha = 0;

    /// <summary>
    /// Set when an open area is clicked and cleared by Highlight(false); it selects whether the
    /// _Add property follows the alpha.
    /// </summary>
    private bool tryingToRegrow = false;
    /// <summary>
    /// Each fade coroutine polls its own flag every frame and stops when the other coroutine clears
    /// it; this is how one fade cancels the other.
    /// </summary>
    private bool FadingOut = false;
    private bool FadingIn = false;

    private bool canUnblock;
    private bool canBlock;

    #region Mesh Generation

    /// <summary>
    /// Linear scan that returns the first blocker with a matching ID, or null; with duplicate IDs
    /// the earliest registered wins.
    /// </summary>
    public static GridBlocker GetBlocker(string id)
    {
        for(int i = 0, iMax = allInstances.Count; i < iMax; ++i)
        {
            GridBlocker gb = allInstances[i];
            if(gb.UniqueID == id)
                return gb;
        }
        return null;
    }

    [ContextMenu("Clear mesh")]
    public void Clear()
    {
        // Removes every Collider and MeshFilter on the object, though not the Rigidbody. Destroy
        // is deferred to the end of the frame in play mode; DestroyImmediate is used in the
        // editor.
        Collider[] colliders = GetComponents<Collider>();
        for (int i = 0; i < colliders.Length; i++)
        {
            if (Application.isPlaying)
                Destroy(colliders[i]);
            else
                DestroyImmediate(colliders[i]);
        }

        MeshFilter[] meshFilters = GetComponents<MeshFilter>();
        for (int i = 0; i < meshFilters.Length; i++)
        {
            if (Application.isPlaying)
                Destroy(meshFilters[i]);
            else
                DestroyImmediate(meshFilters[i]);
        }
    }

    /// <summary>
    /// Regenerate the mesh for the blocker.
    /// </summary>
    [ContextMenu("Generate Mesh")]
    public void GenerateMesh()
    {
        // World size of one grid cell, shared by every sub-grid.
        float gridLengthInWorld = BlockerManager.grid.sideLength;

        // One combine entry per used sub-grid, so this count must skip exactly the sub-grids that
        // the mesh loop below skips.
        int count = 0;
        for(int i = 0; i < subGrids.Length; ++i)
        {
            AreaSubGrid subGrid = subGrids[i];
            if(!subGrid.useGrid)
                continue;
            count += 1;
        }

        var rigidBody = GetComponent<Rigidbody>();
        if(!rigidBody)
        {
            rigidBody = gameObject.AddComponent<Rigidbody>();
        }
        // Kinematic, so the body follows the transform and is not moved by physics.
        rigidBody.isKinematic = true;

        // Any existing collider type is kept, but only a MeshCollider receives the mesh below; it
        // stays disabled until the mesh is in place.
        var collider = GetComponent<Collider>();
        if(!collider)
        {
            collider = gameObject.AddComponent<MeshCollider>();
        }
        
        if(collider)
        {
            // DontSave keeps the generated components and meshes out of the saved scene.
            collider.hideFlags = HideFlags.DontSave;
            collider.enabled = false;
        }

        var meshFilter = GetComponent<MeshFilter>();
        if(!meshFilter)
        {
            meshFilter = gameObject.AddComponent<MeshFilter>();
        }

        if(meshFilter)
        {
            meshFilter.hideFlags = HideFlags.DontSave;
        }

        CombineInstance[] combine = new CombineInstance[count];

        int totalVertCount = 0;
        centerPos = Vector3.zero;
        int meshCount = 0;

        for (int h = 0; h < subGrids.Length; h++)
        {
            AreaSubGrid subGrid = subGrids[h];
            if(!subGrid.useGrid)
                continue;

            // One vertex per cell corner: width 4 and height 2 give 5*3 = 15 vertices.
            Vector3[] vertices = new Vector3[(subGrid.gridWidth + 1) * (subGrid.gridHeight + 1)];

            // Probe point 10 units above the sub-grid's middle cell (integer division, so width 5
            // gives cell 2), dropped to the ground. Its height is reused for every vertex, so each
            // sub-grid is flat.
            Vector3 midway = new Vector3((subGrid.gridWidth / 2) * gridLengthInWorld + subGrid.origin.x, 0, (subGrid.gridHeight / 2) * gridLengthInWorld + subGrid.origin.y) + BlockerManager.grid.origin + new Vector3(0,10,0);
            ToolKit.DropToGround(ref midway, 100, 0.025f);

            int q = 0;
            // Rows run along z in the outer loop and columns along x in the inner loop, so vertex
            // index = row*(gridWidth+1)+column, which the triangle indices below rely on.
            for (int x = 0; x <= subGrid.gridHeight; ++x)
            {
                for (int y = 0; y <= subGrid.gridWidth; ++y)
                {
                    Vector3 world = new Vector3(y * gridLengthInWorld + subGrid.origin.x, 0, x * gridLengthInWorld + subGrid.origin.y) + BlockerManager.grid.origin;

                    // Whole plane sits 0.1 above the sampled ground height.
                    world.y = midway.y + 0.1f;
                    vertices[q] = world;

                    centerPos += world;

                    totalVertCount++;
                    q++;
                }
            }

            // Two triangles per cell and three indices each.
            int[] triangles = new int[subGrid.gridWidth * subGrid.gridHeight * 6];
            int tris = 0;
            int vert = 0;
            for (int y = 0; y < subGrid.gridHeight; ++y)
            {
                for (int x = 0; x < subGrid.gridWidth; ++x)
                {
                    // Each cell uses its corner vert, the vertex to its right, the one a row above
                    // and the diagonal: with width 4, vert 0 gives triangles (0,5,1) and (1,5,6).
                    triangles[tris + 0] = vert + 0;
                    triangles[tris + 3] = triangles[tris + 2] = vert + 1;
                    triangles[tris + 4] = triangles[tris + 1] = vert + subGrid.gridWidth + 1;
                    triangles[tris + 5] = vert + subGrid.gridWidth + 1 + 1;

                    tris += 6;
                    ++vert;
                }
                // Skips the last vertex of each row, which starts no cell; with width 4, vertex 4
                // is skipped, so the next row starts at 5.
                ++vert;
            }

            var hillMesh = new Mesh();
            hillMesh.hideFlags = HideFlags.DontSave;
            hillMesh.vertices = vertices;
            hillMesh.triangles = triangles;
            combine[meshCount].mesh = hillMesh;
            // Vertices are in world space, so this matrix brings them into the object's local
            // space for the combined mesh.
            combine[meshCount].transform = transform.worldToLocalMatrix;
            meshCount++;

        }

        // Guards against division by zero when no sub-grid is used.
        if (totalVertCount > 0)
        {
            centerPos = centerPos / totalVertCount;
        }

        if (meshFilter)
        {
            var groundMesh = new Mesh();
            groundMesh.hideFlags = HideFlags.DontSave;
            groundMesh.CombineMeshes(combine);
            groundMesh.name = name + "_mesh";
            meshFilter.mesh = groundMesh;
            var mc = collider as MeshCollider;
            if (mc)
            {
                mc.sharedMesh = groundMesh;
            }
        }

        // The per-sub-grid meshes are only inputs to CombineMeshes and are destroyed once merged.
        for(int i = 0; i < combine.Length; ++i)
        {
            Destroy(combine[i].mesh);
        }

        if (collider)
        {
            collider.enabled = true;
        }
    }

    #endregion

    public override void Start()
    {
        base.Start();

        // The renderer is fetched before GenerateMesh; the mesh and collider must exist before
        // GetCenterPosition is used by Clicked.
        mRenderer = GetComponent<Renderer>();

        GenerateMesh();

        if (Application.isPlaying)
        {
            BlockerManager.Instance.AddGridBlocker(this);

            if (mRenderer)
            {
                // Each material is a copy of the shared one with _Alpha and _Add at zero; the
                // static ones are created only by the first blocker that finds them null.
                if (sharedMaterial == null)
                {
                    sharedMaterial = new Material(mRenderer.sharedMaterial);
                    sharedMaterial.name = "Shared gridblocker material";
                    sharedMaterial.SetFloat("_Alpha", 0f);
                    sharedMaterial.SetFloat("_Add", 0f);
                }

                if (highlightMaterial == null)
                {
                    highlightMaterial = new Material(sharedMaterial);
                    highlightMaterial.name = "Highlighted gridblocker material";
                    highlightMaterial.SetFloat("_Alpha", 0f);
                    highlightMaterial.SetFloat("_Add", 0f);
                }

                if (highlightEmptyMaterial == null)
                {
                    highlightEmptyMaterial = new Material( sharedMaterial );
                    highlightEmptyMaterial.name = "Highlighted Empty gridblocker material";
                    highlightEmptyMaterial.SetFloat("_Alpha", 0f);
                    highlightEmptyMaterial.SetFloat("_Add", 0f);
                }

                if (fadeHighlightMaterial == null)
                {
                    fadeHighlightMaterial = new Material(sharedMaterial);
                    fadeHighlightMaterial.name = "Fade highlighted gridblocker material";
                    fadeHighlightMaterial.SetFloat("_Alpha", 0f);
                    fadeHighlightMaterial.SetFloat("_Add", 0f);
                }

                // Every blocker draws with the same shared material until a fade swaps in its own
                // copy.
                mRenderer.sharedMaterial = sharedMaterial;
            }
        }

        // Runs after registration so that later blockers can find this one by ID; IDs with no live
        // blocker are skipped.
        ResetDependancies();
    }

    [ContextMenu("Update dependencies")]
    public void ResetDependancies()
    {
        // The lists are cleared before they are refilled, so repeated calls (such as from the
        // context menu) do not duplicate parents; the reverse links are kept unique by
        // AddImportantChild/AddChild.
        if (UnlockDependancyALL != null)
        {
            UnlockGameObjectALL.Clear();
            foreach (string unique_id in UnlockDependancyALL)
            {
                var gb = GetBlocker(unique_id);
                if (gb)
                {
                    UnlockGameObjectALL.Add(gb);
                    gb.AddImportantChild(this);
                }
            }
        }

        if (UnlockDependancyANY != null)
        {
            UnlockGameObjectANY.Clear();
            foreach (string unique_id in UnlockDependancyANY)
            {
                var gb = GetBlocker(unique_id);
                if (gb)
                {
                    UnlockGameObjectANY.Add(gb);
                    gb.AddChild(this);
                }
            }
        }
    }

    public void AddImportantChild(GridBlocker child)
    {
        // The Contains check keeps each child once even when dependencies are resolved again.
        if(!importantChildren.Contains(child))
            importantChildren.Add(child);
    }

    public void AddChild(GridBlocker child)
    {
        if(!children.Contains(child))
            children.Add(child);
    }

    private void Awake()
    {
        // Registered in the editor too, so GetBlocker works outside play mode; the click handler
        // is hooked only when playing.
        allInstances.Add(this);

		if(Application.isPlaying) 
		{
			RegisterEvents();
		}
    }

    public override void OnDestroy()
    {
        allInstances.Remove(this);

        if(indicator)
        {
            indicator.Remove();
        }

        // If this blocker had its highlight on, clearing the static flag ends the shared pulse
        // loop.
        if ( bHighlightEnable )
            HighlightRunning = false;

        base.OnDestroy();

        if( Application.isPlaying )
        {
            UnregisterEvents();
        }
		
		// Removes the generated collider and mesh filter along with the object.
		Clear();
    }

    void RegisterEvents()
    {
        onRelease += Clicked;
    }

    void UnregisterEvents()
    {
        onRelease -= Clicked;
    }

    private IEnumerator FadeOutHighlight(float delay)
    {
        // Does nothing if a fade-out is already running or the highlight was re-enabled before
        // this started.
        if (FadingOut || bHighlightEnable)
        {
            yield break;
        }

        FadingOut = true;

        if(delay > 0)
        {
            // The delay is measured in real time, and FadeInHighlight clearing FadingOut cancels
            // the wait.
            var time = Time.realtimeSinceStartup + delay;

            while(FadingOut && (time > Time.realtimeSinceStartup))
            {
                yield return null;
            }

            Debug.Log("After fade delay " + FadingOut);
        }

        if(!FadingOut)
            yield break;

        // A running fade-in is stopped and its partial alpha kept; otherwise the fade starts from
        // the current pulse value, because the pulsing material was the one on screen.
        if ( FadingIn )
        {
            FadingIn = false;
        }
        else
        {
            currentAlpha = alpha;
        }

        // Waits one frame so a stopped fade-in sees its cleared flag before the material is
        // swapped.
        yield return null;

        if(!FadingOut)
            yield break;

        if(mRenderer && fadeHighlightMaterial)
        {
            mRenderer.sharedMaterial = fadeHighlightMaterial;
        }

        while ( FadingOut && currentAlpha > 0f )
        {
            // Drops by deltaTime*fadeSpeed each frame: from 0.75 at 60 fps this takes about 45
            // frames.
            currentAlpha -= Time.deltaTime * fadeSpeed;

            if ( currentAlpha < 0f )
            {
                currentAlpha = 0f;
            }

            if(fadeHighlightMaterial)
            {
                fadeHighlightMaterial.SetFloat("_Alpha", currentAlpha);

                // _Add follows the alpha only while regrowing an open area that may currently be
                // blocked; otherwise it is zero.
                if ( !blocked && CanBlock() && tryingToRegrow )
                {
                    fadeHighlightMaterial.SetFloat("_Add", currentAlpha);
                }
                else
                {
                    fadeHighlightMaterial.SetFloat("_Add", 0f);
                }
            }

            yield return null;
        }

        // If cancelled, the fade-in now owns the material and flags, so nothing is restored here.
        if(!FadingOut)
            yield break;

        ResetMaterial();

        FadingOut = false;
    }

    private void ResetMaterial()
    {
        if (mRenderer)
        {
            mRenderer.sharedMaterial = sharedMaterial;
        }
    }

    private IEnumerator UpdateHighlighting()
    {
        // A static guard, so only one pulse loop runs for all blockers; it reads tryingToRegrow of
        // the blocker that started it.
        if (HighlightRunning)
        {
            yield break;
        }

        HighlightRunning = true;

        while (HighlightRunning)
        {
            // Period is 2π/5, about 1.26 seconds, between 0.5 and 1.0.
            alpha = Mathf.Sin(Time.realtimeSinceStartup * pulseSpeed) * 0.25f + 0.75f;

            highlightMaterial.SetFloat("_Alpha", alpha);
            highlightEmptyMaterial.SetFloat("_Alpha", alpha);

            if ( tryingToRegrow )
            {
                highlightEmptyMaterial.SetFloat("_Add", alpha);
            }

            yield return null;
        }
    }

    private IEnumerator FadeInHighlight()
    {
        // Clearing FadingOut first cancels any fade-out, even when this call then exits.
        FadingOut = false;

        if (FadingIn || !bHighlightEnable)
        {
            yield break;
        }

        FadingIn = true;

        // One frame lets a cancelled fade-out stop before this one takes over the material.
        yield return null;

        if (!HighlightRunning)
        {
            StartCoroutine(UpdateHighlighting());
        }

        if(!FadingIn)
            yield break;

        if (mRenderer && fadeHighlightMaterial)
        {
            mRenderer.sharedMaterial = fadeHighlightMaterial;
        }

        while ( FadingIn && currentAlpha < 1f )
        {
            currentAlpha += Time.deltaTime * fadeSpeed;

            if ( currentAlpha > 1f )
            {
                currentAlpha = 1f;
            }

            if(fadeHighlightMaterial)
            {
                fadeHighlightMaterial.SetFloat("_Alpha", currentAlpha);

                if ( !blocked && CanBlock() && tryingToRegrow )
                {
                    fadeHighlightMaterial.SetFloat("_Add", currentAlpha);
                }
                else
                {
                    fadeHighlightMaterial.SetFloat("_Add", 0f);
                }
            }

            yield return null;
        }

        if(!FadingIn)
            yield break;

        // Waits until the pulse is near its peak, so swapping from this blocker's material at
        // alpha 1 to the pulsing one shows no jump.
        while ( FadingIn && alpha < 0.99f )
        {
            yield return null;
        }

        if(!FadingIn)
            yield break;

        while ( FadingIn )
        {
            if ( mRenderer )
            {
                // Re-chosen every frame: the plain highlight while blocked or not blockable, the
                // empty variant when the open area may be regrown; this runs until a fade-out
                // clears FadingIn.
                mRenderer.sharedMaterial = ( blocked || !CanBlock() ) ? highlightMaterial : highlightEmptyMaterial;
            }

            yield return null;
        }

        FadingIn = false;
    }

    void Clicked( TouchableObject obj )
    {
        // The click is ignored while a building is being moved, outside a stronghold level, over
        // UI or while an in-game window is open.
        if (BuildingManager.Instance.IsBuildingBeingMoved())
        {
            return;
        }
        if (DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel == null) {
			return;
		}
		if (DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD) {
			return;
		}
        if(UICamera.isOverUI)
        {
            return;
        }

		if (GUIManager.Instance != null && GUIManager.Instance.AnyInGameWindowVisible()) {
			return;
		}

        ForestIndicator.RemoveAllIndicators();

        // When the tutorial forbids unlocking, the highlight is dropped and nothing else happens.
        if ( TutorialsManager.Instance != null && !TutorialsManager.Instance.IsBlockUnlockingAllowed() )
        {
            Highlight(false);

            return;
        }

        if ( !blocked )
        {
            tryingToRegrow = true;

            // During the regrow tip the click is only reported to the tutorial and no dialog
            // opens.
            if ( TutorialsManager.Instance != null && TutorialsManager.Instance.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.TipRegrowForest )
            {
                TutorialElementDescriptor desc = new TutorialElementDescriptor( eHLElement.REGROW_FOREST, eBuildingType.NONE, eHighlightBehaviour.DEFAULT );
                TutorialsManager.Instance.TutorialElementClicked( desc );
                return;
            }

            // An open area that cannot be blocked returns quietly; tryingToRegrow stays set until
            // the next Highlight(false).
            if ( !CanBlock() )
                return;
        }
        else
        {
            // A blocked area with unmet dependencies shows the requirement message instead of the
            // dialog.
            if ( !CanUnblock() )
            {
                if(GUIManager.Instance)
                {
                    string message = Language.Get( "UI_UNLOCK_AREA_REQUIREMENT", "Text" );

                    GUIManager.Instance.ShowImportantMessage( message, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE );
                }
                Highlight(false);

                return;
            }
        }
        
        Highlight(true);

        if(RtsCamera.instance)
        {
            RtsCamera.instance.JumpTo(GetCenterPosition(), true);
            RtsCamera.instance.ForcedUpdate();
        }

        if(GUIManager.Instance)
        {

            UIPanel panel = GUIManager.Instance.ShowInGamePanel( PanelContainer.ContainerID.YESNO, true );

            if ( panel != null )
            {
                YesNoDialog dialog = panel.GetComponent<YesNoDialog>();

                if( dialog != null )
                {
                    // Title and button sprite follow blocked: unlock for a blocked area, lock for
                    // an open one.
                    dialog.SetTitleText( Language.Get(blocked ? "UNLOCK_AREA" : "LOCK_AREA", "Sheet1") );

                    dialog.SetButtonSprite(blocked ? "radial_unlock_area" : "Forest_regrow_radial");

                    // Areas that need skulls show a price looked up per ID; all others show the
                    // next gold price.
                    bool requireSkull = BlockerManager.Instance.RequiresSkull(UniqueID);
                    if(requireSkull)
                        dialog.SetPrice( BlockerManager.Instance.GetNextUnblockPriceSkulls(UniqueID) );
                    else
                        dialog.SetPrice( BlockerManager.Instance.GetNextUnblockPrice() );

                    dialog.Blocker = this;

                    dialog.SetCurrency(requireSkull);
                }
            }
        }
    }

    /// <summary>
    /// The skull path finishes at once; the gold path runs as a coroutine because it may wait on
    /// the not-enough dialog.
    /// </summary>
    public void YesClicked()
    {
        bool requireSkull = BlockerManager.Instance.RequiresSkull(UniqueID);
        int price = 0;
        if(requireSkull)
        {
            price = BlockerManager.Instance.GetNextUnblockPriceSkulls(UniqueID);
            int skullAmounts = DeltaDNA.Singleton<GameManager>.Instance.Skulls;
            if(skullAmounts < price)
            {
                Highlight(false);
                // Shows the shortfall: a price of 10 with 4 skulls held gives 6.
                GUIManager.Instance.ShowNotEnoughSkullsDialog(price - skullAmounts);
                GUIManager.Instance.HideCurrentInGamePanel();
            }
            else
            {
                PirateEventCreator.SkullSpecific(blocked ? PirateEventCreator.SkullUseTarget.GridBlockerUnlocked : PirateEventCreator.SkullUseTarget.GridBlockerLocked, price, true, string.Empty);
                DeltaDNA.Singleton<GameManager>.Instance.Skulls -= price;
                PirateEventCreator.CurrencyUse(InGameCurrency.SKULLS, price, "Grid blocker " + (blocked ? "locked" : "unlocked"));
                GUIManager.Instance.HideCurrentInGamePanel();

                // BlockerManager is told before Block flips the flag, so blocked still describes
                // the old state when choosing add or remove.
                if ( BlockerManager.Instance )
                {
                    if ( blocked )
                    {
                        BlockerManager.Instance.AddUnBlockedGrid( this,false,true );
                    }
                    else
                    {
                        BlockerManager.Instance.RemoveUnBlockedGrid( this,false,true );
                    }

                    BlockerManager.Instance.CheckForAutoUnlock();
                }
                else
                {
                    Debug.LogError( "Fatal error. BlockerManager instance doesn't exist" );
                }

                Highlight(false);

                AudioManager.sharedInstance.PlaySound(blocked ? "unlock_area" : "unlock_area");

                // Block also calls Highlight(false), which does nothing here because the highlight
                // is already off.
                Block(!blocked);
            }
        }
        else
        {
            StartCoroutine( YesClickedCoroutine() );
        }

    }
    
    private IEnumerator YesClickedCoroutine()
    {
        int iPrice = BlockerManager.Instance.GetNextUnblockPrice();
        int iAmount = DeltaDNA.Singleton<GameManager>.Instance.GetGoldAmount();

        // On a shortfall the dialog shows the difference and waits while it is open. Gold is then
        // read again, but the price is not.
        if ( iPrice > iAmount )
        {
            var panel = GUIManager.Instance.ShowNotEnoughResourcesDialog( iPrice - iAmount );

            while ( GUIManager.Instance.NotEnoughDialogOpen )
            {
                yield return null;
            }

            if (panel)
                Destroy(panel.gameObject);

            iAmount = DeltaDNA.Singleton<GameManager>.Instance.GetGoldAmount();

            if ( iPrice > iAmount )
            {
                Highlight(false);

                if(GUIManager.Instance)
                {
                    string message = Language.Get("NOT_ENOUGH_TITANIUM", "Sheet1");
                    GUIManager.Instance.ShowImportantMessage( message, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE );
                    GUIManager.Instance.HideCurrentInGamePanel();
                }

                yield break;
            }
        }

        // From here the sequence matches the skull path: pay, update BlockerManager, then flip the
        // state.
        DeltaDNA.Singleton<GameManager>.Instance.RemoveGold( iPrice );

        GUIManager.Instance.HideCurrentInGamePanel();

        if ( BlockerManager.Instance )
        {
            if ( blocked )
            {
                BlockerManager.Instance.AddUnBlockedGrid( this,false,true );
            }
            else
            {
                BlockerManager.Instance.RemoveUnBlockedGrid( this, false, true );
            }

            BlockerManager.Instance.CheckForAutoUnlock();
        }
        else
        {
            Debug.LogError( "Fatal error. BlockerManager instance doesn't exist" );
        }

        Highlight(false);

        AudioManager.sharedInstance.PlaySound(blocked ? "unlock_area" : "unlock_area");

        Block(!blocked);
    }

    private void ShowIndicator()
    {
        // Only open areas get an indicator.
        if(blocked)
            return;

        // A persisted counter caps indicator creation at five across sessions, and it is only
        // incremented when a new indicator is made.
        int regrowForestCount = PlayerPrefs.GetInt("RegrowForestCount", 0);
        
        if(regrowForestCount < 5)
        {
            if(indicator == null)
            {
                indicator = ForestIndicator.Create(this, 60, 3);
                regrowForestCount++;
                PlayerPrefs.SetInt("RegrowForestCount", regrowForestCount);
            }
        }
    }

    public bool CanUnblock()
    {
        // Computed at most once per frame; later calls in the same frame return the cached value.
        if(updateUnblockFrame != Time.frameCount)
        {
            updateUnblockFrame = Time.frameCount;

            for(int i=0;i<UnlockDependancyALL.Length;++i)
            {
                string u_id = UnlockDependancyALL[i];
                if(!BlockerManager.Instance.IsBlockerUnlocked(u_id))
                {
                    canUnblock = false;
                    return canUnblock;
                }
            }

            // All ALL IDs are satisfied at this point, but one unlocked ANY ID is still required:
            // with ALL {a} unlocked and ANY empty, the result is false.
            if(UnlockDependancyANY != null && UnlockDependancyANY.Length > 0)
            {
                for(int i=0;i<UnlockDependancyANY.Length;++i)
                {
                    string u_id = UnlockDependancyANY[i];
                    if(BlockerManager.Instance.IsBlockerUnlocked(u_id))
                    {
                        canUnblock = true;
                        return canUnblock;
                    }
                }
            }

            canUnblock = false;
        }
        return canUnblock;
    }

    public bool CanBlock()
    {
        // False when either manager is missing; these checks run before the per-frame cache.
        if ( this == null || BuildingManager.Instance == null || BlockerManager.Instance == null )
            return false;

        if ( updateBlockFrame != Time.frameCount )
        {
            updateBlockFrame = Time.frameCount;

            canBlock = true;

            // Blocking fails if any sub-grid is occupied, or if any moved building's reserved area
            // intersects a sub-grid; the loop's canBlock condition stops the scan at the first
            // hit.
            if ( canBlock && subGrids != null && BlockerManager.Instance.IsGridOccupied(ref subGrids) )
            {
                canBlock = false;
            }

            for ( int i = 0, iMax = BuildingManager.Instance.MovedBuildings.Count; i < iMax && canBlock; ++i )
            {
                Building building = BuildingManager.Instance.MovedBuildings[i];
                if ( !building )
                    continue;

                AreaSubGrid otherGrid = BlockerManager.Instance.GetReservedAreaFor(building);

                for ( int j = 0, jMax = subGrids.Length; j < jMax; ++j )
                {
                    if(subGrids[j].Intersects(otherGrid))
                    {
                        canBlock = false;
                        break;
                    }
                }
            }

            // check if it's ok to block away this one. Check if one of it's children is unlocked without another parent unlocked
            if(canBlock)
            {
                // The visited list is fresh for each check and stops the child walk from looping
                // through cycles.
                List<GridBlocker> visited = new List<GridBlocker>();
                if(!AllChildrenLocked(true, visited))
                {
                    canBlock = false;
                }
            }
        }

        return canBlock;
    }

    /// <summary>
    /// skip excludes the asking parent, so the answer is whether some other ANY parent keeps the
    /// child reachable.
    /// </summary>
    public bool AnyParentUnlocked(GridBlocker skip = null)
    {
        for(int i=0;i<UnlockGameObjectANY.Count;++i)
        {
            GridBlocker u_id = UnlockGameObjectANY[i];
            if(!u_id)
                continue;
            if(u_id == skip)
                continue;
            if(BlockerManager.Instance.IsBlockerUnlocked(u_id.UniqueID))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Depth-first walk over ANY children. A child fails if it is unlocked or any of its
    /// descendants fails, but an unlocked other parent makes it pass. Children already visited are
    /// skipped and so count as passing.
    /// </summary>
    public bool AllChildrenLocked(bool checkParents = true, List<GridBlocker> visited = null)
    {
        for(int i=0;i<children.Count;++i)
        {
            GridBlocker u_id = children[i];
            if(visited != null)
            {
                if(visited.Contains(u_id))
                {
                    Debug.Log(u_id.name + " was already visited");
                    continue;
                }
                visited.Add(u_id);
            }

            bool okToBlock = true;
            if(BlockerManager.Instance.IsBlockerUnlocked(u_id.UniqueID))
            {
                okToBlock = false;
            }
            else if(!u_id.AllChildrenLocked(checkParents, visited))
            {
                okToBlock = false;
            }

            // This override applies even when a descendant failed: if child B is unlocked but its
            // other parent C is unlocked too, A may still be blocked.
            if(checkParents && u_id.AnyParentUnlocked(this))
            {
                Debug.Log("Child " + u_id.name + " had another parent unlocked, so it's ok to block this", this);
                okToBlock = true;
            }

            if(!okToBlock)
                return false;
        }
        return true;
    }

    public void UnBlock()
    {
        Block(false);
    }

    public void Block(bool status)
    {
        blocked = status;
        // Child objects and unlock targets are active only while the area is blocked.
        foreach (Transform child in transform)
        {
            if(child)
                child.gameObject.SetActive(blocked);
        }
        foreach (var go in UnlockTargets)
        {
            if(go)
                go.SetActive(blocked);
        }

        // Open areas take the Ground layer and tag; blocked ones return to layer 0 and Untagged.
        if (blocked)
        {
            gameObject.layer = 0;
            gameObject.tag = "Untagged";
        }
        else
        {
            gameObject.layer = LayerMask.NameToLayer("Ground");
            gameObject.tag = "Ground";
        }

        // Blocking marks the sub-grids as blocked in BlockerManager; opening registers them as
        // free.
        if ( BlockerManager.Instance != null )
        {
            if ( blocked )
            {
                BlockerManager.Instance.BlockGridBlocks( ref subGrids );
            }
            else
            {
                BlockerManager.Instance.RegisterInitialFreeBlocks( ref subGrids );
            }
        }

        Highlight( false );
    }

    public Vector3 GetCenterPosition()
    {
        // Reads the collider's bounds, which depend on the mesh built by GenerateMesh, rather than
        // centerPos.
        return cachedCollider.bounds.center;
    }

    public void Highlight( bool bEnable )
    {
        // Repeated calls with the same value are ignored, so fades are not restarted.
        if ( bHighlightEnable == bEnable )
        {
            return;
        }

        if ( !bEnable )
        {
            tryingToRegrow = false;
        }

        // Delay is zero, so the fade-out starts on the next frame.
        float delay = 0f;

        bHighlightEnable = bEnable;

        if ( bHighlightEnable )
        {
            StartCoroutine(FadeInHighlight());
        }
        else
        {
            StartCoroutine( FadeOutHighlight( delay ) );
        }
    }
}
