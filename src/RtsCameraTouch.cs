using UnityEngine;

/// <summary>
/// Touch input for the RtsCamera: one finger drags the view, two fingers pinch to zoom and twist
/// to rotate. Input is ignored while the camera is frozen or an in-game window is shown.
/// </summary>
[AddComponentMenu("Camera-Control/RtsCamera-Touch")]
public class RtsCameraTouch : MonoBehaviour
{
	public bool WindowVisibleBlock = true;

	public bool AllowMove = true;
	public bool MoveBreaksFollow = true;
	public float MoveSpeed = 0.05f;

	public bool AllowZoom = true;
	public float ZoomSpeed = 0.1f;

	public bool AllowRotate = false;
	public float RotateSpeed = 1f;

	RtsCamera _rtsCamera;

	protected void Start()
	{
		_rtsCamera = gameObject.GetComponent<RtsCamera>();
	}

	protected void Update()
	{
		if (_rtsCamera == null || _rtsCamera.FreezeForThisFrame || _rtsCamera.Freeze)
			return;

		if (WindowVisibleBlock && GUIManager.Instance != null && GUIManager.Instance.AnyInGameWindowVisible())
			return;

		if (Input.touchCount == 1 && AllowMove)
		{
			Touch touch = Input.GetTouch(0);
			if (touch.phase == TouchPhase.Moved)
				Drag(touch.deltaPosition);
		}
		else if (Input.touchCount == 2)
		{
			Touch t0 = Input.GetTouch(0);
			Touch t1 = Input.GetTouch(1);
			if (t0.phase == TouchPhase.Moved || t1.phase == TouchPhase.Moved)
				Pinch(t0.position - t0.deltaPosition, t1.position - t1.deltaPosition, t0.position, t1.position);
		}
	}

	/// <summary>
	/// Moves the view against the finger, scaled by the current distance.
	/// </summary>
	public void Drag(Vector2 delta)
	{
		float scale = MoveSpeed * Mathf.Max(1f, _rtsCamera.Distance) / 10f;
		float dx = -delta.x * scale;
		float dz = -delta.y * scale;
		_rtsCamera.AddToPosition(dx, 0, dz);

		if (Mathf.Abs(dx) > 0.1f || Mathf.Abs(dz) > 0.1f)
		{
			if (TouchManager.onTouchMovesCamera != null)
				TouchManager.onTouchMovesCamera();
			if (MoveBreaksFollow && _rtsCamera.IsFollowing)
				_rtsCamera.EndFollow();
		}
	}

	/// <summary>
	/// Spreading the fingers zooms in, closing them zooms out; a twist turns the camera.
	/// </summary>
	public void Pinch(Vector2 prev0, Vector2 prev1, Vector2 curr0, Vector2 curr1)
	{
		if (AllowZoom)
		{
			float prevDist = (prev0 - prev1).magnitude;
			float currDist = (curr0 - curr1).magnitude;
			_rtsCamera.Distance -= (currDist - prevDist) * ZoomSpeed;
		}

		if (AllowRotate)
		{
			Vector2 prevDir = prev1 - prev0;
			Vector2 currDir = curr1 - curr0;
			float angle = Mathf.Atan2(currDir.y, currDir.x) - Mathf.Atan2(prevDir.y, prevDir.x);
			_rtsCamera.Rotation += angle * Mathf.Rad2Deg * RotateSpeed;
		}
	}
}
