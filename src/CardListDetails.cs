/*
 * Represents one card in the squad selection list, building its visual from a loaded prefab and
 * running a two-step selection. The first selection highlights the card, and a second selection or
 * a tap also shows its use button. A static reference keeps one card selected at a time by
 * deselecting the previous one, and the use button passes the card to SquadSelectionScreen.
 */
using System.Reflection;
using UnityEngine;

public class CardListDetails : MonoBehaviour
{
	public enum Status
	{
		NotSelected = 0,
		Selected = 1,
		ShowingButton = 2
	}

	/// <summary>
	/// Shared by all instances; holds the card selected last, which is deselected when another card
	/// is selected.
	/// </summary>
	private static CardListDetails PreviouslySelected;

	public BoxCollider cachedCollider;

	public eCardType cardType;

	public eCardName cardName;

	public int index;

	public GameObject Card;

	public CardUIBase CardUIBase;

	private Status m_status;

	private float dragStartPos;

	private bool m_isDragging;

	/// <summary>
	/// Loads the card prefab and parents it here at zero offset, unit scale and no rotation. If the
	/// load fails, CardUIBase stays null and later calls skip the visuals.
	/// </summary>
	private void Awake()
	{
		Object @object = ResourceManager.Load("GUI/Panels/Cards/CardBase");
		if (@object != null)
		{
			Card = (GameObject)Object.Instantiate(@object);
			CardUIBase = Card.GetComponent<CardUIBase>();
			Card.transform.parent = base.gameObject.transform;
			Card.transform.localScale = Vector3.one;
			Card.transform.localPosition = Vector3.zero;
			Card.transform.localRotation = Quaternion.identity;
		}
	}

	public void init(int pIndex)
	{
		index = pIndex;
		m_status = Status.NotSelected;
		if (CardUIBase != null)
		{
			// Registers OnUse on the use button, then hides the button and the highlight so the
			// card starts unselected.
			CardUIBase.ShowUseButton(true, new EventDelegate(OnUse));
			CardUIBase.ShowHighlight(false);
			CardUIBase.ShowUseButton(false);
		}
		m_isDragging = false;
	}

	protected virtual void OnDragStart()
	{
		dragStartPos = TouchManager.Instance.MousePosOnHeld.x;
		m_isDragging = true;
	}

	protected virtual void OnDragEnd()
	{
		m_isDragging = false;
	}

	[ObfuscationAttribute(Feature = "renaming")]
	public void OnPress(bool isPressed)
	{
		// A release that was not part of a drag counts as a tap, so it goes straight to showing
		// the use button.
		if (!isPressed && !m_isDragging)
		{
			SelectThisCard(true);
		}
	}

	public void SelectThisCard(bool wasTapped = false)
	{
		if (SquadSelectionScreen.instance != null)
		{
			SquadSelectionScreen.instance.ShowCardInfo(cardName);
		}
		if (PreviouslySelected != null && this != PreviouslySelected)
		{
			PreviouslySelected.SetSelected(false);
		}
		SetSelected(true, wasTapped);
		PreviouslySelected = this;
	}

	private void SetSelected(bool isSelected, bool wasTapped = false)
	{
		Debug.Log("will set " + base.name + "=" + isSelected + " current status is " + m_status);
		if (isSelected)
		{
			// Selecting a card that is already selected, or any tap, moves it to ShowingButton.
			if (m_status == Status.Selected || wasTapped)
			{
				m_status = Status.ShowingButton;
			}
			else
			{
				m_status = Status.Selected;
			}
			// Cards set to NONE get no button or highlight when selected.
			if (cardName != eCardName.NONE && CardUIBase != null)
			{
				CardUIBase.ShowUseButton(m_status == Status.ShowingButton);
				CardUIBase.ShowHighlight(true);
			}
		}
		else
		{
			m_status = Status.NotSelected;
			if (CardUIBase != null)
			{
				CardUIBase.ShowUseButton(false);
				CardUIBase.ShowHighlight(false);
			}
		}
	}

	private void OnUse()
	{
		if (SquadSelectionScreen.instance != null)
		{
			SquadSelectionScreen.instance.UseCard(cardName);
		}
	}
}
