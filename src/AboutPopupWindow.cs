/*
 * Popup that shows a localized title for one of three legal documents and hides itself when its OK
 * button is clicked. Start hooks the OK click and selects the EULA title, and SetMode can switch
 * the title afterwards.
 */
using UnityEngine;

public class AboutPopupWindow : MonoBehaviour {

	public GameObject OKButton;

	public UILabel titleLabel;
	public UILabel textLabel;

	public enum Mode
	{
		EULA = 0,
		PrivacyPolicy = 1,
		TermsOfService = 2,
	};
	// Use this for initialization
	void Start () {
	
		if(OKButton != null)
		{
			UIEventListener.Get(OKButton).onClick += OnOKClicked;
		}
		
		// Start always resets to the EULA title, so a SetMode call made before Start runs is
		// overwritten.
		SetMode(Mode.EULA);
	}
	
	void OnOKClicked(GameObject go)
	{
		NGUITools.SetActive(gameObject, false);
	}
	
	public void SetMode(Mode newMode)
	{
		if(titleLabel != null && textLabel != null){
			switch(newMode)
			{
			case Mode.EULA:
				titleLabel.text = Language.Get( "ABOUT_USER_LICENCE_AGREEMENT", "Text");
				break;
			
			case Mode.PrivacyPolicy:
				titleLabel.text = Language.Get( "ABOUT_PRIVACY_POLICY", "Text");
				break;
				
			case Mode.TermsOfService:
				titleLabel.text = Language.Get( "ABOUT_TERMS_OF_SERVICE", "Text");
				break;
			}
		}
		
		
		Debug.Log(""+textLabel.text);
	}
}
