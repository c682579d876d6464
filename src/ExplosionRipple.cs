/*
 * Drives a shockwave effect on a set of materials and shakes the main camera. AddForce writes the
 * blast position and force into each material's _Force vector, stops a running fade and shake, and
 * starts UpdateForce, which steps _ForceTime from 0.75 towards 1. When shakeCamera is set it also
 * starts UpdateShake, which wobbles the RtsCamera offset and restores it afterwards. The last
 * Awake sets the static instance returned by sharedInstance.
 */
using UnityEngine;
using System.Collections;

public class ExplosionRipple : MonoBehaviour {
    private static ExplosionRipple s_Instance;

    public float refreshRate = 0.05f;
    public Material[] materials;
    public float timeInSeconds = 1f;
	private float CameraShakeDuration = 0;
	private float CameraShakeTime = 0;
 	private float CameraShakeForce = 0;
	
    public static ExplosionRipple sharedInstance
    {
        get { return s_Instance; }
    }
    private void Start()
    {
		// Start replaces whatever was set for timeInSeconds with 2.
		this.timeInSeconds = 2f;
    }

    private void Awake() {
        s_Instance = this;
        ToolKit.DontDestroyOnLoad(this.gameObject);
    }
 
	private Vector3 oldCameraPos;
    IEnumerator UpdateShake ()
    {
		if (UpdatingShake == true)
			yield break;
		UpdatingShake = true;
		RtsCamera camera = null;
		if(Camera.main != null)
			camera = Camera.main.GetComponent<RtsCamera>();
		// Without an RtsCamera on the main camera there is nothing to shake, so the flag is
		// cleared and the routine ends.
		if (!camera) { UpdatingShake = false; yield break;}
		oldCameraPos = camera.Offset;
		
		while(this.CameraShakeTime > 0)
		{
			if (Camera.main == null) { UpdatingShake = false; yield break;}
			Vector3 CamPos = camera.Offset;
			// Each frame adds a sine wobble along the camera's up (frequency 20) and right (14)
			// axes to the current offset, scaled by force × (time left / duration)² × 0.01, so it
			// fades quadratically; halfway through, the amplitude is a quarter.
			CamPos += Mathf.Sin(this.CameraShakeTime * 20 )* Camera.main.transform.up *this.CameraShakeForce * Mathf.Pow(this.CameraShakeTime/this.CameraShakeDuration, 2) * 0.01f;
			CamPos += Mathf.Sin(this.CameraShakeTime * 14 ) * Camera.main.transform.right*this.CameraShakeForce * Mathf.Pow(this.CameraShakeTime/this.CameraShakeDuration, 2) * 0.01f;
			camera.Offset = CamPos;
			// Time drains four times faster than real time, so a duration of 1 shakes for about
			// 0.25 s.
			this.CameraShakeTime -= Time.deltaTime * 4;
			yield return null;
		}
		camera.Offset = oldCameraPos;
		UpdatingShake = false;
    }
    bool bRoutineBusy = false;
    private Coroutine forceRoutine;
    private Coroutine shakeRoutine;
    IEnumerator UpdateForce()
    {
        bRoutineBusy = true;
        // With timeInSeconds = 2 and refreshRate = 0.05, the timer steps from 1.5 to 2 by 0.025
        // every 0.05 s, so _ForceTime rises from 0.75 to about 1 over roughly 1 s.
        float timer = 0.75f * this.timeInSeconds;

        while (timer < this.timeInSeconds)
        {
            for (int i = 0; i < materials.Length; ++i)
            {
                if (materials [i] != null)
                    materials[i].SetFloat("_ForceTime", timer / this.timeInSeconds);
            }

            timer += refreshRate * 0.5f;
            yield return new WaitForSeconds(refreshRate);
        }
        bRoutineBusy = false;
    }
	private bool UpdatingShake = false;
    public void AddForce(Vector3 position, float force = 1f, float duration = 1f, bool shakeCamera = true)
    {
		CameraShakeDuration = this.CameraShakeTime = duration;
		CameraShakeForce = force;
        for (int i = 0; i < materials.Length; ++i){
			if (materials[i] != null) materials[i].SetVector("_Force", new Vector4(position.x, position.y, position.z, this.CameraShakeForce));
		}
        
		// A running fade is cut off, and a running shake is stopped with the camera offset put
		// back first, so the new shake starts from the rest position instead of a displaced one.
		if (bRoutineBusy) {
            if(UpdatingShake == true){
				if (shakeRoutine != null) StopCoroutine(shakeRoutine);
				UpdatingShake = false;
				RtsCamera camera = null;
				if(Camera.main != null)
					camera = Camera.main.GetComponent<RtsCamera>();
				if(camera) camera.Offset = oldCameraPos;
			}
            if (forceRoutine != null) StopCoroutine(forceRoutine);
            bRoutineBusy = false;
        }
        
        
        forceRoutine = StartCoroutine(UpdateForce());
		this.CameraShakeTime = this.CameraShakeDuration;
		if(shakeCamera)
			shakeRoutine = StartCoroutine(UpdateShake());
    }
}
