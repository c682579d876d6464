/*
 * Turns mouse and keyboard input into changes to the goal values of the RtsCamera on the same
 * object. Scroll zooms, the pan keys or pan button pan through AddToPosition, the orbit button
 * tilts and rotates, and the cursor at a screen edge pushes the view. Nothing happens while the
 * camera is frozen or, if enabled, while an in-game window is open. While input is active, the
 * camera's dampening rates go up to 12; otherwise they go back to the values copied in Start.
 */
using UnityEngine;
using DeltaDNA;

[AddComponentMenu("Camera-Control/RtsCamera-Mouse")]
public class RtsCameraMouse : MonoBehaviour
{
	public KeyCode MousePanButton;
	public KeyCode MouseOrbitButton;

	public bool WindowVisibleBlock = true;
	public bool AllowScreenEdgeMove;
	public bool ScreenEdgeMoveBreaksFollow;
	public int ScreenEdgeBorderWidth;
	public float MoveSpeed;

	public bool AllowPan;
	public bool PanBreaksFollow;
	public float PanSpeed;

	public string RotateInputAxis = "Mouse X";
	public bool AllowRotate;
	public float RotateSpeed;

	public string TiltInputAxis = "Mouse Y";
	public bool AllowTilt;
	public float TiltSpeed;

	public string ZoomInputAxis = "Mouse ScrollWheel";
	public bool AllowZoom;
	public float ZoomSpeed;

	public KeyCode PanKey1 = KeyCode.LeftShift;
	public KeyCode PanKey2 = KeyCode.RightShift;

	RtsCamera _rtsCamera;

	float MoveDampening;
	float RotationDampening;
	float ZoomDampening;
	float TiltDampening;

	protected void Reset()
	{
		MousePanButton = KeyCode.Mouse1;
		MouseOrbitButton = KeyCode.Mouse2;

		AllowScreenEdgeMove = true;
		ScreenEdgeMoveBreaksFollow = true;
		ScreenEdgeBorderWidth = 4;
		MoveSpeed = 30f;

		AllowPan = true;
		PanBreaksFollow = true;
		PanSpeed = 50f;

		PanKey1 = KeyCode.LeftShift;
		PanKey2 = KeyCode.RightShift;

		AllowRotate = true;
		RotateSpeed = 360f;

		AllowTilt = true;
		TiltSpeed = 200f;

		AllowZoom = true;
		ZoomSpeed = 500f;

		MoveDampening = 5f;
		RotationDampening = 5f;
		ZoomDampening = 5f;
		TiltDampening = 5f;

		RotateInputAxis = "Mouse X";
		TiltInputAxis = "Mouse Y";
		ZoomInputAxis = "Mouse ScrollWheel";
	}

	protected void Start()
	{
		// Starts disabled, so Update runs only once the component is enabled again; the camera's
		// dampening is copied here so it can be restored after input ends.
		enabled = false;
		_rtsCamera = gameObject.GetComponent<RtsCamera>();
		if (_rtsCamera)
		{
			MoveDampening = _rtsCamera.MoveDampening;
			RotationDampening = _rtsCamera.RotationDampening;
			ZoomDampening = _rtsCamera.ZoomDampening;
			TiltDampening = _rtsCamera.TiltDampening;
		}
	}

