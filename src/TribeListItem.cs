/*
 * One row in a gang list. Setting TribeId stores the id and shows the notification icon when the
 * player has an invitation from that gang. Init marks ranks 1 to 3 with a star and header
 * background, and More opens the gang's profile.
 */
using UnityEngine;
using SimpleJSON;

public class TribeListItem : BaseTribePanel {
	private string tribeId; 
	/// <summary>
	/// Write-only: the id is read back only by the notification check and the profile button.
	/// </summary>
	public string TribeId
    { set
        {
            tribeId = value; UpdateNotification(); 
        }
    }
	
	public BaseTribePanel parentPanel;
	public GameObject MoreButton;
	public UISprite ranking1;
    public UISprite ranking2;
    public UISprite ranking3;
	public GameObject MeObject;
	
    public UILabel ClanNameLabel;
    public UILabel ClanNotorietyLabel;
    public UILabel ClanRankLabel;
	public UILabel ClanMemberLabel;
	
	public GangLogo Logo;
	
	public UISprite top3Icon;
	public UISprite type;
	public UISprite BG;
	public UISprite buttonBG;

	public GameObject notificationIcon;

    private void Awake()
    {
        UIEventListener.Get(MoreButton).onClick += OnMoreClicked;
    }
		
	private void OnDestroy()
	{
		if (MoreButton) 
		{
			UIEventListener.Get(MoreButton).onClick -= OnMoreClicked;
		}
	}
    /// <summary>
    /// Other ranks hide the star and leave the background sprites unchanged.
    /// </summary>
    public void Init(int rank)
    {
		if (top3Icon != null)
		{
			switch (rank)
			{
			case 1:
				top3Icon.spriteName = "TL_Star";
				top3Icon.enabled = true;
				BG.spriteName = "TL_123_Header_BG_9Slice";
				buttonBG.spriteName = "TL_123_Header_BG_9Slice";
				break;
			case 2:
				top3Icon.spriteName = "TL_Star";
				top3Icon.enabled = true;
				BG.spriteName = "TL_123_Header_BG_9Slice";
				buttonBG.spriteName = "TL_123_Header_BG_9Slice";
				break;
			case 3:
				top3Icon.spriteName = "TL_Star";
				top3Icon.enabled = true;
				BG.spriteName = "TL_123_Header_BG_9Slice";
				buttonBG.spriteName = "TL_123_Header_BG_9Slice";
				break;
			default:
				top3Icon.enabled = false;
				break;
			}	
		}
    }
	private void UpdateNotification()
	{
		if (notificationIcon)
		{
			// Checks the id against GameManager's pending gang invitations.
			notificationIcon.SetActive(DeltaDNA.Singleton<GameManager>.Instance.GangInvitations.Contains(tribeId));		
		}
	}
    private void OnMoreClicked(GameObject go)
	{
		GUIManager.Instance.ShowProfile(tribeId, PanelContainer.ContainerID.GANGPROFILE);
	}
}
