// Stands in for NGUI (Tasharen's UI kit): UIButtonColor, UIButton, UIPlaySound, UIProgressBar, UISlider, UIToggle, UIInput, UIPopupList.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>Tints the target widget by state: normal, hover, pressed, disabled.</summary>
public class UIButtonColor : UIWidgetContainer
{
	public enum State { Normal, Hover, Pressed, Disabled }

	public GameObject tweenTarget;
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;
	public float duration = 0.2f;

	[NonSerialized] protected Color mStartingColor;
	[NonSerialized] protected Color mDefaultColor;
	[NonSerialized] protected bool mInitDone = false;
	[NonSerialized] protected UIWidget mWidget;
	[NonSerialized] protected State mState = State.Normal;

	public State state
	{
		get { return mState; }
		set { SetState(value, false); }
	}

	/// <summary>The colour of the normal state (the widget's colour when the button started).</summary>
	public Color defaultColor
	{
		get
		{
			if (!mInitDone) OnInit();
			return mDefaultColor;
		}
		set
		{
			if (!mInitDone) OnInit();
			mDefaultColor = value;
			if (mState == State.Normal) UpdateColor(true);
		}
	}

	public virtual bool isEnabled
	{
		get { return enabled; }
		set { enabled = value; }
	}

	public void ResetDefaultColor() { defaultColor = mStartingColor; }

	void Start()
	{
		if (!mInitDone) OnInit();
		if (!isEnabled) SetState(State.Disabled, true);
	}

	/// <summary>
	/// This stub gives a target without a UIWidget a white default and never tints it, unlike NGUI,
	/// which also tints a Renderer's material or a Light on the target.
	/// </summary>
	protected virtual void OnInit()
	{
		mInitDone = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		mWidget = tweenTarget.GetComponent<UIWidget>();
		if (mWidget != null) mDefaultColor = mWidget.color;
		else mDefaultColor = Color.white;
		mStartingColor = mDefaultColor;
	}

	protected virtual void OnEnable()
	{
		if (mInitDone) SetState(State.Normal, true);
	}

	protected virtual void OnDisable()
	{
		if (mInitDone && tweenTarget != null) SetState(State.Normal, true);
	}

	protected virtual void OnHover(bool isOver)
	{
		if (!isEnabled) return;
		if (!mInitDone) OnInit();
		if (tweenTarget != null) SetState(isOver ? State.Hover : State.Normal, false);
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (!isEnabled) return;
		if (!mInitDone) OnInit();
		if (tweenTarget != null) SetState(isPressed ? State.Pressed : State.Normal, false);
	}

	public virtual void SetState(State state, bool instant)
	{
		if (!mInitDone) OnInit();
		if (mState == state) return;
		mState = state;
		UpdateColor(instant);
	}

	/// <summary>Gives the target widget the colour of the current state (at once: there is no colour tween here).</summary>
	public void UpdateColor(bool instant)
	{
		if (!mInitDone) OnInit();
		if (mWidget == null) return;
		switch (mState)
		{
			case State.Hover: mWidget.color = hover; break;
			case State.Pressed: mWidget.color = pressed; break;
			case State.Disabled: mWidget.color = disabledColor; break;
			default: mWidget.color = mDefaultColor; break;
		}
	}
}

/// <summary>A clickable button: OnClick runs the onClick list while the button is enabled.</summary>
public class UIButton : UIButtonColor
{
	public static UIButton current;

	/// <summary>
	/// dragHighlight has no effect in this stub, whereas in NGUI it lets the button highlight while
	/// something is dragged over it.
	/// </summary>
	public bool dragHighlight = false;
	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;
	public bool pixelSnap = false;
	public List<EventDelegate> onClick = new List<EventDelegate>();

	[NonSerialized] UISprite mSprite;
	[NonSerialized] string mNormalSprite;

