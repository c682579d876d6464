using UnityEngine;

/// <summary>
/// Blocking dialog shown when the connection to the server is lost or the game must restart. While
/// it exists (instance != null) no new requests are sent. The button restarts the game, or opens
/// the store when an update is required.
/// </summary>
public class RestartDialog : MonoBehaviour
{
	public static RestartDialog instance;

	public UILabel titleTextLabel;
	public UILabel textLabel;
	public UILabel buttonLabel;

	internal string prefix = "CONNECTION_ERROR";
	internal string errorText = string.Empty;
	internal string storeUrl = string.Empty;

	void Awake()
	{
		instance = this;
		// A tutorial's lock on input would keep the button from its tap; the restart starts the tutorial over.
		UICamera.HasHightLightObj = null;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	/// <summary>
	/// Texts come from the "Backend" keys PREFIX_TITLE and PREFIX_MESSAGE; the server's error text
	/// is added under the message.
	/// </summary>
	public void Init(string prefix, string error, string storeUrl)
	{
		this.prefix = string.IsNullOrEmpty(prefix) ? "CONNECTION_ERROR" : prefix;
		this.errorText = error ?? string.Empty;
		this.storeUrl = storeUrl ?? string.Empty;

		if (titleTextLabel)
		{
			titleTextLabel.text = Language.Get(this.prefix + "_TITLE", "Backend");
		}
		if (textLabel)
		{
			string message = Language.Get(this.prefix + "_MESSAGE", "Backend");
			if (!string.IsNullOrEmpty(errorText))
			{
				message += "\n" + errorText;
			}
			textLabel.text = message;
		}
		if (buttonLabel)
		{
			buttonLabel.text = IsUpdate ? Language.Get(this.prefix + "_BUTTON", "Backend") : Language.Get("IDLE_BUTTON", "Backend");
		}
	}

	internal bool IsUpdate
	{
		get { return prefix == "UPDATE_AVAILABLE" && !string.IsNullOrEmpty(storeUrl); }
	}

	public void OkClicked()
	{
		if (IsUpdate)
		{
			// The dialog stays: the old version cannot go on.
			Application.OpenURL(storeUrl);
			return;
		}
		Destroy(gameObject);
		instance = null;
		if (GameManager.Instance)
		{
			GameManager.Instance.Restart();
		}
	}
}
