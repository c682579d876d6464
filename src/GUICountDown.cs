using UnityEngine;

/// <summary>
/// Countdown shown above a trap until it fires; the object removes itself when the time is up.
/// </summary>
public class GUICountDown : MonoBehaviour
{
	public float TimeLeft { get; private set; }
	public Vector3 WorldPosition { get; private set; }

	private float updateInterval;
	private float sinceUpdate;

	public void StartCountdown(float time, Vector3 worldPosition, float interval)
	{
		TimeLeft = time;
		WorldPosition = worldPosition;
		updateInterval = interval;
		sinceUpdate = 0f;
		transform.position = worldPosition;
	}

	void Update()
	{
		sinceUpdate += Time.deltaTime;
		if (sinceUpdate < updateInterval)
			return;

		TimeLeft -= sinceUpdate;
		sinceUpdate = 0f;
		if (TimeLeft <= 0f)
		{
			TimeLeft = 0f;
			Destroy(gameObject);
		}
	}
}
