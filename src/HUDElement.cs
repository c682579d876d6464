/*
 * Registers each HUD GameObject in a static table keyed by its element type, so static calls can
 * show or hide any element by type. Unlock states are stored as "true" or "false" strings in
 * GameDataManager, under the element's enum name. ShowHud and ShowAllHudButtons show only unlocked
 * elements. ShowElement also re-hides chat and incentive video whenever it shows something while
 * the player's age is not valid. Each instance scales in with a short tween when enabled and stops
 * the RTS camera for the frame while it is pressed or dragged.
 */
using UnityEngine;
using System.Collections.Generic;

public class HUDElement : MonoBehaviour {
	/// <summary>
	/// Set on application quit; after that ShowElement, and so HideElement, does nothing.
	/// </summary>
	private static bool ApplicationQuitting;
	/// <summary>
	/// One GameObject per element type; a later Awake with the same type replaces the earlier
	/// entry, and NONE is never stored.
	/// </summary>
	protected static Dictionary<eHUDElement, GameObject> allInstances;
	public eHUDElement ElementType;
	public bool scaleOnEnable = true;

	private bool isUnlocked = false;
	private TweenScale scaleTweener;
	private Vector3 targetScale = Vector3.one;		//always store the target scale to be able to compensate for the TweenScale on enable

	private static void AddOrUpdateInstance(HUDElement element) {
		if(allInstances == null) {
			allInstances = new Dictionary<eHUDElement, GameObject>();
		}

		if(allInstances.ContainsKey(element.ElementType)) {
			// Entries for NONE or a missing GameObject are never added or overwritten.
			if(element.ElementType != eHUDElement.NONE && element.gameObject != null) {
				allInstances[element.ElementType] = element.gameObject;
			}
		} else {
			if(element.ElementType != eHUDElement.NONE && element.gameObject != null) {
				allInstances.Add(element.ElementType, element.gameObject);
			}
		}
	}	

	private static void RemoveInstance(HUDElement element) {
		if(allInstances == null) {
			return;
		}

		if(!allInstances.ContainsKey(element.ElementType)) {
			return;
		}

		// Removes the entry for this element's type, whichever GameObject it currently holds.
		allInstances.Remove(element.ElementType);
	}

	public static void HideElement(eHUDElement element) {
		ShowElement(element, false);
	}

	public static void HideHud(bool hideResources = true) {
		// Buttons go first, then the info elements; resource counters are hidden only when
		// hideResources is true.
		HideAllHudButtons();

		HideElement(eHUDElement.PLAYER_NAME);
		HideElement(eHUDElement.XP);
		HideElement(eHUDElement.LEADER_XP);
		HideElement(eHUDElement.NOTORIETY);
		HideElement(eHUDElement.IMMUNITY);
		// Boo #34249 Hide "Show Me How" when "hide HUD" is triggered, otherwise it confuses the player
		HideElement(eHUDElement.SHOW_ME_HOW);

		if(hideResources) {
			HideElement(eHUDElement.GOLD);
			HideElement(eHUDElement.RUM);
			HideElement(eHUDElement.SKULLS);
			HideElement(eHUDElement.CARPENTERS);
			HideElement(eHUDElement.POPULATION);
			HideElement(eHUDElement.DEFENSIVE_POINTS);
			HideElement(eHUDElement.ADD_CHEST);
			HideElement(eHUDElement.CARD_STORE);
			HideElement(eHUDElement.INCENT_VIDEO);
		}
	}

	public static void ShowHud() {
		// No need to check IsUnlocked for buttons -> they handle that themselves
		ShowAllHudButtons();

		if(IsUnlocked(eHUDElement.PLAYER_NAME)) {
			ShowElement(eHUDElement.PLAYER_NAME);
		}

		if(IsUnlocked(eHUDElement.XP)) {
			ShowElement(eHUDElement.XP);
		}

		if(IsUnlocked(eHUDElement.LEADER_XP)) {
			ShowElement(eHUDElement.LEADER_XP);
		}

		if(IsUnlocked(eHUDElement.NOTORIETY)) {
			ShowElement(eHUDElement.NOTORIETY);
		}

		if(IsUnlocked(eHUDElement.IMMUNITY)) {
			ShowElement(eHUDElement.IMMUNITY);
		}

		// Unlocking of SHOW_ME_HOW is handled by the Quest Flow and ShowMeHowButton checkGUIElementUnlock
		if(IsUnlocked(eHUDElement.SHOW_ME_HOW)) {
			ShowElement(eHUDElement.SHOW_ME_HOW);
		}

		if(IsUnlocked(eHUDElement.GOLD)) {
			ShowElement(eHUDElement.GOLD);
		}

		if(IsUnlocked(eHUDElement.RUM)) {
			ShowElement(eHUDElement.RUM);
		}

		if(IsUnlocked(eHUDElement.SKULLS)) {
			ShowElement(eHUDElement.SKULLS);
		}

		if(IsUnlocked(eHUDElement.CARPENTERS)) {
			ShowElement(eHUDElement.CARPENTERS);
		}

		if(IsUnlocked(eHUDElement.POPULATION)) {
			ShowElement(eHUDElement.POPULATION);
		}

		if(IsUnlocked(eHUDElement.DEFENSIVE_POINTS)) {
			ShowElement(eHUDElement.DEFENSIVE_POINTS);
		}

		if(IsUnlocked(eHUDElement.ADD_CHEST)) {
			ShowElement(eHUDElement.ADD_CHEST);
		}

		if(IsUnlocked(eHUDElement.CARD_STORE)) {
			ShowElement(eHUDElement.CARD_STORE);
		}

		if(IsUnlocked(eHUDElement.INCENT_VIDEO)) {
			ShowElement(eHUDElement.INCENT_VIDEO);
		}
	}

