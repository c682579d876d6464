// Stands in for the Unity engine: ParticleSystem keeping its settings and play state (no particles are simulated).

namespace UnityEngine
{
	using System;

	public sealed class ParticleSystem : Component
	{
		bool m_Playing, m_Paused;
		float m_StartTime;
		public float duration { get; set; } = 5f;
		public bool loop { get; set; } = true;
		public bool playOnAwake { get; set; } = true;
		public float startLifetime { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public float playbackSpeed { get; set; } = 1f;
		// a system that does not loop stops once its duration and the last particle's life are over
		public bool isPlaying { get { return m_Playing && !m_Paused && (loop || (Time.time - m_StartTime) * playbackSpeed < duration + startLifetime); } }
		void ForTree(bool withChildren, Action<ParticleSystem> a)
		{
			if (!withChildren) { a(this); return; }
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) a(p);
		}
		public void Play() { Play(true); }
		public void Play(bool withChildren) { ForTree(withChildren, p => { if (!p.m_Paused) p.m_StartTime = Time.time; p.m_Playing = true; p.m_Paused = false; }); }
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { ForTree(withChildren, p => { p.m_Playing = false; p.m_Paused = false; }); }
		public void Emit(int count) { }
		public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color) { }
		internal void EnginePlayOnAwake() { if (playOnAwake && !m_Playing) Play(false); }
	}

	public sealed class ParticleSystemRenderer : Renderer
	{
		public float lengthScale { get; set; } = 2f;
	}
}
