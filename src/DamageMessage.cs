using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Floating damage (positive) or heal (negative) number above a unit or building. Messages come
/// from a pool; each rises by speedY, follows its target, fades once lifeTime is used up and then
/// goes back to the pool.
/// </summary>
public class DamageMessage : MonoBehaviour
{
	/// <summary>
	/// When true, hits landing while a message is still alive add to it instead of opening a new one.
	/// </summary>
	public static bool useAdditiveMessages = true;
	public static int initCount { get { return pool.Count + active.Count; } }

	private static List<DamageMessage> pool = new List<DamageMessage>();
	private static List<DamageMessage> active = new List<DamageMessage>();

	public UILabel label;

	public int currentAmount { get; private set; }
	public float lifeTime;
	public float scale = 1f;
	public float fadeOutSpeed = 2f;
	public float speedY = 2f;
	public float alpha = 1f;

	public const float DefaultLifeTime = 1f;
	public const float HeightAboveTarget = 2f;

	private Transform followTarget;
	private Vector3 position;
	private float height;
	private Color color = Color.white;

	/// <summary>
	/// Creates pooled messages until the pool holds count of them.
	/// </summary>
	public static void InitializePool(int count)
	{
		pool.RemoveAll(m => m == null);
		active.RemoveAll(m => m == null);
		while (initCount < count)
		{
			DamageMessage msg = Create();
			msg.gameObject.SetActive(false);
			pool.Add(msg);
		}
	}

	private static DamageMessage Create()
	{
		GameObject go = new GameObject("DamageMessage");
		DamageMessage msg = go.AddComponent<DamageMessage>();
		msg.label = go.AddComponent<UILabel>();
		return msg;
	}

	/// <summary>
	/// Shows amount above target; takes a pooled message or makes a new one when the pool is empty.
	/// </summary>
	public static DamageMessage Init(Transform target, int amount)
	{
		DamageMessage msg = null;
		while (pool.Count > 0 && msg == null)
		{
			msg = pool[pool.Count - 1];
			pool.RemoveAt(pool.Count - 1);
		}
		if (msg == null)
			msg = Create();

		active.Add(msg);
		msg.Reset(target, amount);
		msg.gameObject.SetActive(true);
		return msg;
	}

	private void Reset(Transform target, int amount)
	{
		lifeTime = DefaultLifeTime;
		scale = 1f;
		fadeOutSpeed = 2f;
		speedY = 2f;
		alpha = 1f;
		height = HeightAboveTarget;
		followTarget = target;
		position = target != null ? target.position : Vector3.zero;
		SetColor(Color.white);
		SetAmount(amount);
		UpdateTransform();
	}

	public void SetAmount(int amount)
	{
		currentAmount = amount;
		if (label)
			label.text = amount < 0 ? "+" + (-amount).ToString() : "-" + amount.ToString();
	}

	public void SetColor(Color newColor)
	{
		color = newColor;
		if (label)
			label.color = newColor;
	}

	/// <summary>
	/// A null target leaves the message where it is.
	/// </summary>
	public void SetFollowTarget(Transform target)
	{
		if (followTarget != null)
			position = followTarget.position;
		followTarget = target;
	}

	void Update()
	{
		Tick(Time.deltaTime);
	}

	/// <summary>
	/// Advances the message by dt seconds; it returns to the pool once it has faded out.
	/// </summary>
	public void Tick(float dt)
	{
		height += speedY * dt;
		if (lifeTime > 0f)
		{
			lifeTime -= dt;
		}
		else
		{
			alpha -= fadeOutSpeed * dt;
			if (label)
			{
				Color c = color;
				c.a = Mathf.Clamp01(alpha);
				label.color = c;
			}
			if (alpha <= 0f)
			{
				Release();
				return;
			}
		}
		UpdateTransform();
	}

	private void UpdateTransform()
	{
		if (followTarget != null)
			position = followTarget.position;
		transform.position = position + Vector3.up * height;
		transform.localScale = Vector3.one * scale;
	}

	private void Release()
	{
		followTarget = null;
		active.Remove(this);
		if (!pool.Contains(this))
			pool.Add(this);
		gameObject.SetActive(false);
	}
}
