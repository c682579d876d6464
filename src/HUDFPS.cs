/*
 * Shows frames per second and used heap memory on an NGUI label. Update adds up a per-frame rate,
 * and a coroutine averages it every frequency seconds, resets the sums and rewrites the label.
 */
using System.Collections;
using UnityEngine;

[AddComponentMenu( "Utilities/HUDFPS" )] 
public class HUDFPS : MonoBehaviour
{
    public float frequency = 0.5f;
    public int nbDecimal = 1;
    private float accum = 0f;
    private int frames = 0;
    private UILabel fpsLabel;
    private string sFPS = string.Empty;
	
    void Start()
    {
        StartCoroutine( FPS() );
    }
	
    void Update()
    {
        // Each frame adds timeScale divided by deltaTime; at timeScale 1 a 0.02-second frame adds
        // 50.
        accum += Time.timeScale / Time.deltaTime;
        ++frames;
    }
	
    IEnumerator FPS()
    {
        while ( true )
        {
            if ( frames > 0 )
            {
                // Calculate fps
                float fps = accum / frames;
                // nbDecimal is clamped to 0..10, so a value of 1 gives the format "f1", and an
                // average of 49.96 shows as "50.0".
                sFPS = fps.ToString( "f" + Mathf.Clamp( nbDecimal, 0, 10 ) );
				
                accum = 0f;
                frames = 0;
				
                UpdateLabel();
            }
			
            yield return new WaitForSeconds( frequency );
        }
    }

    void UpdateLabel()
    {
        if ( fpsLabel == null )
        {
            fpsLabel = gameObject.GetComponent<UILabel>();
        }

        if ( fpsLabel != null )
        {
            // Heap bytes are divided by 1048576 (1024 × 1024) with integer division, so 52,953,088
            // bytes shows as 50.
            fpsLabel.text = Language.Get( "HUD_FPS", "Text" ) + " " + sFPS 
							+ Language.Get( "HUD_MEMORY", "Text" ) + " " + UnityEngine.Profiler.usedHeapSize / 1048576 + " " + Language.Get( "HUD_MEGA_BYTES", "Text" );
        }
    }
}
