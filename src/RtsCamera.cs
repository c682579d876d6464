/*
 * Drives an orbiting strategy-game camera around a ground point. The public LookAt, Distance,
 * Rotation and Tilt are goal values that input code edits, for example through AddToPosition. Each
 * frame, Update clamps those goals to the bounds and limits, then eases the stored current values
 * toward them. The eased point lives on a hidden sphere, and the camera sits at that point plus a
 * rotated backward offset of the eased distance. Setup runs in a coroutine started by Start; it
 * waits for the level loader and reads the starting values back from the camera pose, and only
 * then does Update run.
 */
using System;
using System.Collections;
using UnityEngine;

[AddComponentMenu("Camera-Control/RtsCamera")]
[RequireComponent(typeof(RtsCameraMouse))]
[RequireComponent(typeof(RtsCameraTouch))]
public class RtsCamera : MonoBehaviour
{
	/// <summary>
	/// Set in Start only for the component whose camera is Camera.main; JumpTo writes distance and
	/// tilt through this field.
	/// </summary>
	public static RtsCamera instance;

	public Vector3 LookAt = Vector3.zero;
	public Vector3 Offset = Vector3.zero;
	public float Distance;//距离
	public float Rotation;//旋转
	public float Tilt;//倾角

	/// <summary>
	/// When false, Update derives Tilt from Distance every frame, so direct edits to Tilt are
	/// overwritten.
	/// </summary>
	public bool doNotUseDistanceBasedTilt;

	public bool DistanceDependantSpeed = true;
	public float MinimumCoefficient = 1f;
	public float MaximumCoefficient = 1f;

	//拖动速度 角度 层级 倾角 阻尼系数
	public bool Smoothing;
	/// <summary>
	/// Per-second rates that Update multiplies by dt to get its Lerp factor; RtsCameraMouse raises
	/// them to 12 during input, and since Lerp clamps its factor to 1, a 0.1 s frame at rate 12
	/// reaches the goal at once.
	/// </summary>
	public float MoveDampening;
	public float ZoomDampening;
	public float RotationDampening;
	public float TiltDampening;
	public float DampeningCoeffWhenMoving = 4f;

	//拖动上下左右边界
	public Vector3 MinBounds;
	public Vector3 MaxBounds;

	//拖动上下左右碰撞体边界
	public BoxCollider ColliderBounds;

	public float MinDistance;
	public float MaxDistance;
	public float MinTilt;
	public float MaxTilt;

	/// <summary>
	/// Distance at which distance-based tilt reaches MaxTilt: set to min(MaxDistance, 50) during
	/// setup and raised to at least MinDistance + 1, so the division in Update never has a zero or
	/// negative divisor.
	/// </summary>
	protected float maxTiltDistance;
	protected float tiltMagnitude;

	/// <summary>
	/// When set, takes priority over the physics lookup in GetHeightAt; receives world x and z and
	/// returns a height.
	/// </summary>
	public Func<float, float, float> GetTerrainHeight;
	public bool TerrainHeightViaPhysics;
	public LayerMask TerrainPhysicsLayerMask;
	public float LookAtHeightOffset = 0;

	public bool TargetVisbilityViaPhysics;
	public LayerMask TargetVisibilityIgnoreLayerMask;

	public bool collisionEnabled = true;
	public LayerMask collisionMask = 0;

	public bool FollowBehind;
	public float FollowRotationOffset;

	public Action<Transform> OnBeginFollow;
	public Action<Transform> OnEndFollow;

	public bool ShowDebugCameraTarget;
	[HideInInspector]
	public bool FreezeForThisFrame;
	[HideInInspector]
	public bool Freeze;

	Vector3 _initialLookAt;
	float _initialDistance;
	float _initialRotation;
	float _initialTilt;

	/// <summary>
	/// Eased values actually applied to the camera; they trail the public goal values while
	/// Smoothing is on.
	/// </summary>
	float _currDistance;
	float _currRotation;
	float _currTilt;

	/// <summary>
	/// Pan movement gathered from AddToPosition during a frame; Update applies it once, turned by
	/// Rotation, then zeroes it, and a freeze discards it.
	/// </summary>
	Vector3 _moveVector;

	/// <summary>
	/// Hidden sphere whose position is the eased look point; made by CreateTarget and destroyed in
	/// OnDestroy.
	/// </summary>
	GameObject _target;
	Transform _targetTransform;
	MeshRenderer _targetRenderer;

