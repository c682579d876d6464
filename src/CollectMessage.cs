using UnityEngine;

/// <summary>
/// Floating "+amount" message of a collected resource. It rises and fades over its lifetime, then
/// removes itself. A world position is followed through the main camera.
/// </summary>
public class CollectMessage : MonoBehaviour
{
	public UILabel textLabel;
	public UILabel titleLabel;
	public UISprite iconSprite;

	public float lifeTime = 1.5f;
	public float riseSpeed = 60f;

	public int Amount { get; private set; }
	public string Title { get; private set; }
	public string Icon { get; private set; }

	private bool hasWorldPosition;
	private Vector3 worldPosition;
	private Vector3 offset;
	private float age;

	public void SetTitle(string title)
	{
		Title = title;
		if (titleLabel)
		{
			titleLabel.text = title;
			NGUITools.SetActive(titleLabel.gameObject, !string.IsNullOrEmpty(title));
		}
	}

	/// <summary>
	/// A normal message shows the icon sprite; otherwise the icon is hidden.
	/// </summary>
	public void SetCollectedIcon(string icon, bool normal)
	{
		Icon = icon;
		if (iconSprite)
		{
			iconSprite.spriteName = icon;
			NGUITools.SetActive(iconSprite.gameObject, normal && !string.IsNullOrEmpty(icon));
		}
	}

	public void SetCollectedAmount(int amount)
	{
		Amount = amount;
		if (textLabel)
			textLabel.text = (amount >= 0 ? "+" : "") + amount.ToString();
	}

	public void SetScreenPosition(Vector3 position)
	{
		hasWorldPosition = false;
		transform.position = ScreenToUI(position);
		baseLocalPosition = transform.localPosition;
		UpdatePosition();
	}

	public void SetWorldPosition(Vector3 position)
	{
		hasWorldPosition = true;
		worldPosition = position;
		UpdatePosition();
	}

	/// <summary>
	/// Offset in UI units added to the position, e.g. to stack several messages.
	/// </summary>
	public void SetOffset(Vector3 newOffset)
	{
		offset = newOffset;
		UpdatePosition();
	}

	void Update()
	{
		age += Time.deltaTime;
		offset.y += riseSpeed * Time.deltaTime;
		UpdatePosition();

		float alpha = Mathf.Clamp01(1f - age / Mathf.Max(0.01f, lifeTime));
		if (textLabel)
			textLabel.alpha = alpha;

		if (age >= lifeTime)
			Destroy(gameObject);
	}

	private Vector3 baseLocalPosition;

	private void UpdatePosition()
	{
		if (hasWorldPosition && Camera.main != null)
		{
			transform.position = ScreenToUI(Camera.main.WorldToScreenPoint(worldPosition));
			baseLocalPosition = transform.localPosition;
		}
		transform.localPosition = baseLocalPosition + offset;
	}

	private static Vector3 ScreenToUI(Vector3 screen)
	{
		Camera uiCamera = GUIManager.Instance != null ? GUIManager.Instance.uiCamera : null;
		if (uiCamera == null)
			return screen;
		screen.z = 0f;
		return uiCamera.ScreenToWorldPoint(screen);
	}
}