	/// <summary>Enabled with its collider enabled; setting it switches the collider (or, without one, the component).</summary>
	public override bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			// This stub checks only a 3D Collider, while NGUI's button also accepts an enabled
			// Collider2D.
			Collider col = GetComponent<Collider>();
			return col == null || col.enabled;
		}
		set
		{
			if (isEnabled == value) return;
			Collider col = GetComponent<Collider>();
			if (col != null)
			{
				col.enabled = value;
				SetState(value ? State.Normal : State.Disabled, false);
			}
			else enabled = value;
		}
	}

	/// <summary>The sprite shown in the normal state.</summary>
	public string normalSprite
	{
		get
		{
			if (!mInitDone) OnInit();
			return mNormalSprite;
		}
		set
		{
			if (!mInitDone) OnInit();
			mNormalSprite = value;
			if (mState == State.Normal) SetSprite(value);
		}
	}

	protected override void OnInit()
	{
		base.OnInit();
		mSprite = mWidget as UISprite;
		if (mSprite != null) mNormalSprite = mSprite.spriteName;
	}

	protected override void OnEnable()
	{
		if (isEnabled)
		{
			if (mInitDone) SetState(State.Normal, false);
		}
		else SetState(State.Disabled, true);
	}

	protected virtual void OnClick()
	{
		if (current != null || !isEnabled) return;
		current = this;
		try
		{
			EventDelegate.Execute(onClick);
		}
		finally
		{
			current = null;
		}
	}

	public override void SetState(State state, bool immediate)
	{
		base.SetState(state, immediate);
		switch (state)
		{
			case State.Normal: SetSprite(mNormalSprite); break;
			case State.Hover: SetSprite(string.IsNullOrEmpty(hoverSprite) ? mNormalSprite : hoverSprite); break;
			case State.Pressed: SetSprite(string.IsNullOrEmpty(pressedSprite) ? mNormalSprite : pressedSprite); break;
			case State.Disabled: SetSprite(string.IsNullOrEmpty(disabledSprite) ? mNormalSprite : disabledSprite); break;
		}
	}

	protected void SetSprite(string sp)
	{
		if (mSprite == null || string.IsNullOrEmpty(sp) || mSprite.spriteName == sp) return;
		mSprite.spriteName = sp;
		if (pixelSnap) mSprite.MakePixelPerfect();
	}
}

/// <summary>Plays a clip on a UI event (here: NGUITools.PlaySound, which is silent).</summary>
public class UIPlaySound : MonoBehaviour
{
	public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease, Custom, OnEnable, OnDisable }

	public AudioClip audioClip;
	public Trigger trigger = Trigger.OnClick;
	public float volume = 1f;
	public float pitch = 1f;

	/// <summary>
	/// Only the OnClick trigger plays in this stub and the other triggers never fire, unlike NGUI,
	/// which plays the clip on each event the trigger names.
	/// </summary>
	void OnClick() { if (trigger == Trigger.OnClick) Play(); }

	public void Play() { NGUITools.PlaySound(audioClip, volume, pitch); }
}

/// <summary>A bar filled to value (0..1), optionally in steps; onChange runs when the value changes.</summary>
public class UIProgressBar : UIWidgetContainer
{
	public enum FillDirection { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
	public delegate void OnDragFinished();

	public static UIProgressBar current;

	/// <summary>
	/// This stub never invokes onDragFinished and has no drag input at all, so a UISlider is not
	/// moved by the pointer, unlike NGUI, whose slider follows a drag on its thumb or background
	/// and calls onDragFinished when the drag ends.
	/// </summary>
	public OnDragFinished onDragFinished;
	public Transform thumb;
	public int numberOfSteps = 0;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected UIWidget mBG;
	[SerializeField] protected UIWidget mFG;
	[SerializeField] protected float mValue = 1f;
	[SerializeField] protected FillDirection mFill = FillDirection.LeftToRight;

	public UIWidget foregroundWidget
	{
		get { return mFG; }
		set { mFG = value; ForceUpdate(); }
	}

	public UIWidget backgroundWidget
	{
		get { return mBG; }
		set { mBG = value; ForceUpdate(); }
	}

	public FillDirection fillDirection
	{
		get { return mFill; }
		set { mFill = value; ForceUpdate(); }
	}

	/// <summary>0..1, rounded to the nearest step when there are steps.</summary>
	public float value
	{
		get
		{
			if (numberOfSteps > 1) return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
			return mValue;
		}
		set { Set(value, true); }
	}

