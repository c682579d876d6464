/*
 * Shows a player's Facebook profile picture on an NGUI texture. It returns false without changing
 * anything when the id is empty, the session is invalid or the texture is missing. Otherwise it
 * hides the texture, requests the image asynchronously and returns true, which means only that the
 * fetch was started.
 */
using UnityEngine;
using Prime31;

public class FacebookHandler : MonoBehaviour
{
    /// <summary>
    /// Inits the face player info.
    /// </summary>
    internal static bool InitFacePlayerInfo(string facebookId, UITexture facebookTexture)
    {
        if (facebookId == string.Empty)
        {
            return false;
        }
		
        if (! FacebookCombo.isSessionValid())
        {
            return false;
        }
		
        if (facebookTexture == null)
        {
            return false;
        }
		
        // OLD DATA
        if (! StringExtensions.IsNumber(facebookId))
            facebookId = NetworkManager.LZFDecompress(facebookId);
		
        // Deactivate the texture
        NGUITools.SetActive(facebookTexture.cachedGameObject, false);
		
        // The callback checks facebookTexture again because the widget may be destroyed before the
        // image arrives. A null picture leaves the texture hidden.
        Facebook.instance.fetchProfileImageForUserId(facebookId, delegate(Texture2D pictureTexture)
        {
            if (pictureTexture != null && facebookTexture != null)
            {
                facebookTexture.mainTexture = pictureTexture;
                // Activate the texture
                NGUITools.SetActive(facebookTexture.cachedGameObject, true);
            }
        });
		
        return true;
    }
}
