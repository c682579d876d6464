/*
 * Base for a progress bar that floats above a building on screen. It holds the bar's panel, its
 * ConstructionBar script and the total time, and repositions the panel over the building each time
 * progress is pushed to it.
 */
using System;
using UnityEngine;

public class BaseBar
{
	protected TimeSpan timeTotal;

	protected UIPanel bar;

	protected ConstructionBar barScript;

	protected Building building;

	public BaseBar(Building building)
	{
		this.building = building;
	}

	public virtual void Destroy()
	{
		if (bar != null && bar.gameObject != null)
		{
			UnityEngine.Object.Destroy(bar.gameObject);
		}
	}

	/// <summary>
	/// Places the bar 40 units above the building's screen position, then passes the percent and
	/// text to the bar script. bar and barScript must be assigned before this is called.
	/// </summary>
	public void UpdateBar(float percent, ref string text)
	{
		Vector3 positionOnScreen = ToolKit.GetPositionOnScreen(building.cachedTransform.position);
		bar.cachedTransform.localPosition = new Vector3(positionOnScreen.x, positionOnScreen.y + 40f, 0f);
		// Flags the transform as moved after the position change.
		bar.cachedTransform.hasChanged = true;
		barScript.UpdateBar(percent, ref text);
	}

	public void UpdateBar(float percent)
	{
		Vector3 positionOnScreen = ToolKit.GetPositionOnScreen(building.cachedTransform.position);
		bar.cachedTransform.localPosition = new Vector3(positionOnScreen.x, positionOnScreen.y + 40f, 0f);
		bar.cachedTransform.hasChanged = true;
		barScript.UpdateBar(percent);
	}

	internal void SetVisible(bool visible)
	{
		// Does nothing if there is no bar, and calls SetActive only when the state actually
		// changes.
		if (bar != null && bar.cachedGameObject.activeSelf != visible)
		{
			NGUITools.SetActive(bar.cachedGameObject, visible);
		}
	}

	protected void SetTotalTime(TimeSpan time)
	{
		timeTotal = time;
	}
}