	Transform _followTarget;

	public float CurrDistance
	{
		get
		{
			return _currDistance;
		}
		set
		{
			_currDistance = value;
		}
	}

	Camera _camera;
	Rigidbody _rigidbody;

	Transform mTrans;

	/// <summary>
	/// Stays false until InitCameraValues ends, which keeps Update from using the target before it
	/// exists.
	/// </summary>
	bool Initialized = false;

	public Transform cachedTransform
	{
		get
		{
			if (mTrans == null)
			{
				mTrans = transform;
			}
			return mTrans;
		}
	}

	//into 15 out 60
	public float zoomFactor
	{
		get
		{
			// Maps CurrDistance linearly, so 15 gives 0 and 60 gives 1; for example, 37.5 gives
			// 22.5 / 45 = 0.5. The result is not clamped, so distances outside that span give
			// values below 0 or above 1.
			var minZoom = 15f;
			var maxZoom = 60f;
			var len = CurrDistance - minZoom;
			var range = maxZoom - minZoom;
			return len / range;
		}
	}

	protected void Reset()
	{
		Smoothing = true;
		LookAtHeightOffset = 0f;
		TerrainHeightViaPhysics = false;
		TerrainPhysicsLayerMask = ~0;
		GetTerrainHeight = null;
		TargetVisbilityViaPhysics = false;
		TargetVisibilityIgnoreLayerMask = 0;
		LookAt = new Vector3(0, 0, 0);
		MoveDampening = 5f;

		// With a collider, it is enabled just long enough to read its world bounds, because a
		// disabled collider reports empty bounds, then disabled again.
		if (!ColliderBounds)
		{
			MinBounds = new Vector3(-100, -100, -100);
			MaxBounds = new Vector3(100, 100, 100);
		}
		else
		{
			ColliderBounds.enabled = true;
			MinBounds = ColliderBounds.bounds.min;
			MaxBounds = ColliderBounds.bounds.max;
			ColliderBounds.enabled = false;
		}

		Distance = 16f;
		MinDistance = 8f;
		MaxDistance = 32f;
		ZoomDampening = 5f;

		Rotation = 0;
		RotationDampening = 5f;

		Tilt = 45;
		MinTilt = 30;
		MaxTilt = 85;
		TiltDampening = 5f;

		FollowBehind = false;
		FollowRotationOffset = 0f;
		FreezeForThisFrame = false;
	}

	protected void Start()
	{
		_camera = GetComponent<Camera>();

		if (_camera == null)
			Debug.LogWarning("RtsCamera needs camera attached");

		if (_camera == Camera.main)
		{
			instance = this;
		}

		_rigidbody = GetComponent<Rigidbody>();

		// Stops physics from turning the camera, since this script sets the rotation itself.
		if (_rigidbody)
			_rigidbody.freezeRotation = true;

		if (ColliderBounds)
		{
			ColliderBounds.enabled = true;
			MinBounds = ColliderBounds.bounds.min;
			MaxBounds = ColliderBounds.bounds.max;
			ColliderBounds.enabled = false;
		}

		// The pose set here is read back by GetValuesFromCamera, so it becomes the starting tilt
		// and rotation.
		var sceneOrigin = GameObject.Find("SceneOrigin");
		if (sceneOrigin)
		{
			Debug.Log("Camera looking at SceneOrigin");
			transform.LookAt(sceneOrigin.transform.position);
		}

		StartCoroutine(InitCameraValues());
	}

	void OnDestroy()
	{
		if (_target)
			Destroy(_target);
	}

	public void ForcedUpdate()
	{
		Update();
	}

	IEnumerator InitCameraValues()
	{
		// Waits frame by frame until the loader reports done, so the values read below reflect the
		// loaded level.
		if (LevelLoader.instance)
		{
			while (!LevelLoader.instance.done)
				yield return null;
		}

		GetValuesFromCamera();

		_initialLookAt = LookAt;
		_initialDistance = Distance;
		_initialRotation = Rotation;
		_initialTilt = Tilt;

		// Current values start equal to the goals, so the first frame has nothing to ease.
		_currDistance = Distance;
		_currRotation = Rotation;
		_currTilt = Tilt;

		CreateTarget();
		maxTiltDistance = Mathf.Min(MaxDistance, 50f);

		if (maxTiltDistance <= MinDistance)
		{
			maxTiltDistance = MinDistance + 1;
		}

		Initialized = true;
	}

