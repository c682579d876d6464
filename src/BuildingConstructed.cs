using UnityEngine;

/// <summary>
/// Drop-in of a building whose construction just finished: it starts a few units above its place
/// and springs down onto it; after the bounce time the component removes itself. While it is on the
/// building, the building cannot be picked up for moving.
/// </summary>
public class BuildingConstructed : MonoBehaviour
{
	public float dropHeight = 3f;

	private float velocity;
	private float springConstant = 30f;
	private float dampingConstant = 10f;
	private float bounceTime = 2f;
	private Vector3 targetPosition;

	void Awake()
	{
		targetPosition = transform.position;
		transform.position = targetPosition + Vector3.up * dropHeight;
		velocity = 0f;
	}

	void Update()
	{
		Vector3 pos = transform.position;
		float distance = pos.y - targetPosition.y;
		float acceleration = distance * -springConstant - velocity * dampingConstant;
		velocity += acceleration * Time.deltaTime;

		bounceTime -= Time.deltaTime;
		if (bounceTime < 0f)
		{
			transform.position = targetPosition;
			Destroy(this);
		}
		else
		{
			pos.y += velocity * Time.deltaTime;
			transform.position = pos;
		}
	}
}
