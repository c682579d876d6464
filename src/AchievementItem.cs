/*
 * Shows one achievement as a row in the missions list, using the widgets it inherits from
 * MissionItem. Init fills in the name, description, reward icons, swap price, collect button and
 * progress from a BaseAchievement. The achievement is kept in a field, so Update can redraw the
 * progress label and bar every frame. The button handlers play a claim effect, open a guided
 * tutorial for the achievement, and then ask RecommendationUI to refresh its quest.
 */
using UnityEngine;

public class AchievementItem : MissionItem
{
	public UIWidget _collectButton;

	/// <summary>
	/// Set by Init. While it is null, UpdateProgress and both click handlers do nothing.
	/// </summary>
	private BaseAchievement currentAchievement;

	public UIWidget _achievementContainer;

	public UIWidget _emptyContainer;

	private void Start()
	{
	}

	/// <summary>
	/// Called at the end of ClaimAchievementClicked so the recommendation panel can redraw its
	/// quest after a claim.
	/// </summary>
	protected override void Refresh()
	{
		RecommendationUI.Instance.RefreshQuest();
	}

	/// <summary>
	/// Declared with new, so it hides the base Init and runs only when called through an
	/// AchievementItem reference. A null achievement clears the glow and returns before any widget
	/// is touched.
	/// </summary>
	public new void Init(BaseAchievement achievement)
	{
		Glow(false);
		currentAchievement = achievement;
		if (currentAchievement == null)
		{
			return;
		}
		if (_name)
		{
			_name.text = Language.Get(currentAchievement.Name, "Missions");
		}
		if (_description)
		{
			// This one achievement uses its _DESC2 text and gets no {X} substitution.
			if (currentAchievement.Name == "MISSION_NAME_SOCIAL_BREAKTHROUGH")
			{
				_description.text = Language.Get(currentAchievement.Name + "_DESC2", "Missions");
			}
			else
			{
				// The {X} placeholder gets the target value, so "..._DESC" text with {X} and a
				// target of 50 shows 50 in its place.
				_description.text = Language.Get(currentAchievement.Name + "_DESC", "Missions").Replace("{X}", currentAchievement.GetTargetValue().ToString());
			}
		}
		if (_skullReward)
		{
			// The icon is visible only when the amount is positive. Zero or negative hides it.
			_skullReward.alpha = ((!((float)currentAchievement.GetSkullAmount() > 0f)) ? 0f : 1f);
		}
		if (_skullRewardLabel)
		{
			_skullRewardLabel.text = NumberFormat.ToThousandFormat(currentAchievement.GetSkullAmount());
		}
		if (_xpReward)
		{
			_xpReward.alpha = ((!((float)currentAchievement.GetXpAmount() > 0f)) ? 0f : 1f);
		}
		if (_xpRewardLabel)
		{
			_xpRewardLabel.text = "+" + NumberFormat.ToThousandFormat(currentAchievement.GetXpAmount());
		}
		bool completed = currentAchievement.Completed;
		NGUITools.SetActive(_showMe, !completed);
		// If both rewards are positive, they sit side by side at x -150 and x 60. If only one is
		// positive, that one moves to x -12. These lines use _skullReward and _xpReward without
		// the null checks used above.
		if (currentAchievement.GetSkullAmount() > 0 && currentAchievement.GetXpAmount() > 0)
		{
			_skullReward.transform.localPosition = new Vector3(-150f, -86f, 0f);
			_xpReward.transform.localPosition = new Vector3(60f, -86f, 0f);
		}
		else
		{
			if (currentAchievement.GetSkullAmount() > 0)
			{
				_skullReward.transform.localPosition = new Vector3(-12f, -86f, 0f);
			}
			if (currentAchievement.GetXpAmount() > 0)
			{
				_xpReward.transform.localPosition = new Vector3(-12f, -86f, 0f);
			}
		}
		if (_swapPriceLabel)
		{
			_swapPriceLabel.text = MissionManager.Instance.SWAP_SKULL_COST.ToString();
		}
		if (_collectButton)
		{
			// The button shows only for a completed achievement that is not yet fully completed,
			// which is a reward still waiting to be claimed. The glow follows the same state.
			bool b = currentAchievement.Completed && !currentAchievement.FullyCompleted;
			NGUITools.SetActive(_collectButton.cachedGameObject, b);
			Glow(b);
		}
		UpdateProgress();
		UpdateImageColor(completed);
		bool flag = currentAchievement != null;
		if (_emptyContainer)
		{
			_emptyContainer.alpha = ((!flag) ? 1f : 0f);
		}
		if (_achievementContainer)
		{
			_achievementContainer.alpha = ((!flag) ? 0f : 1f);
		}
	}

