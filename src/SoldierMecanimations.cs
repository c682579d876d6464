/*
 * Drives a soldier through a Mecanim Animator using triggers, and also runs the soldier's firing
 * loop. PlayAttack starts a Task coroutine that fires the projectile action and its sound at the
 * action's delay for as long as the tracked state stays ATTACK. Start finds the Animator on this
 * object, its parent or its children, fills empty state names, hashes them and reads matching clip
 * lengths from the controller. The Is queries answer from the private _currentAnimation field, not
 * from the Animator's real state. So every path that changes the animation must also update that
 * field.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Experimental.Director;

public class SoldierMecanimations : MonoBehaviour, ISoldierAnimation {
    /// <summary>
    /// Logical states kept in _currentAnimation; the Animator itself is moved by triggers, not by
    /// these values.
    /// </summary>
    enum SoldierAnimations : int
    {
        IDLE = 0,
        WALK,
        ATTACK,
        CHEER,
        SPECIAL_ATTACK
    }

    public string walk;
    public string idle;
    public string attack;
    public string special_attack;
    public string special_attack2;
    public string cheer;
    public SquadMemberAI squadMemberAI;
    public bool bAutoFill;

    public Animator anim;

    /// <summary>
    /// Starts as IDLE, the enum's zero value, before Start runs.
    /// </summary>
    private SoldierAnimations _currentAnimation;

    public float AttackSpeed = 1.0f;

    public ActionFireProjectile _FireAction;
    public ActionSpawnSound _FireSound;

    //NOTE: You cannot use the Hashed Anim Names if playing with triggers in the animators...you'll need to make them all the same.
    private float walkStateLength = 1.0f;
    private float idleStateLength = 1.0f;
    /// <summary>
    /// Each length stays at 1 second when no controller clip matches. attackStateLength decides how
    /// long Attack waits before forcing Idle.
    /// </summary>
    private float attackStateLength = 1.0f;
    private float cheerStateLength = 1.0f;

    public List<AnimEvent> AnimationStructList = new List<AnimEvent>();

    /// <summary>
    /// Holds at most one attack coroutine; each new PlayAttack stops the old one before starting
    /// another.
    /// </summary>
    Task _attackRoutine = null;

    private int walkStateHash;
    private int idleStateHash;
    private int attackStateHash;
    private int specialAttack1StateHash;
    private int specialAttack2StateHash;
    private int cheerStateHash;

    private int barrelRollStateHash;

    void Start () { 

        squadMemberAI = GetComponent<SquadMemberAI>();
		
        anim = GetComponent<Animator>();
        if (anim == null && transform.parent != null)
        {
            anim = transform.parent.GetComponent<Animator>();
        }
        if (anim == null)
        {
            anim = GetComponentInChildren<Animator>();
        }


        SetAnimHashes();
        PlayIdle();
    }

    void SetAnimHashes()
    {
        if (walk == string.Empty)
        {
            // The walk default here is "Run".
            walk = "Run";
        }

        if (idle == string.Empty)
        {
            idle = "Idle";
        }

        if (attack == string.Empty)
        {
            attack = "Attack1";
        }

        if (cheer == string.Empty)
        {
            cheer = "Cheer";
        }

        if (cheer == string.Empty)
        {
            cheer = "Cheer";
        }


        walkStateHash = Animator.StringToHash(walk);
        idleStateHash = Animator.StringToHash(idle);
        attackStateHash = Animator.StringToHash(attack);
        cheerStateHash = Animator.StringToHash(cheer);

        if (anim != null)
        {
            RuntimeAnimatorController c = anim.runtimeAnimatorController;
            if (c != null)
            {
                if (c.animationClips != null)
                {
                    // The match is a case-sensitive substring test against the lowercased state
                    // name. "Idle" matches a clip named "soldier_idle" but not "Soldier_Idle".
                    // When several clips match, the last one wins.
                    for (int i = 0; i < c.animationClips.Length; ++i)
                    {
                        if(c.animationClips[i].name.Contains(walk.ToLower()))
                        {
                            walkStateLength = c.animationClips[i].length;
                        }
                        if(c.animationClips[i].name.Contains(idle.ToLower()))
                        {
                            idleStateLength = c.animationClips[i].length;
                        }
                        if(c.animationClips[i].name.Contains(attack.ToLower()))
                        {
                            attackStateLength = c.animationClips[i].length;
                        }
                        if(c.animationClips[i].name.Contains(cheer.ToLower()))
                        {
                            cheerStateLength = c.animationClips[i].length;
                        }
                    }
                }
                else if (gameObject != null)
                {
                    Debug.LogWarning("Could not find animation clips for " + gameObject.name);
                }
            }
            else if (gameObject != null)
            {
                Debug.LogWarning("Could not find Animator for " + gameObject.name);
            }
        }
    }

    /// <summary>
    /// Each pass triggers the attack, fires, plays the sound, then waits. The loop ends when the
    /// state leaves ATTACK, the component is destroyed, the target is lost or the soldier dies.
    /// </summary>
    IEnumerator Attack()
    {
        if(_FireAction == null)
        {
            yield break;
        }

        while(_currentAnimation == SoldierAnimations.ATTACK)
        {
            // Uses Unity's destroyed-object equality, so the loop stops once this component is
            // gone.
            if(this == null)
            {
                yield break;
            }

            if(_FireAction.HasTarget == false || squadMemberAI.isAlive == false)
            {
                // Resets the state to IDLE so the Is queries and the next PlayAttack see no
                // attack. No Idle trigger is sent here.
                _currentAnimation = SoldierAnimations.IDLE;
                _attackRoutine.Stop();
                yield break;
            }

            if (anim)
            {
                anim.SetTrigger("Attack");
            }
            _FireAction.Do();

            if(_FireSound != null)
            {
                _FireSound.Do();
            }

            // With a 0.5 s delay and a 1 s clip, it waits 0.5 s and fires again. With a 2 s delay
            // and a 0.8 s clip, it waits 0.8 s, forces Idle, and waits the remaining 1.2 s.
            if(_FireAction.Delay <= attackStateLength)
            {
                yield return Yielders.Get(_FireAction.Delay);
            }
            else
            {
                yield return Yielders.Get(attackStateLength);
                if (anim)
                {
                    anim.ResetTrigger("Walk");
                    anim.ResetTrigger("Attack");

                    anim.SetTrigger("Idle");
                }
                yield return Yielders.Get(_FireAction.Delay - attackStateLength);
            }
        }
    }

    public void PlayIdle(){

        if(anim == null){ return; }

        _currentAnimation = SoldierAnimations.IDLE;

        // The other triggers are reset first, so a queued one cannot fire a stale transition after
        // this call.
        anim.ResetTrigger("Walk");
        anim.ResetTrigger("Attack");

        anim.SetTrigger("Idle");

    }
    public void PlayWalk(){

        if(anim == null){ return; }

        _currentAnimation = SoldierAnimations.WALK;

        anim.ResetTrigger("Idle");
        anim.ResetTrigger("Attack");

        // Plays walk on layer 0 from a random normalized time between 0 and 1, so soldiers don't
        // step in sync.
        anim.Play(walk, 0, UnityEngine.Random.Range(0f, 1f));
    }
    
    public void PlayAttack(){

        if(anim == null){ return; }

        // A repeat call during an attack keeps the running coroutine and its firing rhythm.
        if(_currentAnimation == SoldierAnimations.ATTACK)
        {
            return;
        }

        // The integer Range excludes 3, so this picks variant 0, 1 or 2.
        anim.SetInteger("AttackAnimation", UnityEngine.Random.Range(0, 3));

        anim.ResetTrigger("Idle");
        anim.ResetTrigger("Walk");

        _currentAnimation = SoldierAnimations.ATTACK;

        if(_attackRoutine != null)
        {
            _attackRoutine.Stop();
        }

        // Wrapped in a Task so it can be stopped from here or from inside Attack.
        _attackRoutine = new Task(Attack(), true);
    }

    public void PlaySpecialAttack(){
    }

    public void PlaySpecialAttack2(){
    }

    public void PlayCheer(){

        if(anim == null){ return; }

        anim.ResetTrigger("Idle");
        anim.ResetTrigger("Walk");
        anim.ResetTrigger("Attack");

        // Cheering uses the "Victory" trigger; the cheer name and hash are not used to play it.
        anim.SetTrigger("Victory");

        _currentAnimation = SoldierAnimations.CHEER;
    }	

    bool IsPlaying(int hash)
    {
        // Reads only layer 0's current state; needs anim to be set.
        return(anim.GetCurrentAnimatorStateInfo(0).fullPathHash == hash);
    }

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
                    case TalentTypes.CURSED_SOIL: { return "Special_Cursed_Lands"; }
                    case TalentTypes.ZOMBIE_POWDER: { return "Special_Zombie_Powder"; }
                    case TalentTypes.FRUIT_BASKET: { return "Special_Ability_Fruit_Basket"; }
                }
            }
        }

        return "Special_Attack";
    }

    public bool IsIdle() {
        return (_currentAnimation == SoldierAnimations.IDLE);
    }

    public bool IsWalk() {
        return (_currentAnimation == SoldierAnimations.WALK);
    }

    public bool IsAttack() {
        return (_currentAnimation == SoldierAnimations.ATTACK);
    }

    public bool IsSpecialAttack() {
        return (_currentAnimation == SoldierAnimations.SPECIAL_ATTACK);
    }

    public bool IsCheering() {
        return (_currentAnimation == SoldierAnimations.CHEER);
    }
    public void PauseAnimations()
    {
    }
    public void ResumeAnimations()
    {
    }
    public void SetAttackSpeed(float speed)
    {
    }

    /// <summary>
    /// With randomOffset, it jumps to the hash at a random normalized time on layer -1, with no
    /// fade. Otherwise the fade is capped at half the length of the current state, not the target
    /// state.
    /// </summary>
    bool Play(int animHash, float fadeLength = 0.3f, bool randomOffset = false)
    {
        if (anim == null)
        {
            return false;
        }

        if (animHash != attackStateHash && IsPlaying(attackStateHash))
        {
            fadeLength = 0;
            ((DirectorPlayer)anim).Stop();
        }

        AnimatorStateInfo state = anim.GetCurrentAnimatorStateInfo(0);

        if (randomOffset)
        {
            float randN = UnityEngine.Random.Range(0f, 1f);
            anim.Play(animHash, -1, randN);
            return true;
        }
        if (fadeLength >= state.length * 0.5f)
        {
            fadeLength = state.length * 0.5f;
        }

        //.05 is to help mask frame rate lag drops
        if (fadeLength > .05f)
        {
            anim.CrossFade(animHash, fadeLength);
        }
        else
        {
            anim.Play(animHash);
        }
        return true;
    }
}
