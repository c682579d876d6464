// Stands in for the Unity engine: audio types that keep their settings and play time (no sound is made).

namespace UnityEngine
{
	using System;

	public enum AudioRolloffMode { Logarithmic, Linear, Custom }

	public sealed class AudioClip : Object
	{
		public int samples { get; private set; }
		public int frequency { get; private set; } = 44100;
		public float length { get { return frequency == 0 ? 0f : (float)samples / frequency; } }
	}

	public sealed class AudioSource : Behaviour
	{
		bool m_Playing, m_Paused;
		float m_StartTime;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float spatialBlend { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public AudioRolloffMode rolloffMode { get; set; }
		public bool isPlaying
		{
			get
			{
				if (!m_Playing || m_Paused) return false;
				if (loop || clip == null) return m_Playing && clip != null;
				// Playback is timed with Time.time, so it follows timeScale and freezes at zero,
				// whereas Unity's audio plays on in real time.
				return (Time.time - m_StartTime) * Math.Abs(pitch) < clip.length;
			}
		}
		public void Play() { if (clip == null) return; m_Playing = true; m_Paused = false; m_StartTime = Time.time; }
		public void Stop() { m_Playing = false; m_Paused = false; }
		public void Pause() { if (m_Playing) m_Paused = true; }
		internal override void EngineEnable() { if (playOnAwake && !m_Playing && clip != null) Play(); }
	}

	public sealed class AudioListener : Behaviour
	{
		public static bool pause { get; set; }
	}
}
