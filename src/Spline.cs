using UnityEngine;

/// <summary>
/// Catmull-Rom curve through a row of points, sampled by a parameter from 0 (first point) to 1
/// (last point); each segment between neighbours takes an equal share of the parameter.
/// </summary>
public static class Spline
{
	/// <summary>
	/// The points of a curve, given as positions or as transforms (read when used).
	/// </summary>
	public class Path
	{
		private readonly Vector3[] m_Points;
		private readonly Transform[] m_Transforms;

		public Path(Vector3[] points)
		{
			m_Points = points ?? new Vector3[0];
		}

		public Path(Transform[] transforms)
		{
			m_Transforms = transforms ?? new Transform[0];
		}

		public int Length
		{
			get { return m_Points != null ? m_Points.Length : m_Transforms.Length; }
		}

		public Vector3 this[int index]
		{
			get { return m_Points != null ? m_Points[index] : m_Transforms[index].position; }
		}

		public static implicit operator Path(Vector3[] points)
		{
			return new Path(points);
		}

		public static implicit operator Path(Transform[] transforms)
		{
			return new Path(transforms);
		}
	}

	/// <summary>
	/// The point at t (clamped to 0..1). With CubicEaseIn the pace is cubic: slow at the start
	/// when easeIn, slow at the end when easeOut, both when both are set.
	/// </summary>
	public static Vector3 Interp(Path pts, float t, EasingType ease = EasingType.Linear, bool easeIn = true, bool easeOut = true)
	{
		if (pts == null || pts.Length == 0)
			return Vector3.zero;
		if (pts.Length == 1)
			return pts[0];

		t = Ease(Mathf.Clamp01(t), ease, easeIn, easeOut);

		int segments = pts.Length - 1;
		float scaled = t * segments;
		int i = Mathf.Min(Mathf.FloorToInt(scaled), segments - 1);
		float u = scaled - i;

		Vector3 p0 = pts[Mathf.Max(i - 1, 0)];
		Vector3 p1 = pts[i];
		Vector3 p2 = pts[i + 1];
		Vector3 p3 = pts[Mathf.Min(i + 2, pts.Length - 1)];

		float u2 = u * u;
		float u3 = u2 * u;
		return 0.5f * ((2f * p1)
			+ (-p0 + p2) * u
			+ (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2
			+ (-p0 + 3f * p1 - 3f * p2 + p3) * u3);
	}

	public static float Ease(float t, EasingType ease, bool easeIn, bool easeOut)
	{
		if (ease != EasingType.CubicEaseIn)
			return t;

		if (easeIn && easeOut)
			return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) * 0.5f;
		if (easeIn)
			return t * t * t;
		if (easeOut)
			return 1f - Mathf.Pow(1f - t, 3f);
		return t;
	}

	/// <summary>
	/// Length of the curve, measured over segmentsPerPoint straight pieces per point.
	/// </summary>
	private static float Length(Path pts, int segmentsPerPoint = 8)
	{
		if (pts == null || pts.Length < 2)
			return 0f;

		int steps = Mathf.Max(1, (pts.Length - 1) * segmentsPerPoint);
		float length = 0f;
		Vector3 last = Interp(pts, 0f);
		for (int i = 1; i <= steps; i++)
		{
			Vector3 p = Interp(pts, (float)i / steps);
			length += Vector3.Distance(last, p);
			last = p;
		}
		return length;
	}

	/// <summary>
	/// Advances pathPosition by maxSpeed units of curve this frame, starting over past the end,
	/// and turns rotation toward the direction of travel. Returns the new position.
	/// </summary>
	public static Vector3 MoveOnPath(Path pts, Vector3 currentPosition, ref float pathPosition, ref Quaternion rotation, float maxSpeed = 1f, EasingType ease = EasingType.Linear, bool easeIn = true, bool easeOut = true)
	{
		float length = Length(pts);
		if (length <= 0f)
			return currentPosition;

		pathPosition += maxSpeed * Time.deltaTime / length;
		if (pathPosition > 1f)
			pathPosition -= Mathf.Floor(pathPosition);

		Vector3 next = Interp(pts, pathPosition, ease, easeIn, easeOut);
		Vector3 direction = next - currentPosition;
		if (direction.sqrMagnitude > 0.000001f)
		{
			rotation = Quaternion.Slerp(rotation, Quaternion.LookRotation(direction), Mathf.Clamp01(Time.deltaTime * 5f));
		}
		return next;
	}

	/// <summary>
	/// Draws the curve and a marker at t as gizmos.
	/// </summary>
	public static void GizmoDraw(Path pts, float t, EasingType ease = EasingType.Linear, bool easeIn = true, bool easeOut = true)
	{
		if (pts == null || pts.Length < 2)
			return;

		int steps = (pts.Length - 1) * 8;
		Vector3 last = Interp(pts, 0f, ease, easeIn, easeOut);
		for (int i = 1; i <= steps; i++)
		{
			Vector3 p = Interp(pts, (float)i / steps, ease, easeIn, easeOut);
			Gizmos.DrawLine(last, p);
			last = p;
		}
		Gizmos.DrawWireSphere(Interp(pts, t, ease, easeIn, easeOut), 0.2f);
	}
}
