// Stands in for NGUI (Tasharen's UI kit): EventDelegate, UIEventListener and UICamera's event side.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>A call kept in a list: a delegate, or a target behaviour and a method name found by reflection,
/// whose arguments may be read from fields of other objects (parameters), as a prefab wires them.</summary>
[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	/// <summary>An argument of the call: the field or property named by field of obj (obj itself without a field).</summary>
	[Serializable]
	public class Parameter
	{
		public UnityEngine.Object obj;
		public string field;

		public Parameter() { }
		public Parameter(UnityEngine.Object obj, string field) { this.obj = obj; this.field = field; }

		public object value
		{
			get
			{
				if (obj == null || string.IsNullOrEmpty(this.field)) return obj;
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
				FieldInfo f = obj.GetType().GetField(this.field, flags);
				if (f != null) return f.GetValue(obj);
				PropertyInfo p = obj.GetType().GetProperty(this.field, flags);
				return p != null ? p.GetValue(obj, null) : null;
			}
		}
	}

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	[SerializeField] Parameter[] mParameters;
	public bool oneShot = false;

	[NonSerialized] Callback mCachedCallback;
	[NonSerialized] bool mRawDelegate;
	[NonSerialized] MethodInfo mMethod;

	public EventDelegate() { }
	public EventDelegate(Callback call) { Set(call); }
	public EventDelegate(MonoBehaviour target, string methodName) { Set(target, methodName); }

	/// <summary>The call's arguments, one a parameter of the method (made on first use).</summary>
	public Parameter[] parameters
	{
		get
		{
			if (mParameters == null && mTarget != null && !string.IsNullOrEmpty(mMethodName))
			{
				MethodInfo method = FindMethod(mTarget.GetType(), mMethodName);
				mParameters = new Parameter[method != null ? method.GetParameters().Length : 0];
				for (int i = 0; i < mParameters.Length; ++i) mParameters[i] = new Parameter();
			}
			return mParameters;
		}
	}

	public MonoBehaviour target
	{
		get { return mTarget; }
		set { mTarget = value; mCachedCallback = null; mRawDelegate = false; mMethod = null; }
	}

	public string methodName
	{
		get { return mMethodName; }
		set { mMethodName = value; mCachedCallback = null; mRawDelegate = false; mMethod = null; }
	}

	/// <summary>True when there is something to call.</summary>
	public bool isValid
	{
		get { return (mRawDelegate && mCachedCallback != null) || (mTarget != null && !string.IsNullOrEmpty(mMethodName)); }
	}

	/// <summary>True when the call is valid and its target behaviour is enabled.</summary>
	public bool isEnabled
	{
		get
		{
			if (mRawDelegate && mCachedCallback != null) return true;
			if (mTarget == null) return false;
			return mTarget.enabled;
		}
	}

	public void Clear()
	{
		mTarget = null;
		mMethodName = null;
		mRawDelegate = false;
		mCachedCallback = null;
		mMethod = null;
		mParameters = null;
	}

	public void Set(Callback call)
	{
		Clear();
		if (call == null) return;
		mCachedCallback = call;
		MonoBehaviour mb = call.Target as MonoBehaviour;
		if (mb != null)
		{
			mTarget = mb;
			mMethodName = call.Method.Name;
		}
		else mRawDelegate = true;
	}

	public void Set(MonoBehaviour target, string methodName)
	{
		Clear();
		mTarget = target;
		mMethodName = methodName;
	}

	/// <summary>Calls the delegate, or the named method of the target (private ones too). False when there is nothing to call.</summary>
	public bool Execute()
	{
		if (mCachedCallback != null)
		{
			if (!mRawDelegate && mTarget == null) return false;
			mCachedCallback();
			return true;
		}
		if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return false;
		if (mMethod == null) mMethod = FindMethod(mTarget.GetType(), mMethodName);
		if (mMethod == null)
		{
			Debug.LogError("Could not find method '" + mMethodName + "' on " + mTarget.GetType());
			return false;
		}
		ParameterInfo[] pars = mMethod.GetParameters();
		object[] args = null;
		if (pars.Length > 0)
		{
			args = new object[pars.Length];
			for (int i = 0; i < pars.Length; ++i)
			{
				Type pt = pars[i].ParameterType;
				if (mParameters != null && i < mParameters.Length && mParameters[i] != null && mParameters[i].obj != null)
					args[i] = mParameters[i].value;
				else args[i] = pars[i].HasDefaultValue ? pars[i].DefaultValue : (pt.IsValueType ? Activator.CreateInstance(pt) : null);
			}
		}
		try
		{
			mMethod.Invoke(mTarget, args);
		}
		catch (TargetInvocationException ex)
		{
			System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
		}
		return true;
	}

	static MethodInfo FindMethod(Type type, string name)
	{
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		MethodInfo best = null;
		for (Type t = type; t != null && best == null; t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(flags))
			{
				if (m.Name != name) continue;
				if (best == null || m.GetParameters().Length < best.GetParameters().Length) best = m;
			}
		}
		return best;
	}

	public override bool Equals(object obj)
	{
		if (obj == null) return !isValid;
		if (obj is Callback)
		{
			Callback callback = (Callback)obj;
			if (callback.Equals(mCachedCallback)) return true;
			MonoBehaviour mb = callback.Target as MonoBehaviour;
			return mb != null && mTarget == mb && string.Equals(mMethodName, callback.Method.Name);
		}
		EventDelegate del = obj as EventDelegate;
		if (del != null)
		{
			if (mRawDelegate || del.mRawDelegate) return mCachedCallback != null && mCachedCallback.Equals(del.mCachedCallback);
			return mTarget == del.mTarget && string.Equals(mMethodName, del.mMethodName);
		}
		return false;
	}

	public override int GetHashCode() { return mMethodName == null ? 0 : mMethodName.GetHashCode(); }

	public override string ToString()
	{
		if (mRawDelegate && mCachedCallback != null) return mCachedCallback.Method.Name;
		if (mTarget != null) return mTarget.GetType().Name + "/" + mMethodName;
		return null;
	}

	/// <summary>Runs every call of the list; one-shot calls are taken out after running.</summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			if (del != null)
			{
				del.Execute();
				if (i >= list.Count) break;
				if (list[i] != del) continue;
				if (del.oneShot)
				{
					list.RemoveAt(i);
					continue;
				}
			}
			++i;
		}
	}

	public static bool IsValid(List<EventDelegate> list)
	{
		if (list == null) return false;
		foreach (EventDelegate del in list)
			if (del != null && del.isValid) return true;
		return false;
	}

	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		EventDelegate del = new EventDelegate(callback);
		list.Clear();
		list.Add(del);
		return del;
	}

	public static void Set(List<EventDelegate> list, EventDelegate del)
	{
		if (list == null) return;
		list.Clear();
		list.Add(del);
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null) return null;
		foreach (EventDelegate d in list)
			if (d != null && d.Equals(callback)) return d;
		EventDelegate del = new EventDelegate(callback);
		del.oneShot = oneShot;
		list.Add(del);
		return del;
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev) { Add(list, ev, ev != null && ev.oneShot); }

	public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
	{
		if (list == null || ev == null) return;
		foreach (EventDelegate d in list)
			if (d != null && d.Equals(ev)) return;
		EventDelegate copy = new EventDelegate();
		copy.mTarget = ev.mTarget;
		copy.mMethodName = ev.mMethodName;
		copy.mCachedCallback = ev.mCachedCallback;
		copy.mRawDelegate = ev.mRawDelegate;
		copy.mParameters = ev.mParameters;
		copy.oneShot = oneShot;
		list.Add(copy);
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i)
		{
			EventDelegate del = list[i];
			if (del != null && del.Equals(callback))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}

	public static bool Remove(List<EventDelegate> list, EventDelegate ev)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i)
		{
			EventDelegate del = list[i];
			if (del != null && del.Equals(ev))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}
}

