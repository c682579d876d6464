using UnityEngine;

/// <summary>
/// Point a ship steers to. It starts radius units ahead of the ship.
/// </summary>
public class RallyPoint : MonoBehaviour
{
	public float Radius { get; private set; }

	public static RallyPoint Create(Transform owner, float radius)
	{
		GameObject go = new GameObject(owner != null ? owner.name + "_RallyPoint" : "RallyPoint");
		RallyPoint point = go.AddComponent<RallyPoint>();
		point.Radius = radius;
		if (owner != null)
		{
			go.transform.position = owner.position + owner.forward * radius;
			go.transform.rotation = owner.rotation;
		}
		return point;
	}

	/// <summary>
	/// Turns the point half way round its up axis, so after looking at the ship it faces away from it.
	/// </summary>
	public void Inverse()
	{
		transform.rotation = transform.rotation * Quaternion.AngleAxis(180f, Vector3.up);
	}
}
