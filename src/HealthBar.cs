/*
 * Draws a health bar with a trailing spring bar. UpdateBar sets the main fill from value over
 * maximum, and each Update eases the spring fill toward it on unscaled time. The bar starts hidden
 * and shows on every update; with auto-hide on, it hides again after five seconds without one.
 * Hiding also disables the component, so Update stops until ShowBar runs.
 */
using UnityEngine;

public class HealthBar : MonoBehaviour 
{
	private Transform mTrans;
	private GameObject mGo;
	
	public UISprite healthBar;
	public UISprite healthBarSpring;
	public UISprite emptyBar;

	public float SpringConstant = 32f;
	public float SpringDamping = 4f;
	private float springVelocity = 0f;

	private bool bHidden = false;
	private float fMax = 100f;
	private float fDisplayTime = 5f; // NOTE: Time in seconds
	private bool bAutoHide = true;

	public Transform cachedTransform { get { if (mTrans == null) mTrans = base.transform; return mTrans; } }
	public GameObject cachedGameObject { get { if (mGo == null) mGo = base.gameObject; return mGo; } }

	public void SetAutoHide(bool b)
	{
		bAutoHide = b;
		if (!b)
		{
			ShowBar();
		}
	}

	void Awake()
	{
		if(healthBar != null)
		{
			healthBar.fillAmount = 1f;
		}

		if(healthBarSpring != null)
		{
			healthBarSpring.fillAmount = 1f;
		}
		
		if(healthBarSpring != null)
		{
			healthBarSpring.fillAmount = 1f;
		}

		springVelocity = 0f;
		HideBar();
	}

	// Update is called once per frame
	void Update () 
	{
		if (bHidden)
		{
			return;
		}

		if (bAutoHide)
		{
			// NOTE: We need to run on REAL/unscaled time, because of game-time
			fDisplayTime -= Time.unscaledDeltaTime;
			if (fDisplayTime <= 0)
			{
				fDisplayTime = 0;
				HideBar();
			}
		}

		UpdateBarSpring();
	}

	public void UpdateBar(float fValue)
	{
		ShowBar();
		fDisplayTime = 5f;

		if (fMax > 0)
		{
			// Normalises and clamps to 0..1: with fMax 200, a value of 50 gives 0.25 and 300 gives
			// 1. If fMax is zero or less the fill is left unchanged.
			float fVal = fValue / fMax;
			if (fVal > 1)
				fVal = 1;
			if (fVal < 0)
				fVal = 0;

			if(healthBar != null)
			{
				healthBar.fillAmount = fVal;
			}
		}
	}

	void UpdateBarSpring()
	{
		if(!healthBarSpring || !healthBar)
		{
			return;
		}

		// Determine the difference between the current progress value and the target value
		float offset = healthBarSpring.fillAmount - healthBar.fillAmount;
		
		// Acceleration = Force / mass, mass is 1
		float acceleration = offset * -SpringConstant - springVelocity * SpringDamping; // a = F / m
		
		// Apply the acceleration
		springVelocity += acceleration * Time.unscaledDeltaTime;
		
		// Example with SpringConstant 32, spring at 1, target 0.5, velocity 0 and a 0.02 s frame:
		// acceleration is -16, velocity -0.32 and step -0.0064, so the spring falls to 0.9936. A
		// step larger than the remaining gap snaps to the target instead of overshooting.
		float newOffset = springVelocity * Time.unscaledDeltaTime;
		// If we reached the target value, stop
		if (Mathf.Abs(newOffset) > Mathf.Abs(offset)) 
		{
			springVelocity = 0f;
			healthBarSpring.fillAmount = healthBar.fillAmount;
		}
		else healthBarSpring.fillAmount += newOffset;
		
		// Once the trailing bar is empty, an auto-hiding bar gets at most half a second left,
		// while a permanent bar hides at once.
		if (Mathf.Approximately(healthBarSpring.fillAmount, 0.0f ))
		{
			if (bAutoHide)
			{
				fDisplayTime = Mathf.Min(fDisplayTime, 0.5f);
			}
			else
			{
				HideBar();
			}
		}
	}

	public void ShowBar()
	{
		if (!bHidden)
		{
			return;
		}
		bHidden = false;
		Show(healthBar, true);
		Show(healthBarSpring, true);
		Show(emptyBar, true);
		enabled = true;
	}

	void Show(UISprite bar, bool status)
	{
		if (bar != null)
		{
			NGUITools.SetActive(bar.cachedGameObject, status);
			bar.alpha = status ? 1 : 0.01f;
		}
	}

	public void HideBar()
	{
		if (bHidden)
		{
			return;
		}

		bHidden = true;
		Show(healthBar, false);
		Show(healthBarSpring, false);
		Show(emptyBar, false);

		enabled = false;
	}

	public bool IsHidden()
	{
		return bHidden;
	}

	public void SetInitialValues(float Min, float Max, float Current)
	{
		fMax = Max;

		// Sets the fill, then hides again, because UpdateBar always shows the bar.
		UpdateBar(Current);

		HideBar();
	}

	public void SetColor(Color color)
	{
		if(healthBar != null)
		{
			healthBar.color = color;
		}
	}
}