	protected void Update()
	{
		if (_rtsCamera == null || _rtsCamera.FreezeForThisFrame || _rtsCamera.Freeze)
			return;

		if (WindowVisibleBlock)
		{
			if (GUIManager.Instance.AnyInGameWindowVisible())
				return;
		}

		// With smoothing on, input is not scaled by time: each frame's raw axis value moves the
		// goal and RtsCamera eases toward it. Without smoothing, dt is the real frame time capped
		// at 0.1 s.
		var dt = 1f;

		if (!_rtsCamera.Smoothing)
			dt = Mathf.Min(0.1f, RealTime.deltaTime);

		var userInput = false;
		var panning = false;

		if (AllowZoom)
		{
			var zoom = Input.GetAxisRaw(ZoomInputAxis);

			// A positive scroll lowers Distance, and RtsCamera then clamps it to
			// MinDistance..MaxDistance.
			_rtsCamera.Distance -= zoom * ZoomSpeed*dt;
			if (Mathf.Abs(zoom) > Mathf.Epsilon)
				userInput = true;
		}

		if (AllowPan)
		{
			if (Input.GetKey(PanKey1) || Input.GetKey(PanKey2) || Input.GetKey(MousePanButton))
			{
				var panX = Mathf.Clamp(Input.GetAxisRaw("Mouse X") , -1,1);
				var panZ = Mathf.Clamp(Input.GetAxisRaw("Mouse Y"), -1, 1);

				// The mouse delta is clamped to ±1 before scaling and the step to ±3 after, so at
				// PanSpeed 50 and dt 1 any delta of 0.06 or more gives the full 3 units; the sign
				// is inverted.
				var panDx = Mathf.Clamp(-1 * panX * PanSpeed * dt, -3, 3);
				var panDz = Mathf.Clamp(-1 * panZ * PanSpeed * dt, -3, 3);
		
				_rtsCamera.AddToPosition(panDx, 0, panDz);

				// With the left button also held, a step above 0.1 on either axis notifies the
				// touch listener, if one is set.
				if (Input.GetMouseButton(0))
				{
					if (Mathf.Abs(panDx) > 0.1f ||
					Mathf.Abs(panDz) > 0.1f)
					{
						if (TouchManager.onTouchMovesCamera != null)
						{
							TouchManager.onTouchMovesCamera();
						}
					}
				}


				if (Mathf.Abs(panDx) > Mathf.Epsilon || Mathf.Abs(panDz) > Mathf.Epsilon)
				 userInput = true;

				if (PanBreaksFollow)
				{
					// Only a step above 0.801 ends a follow, so slight pointer motion while
					// panning keeps it.
					const float moveBreakThreshold = 0.801f;
					if (Mathf.Abs(panDx) > moveBreakThreshold ||
						Mathf.Abs(panDz) > moveBreakThreshold)
					{
						_rtsCamera.EndFollow();
					}
				}

				panning = true;
			}
		}

		// Orbiting is skipped in any frame where panning happened.
		if (!panning && Input.GetKey(MouseOrbitButton))
		{
			if (AllowTilt)
			{
				var tilt = Input.GetAxisRaw(TiltInputAxis);
				_rtsCamera.Tilt -= tilt * TiltSpeed * dt;
				if (Mathf.Abs(tilt) > Mathf.Epsilon)
					userInput = true;
			}

			if (AllowRotate)
			{
				var rotate = Input.GetAxisRaw(RotateInputAxis);
				_rtsCamera.Rotation += rotate * RotateSpeed * dt;
				if (Mathf.Abs(rotate) > Mathf.Epsilon)
					userInput = true;
			}
		}

		// Holding either button counts as input even without motion, which keeps the fast
		// dampening for the whole hold.
		if (Input.GetKey(MouseOrbitButton) || Input.GetMouseButton(0)) userInput = true;
		// hack to allow smooth camera motion on iPad
		if (userInput) {
			_rtsCamera.MoveDampening = 12f;
			_rtsCamera.RotationDampening = 12f;
			_rtsCamera.ZoomDampening = 12f;
			_rtsCamera.TiltDampening = 12f;
		} else {
			_rtsCamera.MoveDampening = MoveDampening;
			_rtsCamera.RotationDampening = RotationDampening;
			_rtsCamera.ZoomDampening = ZoomDampening;
			_rtsCamera.TiltDampening = TiltDampening;
		}

		if (AllowScreenEdgeMove)
		{
			// Runs only when not following, or when edge moves may end a follow. Each axis checks
			// one edge at a time, so a corner moves diagonally, and RtsCamera turns the push by
			// its yaw.
			if (!_rtsCamera.IsFollowing || ScreenEdgeMoveBreaksFollow)
			{
				var screenMoved = false;
				if (Input.mousePosition.y > Screen.height - ScreenEdgeBorderWidth)
				{
					screenMoved = true;
					_rtsCamera.AddToPosition(0, 0, MoveSpeed);
				}
				else if (Input.mousePosition.y < ScreenEdgeBorderWidth)
				{
					screenMoved = true;
					_rtsCamera.AddToPosition(0, 0, -1 * MoveSpeed);
				}

				if (Input.mousePosition.x > Screen.width - ScreenEdgeBorderWidth)
				{
					screenMoved = true;
					_rtsCamera.AddToPosition(MoveSpeed, 0, 0);
				}
				else if (Input.mousePosition.x < ScreenEdgeBorderWidth)
				{
					screenMoved = true;
					_rtsCamera.AddToPosition(-1 * MoveSpeed, 0, 0);
				}

				if (screenMoved)
				{
					if (_rtsCamera.IsFollowing && ScreenEdgeMoveBreaksFollow)
						_rtsCamera.EndFollow();
				}
			}
		}
	}
}
