using UnityEngine;

/// <summary>
/// Base of world objects the TouchManager presses, holds and releases. The On* calls come straight
/// from the TouchManager and raise the matching events with this object.
/// </summary>
public class TouchableObject : MonoBehaviour
{
	public System.Action<TouchableObject> onPress;
	public System.Action<TouchableObject> onHeld;
	public System.Action<TouchableObject> onRelease;

	private Transform _cachedTransform;
	private GameObject _cachedGameObject;
	private Collider _cachedCollider;

	/// <summary>
	/// Looked up on first use, so subclasses may read it before Start.
	/// </summary>
	public Transform cachedTransform
	{
		get
		{
			if (_cachedTransform == null)
				_cachedTransform = transform;
			return _cachedTransform;
		}
	}

	public GameObject cachedGameObject
	{
		get
		{
			if (_cachedGameObject == null)
				_cachedGameObject = gameObject;
			return _cachedGameObject;
		}
	}

	public Collider cachedCollider
	{
		get
		{
			if (_cachedCollider == null)
				_cachedCollider = GetComponent<Collider>();
			return _cachedCollider;
		}
	}

	public virtual void Start()
	{
		_cachedTransform = transform;
		_cachedGameObject = gameObject;
	}

	public virtual void OnDestroy()
	{
		onPress = null;
		onHeld = null;
		onRelease = null;
	}

	public virtual void OnPress()
	{
		if (onPress != null)
			onPress(this);
	}

	public virtual void OnHeld()
	{
		if (onHeld != null)
			onHeld(this);
	}

	public virtual void OnRelease()
	{
		if (onRelease != null)
			onRelease(this);
	}
}
