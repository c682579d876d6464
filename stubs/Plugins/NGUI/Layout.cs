// Stands in for NGUI (Tasharen's UI kit): UIGrid, UITable, UIScrollView, UIDragScrollView, UICenterOnChild, SpringPanel, UIStretch, UIAnchor, UIDragDropContainer.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Lays its children out in cells of cellWidth x cellHeight, maxPerLine to a line.</summary>
public class UIGrid : UIWidgetContainer
{
	public delegate void OnReposition();
	public enum Arrangement { Horizontal, Vertical, CellSnap }
	public enum Sorting { None, Alphabetic, Horizontal, Vertical, Custom }

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	/// <summary>NGUI springs the children into place; here they are placed at once either way.</summary>
	public bool animateSmoothly = false;
	public bool hideInactive = true;
	/// <summary>
	/// This stub never reads keepWithinPanel, so children laid out here can end up outside the
	/// panel. NGUI's UIGrid pulls them back inside the panel after laying them out when this is
	/// set.
	/// </summary>
	public bool keepWithinPanel = false;
	public OnReposition onReposition;
	public Comparison<Transform> onCustomSort;

	protected bool mReposition = false;

	/// <summary>Asks for a reposition on the next update.</summary>
	public bool repositionNow
	{
		get { return mReposition; }
		set
		{
			if (!value) return;
			mReposition = true;
			enabled = true;
		}
	}

	/// <summary>The children laid out: the active ones (all when hideInactive is off), sorted as set.</summary>
	public List<Transform> GetChildList()
	{
		Transform myTrans = transform;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < myTrans.childCount; ++i)
		{
			Transform t = myTrans.GetChild(i);
			if (!hideInactive || (t != null && t.gameObject.activeSelf)) list.Add(t);
		}
		if (sorting != Sorting.None && arrangement != Arrangement.CellSnap)
		{
			if (sorting == Sorting.Alphabetic) list.Sort(SortByName);
			else if (sorting == Sorting.Horizontal) list.Sort(SortHorizontal);
			else if (sorting == Sorting.Vertical) list.Sort(SortVertical);
			else if (onCustomSort != null) list.Sort(onCustomSort);
		}
		return list;
	}

	public static int SortByName(Transform a, Transform b) { return string.Compare(a.name, b.name); }
	public static int SortHorizontal(Transform a, Transform b) { return a.localPosition.x.CompareTo(b.localPosition.x); }
	public static int SortVertical(Transform a, Transform b) { return b.localPosition.y.CompareTo(a.localPosition.y); }

	public void AddChild(Transform trans) { AddChild(trans, true); }

	public void AddChild(Transform trans, bool sort)
	{
		if (trans == null) return;
		trans.parent = transform;
		ResetPosition(GetChildList());
	}

	/// <summary>Takes the child out of the layout (it stays parented) and lays out the rest.</summary>
	public bool RemoveChild(Transform t)
	{
		List<Transform> list = GetChildList();
		if (!list.Remove(t)) return false;
		ResetPosition(list);
		return true;
	}

	protected virtual void Start()
	{
		Reposition();
		enabled = false;
	}

	protected virtual void Update()
	{
		Reposition();
		enabled = false;
	}

	/// <summary>Lays the children out now and runs onReposition.</summary>
	public virtual void Reposition()
	{
		mReposition = false;
		ResetPosition(GetChildList());
		if (onReposition != null) onReposition();
	}

	/// <summary>The laid-out child at index (throws when there is none).</summary>
	public Transform GetChild(int index) { return GetChildList()[index]; }

	public void RepositionInstant()
	{
		// ResetPosition in this stub never reads animateSmoothly, so saving and restoring the flag
		// here changes nothing. In NGUI, the same steps make this one call place the children at
		// once instead of springing them.
		bool smooth = animateSmoothly;
		animateSmoothly = false;
		Reposition();
		animateSmoothly = smooth;
	}

	protected void ResetPosition(List<Transform> list)
	{
		mReposition = false;
		int x = 0, y = 0, maxX = 0, maxY = 0;
		foreach (Transform t in list)
		{
			Vector3 pos = t.localPosition;
			float depth = pos.z;
			if (arrangement == Arrangement.CellSnap)
			{
				if (cellWidth > 0) pos.x = Mathf.Round(pos.x / cellWidth) * cellWidth;
				if (cellHeight > 0) pos.y = Mathf.Round(pos.y / cellHeight) * cellHeight;
			}
			else pos = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, -cellHeight * y, depth)
				: new Vector3(cellWidth * y, -cellHeight * x, depth);
			t.localPosition = pos;
			maxX = Mathf.Max(maxX, x);
			maxY = Mathf.Max(maxY, y);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
		if (pivot == UIWidget.Pivot.TopLeft) return;
		Vector2 po = NGUIMath.GetPivotOffset(pivot);
		float fx, fy;
		if (arrangement == Arrangement.Horizontal)
		{
			fx = Mathf.Lerp(0f, maxX * cellWidth, po.x);
			fy = Mathf.Lerp(-maxY * cellHeight, 0f, po.y);
		}
		else
		{
			fx = Mathf.Lerp(0f, maxY * cellWidth, po.x);
			fy = Mathf.Lerp(-maxX * cellHeight, 0f, po.y);
		}
		foreach (Transform t in list)
		{
			Vector3 pos = t.localPosition;
			pos.x -= fx;
			pos.y -= fy;
			t.localPosition = pos;
		}
	}
}

