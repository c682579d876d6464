/*
 * Places a special building from a build button. A click starts a coroutine, and the clicked flag
 * blocks further clicks until it ends. The coroutine first checks whether the player may build the
 * type and whether a carpenter is free. If the build is refused, it shows the refusal text as a
 * message. Otherwise it spawns a short click effect and requests the building from
 * BuildingManager. It then sets the building on free ground at the screen centre, gives it level-1
 * hitpoints, puts it into move mode with a construction highlight, and jumps the camera there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuildSpecialButton : MonoBehaviour {

    public   eBuildingType          buildingType;
    public   GameObject             ClickParticleResource;

    private bool                    clicked;

    public void Start()
    {
        if (gameObject != null)
        {
            // An optional TutorialElement on the same object receives this button's building type,
            // so the tutorial descriptor matches whatever building the button places.
            TutorialElement tutorialElement = gameObject.GetComponent<TutorialElement>();

            if (tutorialElement != null)
            {
                tutorialElement.descriptor.buildingType = buildingType;
            }
        }
    }

    void OnClick()
    {
        // clicked stays true for the whole coroutine, including frames spent waiting on the
        // carpenter dialog, so repeated clicks in that time start nothing.
        if (!clicked) StartCoroutine(ClickFunction());
    }

    IEnumerator ClickFunction()
    {
        clicked = true;

        // Nothing is placed while another building is being moved; clicked is cleared so the next
        // click is accepted.
        if (BuildingManager.Instance.IsBuildingBeingMoved())
        {
            clicked = false;
            yield break;
        }

        int         rumCost;
        int         goldCost;
        int         skullCost;
        int         pearlCost;
        int         specialCost;
        string      notAffordableString     = string.Empty;
        // CanBuild reports the reason for a refusal through notAffordableString; a non-empty
        // string later decides whether a message is shown instead of building.
        bool        affordable              = BuildingManager.Instance.CanBuild(buildingType, 0, ref notAffordableString, true);
        PriceData   priceData               = BuildingManager.Instance.GetPriceForLevel(buildingType, 1);
        priceData.TryGetPrice(InGameCurrency.RUM, out rumCost);
        priceData.TryGetPrice(InGameCurrency.GOLD, out goldCost);
        priceData.TryGetPrice(InGameCurrency.SKULLS, out skullCost);
        priceData.TryGetPrice(InGameCurrency.PEARLS, out pearlCost);
        specialCost = GameManager.Instance.SpecialCurrency;

        if (affordable)
        {
            // Affordability is narrowed to carpenter availability only when CanBuild already
            // passed.
            affordable  = BuildingManager.Instance.IsCarpenterAvailable(buildingType);

            if (!affordable)
            {
                GUIManager.Instance.PlayHudAnimation("Stronghold_Carpenters_Busy");
                GUIManager.Instance.ShowNotEnoughCarpentersDialog();

                // The coroutine yields one frame at a time until the player closes the dialog,
                // then checks the carpenters again in case one was freed meanwhile.
                while (GUIManager.Instance.NotEnoughCarpentersDialogOpen)
                {
                    yield return null;
                }

                affordable  = BuildingManager.Instance.IsCarpenterAvailable(buildingType);
            }
        }

        // A refusal message from CanBuild takes priority; a busy carpenter with no message falls
        // to the else branch and exits quietly.
        if (notAffordableString.Length > 0)
        {
            float       extraYOffset    = 0.0f;
            Vector2     touchPosition   = UICamera.lastEventPosition;
            float       screenHeight    = Screen.height;
            float       screenHalfY     = screenHeight * 0.5f;
            // Scales pixel distances to a 1536-pixel-high reference. With a height of 768, the
            // factor is 2, and a touch at y=100 gives -(384-100)*2 = -568.
            float       pixelDensity    = 1536.0f / screenHeight;

            if (touchPosition.y < screenHalfY)
            {
                extraYOffset = -(screenHalfY - touchPosition.y);
            }
            else if (touchPosition.y > screenHalfY)
            {
                extraYOffset = touchPosition.y - screenHalfY;
            }

            extraYOffset *= pixelDensity;

            GUIManager.Instance.ShowImportantMessage(notAffordableString, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
        }
        else
        {
            // Reached when CanBuild passed but no carpenter became free after the dialog.
            if (!affordable)
            {
                clicked = false;
                yield break;
            }

            if (ClickParticleResource)
            {
                Vector2     screenTouchPos  = GUIManager.Instance.CalcLastTouchPosition();
                GameObject  particle        = Instantiate(ClickParticleResource, Vector3.zero, Quaternion.identity) as GameObject;

                // The effect is parented to the UI root, so the touch position from
                // CalcLastTouchPosition is applied in UI-local coordinates; it is destroyed after
                // 2 seconds.
                particle.transform.parent           = GUIManager.Instance.uiRoot.transform;
                particle.transform.localScale       = Vector3.one;
                particle.transform.localPosition    = screenTouchPos;

                GameObject.Destroy(particle, 2.0f);
            }

            // start building
            if (Camera.main != null)
            {
                GUIManager.Instance.HideCurrentInGamePanel();
                // The ground point under the screen centre is the first placement guess;
                // RequestBuilding receives it by ref along with rotation and scale.
                Vector3     groundCenter    = ToolKit.TraceGroundCenterOfScreen();
                Building    newBuilding;
                Quaternion  rotation        = new Quaternion();
                Vector3     scale           = Vector3.one;
                GameObject  o               = BuildingManager.Instance.RequestBuilding( buildingType,
                                                                                        ref groundCenter,
                                                                                        ref rotation,
                                                                                        ref scale);

                if (o)
                {
                    newBuilding = o.GetComponent<Building>();
                    Collider objectCollider = o.GetComponent<Collider>();

                    if (newBuilding != null)
                    {
                        if (objectCollider != null && BlockerManager.Instance != null)
                        {
                            // The footprint is the collider's full size on x and z, for example
                            // extents of 3 and 2 give a 6 by 4 area for the free-position search.
                            float   width   = objectCollider.bounds.extents.x * 2.0f;
                            float   height  = objectCollider.bounds.extents.z * 2.0f;

                            // offset groundCenter by the offset between the transform position and the collider center
                            Vector3 offset  = objectCollider.bounds.center - o.transform.position;
                            if (newBuilding.centerAnchor)
                            {
                                // With a centre anchor, its local position is subtracted as well,
                                // so the search is made around the anchored centre.
                                offset -= newBuilding.centerAnchor.localPosition;
                            }
                            // get a valid position
                            if (!BlockerManager.Instance.GetFreePositionFor(ref groundCenter, width, height, offset, groundCenter, newBuilding))
                            {
                                // should not happen
                            }
                            // Snaps the found position down onto the ground surface.
                            ToolKit.DropToGround(ref groundCenter, 100.0f, 0.025f);
                        }

                        int     hitpoints   = BuildingManager.Instance.GetBuildingHitPointsMax(buildingType, 1);
                        // A new building starts at full health for level 1.
                        newBuilding.Hitpoints = newBuilding.maxHitpoints = hitpoints;

                        if (GameManager.Instance.GetGoldAmount() >= 0)
                        {
                            newBuilding.gameObject.transform.Rotate(new Vector3(0, 0, 0));
                            // The building enters move mode before MoveTo, so the player can
                            // reposition it right away.
                            BuildingManager.Instance.MoveBuilding(newBuilding);
                            newBuilding.MoveTo(groundCenter, false, true, true);

                            // The saved data is copied from the transform after MoveTo so the
                            // stored position and rotation match where the building was actually
                            // placed.
                            newBuilding.Data.Position = newBuilding.gameObject.transform.position;
                            newBuilding.Data.Rotation = newBuilding.gameObject.transform.rotation;
                            newBuilding.UpdateData(false);

                            // motion / godray
                            GameObject  prefab                      = Instantiate(Resources.Load("Particles/GodRays/GodRays_BuildingConstruction")) as GameObject;
                            // Parented with zero local offset so the god rays follow the building;
                            // the reference is kept as its ConstructionHighlight.
                            prefab.transform.parent                 = newBuilding.transform;
                            prefab.transform.localPosition          = Vector3.zero;
                            newBuilding.ConstructionHighlight  = prefab;

                            // move camera to spawn position
                            if (Camera.main != null)
                            {
                                RtsCamera   rtsCamera   = Camera.main.GetComponent<RtsCamera>();

                                if (rtsCamera != null) rtsCamera.JumpTo(groundCenter, false);
                            }
                        }
                        else
                        {
                            // A Building is removed through the manager rather than a plain
                            // Destroy.
                            BuildingManager.Instance.DestroyBuilding(newBuilding);
                        }
                    }
                    else
                    {
                        // An object without a Building component is destroyed directly.
                        Destroy(o);
                    }
                }
                else
                {
                    Debug.Log("BuildBuildingButton.cs: OnClick() - something went terribly wrong");
                }
            }
        }

        // Reached after a message, a placement or a failed request, so the button accepts clicks
        // again.
        clicked = false;
    }
}