	[ContextMenu("Update game camera")]
	public void UpdateGameCamera()
	{
		// Places the camera from the goal values without easing, using the same formula as the end
		// of Update: the goal point plus Offset plus (0,0,-Distance) turned by tilt and yaw.
		var currentRotation = Quaternion.Euler(Tilt, Rotation, 0);
		var vector = currentRotation * new Vector3(0, 0, -Distance);
		var currentPosition = vector + LookAt + Offset;

		cachedTransform.rotation = currentRotation;
		cachedTransform.position = currentPosition;
	}

	[ContextMenu("Update script values from camera")]
	public void GetValuesFromCamera()
	{
		// These come from eulerAngles, so they lie in 0..360; a tilt of -10 reads as 350.
		Tilt = cachedTransform.rotation.eulerAngles.x;
		Rotation = cachedTransform.rotation.eulerAngles.y;

		var ray = new Ray(cachedTransform.position, cachedTransform.forward);
		RaycastHit hit;
		// If the forward ray hits nothing on the terrain mask, LookAt and Distance keep their old
		// values; on a hit, Distance is 0.625 of the ray length, so a hit 32 units away gives 16.
		if (Physics.Raycast(ray, out hit, Mathf.Infinity, TerrainPhysicsLayerMask))
		{
			LookAt = hit.point;
			Distance = hit.distance * 0.625f;
		}
	}

	protected void Update()
	{
		if (!Initialized)
			return;

		// Zero game speed acts like a freeze: pending pan movement is dropped and nothing moves.
		// FreezeForThisFrame clears itself, so it lasts one frame.
		if (FreezeForThisFrame || DeltaDNA.Singleton<GameManager>.Instance.SpeedFactor == 0)
		{
			_moveVector = Vector3.zero;
			FreezeForThisFrame = false;
			return;
		}

		// Uses unscaled time, so the camera still eases when game time is slowed, and caps the
		// step at 0.1 s.
		var dt = Mathf.Min(0.1f, Time.unscaledDeltaTime);

		if (IsFollowing)
		{
			LookAt = _followTarget.position;
		}
		else
		{
			// Panning is horizontal only; the move is turned by the yaw so forward is the camera's
			// facing, and the point is then set onto the terrain height.
			_moveVector.y = 0f;
			LookAt += Quaternion.Euler(0, Rotation, 0) * _moveVector;
			LookAt.y = GetHeightAt(LookAt.x, LookAt.z);
		}

		// The offset is added after the height is set; while following, it is added on top of the
		// target's own height.
		LookAt.y += LookAtHeightOffset;

		if (collisionEnabled)
		{
			// Casts from the eased point toward the new goal. If something on collisionMask lies
			// in between, the part of the move along the surface normal is removed, so the goal
			// slides along the surface. Because dir is unit length, the new goal is at most one
			// unit from the eased point. Moving (0,0,1) into a wall with normal (0,0,-1) leaves
			// zero, so the goal stays put.
			var dir = LookAt - _targetTransform.position;
			var mag = dir.magnitude;

			if (mag > 0f)
			{
				dir.Normalize();
				var ray = new Ray(_targetTransform.position, dir);

				RaycastHit rayHit;

				if (Physics.Raycast(ray, out rayHit, mag, collisionMask))
				{
					var proj = rayHit.normal * Vector3.Dot(dir, rayHit.normal);
					dir -= proj;
					LookAt = _targetTransform.position + dir;
				}

			}
		}

		// Distance is clamped first because the tilt formula below depends on it.
		Distance = Mathf.Clamp(Distance, MinDistance, MaxDistance);

		if (!doNotUseDistanceBasedTilt)
		{
			// With MinDistance 8, maxTiltDistance 32 and tilt limits 30..85, a Distance of 16
			// gives magnitude 8/24 = 0.333 and a Tilt of 30 + 55 × 0.333 ≈ 48.3.
			tiltMagnitude = Mathf.Clamp01((Distance - MinDistance) / (maxTiltDistance - MinDistance));
			Tilt = Mathf.Clamp(MinTilt + (MaxTilt - MinTilt) * tiltMagnitude, MinTilt, MaxTilt);
		}
		else
		{
			Tilt = Mathf.Clamp(Tilt, MinTilt, MaxTilt);
		}

		// Bounds are applied after following and collision sliding, so neither can leave the goal
		// outside them.
		LookAt = new Vector3(
			Mathf.Clamp(LookAt.x, MinBounds.x, MaxBounds.x),
			Mathf.Clamp(LookAt.y, MinBounds.y, MaxBounds.y),
			Mathf.Clamp(LookAt.z, MinBounds.z, MaxBounds.z));

		// locals
		var rot = _currRotation;
		var dis = _currDistance;
		var tlt = _currTilt;
		var targct = _targetTransform.position;

		// Each value covers dt × damping of its remaining gap; for example, dt 0.02 at damping 5
		// covers 10% per frame. LerpAngle takes the short way round, so 350 to 10 passes through
		// 0.
		if (Smoothing)
		{
			rot = Mathf.LerpAngle(rot, Rotation, dt * RotationDampening);
			dis = Mathf.Lerp(dis, Distance, dt * ZoomDampening);
			tlt = Mathf.LerpAngle(tlt, Tilt, dt * TiltDampening);
			targct = Vector3.Lerp(targct, LookAt, dt * MoveDampening);
		}
		else
		{
			rot = Rotation;
			dis = Distance;
			tlt = Tilt;
			targct = LookAt;
		}

		// Cleared here so that pan input from this frame applies only once.
		_moveVector = Vector3.zero;

		// Overwrites both the eased and the goal rotation, so the yaw snaps behind the target
		// without easing.
		if (IsFollowing && FollowBehind)
			ForceFollowBehind(ref rot);

		// Can shorten the distance for this frame only; the shortened value is stored in
		// _currDistance, so the next frame eases back out from it.
		EnsureTargetIsVisible(ref dis);

		var currentRotation = Quaternion.Euler(tlt, rot, 0);
		var vector = currentRotation * new Vector3(0, 0, -dis);
		var currentPosition = vector + targct + Offset;

		_currDistance = dis;
		_currRotation = rot;
		_currTilt = tlt;

		_targetTransform.position = targct;

		UpdateCamera(currentRotation, currentPosition);
	}

