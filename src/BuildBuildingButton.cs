/*
 * Shop button that places a new building of buildingType. CheckEnabled enables the UIButton only
 * when the building manager reports that one can be built and afforded. A click runs a coroutine
 * that checks carpenters, requests the building at the ground point under the screen center,
 * nudges it to a free spot and gives it level-1 hitpoints. It then registers the building with the
 * back end and moves the camera there. The clicked flag blocks a second coroutine until the first
 * one finishes, and every exit path clears it.
 */
using System;
using System.Collections;
using UnityEngine;

public class BuildBuildingButton : MonoBehaviour
{
    public eBuildingType buildingType;

    private bool clicked;

    /// <summary>
    /// Copies the building type into the descriptor of an attached TutorialElement, if there is
    /// one.
    /// </summary>
    public void Start()
    {
        if ((UnityEngine.Object)this.gameObject != (UnityEngine.Object)null)
        {
            TutorialElement component = this.gameObject.GetComponent<TutorialElement>();
            if ((UnityEngine.Object)component != (UnityEngine.Object)null)
            {
                component.descriptor.buildingType = this.buildingType;
            }
        }
    }

    /// <summary>
    /// The button is enabled only when BuildingManager exists and both CanBuild with 0 and
    /// CanAfford with 1 pass. Every branch calls UpdateColor(true), so the look follows the new
    /// state.
    /// </summary>
    public void CheckEnabled()
    {
        UIButton component = this.gameObject.GetComponent<UIButton>();
        if ((UnityEngine.Object)component != (UnityEngine.Object)null)
        {
            if ((UnityEngine.Object)BuildingManager.Instance == (UnityEngine.Object)null)
            {
                component.enabled = false;
                component.UpdateColor(true);
            }
            else if (BuildingManager.Instance.CanBuild(this.buildingType, 0))
            {
                if (!BuildingManager.Instance.CanAfford(this.buildingType, 1))
                {
                    component.enabled = false;
                    component.UpdateColor(true);
                }
                else
                {
                    component.enabled = true;
                    component.UpdateColor(true);
                }
            }
            else
            {
                component.enabled = false;
                component.UpdateColor(true);
            }
        }
    }

    private void OnClick()
    {
        if (!this.clicked)
        {
            base.StartCoroutine(this.ClickFunction());
        }
    }

    private IEnumerator ClickFunction()
    {
        this.clicked = true;
        // A click while another building is being moved does nothing.
        if (BuildingManager.Instance.IsBuildingBeingMoved())
        {
            this.clicked = false;
            yield break;
        }
        string text = string.Empty;
        bool can = BuildingManager.Instance.CanBuild(this.buildingType, 0, ref text, true);
        if (can)
        {
            // When carpenters are busy, the busy animation and dialog are shown. Availability is
            // checked again only after the dialog closes, so a carpenter freed in the meantime
            // still lets the build go ahead.
            can = BuildingManager.Instance.IsCarpenterAvailable(this.buildingType);
            if (!can)
            {
                GUIManager.Instance.PlayHudAnimation("Stronghold_Carpenters_Busy");
                GUIManager.Instance.ShowNotEnoughCarpentersDialog();
                while (GUIManager.Instance.NotEnoughCarpentersDialogOpen)
                    yield return null;
                can = BuildingManager.Instance.IsCarpenterAvailable(this.buildingType);
            }
        }

        if (can)
        {
            if (Camera.main == null)
            {
                this.clicked = false;
                yield break;
            }
            GUIManager.Instance.HideCurrentInGamePanel();
            Vector3 pos = ToolKit.TraceGroundCenterOfScreen();
            Quaternion identity = Quaternion.identity;

            Vector3 scale = Vector3.one;
            // The field itself is reassigned, so wall types are requested as their corner
            // variants. The hitpoint lookups below and any later click also use the corner type.
            if (this.buildingType == eBuildingType.WALL)
                this.buildingType = eBuildingType.WALL_CORNER;

            if (this.buildingType == eBuildingType.WALL_ALIEN)
                this.buildingType = eBuildingType.WALL_CORNER_ALIEN;

            GameObject newBuilding = BuildingManager.Instance.RequestBuilding(this.buildingType, ref pos, ref identity, ref scale);
            if (newBuilding)
            {
                Building building = newBuilding.GetComponent<Building>();
                if (building != null)
                {
                    Collider other = building.cachedCollider;
                    if (other != null && BlockerManager.Instance != null)
                    {
                        // The footprint is the full collider size, e.g. extents.x 1.5 gives sizeX
                        // 3. The center is the bounds offset from the building's origin, less the
                        // anchor's local position when there is an anchor.
                        float sizeX = other.bounds.extents.x * 2f;
                        float sizeZ = other.bounds.extents.z * 2f;
                        Vector3 center = other.bounds.center - building.cachedTransform.position;
                        if (building.centerAnchor)
                        {
            		  center -= building.centerAnchor.localPosition;            
                        }

                        if (!BlockerManager.Instance.GetFreePositionFor(ref pos, sizeX, sizeZ, center, pos, building))
                        {
                        }
                    }

                    // After the free-position search, the point is snapped onto the ground.
                    ToolKit.DropToGround(ref pos);
                    // Current and max hitpoints, and current and max shields, are all set to the
                    // level-1 values.
                    int num = building.Hitpoints = (building.maxHitpoints = BuildingManager.Instance.GetBuildingHitPointsMax(this.buildingType, 1));
                    int num2 = building.shieldHitPoints = (building.maxShieldHitPoints = BuildingManager.Instance.GetBuildingShieldHitPointsMax(this.buildingType, 1));
                    if (DeltaDNA.Singleton<GameManager>.Instance.GetGoldAmount() >= 0)
                    {
                        // The building enters move mode and is placed at the final point. Its
                        // resulting transform is saved into Data before UpdateData and the
                        // back-end call, so the stored position matches the scene.
                        BuildingManager.Instance.MoveBuilding(building);
                        building.MoveTo(pos, false, true);
                        building.Data.Position = building.cachedTransform.position;
                        building.Data.Rotation = building.cachedTransform.rotation;
                        building.UpdateData();
                        BuildingManager.Instance.AddBuildingDataToBackEnd(building.Data);
                        GameObject godRays = UnityEngine.Object.Instantiate(Resources.Load("Particles/GodRays/GodRays_BuildingConstruction")) as GameObject;
                        godRays.transform.parent = building.transform;
                        godRays.transform.localPosition = Vector3.zero;
                        building.ConstructionHighlight = godRays;
                        if (Camera.main != null)
                        {
                            RtsCamera rtsCamera = Camera.main.GetComponent<RtsCamera>();
                            if (rtsCamera)
                            {
                                rtsCamera.JumpTo(pos, false);
                            }
                        }
                    }
                    else
                    {
                        BuildingManager.Instance.DestroyBuilding(building);
                    }
                }
                else
                {
                    // An object without a Building component is destroyed rather than left in the
                    // scene.
                    UnityEngine.Object.Destroy(newBuilding);
                }
            }
            else
            {
                Debug.Log("BuildBuildingButton.cs: OnClick() - something went terribly wrong");
            }

        }

        this.clicked = false;
        yield break;
    }
}
