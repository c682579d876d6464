/*
 * Keeps one music player alive across scene loads and drives a single AudioSource with a volume
 * read from PlayerPrefs. The menu clip is played directly, while the other tracks are loaded by
 * name from the "music" asset bundle. The Play* methods set musicToPlay and start PlayAsset, which
 * waits for the bundle and for any running fade before it loads the clip and passes it to
 * PlayClip. The Linear coroutine sets _fading while it changes volume through SetVolume, and
 * PlayAsset polls that flag. A static phone-state event drops the volume to zero during a call and
 * restores the saved volume afterwards.
 */
using System.Collections;
using UnityEngine;

public class MusicManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake, and cleared in OnDestroy.
    /// </summary>
    private static MusicManager s_Instance;
    [Header ("Loading screen music")]
    public AudioClip m_MenuClip;

    [Header ("Musics from the assetbundle")]
    public string m_StrongholdClip;
    public string m_AttackClip;
    public string m_NavalClip;
    public string m_IntroScreenClip;

    /// <summary>
    /// Static so it can be raised without a reference; Start subscribes the live instance and
    /// OnDestroy unsubscribes it.
    /// </summary>
    public static System.Action<bool> OnPhoneStateChanged;

    public static float MAX_MUSIC_VOLUME = 1f;
    /// <summary>
    /// Requested volume, which can exceed MAX_MUSIC_VOLUME; the AudioSource always receives the
    /// clamped value.
    /// </summary>
    private float _volume = MAX_MUSIC_VOLUME;

    private bool _muted;
    private bool _fading;

    /// <summary>
    /// Bundle asset name of the current track, compared by PlayAsset and cleared by Stop;
    /// PlayMenuMusic leaves it unchanged.
    /// </summary>
    private string _currentClip = string.Empty;
    private AudioClip _clip;
    private bool playing = false;
    private string musicToPlay;
    private Coroutine _playAssetRoutine;

    private AssetBundle m_musicBundle;
    private AudioSource _source;

    public static MusicManager sharedInstance
    {
        get
        {
            return s_Instance;
        }
    }

    /// <summary>
    /// A duplicate destroys its whole GameObject before subscribing to anything; this object needs
    /// an AudioSource.
    /// </summary>
    void Awake()
    {
        if (s_Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        s_Instance = this;
        ToolKit.DontDestroyOnLoad(gameObject);
        _source = GetComponent<AudioSource>();
    }


    public bool IsMusicLoaded
    {
        // Caches the bundle registered under "music" and returns false until it appears in
        // allLoadedBundles.
        get
        {
            if (!m_musicBundle)
            {
                AssetBundleRequest.allLoadedBundles.TryGetValue("music", out m_musicBundle);
            }
            return m_musicBundle;
        }
    }

    void Start()
    {
        // Defaults to full volume; a saved value of zero or less also mutes, so PlayClip and
        // PlayAsset return without playing.
        float music_volume = PlayerPrefs.GetFloat("music_volume", MAX_MUSIC_VOLUME);
        SetVolume(music_volume);
        SetMuted(music_volume <= 0);
        OnPhoneStateChanged += OnPhoneCall;
        PlayMenuMusic();
    }

    /// <summary>
    /// Uses unscaled time, so fades still run while Time.timeScale is zero. Starts at targetValue
    /// and moves toward startValue: for (0, 0.8, 3), t is 0.5 at 1.5s, giving 0.4.
    /// </summary>
    IEnumerator Linear(float startValue, float targetValue, float duration)
    {
        float start = Time.unscaledTime;
        float time = 0f;
        float t = 0f;
        float value = 0f;
        _fading = true;
        while (t < 1)
        {
            time = Time.unscaledTime - start;
            t = time / duration;
            value = startValue * t + targetValue * (1 - t);
            SetVolume(value);
            yield return new WaitForEndOfFrame();
        }
        _fading = false;
    }

    void OnDestroy()
    {
        // Only the registered instance clears the singleton and unsubscribes.
        if (s_Instance == this)
        {
            s_Instance = null;
            OnPhoneStateChanged -= OnPhoneCall;
        }
    }

    public void PlayActionMusic()
    {
        musicToPlay = m_StrongholdClip;
        // Only the most recent routine is kept for Stop to cancel.
        _playAssetRoutine = StartCoroutine(PlayAsset());
    }

    public void PlayAttackMusic()
    {
        musicToPlay = m_AttackClip;
        _playAssetRoutine = StartCoroutine(PlayAsset());
    }

    public void PlayMenuMusic()
    {
        if (m_MenuClip == null)
        {
            return;
        }
        PlayClip(m_MenuClip);
    }

    public void PlayNavalMusic()
    {
        musicToPlay = m_NavalClip;
        _playAssetRoutine = StartCoroutine(PlayAsset());
    }

    public void PlayIntroScreenMusic()
    {
        musicToPlay = m_IntroScreenClip;
        _playAssetRoutine = StartCoroutine(PlayAsset());
    }

    void Fade(float start, float end, float duration)
    {
        StartCoroutine(Linear(start, end, duration));
    }

    IEnumerator PlayAsset()
    {
        if (_currentClip == musicToPlay)
        {
            Debug.LogWarning("Already playing " + musicToPlay);
            yield break;
        }

        float vol = Mathf.Min(_volume, MAX_MUSIC_VOLUME);
        if (vol == 0 || _muted)
        {
            yield break;
        }

        if (_clip)
        {
            Fade(0, vol, 3f);
        }

        // Polls once per frame until the bundle is registered.
        while (!IsMusicLoaded)
        {
            yield return null;
        }
        if (m_musicBundle == null)
        {
            yield break;
        }

        // The new clip starts only after the running Linear ends.
        while (_fading)
        {
            yield return null;
        }

        if (string.IsNullOrEmpty(musicToPlay))
        {
            Debug.LogError("Can't start clip :" + musicToPlay);
            yield break;
        }
        // musicToPlay is read after the waits, so a Play* call made while waiting changes which
        // asset loads.
        AudioClip clip = m_musicBundle.LoadAsset<AudioClip>(musicToPlay);
        if (clip)
        {
            _currentClip = musicToPlay;
            PlayClip(clip);
            Fade(vol, 0, 1f);
        }
    }

    IEnumerator Stop()
    {
        if (_fading)
        {
            // Waits for at most one frame, not for the whole fade.
            yield return null;
        }

        // Cancels a PlayAsset that is still waiting, so its track cannot start after the stop.
        if (_playAssetRoutine != null)
        {
            StopCoroutine(_playAssetRoutine);
            _playAssetRoutine = null;
        }
        playing = false;
        if (_source)
        {
            _source.Stop();
        }
        _clip = null;
        _currentClip = string.Empty;
    }

    void PlayClip(AudioClip clip)
    {
        float vol = Mathf.Min(_volume, MAX_MUSIC_VOLUME);
        if (vol == 0 || _muted)
        {
            return;
        }
        // Repeating a request for the playing clip does not restart it.
        if (_source.clip == clip && _source.isPlaying == true)
        {
            Debug.Log("Already playing :" + clip.name);
            return;
        }
        if (_clip != null)
        {
            Resources.UnloadAsset(_clip);
        }
        _clip = clip;
        if (_clip != null)
        {
            _source.clip = _clip;
            _source.loop = true;
            _source.volume = vol;
            _source.Play();
            playing = true;
            Debug.Log("Now playing :" + _clip.name);
        }
    }

    public void StopMusic(bool fade = true)
    {
        Debug.Log(name + ".StopMusic()");
        if (fade)
        {
            Fade(_volume, 0, 1f);
        }
        StartCoroutine(Stop());
    }

    /// <summary>
    /// For example, 1.5 is stored in _volume but the source gets 1.
    /// </summary>
    internal void SetVolume(float musicVolume)
    {
        _volume = musicVolume;
        if (_source)
        {
            _source.volume = Mathf.Min(_volume, MAX_MUSIC_VOLUME);
        }
    }

    /// <summary>
    /// Leaves _muted unchanged, so RestoreVolume can bring the saved volume back.
    /// </summary>
    void DisableSound(string data)
    {
        SetVolume(0);
    }

    void RestoreVolume(string data)
    {
        // While muted, the volume stays as it is.
        if (!_muted)
        {
            float music_volume = PlayerPrefs.GetFloat("music_volume", MAX_MUSIC_VOLUME);

            SetVolume(music_volume);
            SetMuted(music_volume <= 0);
        }
    }

    /// <summary>
    /// Only a flag: it does not change the AudioSource volume, but it blocks new playback.
    /// </summary>
    internal void SetMuted(bool mute)
    {
        _muted = mute;
    }

    void OnPhoneCall(bool callOn)
    {
        if (callOn)
        {
            DisableSound(null);
        }
        else
        {
            RestoreVolume(null);
        }
    }
}
