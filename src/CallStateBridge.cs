/*
 * Mutes and pauses game audio while a phone call is ringing or off-hook, driven by call-state
 * strings from an Android Java class set up in Start. OnCallStateChange sets the muted flag and
 * toggles the audio managers and listener, and Update reapplies the mute every frame while the
 * flag holds, overriding anything that re-enables sound meanwhile.
 */
using UnityEngine;
using Velnotia.Notifications;

public class CallStateBridge : MonoBehaviour
{
    private bool muted;
    AndroidJavaObject jc;

    void Start()
    {
		Debug.Log("CallStateBridge::Start()");
        AndroidJNI.AttachCurrentThread ();
        jc = new AndroidJavaClass("com.lk.jalrotia.CallStatusBridge");
        jc.CallStatic("setCallBack", this.gameObject.name, "OnCallStateChange");

    }

    public void OnCallStateChange(string state)
    {
		Debug.LogError("OnCallStateChange() " + state);
        // Any other state string, including unexpected ones, unmutes audio.
        if(state == "OFFHOOK" || state == "RINGING")
        {
            muted = true;
            DisableAudio();
        }
        else
        {
            muted = false;
            EnableAudio();
        }
    }

    void Update()
    {
        if (muted)
        {
            DisableAudio();
        }
    }

    void DisableAudio()
    {
        AudioManager.sharedInstance.muteAllSound = true;
        if (MusicManager.OnPhoneStateChanged != null)
        {
            MusicManager.OnPhoneStateChanged(true);
        }
        AudioListener.pause = true;
    }

    void EnableAudio()
    {
        AudioManager.sharedInstance.muteAllSound = false;
        if (MusicManager.OnPhoneStateChanged != null)
        {
            MusicManager.OnPhoneStateChanged(false);
        }
        AudioListener.pause = false;
    }

    public int CheckCallStatus()
    {
        // Returns 0 until Start has assigned the Java class.
        if (jc == null)
        {
            return 0;
        }
        else
        {
            return jc.CallStatic<int>("getCallStatus");
        }
    }
}
