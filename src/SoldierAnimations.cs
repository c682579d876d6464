/*
 * Drives a soldier's legacy Animation component. Start fills empty clip names with defaults and
 * gives leaders clips from their active talents. It then finds the Animation on this object, its
 * parent or its children, and gathers AnimEvent components from direct children, which Update
 * ticks every frame. Each public play method goes through Play, which checks that the clip exists,
 * cuts a running attack without a fade, and cross-fades or switches straight to the new clip. The
 * Is queries ask the Animation itself. A speed from SetAttackSpeed takes effect only the next time
 * PlayAttack runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoldierAnimations : MonoBehaviour, ISoldierAnimation {
	
	public string walk;
	public string idle;
	public string attack;
	public string special_attack;
	public string special_attack2;
	public string cheer;
	public SquadMemberAI squadMemberAI;
	public bool bAutoFill;
	
	public Animation anim;
	
	public List<AnimEvent> AnimationStructList = new List<AnimEvent>();
	
	private float _attackSpeed = 1.0f;

	void Start () {

		squadMemberAI = GetComponent<SquadMemberAI>();
		
		// Only an empty name is replaced; a null name is left as it is.
		if(walk == string.Empty)
		{
			walk = "Move";
		}
		
		if(idle == string.Empty)
		{
			idle = "Idle";
		}
		
		if(attack == string.Empty)
		{
			attack = "Attack1";
		}
		
		// Leaders take both special clips from their two active talents. Other members use the
		// generic clip, and special_attack2 keeps its inspector value.
		if(squadMemberAI.IsLeader() == true)
		{
			special_attack = GetSpecialAttack(LeaderManager.Instance.Active_Talent_1);
			special_attack2 = GetSpecialAttack(LeaderManager.Instance.Active_Talent_2);
		}
		else
		{
			special_attack = "Special_Attack";
		}   
		
		if(cheer == string.Empty)
		{
			cheer = "Cheer";
		}

		anim = GetComponent<Animation>();
		if(anim==null && transform.parent != null)
		{
			anim = transform.parent.GetComponent<Animation>();
		}
		if(anim == null)
		{
			anim = GetComponentInChildren<Animation>();
		}

		// Idle starts looping right away, before any other Play call.
		if (anim != null && !string.IsNullOrEmpty(idle))
		{
			anim.wrapMode = WrapMode.Loop;
			anim.Play(idle);
		}
		
		// Only direct children are scanned, not deeper descendants. Each event found is re-checked
		// before it is stored.
		foreach (Transform child in transform)
		{
			AnimEvent ae = child.GetComponent(typeof(AnimEvent)) as AnimEvent;			
			if (ae != null)
			{	
				AnimationStructList.Add(ae);
				ae.RecheckActions();
			}
		}	
	}

	void Update () {	
		int count = AnimationStructList.Count;
		for(int i = 0; i < count; ++i)
		{
			AnimEvent ae = AnimationStructList[i];
			
			// Destroyed entries are skipped by Unity's bool conversion, not removed from the list.
			if(ae)
			{
				ae.DoAction();
			}
		}
	}
	public void PlayIdle(){
    	Play(idle, WrapMode.Loop, 0.3f, true);
	}
	public void PlayWalk(){
		Play(walk, WrapMode.Loop, 0.3f, true);
	}
	
	public void PlayAttack(){
		if(anim == null)	//usually an infantry bloodied soldier
		{
			return;
		}
		
		// The speed is set before Play so the attack runs at _attackSpeed. If the clip is missing,
		// Play logs a warning and returns false.
		if(anim.GetClip(attack))
		{
	    	anim[attack].speed = _attackSpeed;
		}
    	Play(attack, WrapMode.Loop, 0.3f);
	}

	public void PlaySpecialAttack(){		
		Play(special_attack, WrapMode.Once, 0.3f);		
	}

	public void PlaySpecialAttack2(){
		Play(special_attack2, WrapMode.Once, 0.3f);		
	}

	/// <summary>
	/// Falls back to idle when the cheer name is empty, or when Play fails because there is no
	/// Animation or no such clip.
	/// </summary>
	public void PlayCheer(){    
        if (string.IsNullOrEmpty(cheer))
        {
            PlayIdle();
        }
        else if(!Play(cheer, WrapMode.Loop, 0.3f, true))
        {
            PlayIdle();
        }
	}	
	
	/// <summary>
	/// Returns false, changing nothing, for an empty name, a missing Animation or a missing clip.
	/// Otherwise it returns true.
	/// </summary>
	bool Play(string animName, WrapMode wrap = WrapMode.Loop, float fadeLength = 0.3f, bool randomOffset = false)
	{
        if (string.IsNullOrEmpty(animName))
        {
            return false;
        }
		if(anim == null)
		{
			return false;
		}

			
		if(!anim.GetClip(animName))
		{
			Debug.LogWarning("Animation " + animName + " not found", this);
			return false;
		}
		
		// Leaving the attack clip stops it and forces a zero fade, so the attack never blends into
		// the next clip.
		if(animName != attack && anim.IsPlaying(attack))
		{
			fadeLength = 0;
			anim.Stop(attack);
		}
		
		anim.wrapMode = wrap;
		
		AnimationState state = anim[animName];
		if(randomOffset)
		{
			// A random start time keeps soldiers in a group from moving in lockstep.
			state.time = UnityEngine.Random.Range(0, state.length);
		}
		// The fade is capped at half the clip's length: a 0.3 s fade on a 0.4 s clip becomes 0.2
		// s.
		if(fadeLength >= state.length * 0.5f)
		{
			fadeLength = state.length * 0.5f;
		}
		
		//.05 is to help mask frame rate lag drops
		if(fadeLength > .05f) 
		{
			// StopAll stops every other clip on the Animation as this one takes over.
			anim.CrossFade(animName, fadeLength, PlayMode.StopAll);
		}
		else
		{
			anim.Play(animName, PlayMode.StopAll);
		}
		return true;
    }

	public bool IsIdle()
	{
		return (anim != null && anim.IsPlaying(idle));
	}

	public bool IsWalk()
	{
		return (anim != null && anim.IsPlaying(walk));
	}

	public bool IsAttack()
	{
		return (anim != null && anim.IsPlaying(attack));
	}

	public bool IsSpecialAttack()
	{
		return (anim != null && (anim.IsPlaying(special_attack) || anim.IsPlaying(special_attack2)));
	}

	public bool IsCheering()
	{
		return (anim != null && anim.IsPlaying(cheer));
	}

    /// <summary>
    /// Gives a talent-specific clip only when the unit type maps to a leader index of 0 or more.
    /// Any other unit, or a talent not listed, gets "Special_Attack".
    /// </summary>
    string GetSpecialAttack(TalentTypes talent)
    {
        if (squadMemberAI != null)
        {
            if (LeaderManager.LeaderTypeToIndex(squadMemberAI.unitType) >= 0)
            {
                switch (talent)
                {
                    case TalentTypes.BUCKSHOT: { return "Special_Ability_Buckshot"; }
                    case TalentTypes.TRUE_SHOT: { return "Special_Ability_True_Shot"; }
                    case TalentTypes.SMASH: { return "Special_Smash"; }
                    case TalentTypes.STUN: { return "Special_Stun"; }
                    case TalentTypes.GROGSHOT: { return "Special_Ability_Grogshot"; }
                    case TalentTypes.SHIELD_OTHERS: { return "Special_Ability_Shield_Others"; }
                    case TalentTypes.CURSED_SOIL: { return"Special_Cursed_Lands"; }
                    case TalentTypes.ZOMBIE_POWDER: { return"Special_Zombie_Powder"; }
                    case TalentTypes.FRUIT_BASKET: { return "Special_Ability_Fruit_Basket"; }
                }
            }
        }

        return "Special_Attack";
    }

    /// <summary>
    /// Sets every state's speed to 0. ResumeAnimations sets it back to 1, which also overrides the
    /// attack speed until PlayAttack applies it again.
    /// </summary>
    public void PauseAnimations()
    {
        if (anim == null)
        {
            return;
        }
        foreach (AnimationState state in anim)
        {
            state.speed = 0f;
        }
    }

    public void ResumeAnimations()
    {
        if (anim == null)
        {
            return;
        }
        foreach (AnimationState state in anim)
        {
            state.speed = 1f;
        }
    }

    /// <summary>
    /// The value is only stored; PlayAttack applies it to the attack clip.
    /// </summary>
    public void SetAttackSpeed(float speed)
    {
        _attackSpeed = speed;
    }
}
