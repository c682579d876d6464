using UnityEngine;

public class UnitInfoAnimationBar : MonoBehaviour
{
	// public fields
	public int minHeight;
	/// <summary>
	/// Part of the bar height given to the upper bar. For example, with a height of 100 and a ratio
	/// of 0.15, the lower bar is 85 and the upper bar is 15.
	/// </summary>
	public float highRatio = 0.15f; // ratio of the highest part of bar
	public int maxHeight = 185;
	public float updateFreq = 1f;
	public UISprite backgroundSprite; // background sprite to tweak the height of the bar
	public UIProgressBar lowBar;
	public UIProgressBar highBar;

	// private values
	int m_lowMaxHeight;
	int m_highMaxHeight;
	int m_currentMaxHeight;

	float m_currentBar = 0f;
	float m_timer = 0f;
	float m_targetValue;

	void OnEnable()
	{
		// pick a random height with the defined max
		m_currentMaxHeight = Random.Range(minHeight, maxHeight+1);
		backgroundSprite.height = m_currentMaxHeight;

		m_lowMaxHeight = (int)((float)m_currentMaxHeight * (1f - highRatio));
		lowBar.GetComponent<UISprite>().height = m_lowMaxHeight;
		m_highMaxHeight = m_currentMaxHeight - m_lowMaxHeight;
		highBar.GetComponent<UISprite>().height = m_highMaxHeight;
		// The upper bar sits one pixel lower than the top of the lower bar, so the two overlap by
		// one pixel.
		highBar.transform.localPosition = Vector3.up * (m_lowMaxHeight - 1);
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
		// The target runs from 0 to 2. The range 0 to 1 fills the lower bar, and any amount above
		// 1 fills the upper bar through value - 1.
		m_targetValue = Random.Range(0f, 2f);
	}

	void UpdateProgressBar()
	{
		// Each frame moves the bar a deltaTime/updateFreq fraction of the remaining distance, so
		// it eases toward the target and rarely reaches it before the next target is picked.
		m_currentBar = Mathf.Lerp(m_currentBar, m_targetValue, Time.deltaTime/updateFreq);
		lowBar.value = m_currentBar;
		highBar.value = m_currentBar - 1f;
	}
}
