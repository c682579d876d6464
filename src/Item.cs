using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the usable items on the HUD (consumables, leader skills, gifts). A press selects and
/// activates the item; only one item is active at a time (ActiveItem). Items show their amount,
/// a disabled look and a cooldown, and targeted ones draw their range on the reference plane.
/// </summary>
public class Item : MonoBehaviour
{
	public enum ItemType
	{
		GOLD,
		RUM,
		SKULLS
	}

	public static Item ActiveItem;
	public static GameObject referencePlane;
	public static bool m_bFreezeCamera;

	private static List<Item> s_AllItems = new List<Item>();

	public UISprite m_Sprite;
	public UISprite m_SelectedSprite;
	public UISprite m_DisabledSprite;
	public UISprite m_CoolDownSprite;
	public UILabel m_AmountLabel;
	public Color ReferenceColor = Color.green;
	public string ReadyAnimationName = string.Empty;

	protected int m_Amount = -1;
	protected bool m_Enabled = true;
	protected bool m_leaderSkill;
	protected float m_Range;
	protected float m_CoolDown;
	protected float m_CoolDownTime;

	protected bool IsActive;
	protected bool IsCombatItem;

	protected virtual void Awake()
	{
		s_AllItems.Add(this);
		SetSelected(false);
		if (m_Amount >= 0)
		{
			SetAmount(m_Amount);
		}
	}

	protected virtual void OnEnable()
	{
		SetSelected(IsActive);
	}

	protected virtual void OnDestroy()
	{
		s_AllItems.Remove(this);
		if (ActiveItem == this)
		{
			ActiveItem = null;
		}
	}

	/// <summary>
	/// Turns every item off, e.g. when the raid ends.
	/// </summary>
	public static void DisableAllItems()
	{
		for (int i = s_AllItems.Count - 1; i >= 0; i--)
		{
			Item item = s_AllItems[i];
			if (item == null)
			{
				continue;
			}
			if (item.IsActive)
			{
				item.UnregisterEvents();
			}
			item.SetEnabled(false, false);
		}
		ActiveItem = null;
	}

	/// <summary>
	/// A press on an enabled item activates it, a second press deactivates it.
	/// </summary>
	public virtual void OnPress(bool isDown)
	{
		if (!isDown || !m_Enabled)
		{
			return;
		}
		if (IsActive)
		{
			OnDeactivate();
			SetSelected(false);
		}
		else
		{
			SetSelected(true);
			OnActivate();
		}
	}

	public virtual void OnActivate()
	{
		SetSelected(IsActive);
	}

	public virtual void OnDeactivate()
	{
		IsActive = false;
		if (ActiveItem == this)
		{
			ActiveItem = null;
		}
		SetSelected(false);
	}

	public virtual void UnregisterEvents()
	{
		IsActive = false;
		if (ActiveItem == this)
		{
			ActiveItem = null;
		}
		SetSelected(false);
	}

	/// <summary>
	/// Told to the battle card holding the item, which spends one use and starts the cooldown.
	/// </summary>
	protected void ItemUsed()
	{
		BattleCardButton card = GetComponentInParent<BattleCardButton>();
		if (card)
		{
			card.ActivationFinished();
		}
	}

	public void SetSelected(bool selected)
	{
		if (m_SelectedSprite)
		{
			NGUITools.SetActive(m_SelectedSprite.gameObject, selected && m_Enabled);
		}
	}

	/// <summary>
	/// showDisabled swaps the normal sprite for the disabled one; otherwise only taps are refused.
	/// </summary>
	public void SetEnabled(bool enable, bool showDisabled)
	{
		m_Enabled = enable;
		if (!enable)
		{
			SetSelected(false);
		}
		if (m_DisabledSprite)
		{
			NGUITools.SetActive(m_DisabledSprite.gameObject, !enable && showDisabled);
		}
		if (m_Sprite)
		{
			m_Sprite.color = enable ? Color.white : Color.gray;
		}
		Collider col = GetComponent<Collider>();
		if (col)
		{
			col.enabled = enable;
		}
	}

	public void SetAmount(int amount)
	{
		m_Amount = amount;
		if (m_AmountLabel)
		{
			m_AmountLabel.text = Mathf.Max(0, amount).ToString();
		}
	}

	/// <summary>
	/// The item stays disabled for the given seconds; the cooldown sprite empties meanwhile.
	/// </summary>
	public void StartCoolDown(float seconds)
	{
		if (seconds <= 0f)
		{
			return;
		}
		m_CoolDown = seconds;
		StartCoroutine(CoolDownRoutine(seconds));
	}

	private IEnumerator CoolDownRoutine(float total)
	{
		SetEnabled(false, false);
		while (m_CoolDown > 0f)
		{
			if (m_CoolDownSprite)
			{
				m_CoolDownSprite.fillAmount = m_CoolDown / total;
			}
			yield return null;
			m_CoolDown -= Time.deltaTime;
		}
		m_CoolDown = 0f;
		if (m_CoolDownSprite)
		{
			m_CoolDownSprite.fillAmount = 0f;
		}
		SetEnabled(true, false);
	}

	/// <summary>
	/// While the item is targeting, the range plane (m_Range around the finger) follows the touch
	/// and the camera stays still.
	/// </summary>
	protected IEnumerator UpdateReferencePlane(Color color)
	{
		if (referencePlane == null)
		{
			GameObject resource = Resources.Load("Misc/Plane_Rigged") as GameObject;
			if (resource)
			{
				referencePlane = Instantiate(resource) as GameObject;
			}
			if (referencePlane == null)
			{
				yield break;
			}
			referencePlane.name = "Effect Range";
			referencePlane.transform.eulerAngles = Vector3.right * 90;
		}
		Renderer planeRenderer = referencePlane.GetComponentInChildren<Renderer>();
		if (planeRenderer && planeRenderer.material)
		{
			planeRenderer.material.SetColor("_TintColor", color);
		}
		referencePlane.transform.localScale = Vector3.one * m_Range * 2;
		m_bFreezeCamera = true;

		while (IsActive && TouchManager.Instance != null)
		{
			Vector3 hitPoint = TouchManager.Instance.HitPointOnHeld;
			if (hitPoint == Vector3.zero || hitPoint.y == -10000)
			{
				referencePlane.SetActive(false);
			}
			else
			{
				ToolKit.DropToGround(ref hitPoint);
				referencePlane.transform.position = hitPoint;
				referencePlane.SetActive(true);
			}
			yield return null;
		}

		if (referencePlane)
		{
			referencePlane.SetActive(false);
		}
		m_bFreezeCamera = false;
	}
}
