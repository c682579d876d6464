/*
 * Flies units straight to a point without a nav mesh path: SetDestination stores it at
 * flightHeight, and each LateUpdate calls Fly until it arrives or StopCurrentPath clears
 * hasDestination. InitFSM registers the states and gives a squadless unit a squad of its own.
 * Height eases toward flightHeight apart from horizontal travel.
 */
using UnityEngine;

/// <summary>
/// AI of flying units. They take no nav mesh path: SetDestination gives a point they fly to in a
/// straight line at walkSpeed, turning towards it at rotationSpeed, at their flight height.
/// </summary>
public class AirUnitAI : SquadMemberAI
{
	public float rotationSpeed = 3f;
	public float flightHeight = 4f;

	protected bool hasDestination;
	protected Vector3 destination;

	public Vector3 Destination
	{
		get { return destination; }
	}

	protected override void InitFSM()
	{
		FSM = new FiniteStateMachine<SquadMemberAI, SquadMemberAI.States>(this);
		FSM.RegisterState(new AirUnitStateIdle());
		FSM.RegisterState(new AirUnitStateWaitForOrders());
		FSM.RegisterState(new StateAttack());
		FSM.RegisterState(new StateFindPath());
		FSM.RegisterState(new StateMove());
		FSM.RegisterState(new StateRetreat());
		FSM.RegisterState(new StateSpecialAttack());

		// A squadless unit gets a dynamic squad at its position, enemy when the unit is.
		if (m_Squad == null)
		{
			Debug.LogWarning("AirUnit has no Squad. Let's create one");
			GameObject gObj = new GameObject("Dynamic Squad");
			gObj.transform.position = cachedTransform.position;
			Squad squad = gObj.AddComponent<Squad>();
			if (m_Enemy)
			{
				squad.SetEnemy();
			}
			squad.AddMember(this);
			SquadManager.Instance.AddDynamicSquad(squad);
		}
	}

	public override bool SetDestination(Vector3 newDestination, bool startMoving = true)
	{
		destination = newDestination;
		destination.y = flightHeight;
		// With startMoving false the point is kept but no flight starts.
		hasDestination = startMoving;

		if (ReplayManager.Instance != null && ReplayManager.Instance.IsRecording())
		{
			// The replay records the point as passed, before its height is replaced.
			ReplayManager.Instance.RecordEvent(new MoveToUnitEvent(cachedGameObject, newDestination, startMoving));
		}
		return true;
	}

	public override void StopCurrentPath(bool reset = true)
	{
		hasDestination = false;
	}

	protected override void LateUpdate()
	{
		base.LateUpdate();

		if (!isAlive || stunned || !hasDestination)
			return;

		Fly(Time.deltaTime);
	}

	/// <summary>
	/// Moves towards the destination for dt seconds; arriving ends the flight.
	/// </summary>
	public void Fly(float dt)
	{
		Vector3 pos = cachedTransform.position;
		Vector3 to = destination - pos;
		to.y = 0f;
		float dist = to.magnitude;
		float step = walkSpeed * dt;

		// Snaps on when this step would reach it: walkSpeed 5 at dt 0.02 gives step 0.1, so 0.08
		// left ends the flight.
		if (dist <= step || dist < 0.01f)
		{
			pos.x = destination.x;
			pos.z = destination.z;
			hasDestination = false;
		}
		else
		{
			pos += to / dist * step;
			Quaternion look = Quaternion.LookRotation(to);
			cachedTransform.rotation = Quaternion.Slerp(cachedTransform.rotation, look, Mathf.Clamp01(rotationSpeed * dt));
		}
		// Height moves at the same rate as horizontal travel, even on the arriving frame.
		pos.y = Mathf.MoveTowards(pos.y, flightHeight, step);
		cachedTransform.position = pos;
	}
}
