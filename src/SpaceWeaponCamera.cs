/*
 * Runs a one-shot camera cut scene when a space weapon consumable is dropped, through one
 * scene-wide instance. StartCutScene starts a coroutine that caches and disables the main camera
 * and shows this camera. The coroutine moves this object so the view lines up with the drop point,
 * fires the animator, and waits for the animator to begin its transition. It then freezes game
 * time and input until the animator returns to Idle. RestoreMainCam undoes all of this. It runs at
 * the end of the coroutine, on OnDestroy, or when called from outside, and the spaceCutSceneActive
 * flag makes repeated calls harmless. Last, the consumable's ActionFinalize runs.
 */
using UnityEngine;
using System.Collections;

public class SpaceWeaponCamera : MonoBehaviour
{
    public Camera spaceWeaponCamera;
    public Animator cutSceneAnimator;
    /// <summary>
    /// True only between the coroutine's start of a cut scene and RestoreMainCam. It blocks a
    /// second cut scene and makes RestoreMainCam do nothing when no cut scene is running.
    /// </summary>
    protected bool spaceCutSceneActive;
    /// <summary>
    /// Only the most recent consumable is kept, and it is the one finalized when the coroutine
    /// ends.
    /// </summary>
    protected PlaceableItem currentConsumable;

    // Cached camera for proper resume after cut scene back to old camera instead from Camera.main
    private Camera currentCamera;
    private float oldFixedTimeDelta;
    /// <summary>
    /// Set in Awake and again just before time is frozen. RestoreMainCam writes this value back to
    /// Time.timeScale.
    /// </summary>
    private float oldTimeScale;

    // Camera returns to main camera when reaching the end of frame
    private WaitForEndOfFrame frameEnd;

    /// <summary>
    /// A second instance destroys its own GameObject, so Instance keeps pointing at the first one.
    /// </summary>
    private static SpaceWeaponCamera m_instance;
    public static SpaceWeaponCamera Instance { get { return m_instance; } }

    private void CreateSingleton()
    {
        if (m_instance != null)
        {
            Destroy(gameObject);
            return;
        }

        m_instance = this;
    }

    private void Awake()
    {
        CreateSingleton();

        if (spaceWeaponCamera == null)
        {
            spaceWeaponCamera = GetComponentInChildren<Camera>();
        }

        if (cutSceneAnimator == null)
        {
            cutSceneAnimator = GetComponent<Animator>();
        }

        oldFixedTimeDelta = Time.fixedDeltaTime;
        oldTimeScale = Time.timeScale;

        // Cached once and reused by the polling loop, so no new yield object is created each
        // frame.
        frameEnd = new WaitForEndOfFrame();
    }

    internal void StartCutScene(Vector3 consumablePos, PlaceableItem consumableScript)
    {
        // StartCoroutine runs the coroutine up to its first yield at once. So when the camera and
        // animator exist, the flag is already true when this call returns, and a second call is
        // ignored.
        if (spaceCutSceneActive) return;

        currentConsumable = consumableScript;
        StartCoroutine(SpaceWeaponCutScene(consumablePos));
    }

    private void OnDestroy()
    {
        // Make sure the main camera is restored if in some error switches to another scene even when cut scene is going on
        RestoreMainCam();
    }

    internal void RestoreMainCam()
    {
        // Returning early keeps OnDestroy and the coroutine's own cleanup from undoing a state
        // that was never changed.
        if (!spaceCutSceneActive) return;

        spaceCutSceneActive = false;

        // If the cut scene ends before the coroutine saves the time scale, this restores the value
        // captured in Awake or in the previous cut scene.
        Time.timeScale = oldTimeScale;
        if(RaidManager.Instance != null)
        {
            RaidManager.Instance.bulletTimePause = false;
        }
        if (TouchManager.Instance)
            TouchManager.Instance.SetEnabled(true);

        // Enable previous camera if one was activated
        if (currentCamera) currentCamera.enabled = true;

        // Deactivate stuff
        if (spaceWeaponCamera != null)
            NGUITools.SetActive(spaceWeaponCamera.gameObject, false);

        if (cutSceneAnimator != null)
            cutSceneAnimator.enabled = false;

        StopCoroutine(SpaceWeaponCutScene(Vector3.zero));
    }

