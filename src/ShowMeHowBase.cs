/*
 * Holds the state that every show-me-how guide shares: a step counter, one highlight descriptor,
 * the earliest run time and an abort flag. PrepareRun resets the step and flag and sets the start
 * time 0.6 s after now. Subclasses then call Run again and again, advancing or aborting. Abort
 * clears highlights and sets _shouldAbort, and the subclasses shown also call it from their
 * default case to end a guide that has finished.
 */
using UnityEngine;

public abstract class ShowMeHowBase
{
	protected float _allowRunFromTime;
    protected float _startDelay;
	protected int _step;
    protected TutorialElementDescriptor _toHighlight;
    public bool _shouldAbort;

    public eBuildingType _buildingType;

	public abstract ShowMeHowManager.ShowMeHow GetShowMeHowType();

	public abstract bool ShouldAbort();

	public abstract void Run();

	public ShowMeHowBase ()
	{
		_step = 0;
		_toHighlight = new TutorialElementDescriptor();
	}

	/// <summary>
	/// Write-only; it adds _startDelay, so _startDelay must be set first, as PrepareRun does. For
	/// example, Time.time 10 gives 10.6.
	/// </summary>
	protected float StartTime { set { _allowRunFromTime = value + _startDelay; } }

	protected void ClearHighlights()
	{
		_toHighlight.Clear();
		if (TutorialsManager.Instance)
		{
			TutorialsManager.Instance.ClearHighlights();
		}
	}

	protected void AdvanceStep()
	{
		AdvanceStep(1);
	}

	protected void AdvanceStep(int steps)
	{
		_step += steps;
	}

	protected void BacktrackStep()
	{
		BacktrackStep(1);
	}

	protected void BacktrackStep(int steps)
	{
		_step -= steps;
		// Clamped at zero, so backtracking 3 from step 1 gives step 0.
		if (_step < 0)
		{
			_step = 0;
		}
	}

	public virtual void Abort()
	{
		ClearHighlights();
		_shouldAbort = true;
	}

    public virtual void PrepareRun()
    {
        _startDelay = 0.6f;

        StartTime = Time.time;
        _shouldAbort = false;
        _step = 0;
    }

	/// <summary>
	/// Abort only sets the flag, and obj is returned unchanged even when null, so callers still
	/// have to check the result before using it.
	/// </summary>
	public T AbortIfNull<T>(T obj) where T : UnityEngine.Object
	{
		if (obj == null)
			Abort();
		return obj;
	}
}
