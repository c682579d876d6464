/*
 * Drives one squad slot that can hold a card, with the same two-step selection as list cards: a
 * second selection or a tap shows a remove button. A selected slot has its widget depths raised
 * above the other slots. Pressing the slot hands selection to the parent SelectionSlots, and
 * removing the card empties the slot and asks SquadSelectionScreen to rebuild the page for its
 * card type.
 */
using System.Reflection;
using UnityEngine;

public class SelectionSlot : DragTarget
{
	public enum Status
	{
		NotSelected = 0,
		Selected = 1,
		ShowingButton = 2
	}

	public UIWidget widget;

	public BoxCollider cachedCollider;

	public eCardType cardType;

	public eCardName cardName;

	public bool isFirstUnitSquad;

	public GameObject ContentRoot;

	public SelectionSlots parentSlot;

	public GameObject slotLabel;

	public GameObject removeButton;

	public GameObject highlight;

	public GameObject lockImg;

	private Status m_status;

	/// <summary>
	/// Depth read in Awake, used as the base when the slot is not selected.
	/// </summary>
	private int widgetDepth;

	public bool selected
	{
		get
		{
			return m_status != Status.NotSelected;
		}
	}

	/// <summary>
	/// Finds the widget and parent group if they are unset, then hides the highlight and remove
	/// button; highlight and removeButton are expected to be assigned.
	/// </summary>
	private void Awake()
	{
		if (widget == null)
		{
			widget = GetComponent<UIWidget>();
		}
		if (widget)
		{
			widgetDepth = widget.depth;
		}
		if (parentSlot == null)
		{
			parentSlot = NGUITools.FindInParents<SelectionSlots>(base.transform);
		}
		if (removeButton)
		{
			UIEventListener.Get(removeButton).onClick = OnRemoveButtonClicked;
		}
		highlight.SetActive(false);
		removeButton.SetActive(false);
		m_status = Status.NotSelected;
	}

	[ObfuscationAttribute(Feature = "renaming")]
	public void OnPress(bool isPressed)
	{
		if (isPressed)
		{
			parentSlot.SelectSlot(this, true);
		}
	}

	public void SetSelected(bool isSelected, bool wasTapped = false)
	{
		if (isSelected)
		{
			if (m_status == Status.Selected || wasTapped)
			{
				// Selecting a slot that is already selected, or any tap, moves it to
				// ShowingButton; an empty slot still highlights but never shows the remove button.
				m_status = Status.ShowingButton;
			}
			else
			{
				m_status = Status.Selected;
			}
			highlight.SetActive(true);
			if (cardName != eCardName.NONE)
			{
				removeButton.SetActive(m_status == Status.ShowingButton);
			}
		}
		else
		{
			m_status = Status.NotSelected;
			removeButton.SetActive(false);
			highlight.SetActive(false);
		}
	}

	[ObfuscationAttribute(Feature = "renaming")]
	private void ScalingFinished()
	{
		NormalizeDepth();
	}

	/// <summary>
	/// After the widgets are renumbered from zero, a selected slot adds 1000 so it draws above
	/// unselected slots, which add the depth saved in Awake instead.
	/// </summary>
	public void NormalizeDepth()
	{
		if (selected)
		{
			NGUITools.NormalizeWidgetDepths(widget.cachedGameObject);
			UIWidget[] componentsInChildren = widget.GetComponentsInChildren<UIWidget>(true);
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				UIWidget uIWidget = componentsInChildren[i];
				uIWidget.depth += 1000;
			}
			return;
		}
		NGUITools.NormalizeWidgetDepths(widget.cachedGameObject);
		UIWidget[] componentsInChildren2 = widget.GetComponentsInChildren<UIWidget>(true);
		for (int j = 0; j < componentsInChildren2.Length; j++)
		{
			UIWidget uIWidget2 = componentsInChildren2[j];
			uIWidget2.depth += widgetDepth;
		}
	}

	/// <summary>
	/// Passing true marks the slot as filled and hides its placeholder label. Passing false empties
	/// it, destroys the ProductItem child showing the card, and resets cardName. In both cases the
	/// slot is deselected and the page for cardType is rebuilt.
	/// </summary>
	public void SetSlotCard(bool select)
	{
		SetSelected(false);
		if (select)
		{
			slotLabel.SetActive(false);
		}
		else
		{
			slotLabel.SetActive(true);
			cardName = eCardName.NONE;
		}
		ProductItem componentInChildren = GetComponentInChildren<ProductItem>();
		if (componentInChildren && !select)
		{
			Object.Destroy(componentInChildren.gameObject);
		}
		if (SquadSelectionScreen.instance != null)
		{
			SquadSelectionScreen.instance.InitPage(cardType, true);
		}
	}

	private void OnRemoveButtonClicked(GameObject button)
	{
		SetSlotCard(false);
		SelectionSlots.instance.SelectSlot(this, false);
	}
}