/// <summary>Lays its children out in rows and columns sized by their widgets' bounds.</summary>
public class UITable : UIWidgetContainer
{
	public delegate void OnReposition();
	public enum Direction { Down, Up }
	public enum Sorting { None, Alphabetic, Horizontal, Vertical, Custom }

	public int columns = 0;
	public Direction direction = Direction.Down;
	public Sorting sorting = Sorting.None;
	public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
	public UIWidget.Pivot cellAlignment = UIWidget.Pivot.TopLeft;
	public bool hideInactive = true;
	/// <summary>
	/// This stub never reads keepWithinPanel, as in UIGrid above. NGUI's UITable constrains the
	/// laid-out table to its panel and refreshes the scroll view's bars when this is set.
	/// </summary>
	public bool keepWithinPanel = false;
	public Vector2 padding = Vector2.zero;
	public OnReposition onReposition;
	public Comparison<Transform> onCustomSort;

	protected bool mReposition = false;

	public bool repositionNow
	{
		get { return mReposition; }
		set
		{
			if (!value) return;
			mReposition = true;
			enabled = true;
		}
	}

	public List<Transform> GetChildList()
	{
		Transform myTrans = transform;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < myTrans.childCount; ++i)
		{
			Transform t = myTrans.GetChild(i);
			if (!hideInactive || (t != null && t.gameObject.activeSelf)) list.Add(t);
		}
		if (sorting == Sorting.Alphabetic) list.Sort(UIGrid.SortByName);
		else if (sorting == Sorting.Horizontal) list.Sort(UIGrid.SortHorizontal);
		else if (sorting == Sorting.Vertical) list.Sort(UIGrid.SortVertical);
		else if (sorting == Sorting.Custom && onCustomSort != null) list.Sort(onCustomSort);
		return list;
	}

	protected virtual void Start()
	{
		Reposition();
		enabled = false;
	}

	protected virtual void LateUpdate()
	{
		if (mReposition) Reposition();
		enabled = false;
	}

	/// <summary>Lays the children out now and runs onReposition.</summary>
	public virtual void Reposition()
	{
		mReposition = false;
		List<Transform> list = GetChildList();
		if (list.Count > 0) RepositionVariableSize(list);
		if (onReposition != null) onReposition();
	}

	protected void RepositionVariableSize(List<Transform> children)
	{
		float xOffset = 0f, yOffset = 0f;
		int cols = columns > 0 ? children.Count / columns + 1 : 1;
		int rows = columns > 0 ? columns : children.Count;
		Bounds[,] bounds = new Bounds[cols, rows];
		Bounds[] boundsRows = new Bounds[rows];
		Bounds[] boundsCols = new Bounds[cols];
		int x = 0, y = 0;
		foreach (Transform t in children)
		{
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(t, t);
			Vector3 scale = t.localScale;
			b.SetMinMax(Vector3.Scale(b.min, scale), Vector3.Scale(b.max, scale));
			bounds[y, x] = b;
			boundsRows[x].Encapsulate(b);
			boundsCols[y].Encapsulate(b);
			if (++x >= columns && columns > 0)
			{
				x = 0;
				++y;
			}
		}
		x = 0;
		y = 0;
		Vector2 po = NGUIMath.GetPivotOffset(cellAlignment);
		foreach (Transform t in children)
		{
			Bounds b = bounds[y, x];
			Bounds br = boundsRows[x];
			Bounds bc = boundsCols[y];
			Vector3 pos = t.localPosition;
			pos.x = xOffset + b.extents.x - b.center.x;
			pos.x -= Mathf.Lerp(0f, b.max.x - b.min.x - br.max.x + br.min.x, po.x) - padding.x;
			if (direction == Direction.Down)
			{
				pos.y = -yOffset - b.extents.y - b.center.y;
				pos.y += Mathf.Lerp(b.max.y - b.min.y - bc.max.y + bc.min.y, 0f, po.y) - padding.y;
			}
			else
			{
				pos.y = yOffset + b.extents.y - b.center.y;
				pos.y -= Mathf.Lerp(0f, b.max.y - b.min.y - bc.max.y + bc.min.y, po.y) - padding.y;
			}
			xOffset += br.size.x + padding.x * 2f;
			t.localPosition = pos;
			if (++x >= columns && columns > 0)
			{
				x = 0;
				++y;
				xOffset = 0f;
				yOffset += bc.size.y + padding.y * 2f;
			}
		}
		if (pivot == UIWidget.Pivot.TopLeft) return;
		po = NGUIMath.GetPivotOffset(pivot);
		Bounds all = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
		float fx = Mathf.Lerp(0f, all.size.x, po.x);
		float fy = Mathf.Lerp(-all.size.y, 0f, po.y);
		foreach (Transform t in children)
		{
			Vector3 pos = t.localPosition;
			pos.x -= fx;
			pos.y -= fy;
			t.localPosition = pos;
		}
	}
}

