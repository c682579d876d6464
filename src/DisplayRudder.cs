using UnityEngine;

/// <summary>
/// Spinning rudder shown while a panel waits for the server. Init places it under a parent;
/// SetActive shows or hides it, with an optional depth offset over the parent's widgets.
/// </summary>
public class DisplayRudder : MonoBehaviour
{
	/// <summary>
	/// The spinning object; null until Init, which makes it this object when none was assigned.
	/// </summary>
	public GameObject _rudder;
	public float rotationSpeed = -180f;

	public bool IsActive { get; private set; }
	public int DepthOffset { get; private set; }

	private GameObject parent;

	public void Init(GameObject parentObject)
	{
		Init(parentObject, Vector3.zero, Vector3.one);
	}

	public void Init(GameObject parentObject, Vector3 localPosition, Vector3 scale)
	{
		parent = parentObject;
		// Without a separate spinner object the rudder is this object itself.
		if (_rudder == null)
			_rudder = gameObject;

		if (parent != null && parent != _rudder)
		{
			Transform t = _rudder.transform;
			t.parent = parent.transform;
			t.localPosition = localPosition;
			t.localScale = scale;
		}
		SetActive(false);
	}

	public void SetActive(bool active)
	{
		SetActive(active, 0);
	}

	public void SetActive(bool active, int depthOffset)
	{
		IsActive = active;
		DepthOffset = depthOffset;

		GameObject target = _rudder != null ? _rudder : gameObject;

		if (active && depthOffset != 0)
		{
			UIWidget[] widgets = target.GetComponentsInChildren<UIWidget>(true);
			foreach (UIWidget w in widgets)
				w.depth += depthOffset;
		}
		NGUITools.SetActive(target, active);
	}

	void Update()
	{
		if (IsActive && _rudder != null)
			_rudder.transform.Rotate(0f, 0f, rotationSpeed * Time.unscaledDeltaTime);
	}
}