/// <summary>Turns the UI messages an object receives (OnClick, OnPress, ...) into delegates.</summary>
public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void FloatDelegate(GameObject go, float delta);
	public delegate void VectorDelegate(GameObject go, Vector2 delta);
	public delegate void ObjectDelegate(GameObject go, GameObject obj);

	public object parameter;

	public VoidDelegate onSubmit;
	public VoidDelegate onClick;
	public VoidDelegate onDoubleClick;
	public BoolDelegate onHover;
	public BoolDelegate onPress;
	public BoolDelegate onSelect;
	public FloatDelegate onScroll;
	public VoidDelegate onDragStart;
	public VectorDelegate onDrag;
	public VoidDelegate onDragOver;
	public VoidDelegate onDragOut;
	public VoidDelegate onDragEnd;
	public ObjectDelegate onDrop;

	void OnSubmit() { if (onSubmit != null) onSubmit(gameObject); }
	void OnClick() { if (onClick != null) onClick(gameObject); }
	void OnDoubleClick() { if (onDoubleClick != null) onDoubleClick(gameObject); }
	void OnHover(bool isOver) { if (onHover != null) onHover(gameObject, isOver); }
	void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
	void OnSelect(bool selected) { if (onSelect != null) onSelect(gameObject, selected); }
	void OnScroll(float delta) { if (onScroll != null) onScroll(gameObject, delta); }
	void OnDragStart() { if (onDragStart != null) onDragStart(gameObject); }
	void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }
	void OnDragOver() { if (onDragOver != null) onDragOver(gameObject); }
	void OnDragOut() { if (onDragOut != null) onDragOut(gameObject); }
	void OnDragEnd() { if (onDragEnd != null) onDragEnd(gameObject); }
	void OnDrop(GameObject go) { if (onDrop != null) onDrop(gameObject, go); }

	/// <summary>The listener of the object, added the first time.</summary>
	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null) listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}

/// <summary>
/// NGUI's input dispatcher. There is no screen input here: the host or a test delivers a touch through
/// <see cref="Click"/>, <see cref="Press"/>, <see cref="Drag"/> or <see cref="Notify"/>, which send the
/// messages NGUI sends (OnPress, OnClick, OnDrag...) to the touched object.
/// </summary>
public class UICamera : MonoBehaviour
{
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void VoidDelegate(GameObject go);

