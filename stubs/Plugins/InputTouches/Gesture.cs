// Stand-in for the InputTouches plugin's Gesture event hub (only the first-button press event).
using UnityEngine;

public class Gesture : MonoBehaviour
{
	public delegate void Mouse1DownHandler(Vector2 pos);
	public static event Mouse1DownHandler onMouse1DownE;

	private bool wasDown;

	/// <summary>
	/// Raises onMouse1DownE for a press at the given screen position.
	/// </summary>
	public static void Mouse1Down(Vector2 pos)
	{
		if (onMouse1DownE != null)
			onMouse1DownE(pos);
	}

	void Update()
	{
		bool down = Input.GetMouseButton(0);
		if (down && !wasDown)
			Mouse1Down(new Vector2(Input.mousePosition.x, Input.mousePosition.y));
		wasDown = down;
	}
}
