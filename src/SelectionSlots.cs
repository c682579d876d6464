using UnityEngine;

/// <summary>
/// The squad slots of the squad selection screen. One slot is selected at a time (the next card
/// goes there); a slot whose unlock mansion level is above the player's is locked.
/// </summary>
public class SelectionSlots : MonoBehaviour
{
	public static SelectionSlots instance;

	public SelectionSlot[] slots = new SelectionSlot[0];
	public int[] unlockMansionLevel = new int[0];

	public SelectionSlot currentSelected { get; private set; }

	void Awake()
	{
		instance = this;
		if (slots == null || slots.Length == 0)
		{
			slots = GetComponentsInChildren<SelectionSlot>(true);
		}
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public SelectionSlot GetSlotAt(int index)
	{
		if (index < 0 || index >= slots.Length)
		{
			return null;
		}
		return slots[index];
	}

	public int GetIndexForSlot(SelectionSlot slot)
	{
		return System.Array.IndexOf(slots, slot);
	}

	public bool checkIsLockSlot(SelectionSlot slot)
	{
		int index = GetIndexForSlot(slot);
		if (index < 0)
		{
			return true;
		}
		if (unlockMansionLevel == null || index >= unlockMansionLevel.Length || GameManager.Instance == null)
		{
			return false;
		}
		return GameManager.Instance.MansionLevel < unlockMansionLevel[index];
	}

	public void InitLockImg()
	{
		for (int i = 0; i < slots.Length; i++)
		{
			if (slots[i] != null && slots[i].lockImg != null)
			{
				slots[i].lockImg.SetActive(checkIsLockSlot(slots[i]));
			}
		}
	}

	public void SelectFirstSlot()
	{
		for (int i = 0; i < slots.Length; i++)
		{
			if (slots[i] != null && !checkIsLockSlot(slots[i]))
			{
				SelectSlot(slots[i], false);
				return;
			}
		}
	}

	/// <summary>
	/// Null deselects all; a locked slot is not selected.
	/// </summary>
	public void SelectSlot(SelectionSlot slot, bool wasTapped)
	{
		if (slot != null && checkIsLockSlot(slot))
		{
			return;
		}
		for (int i = 0; i < slots.Length; i++)
		{
			if (slots[i] != null && slots[i] != slot)
			{
				slots[i].SetSelected(false);
			}
		}
		currentSelected = slot;
		if (slot != null)
		{
			slot.SetSelected(true, wasTapped);
			// The pages show the player's cards of the kind the selected slot takes.
			if (SquadSelectionScreen.instance != null)
			{
				SquadSelectionScreen.instance.InitPage(slot.cardType);
			}
		}
	}
}
