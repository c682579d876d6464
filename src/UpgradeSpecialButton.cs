/*
 * A two-click confirm button for a building. The first click swaps the price object for the
 * confirmation object. The second click restores them and runs StartUpgrade, which hides the
 * current in-game panel and clears BuildingManager's active building. Both Init and the first
 * click give the attached UIPlaySound a purchase clip when it has none.
 */
using UnityEngine;
using System.Collections;

public class UpgradeSpecialButton : MonoBehaviour 
{
	/// <summary>
	/// False while the price is shown and true while waiting for the confirming click;
	/// ShowConfirmation and ResetConfirmation keep both objects in step with it.
	/// </summary>
	private bool RequestConfirmation = false;
	public UISprite upgradeButtonImage;
    public GameObject disabledSprite;
	public GameObject priceObj;
	public GameObject confirmObj;
	public Building building;
    public GameObject ClickParticleResource;

    public void Init()
    {
        UIPlaySound ups = GetComponent<UIPlaySound>();
        if (ups && ups.audioClip == null)
            ups.audioClip = Instantiate(Resources.Load("SFX/decorative_building_purchase")) as AudioClip;

        if (BuildingManager.Instance == null) return;
        if (!BuildingManager.Instance.activeBuilding) return;
        if (!building) return;
    }

    void OnClick()
    {
        if (building == null) return;
        if (!RequestConfirmation)
        {
            ShowConfirmation();
            UIPlaySound ups = GetComponent<UIPlaySound>();
            if (ups && ups.audioClip == null)
                ups.audioClip = Instantiate(Resources.Load("SFX/decorative_building_purchase")) as AudioClip;
        }
        else
        {
            ResetConfirmation();
            StartCoroutine(StartUpgrade());
        }
    }

    /// <summary>
    /// Has no yield before its end, so StartCoroutine runs it to completion within the same call.
    /// </summary>
    IEnumerator StartUpgrade()
	{
		if (!building) 
		{
			GUIManager.Instance.HideCurrentInGamePanel();
            BuildingManager.Instance.activeBuilding = null;
            yield break; 
		}

        string msg = string.Empty; 
        if (msg.Length > 0)
            GUIManager.Instance.ShowImportantMessage(msg, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);

        GUIManager.Instance.HideCurrentInGamePanel();
        BuildingManager.Instance.activeBuilding = null;
    }

	public void ResetConfirmation()
	{
		RequestConfirmation = false;
		confirmObj.SetActive (RequestConfirmation);
		priceObj.SetActive (!RequestConfirmation);
	}

	public void ShowConfirmation()
	{
		RequestConfirmation = true;
		confirmObj.SetActive (RequestConfirmation);
		priceObj.SetActive (!RequestConfirmation);
	}
}
