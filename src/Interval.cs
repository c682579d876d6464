using UnityEngine;

/// <summary>
/// A value kept between min and max that eases toward max while accelerating and toward min
/// while slowing down. It starts at min.
/// </summary>
[System.Serializable]
public struct Interval
{
	public float min;
	public float max;

	private float m_Value;
	private bool m_Started;

	public float Value
	{
		get { return m_Started ? m_Value : min; }
	}

	/// <summary>
	/// Moves the value toward max (direction above 0) or min (otherwise) by the fraction
	/// deltaTime * acceleration of the way left, and returns it.
	/// </summary>
	public float Lerp(float deltaTime, float acceleration, int direction)
	{
		if (!m_Started)
		{
			m_Value = min;
			m_Started = true;
		}

		float target = direction > 0 ? max : min;
		m_Value = Mathf.Clamp(Mathf.Lerp(m_Value, target, Mathf.Clamp01(deltaTime * acceleration)), Mathf.Min(min, max), Mathf.Max(min, max));
		return m_Value;
	}
}
