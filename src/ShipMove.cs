/*
 * Moves the object toward a rally point every frame, then sets a sine-wave pitch and a roll that
 * leans into the current turn. Awake creates the RallyPoint at radius 3, so Move, Moving and
 * ReachedDestination depend on Awake having run first. Move sets the target point and turning
 * direction, and Stay zeroes the current speed and angle. While Incapacitated is true, steering
 * and movement stop but pitch and roll still update.
 */
using UnityEngine;

public class ShipMove : MonoBehaviour
{
	[System.Serializable]
	public class ShipMovingConfig
	{
		public Interval angle, speed;
		public float acceleration = 10f, friction = 0.1f;
		public float speedLimitRatio = 1.75f;
	}

	public ShipMovingConfig config;
	private float currentAngle = 0f;
	private float currentSpeed = 0f;
	private int rotationDir = 0;
	private RallyPoint rallyPoint = null;
	private float m_fPitchCounter = 0.0f;
	private const float RADIUS = 3f;

	public bool Incapacitated = false;

	public float slow = 1f;

	Vector3 impulse = Vector3.zero;

	void Awake()
	{
		// A random start phase in [0, 2π] keeps separate instances from bobbing in step.
		m_fPitchCounter = Random.Range(0f, 1f) * Mathf.PI * 2;
		rallyPoint = RallyPoint.Create(transform, RADIUS);
		currentSpeed = config.speed.min;
	}// Awake()

	// Update is called once per frame
	void Update ()
	{
		float deltaTime = Time.deltaTime;
		Moving(deltaTime);
	} // Update()

	public void Move(Vector3 point, int dir)
	{
		rotationDir = dir;
		rallyPoint.transform.position = point;
	}// Move()

	public void Stay()
	{
		currentSpeed = 0f;
		currentAngle = 0f;
	}// Stay()

	void Moving(float deltaTime)
	{
		// Check old rotation.
		Quaternion oldRotation = transform.rotation;

		if( Incapacitated == false )
		{
			Debug.DrawLine(this.transform.position, rallyPoint.transform.position, Color.green, 0, true);

			rallyPoint.transform.LookAt(transform.position);
			rallyPoint.Inverse();

			// The sign passed to both Interval lerps is -1 once the rally point lies within
			// currentSpeed * acceleration / 2 and 1 otherwise; for example, speed 2 and
			// acceleration 10 give a radius of 10.
			int accelerationDir = Utils.IsDistanceLow(rallyPoint.transform.position, this.transform.position, currentSpeed * config.acceleration / 2) ? -1 : 1;
			currentSpeed = config.speed.Lerp(deltaTime, config.acceleration, accelerationDir);
			currentAngle = config.angle.Lerp(deltaTime, config.acceleration, accelerationDir)  * deltaTime * slow;
			
			Vector3 deltaMove = (transform.forward * (currentSpeed * 1.25f) + impulse)  * deltaTime;

			if (rotationDir == 0)
			{
				transform.rotation = Quaternion.Lerp(transform.rotation, rallyPoint.transform.rotation, currentAngle);
			}			
			else
			{
				var vDirection = transform.forward;

				Vector3 vAlignedDirection = Quaternion.AngleAxis( Mathf.Sign( vDirection.x ) * Vector3.Angle (transform.forward, Vector3.forward), Vector3.down ) * rallyPoint.transform.forward;

				// The ship lerps toward the rally rotation only once the target direction, rotated
				// by the ship's heading, falls on the requested side (x >= 0 for 1, x <= 0
				// otherwise). Until then it turns at the minimum angular rate in that direction.
				if( (rotationDir == 1 && vAlignedDirection.x >= 0.0f) || (rotationDir != 1 && vAlignedDirection.x <= 0.0f) )				
				{
					transform.rotation = Quaternion.Lerp(transform.rotation, rallyPoint.transform.rotation, currentAngle);
				}
				else
				{
					currentAngle = config.angle.min * deltaTime;
					transform.Rotate(new Vector3(0f, rotationDir * currentAngle, 0f));
				}
			}

			transform.position += deltaMove;
		}

		float pitch = CalculatePitch();

		Quaternion newRotation = transform.rotation;
		float deltaAngle = (newRotation.eulerAngles - oldRotation.eulerAngles).y;

		// The target roll is 500 times this frame's yaw change, clamped to ±20 degrees; for
		// example, a 0.02-degree turn gives 10. The roll then moves toward it at 10 degrees per
		// second.
		float targetAngle = Mathf.Clamp(deltaAngle * 500f, -20.0f, 20.0f);
		float currentZAngle = transform.eulerAngles.z;
		float zAngle = Mathf.MoveTowardsAngle(currentZAngle, targetAngle, Time.deltaTime * 10f);

		transform.eulerAngles = new Vector3(pitch, transform.eulerAngles.y, zAngle);
	}// Moving()
		
	public bool ReachedDestination(float distance = 1f)
	{
		if (Vector3.Distance(transform.position, rallyPoint.transform.position) < distance)
		{
			return true;
		}

		return false;
	}

	float CalculatePitch()
	{
		float fPitchAmplitude = 3.0f;
		float fPitchFrequency = 1.0f;

		m_fPitchCounter += Time.deltaTime * fPitchFrequency;

		while(m_fPitchCounter > Mathf.PI * 2f)
		{
			m_fPitchCounter -= Mathf.PI * 2f;
		}

		return fPitchAmplitude * Mathf.Sin(m_fPitchCounter);
	}// CalculatePitch()
}