/// <summary>
/// Content moved under a clipping panel: moving it shifts the panel's clipOffset the other way, so the view
/// follows. Drags arrive through UIDragScrollView (Press/Drag); there is no momentum here, so a released
/// drag stops at once.
/// </summary>
[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical, Unrestricted, Custom }
	public enum DragEffect { None, Momentum, MomentumAndSpring }
	public delegate void OnDragNotification();

	public static List<UIScrollView> list = new List<UIScrollView>();

	public Movement movement = Movement.Horizontal;
	public DragEffect dragEffect = DragEffect.MomentumAndSpring;
	public bool restrictWithinPanel = true;
	/// <summary>
	/// This stub never reads disableDragIfFits, so content that fits inside the view can still be
	/// dragged. In NGUI, a scroll view with this set ignores drags when the content fits.
	/// </summary>
	public bool disableDragIfFits = false;
	public Vector2 customMovement = new Vector2(1f, 0f);
	public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;
	/// <summary>
	/// In this stub, the bars are only written to, through UpdateScrollbars. In NGUI, moving a bar
	/// by hand also scrolls the content.
	/// </summary>
	public UIProgressBar horizontalScrollBar;
	public UIProgressBar verticalScrollBar;

	public OnDragNotification onDragStarted;
	public OnDragNotification onDragFinished;
	public OnDragNotification onMomentumMove;
	public OnDragNotification onStoppedMoving;

	[NonSerialized] public UICenterOnChild centerOnChild = null;

	protected Transform mTrans;
	protected UIPanel mPanel;
	protected bool mPressed = false;
	protected bool mDragStarted = false;

	public UIPanel panel { get { Cache(); return mPanel; } }
	public bool isDragging { get { return mPressed && mDragStarted; } }

	public bool canMoveHorizontally
	{
		get { return movement == Movement.Horizontal || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.x != 0f); }
	}

	public bool canMoveVertically
	{
		get { return movement == Movement.Vertical || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.y != 0f); }
	}

	/// <summary>Bounds of the content's widgets in the scroll view's space.</summary>
	public Bounds bounds { get { Cache(); return NGUIMath.CalculateRelativeWidgetBounds(mTrans, mTrans); } }

	protected void Cache()
	{
		if (mTrans == null) mTrans = transform;
		if (mPanel == null)
		{
			mPanel = GetComponent<UIPanel>();
			if (mPanel == null) mPanel = gameObject.AddComponent<UIPanel>();
		}
	}

	void Awake() { Cache(); }
	void OnEnable() { list.Add(this); }
	void OnDisable() { list.Remove(this); }

	public void DisableSpring()
	{
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null) sp.enabled = false;
	}

	/// <summary>Moves the content so its contentPivot corner lines up with the view.</summary>
	public void ResetPosition()
	{
		if (!NGUITools.GetActive(this)) return;
		Vector2 pv = NGUIMath.GetPivotOffset(contentPivot);
		SetDragAmount(pv.x, 1f - pv.y, false);
		SetDragAmount(pv.x, 1f - pv.y, true);
	}

	/// <summary>Scrolls to x, y (0..1 across the content's scrollable range).</summary>
	public virtual void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		Cache();
		DisableSpring();
		Bounds b = bounds;
		if (b.min.x == b.max.x || b.min.y == b.max.y) return;
		Vector4 clip = mPanel.finalClipRegion;
		float hx = clip.z * 0.5f;
		float hy = clip.w * 0.5f;
		float left = b.min.x + hx;
		float right = b.max.x - hx;
		float bottom = b.min.y + hy;
		float top = b.max.y - hy;
		if (mPanel.clipping == UIDrawCall.Clipping.SoftClip)
		{
			left -= mPanel.clipSoftness.x;
			right += mPanel.clipSoftness.x;
			bottom -= mPanel.clipSoftness.y;
			top += mPanel.clipSoftness.y;
		}
		float ox = Mathf.Lerp(left, right, x);
		float oy = Mathf.Lerp(top, bottom, y);
		if (!updateScrollbars)
		{
			Vector3 pos = mTrans.localPosition;
			if (canMoveHorizontally) pos.x += clip.x - ox;
			if (canMoveVertically) pos.y += clip.y - oy;
			mTrans.localPosition = pos;
		}
		if (canMoveHorizontally) clip.x = ox;
		if (canMoveVertically) clip.y = oy;
		Vector4 cr = mPanel.baseClipRegion;
		mPanel.clipOffset = new Vector2(clip.x - cr.x, clip.y - cr.y);
		if (updateScrollbars) UpdateScrollbars(false);
	}

	/// <summary>Sets the scroll bars to where the view is over the content.</summary>
	public void UpdateScrollbars(bool recalculateBounds)
	{
		Cache();
		if (horizontalScrollBar == null && verticalScrollBar == null) return;
		Bounds b = bounds;
		Vector4 clip = mPanel.finalClipRegion;
		if (horizontalScrollBar != null && b.max.x > b.min.x)
		{
			float extents = clip.z * 0.5f;
			float size = b.max.x - b.min.x;
			float contentMin = Mathf.Clamp01((clip.x - extents - b.min.x) / size);
			float contentMax = Mathf.Clamp01((b.max.x - extents - clip.x) / size);
			float padding = contentMin + contentMax;
			horizontalScrollBar.value = padding > 0.001f ? contentMin / padding : 0f;
		}
		if (verticalScrollBar != null && b.max.y > b.min.y)
		{
			float extents = clip.w * 0.5f;
			float size = b.max.y - b.min.y;
			float contentMin = Mathf.Clamp01((clip.y - extents - b.min.y) / size);
			float contentMax = Mathf.Clamp01((b.max.y - extents - clip.y) / size);
			float padding = contentMin + contentMax;
			verticalScrollBar.value = padding > 0.001f ? 1f - contentMin / padding : 0f;
		}
	}

	/// <summary>Moves the content by the offset and the clip region the other way.</summary>
	public virtual void MoveRelative(Vector3 relative)
	{
		Cache();
		mTrans.localPosition += relative;
		Vector2 co = mPanel.clipOffset;
		co.x -= relative.x;
		co.y -= relative.y;
		mPanel.clipOffset = co;
		UpdateScrollbars(false);
	}

	public void MoveAbsolute(Vector3 absolute)
	{
		Cache();
		Vector3 a = mTrans.InverseTransformPoint(absolute);
		Vector3 b = mTrans.InverseTransformPoint(Vector3.zero);
		MoveRelative(a - b);
	}

	public bool RestrictWithinBounds(bool instant) { return RestrictWithinBounds(instant, true, true); }

	/// <summary>Moves the content back inside the clip region (springing unless instant); true when it had to move.</summary>
	public bool RestrictWithinBounds(bool instant, bool horizontal, bool vertical)
	{
		Cache();
		Bounds b = bounds;
		Vector3 constraint = mPanel.CalculateConstrainOffset(b.min, b.max);
		if (!horizontal) constraint.x = 0f;
		if (!vertical) constraint.y = 0f;
		if (constraint.sqrMagnitude <= 0.1f) return false;
		if (!instant && dragEffect == DragEffect.MomentumAndSpring)
		{
			Vector3 pos = mTrans.localPosition + constraint;
			pos.x = Mathf.Round(pos.x);
			pos.y = Mathf.Round(pos.y);
			SpringPanel.Begin(mPanel.gameObject, pos, 8f);
		}
		else MoveRelative(constraint);
		return true;
	}

	/// <summary>A touch went down on (or up from) the content.</summary>
	public void Press(bool pressed)
	{
		Cache();
		if (!enabled || !NGUITools.GetActive(gameObject)) return;
		mPressed = pressed;
		if (pressed)
		{
			mDragStarted = false;
			DisableSpring();
			return;
		}
		bool dragged = mDragStarted;
		mDragStarted = false;
		if (restrictWithinPanel && mPanel.clipping != UIDrawCall.Clipping.None)
			RestrictWithinBounds(dragEffect == DragEffect.None, canMoveHorizontally, canMoveVertically);
		if (dragged && onDragFinished != null) onDragFinished();
		if (onStoppedMoving != null) onStoppedMoving();
	}

	/// <summary>The pressed touch moved by UICamera.currentTouch.delta: the content follows along the allowed axes.</summary>
	public void Drag()
	{
		if (!enabled || !NGUITools.GetActive(gameObject)) return;
		if (!mDragStarted)
		{
			mDragStarted = true;
			if (onDragStarted != null) onDragStarted();
		}
		// This stub applies the touch's delta in screen pixels straight to the content's local
		// position. NGUI instead projects the touch onto a plane through the content and moves it
		// by the world-space difference, so the content follows the finger under any camera or
		// scale.
		Vector2 d = UICamera.currentTouch.delta;
		Vector3 offset = Vector3.zero;
		if (movement == Movement.Horizontal) offset.x = d.x;
		else if (movement == Movement.Vertical) offset.y = d.y;
		else if (movement == Movement.Unrestricted) offset = new Vector3(d.x, d.y, 0f);
		else offset = new Vector3(d.x * customMovement.x, d.y * customMovement.y, 0f);
		MoveRelative(offset);
	}
}

