using UnityEngine;

/// <summary>
/// On the picture of a rendered building or leader: dragging across it turns the camera that
/// renders the picture. EnableMoving allows the turning after a delay.
/// </summary>
public class EnableBuildingCamera : MonoBehaviour
{
	public RtsCamera buildingCamera;
	public float rotationSpeed = 0.5f;

	private bool _canMove;

	public void EnableMoving(float delay)
	{
		_canMove = false;
		CancelInvoke("AllowMoving");
		Invoke("AllowMoving", delay);
	}

	private void AllowMoving()
	{
		_canMove = true;
	}

	void OnDrag(Vector2 delta)
	{
		if (!_canMove || buildingCamera == null)
		{
			return;
		}
		buildingCamera.Rotation += delta.x * rotationSpeed;
	}
}
