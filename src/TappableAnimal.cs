/*
 * A touchable object that, when pressed, spawns a pooled poof effect, plays a sound, optionally
 * raises a mission stat and calls Respawn. Respawn is empty here, so derived types define it.
 * Derived types also use wakeupTime through Sleeping and WakeFromSleep.
 */
using System;
using System.Reflection;
using UnityEngine;

public class TappableAnimal : TouchableObject
{
	[Tooltip("Particle effect when clicked.")]
	public GameObject PoofParticle;

	[Tooltip("Sound effect when clicked.")]
	public string PoofSound;

	[Tooltip("Particle effect when spawned.")]
	public GameObject AppearParticle;

	[Tooltip("What stat to increase when clicked. Choose NONE if you don't want to increase anything.")]
	public MissionManager.StatsTypes StatType;

	protected float wakeupTime;

	[Tooltip("Sleep time.\nHow long the animal sleeps when it's tapped")]
	public float SleepTime = 10f;

	public bool Sleeping
	{
		get
		{
			// Sleeping while the current time is before wakeupTime, for example wakeupTime 12 at
			// time 10.
			bool sleeping = this.wakeupTime > Time.time;
			return sleeping;
		}
	}

	public override void Start()
	{
		base.Start();
		this.Respawn();
		// Adds a random 0 to 30 seconds after Respawn, so instances do not all wake at once.
		this.wakeupTime += UnityEngine.Random.Range(0f, 30f);
	}

	[Obfuscation(Feature = "renaming")]
	public override void OnPress()
	{
		if (this.PoofParticle)
		{
			ObjectPoolManager.CreatePooledParticle(this.PoofParticle, this.cachedTransform.position, this.cachedTransform.rotation, 1f, 6f);
		}
		if (!string.IsNullOrEmpty(this.PoofSound))
		{
			AudioManager.sharedInstance.PlaySound(this.PoofSound, true);
		}
		// NONE means no mission stat is increased.
		if (this.StatType != MissionManager.StatsTypes.NONE)
		{
			MissionManager.Instance.IncStat(this.StatType, 1);
		}
		this.Respawn();
		SquadManager.Instance.m_bIgnoreRelease = true;
		base.OnPress();
	}

	public virtual void Respawn()
	{
	}

	protected virtual void Appear()
	{
		if (this.AppearParticle)
		{
			ObjectPoolManager.CreatePooledParticle(this.AppearParticle, this.cachedTransform.position, this.cachedTransform.rotation, 1f, 6f);
		}
	}

	/// <summary>
	/// True only once Time.time has reached wakeupTime.
	/// </summary>
	protected virtual bool WakeFromSleep()
	{
		if (this.Sleeping)
		{
			return false;
		}
		return true;
	}
}