/// <summary>Passes the presses and drags of the object it is on to a scroll view (its own, or the one above it).</summary>
public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	void Start()
	{
		if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
	}

	void OnPress(bool pressed)
	{
		if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (scrollView != null && enabled && NGUITools.GetActive(gameObject)) scrollView.Press(pressed);
	}

	void OnDrag(Vector2 delta)
	{
		if (scrollView != null && NGUITools.GetActive(this)) scrollView.Drag();
	}
}

/// <summary>Centres the scroll view on the child nearest the view's centre (after a drag, or on request).</summary>
public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	public float springStrength = 8f;
	public SpringPanel.OnFinished onFinished;
	public OnCenterCallback onCenter;

	UIScrollView mScrollView;
	GameObject mCenteredObject;

	public GameObject centeredObject { get { return mCenteredObject; } }

	void Start() { Recenter(); }

	void OnEnable()
	{
		if (mScrollView != null)
		{
			mScrollView.centerOnChild = this;
			Recenter();
		}
	}

	void OnDisable()
	{
		if (mScrollView != null) mScrollView.onDragFinished -= OnDragFinished;
	}

	void OnDragFinished()
	{
		if (enabled) Recenter();
	}

	bool FindScrollView()
	{
		if (mScrollView != null) return true;
		mScrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (mScrollView == null)
		{
			Debug.LogWarning(GetType() + " requires " + typeof(UIScrollView) + " on a parent object in order to work", this);
			enabled = false;
			return false;
		}
		mScrollView.centerOnChild = this;
		mScrollView.onDragFinished += OnDragFinished;
		return true;
	}

	/// <summary>Centres on the active child nearest the centre of the view.</summary>
	public void Recenter()
	{
		if (!FindScrollView() || mScrollView.panel == null) return;
		Transform trans = transform;
		if (trans.childCount == 0) return;
		Transform panelTrans = mScrollView.panel.cachedTransform;
		Vector4 cr = mScrollView.panel.finalClipRegion;
		Vector3 panelCenter = panelTrans.TransformPoint(new Vector3(cr.x, cr.y, 0f));
		float min = float.MaxValue;
		Transform closest = null;
		UIGrid grid = GetComponent<UIGrid>();
		List<Transform> children = grid != null ? grid.GetChildList() : null;
		if (children == null)
		{
			children = new List<Transform>();
			for (int i = 0; i < trans.childCount; ++i) children.Add(trans.GetChild(i));
		}
		foreach (Transform t in children)
		{
			if (!t.gameObject.activeInHierarchy) continue;
			float sqrDist = (t.position - panelCenter).sqrMagnitude;
			if (sqrDist < min)
			{
				min = sqrDist;
				closest = t;
			}
		}
		CenterOn(closest, true);
	}

	public void CenterOn(Transform target) { CenterOn(target, true); }

	/// <summary>Moves the view so the target is in its centre, springing there when animate is set, else at once; then onCenter.</summary>
	public void CenterOn(Transform target, bool animate)
	{
		if (target != null && FindScrollView() && mScrollView.panel != null)
		{
			Transform panelTrans = mScrollView.panel.cachedTransform;
			mCenteredObject = target.gameObject;
			Vector4 cr = mScrollView.panel.finalClipRegion;
			Vector3 localOffset = panelTrans.InverseTransformPoint(target.position) - new Vector3(cr.x, cr.y, 0f);
			if (!mScrollView.canMoveHorizontally) localOffset.x = 0f;
			if (!mScrollView.canMoveVertically) localOffset.y = 0f;
			localOffset.z = 0f;
			if (animate)
				SpringPanel.Begin(mScrollView.panel.cachedGameObject, panelTrans.localPosition - localOffset, springStrength).onFinished = onFinished;
			else
			{
				mScrollView.DisableSpring();
				mScrollView.MoveRelative(-localOffset);
				if (onFinished != null) onFinished();
			}
		}
		else mCenteredObject = null;
		if (onCenter != null) onCenter(mCenteredObject);
	}
}

