using UnityEngine;

/// <summary>
/// A hint runs beside the tutorials. The TutorialsManager starts it once IsReadyToStart holds,
/// runs it every frame while it is running and removes it (saving it as done) once it reports
/// complete; OnComplete runs when that completion is first seen.
/// </summary>
public abstract class HintBase
{
	protected bool isRunning;
	protected bool isComplete;
	private bool completionHandled;

	public bool IsRunning
	{
		get { return isRunning; }
	}

	public bool IsComplete
	{
		get
		{
			if (isComplete && !completionHandled)
			{
				completionHandled = true;
				OnComplete();
			}
			return isComplete;
		}
	}

	public abstract TutorialsManager.Hint GetHintType();

	public virtual bool IsReadyToStart()
	{
		return false;
	}

	public virtual void Start()
	{
		isRunning = true;
	}

	public virtual void Run()
	{
	}

	/// <summary>
	/// Called for every hint when any hint element is clicked.
	/// </summary>
	public virtual void OnHintClicked(TutorialsManager.Hint hint)
	{
	}

	public virtual void OnComplete()
	{
	}

	/// <summary>
	/// True while an active HintElement for the hint is in the scene.
	/// </summary>
	protected static bool IsHintElementShown(TutorialsManager.Hint hint)
	{
		HintElement[] elements = Object.FindObjectsOfType<HintElement>();
		if (elements == null)
			return false;

		foreach (HintElement element in elements)
		{
			if (element != null && element.AssosiatedHint == hint && element.gameObject.activeInHierarchy)
				return true;
		}
		return false;
	}
}