	/// <summary>One touch (or the mouse): where it is and what it is over.</summary>
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 lastPos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public GameObject current;
		public GameObject pressed;
		public GameObject dragged;
		public int clickCount;
		public bool dragStarted;

		/// <summary>True when the touch is over an object under a UIRoot.</summary>
		public bool isOverUI
		{
			get { return current != null && NGUITools.FindInParents<UIRoot>(current) != null; }
		}
	}

	public static Vector2 lastEventPosition;
	public static GameObject hoveredObject;
	public static MouseOrTouch currentTouch = new MouseOrTouch();
	public static int currentTouchID = -1;
	public static BoolDelegate onPress;
	public static VoidDelegate onClick;
	/// <summary>Blocks all UI input while true.</summary>
	public static bool inputDisabled;
	/// <summary>While set (tutorials), only this object and its children take clicks, with the other
	/// widgets the tutorial highlights and the source of a drag to this one; a click releases it.</summary>
	public static GameObject HasHightLightObj;

	public static bool isOverUI
	{
		get
		{
			if (currentTouch != null && currentTouch.current != null) return currentTouch.isOverUI;
			return hoveredObject != null && NGUITools.FindInParents<UIRoot>(hoveredObject) != null;
		}
	}

	/// <summary>Sends the message to the object if it is active, as NGUI does.</summary>
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go != null && go.activeInHierarchy)
			go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	static bool Accepts(GameObject go)
	{
		if (inputDisabled || go == null || !go.activeInHierarchy) return false;
		if (HasHightLightObj == null) return true;
		GameObject source = HighlightSource();
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			if (t.gameObject == HasHightLightObj || t.gameObject == source) return true;
			if (t.GetComponent<TutorialElement>() != null && GUIManager.Instance != null && GUIManager.Instance.IsHighlightedByTutorial(t.gameObject.GetInstanceID())) return true;
		}
		return false;
	}

	// The widget a tutorial's highlight of the locked object is drawn from (a drag's start), if any.
	static GameObject HighlightSource()
	{
		TutorialElement element = HasHightLightObj.GetComponent<TutorialElement>();
		if (element == null || TutorialsManager.Instance == null) return null;
		Tuple<TutorialElementDescriptor, TutorialElementDescriptor> highlight = TutorialsManager.Instance.ShouldHighlight(ref element.descriptor);
		TutorialElement source = highlight != null && highlight.Second != null ? TutorialElement.GetElement(highlight.Second) : null;
		return source != null ? source.gameObject : null;
	}

	/// <summary>Presses or releases a touch on the object: OnPress(true/false) and the onPress hook. False when input refuses it.</summary>
	internal static bool Press(GameObject go, bool pressed)
	{
		if (!Accepts(go)) return false;
		currentTouch.current = go;
		currentTouch.pressed = pressed ? go : null;
		hoveredObject = pressed ? go : null;
		if (onPress != null) onPress(go, pressed);
		Notify(go, "OnPress", pressed);
		if (!pressed)
		{
			currentTouch.current = null;
			currentTouch.dragStarted = false;
		}
		return true;
	}

	/// <summary>A tap on the object: press, release and OnClick. False when input refuses it.</summary>
	internal static bool Click(GameObject go)
	{
		if (!Accepts(go)) return false;
		HasHightLightObj = null;
		currentTouch.current = go;
		currentTouch.pressed = go;
		hoveredObject = go;
		if (onPress != null) onPress(go, true);
		Notify(go, "OnPress", true);
		if (onPress != null) onPress(go, false);
		Notify(go, "OnPress", false);
		currentTouch.clickCount++;
		if (onClick != null) onClick(go);
		Notify(go, "OnClick", null);
		currentTouch.current = null;
		currentTouch.pressed = null;
		hoveredObject = null;
		return true;
	}

	/// <summary>Drags a pressed touch on the object by delta: OnDragStart the first time, then OnDrag.</summary>
	internal static bool Drag(GameObject go, Vector2 delta)
	{
		if (!Accepts(go)) return false;
		currentTouch.current = go;
		currentTouch.delta = delta;
		currentTouch.totalDelta += delta;
		currentTouch.lastPos = currentTouch.pos;
		currentTouch.pos += delta;
		lastEventPosition = currentTouch.pos;
		if (!currentTouch.dragStarted)
		{
			currentTouch.dragStarted = true;
			currentTouch.dragged = go;
			currentTouch.totalDelta = delta;
			Notify(go, "OnDragStart", null);
		}
		Notify(go, "OnDrag", delta);
		return true;
	}

	/// <summary>Ends a drag on the object: OnDragEnd.</summary>
	internal static void EndDrag(GameObject go)
	{
		if (currentTouch.dragStarted) Notify(go, "OnDragEnd", null);
		currentTouch.dragStarted = false;
		currentTouch.dragged = null;
	}
}