	/// <summary>Alpha of the bar's widgets.</summary>
	public float alpha
	{
		get
		{
			if (mFG != null) return mFG.alpha;
			if (mBG != null) return mBG.alpha;
			return 1f;
		}
		set
		{
			if (mFG != null) mFG.alpha = value;
			if (mBG != null) mBG.alpha = value;
			if (thumb != null)
			{
				UIWidget w = thumb.GetComponent<UIWidget>();
				if (w != null) w.alpha = value;
			}
		}
	}

	protected bool isHorizontal { get { return mFill == FillDirection.LeftToRight || mFill == FillDirection.RightToLeft; } }
	protected bool isInverted { get { return mFill == FillDirection.RightToLeft || mFill == FillDirection.TopToBottom; } }

	protected void Set(float input, bool notify)
	{
		float val = Mathf.Clamp01(input);
		if (mValue == val) return;
		float before = value;
		mValue = val;
		if (notify && before != value && current == null)
		{
			current = this;
			try
			{
				EventDelegate.Execute(onChange);
			}
			finally
			{
				current = null;
			}
		}
		ForceUpdate();
	}

	protected virtual void Start()
	{
		if (current == null && onChange != null)
		{
			current = this;
			try
			{
				EventDelegate.Execute(onChange);
			}
			finally
			{
				current = null;
			}
		}
		ForceUpdate();
	}

	/// <summary>Shows the value: fills a filled sprite, or cuts the foreground's drawn region; moves the thumb to the edge.</summary>
	public virtual void ForceUpdate()
	{
		float v = value;
		if (mFG != null)
		{
			UIBasicSprite sprite = mFG as UIBasicSprite;
			if (sprite != null && sprite.type == UIBasicSprite.Type.Filled)
			{
				sprite.fillDirection = isHorizontal ? UIBasicSprite.FillDirection.Horizontal : UIBasicSprite.FillDirection.Vertical;
				sprite.invert = isInverted;
				sprite.fillAmount = v;
			}
			else if (isHorizontal)
				mFG.drawRegion = isInverted ? new Vector4(1f - v, 0f, 1f, 1f) : new Vector4(0f, 0f, v, 1f);
			else
				mFG.drawRegion = isInverted ? new Vector4(0f, 1f - v, 1f, 1f) : new Vector4(0f, 0f, 1f, v);
		}
		UIWidget w = mFG != null ? mFG : mBG;
		if (thumb != null && w != null)
		{
			Vector2 o = w.pivotOffset;
			float x0 = -o.x * w.width, y0 = -o.y * w.height;
			float t = isInverted ? 1f - v : v;
			Vector3 local = isHorizontal
				? new Vector3(x0 + w.width * t, y0 + w.height * 0.5f, 0f)
				: new Vector3(x0 + w.width * 0.5f, y0 + w.height * t, 0f);
			thumb.position = w.cachedTransform.TransformPoint(local);
		}
	}
}

/// <summary>A progress bar the player can drag.</summary>
public class UISlider : UIProgressBar
{
}

/// <summary>A check box; toggles of the same group (non-zero) let only one be on.</summary>
public class UIToggle : UIWidgetContainer
{
	public static List<UIToggle> list = new List<UIToggle>();
	public static UIToggle current;

	public int group = 0;
	public UIWidget activeSprite;
	public bool startsActive = false;
	public bool optionCanBeNone = false;
	/// <summary>
	/// instantTween is ignored here: Set shows or hides activeSprite at once through its alpha,
	/// unlike NGUI, which fades it with a tween unless instantTween is set.
	/// </summary>
	public bool instantTween = false;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[NonSerialized] bool mIsActive = true;
	[NonSerialized] bool mStarted = false;

