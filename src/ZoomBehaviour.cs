/*
 * Turns two-finger pinches and the mouse scroll wheel into one zoom step per call; a pinch becomes
 * -1, 0 or 1 and is smoothed across calls in m_PrevPinch.
 */
using UnityEngine;

public class ZoomBehaviour
{
    private float m_PrevPinch;

    private Vector2 prevDist = new Vector2(0f, 0f);

    private Vector2 curDist = new Vector2(0f, 0f);

    public int ZoomSpeed = 300;

    public float varianceInDistances = 10f;

    public float minPinchSpeed = 12f;

    private float touchDelta;

    private float speedTouch0;

    private float speedTouch1;

    public float m_SpeedFactorAtMin = 0.3f;

    public float HandlePinch(float deltaTime = 0.1f)
    {
        float value = 0f;
        if (Input.touchCount == 2 && Input.GetTouch(0).phase == TouchPhase.Moved && Input.GetTouch(1).phase == TouchPhase.Moved)
        {
            curDist = Input.GetTouch(0).position - Input.GetTouch(1).position;
            prevDist = (Input.GetTouch(0).position - Input.GetTouch(0).deltaPosition) - (Input.GetTouch(1).position - Input.GetTouch(1).deltaPosition);
            touchDelta = curDist.magnitude - prevDist.magnitude;
            speedTouch0 = Input.GetTouch(0).deltaPosition.magnitude / Input.GetTouch(0).deltaTime;
            speedTouch1 = Input.GetTouch(1).deltaPosition.magnitude / Input.GetTouch(1).deltaTime;
            // Both fingers must move faster than minPinchSpeed per second and the gap must change
            // by more than varianceInDistances; a shrink of 15 with variance 10 gives -1.
            if ((touchDelta + varianceInDistances) < 0f && speedTouch0 > minPinchSpeed && speedTouch1 > minPinchSpeed)
            {
                value = -1f;
            }
            if ((touchDelta - varianceInDistances) > 0f && speedTouch0 > minPinchSpeed && speedTouch1 > minPinchSpeed)
            {
                value = 1f;
            }
        }
        float num2 = value * 0.07f;
        // A steady pinch of 1 converges toward 0.07 here, and after release the value halves on
        // each call.
        m_PrevPinch = (m_PrevPinch + num2) * 0.5f;
        float axis = Input.GetAxis("Mouse ScrollWheel");
        float num3 = (axis * 16f) * ((float)ZoomSpeed) * deltaTime;
        num3 += (m_PrevPinch * 10f) * deltaTime;
        // Example: scroll 0.1 with ZoomSpeed 300 and deltaTime 0.1 gives 48, clamped to 5.
        return Mathf.Clamp(num3, -5f, 5f);
    }
}
