using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's sound effects by resource name through a pool of AudioSources on its object.
/// The interrupt type decides what happens when the same sound is still playing.
/// </summary>
public class AudioManager : MonoBehaviour
{
	private const float PITCH_SHIFT = 0.05f;

	private static AudioManager s_Instance;

	private readonly List<AudioSource> m_Sources = new List<AudioSource>();
	private readonly Dictionary<string, AudioSource> m_LastSourceOfSound = new Dictionary<string, AudioSource>();
	private readonly Dictionary<string, AudioClip> m_Clips = new Dictionary<string, AudioClip>();
	private bool m_MuteAllSound;

	/// <summary>
	/// The scene's manager, or a persistent one created on first use.
	/// </summary>
	public static AudioManager sharedInstance
	{
		get
		{
			if (s_Instance == null)
			{
				GameObject go = new GameObject("AudioManager");
				s_Instance = go.AddComponent<AudioManager>();
			}
			return s_Instance;
		}
	}

	/// <summary>
	/// While set, nothing plays and sounds already playing are stopped.
	/// </summary>
	public bool muteAllSound
	{
		get { return m_MuteAllSound; }
		set
		{
			m_MuteAllSound = value;
			if (value)
				StopAll(null);
		}
	}

	void Awake()
	{
		if (s_Instance != null && s_Instance != this)
		{
			Destroy(gameObject);
			return;
		}
		s_Instance = this;
		ToolKit.DontDestroyOnLoad(gameObject);
	}

	void OnDestroy()
	{
		if (s_Instance == this)
			s_Instance = null;
	}

	public void PlaySound(string soundName)
	{
		Play(soundName, 1f, SoundInterruptType.DontCare, true);
	}

	public void PlaySound(string soundName, bool pitchShift)
	{
		Play(soundName, 1f, SoundInterruptType.DontCare, pitchShift);
	}

	public void PlaySound(string soundName, SoundInterruptType interrupt, bool pitchShift = true)
	{
		Play(soundName, 1f, interrupt, pitchShift);
	}

	/// <summary>
	/// Plays the sound in 3D from the emitter, fading with distance between min and max.
	/// </summary>
	public void PlaySound(string soundName, GameObject emitter, AudioRolloffMode rolloff, float minDistance, float maxDistance)
	{
		if (emitter == null)
		{
			PlaySound(soundName);
			return;
		}
		if (m_MuteAllSound)
			return;

		AudioClip clip = GetClip(soundName);
		if (clip == null)
			return;

		AudioSource source = emitter.GetComponent<AudioSource>();
		if (source == null)
			source = emitter.AddComponent<AudioSource>();
		source.clip = clip;
		source.loop = false;
		source.volume = 1f;
		source.pitch = 1f;
		source.spatialBlend = 1f;
		source.rolloffMode = rolloff;
		source.minDistance = minDistance;
		source.maxDistance = maxDistance;
		source.Play();
	}

	/// <summary>
	/// Plays a clip the caller holds (a building's own sound), kept under its name.
	/// </summary>
	public void PlaySound(AudioClip clip, GameObject emitter, AudioRolloffMode rolloff, float minDistance, float maxDistance)
	{
		if (clip != null)
			PlaySound(KeepClip(clip), emitter, rolloff, minDistance, maxDistance);
	}

	public void playSfx(AudioClip clip, SoundInterruptType interrupt)
	{
		if (clip != null)
			playSfx(KeepClip(clip), interrupt);
	}

	private string KeepClip(AudioClip clip)
	{
		string key = string.IsNullOrEmpty(clip.name) ? "clip" + clip.GetInstanceID() : clip.name;
		m_Clips[key] = clip;
		return key;
	}

	public void playSfx(string soundName)
	{
		Play(soundName, 1f, SoundInterruptType.DontCare, false);
	}

	public void playSfx(string soundName, SoundInterruptType interrupt)
	{
		Play(soundName, 1f, interrupt, false);
	}

	public void playSfx(string soundName, float volume, SoundInterruptType interrupt)
	{
		Play(soundName, volume, interrupt, false);
	}

	/// <summary>
	/// Returns the source now playing the sound, or null when nothing was started.
	/// </summary>
	private AudioSource Play(string soundName, float volume, SoundInterruptType interrupt, bool pitchShift)
	{
		if (m_MuteAllSound || string.IsNullOrEmpty(soundName) || volume <= 0f)
			return null;

		AudioClip clip = GetClip(soundName);
		if (clip == null)
			return null;

		AudioSource playing = GetPlayingSource(soundName);
		AudioSource source = null;
		switch (interrupt)
		{
			case SoundInterruptType.DontInterrupt:
				if (playing != null)
					return null;
				break;
			case SoundInterruptType.DontInterruptButInterruptOthers:
				if (playing != null)
					return null;
				StopAll(null);
				break;
			case SoundInterruptType.Interrupt:
				if (playing != null)
				{
					playing.Stop();
					source = playing;
				}
				break;
		}

		if (source == null)
			source = GetFreeSource();

		source.clip = clip;
		source.loop = false;
		source.volume = Mathf.Clamp01(volume);
		source.pitch = pitchShift ? Random.Range(1f - PITCH_SHIFT, 1f + PITCH_SHIFT) : 1f;
		source.Play();
		m_LastSourceOfSound[soundName] = source;
		return source;
	}

	private AudioSource GetPlayingSource(string soundName)
	{
		AudioSource source;
		if (m_LastSourceOfSound.TryGetValue(soundName, out source) && source != null && source.isPlaying
			&& source.clip == GetClip(soundName))
		{
			return source;
		}
		return null;
	}

	private AudioSource GetFreeSource()
	{
		for (int i = 0; i < m_Sources.Count; i++)
		{
			if (m_Sources[i] != null && !m_Sources[i].isPlaying)
				return m_Sources[i];
		}
		AudioSource source = gameObject.AddComponent<AudioSource>();
		source.playOnAwake = false;
		m_Sources.Add(source);
		return source;
	}

	private void StopAll(AudioSource except)
	{
		for (int i = 0; i < m_Sources.Count; i++)
		{
			if (m_Sources[i] != null && m_Sources[i] != except && m_Sources[i].isPlaying)
				m_Sources[i].Stop();
		}
	}

	/// <summary>
	/// The clip at the resource path, loaded once; null when there is none.
	/// </summary>
	private AudioClip GetClip(string soundName)
	{
		AudioClip clip;
		if (!m_Clips.TryGetValue(soundName, out clip))
		{
			clip = Resources.Load(soundName) as AudioClip;
			m_Clips[soundName] = clip;
		}
		return clip;
	}
}