	public Transform CameraTarget
	{
		get
		{
			return _targetTransform;
		}
	}

	public bool IsFollowing
	{
		get
		{
			return FollowTarget != null;
		}
	}

	public Transform FollowTarget
	{
		get
		{
			return _followTarget;
		}
	}

	/// <summary>
	/// Restores the goals saved at setup; with snap, the eased values and the target also jump, so
	/// there is no easing. It writes to the target, so setup must be finished.
	/// </summary>
	public void ResetToInitialValues(bool includePosition, bool snap = false)
	{
		if (includePosition)
			LookAt = _initialLookAt;
		Distance = _initialDistance;
		Rotation = _initialRotation;
		Tilt = _initialTilt;
		if (snap)
		{
			_currDistance = Distance;
			_currRotation = Rotation;
			_currTilt = Tilt;
			_targetTransform.position = LookAt;
		}
	}

	/// <summary>
	/// Ends any follow first, because otherwise Update would replace LookAt with the followed
	/// position. It then sets distance and tilt to 10% into their ranges; with 8..32 and 30..85,
	/// that gives 10.4 and 35.5.
	/// </summary>
	public void JumpTo(Vector3 toPosition, bool snap = false)
	{
		EndFollow();
		LookAt = toPosition;
		if (snap)
			_targetTransform.position = toPosition;
		//begin: set near top
		RtsCamera.instance.Distance = Mathf.Lerp(RtsCamera.instance.MinDistance, RtsCamera.instance.MaxDistance, 0.1f);
		RtsCamera.instance.Tilt = Mathf.Lerp(RtsCamera.instance.MinTilt, RtsCamera.instance.MaxTilt, 0.1f);
		//end
	}

	public void JumpTo(Transform toTransform, bool snap = false)
	{
		JumpTo(toTransform.position, snap);
	}

	public void JumpTo(GameObject toGameObject, bool snap = false)
	{
		JumpTo(toGameObject.transform.position, snap);
	}

	/// <summary>
	/// Fires OnEndFollow for the old target before switching and OnBeginFollow for a non-null new
	/// one; passing the same target again fires both, and passing null only ends the follow.
	/// </summary>
	public void Follow(Transform followTarget, bool snap = false)
	{
		if (_followTarget != null && OnEndFollow != null)
			OnEndFollow(_followTarget);

		_followTarget = followTarget;

		if (_followTarget != null)
		{
			if (snap)
				LookAt = _followTarget.position;

			if (OnBeginFollow != null)
				OnBeginFollow(_followTarget);
		}
	}

