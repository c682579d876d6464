using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A unit card in the production list or queue, and in the squad selection pages and slots.
/// In squad selection a card held for pressAndHoldDelay can be dragged: dropped on a free slot it
/// goes into that slot, dragged out of its slot it leaves the slot. A tap shows the card's info.
/// </summary>
public class ProductItem : MonoBehaviour
{
	public static List<ProductItem> allInstances = new List<ProductItem>();

	public CardUIBase CardUIBase;
	public eCardName cardName = eCardName.NONE;

	public UILabel amountLabel;
	public UILabel PriceLabel;
	public UILabel TimeLabel;
	public UILabel requirementLabel;
	public UISprite requirementLock;
	public UISprite purchaseButton;
	public UILabel purchaseButtonLabel;
	public GameObject cancelButton;
	public UISprite glowSprite;
	public UISprite incidatorSprite;
	public CardListDetails _longPress;
	public TutorialElement _tutorialElement;

	public bool interactable;
	public float pressAndHoldDelay = 0.5f;
	public SelectionSlot cardSlot;
	public Transform originalParent;

	private bool _dragEnabled = true;
	private bool _dragging;
	private float _pressTime;
	private Transform _transform;

	public Transform cachedTransform
	{
		get
		{
			if (_transform == null)
			{
				_transform = transform;
			}
			return _transform;
		}
	}

	void Awake()
	{
		allInstances.Add(this);
		if (CardUIBase == null)
		{
			CardUIBase = GetComponentInChildren<CardUIBase>();
		}
	}

	void OnDestroy()
	{
		allInstances.Remove(this);
	}

	public void EnableDrag(bool enable)
	{
		_dragEnabled = enable;
	}

	/// <summary>
	/// A card in a slot draws above the slot's own widgets.
	/// </summary>
	public void FixDepth()
	{
		if (cardSlot == null || cardSlot.widget == null)
		{
			return;
		}
		int baseDepth = cardSlot.widget.depth + 1;
		UIWidget[] widgets = GetComponentsInChildren<UIWidget>(true);
		for (int i = 0; i < widgets.Length; i++)
		{
			widgets[i].depth += baseDepth;
		}
	}

	public void Glow(bool glow)
	{
		if (glowSprite)
		{
			NGUITools.SetActive(glowSprite.gameObject, glow);
		}
	}

	public void GlowColor(Color color)
	{
		if (glowSprite)
		{
			glowSprite.color = color;
		}
	}

	void OnPress(bool isPressed)
	{
		if (isPressed)
		{
			_pressTime = Time.realtimeSinceStartup;
			return;
		}
		if (!_dragging && SquadSelectionScreen.instance != null)
		{
			SquadSelectionScreen.instance.OnPressItem(gameObject);
		}
	}

	void OnDragStart()
	{
		if (!interactable || !_dragEnabled || Time.realtimeSinceStartup - _pressTime < pressAndHoldDelay)
		{
			return;
		}
		_dragging = true;
	}

	void OnDragEnd()
	{
		if (!_dragging)
		{
			return;
		}
		_dragging = false;

		GameObject surface = UICamera.hoveredObject;
		SelectionSlot slot = surface != null ? NGUITools.FindInParents<SelectionSlot>(surface) : null;
		SelectionSlots slots = SelectionSlots.instance;
		if (slot != null && slot != cardSlot && slots != null && !slots.checkIsLockSlot(slot))
		{
			slots.SelectSlot(slot, false);
			if (SquadSelectionScreen.instance != null)
			{
				SquadSelectionScreen.instance.UseCard(cardName);
			}
		}
		else if (slot == null && cardSlot != null)
		{
			// Dragged out of its slot: the slot lets go of the card.
			cardSlot.SetSlotCard(false);
		}
	}
}