	public static void HideAllHudButtons() {
		HideElement(eHUDElement.BLACK_MARKET);
		HideElement(eHUDElement.CONSTRUCTION);
		HideElement(eHUDElement.TOPLIST);
		HideElement(eHUDElement.SOCIAL_HUB);
		HideElement(eHUDElement.BATTLE_MENU);
		HideElement(eHUDElement.SHOW_ME_HOW);
		HideElement(eHUDElement.BATTLE_LOG);
		HideElement(eHUDElement.SETTINGS);
		HideElement(eHUDElement.CHAT);
		HideElement(eHUDElement.PEARL_SHOP);
		HideElement(eHUDElement.SPECIAL_OFFERS);
	}

	public static void ShowAllHudButtons() {
		if(IsUnlocked(eHUDElement.BLACK_MARKET)) {
			ShowElement(eHUDElement.BLACK_MARKET);
		}

		if(IsUnlocked(eHUDElement.CONSTRUCTION)) {
			ShowElement(eHUDElement.CONSTRUCTION);
		}

		if(IsUnlocked(eHUDElement.TOPLIST)) {
			ShowElement(eHUDElement.TOPLIST);
		}

		if(IsUnlocked(eHUDElement.SOCIAL_HUB)) {
			ShowElement(eHUDElement.SOCIAL_HUB);
		}

		if(IsUnlocked(eHUDElement.BATTLE_MENU)) {
			ShowElement(eHUDElement.BATTLE_MENU);
		}

		if(IsUnlocked(eHUDElement.SHOW_ME_HOW)) {
			ShowElement(eHUDElement.SHOW_ME_HOW);
		}

		if(IsUnlocked(eHUDElement.BATTLE_LOG)) {
			ShowElement(eHUDElement.BATTLE_LOG);
		}

		if(IsUnlocked(eHUDElement.SETTINGS)) {
			ShowElement(eHUDElement.SETTINGS);
		}

		if(IsUnlocked(eHUDElement.CHAT)) {
			ShowElement(eHUDElement.CHAT);
		}

		if(IsUnlocked(eHUDElement.PEARL_SHOP)) {
			ShowElement(eHUDElement.PEARL_SHOP);
		}

		if(IsUnlocked(eHUDElement.SPECIAL_OFFERS)) {
			ShowElement(eHUDElement.SPECIAL_OFFERS);
		}
	}

	public static bool IsElementActive(eHUDElement element) {
		// ALL has no single object, so it never counts as active.
		if(element == eHUDElement.ALL) {
			return false;
		}

		if(allInstances == null) {
			return false;
		}

		if(allInstances.ContainsKey(element)) {
			GameObject go = null;
			allInstances.TryGetValue(element, out go);
			if(go) {
				return NGUITools.GetActive(go);
			}
		}

		return false;
	}

	public static void ShowElement(eHUDElement element, bool status = true) {
		if(ApplicationQuitting) {
			return;
		}

		if(allInstances == null) {
			return;
		}

		// ALL applies the status to every registered object; any other type touches only its own
		// entry, and unknown types are ignored.
		switch(element) {
			case eHUDElement.ALL:
				foreach(KeyValuePair<eHUDElement, GameObject> kvp in allInstances) {
					// Objects already in the requested state are left alone, which avoids needless
					// SetActive calls.
					if(kvp.Value != null && NGUITools.GetActive(kvp.Value) != status) {
						NGUITools.SetActive(kvp.Value, status);
					}
				}
				break;
			default:
				if(allInstances.ContainsKey(element)) {
					GameObject go = null;
					allInstances.TryGetValue(element, out go);
					if(go && NGUITools.GetActive(go) != status) {
						NGUITools.SetActive(go, status);
					}
				}
				break;
		}

		// Update visual state
		if(HUDPanel.instance) {
			// Set for every call, including ones that changed nothing.
			HUDPanel.instance.forceRefresh = true;
		}

		if(!GameDataManager.Instance.IsValidAge()) {
			if(status) {
				// If something is to be showed, validate if we're under age
				// and prevent showing certain "unsave" elements instead.
				// Note: this also ensures, that the elements will not be showed
				// after level-ups(e.g. the chat may be unlocked
				// after the player leveled and caused a HUD refresh).
				HideElement(eHUDElement.CHAT);
				// HideElement calls ShowElement with status false, so this check does not run
				// again inside these calls and cannot recurse.
				HideElement(eHUDElement.INCENT_VIDEO);
			}
		}
	}

