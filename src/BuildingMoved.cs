/*
 * While BuildingManager reports buildings being moved, this helper draws four arrows and a rigged
 * plane around the moved group. It tints them, and the moved buildings, by whether the whole group
 * can be placed, and highlights blocking buildings red. LateUpdate drives everything: it builds
 * the visuals lazily through ShowArrows and Init, and recomputes only when the first moved
 * building's position changes. When moving stops, it clears the highlights and hides the visuals
 * through HideArrows. The static onMove event reports (true, first moved building) after each
 * recompute and (false, null) when the visuals are hidden.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingMoved : MonoBehaviour {
	
	/// <summary>
	/// Subscribers such as BuildingShieldGenerator receive (true, selected) after each position
	/// change and (false, null) when the visuals are hidden.
	/// </summary>
	internal static System.Action<bool, Building> onMove;

	private Material arrowMaterial;
	/// <summary>
	/// Holds one arrow per side of the group bounds, filled in the order +x, +z, -x, -z.
	/// </summary>
	private GameObject[] arrows = new GameObject[4];
	private GameObject plane;
	private Transform planeTransform;
	/// <summary>
	/// Buildings currently highlighted red. The list is kept between frames so that only the ones
	/// that stop blocking get switched off.
	/// </summary>
	private List<Building> blockers = new List<Building>();
	private bool lastCanPlace = false;
	/// <summary>
	/// Compared with the first moved building's position to skip recomputing when it has not moved.
	/// </summary>
	private Vector3 lastPos;

	/// <summary>
	/// Loaded once and shared by every instance.
	/// </summary>
	private static Object arrowResource;

	public Color ValidLocationColor = new Color(0.3882353f, 0.7137255f, 0.9372549f);
	public Color InvalidLocationColor = new Color(0.7098039f, 0.2705882f, 0.2901961f);

	private bool arrowsVisible = false;
	
	/// <summary>
	/// Builds the visuals on first show. All four arrows share one copy of the first arrow
	/// renderer's material, so ChangeArrowColor tints them together without touching the loaded
	/// asset's material.
	/// </summary>
	private void Init() {
		Transform meTransform = transform;

		if (arrowResource == null) {
			arrowResource = ResourceManager.Load("Misc/Move_Arrow");
		}

		if (arrowResource) {

			for (int i = 0; i < 4; i++) {
				arrows[i] = Instantiate(arrowResource) as GameObject;
				if (arrows[i]) {
					Transform arrTransform = arrows[i].transform;
					arrTransform.parent = meTransform;
					arrTransform.localScale = Vector3.one;
					Renderer re = arrows[i].GetComponentInChildren<Renderer>();
					if (re) {
						if (arrowMaterial == null) {
							arrowMaterial = Object.Instantiate(re.sharedMaterial) as Material;
						}
						re.sharedMaterial = arrowMaterial;
					}
					arrows[i].SetActive(false);

				}
			}
		}

		GameObject planeTemplate = ResourceManager.Load("Misc/Plane_Rigged") as GameObject;
		if (planeTemplate) {
			plane = Object.Instantiate(planeTemplate) as GameObject;
			planeTransform = plane.transform;
			planeTransform.parent = meTransform;
			
			SkinnedMeshRenderer re = plane.GetComponentInChildren<SkinnedMeshRenderer>();
			
			Shader shader = Shader.Find("RaidsOfGlory/BuildingMoveHighlight");
			// The plane gets a new material from this shader when the shader is found; otherwise
			// it keeps the prefab's material.
			if (shader) {
				Material planeMat = new Material(shader);
				re.sharedMaterial = planeMat;
			}
			re.rootBone.rotation = Quaternion.identity;
			planeTransform.localScale = Vector3.one;
			plane.SetActive(false);
		}
	}


	private void HideArrows() {
		if (!arrowsVisible) {
			return;
		}

		// If Init produced no arrows there is nothing to hide; this also skips hiding the plane
		// and the onMove(false, null) call.
		if (arrows[0] == null) {
			return;
		}
		
		for (int i = 0; i < 4; i++) {
			arrows[i].SetActive(false);

		}
		if(plane) {
			plane.SetActive(false);
		}
		arrowsVisible = false;
		if (onMove != null) {
			onMove(false, null);
		}

	}

	private void ShowArrows() {
		if (arrowsVisible) {
			return;
		}
		// A null first arrow means Init has not run or produced nothing, so Init is retried on
		// each show.
		if (arrows[0] == null) {
			Init();
		}
		for (int i = 0; i < 4; i++) {
			if (arrows[i]) {
				arrows[i].SetActive(true);
			}
		}
		if (plane) {
			plane.SetActive(true);
		}
		// The visuals start in the valid colour and lastCanPlace is synced to match. The first
		// recompute therefore changes colour only if placement is invalid.
		ChangeArrowColor(true);
		lastCanPlace = true;
		arrowsVisible = true;
	}


	private void LateUpdate() {

		if (BuildingManager.Instance == null) {
			return;
		}

		// When nothing is moving, every remaining red highlight is turned off and the list is
		// emptied.
		if (!BuildingManager.Instance.IsBuildingBeingMoved()) {
			HideArrows();
			
			for (int i = blockers.Count - 1; i >= 0; i--) {
				Building blocker = blockers[i];
				if (blocker == null) {
					continue;
				}
				blocker.Highlight(Building.HighlightStatus.OFF);
			}
			blockers.Clear();

			return;
		}

		List<Building> movedBuildings = BuildingManager.Instance.MovedBuildings;	
		// Only the first moved building drives the arrows, the position check and the onMove
		// report. The other moved buildings only widen the bounds and add placement checks and
		// blockers.
		Building selected = movedBuildings[0];
		if (!selected) {
			HideArrows();

			return;
		}

		ShowArrows();
				
		// When the position repeats, nothing below runs, onMove included, so listeners hear only
		// of actual movement.
		if(lastPos.Compare(selected.cachedTransform.position)) {
			return;
		}
		lastPos = selected.cachedTransform.position;

		Bounds bounds = selected.cachedCollider.bounds;

		// The group can be placed only if every moved building can. After one fails, CanPlace is
		// no longer called for the rest, but their blockers are still collected.
		bool canPlace = selected.CanPlace();
		List<Building> foundBlockers = new List<Building>();
		foundBlockers.AddRange(selected.GetBlockers());

		for (int i = 1, count = movedBuildings.Count; i < count; i++) {
			Building b = movedBuildings[i];
			if (!b) {
				continue;
			}
			bounds.Encapsulate(b.cachedCollider.bounds);
			if (canPlace) {
				canPlace = b.CanPlace();
			}		
			foundBlockers.AddRange(b.GetBlockers());

		}

		// Blockers from the previous frame that no longer block are switched off before the list
		// is replaced. Blockers that still block are set red again below.
		for (int i = blockers.Count - 1; i >= 0; i--) {
			Building blocker = blockers[i];
			if (blocker == null) {
				continue;
			}
			if (!(foundBlockers.Contains(blocker))) {
				blocker.Highlight(Building.HighlightStatus.OFF);
			}			
		}

		blockers = foundBlockers;

		for (int i =0, count = blockers.Count; i < count; i++) {
			Building blocker = blockers[i];
			blocker.Highlight(Building.HighlightStatus.RED);
		}

		// Arrow offsets at the edges of the combined bounds. Example: bounds 6 wide and 4 deep put
		// the arrows at (3,0,0), (0,0,2), (-3,0,0) and (0,0,-2) from the centre.
		Vector3[] localArrowPositions = new Vector3[] {
			new Vector3(bounds.extents.x, 0, 0),
			new Vector3(0, 0, bounds.extents.z),
			new Vector3(-bounds.extents.x, 0, 0),
			new Vector3(0, 0, -bounds.extents.z),
		};
		
		Vector3 posOffset = bounds.center;
        ToolKit.DropToGround(ref posOffset);

		for (int i = 0; i < 4; i++) {
			Transform arrowTransform = arrows[i].transform;
			arrowTransform.position = localArrowPositions[i] + posOffset;
			// Each arrow faces outward along its offset and is then turned a further -90 degrees
			// about y.
			arrowTransform.localRotation = Quaternion.LookRotation(localArrowPositions[i]);	
			arrowTransform.Rotate(0, -90, 0);

		}

		if (planeTransform) {
			planeTransform.position = posOffset;
			// Scaling the plane to the full bounds size makes it span the whole moved group.
			planeTransform.localScale = bounds.size;
		}

		// Colours are reapplied only when placement validity changes.
		if (lastCanPlace != canPlace) {
			lastCanPlace = canPlace;
			ChangeArrowColor(canPlace);
		}

		if (onMove != null) {
			onMove(true, selected);
		}
	}



	/// <summary>
	/// Tints the shared arrow material and sets every moved building's highlight to green or red.
	/// It is called on show and on each change of validity.
	/// </summary>
	private void ChangeArrowColor(bool canPlace) {

		if(arrowMaterial) {
			arrowMaterial.SetColor("_Color", canPlace ? ValidLocationColor  : InvalidLocationColor);
		}

		List<Building> movedBuildings = BuildingManager.Instance.MovedBuildings;	

		for (int i = 0; i < movedBuildings.Count; i++) {
			Building b = movedBuildings[i];
			if (!b) {
				continue;
			}
			b.Highlight(canPlace ? Building.HighlightStatus.GREEN : Building.HighlightStatus.RED);
		}
	}

}
