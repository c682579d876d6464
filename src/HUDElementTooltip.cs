/*
 * Shows one tooltip shared by all HUD elements when a HUD element is pressed, and hides it when
 * the same element is pressed again. On first use the tooltip is created from a Resources prefab.
 * It is then reparented under the pressed object and filled with text. The text comes from the
 * first source found: the HUD element's type, a leader skill talent, a placeable item's powerup
 * type, or else empty text.
 */
using UnityEngine;

public class HUDElementTooltip : MonoBehaviour 
{
	private Transform mTrans;
	private GameObject mObj;
	public static SimpleTooltip tooltipInstance;
	/// <summary>
	/// Static, so every instance shares one tooltip; its parent shows which element it belongs to.
	/// </summary>
	private static GameObject tooltipGameObject;
	private bool onHeld;
	public HUDElement element;
	public Vector2 offset;
	public bool useEventHandler = true;

	public Transform cachedTransform
	{
		get
		{
			if (mTrans == null) mTrans = transform;
			return mTrans;
		}
	}

	public GameObject cachedGameObject
	{
		get
		{
			if (mObj == null) mObj = gameObject;
			return mObj;
		}
	}
	
	public void HandleEvent (GameObject go, bool press) {
		if (!useEventHandler) {
			return;
		}

		if (press) {
			// Pressing the element that already holds the visible tooltip hides it; any other
			// press moves the tooltip here. Releases are ignored.
			if (tooltipGameObject != null && tooltipGameObject.activeSelf && tooltipGameObject.transform.parent != null && tooltipGameObject.transform.parent == cachedTransform) {
				HideTooltip ();
			}else{
				ShowTooltip();
			}
		}
	}
	
	private void Awake()
	{
		if(element == null) {
			element = GetComponent<HUDElement>();
		}
	}
	
	private void OnEnable()
	{
		// Paired with the removal in OnDisable so repeated enables do not add duplicate handlers.
		UIEventListener.Get(cachedGameObject).onPress += HandleEvent;
	}
	
	private void OnDisable()
	{
		UIEventListener.Get(cachedGameObject).onPress -= HandleEvent;
	}

	public void ShowTooltip()
	{
		// No tooltip is shown while a building is being moved.
		if(BuildingManager.Instance.IsBuildingBeingMoved())
			return;

		if(tooltipInstance == null)
		{
			tooltipGameObject = Instantiate(Resources.Load("GUI/Panels/TooltipBig")) as GameObject;
			tooltipInstance = tooltipGameObject.GetComponent<SimpleTooltip>();
		}
		
		// Reparenting and resetting scale and position place the tooltip at this element before
		// the offset is applied.
		tooltipInstance.cachedTransform.parent = cachedTransform;
		tooltipInstance.cachedTransform.localScale = Vector3.one;
		tooltipInstance.cachedTransform.localPosition = Vector3.zero;
			
		tooltipInstance.SetOffset (offset);

		// A local variable that hides the element field; this.element refers to the HUDElement
		// component.
		eHUDElement element = this.element == null ? eHUDElement.NONE : this.element.ElementType;
		if(element != eHUDElement.NONE)
		{
			tooltipInstance.SetTextForElement(element);
		}
		else
		{
			LeaderSkillUseButton lsub = GetComponent<LeaderSkillUseButton>();
			if(lsub != null)
			{
				tooltipInstance.SetTextForTalent(lsub.m_ActiveTalent);
			}
			else
			{
				PlaceableItem pItem = GetComponent<PlaceableItem>();
				if(pItem != null)
				{
					tooltipInstance.SetTextForConsumable(pItem.powerupType);
				}
				else
				{
					tooltipInstance.SetText(string.Empty, string.Empty);
				}
			}
		}

		NGUITools.SetActive(tooltipInstance.cachedGameObject, true);

		Debug.Log("Show tooltip");
	}
	
	public void HideTooltip()
	{
		if(tooltipInstance != null)
			tooltipInstance.Deactivate();
	}
}