	/// <summary>On or off. In a group without optionCanBeNone, the one that is on cannot be switched off directly.</summary>
	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (!mStarted) startsActive = value;
			else if (group == 0 || value || optionCanBeNone) Set(value, true);
		}
	}

	public static UIToggle GetActiveToggle(int group)
	{
		foreach (UIToggle toggle in list)
			if (toggle != null && toggle.group == group && toggle.mIsActive) return toggle;
		return null;
	}

	void OnEnable() { list.Add(this); }
	void OnDisable() { list.Remove(this); }

	public void Start()
	{
		if (mStarted) return;
		mIsActive = !startsActive;
		mStarted = true;
		Set(startsActive, true);
	}

	void OnClick()
	{
		if (!enabled) return;
		Collider col = GetComponent<Collider>();
		if (col != null && !col.enabled) return;
		if (!mStarted) Start();
		value = !value;
	}

	public void Set(bool state, bool notify)
	{
		if (!mStarted)
		{
			mIsActive = state;
			startsActive = state;
			if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
			return;
		}
		if (mIsActive == state) return;
		if (group != 0 && state)
		{
			for (int i = 0, imax = list.Count; i < imax; )
			{
				UIToggle tg = list[i];
				if (tg != this && tg.group == group) tg.Set(false, true);
				if (list.Count != imax)
				{
					imax = list.Count;
					i = 0;
				}
				else ++i;
			}
		}
		mIsActive = state;
		if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
		if (notify && current == null)
		{
			current = this;
			try
			{
				EventDelegate.Execute(onChange);
			}
			finally
			{
				current = null;
			}
		}
	}
}

/// <summary>A text field: value shown on its label (the default text while empty), validated and cut to characterLimit.</summary>
public class UIInput : MonoBehaviour
{
	public enum InputType { Standard, AutoCorrect, Password }
	public enum Validation { None, Integer, Float, Alphanumeric, Username, Name, Filename }
	public enum OnReturnKey { Default, Submit, NewLine }
	public delegate char OnValidate(string text, int charIndex, char addedChar);

	public static UIInput current;
	public static UIInput selection;

	public UILabel label;
	public InputType inputType = InputType.Standard;
	public OnReturnKey onReturnKey = OnReturnKey.Default;
	public Validation validation = Validation.None;
	public int characterLimit = 0;
	public Color activeTextColor = Color.white;
	public OnValidate onValidate;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected string mValue = "";
	[NonSerialized] protected string mDefaultText = "";
	[NonSerialized] protected Color mDefaultColor = Color.white;
	[NonSerialized] protected bool mDoInit = true;

	/// <summary>Text shown while the value is empty (the label's own text at first).</summary>
	public string defaultText
	{
		get
		{
			if (mDoInit) Init();
			return mDefaultText;
		}
		set
		{
			if (mDoInit) Init();
			mDefaultText = value;
			UpdateLabel();
		}
	}

	/// <summary>The entered text; setting it validates it and runs onChange when it changed.</summary>
	public string value
	{
		get
		{
			if (mDoInit) Init();
			return mValue;
		}
		set { Set(value, true); }
	}

	public bool isSelected
	{
		get { return selection == this; }
		set
		{
			// Selecting here only records the static selection and no keystrokes reach the field,
			// so the text changes only through value or Set, unlike NGUI, which selects the object
			// through UICamera and types keyboard input into the field.
			if (value) selection = this;
			else if (selection == this) selection = null;
		}
	}

	public void Set(string value, bool notify)
	{
		if (mDoInit) Init();
		value = Validate(value ?? "");
		if (mValue == value) return;
		mValue = value;
		UpdateLabel();
		if (notify) ExecuteOnChange();
	}

	protected void Init()
	{
		if (!mDoInit || label == null) return;
		mDoInit = false;
		mDefaultText = label.text;
		mDefaultColor = label.color;
		UpdateLabel();
	}

	/// <summary>Runs onSubmit for this input while it is active.</summary>
	public void Submit()
	{
		if (!NGUITools.GetActive(this) || current != null) return;
		current = this;
		try
		{
			EventDelegate.Execute(onSubmit);
		}
		finally
		{
			current = null;
		}
	}

	protected void ExecuteOnChange()
	{
		if (current != null || !EventDelegate.IsValid(onChange)) return;
		current = this;
		try
		{
			EventDelegate.Execute(onChange);
		}
		finally
		{
			current = null;
		}
	}

	public void UpdateLabel()
	{
		if (label == null) return;
		if (mDoInit) Init();
		if (string.IsNullOrEmpty(mValue))
		{
			label.text = mDefaultText;
			label.color = mDefaultColor;
		}
		else
		{
			label.text = inputType == InputType.Password ? new string('*', mValue.Length) : mValue;
			label.color = activeTextColor;
		}
	}

