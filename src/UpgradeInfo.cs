using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// One stat row of the card upgrade panel: name, value and the bonus the upgrade adds. Applying
/// counts the value up to value + bonus, then fires OnUpdateOver, which starts the next row.
/// </summary>
public class UpgradeInfo : MonoBehaviour
{
	public enum ValueType
	{
		INT,
		FLOAT
	}

	public UILabel _nameLabel;
	public UILabel _valueLabel;
	public UILabel _bonusLabel;
	/// <summary>
	/// Seconds the value takes to count up.
	/// </summary>
	public float _updateTime = 0.5f;

	public Action OnUpdateOver;

	private float _value;
	private float _bonus;
	private ValueType _valueType = ValueType.INT;
	private bool _numeric;
	private string _newValueText = string.Empty;
	private bool _applied;

	/// <summary>
	/// Chains this row after previous: it applies when previous is over.
	/// </summary>
	internal void Init(UpgradeInfo previous)
	{
		if (previous != null)
		{
			previous.OnUpdateOver += ApplyChanges;
		}
	}

	internal void SetValue(string name, float value, float bonus, ValueType valueType)
	{
		_numeric = true;
		_value = value;
		_bonus = bonus;
		_valueType = valueType;
		SetLabels(name, Format(value), "+" + Format(bonus));
	}

	internal void SetValue(string name, string value, string bonus)
	{
		_numeric = false;
		_newValueText = bonus;
		SetLabels(name, value, bonus);
	}

	private void SetLabels(string name, string value, string bonus)
	{
		_applied = false;
		if (_nameLabel != null)
		{
			_nameLabel.text = Language.Get(name);
		}
		if (_valueLabel != null)
		{
			_valueLabel.text = value;
		}
		if (_bonusLabel != null)
		{
			_bonusLabel.text = bonus;
			NGUITools.SetActive(_bonusLabel.gameObject, true);
		}
	}

	private string Format(float value)
	{
		return _valueType == ValueType.INT ? Mathf.RoundToInt(value).ToString() : value.ToString("0.##");
	}

	/// <summary>
	/// Moves the bonus into the value once; later calls do nothing.
	/// </summary>
	internal void ApplyChanges()
	{
		if (_applied || this == null)
		{
			return;
		}
		_applied = true;
		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(CountUp());
		}
		else
		{
			Finish();
		}
	}

	private IEnumerator CountUp()
	{
		if (_numeric && _valueLabel != null)
		{
			float time = 0f;
			while (time < _updateTime)
			{
				time += Time.deltaTime;
				_valueLabel.text = Format(_value + _bonus * Mathf.Clamp01(time / _updateTime));
				yield return null;
			}
		}
		Finish();
	}

	private void Finish()
	{
		if (_valueLabel != null)
		{
			_valueLabel.text = _numeric ? Format(_value + _bonus) : _newValueText;
		}
		if (_bonusLabel != null)
		{
			NGUITools.SetActive(_bonusLabel.gameObject, false);
		}
		if (OnUpdateOver != null)
		{
			OnUpdateOver();
		}
	}
}