/// <summary>Springs a panel's content toward target each frame, moving the clip region along; then onFinished.</summary>
public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	public static SpringPanel current;

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public OnFinished onFinished;

	UIPanel mPanel;
	UIScrollView mDrag;

	void Update() { AdvanceTowardsPosition(); }

	protected virtual void AdvanceTowardsPosition()
	{
		if (mPanel == null) mPanel = GetComponent<UIPanel>();
		if (mDrag == null) mDrag = GetComponent<UIScrollView>();
		Transform trans = transform;
		Vector3 before = trans.localPosition;
		Vector3 after = NGUIMath.SpringLerp(before, target, strength, Time.unscaledDeltaTime);
		bool trigger = false;
		if ((after - target).sqrMagnitude < 0.01f)
		{
			after = target;
			enabled = false;
			trigger = true;
		}
		trans.localPosition = after;
		if (mPanel != null)
		{
			Vector3 offset = after - before;
			Vector2 cr = mPanel.clipOffset;
			cr.x -= offset.x;
			cr.y -= offset.y;
			mPanel.clipOffset = cr;
		}
		if (mDrag != null) mDrag.UpdateScrollbars(false);
		if (trigger && onFinished != null)
		{
			current = this;
			try
			{
				onFinished();
			}
			finally
			{
				current = null;
			}
		}
	}

	/// <summary>Starts (or retargets) the spring on the object.</summary>
	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}
}

/// <summary>Stretches a widget to the screen or a container; only its settings are kept here.</summary>
public class UIStretch : MonoBehaviour
{
	public enum Style { None, Horizontal, Vertical, Both, BasedOnHeight, FillKeepingRatio, FitInternalKeepingRatio }

	public Camera uiCamera;
	public GameObject container;
	public Style style = Style.None;
	public Vector2 relativeSize = Vector2.one;
}

/// <summary>Pins an object to a side of the screen or a container; only its settings are kept here.</summary>
public class UIAnchor : MonoBehaviour
{
	public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }

	public Camera uiCamera;
	public GameObject container;
	public Side side = Side.Center;
	public bool runOnlyOnce = true;
	public Vector2 relativeOffset = Vector2.zero;
	public Vector2 pixelOffset = Vector2.zero;
}

/// <summary>A place dragged items can be dropped into; they are parented under reparentTarget.</summary>
public class UIDragDropContainer : MonoBehaviour
{
	public Transform reparentTarget;

	protected virtual void Start()
	{
		if (reparentTarget == null) reparentTarget = transform;
	}
}