	public static void Lock(eHUDElement elementToUnlock, bool status = true) {
		// Locking is unlocking with the status inverted: Lock(x) stores "false".
		Unlock(elementToUnlock, !status);
	}

	public static void Unlock(eHUDElement elementToUnlock, bool status = true) {
		if(GameDataManager.Instance != null) {
			// Stored and saved at once; with no GameDataManager the call changes nothing.
			GameDataManager.Instance.SetData(elementToUnlock.ToString(), !status ? "false" : "true");
			GameDataManager.Instance.SaveData();
		}
	}

	public static bool IsUnlocked(eHUDElement element) {
		// Unknown keys and a missing GameDataManager both count as locked.
		return GameDataManager.Instance != null&& GameDataManager.Instance.GetDataBool(element.ToString());
	}

	/// <summary>
	/// Reset all unlocks - used by the IAP Mobile Store to prevent iOS app review issues.
	/// </summary>
	public static void ResetUnlocked() {
		// Casts each integer from 0 to 51 to an element type and sets every type except NONE and
		// ALL to "false".
		for(int i = 0; i < 52; i++) {
			eHUDElement element = (eHUDElement)i;
			switch(element) {
				case eHUDElement.NONE:
				case eHUDElement.ALL:
					break;
				default:
					GameDataManager.Instance.SetData(element.ToString(), "false");
					break;
			}
		}
	}

	/// <summary>
	/// Unlock all - used by the IAP Mobile Store to prevent iOS app review issues.
	/// </summary>
	public static void UnlockAll() {
		// Same range as ResetUnlocked; every type except NONE, ALL and SPECIAL_OFFERS is set to
		// "true", then everything is saved once.
		for(int i = 0; i < 52; i++) {
			eHUDElement element = (eHUDElement)i;
			switch(element) {
				case eHUDElement.NONE:
				case eHUDElement.ALL:
					break;
				default:
					// Boo #33907. Don't unlock gunpowder special offer
					if(element != eHUDElement.SPECIAL_OFFERS) {
						GameDataManager.Instance.SetData(element.ToString(), "true");
					}
					break;
			}
		}
		GameDataManager.Instance.SaveData();
	}

	private void Awake() {
		// Captured before OnEnable shrinks the object, so the tween always ends at the authored
		// scale.
		targetScale = transform.localScale;

		AddOrUpdateInstance(this);
	}

	[System.Reflection.Obfuscation(Feature = "renaming")]
	private void OnPress(bool isPressed) {
		// Stopping the camera for this frame keeps a press on the HUD from also moving the camera.
		if(isPressed && RtsCamera.instance) {
			RtsCamera.instance.FreezeForThisFrame = true;
		}
	}

	[System.Reflection.Obfuscation(Feature = "renaming")]
	private void OnDrag(Vector2 delta) {
		// Stops the camera for every drag frame, not only the first.
		if(RtsCamera.instance) {
			RtsCamera.instance.FreezeForThisFrame = true;
		}
	}

	private void OnEnable() {
		if(scaleOnEnable) {
			// Starts almost at zero and grows to targetScale over 0.2 seconds; the tween is reset
			// and played once without a custom curve.
			transform.localScale = Vector3.one * 0.001f;
			scaleTweener = TweenScale.Begin(gameObject, 0.2f, targetScale);
			if(scaleTweener != null) {
				scaleTweener.style = UITweener.Style.Once;
				scaleTweener.animationCurve = null;
				scaleTweener.ResetToBeginning();
				scaleTweener.enabled = true;
				scaleTweener.PlayForward();
			}
		}
	}

	private void Start() {
		if(GameDataManager.Instance != null) {
			// Without a GameDataManager the element counts as locked and is hidden.
			isUnlocked = GameDataManager.Instance.GetDataBool(ElementType.ToString());
		}

		if(!isUnlocked) {
			HideElement(ElementType);
		}

		// The retreat label is always hidden at start, whether or not it is unlocked.
		if(ElementType == eHUDElement.RETREAT_LABEL) {
			HideElement(ElementType);
		}
	}

	private void OnApplicationQuit() {
		ApplicationQuitting = true;
		RemoveInstance(this);
	}
}
