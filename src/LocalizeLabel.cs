/*
 * Sets the UILabel on this object to the localized text for its key and sheet, and again whenever
 * the language changes.
 */
using System;
using UnityEngine;
using DeltaDNA;

public class LocalizeLabel : MonoBehaviour
{
	public string _key;

	public string _sheet;

	public bool _needChangeByFaction;

	private void Init()
	{
		if (this == null)
		{
			return;
		}
		if (this._key != null && this._sheet != null)
		{
			UILabel component = base.GetComponent<UILabel>();
			if (component)
			{
				if (this._needChangeByFaction && GameManager.Instance != null && GameManager.Instance.Faction == Faction.ALIENS)
				{
					// The key itself is rewritten, so "HUMAN_NAME" becomes "ALIENS_NAME" once and
					// stays so on later refreshes.
					this._key = this._key.Replace("HUMAN_", "ALIENS_");
				}
				component.text = Language.Get(this._key, this._sheet);
			}
		}
	}

	private void OnEnable()
	{
		if (this == null)
		{
			return;
		}
		this.Init();
		Language.onLanguageChanged = (Action)Delegate.Combine(Language.onLanguageChanged, new Action(this.Init));
	}

	private void OnDestroy()
	{
		Language.onLanguageChanged = (Action)Delegate.Remove(Language.onLanguageChanged, new Action(this.Init));
	}
}
