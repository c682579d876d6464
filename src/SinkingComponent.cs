/*
 * Moves its object down by unitsPerSecond each frame and destroys it once it is destroyAfterDelta
 * below its Start height; at the defaults of 0.2 and 1.0 that takes about five seconds.
 */
using UnityEngine;

public class SinkingComponent : MonoBehaviour 
{
    private float startY;
    public float unitsPerSecond = 0.2f;
    public float destroyAfterDelta = 1.0f;

    private void Start()
    {
        if (transform != null)
        {
            startY = transform.position.y;
        }
    }

    private void Update()
    {
        if (gameObject != null && transform != null)
        {
            transform.Translate(-Vector3.up * unitsPerSecond * Time.deltaTime);
            float curY = transform.position.y;
            if (Mathf.Abs(startY - curY) >= destroyAfterDelta)
            {
                Destroy(this.gameObject);
            }
        }
    }


}
