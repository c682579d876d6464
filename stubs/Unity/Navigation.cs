// Stands in for the Unity engine: navigation; an agent walks straight to its destination, paths are straight lines.

namespace UnityEngine
{
	using System;
	using System.Collections.Generic;

	public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }
	public enum ObstacleAvoidanceType { NoObstacleAvoidance, LowQualityObstacleAvoidance, MedQualityObstacleAvoidance, GoodQualityObstacleAvoidance, HighQualityObstacleAvoidance }
	public enum NavMeshObstacleShape { Capsule, Box }

	public struct NavMeshHit
	{
		public Vector3 position { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public int mask { get; set; }
		public bool hit { get; set; }
	}

	public sealed class NavMeshPath
	{
		internal Vector3[] m_Corners = new Vector3[0];
		public Vector3[] corners { get { return (Vector3[])m_Corners.Clone(); } }
		public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
		public void ClearCorners() { m_Corners = new Vector3[0]; status = NavMeshPathStatus.PathInvalid; }
	}

	public static class NavMesh
	{
		public static float avoidancePredictionTime { get; set; } = 2f;
		public static int pathfindingIterationsPerFrame { get; set; } = 100;
		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			// Always succeeds at the source position, ignoring maxDistance and areaMask, unlike
			// Unity, which returns false when no NavMesh point lies within maxDistance.
			hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up, distance = 0f, mask = 1, hit = true };
			return true;
		}
		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			// Always gives a complete two-corner straight path and returns true, ignoring
			// areaMask, while Unity routes the path over the baked NavMesh and can give a partial
			// path or return false.
			path.m_Corners = new[] { sourcePosition, targetPosition };
			path.status = NavMeshPathStatus.PathComplete;
			return true;
		}
		public static int GetAreaFromName(string areaName) { return areaName == "Walkable" ? 0 : areaName == "Not Walkable" ? 1 : areaName == "Jump" ? 2 : -1; }
	}

	public sealed class NavMeshAgent : Behaviour
	{
		Vector3 m_Destination;
		bool m_HasPath, m_Stopped;
		NavMeshPath m_Path = new NavMeshPath();
		public float speed { get; set; } = 3.5f;
		public float angularSpeed { get; set; } = 120f;
		public float acceleration { get; set; } = 8f;
		public float stoppingDistance { get; set; }
		public bool autoBraking { get; set; } = true;
		public bool autoRepath { get; set; } = true;
		public bool autoTraverseOffMeshLink { get; set; } = true;
		public float radius { get; set; } = 0.5f;
		public float baseOffset { get; set; }
		public ObstacleAvoidanceType obstacleAvoidanceType { get; set; } = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
		public int areaMask { get; set; } = -1;
		public bool updatePosition { get; set; } = true;
		public bool updateRotation { get; set; } = true;
		/// <summary>
		/// Fixed true in this stub, while Unity reports false when the agent is not placed on a
		/// NavMesh.
		/// </summary>
		public bool isOnNavMesh { get { return true; } }
		public bool hasPath { get { return m_HasPath; } }
		public NavMeshPathStatus pathStatus { get { return m_Path.status; } }
		public Vector3 velocity { get; set; }
		public bool isStopped { get { return m_Stopped; } set { m_Stopped = value; if (value) velocity = Vector3.zero; } }

		public bool SetDestination(Vector3 target)
		{
			m_Destination = target;
			m_HasPath = true;
			NavMesh.CalculatePath(transform.position, target, areaMask, m_Path);
			Engine.AddTicker(this);
			return true;
		}
		public void ResetPath() { m_HasPath = false; m_Path.ClearCorners(); velocity = Vector3.zero; }
		public void Stop() { isStopped = true; }
		public void Resume() { isStopped = false; }
		public bool Warp(Vector3 newPosition) { transform.position = newPosition; return true; }

		internal override void CopyFrom(Component source, Func<object, object> remap)
		{
			base.CopyFrom(source, remap);
			m_Path = new NavMeshPath();
			m_HasPath = false;
		}

		internal override void EngineTick()
		{
			if (!m_HasPath || m_Stopped) { velocity = Vector3.zero; return; }
			Vector3 pos = transform.position, to = m_Destination - pos;
			to.y = 0;
			float dist = to.magnitude;
			if (dist <= Math.Max(stoppingDistance, 0.001f)) { velocity = Vector3.zero; return; }
			float step = Math.Min(speed * Time.deltaTime, dist);
			Vector3 dir = to / dist;
			// Acceleration, autoBraking and obstacle avoidance take no part in the motion here:
			// velocity goes straight to speed, capped only so that one frame does not overshoot
			// the destination, while Unity's agent speeds up and slows down.
			velocity = Time.deltaTime > 0 ? dir * Math.Min(speed, dist / Time.deltaTime) : Vector3.zero;
			if (updatePosition) { Vector3 np = pos + dir * step; np.y = Mathf.MoveTowards(pos.y, m_Destination.y, Math.Abs(m_Destination.y - pos.y) * (step / dist)); transform.position = np; }
			if (updateRotation && dir.sqrMagnitude > 0) transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(dir), angularSpeed * Time.deltaTime);
		}
	}

	public sealed class NavMeshObstacle : Behaviour
	{
		public bool carving { get; set; }
		public NavMeshObstacleShape shape { get; set; }
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
	}

	public sealed class OffMeshLink : Component
	{
		public bool activated { get; set; } = true;
		public float costOverride { get; set; } = -1f;
		public bool autoUpdatePositions { get; set; }
		public Transform startTransform { get; set; }
		public Transform endTransform { get; set; }
		/// <summary>
		/// An empty body in this stub, while Unity recomputes the link's endpoints from its start
		/// and end transforms.
		/// </summary>
		public void UpdatePositions() { }
	}
}

namespace UnityEngine.AI
{
	// The newer home of the navigation queries; some of the game's files already call it by this name.
	public struct NavMeshHit
	{
		public Vector3 position { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public int mask { get; set; }
		public bool hit { get; set; }
	}

	public static class NavMesh
	{
		public static int GetAreaFromName(string areaName) { return UnityEngine.NavMesh.GetAreaFromName(areaName); }
		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			UnityEngine.NavMeshHit h;
			bool found = UnityEngine.NavMesh.SamplePosition(sourcePosition, out h, maxDistance, areaMask);
			hit = new NavMeshHit { position = h.position, normal = h.normal, distance = h.distance, mask = h.mask, hit = h.hit };
			return found;
		}
	}
}
