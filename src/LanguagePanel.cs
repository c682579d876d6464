/*
 * A settings popup that builds one button for each language code except NONE on first open, and
 * reuses them afterwards. Each open refreshes the toggles so that only the current language is on.
 * Picking a language maps it to its two-letter string and applies it through the game manager when
 * one exists, or directly otherwise. Then the popup closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Settings popup listing the languages; picking one stores it as the player's language (which
/// loads its texts) and closes the popup. The current language's toggle is on.
/// </summary>
public class LanguagePanel : SettingsPopupPanel
{
	public UILabel headerLabel;
	public UIGrid grid;
	public GameObject languageButtonPrefab;

	private Dictionary<GameObject, LanguageCode> _buttons = new Dictionary<GameObject, LanguageCode>();

	public override void OpenPanel()
	{
		base.OpenPanel();
		if (headerLabel)
		{
			headerLabel.text = Language.Get("BUTTON_LANGUAGE", "Text");
		}
		// Buttons are built only on the first open, so later opens don't add duplicates.
		if (_buttons.Count == 0)
		{
			CreateButtons();
		}
		UpdateToggles();
	}

	private void CreateButtons()
	{
		GameObject parent = grid != null ? grid.gameObject : gameObject;
		foreach (LanguageCode code in Enum.GetValues(typeof(LanguageCode)))
		{
			if (code == LanguageCode.NONE)
			{
				continue;
			}
			GameObject button = languageButtonPrefab != null ? NGUITools.AddChild(parent, languageButtonPrefab) : NGUITools.AddChild(parent);
			button.name = code.ToString();
			UILabel label = button.GetComponentInChildren<UILabel>();
			if (label)
			{
				// The text key is "LANGUAGE_" followed by the enum name.
				label.text = Language.Get("LANGUAGE_" + code, "Text");
			}
			UIEventListener.Get(button).onClick += OnLanguageClicked;
			_buttons.Add(button, code);
		}
		if (grid)
		{
			grid.Reposition();
		}
	}

	private void UpdateToggles()
	{
		LanguageCode current = Language.CurrentLanguage();
		foreach (KeyValuePair<GameObject, LanguageCode> pair in _buttons)
		{
			UIToggle toggle = pair.Key.GetComponent<UIToggle>();
			if (toggle)
			{
				toggle.value = pair.Value == current;
			}
		}
	}

	private void OnLanguageClicked(GameObject go)
	{
		LanguageCode code;
		if (!_buttons.TryGetValue(go, out code))
		{
			return;
		}
		SelectLanguage(code);
	}

	internal void SelectLanguage(LanguageCode code)
	{
		string twoLetterCode = LocalizationSettings.GetLanguageString(code);
		// A code with no language string changes nothing, and the popup stays open.
		if (string.IsNullOrEmpty(twoLetterCode))
		{
			return;
		}
		if (GameManager.Instance)
		{
			// Without a GameManager, the language is applied directly instead.
			GameManager.Instance.PlayerLanguage = twoLetterCode;
		}
		else
		{
			Language.ApplyLanguage(twoLetterCode);
		}
		// Toggles are refreshed before closing, so the next open starts from the same state either
		// way.
		UpdateToggles();
		ClosePanel();
	}
}
