/*
 * Opens the configured URL on click, doing nothing when it is empty.
 */
using UnityEngine;

public class OpenLink : MonoBehaviour
{
	public string url;

	void OnClick ()
	{
		if ( !string.IsNullOrEmpty ( url ) ) {
			Application.OpenURL ( url );
		}
	}
}