	/*
	 * SpaceWeaponCutScene is a long coroutine that adds animation and waits for the end of the animation
	 * 
	 * @param   consumablePos    position of the drop
	 */
    private IEnumerator SpaceWeaponCutScene(Vector3 consumablePos)
    {
        // Without both the camera and the animator, the whole cut scene is skipped, but the
        // consumable is still finalized below.
        if(spaceWeaponCamera != null && cutSceneAnimator != null)
        {
            spaceCutSceneActive = true;

            // Cache the active camera
            currentCamera = Camera.main;

            NGUITools.SetActive(spaceWeaponCamera.gameObject, true);

            // Disable camera if one available
            if (currentCamera != null) currentCamera.enabled = false;

            //Position space camera 
            if(spaceWeaponCamera != null)
            {
                Vector3 camForward = Vector3.one;
                Vector3 offSet = Vector3.zero;

                camForward = transform.forward;
                // Casts a ray through the centre of this camera's view to find where it currently
                // looks on the ground.
                Ray cameraRay = spaceWeaponCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, spaceWeaponCamera.nearClipPlane));
                RaycastHit hitGround;
                // If the ray hits nothing, hitGround keeps its default value, so its point is the
                // world origin.
                Physics.Raycast(cameraRay, out hitGround, Mathf.Infinity, ToolKit.GroundLayerMask);

                // For example, if the view centre hits (10,0,5) and the drop is at (20,0,5), the
                // offset is (10,15,9): 10 units sideways, 15 up and 9 along z.
                offSet = consumablePos - hitGround.point + new Vector3(0f, 15f, 9f);

                transform.position += offSet;
            }

            float waitingTime = 0f;
            if(cutSceneAnimator != null)
            {
                RuntimeAnimatorController ac = cutSceneAnimator.runtimeAnimatorController;	//Get Animator controller
                if (ac != null)
                {
                    for (int i = 0; i < ac.animationClips.Length; i++)                //For all animations
                    {
                        if (ac.animationClips[i].name == "SpaceWeaponCutscene")        //If it has the same name as your clip
                        {
                            waitingTime = ac.animationClips[i].length;
                            break;
                        }
                    }
                }
                cutSceneAnimator.enabled = true;
                cutSceneAnimator.SetTrigger("Start");

            }

            // Polls each frame until layer 0 starts a transition after the "Start" trigger. The
            // loop also ends if the animator is gone or play mode stops.
            while(Application.isPlaying && cutSceneAnimator != null && !cutSceneAnimator.IsInTransition(0))
            {
                yield return null;
            }

            //Check
            if(this == null)
            {
                // A destroyed Unity object compares equal to null, so this restores the main
                // camera and stops instead of freezing time for an object that no longer exists.
                RestoreMainCam();
                yield break;
            }
            AudioManager.sharedInstance.PlaySound("space_weapon_cutscene", true);
            if(RaidManager.Instance != null)
            {
                RaidManager.Instance.bulletTimePause = true;
            }
            
            // Saved right before freezing so that RestoreMainCam returns the scale that was active
            // when the cut scene began.
            oldTimeScale = Time.timeScale;
            // With the time scale at 0, WaitForSeconds would not advance, which is why the loop
            // below waits for frame ends instead.
            Time.timeScale = 0f;
            if(TouchManager.Instance != null)
            {
                TouchManager.Instance.SetEnabled(false);
            }
            bool animPlaying = true;
            float startTime = Time.realtimeSinceStartup;
            // Ends when layer 0 is back in the "Idle" state and not transitioning, or when the
            // animator is gone.
            while(Application.isPlaying && animPlaying == true)
            {
                if(cutSceneAnimator != null )
                {
                    if(cutSceneAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle")
                        && !cutSceneAnimator.IsInTransition(0))
                    {
                        animPlaying = false;
                    }
                }
                else
                {
                    animPlaying = false;
                }
                // WaitForEndOfFrame still resumes while time is frozen, so the check runs once per
                // rendered frame.
                yield return frameEnd;
            }
         
            // Skipped if RestoreMainCam already ran, for example when it was called from outside
            // during the animation.
            if (spaceCutSceneActive)
                RestoreMainCam();
            yield return null;
        }

        // This runs even when the cut scene was skipped for a missing camera or animator, so the
        // consumable always completes unless this component was destroyed.
        if (this != null && currentConsumable != null)
        {
            currentConsumable.ActionFinalize();
        }

    }
}
