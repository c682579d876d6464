// Stands in for NGUI (Tasharen's UI kit): NGUITools, NGUIMath, NGUIText, UIDrawCall, UIFont, UIRoot, UIWidgetContainer.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
	/// <summary>
	/// Activates or deactivates the object. In compatibility mode (the default), activating an object whose
	/// children are all inactive activates them too, all the way down, as NGUI does.
	/// </summary>
	public static void SetActive(GameObject go, bool state) { SetActive(go, state, true); }

	public static void SetActive(GameObject go, bool state, bool compatibilityMode)
	{
		if (go == null) return;
		if (state) Activate(go.transform, compatibilityMode);
		else SetActiveSelf(go, false);
	}

	static void Activate(Transform t, bool compatibilityMode)
	{
		SetActiveSelf(t.gameObject, true);
		if (!compatibilityMode) return;
		for (int i = 0; i < t.childCount; ++i)
			if (t.GetChild(i).gameObject.activeSelf) return;
		for (int i = 0; i < t.childCount; ++i)
			Activate(t.GetChild(i), true);
	}

	/// <summary>Sets the object's own active flag only when it differs.</summary>
	public static void SetActiveSelf(GameObject go, bool state)
	{
		if (go != null && go.activeSelf != state) go.SetActive(state);
	}

	public static bool GetActive(GameObject go) { return go != null && go.activeInHierarchy; }

	public static bool GetActive(Behaviour mb) { return mb != null && mb.enabled && mb.gameObject.activeInHierarchy; }

	/// <summary>A new empty object under the parent, at its origin, on its layer.</summary>
	public static GameObject AddChild(GameObject parent)
	{
		GameObject go = new GameObject();
		Attach(go, parent);
		return go;
	}

	/// <summary>A copy of the prefab under the parent, at its origin, on its layer.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = UnityEngine.Object.Instantiate(prefab) as GameObject;
		Attach(go, parent);
		return go;
	}

	static void Attach(GameObject go, GameObject parent)
	{
		if (go == null || parent == null) return;
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	/// <summary>The first T on the object or one of its parents.</summary>
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		return FindInParents<T>(go.transform);
	}

	public static T FindInParents<T>(Transform trans) where T : Component
	{
		for (Transform t = trans; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	/// <summary>The camera that draws the given layer: the main camera first, then any enabled one.</summary>
	public static Camera FindCameraForLayer(int layer)
	{
		int layerMask = 1 << layer;
		Camera cam = Camera.main;
		if (cam != null && (cam.cullingMask & layerMask) != 0) return cam;
		foreach (Camera c in UnityEngine.Object.FindObjectsOfType<Camera>())
			if (c != null && c.enabled && (c.cullingMask & layerMask) != 0) return c;
		return null;
	}

	/// <summary>Renumbers the depths of the widgets under the object to 0, 1, 2... keeping their order (equal depths stay equal).</summary>
	public static void NormalizeWidgetDepths(GameObject go)
	{
		if (go == null) return;
		UIWidget[] list = go.GetComponentsInChildren<UIWidget>(true);
		if (list.Length == 0) return;
		Array.Sort(list, (a, b) => a.depth.CompareTo(b.depth));
		int start = 0;
		int current = list[0].depth;
		for (int i = 0; i < list.Length; ++i)
		{
			UIWidget w = list[i];
			if (w.depth == current) w.depth = start;
			else
			{
				current = w.depth;
				w.depth = ++start;
			}
		}
	}

	/// <summary>Sounds are not played here; the call is accepted and nothing is heard.</summary>
	public static AudioSource PlaySound(AudioClip clip) { return PlaySound(clip, 1f, 1f); }

	public static AudioSource PlaySound(AudioClip clip, float volume) { return PlaySound(clip, volume, 1f); }

	public static AudioSource PlaySound(AudioClip clip, float volume, float pitch) { return null; }
}

public static class NGUIMath
{
	/// <summary>Where the pivot sits inside the widget's rectangle, 0..1 from the bottom-left.</summary>
	public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
	{
		Vector2 v = Vector2.zero;
		if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom) v.x = 0.5f;
		else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight) v.x = 1f;
		if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right) v.y = 0.5f;
		else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight) v.y = 1f;
		return v;
	}

	/// <summary>Bounds of all widgets under content, in the space of relativeTo.</summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
	{
		if (content == null || relativeTo == null) return new Bounds(Vector3.zero, Vector3.zero);
		bool any = false;
		Vector3 min = Vector3.zero, max = Vector3.zero;
		foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>(false))
		{
			if (!w.enabled) continue;
			Vector4 d = w.drawingDimensions;
			Transform wt = w.cachedTransform;
			Vector3[] corners = {
				relativeTo.InverseTransformPoint(wt.TransformPoint(new Vector3(d.x, d.y, 0f))),
				relativeTo.InverseTransformPoint(wt.TransformPoint(new Vector3(d.z, d.w, 0f))) };
			foreach (Vector3 c in corners)
			{
				if (!any)
				{
					min = c;
					max = c;
					any = true;
				}
				else
				{
					min = Vector3.Min(min, c);
					max = Vector3.Max(max, c);
				}
			}
		}
		if (!any) return new Bounds(Vector3.zero, Vector3.zero);
		return new Bounds((min + max) * 0.5f, max - min);
	}

	/// <summary>Frame-rate independent approach: how far to move this frame toward a target.</summary>
	public static float SpringLerp(float strength, float deltaTime)
	{
		if (deltaTime > 1f) deltaTime = 1f;
		int ms = Mathf.RoundToInt(deltaTime * 1000f);
		deltaTime = 0.001f * strength;
		float cumulative = 0f;
		for (int i = 0; i < ms; ++i) cumulative = Mathf.Lerp(cumulative, 1f, deltaTime);
		return cumulative;
	}

	/// <summary>How far a rectangle must move to lie inside an area (or to cover it, when larger).</summary>
	public static Vector2 ConstrainRect(Vector2 minRect, Vector2 maxRect, Vector2 minArea, Vector2 maxArea)
	{
		Vector2 offset = Vector2.zero;
		float contentX = maxRect.x - minRect.x;
		float contentY = maxRect.y - minRect.y;
		float areaX = maxArea.x - minArea.x;
		float areaY = maxArea.y - minArea.y;
		if (contentX > areaX)
		{
			float diff = contentX - areaX;
			minArea.x -= diff;
			maxArea.x += diff;
		}
		if (contentY > areaY)
		{
			float diff = contentY - areaY;
			minArea.y -= diff;
			maxArea.y += diff;
		}
		if (minRect.x < minArea.x) offset.x += minArea.x - minRect.x;
		if (maxRect.x > maxArea.x) offset.x -= maxRect.x - maxArea.x;
		if (minRect.y < minArea.y) offset.y += minArea.y - minRect.y;
		if (maxRect.y > maxArea.y) offset.y -= maxRect.y - maxArea.y;
		return offset;
	}

	public static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
	{
		return Vector3.Lerp(from, to, SpringLerp(strength, deltaTime));
	}
}

/// <summary>NGUI's text printer state: the fonts it last used.</summary>
public static class NGUIText
{
	public static UIFont bitmapFont;
	public static Font dynamicFont;
}

/// <summary>NGUI's batched draw calls. Nothing is drawn here, so there are none to release.</summary>
public class UIDrawCall : MonoBehaviour
{
	public enum Clipping { None = 0, TextureMask = 1, SoftClip = 3, ConstrainButDontClip = 4 }

	public static void ReleaseInactive() { }
}

/// <summary>A bitmap font asset.</summary>
public class UIFont : MonoBehaviour
{
	public Font dynamicFont;
	public int defaultSize = 16;
}

/// <summary>The root of a UI hierarchy.</summary>
public class UIRoot : MonoBehaviour
{
	public enum Scaling { Flexible, Constrained, ConstrainedOnMobiles }

	public static List<UIRoot> list = new List<UIRoot>();

	public Scaling scalingStyle = Scaling.Flexible;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;

	public int activeHeight { get { return manualHeight; } }

	protected virtual void OnEnable() { list.Add(this); }
	protected virtual void OnDisable() { list.Remove(this); }
}

/// <summary>Base of NGUI's widget-holding controls.</summary>
public abstract class UIWidgetContainer : MonoBehaviour { }