	/// <summary>
	/// Progress is polled every frame, so the label and bar follow live values without calling Init
	/// again.
	/// </summary>
	protected override void Update()
	{
		base.Update();
		UpdateProgress();
	}

	private void UpdateProgress()
	{
		if (currentAchievement == null)
		{
			return;
		}
		int currentValue = currentAchievement.GetCurrentValue();
		int targetValue = currentAchievement.GetTargetValue();
		// Returning here on a non-positive target avoids dividing by zero below.
		if (targetValue <= 0)
		{
			return;
		}
		if (_progressLabel)
		{
			if (currentValue < targetValue)
			{
				_progressLabel.text = NumberFormat.ToThousandFormat(currentValue) + " / " + NumberFormat.ToThousandFormat(targetValue);
			}
			else
			{
				_progressLabel.text = Language.Get("MISSION_PROGRESS_BAR_COMPLETED", "DailyMissions");
			}
		}
		if (_progressBar)
		{
			// Example: current 1200 and target 5000 give 0.24. A current value of 6000 would give
			// 1.2, which the clamp caps at 1.
			_progressBar.value = Mathf.Clamp01((float)currentValue / (float)targetValue);
		}
	}

	public void ClaimAchievementClicked()
	{
		if (currentAchievement != null)
		{
			// A copy of the clip is instantiated from Resources, and it plays only if loading gave
			// an AudioClip.
			AudioClip audioClip = Object.Instantiate(Resources.Load("SFX/level_up_chest")) as AudioClip;
			if (audioClip)
			{
				NGUITools.PlaySound(audioClip);
			}
			if (_collectButton)
			{
				// The particle is parented to the button to take its position and scale, then
				// detached. It keeps that world placement and is not tied to the row afterwards.
				GameObject gameObject = Object.Instantiate(Resources.Load("Particles/DailyMissions/CollectDailyMission")) as GameObject;
				gameObject.transform.parent = _collectButton.cachedTransform;
				gameObject.transform.localPosition = Vector3.zero;
				gameObject.transform.localScale = Vector3.one;
				gameObject.transform.parent = null;
			}
			Refresh();
		}
	}

	public void ShowMeHowClicked()
	{
		// Does nothing unless an achievement is set and both managers exist.
		if (currentAchievement != null && !(GUIManager.Instance == null) && !(ShowMeHowManager.Instance == null))
		{
			GUIManager.Instance.HideCurrentInGamePanel();
			if (BuildingManager.Instance)
			{
				// Clears any building selection so it does not interfere with the guide.
				BuildingManager.Instance.activeBuilding = null;
			}
			ShowMeHowManager.ShowMeHow showMeHowTypeOfMission = ShowMeHowManager.Instance.GetShowMeHowTypeOfMission(currentAchievement);
			PirateEventCreator.ShowMeHow(showMeHowTypeOfMission);
			ShowMeHowManager.Instance.Play(showMeHowTypeOfMission);
			// For construction guides, the building type is taken from a PlaceDefenceMission after
			// Play has been called.
			if (showMeHowTypeOfMission == ShowMeHowManager.ShowMeHow.ConstructBuilding)
			{
				PlaceDefenceMission placeDefenceMission = currentAchievement as PlaceDefenceMission;
				if (placeDefenceMission != null)
				{
					ShowMeHowManager.Instance._buildingType = placeDefenceMission.building;
				}
			}
		}
	}
}
