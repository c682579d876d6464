using UnityEngine;

/// <summary>
/// Comparisons and ground-plane helpers for vectors and rotations.
/// </summary>
public static class VectorExtensions
{
	private const float TOLERANCE = 0.0001f;

	/// <summary>
	/// True when every component differs by less than the tolerance.
	/// </summary>
	public static bool Compare(this Vector3 a, Vector3 b)
	{
		return Mathf.Abs(a.x - b.x) < TOLERANCE && Mathf.Abs(a.y - b.y) < TOLERANCE && Mathf.Abs(a.z - b.z) < TOLERANCE;
	}

	public static bool Compare(this Vector2 a, Vector2 b)
	{
		return Mathf.Abs(a.x - b.x) < TOLERANCE && Mathf.Abs(a.y - b.y) < TOLERANCE;
	}

	/// <summary>
	/// True when both describe the same rotation (q and -q included).
	/// </summary>
	public static bool Compare(this Quaternion a, Quaternion b)
	{
		float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
		return Mathf.Abs(dot) > 1f - TOLERANCE;
	}

	/// <summary>
	/// The direction on the ground plane: y dropped, length 1 (zero stays zero).
	/// </summary>
	public static Vector3 NormalizeXZ(this Vector3 v)
	{
		float length = 0f;
		return NormalizeXZ(v, ref length);
	}

	/// <summary>
	/// As NormalizeXZ, also giving the ground-plane length the vector had.
	/// </summary>
	public static Vector3 NormalizeXZ(this Vector3 v, ref float length)
	{
		length = Mathf.Sqrt(v.x * v.x + v.z * v.z);
		if (length < 0.00001f)
			return Vector3.zero;
		return new Vector3(v.x / length, 0f, v.z / length);
	}

	/// <summary>
	/// The direction on the screen plane: z dropped, length 1 (zero stays zero), giving the
	/// length the vector had there.
	/// </summary>
	public static Vector3 NormalizeXY(this Vector3 v, out float length)
	{
		length = Mathf.Sqrt(v.x * v.x + v.y * v.y);
		if (length < 0.00001f)
		{
			length = 0f;
			return Vector3.zero;
		}
		return new Vector3(v.x / length, v.y / length, 0f);
	}
}
