/*
 * On Awake, fills the panel's labels with localized text and skips any label that is not assigned.
 */
using UnityEngine;

public class FacebookLoginPanel : MonoBehaviour
{
	public UILabel _text1;
	public UILabel _text2;
	public UILabel _text3;
	public UILabel _connect;
	public UILabel _decline;
	public GameObject facebookSkullReward;

	void Awake()
	{
		if (_text1 != null)
		{
			_text1.text = Language.Get("FB_TEXT_1");
		}
		if (_text2 != null)
		{
			_text2.text = Language.Get("FB_TEXT_2");
		}
		if (_text3 != null)
		{
			_text3.text = Language.Get("FB_TEXT_3");
		}
		if (_connect != null)
		{
			_connect.text = Language.Get("FB_CONNECT");
		}
		if (_decline != null)
		{
			_decline.text = Language.Get("FB_DECLINE");
		}

		if (facebookSkullReward != null)
		{
			// The skull reward is shown only when the player is not connected to Facebook and has
			// no stored Facebook id.
			NGUITools.SetActive(facebookSkullReward, !GameManager.IsConnectedToFacebook && DeltaDNA.Singleton<GameManager>.Instance.FacebookId == string.Empty);
		}
	}
}
