using UnityEngine;

/// <summary>
/// Queue entry of the production screen; its bar shows how far the unit at the head of the queue
/// has come.
/// </summary>
public class ProductQueueUnit : MonoBehaviour
{
	public UIProgressBar progressBar;

	public void SetProgressBar(float value)
	{
		if (progressBar)
		{
			progressBar.value = Mathf.Clamp01(value);
		}
	}
}