	/// <summary>Keeps the characters the validation allows, then cuts to the character limit.</summary>
	public string Validate(string val)
	{
		if (string.IsNullOrEmpty(val)) return "";
		StringBuilder sb = new StringBuilder(val.Length);
		foreach (char c in val)
		{
			char ch = c;
			if (onValidate != null) ch = onValidate(sb.ToString(), sb.Length, ch);
			else if (validation != Validation.None) ch = Validate(sb.ToString(), sb.Length, ch);
			if (ch != 0) sb.Append(ch);
		}
		if (characterLimit > 0 && sb.Length > characterLimit) return sb.ToString(0, characterLimit);
		return sb.ToString();
	}

	protected virtual char Validate(string text, int pos, char ch)
	{
		if (validation == Validation.None || !enabled) return ch;
		switch (validation)
		{
			case Validation.Integer:
				if (ch >= '0' && ch <= '9') return ch;
				if (ch == '-' && pos == 0 && !text.Contains("-")) return ch;
				break;
			case Validation.Float:
				if (ch >= '0' && ch <= '9') return ch;
				if (ch == '-' && pos == 0 && !text.Contains("-")) return ch;
				if (ch == '.' && !text.Contains(".")) return ch;
				break;
			case Validation.Alphanumeric:
				if ((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9')) return ch;
				break;
			case Validation.Username:
				if (ch >= 'A' && ch <= 'Z') return (char)(ch - 'A' + 'a');
				if ((ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9')) return ch;
				break;
			case Validation.Filename:
				if ("\\/:*?\"<>|\t\n".IndexOf(ch) < 0) return ch;
				break;
			case Validation.Name:
				char lastChar = text.Length > 0 ? text[Mathf.Clamp(pos, 0, text.Length - 1)] : ' ';
				char nextChar = text.Length > 0 ? text[Mathf.Clamp(pos + 1, 0, text.Length - 1)] : '\n';
				if (ch >= 'a' && ch <= 'z') return lastChar == ' ' ? (char)(ch - 'a' + 'A') : ch;
				if (ch >= 'A' && ch <= 'Z') return (lastChar != ' ' && lastChar != '\'') ? (char)(ch - 'A' + 'a') : ch;
				if (ch == '\'' && lastChar != ' ' && lastChar != '\'' && nextChar != '\'' && !text.Contains("'")) return ch;
				if (ch == ' ' && lastChar != ' ' && lastChar != '\'' && nextChar != ' ' && nextChar != '\'') return ch;
				break;
		}
		return (char)0;
	}
}

/// <summary>A drop-down list of items; choosing one sets value and runs onChange.</summary>
public class UIPopupList : UIWidgetContainer
{
	public static UIPopupList current;

	/// <summary>
	/// This stub has no drop-down, so clicking opens no list and value changes only through value
	/// or Set, unlike NGUI, which shows the items and sets the one the player picks.
	/// </summary>
	public List<string> items = new List<string>();
	public List<object> itemData = new List<object>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] string mSelectedItem;

	public string value
	{
		get { return mSelectedItem; }
		set { Set(value, true); }
	}

	/// <summary>The data added with the selected item.</summary>
	public object data
	{
		get
		{
			int index = items.IndexOf(mSelectedItem);
			return index > -1 && index < itemData.Count ? itemData[index] : null;
		}
	}

	public void Set(string value, bool notify)
	{
		if (mSelectedItem == value) return;
		mSelectedItem = value;
		if (mSelectedItem == null || !notify || current != null) return;
		current = this;
		try
		{
			EventDelegate.Execute(onChange);
		}
		finally
		{
			current = null;
		}
	}

	public void Clear()
	{
		items.Clear();
		itemData.Clear();
	}

	public void AddItem(string text) { AddItem(text, null); }

	public void AddItem(string text, object data)
	{
		items.Add(text);
		itemData.Add(data);
	}

	public void RemoveItem(string text)
	{
		int index = items.IndexOf(text);
		if (index < 0) return;
		items.RemoveAt(index);
		itemData.RemoveAt(index);
	}
}
