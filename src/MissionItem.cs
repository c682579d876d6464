/*
 * Base for mission list rows; subclasses fill the widgets in Refresh. Awake initialises the
 * rudder, and Update pulses the glow sprite every frame. Glow and UpdateImageColor set the
 * highlight and colors. GetMissionImgName builds a character's mission sprite name, swapping in a
 * mapped counterpart when the faction is not HUMANS.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DeltaDNA;

public abstract class MissionItem : MonoBehaviour
{
	[Header("Info")]
	public UILabel _name;
	
	public UILabel _description;
	
	public UILabel _swapPriceLabel;
	
	public UISprite _missionImg;

	[Header("Reward")]
	public UIWidget _skullReward;
	
	public UILabel _skullRewardLabel;
	
	public UIWidget _xpReward;

	public UILabel _xpRewardLabel;
	
	[Header("Progress bar")]
	public UIProgressBar _progressBar;
	
	public UISprite m_barImage;
	
	public UISprite m_barBackgroundImage;
	
	public UILabel _progressLabel;

	[Header("Button")]
	public UISprite _claimButton;
	public UISprite _skipWithAdButton;
	public UISprite _skipWithSkullButton;
	
	[Header("Glow")]
	public UIWidget _glowObject;
	
	public UIWidget _glowSprite;
	
	[Header("Rudder")]
	public DisplayRudder _rudder;

	[Header("ShowMeHow")]
	public GameObject _showMe;

    /// <summary>
    /// Maps character names to the names used in the sprite for the non-human faction. Several keys
    /// share the same value.
    /// </summary>
    private Dictionary<string, string> missionImgMap = new Dictionary<string, string>() {
        {"WHITMORE", "ALIEN_QUEEN"},
        {"DIKEMBE", "ALIEN_GENERAL"},
        {"JAKE", "ALIEN_MARAUDER"},
        {"CHARLIE", "ALIEN_COLONEL"},
        {"DYLAN", "ALIEN_ACE"},
		{"OKUN", "ALIEN_MARAUDER"},
        {"LEVINSON", "ALIEN_COLONEL"},
    };

	//Abstract methods to override
	protected abstract void Refresh();
	
	protected virtual void Awake()
	{
		if(_rudder)
		{
			_rudder.Init(_rudder.gameObject);
		}
	}
	
	protected virtual void Update()
	{
		if(_glowSprite)
		{
			// The alpha swings between 0 and 1 with a period of about 3.14 seconds. Real time
			// keeps it pulsing even when Time.timeScale is 0.
			_glowSprite.alpha = Mathf.Sin(Time.realtimeSinceStartup * 2.0f) * 0.5f+ 0.5f;
		}
	}
	
	public void Glow(bool status)
	{
		if( _glowObject )
		{
			_glowObject.alpha = status ? 1.0f : 0.0f;
		}
	}

	public void UpdateImageColor(bool canClaim)
	{
		// Green when the mission can be claimed, blue otherwise. The buttons share the bar color,
		// while the background stays the same in both cases. m_barImage and m_barBackgroundImage
		// are not null-checked, so both must be assigned.
		Color barColor = canClaim ? new Color32(70, 140, 75, 255) : new Color32(73, 138, 193, 255);       
		m_barImage.color = barColor;
		
		if(_claimButton)
			_claimButton.color = barColor;
		
		if(_skipWithAdButton)
			_skipWithAdButton.color = barColor;
		
		if(_skipWithSkullButton)
			_skipWithSkullButton.color = barColor;
		
		Color barBackgroundColor = new Color32(4, 76, 99, 255);
		m_barBackgroundImage.color = barBackgroundColor;
	}
	
	/// <summary>
	/// A human faction always gets "Mission_" plus the name. A mapped name gives, for example,
	/// "Mission_ALIEN_QUEEN". An unmapped name logs a warning and keeps the human sprite name.
	/// </summary>
	protected string GetMissionImgName(string CharacterImgName)
	{
		string missionImgStr = string.Format("Mission_{0}", CharacterImgName);

		if(DeltaDNA.Singleton<GameManager>.Instance.Faction == Faction.HUMANS)
			return missionImgStr;

		if(!missionImgMap.ContainsKey(CharacterImgName))
		{
			Debug.LogWarning(string.Format("no this cahracterName = {0} for alien", CharacterImgName));
			return missionImgStr;
		}

		missionImgStr = missionImgStr.Replace(CharacterImgName, missionImgMap[CharacterImgName]);
		return missionImgStr;
	}
}
