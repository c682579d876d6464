/*
 * Moves a rotating sprite and a fill sprite toward random targets. Every updateFreq seconds a new
 * target angle is picked between minAngle and maxAngle. Each frame the current angle is eased
 * toward it and applied about the z axis with a -180 offset. The fill amount is eased toward how
 * far the target lies below maxAngle.
 */
using UnityEngine;

public class UnitInfoSpeedAnimation : MonoBehaviour
{
	// public fields
	public float minAngle;
	public float maxAngle;
	public float updateFreq = 1f;
	public Transform targetTransform; // the transform of the Sprite
	public UISprite backgroundSprite;

	// private values
	int m_lowMaxHeight;
	int m_highMaxHeight;
	int m_currentMaxHeight;

	float m_curFlipAmount = 0f;
	float m_curAngle = 0f;
	float m_timer = 0f;
	float m_targetValue;

	void OnEnable()
	{
		// On enable the transform starts at maxAngle, the fill is empty and a first target is
		// picked.
		targetTransform.localEulerAngles = Vector3.forward * maxAngle;
		backgroundSprite.fillAmount = 0f;
		UpdateTargetValue();
	}

	void Update()
	{
		UpdateTimer();
		UpdateProgressBar();
	}

	void UpdateTimer()
	{
		m_timer += Time.deltaTime;
		if (m_timer >= updateFreq) {
			UpdateTargetValue();
		}
	}

	void UpdateTargetValue()
	{
		m_timer = 0f;
		m_targetValue = Random.Range(minAngle, maxAngle);
	}

	void UpdateProgressBar()
	{
		// The angle eases at the full rate when moving toward a smaller angle and at half that
		// rate when moving toward a larger one.
		m_curAngle = Mathf.Lerp(m_curAngle, m_targetValue, (m_targetValue < m_curAngle) ? Time.deltaTime/updateFreq : Time.deltaTime/updateFreq*0.5f);
		// The fill target is 1 minus the target's position in the range: with min 0, max 90 and a
		// target of 30, it is 1 - 30/90 ≈ 0.67.
		m_curFlipAmount = Mathf.Lerp(m_curFlipAmount, 1f - (m_targetValue - minAngle)/(maxAngle - minAngle), Time.deltaTime/updateFreq);
		// A current angle of 30 gives a z rotation of -150.
		targetTransform.localEulerAngles = Vector3.forward * (m_curAngle - 180f);
		backgroundSprite.fillAmount = m_curFlipAmount;
	}
}
