using UnityEngine;

public class HintElement : MonoBehaviour
{
	public TutorialsManager.Hint AssosiatedHint;
	public TutorialsManager.HintStyle style;
	
	/// <summary>
	/// Set only through the write-only StorageWasFull property; while true, OnClick does not report
	/// clicks to TutorialsManager.
	/// </summary>
	bool storageWasFull;
	public bool StorageWasFull
	{ 
		set { storageWasFull = value; }
	}
	
    public float offset;
	
	void Awake()
	{
		// The handlers are static-event subscriptions, so OnDestroy removes them to stop the
		// events calling into a destroyed element.
		TutorialsManager.onHintHighlightAdded += HighlightAdded;
		TutorialsManager.onHintHighlightRemoved += HighlightRemoved;
	}
	
	void OnDestroy()
	{		
		TutorialsManager.onHintHighlightAdded -= HighlightAdded;
		TutorialsManager.onHintHighlightRemoved -= HighlightRemoved;
	}
	
	void OnClick()
	{
		if (TutorialsManager.Instance != null && !storageWasFull)
		{
			TutorialsManager.Instance.HintClicked(AssosiatedHint);	
		}
	}
	
	void HighlightAdded(TutorialsManager.Hint hint)
	{
		if (GUIManager.Instance == null)
		{
			return;
		}
		
		if (hint == AssosiatedHint)
		{
		}
	}

	void HighlightRemoved(TutorialsManager.Hint hint)
	{
		if (GUIManager.Instance == null)
		{
			return;
		}
		
		// Each element gets every highlight event, so only the one whose hint matches acts.
		if (hint == AssosiatedHint)
		{
			// The GUI hint is identified by this object's instance ID.
			GUIManager.Instance.RemoveTutorialHint(this.gameObject.GetInstanceID());
		}
	}

	void CheckShouldHighlight()
	{
		// The highlight is added with this element's style and offset only when TutorialsManager
		// reports that its hint should be highlighted.
		if (this.gameObject != null && TutorialsManager.Instance != null && TutorialsManager.Instance.ShouldHighlight(AssosiatedHint))
		{
			GUIManager.Instance.AddTutorialHint(this.gameObject, style, offset);		
		}
	}
	
	void Start () 
	{
	}
}
