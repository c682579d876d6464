/*
 * Shows a building's remaining upgrade time as a slider, a time label and a price label while the
 * building is upgrading. Start finds the enclosing BuildingPanel and either starts the
 * once-per-second UpdateBar coroutine or hides the object. OnEnable restarts the coroutine on
 * later re-enables. Each pass recomputes the remaining time from the building's ready time and
 * stops once that time is reached.
 */
using UnityEngine;
using System.Collections;
using System;
using DeltaDNA;

public class BuildingInfoUpgradeBar : MonoBehaviour
{
    public UILabel mLabel;
	public UISlider mSlider;
    public UILabel priceLabel;

    private BuildingPanel InfoPanel;
    /// <summary>
    /// One-second delay created once and reused on every pass of UpdateBar.
    /// </summary>
    WaitForSeconds waitTime = new WaitForSeconds(1f);
    
	void Start()
	{
	    InfoPanel = NGUITools.FindInParents<BuildingPanel>(gameObject);
	    if (InfoPanel && InfoPanel.ParentBuilding && InfoPanel.ParentBuilding.Upgrading)
	    {
	        NGUITools.SetActive(gameObject, true);
            StartCoroutine(UpdateBar());
	    }
	    else
	    {
	        NGUITools.SetActive(gameObject, false);
	    }
	}

    /// <summary>
    /// Unity calls OnEnable before Start, so on first activation InfoPanel is still null and Start
    /// starts the coroutine instead. Later re-enables restart it here, since deactivating the
    /// object stopped it.
    /// </summary>
    void OnEnable()
    {
        if (!InfoPanel) return;
        StartCoroutine(UpdateBar());
    }

    IEnumerator UpdateBar()
    {
        if (!InfoPanel) yield break;
        
        // Runs until the component is disabled or the building's ready time is reached.
        while (enabled)
        {
            if (InfoPanel.ParentBuilding.ConstructionReady <= NetworkManager.Now)
            {
                break;
            }

            TimeSpan timeLeft = InfoPanel.ParentBuilding.ConstructionReady - NetworkManager.Now;

            float fTimeLeft = (float)timeLeft.TotalSeconds;
            
            fTimeLeft = Mathf.Max(fTimeLeft, 0);
            // Progress is the elapsed share of BuildingTime in seconds: with BuildingTime 600 and
            // 150 s left, 1 - 150/600 = 0.75.
            float fPercent = 1f - (fTimeLeft / InfoPanel.ParentBuilding.BuildingTime);
            if (fPercent > 1) fPercent = 1f;

            if (mSlider) mSlider.value = fPercent;
            if (mLabel) mLabel.text = ToolKit.GetTimeAsString(timeLeft);
            if (priceLabel)
            {
                // A price below one shows the free text and pulses the label; otherwise the number
                // is shown.
                int timeToSkulls = NetworkManager.Instance.TimeToSkulls(timeLeft.TotalMinutes, true);
                if (timeToSkulls < 1)
                {
                    priceLabel.text = Language.Get("LEADER_SELECT_FREE", "Text");

                    // The label gets a single TweenScale, added the first time the price drops
                    // under one and reused on later passes.
                    TweenScale ts = priceLabel.cachedGameObject.GetComponent<TweenScale>();
                    if (ts == null)
                    {
                        ts = priceLabel.cachedGameObject.AddComponent<TweenScale>();
                        ts.from = new Vector3(1f, 1f, 1f);
                        ts.to = new Vector3(1.25f, 1.25f, 1.25f);
                        ts.duration = 1f;
                        ts.style = UITweener.Style.PingPong;
                        ts.method = UITweener.Method.BounceOut;
                        ts.ResetToBeginning();
                        ts.enabled = true;
                        ts.PlayForward();
                    }
                    else if (!ts.enabled)
                    {
                        // A tween that has stopped is restarted here rather than adding a second
                        // one.
                        ts.enabled = true;
                        ts.PlayForward();
                    }
                }
                else
                {
                    priceLabel.text = timeToSkulls.ToString();
                }
            }


            yield return waitTime;
        }
		
	}
}
