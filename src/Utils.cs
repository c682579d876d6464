/*
 * Static geometry helpers: a squared-distance test, square and interval proximity tests, a
 * right-side test on the XZ plane, and a nearest-object search within a view cone.
 */
using System.Collections.Generic;
using UnityEngine;
using SmartLocalization;

public class Utils
{
	public static bool IsDistanceLow(Vector3 point0, Vector3 point1, float distance)
	{
		// Squared lengths are compared strictly; for example, points 5 apart with distance 5 give
		// 25 < 25, which is false.
		return (point0 - point1).sqrMagnitude < (distance * distance);
	}// IsDistanceLow()

	public static bool IsInRange(Vector2 point0, Vector2 point1, float offset)
	{
		return	point1.x > point0.x - offset &&
				point1.x < point0.x + offset &&
				point1.y > point0.y - offset &&
				point1.y < point0.y + offset;
	}// IsInRange()

	public static bool IsCloseTo(float f1, float f2, float offset)
	{
		return	f1 > f2 - offset &&
				f1 < f2 + offset;
	}// IsCloseTo()

	public static bool IsTargetOnRightSide(GameObject gameObject, Vector3 point)
	{
		return Utils.IsTargetOnRightSide(gameObject.transform.position, gameObject.transform.forward, point);
	}

	/// <summary>
	/// Takes the Y part of the cross product of vectors from a point 10 units ahead. Facing +Z from
	/// the origin, a point at (1, 0, 0) gives 10, which is greater than 0, so it returns true.
	/// </summary>
	public static bool IsTargetOnRightSide(Vector3 vPosition, Vector3 vDirection, Vector3 vPoint)
	{
		Vector3 perpendicular = vPosition + vDirection * 10f;
		Vector3 directrix = vPosition - perpendicular;
		Vector3 cp = vPoint - perpendicular;

		float side = directrix.x * cp.z - directrix.z * cp.x;
		
		if (side > 0f)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// The angle limit is tested by comparing cosines. Angles under 90 first reject anything
	/// behind, and maxDist shrinks with each match, so each later pick must be strictly closer.
	/// </summary>
	public static GameObject FindNearestTarget(float maxAngle, float maxDistance, ref Transform ownPos, ref List<GameObject> objects)
	{
		GameObject nearest = null;
		
		float  minCos = Mathf.Cos(maxAngle * Mathf.Deg2Rad);
		float maxDist = maxDistance * maxDistance;
		
		foreach (GameObject go in objects)
		{
			Vector3 relative = (go.transform.position - ownPos.position);
			
			if (maxAngle < 90f)
			{
				if (Vector3.Dot(relative, ownPos.forward) <= 0f)
				{
					continue;
				}
			}
			
			float dist = relative.sqrMagnitude;
			if (dist < maxDist)
			{
				if (Vector3.Dot(relative.normalized, ownPos.forward) > minCos)
				{
					maxDist = dist;
					nearest = go;
				}
			}
		}
		
		return nearest;
	}// FindNearestTarget()
}
