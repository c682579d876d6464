// Stands in for the Unity engine: legacy Animation, Animator and curves; states keep and advance their time (no pose is computed).

namespace UnityEngine
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
	public enum AnimationBlendMode { Blend, Additive }
	public enum AnimationCullingType { AlwaysAnimate, BasedOnRenderers, BasedOnClipBounds, BasedOnUserBounds }

	[Serializable]
	public struct Keyframe
	{
		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
	}

	[Serializable]
	public class AnimationCurve
	{
		List<Keyframe> m_Keys = new List<Keyframe>();
		public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
		public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;
		public float Evaluate(float time)
		{
			if (m_Keys.Count == 0) return 0f;
			if (m_Keys.Count == 1) return m_Keys[0].value;
			float start = m_Keys[0].time, end = m_Keys[m_Keys.Count - 1].time, len = end - start;
			if (len > 0 && (time < start || time > end))
			{
				WrapMode w = time < start ? preWrapMode : postWrapMode;
				if (w == WrapMode.Loop) time = start + Mathf.Repeat(time - start, len);
				else if (w == WrapMode.PingPong) time = start + Mathf.PingPong(time - start, len);
			}
			if (time <= start) return m_Keys[0].value;
			if (time >= end) return m_Keys[m_Keys.Count - 1].value;
			int i = 1;
			while (m_Keys[i].time < time) i++;
			Keyframe a = m_Keys[i - 1], b = m_Keys[i];
			float dt = b.time - a.time, t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
		}
	}

	public sealed class AnimationClip : Object
	{
		public float length { get; set; }
		public float frameRate { get; set; } = 60f;
	}

	public sealed class AnimationState : TrackedReference
	{
		internal Animation m_Owner;
		internal bool m_Playing;
		public string name { get; set; }
		public AnimationClip clip { get; internal set; }
		public bool enabled { get { return m_Playing; } set { m_Playing = value; if (value) m_Owner.Tick(); } }
		public float weight { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }
		public float time { get; set; }
		public float normalizedTime { get { return length > 0 ? time / length : (m_Playing ? 0f : 1f); } set { time = value * length; } }
		public float speed { get; set; } = 1f;
		public float length { get { return clip != null ? clip.length : 0f; } }
		public int layer { get; set; }
		public AnimationBlendMode blendMode { get; set; }
	}

	public class TrackedReference
	{
		public static implicit operator bool(TrackedReference exists) { return exists != null; }
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> m_States = new List<AnimationState>();
		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; }
		public bool animatePhysics { get; set; }
		public AnimationCullingType cullingType { get; set; }
		public Bounds localBounds { get; set; }

		// a state the prefab would have carried: made on first use, with a blank clip
		AnimationState State(string name, bool create)
		{
			AnimationState s = m_States.FirstOrDefault(x => x.name == name);
			if (s == null && create && !string.IsNullOrEmpty(name))
			{
				s = new AnimationState { m_Owner = this, name = name, clip = new AnimationClip { name = name }, wrapMode = wrapMode };
				m_States.Add(s);
			}
			return s;
		}
		/// <summary>
		/// An unknown name gets a new state with a zero-length clip here; Unity's Animation gives
		/// null for a name it has no state for, and Play on such a name returns false.
		/// </summary>
		public AnimationState this[string name] { get { return State(name, true); } }
		public bool IsPlaying(string name) { Tick(); AnimationState s = State(name, false); return s != null && s.m_Playing; }
		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
		public bool Play(string animation, PlayMode mode)
		{
			AnimationState s = State(animation, true);
			if (s == null) return false;
			foreach (AnimationState o in m_States) if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) o.m_Playing = false;
			// Here the state is always rewound, or set to its length when speed is negative;
			// Unity's Play leaves a state that is already playing at its current time.
			s.time = s.speed < 0 ? s.length : 0f;
			s.m_Playing = true;
			Engine.AddTicker(this);
			return true;
		}
		/// <summary>
		/// The fade length is ignored and the switch is instant; Unity's CrossFade blends the
		/// weights over that time and does not rewind.
		/// </summary>
		public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation, mode); }
		public AnimationState PlayQueued(string animation) { return PlayQueued(animation, QueueMode.CompleteOthers, PlayMode.StopSameLayer); }
		public AnimationState PlayQueued(string animation, QueueMode queue) { return PlayQueued(animation, queue, PlayMode.StopSameLayer); }
		/// <summary>
		/// Plays at once whatever the queue mode says, and returns the named state itself; Unity's
		/// PlayQueued makes a duplicate state that waits for the others to finish under
		/// CompleteOthers, and returns that copy.
		/// </summary>
		public AnimationState PlayQueued(string animation, QueueMode queue, PlayMode mode) { Play(animation, mode); return State(animation, false); }
		public AnimationState CrossFadeQueued(string animation) { return PlayQueued(animation); }
		public AnimationState CrossFadeQueued(string animation, float fadeLength) { return PlayQueued(animation); }
		public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue) { return PlayQueued(animation, queue); }
		public void Stop() { foreach (AnimationState s in m_States) { s.m_Playing = false; s.time = 0; } }
		public void Stop(string name) { AnimationState s = State(name, false); if (s != null) { s.m_Playing = false; s.time = 0; } }
		public AnimationClip GetClip(string name) { AnimationState s = State(name, false); return s != null ? s.clip : null; }
		public IEnumerator GetEnumerator() { return m_States.ToList().GetEnumerator(); }

		float m_LastTick = -1f;
		internal void Tick()
		{
			if (m_LastTick == Time.time) return;
			float dt = m_LastTick < 0 ? 0 : Time.time - m_LastTick;
			m_LastTick = Time.time;
			foreach (AnimationState s in m_States.Where(x => x.m_Playing).ToList())
			{
				s.time += dt * s.speed;
				WrapMode w = s.wrapMode == WrapMode.Default ? wrapMode : s.wrapMode;
				if (w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever) continue;
				if (s.time >= s.length || s.time < 0) { s.m_Playing = false; s.time = 0; }
			}
		}
		internal override void EngineTick() { Tick(); }
		internal override void CopyFrom(Component source, Func<object, object> remap)
		{
			Animation a = (Animation)source;
			clip = a.clip; playAutomatically = a.playAutomatically; wrapMode = a.wrapMode; animatePhysics = a.animatePhysics; cullingType = a.cullingType; localBounds = a.localBounds;
			m_States.Clear();
			foreach (AnimationState s in a.m_States)
				m_States.Add(new AnimationState { m_Owner = this, name = s.name, clip = s.clip, wrapMode = s.wrapMode, speed = s.speed, layer = s.layer, weight = s.weight, blendMode = s.blendMode });
		}
		internal override void EngineEnable() { if (playAutomatically && clip != null) Play(clip.name); }
	}

	public struct AnimatorStateInfo
	{
		internal int m_Name;
		internal float m_Time, m_Length;
		public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_Name || (name.Contains(".") && Animator.StringToHash(name.Substring(name.LastIndexOf('.') + 1)) == m_Name); }
		public int fullPathHash { get { return m_Name; } }
		public float length { get { return m_Length; } }
	}

	public class RuntimeAnimatorController : Object { public AnimationClip[] animationClips { get; internal set; } = new AnimationClip[0]; }

	public class Animator : Experimental.Director.DirectorPlayer
	{
		readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
		readonly Dictionary<int, AnimatorStateInfo> m_States = new Dictionary<int, AnimatorStateInfo>();
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public float speed { get; set; } = 1f;

		public static int StringToHash(string name) { unchecked { int h = (int)2166136261; foreach (char c in name ?? "") h = (h ^ c) * 16777619; return h; } }
		public void SetFloat(string name, float value) { m_Params[StringToHash(name)] = value; }
		public void SetInteger(string name, int value) { m_Params[StringToHash(name)] = value; }
		public void SetTrigger(string name) { m_Params[StringToHash(name)] = true; }
		public void ResetTrigger(string name) { m_Params[StringToHash(name)] = false; }
		public void Play(string stateName) { Play(StringToHash(stateName), -1, 0f); }
		public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
		public void Play(int stateNameHash) { Play(stateNameHash, -1, 0f); }
		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			m_States[Math.Max(0, layer)] = new AnimatorStateInfo { m_Name = stateNameHash, m_Time = float.IsNegativeInfinity(normalizedTime) ? 0 : normalizedTime };
		}
		/// <summary>
		/// The transition duration is ignored and the state switches at once, so IsInTransition is
		/// always false here; Unity's Animator blends over that time and reports the transition
		/// while it runs.
		/// </summary>
		public void CrossFade(int stateNameHash, float transitionDuration) { Play(stateNameHash); }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { AnimatorStateInfo s; m_States.TryGetValue(layerIndex, out s); return s; }
		public bool IsInTransition(int layerIndex) { return false; }
	}
}

namespace UnityEngine.Experimental.Director
{
	// Animator's base in this engine version; nothing is played, so stopping has nothing to end.
	public class DirectorPlayer : Behaviour
	{
		public void Stop() { }
	}
}
