/*
 * Manages wall pieces on the grid. Every instance registers in a static list, and each piece finds
 * up to four neighbours along a single axis within one piece size, storing them as left, right,
 * down and up. Once connections are rebuilt, filler objects are shown between linked corner
 * pieces. Placing a level-0 piece in the player's stronghold auto-creates the next piece in a
 * chosen direction and puts it straight into move mode. A static selection of collinear pieces
 * lets a whole line move together, each piece keeping its offset from the one being dragged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;

public class BuildingWallCorner : BuildingWall
{
    /// <summary>
    /// Set when a piece is disabled or destroyed; UpdateAllConnections clears it.
    /// </summary>
    public static bool connectionsDirty = false;

    /// <summary>
    /// Opposite slots pair up through the swap table {1, 0, 3, 2} in CheckFillerObjects.
    /// </summary>
    protected BuildingWallCorner[] connections = new BuildingWallCorner[4];         // [ left, right, down, up ]
    /// <summary>
    /// Pieces offset diagonally within one piece size, except those exactly a full size away on
    /// both axes; _AttachAnchors treats them as blockers.
    /// </summary>
    protected List<Building> failedConnections = new List<Building>( 4 );
    /// <summary>
    /// One filler per direction, using the same index as connections.
    /// </summary>
    protected GameObject[] fillerObjects = new GameObject[4];
    /// <summary>
    /// Shared by all pieces: the position of the last piece, used to continue a line when
    /// auto-placing. Vector3.zero means unset.
    /// </summary>
    protected static Vector3 PreviousPosition = Vector3.zero;
    public string[] fillerPrefabsString;
    /// <summary>
    /// Local offsets of 1.5 units toward each side, in connection order.
    /// </summary>
    public Vector3[] fillerOffsets = new Vector3[]
    {
        new Vector3(-1.5f, 0, 0),
        new Vector3(1.5f, 0, 0),
        new Vector3(0, 0, -1.5f),
        new Vector3(0, 0, 1.5f)
    };

    /// <summary>
    /// Registry of live pieces: Awake adds to it and OnDestroy removes from it. It is the search
    /// space for connections and selection.
    /// </summary>
    private static List<BuildingWallCorner> walls = new List<BuildingWallCorner>();
    /// <summary>
    /// The group moved together by MoveTo and StartMove, and checked as a whole by CanPlace.
    /// </summary>
    public static List<BuildingWallCorner> selectedWalls = new List<BuildingWallCorner>();

    protected override void Awake()
    {
        base.Awake();
        walls.Add(this);
    }

    public override void OnDestroy()
    {
        walls.Remove(this);
        base.OnDestroy();
        // Clears the remembered line position and marks connections as needing a rebuild.
        PreviousPosition = Vector3.zero;
        connectionsDirty = true;
    }

    public override void OnDisable()
    {
        base.OnDisable();

        connectionsDirty = true;
        // Hides all four fillers; it does not destroy them.
        RemoveFillerObject(0);
        RemoveFillerObject(1);
        RemoveFillerObject(2);
        RemoveFillerObject(3);
    }

    public override void PlaceBuilding(bool sendToNetwork, bool playConstructionSound)
    {

        var isNotSet = false;

        if (GameManager.Instance.IsInPlayerStronghold())
        {
            // Only a level-0 piece in the stronghold triggers auto-placement. The level is read
            // before base.PlaceBuilding runs.
            isNotSet = Level == 0;

            if (sendToNetwork)
            {
                // Networked placement rebuilds every connection before the base placement.
                UpdateAllConnections();
            }
        }

        base.PlaceBuilding(sendToNetwork, playConstructionSound);

        if (isNotSet)
        {
            StartCoroutine(CreateNewWallPiece());
        }
    }

    /// <summary>
    /// Auto-places the next wall piece. It picks a direction, turns it by 90° up to four times
    /// until the neighbouring cell is free, and confirms resources. It then requests a new piece
    /// one ceil(width) step away and puts it into move mode with the placement grid shown.
    /// </summary>
    IEnumerator CreateNewWallPiece()
    {
        var msg = string.Empty;
        var canBuild = true;

        if (canBuild)
        {
            canBuild = BuildingManager.Instance.CanBuild(BuildingManager.GetCorrectBuildingType(eBuildingType.WALL_CORNER), 0, ref msg, true);
        }

        if (!canBuild)
        {
            yield break;
        }

        var centerPos = cachedTransform.position;
        var direction = cachedTransform.forward;

        // With no previous position, one is taken from a connected neighbour; the loop keeps the
        // last non-null connection in index order.
        if (PreviousPosition.Compare(Vector3.zero))
        {
            for (var i = 0; i < 4; i++)
            {
                var connection = connections[i];

                if (!connection)
                {
                    continue;
                }

                PreviousPosition = connection.cachedTransform.position;
            }
        }

        // If no previous position can be found, the direction is perpendicular to the vector
        // toward the average nearby non-wall building. For example, avg minus center = (4,0,1) has
        // |x| >= |z|, giving (0,0,sign(-4)) = (0,0,-1).
        if (PreviousPosition.Compare(Vector3.zero))
        {
            var avgPos = GetAverageBuildingPosition();

            direction = avgPos - centerPos;

            if (Mathf.Abs(direction.x) >= Mathf.Abs(direction.z))
            {
                direction = new Vector3(0, 0, Mathf.Sign(-direction.x));
            }
            else
            {
                direction = new Vector3(Mathf.Sign(-direction.z), 0, 0);
            }
        }
        else
        {
            // Otherwise the line continues away from the previous piece along its dominant axis.
            // For example, previous minus center = (-3,0,0) gives (sign(3),0,0) = (1,0,0).
            direction = PreviousPosition - centerPos;

            if (Mathf.Abs(direction.x) >= Mathf.Abs(direction.z))
            {
                direction = new Vector3(Mathf.Sign(-direction.x), 0, 0);
            }
            else
            {
                direction = new Vector3(0, 0, Mathf.Sign(-direction.z));
            }
        }

        var valid = false;
        var rot = Quaternion.Euler(0f, 90f, 0f);

        for (var i = 0; i < 4; i++)
        {
            if (CheckIfValidDirection(direction))
            {
                valid = true;
                break;
            }

            // Rotates 90° about Y to try the next side; if all four sides fail, no piece is
            // placed.
            direction = (rot * direction).NormalizeXZ();
        }

        if (!valid)
        {
            yield break;
        }

        // Waits for the resource check and then one frame before testing affordability.
        yield return StartCoroutine(BuildingManager.Instance.CheckEnoughResources(eBuildingType.WALL_CORNER, 1));
        yield return new WaitForEndOfFrame();

        if (!canBuild || !BuildingManager.Instance.CanAfford(eBuildingType.WALL_CORNER, 1))
        {
            yield break;
        }

        // Snaps near-zero components left by the rotation to 0 so the step is purely along one
        // axis.
        if (Mathf.Abs(direction.x) < 0.5f)
        {
            direction.x = 0;
        }

        if (Mathf.Abs(direction.z) < 0.5f)
        {
            direction.z = 0;
        }

        // Steps by ceil(collider width); for example, a width of 2.6 moves 3 units.
        centerPos += direction * Mathf.CeilToInt(cachedCollider.bounds.size.x);
        // This piece becomes the previous one, so the next auto-placed piece extends the same
        // line.
        PreviousPosition = cachedTransform.position;

        var rotation = Quaternion.identity;
        var scale = Vector3.one;
        var buildingObj = BuildingManager.Instance.RequestBuilding(BuildingManager.GetCorrectBuildingType(eBuildingType.WALL_CORNER), ref centerPos, ref rotation, ref scale);

        if (!buildingObj)
        {
            yield break;
        }

        var building = buildingObj.GetComponent<BuildingWall>();

        if (!building)
        {
            GameObject.Destroy(buildingObj);
            yield break;
        }

        // Hit points are set to the level-1 maximum for this building type.
        building.Hitpoints = building.maxHitpoints = BuildingManager.Instance.GetBuildingHitPointsMax(buildingType, 1);
        // The new piece is immediately handed to the move flow so the player can adjust it.
        BuildingManager.Instance.MoveBuilding(building);
        building.MoveTo(centerPos);
        BuildingManager.Instance.ShowPlacementGrid(true);
    }

    /// <summary>
    /// A direction is valid when the grid area one ceil(width) step away, sized by the collider
    /// width, is free.
    /// </summary>
    bool CheckIfValidDirection(Vector3 direction)
    {
        var buildingSize = cachedCollider.bounds.size.x;
        var checkPos = cachedTransform.position + direction * Mathf.CeilToInt(buildingSize);
        var grid = BlockerManager.Instance.GetReservedAreaFor(checkPos, buildingSize);
        var b = BlockerManager.Instance.IsGridFree(grid);
        return b;
    }

    /// <summary>
    /// Averages the positions of active non-wall buildings within range on the XZ plane, compared
    /// as squared distance (20 becomes 400). Returns Vector3.zero when none qualify.
    /// </summary>
    Vector3 GetAverageBuildingPosition(float range = 20.0f)
    {
        var cnt = 0;
        var pos = Vector3.zero;
        var sqrRange = range * range;

        for (int i = 0, imax = AllInstances.Count; i < imax; i++)
        {
            var b = AllInstances[i];

            if (!b)
            {
                continue;
            }

            if (b == this)
            {
                continue;
            }

            if (BuildingManager.IsWall(b.buildingType) || BuildingManager.IsWallCorner(b.buildingType))
            {
                continue;
            }

            if (!b.cachedGameObject.activeSelf)
            {
                continue;
            }

            var sqrDelta = ToolKit.SqrDistance2D(cachedTransform.position, b.cachedTransform.position);

            if (sqrDelta > sqrRange)
            {
                continue;
            }

            pos += b.cachedTransform.position;
            cnt++;
        }

        if (cnt > 0)
        {
            pos *= 1.0f/cnt;
        }

        return pos;
    }

    /// <summary>
    /// Fails if any selected wall cannot be placed, so a group is placed only as a whole.
    /// </summary>
    public override bool CanPlace()
    {
        for (var i = 0; i < selectedWalls.Count; i++)
        {
            var wall = selectedWalls[i];

            if (!wall.canPlace)
            {
                return false;
            }
        }

        return canPlace;
    }

    protected override void _AttachAnchors()
    {
        base._AttachAnchors();

        // Diagonal overlaps found by GetConnections count as blockers and make placement invalid.
        if (failedConnections.Count > 0)
        {
            buildingBlockers.AddRange(failedConnections);
            canPlace = false;
        }

        // prevCanPlace is stored after the wall-specific adjustment.
        prevCanPlace = canPlace;
    }

    public override void MoveTo(Vector3 position, bool bForceMove = false, bool snapToGrid = true, bool useAnchor = true)
    {
        // move all selected, respect stuff

        if (selectedWalls.Count > 0)
        {

            // let's collect the diffs...
            List<Vector3> diffs = new List<Vector3>();
            // initialize the diffs
            for (int i = 0; i < selectedWalls.Count; i++)
            {
                // Offsets are captured before moving so each selected wall keeps its relative
                // place. A destroyed entry gets zero so indices stay aligned with selectedWalls.
                var wall = selectedWalls[i];
                if (!wall) { diffs.Add(Vector3.zero); continue; }
                diffs.Add(wall.cachedTransform.position - this.cachedTransform.position);
            }

            // let's first move the active one.

            // save position
            var existing_pos = this.cachedTransform.position;

            base.MoveTo(position, bForceMove, snapToGrid, useAnchor);

            // if the movement is rejected
            if (ToolKit.Distance2D(existing_pos, this.cachedTransform.position) < 1f)
            {
                // A move of under one unit counts as rejected and skips the connection update
                // below.
                return;
            }

            // then move the rest...
            for (int i = 0; i < selectedWalls.Count; i++)
            {
                var building = selectedWalls[i];

                if (!building) continue;
                if (building == this) continue;

                var newpos = this.cachedTransform.position + diffs[i];
                // Followers are placed directly rather than through base.MoveTo, and then re-check
                // their own placement.
                building.cachedTransform.position = newpos;

                building.position = newpos;

                building.CheckPlacement();
            }
        }
        else
        {
            // save position
            var existing_pos = this.cachedTransform.position;

            base.MoveTo(position, bForceMove, snapToGrid, useAnchor);

            // if the movement is rejected
            if (ToolKit.Distance2D(existing_pos, this.cachedTransform.position) < 1f)
            {
                return;
            }
        }

        // After a real move, the remembered line position is cleared and every piece's connections
        // are rebuilt.
        PreviousPosition = Vector3.zero;
        UpdateAllConnections();
    }

    public override void StartMove()
    {
        base.StartMove();

        for (int i = 0; i < selectedWalls.Count; i++)
        {
            var wall = selectedWalls[i];
            if (!wall) continue;
            if (wall == this) continue;

            // Each other selected wall frees its grid area and enters active move mode without
            // opening its window, so the group is dragged together.
            BlockerManager.Instance.MarkBuildingAreaAsFree(wall);

            BuildingManager.Instance.MoveBuilding(wall);

            wall.MoveMode = eBuildingMoveMode.MOVE_ACTIVE;
            wall.requestOpenBuildingWindow = false;
        }

    }

    public static void ClearSelected()
    {
        selectedWalls.Clear();
    }

    /// <summary>
    /// Selects the longer of the horizontal and vertical runs through this piece; on a tie, the
    /// horizontal run wins.
    /// </summary>
    public void SelectConnected()
    {
        ClearSelected();

        var listH = new List<BuildingWallCorner>();
        var listV = new List<BuildingWallCorner>();

        SelectConnected(true, ref listH);
        SelectConnected(false, ref listV);

        selectedWalls = listH.Count < listV.Count ? listV : listH;
    }

    /// <summary>
    /// Depth-first search for walls on the same row (equal z when horizontal, compared exactly) or
    /// column (equal x), each within ceil(size) of the piece being expanded. Returns how many this
    /// call and its recursion added; the shared list prevents revisits.
    /// </summary>
    public int SelectConnected(bool horizontal, ref List<BuildingWallCorner> connectedList)
    {
        if (connectedList == null)
        {
            return 0;
        }

        var size = Mathf.CeilToInt(horizontal ? cachedCollider.bounds.size.x : cachedCollider.bounds.size.z);
        var cnt = 0;

        for (var i = 0; i < walls.Count; i++)
        {
            var wall = walls[i];

            if (!wall)
            {
                continue;
            }

            if (wall == this)
            {
                continue;
            }

            if (connectedList.Contains(wall))
            {
                continue;
            }

            var aLoc = horizontal ? cachedTransform.position.z : cachedTransform.position.x;
            var bLoc = horizontal ? wall.cachedTransform.position.z : wall.cachedTransform.position.x;

            if (aLoc != bLoc)
            {
                continue;
            }

            var delta = horizontal ? cachedTransform.position.x - wall.cachedTransform.position.x : cachedTransform.position.z - wall.cachedTransform.position.z;
            delta = Mathf.Abs(delta);

            if (delta > size)
            {
                continue;
            }

            connectedList.Add(wall);
            cnt++;
            cnt += wall.SelectConnected(horizontal, ref connectedList);
        }

        return cnt;
    }

    /// <summary>
    /// Reuses a hidden filler by reactivating it and restoring y to 0; otherwise it loads the
    /// prefab for this level.
    /// </summary>
    public void ShowFillerObject(int index)
    {
        var obj = fillerObjects[index];

        if (obj != null)
        {
            if (!obj.activeSelf)
            {
                obj.SetActive(true);
                var ppp = obj.transform.localPosition;
                ppp.y = 0;
                obj.transform.localPosition = ppp;
            }

            return;
        }

        var assetBundleName = LoadFromAssetBundle ? "buildings" : null;
        // The prefab index is Level-1, clamped at 0, and falls back to the last entry when the
        // array is shorter; for example, Level 5 with three prefabs uses index 2.
        var buildingLevel = Mathf.Max(0, Level - 1);
        var res = fillerPrefabsString.Length <= buildingLevel ? ResourceManager.Load(fillerPrefabsString[fillerPrefabsString.Length - 1], assetBundleName) as GameObject : ResourceManager.Load(fillerPrefabsString[buildingLevel], assetBundleName) as GameObject;


        if (!res)
        {
            Debug.LogWarning("Filler object not found ");
            return;
        }

        obj = GameObject.Instantiate(res) as GameObject;
        obj.transform.localScale = res.transform.localScale;
        obj.transform.parent = cachedTransform;
        CalculateNormals(obj);
        obj.transform.localPosition = fillerOffsets[index];

        // Down and up fillers are turned 90° so they run along the z axis.
        if (index == 2 || index == 3)
        {
            obj.transform.rotation = Quaternion.Euler(0, 90, 0);
        }

        fillerObjects[index] = obj;
    }

    /// <summary>
    /// Hides the filler by deactivating it and dropping it 10000 units down. With destroy set, the
    /// slot is also cleared so ShowFillerObject builds a new one.
    /// </summary>
    public void RemoveFillerObject(int index, bool destroy = false)
    {
        var obj = fillerObjects[index];

        if (obj == null)
        {
            return;
        }

        if (destroy)
        {
            fillerObjects[index] = null;
        }

        obj.SetActive(false);
        var ppp = obj.transform.localPosition;
        ppp.y = -10000f;
        obj.transform.localPosition = ppp;
    }

    public bool FillerObjectEnabled(int index)
    {
        var obj = fillerObjects[index];

        if (obj == null)
        {
            return false;
        }
        
        return obj.activeSelf;
    }

    /// <summary>
    /// Rebuilds every piece's connections, then fillers, and then clears the dirty flag.
    /// </summary>
    public static void UpdateAllConnections()
    {
        for (var i = 0; i < walls.Count; i++)
        {
            var wall = walls[i];

            if (!wall)
            {
                continue;
            }

            wall.UpdateConnections();
        }

        CheckFillerObjects();
        connectionsDirty = false;
    }

    public static void CheckFillerObjects()
    {
        // swap[j] is the opposite side (left to right, down to up), so it indexes the neighbour's
        // filler that faces this wall.
        var swap = new[] {1, 0, 3, 2};

        for (var i = 0; i < walls.Count; i++)
        {
            var wall = walls[i];

            if (!wall)
            {
                continue;
            }

            for (var j = 0; j < 4; j++)
            {
                var con = wall.connections[j];

                // Only corner-to-corner links get fillers; any other slot has its filler hidden.
                if (con && BuildingManager.IsWallCorner(wall.buildingType) && BuildingManager.IsWallCorner(con.buildingType))
                {
                    // With equal levels, this side shows a filler only if the neighbour has none
                    // facing back, giving one filler per gap. With different levels, the
                    // lower-level piece shows the filler and the higher one hides its own.
                    if (wall.Level == con.Level)
                    {
                        if (!con.FillerObjectEnabled(swap[j]))
                        {
                            wall.ShowFillerObject(j);
                        }
                    }
                    else if (wall.Level < con.Level)
                    {
                        con.RemoveFillerObject(swap[j]);
                        wall.ShowFillerObject(j);

                    }
                    else
                    {
                        wall.RemoveFillerObject(j);
                        con.ShowFillerObject(swap[j]);
                    }
                }
                else
                {
                    wall.RemoveFillerObject(j);
                }
            }
        }
    }

    /// <summary>
    /// Clears all four slots so neighbours that have moved away are dropped before searching again.
    /// </summary>
    public void UpdateConnections(bool recursive = false)
    {
        connections[0] = null;
        connections[1] = null;
        connections[2] = null;
        connections[3] = null;

        GetConnections(recursive);
    }

    public void GetConnections(bool recursive = false, List<BuildingWallCorner> checkedList = null)
    {
        // The neighbour limit is the ceiling of the smaller collider side; for example, 2.9 by 3.2
        // gives 3.
        var buildingSize = Mathf.CeilToInt(Mathf.Min(cachedCollider.bounds.size.x, cachedCollider.bounds.size.z));
        failedConnections.Clear();

        for (var i = 0; i < walls.Count; i++)
        {
            var wall = walls[i];

            if (!wall)
            {
                continue;
            }

            if (wall == this)
            {
                continue;
            }

            if (connections[0] == wall || connections[1] == wall || connections[2] == wall || connections[3] == wall)
            {
                continue;
            }

            var deltaX = wall.cachedTransform.position.x - cachedTransform.position.x;
            var deltaZ = wall.cachedTransform.position.z - cachedTransform.position.z;
            var absDeltaX = Mathf.Abs(deltaX);
            var absDeltaZ = Mathf.Abs(deltaZ);

            // Anything more than one size away on either axis cannot be a neighbour.
            if (absDeltaX > buildingSize || absDeltaZ > buildingSize)
            {
                continue;
            }

            // Diagonal offsets never connect; they are recorded as failures unless they are
            // exactly a full size away on both axes.
            if (absDeltaX > 0 && absDeltaZ > 0)
            {
                if (absDeltaX < buildingSize || absDeltaZ < buildingSize)
                {
                    failedConnections.Add(wall);
                }
            }
            else
            {
                // Same-row neighbours are sorted by the sign of the offset into left (0) or right
                // (1); only the first one found per side is kept.
                if (absDeltaX > 0)
                {
                    if (connections[0] == null && deltaX < 0.1f)
                    {
                        connections[0] = wall;
                    }
                    else if (connections[1] == null && deltaX > 0.1f)
                    {
                        connections[1] = wall;
                    }
                }
                else if (absDeltaZ > 0)
                {
                    if (connections[2] == null && deltaZ < 0.1f)
                    {
                        connections[2] = wall;
                    }
                    else if (connections[3] == null && deltaZ > 0.1f)
                    {
                        connections[3] = wall;
                    }
                }

                // Stops scanning once all four sides are filled.
                if (connections[0] != null && connections[1] != null && connections[2] != null && connections[3] != null)
                {
                    break;
                }
            }
        }

        // In recursive mode the search spreads through the new connections, and checkedList keeps
        // each piece from being visited twice.
        if (recursive)
        {
            if (checkedList == null)
            {
                checkedList = new List<BuildingWallCorner>();
            }

            checkedList.Add(this);

            for (int i = 0; i < connections.Length; i++)
            {
                var wall = connections[i];

                if (!wall)
                {
                    continue;
                }

                if (checkedList.Contains(wall))
                {
                    continue;
                }

                wall.GetConnections(recursive, checkedList);
            }
        }
    }

    /// <summary>
    /// When the level differs from data, or there is no data, all fillers are cleared and rebuilt
    /// so they use the new level's prefab.
    /// </summary>
    protected override void SwitchModel(int level)
    {
        base.SwitchModel(level);

        if (data == null || data.Level != level)
        {
            for (int i = 0; i < fillerObjects.Length; i++)
            {
                RemoveFillerObject(i, true);
            }

            CheckFillerObjects();
        }

        // Each model switch resets the rotation and forces the corner building type before
        // refreshing data.
        cachedTransform.rotation = Quaternion.identity;
        buildingType = BuildingManager.GetCorrectBuildingType(eBuildingType.WALL_CORNER);

        UpdateData(false, false);
    }

}
