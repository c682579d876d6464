/*
 * Marks a scene object as something the tutorial system can point at, and keeps its highlight in
 * step with the tutorial. Each instance adds itself to a shared static list in Awake, and
 * GetElement searches that list so one element can find the object named by another descriptor.
 * While enabled, it listens to TutorialsManager highlight events and touch releases, and Start
 * covers a highlight the manager already wants when the object starts. Highlights are drawn
 * through GUIManager and keyed by the GameObject instance ID. UpdateTutorialElements re-syncs 3D
 * highlights and remaining counts across all instances.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialElement : MonoBehaviour
{
	/// <summary>
	/// Identifies this element to TutorialsManager; highlight events and GetElement match against
	/// it, and its click and required counts are overwritten when a highlight is applied.
	/// </summary>
	public	TutorialElementDescriptor	descriptor;
	/// <summary>
	/// When false, the 2D highlight paths in Start and ElementHighlightAdded add nothing; the 3D
	/// highlight branch does not check it.
	/// </summary>
	public	bool						show2dHightLight = true;
	/// <summary>
	/// Set only by the 3D highlight branch and cleared on removal; UpdateTutorialElements uses it
	/// to drop the 3D highlight while the radial menu is open and restore it otherwise.
	/// </summary>
	private bool 						higlightAdded 	= false;
	/// <summary>
	/// Holds each instance from Awake until OnDestroy, disabled ones included, which is why the
	/// searches below skip destroyed and inactive entries.
	/// </summary>
	public static List<TutorialElement> allInstances    = new List<TutorialElement>();
    /// <summary>
    /// Optional object handed to UICamera.HasHightLightObj in place of this element's own
    /// GameObject.
    /// </summary>
    public GameObject                   onlyClickHighLightObj;
    
    
    public GameObject                 cachedGameObject;
	
    /// <summary>
    /// Guards against subscribing the handlers twice and against unsubscribing handlers that were
    /// never added.
    /// </summary>
    private bool                        registered      = false;
    
    /// <summary>
    /// Called from outside; for example, with requiredAmount 5 and two units of descriptor.unitType
    /// already in the squad plans, the count shown on the highlight becomes 3.
    /// </summary>
    public static void UpdateTutorialElements()
    {
        for (int i = 0, iMax = allInstances.Count; i < iMax; i++)
        {
            TutorialElement element = allInstances[i];
            
            if (!element)
            {
                continue;
            }
            
            if (!element.isActiveAndEnabled)
            {
                continue;
            }
            
            GUIManager guiManager = GUIManager.Instance;
            
            // Removing on the radial menu and re-adding otherwise makes the 3D highlight come back
            // once that menu closes.
            if (element.higlightAdded)
            {
                if (guiManager.CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU)
                {
                    guiManager.RemoveTutorialHighlight(element.cachedGameObject.GetInstanceID());
                }
                else
                {
                    guiManager.AddTutorial3DHighlight(element.cachedGameObject, element.descriptor.hlBehaviour, true);
                }
            }
            
            if (element.descriptor.requiredAmount > 0)
            {
                guiManager.SetTutorialHighlightClickAmount(element.cachedGameObject.GetInstanceID(), element.descriptor.requiredAmount - SquadBuilder.CertainUnitCountInPlans(element.descriptor.unitType));
            }
        }
    }
    
    /// <summary>
    /// Returns the first live, active and enabled element whose descriptor compares equal to desc,
    /// or null if there is none.
    /// </summary>
    public static TutorialElement GetElement(TutorialElementDescriptor desc)
	{
		for (int i = 0, iMax = allInstances.Count; i < iMax; i++) 
		{
			TutorialElement element = allInstances[i];
            
            if (!element)
            {
                continue;
            }
            
            if (!element.isActiveAndEnabled)
            {
                continue;
            }
            
            if (element.descriptor == desc)
			{
				return element;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Removes the highlight by instance ID even if none was added, drops this element from the
	/// shared list and unhooks the events when still registered.
	/// </summary>
	void OnDestroy()
	{
		if (GUIManager.Instance)
		{
			GUIManager.Instance.RemoveTutorialHighlight(gameObject.GetInstanceID());
		}
		allInstances.Remove(this);
		
		if (registered)
		{
			TutorialsManager.onElementHighlightAdded -= ElementHighlightAdded;
			TutorialsManager.onElementHighlightRemoved -= ElementHighlightRemoved;
			TouchManager.onRelease -= OnReleased;
            TutorialsManager.onElementHighlightBehaviourChange -= ElementHighlightBehaviorChanged;
            
			registered = false;
		}
	}
	
	/// <summary>
	/// The released target is not compared with this object, so while either element below is
	/// active any release reports a click for it.
	/// </summary>
	void OnReleased(GameObject target)
	{
		//do not take any action when not is active and enabled
		if (!isActiveAndEnabled) 
		{
			return;
		}
		
		// If we are in the mining tutorial, clicking the empty object needs to 
		// trigger the selection of that item. This does not happen with the code
		// built for selecting unit spawners. This should probably be handled better, but has to
		// work for launch...
		if(this.descriptor.element == eHLElement.MOVE_UNITS_HERE )
		{
			if(TutorialsManager.Instance != null)
			{
				TutorialsManager.Instance.TutorialElementClicked(descriptor);
			}
		}
		
		// Same for drawing a path around the base...
		else if(this.descriptor.element == eHLElement.REGROW_FOREST && TutorialsManager.Instance != null)
		{
			TutorialsManager.Instance.TutorialElementClicked(descriptor);
		}
	}

	/// <summary>
	/// With a positive clickAmount each click lowers it by one and updates the number shown on the
	/// highlight, so 2 becomes 1; at zero it stays zero. The click is reported to TutorialsManager
	/// either way.
	/// </summary>
	void OnClick()
	{
		//do not take any action when not is active and enabled
		if (!isActiveAndEnabled) 
		{
			return;
		}
		
		if (descriptor.clickAmount > 0)
		{
			descriptor.clickAmount--;
			GUIManager.Instance.SetTutorialHighlightClickAmount(gameObject.GetInstanceID(), descriptor.clickAmount);
		}
		
		if (TutorialsManager.Instance != null)
		{
			TutorialsManager.Instance.TutorialElementClicked(descriptor);
		}
	}
	
	/// <summary>
	/// Responds to a highlight broadcast; First is the descriptor to highlight and Second, when
	/// set, names another element whose GameObject is passed to the 2D highlight alongside this
	/// one.
	/// </summary>
	void ElementHighlightAdded(Tuple<TutorialElementDescriptor, TutorialElementDescriptor> element, bool blue)
	{
		//do not take any action when not is active and enabled
		if (!isActiveAndEnabled) 
		{
			return;
		}
		if (GUIManager.Instance == null)
		{
			return;
		}
		TutorialElementDescriptor parent = element.First;
		// Every instance receives every broadcast, so only the element whose descriptor matches
		// acts on it.
		if (parent != descriptor) 
		{
			return;
		}
		
		descriptor.DestroyOnDisable = parent.DestroyOnDisable;
		descriptor.clickAmount = parent.clickAmount;
		descriptor.requiredAmount = parent.requiredAmount;
		
		// A positive requiredAmount takes precedence: required 3 with click 1 gives 3, required 0
		// with click 2 gives 2.
		int amount = (descriptor.requiredAmount <= 0) ? descriptor.clickAmount : descriptor.requiredAmount;
		
		TutorialElement descTE = element.Second != null ? GetElement(element.Second) : null;
		
		
		// find out whether we are fully created (higlight can be only once)
		if (descTE)
		{
			if (show2dHightLight)
			{
				SetOnlyClickHighLight();
				GUIManager.Instance.AddTutorialHighlight(gameObject, descTE.gameObject, descriptor.DestroyOnDisable, descriptor.hlBehaviour, amount);
			}
		}
		else if (parent.element == eHLElement.BUILDING || parent.element == eHLElement.FIRST_FOREST || parent.element == eHLElement.SPAWN_ZONE)
		{
			// Buildings, forests and spawn zones get a world-space highlight instead of a 2D one,
			// with the blue flag passed through unchanged.
			higlightAdded = true;
			GUIManager.Instance.AddTutorial3DHighlight(gameObject, descriptor.hlBehaviour, blue);
            
            // For a mansion the camera jumps to it and ForcedUpdate is called right after the
            // jump.
            if (descriptor.buildingType == eBuildingType.MANSION || descriptor.buildingType == eBuildingType.MANSION_ALIEN)
            {
                if (RtsCamera.instance)
                {
                    RtsCamera.instance.JumpTo(gameObject.transform.position);
                    RtsCamera.instance.ForcedUpdate();
                }
            }
		}
		else
		{
			if (show2dHightLight)
			{
				SetOnlyClickHighLight();
				GUIManager.Instance.AddTutorialHighlight(gameObject, descriptor.DestroyOnDisable, descriptor.hlBehaviour, amount);
			}
		}
        
		// Hire-unit buttons also glow in a fixed colour through their ProductItem, found on this
		// object or a parent.
		if (parent.element == eHLElement.HIRE_UNIT_BUTTON) 
		{
			ProductItem item = GetComponentInParent<ProductItem>(); // should be on itself, just a precaution if hierarchy will change
			
			if (item)
			{
				item.GlowColor(new Color32(193, 208, 215, 255));
				item.Glow(true);
			}
		}
	}
	
	/// <summary>
	/// Undoes what ElementHighlightAdded set up for a matching descriptor: shows the building's
	/// icon again, clears DestroyOnDisable and the 3D flag, removes the GUI highlight and stops the
	/// glow.
	/// </summary>
	void ElementHighlightRemoved(Tuple<TutorialElementDescriptor, TutorialElementDescriptor> element)
	{
		//do not take any action when not is active and enabled
		if (!isActiveAndEnabled) 
		{
			return;
		}
		if (GUIManager.Instance == null)
		{
			return;
		}
		TutorialElementDescriptor parent = element.First;
		if (parent == descriptor) 
		{
            if (parent.buildingType != eBuildingType.NONE && Building.GetBuilding(parent.buildingType) != null)
            {
            	Building.GetBuilding(parent.buildingType).showIcon = true;
            }
            descriptor.DestroyOnDisable = false;
			higlightAdded = false;
			GUIManager.Instance.RemoveTutorialHighlight((gameObject.GetInstanceID()));
            
            ProductItem item = GetComponent<ProductItem>();
			
			if (item)
			{
				item.Glow(false);
			}
		}
	}
    
	/// <summary>
	/// Copies hlBehaviour from the broadcast descriptor when it compares equal to this one.
	/// </summary>
	void ElementHighlightBehaviorChanged(TutorialElementDescriptor hl)
	{
		//do not take any action when not is active and enabled
		if (!isActiveAndEnabled) 
		{
			return;
		}
		
		if (hl == descriptor)
        {
            descriptor.hlBehaviour = hl.hlBehaviour;
        }
	}
	
	void Awake()
	{
		// Register self as an highlightable element
		allInstances.Add(this);
        // Cached for the instance-ID lookups in UpdateTutorialElements.
        cachedGameObject = gameObject;

	}
    
	/// <summary>
	/// Only while some tutorial is running, stores in UICamera.HasHightLightObj the object to treat
	/// as highlighted, preferring onlyClickHighLightObj when assigned.
	/// </summary>
	void SetOnlyClickHighLight ()
	{
		if(TutorialsManager.Instance != null)
        {
            if(TutorialsManager.Instance.GetCurrentRunningTutorial() != TutorialsManager.Tutorial.NONE)
            {
                if (onlyClickHighLightObj != null)
                {
                    UICamera.HasHightLightObj = onlyClickHighLightObj;
                }
                else
                {
                    UICamera.HasHightLightObj = gameObject;
                }
            }
        }
	}
	
	/// <summary>
	/// Handles a highlight TutorialsManager already wants when this element starts, such as one
	/// requested before the object existed; click and required amounts come from the manager first.
	/// </summary>
	void Start()
	{
		if (gameObject != null)
		{
			// Gives the manager a reference back to this object before asking whether to highlight
			// it.
			descriptor.objectRef = gameObject;
			if (TutorialsManager.Instance != null)
			{
				Tuple<TutorialElementDescriptor, TutorialElementDescriptor> highlight = TutorialsManager.Instance.ShouldHighlight(ref descriptor);

				if (highlight != null)
				{
					descriptor.clickAmount = TutorialsManager.Instance.GetClickAmount(ref descriptor);
					descriptor.requiredAmount = TutorialsManager.Instance.GetRequiredAmount(ref descriptor);
					
					int amount = (descriptor.requiredAmount <= 0) ? descriptor.clickAmount : descriptor.requiredAmount;
					
					TutorialElement descTE = highlight.Second != null ? GetElement(highlight.Second) : null;
					GameObject desc = descTE != null ? descTE.gameObject : null;
					
					// No 2D highlight is added while FTUE_Narrative runs, nor when show2dHightLight is
					// off, as in the added-event path.
					if(TutorialsManager.Instance != null && TutorialsManager.Instance.GetCurrentRunningTutorial() != TutorialsManager.Tutorial.FTUE_Narrative)
					{
						if (show2dHightLight)
						{
							SetOnlyClickHighLight();
							GUIManager.Instance.AddTutorialHighlight(gameObject, desc, descriptor.DestroyOnDisable, descriptor.hlBehaviour, amount);
						}
					}
					
					if (descriptor.element == eHLElement.HIRE_UNIT_BUTTON) 
					{
						ProductItem item = GetComponentInParent<ProductItem>(); // should be on itself, just a precaution if hierarchy will change
						
						if (item)
						{
							item.GlowColor(new Color32(193, 208, 215, 255));
							item.Glow(true);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Subscriptions follow the enabled state, so a disabled element receives no highlight events,
	/// and re-enabling does not replay one it missed.
	/// </summary>
	void OnEnable()
	{
		if (!registered)
		{
			TouchManager.onRelease += OnReleased;
			TutorialsManager.onElementHighlightAdded += ElementHighlightAdded;
			TutorialsManager.onElementHighlightRemoved += ElementHighlightRemoved;
			TutorialsManager.onElementHighlightBehaviourChange += ElementHighlightBehaviorChanged;
            
			registered = true;
		}
		
	}
	
	
	void OnDisable()
	{
		if (registered)
		{
			TutorialsManager.onElementHighlightAdded -= ElementHighlightAdded;
			TutorialsManager.onElementHighlightRemoved -= ElementHighlightRemoved;
			TouchManager.onRelease -= OnReleased;
			TutorialsManager.onElementHighlightBehaviourChange -= ElementHighlightBehaviorChanged;
			
			registered = false;
		}
	}
}