	public void Follow(GameObject followTarget, bool snap = false)
	{
		Follow(followTarget.transform, snap);
	}

	public void EndFollow()
	{
		Follow((Transform)null);
	}

	/// <summary>
	/// Movement adds up until the next Update; dy is discarded there, because the vertical part is
	/// zeroed.
	/// </summary>
	public void AddToPosition(float dx, float dy, float dz)
	{
		_moveVector += new Vector3(dx, dy, dz);
	}

	/// <summary>
	/// Checks the delegate first, then the physics sphere cast, and otherwise returns height 0.
	/// </summary>
	float GetHeightAt(float x, float z)
	{
		if (GetTerrainHeight != null)
			return GetTerrainHeight(x, z);

		if (TerrainHeightViaPhysics)
		{
			// Casts a sphere of radius 3 down from the top bound across the full bound height plus
			// 1; a miss gives height 0.
			float maxY = MaxBounds.y;
			float maxHitDistance = MaxBounds.y - MinBounds.y + 1;

			RaycastHit hit;
			if (Physics.SphereCast(new Vector3(x, maxY, z), 3f, Vector3.down, out hit, maxHitDistance, TerrainPhysicsLayerMask))
				return hit.point.y;
			else
				return 0;
		}

		return 0;
	}

	void UpdateCamera(Quaternion rotation, Vector3 position)
	{
		// An orthographic camera uses the eased distance as its size, so zooming changes how much
		// it shows.
		if (_camera && _camera.orthographic)
			_camera.orthographicSize = _currDistance;
		cachedTransform.rotation = rotation;
		cachedTransform.position = position;
	}

	void CreateTarget()
	{
		if (_target != null)
			return;

		// A sphere scaled to 5 with its collider off, so raycasts pass through it; its renderer is
		// hidden and tinted green.
		_target = GameObject.CreatePrimitive(PrimitiveType.Sphere);
		_targetTransform = _target.transform;

		_targetTransform.localScale = new Vector3(5, 5, 5);
		var collider = _target.GetComponent<Collider>();
		if (collider != null)
			collider.enabled = false;

		_targetRenderer = _target.GetComponent<MeshRenderer>();
		_targetRenderer.enabled = false;
		_targetRenderer.material.color = Color.green;

		_target.name = "CameraTarget";
		_target.transform.position = LookAt;
	}

	/// <summary>
	/// Compares only the horizontal distance, because y is zeroed on both points; it takes a
	/// squared value (10 units means passing 100) and returns true when not following.
	/// </summary>
	bool DistanceToTargetIsLessThan(float sqrDistance)
	{
		if (!IsFollowing)
			return true;

		var position = _targetTransform.position;
		var followPosition = _followTarget.position;

		position.y = followPosition.y = 0;
		var vector = position - followPosition;

		float distance = vector.sqrMagnitude;
		return distance < sqrDistance;
	}

	void EnsureTargetIsVisible(ref float outDistance)
	{
		// Casts from the eased point toward the camera's position from the last frame, up to the
		// goal Distance. On a hit, it pulls the camera in to 0.1 short of the hit, but never
		// closer than MinDistance.
		var dir = cachedTransform.position - _targetTransform.position;
		dir.Normalize();
		// cache these locally so we dont set them iteratively but instead correct the math locally
		var dist = Distance;

		RaycastHit hit;

		if (Physics.Raycast(_targetTransform.position, dir, out hit, dist, collisionMask))
		{
			Debug.Log("CameraHit");
			if (hit.transform != _target)
				outDistance = Mathf.Max(MinDistance, hit.distance - 0.1f);
		}
	}

	void ForceFollowBehind(ref float rotation)
	{
		// For a target facing +z, followForward is -z, the angle is 180 and the sign is -1, so the
		// yaw is 180 - 180 + FollowRotationOffset = offset, which puts the camera behind the
		// target looking along +z.
		var followForward = _followTarget.forward * -1f;
		var angle = Vector3.Angle(Vector3.forward, followForward);
		var sign = (Vector3.Dot(followForward, Vector3.right) > 0f ? 1f : -1f);
		rotation = Rotation = 180f + sign * angle + FollowRotationOffset;
	}
}
