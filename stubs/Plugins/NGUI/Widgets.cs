// Stands in for NGUI (Tasharen's UI kit): UIRect, UIWidget, UIBasicSprite, UISprite, UILabel, UITexture, UIAtlas, UISpriteData, UIPanel.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Base of widgets and panels: alpha and the four edge anchors.</summary>
public abstract class UIRect : MonoBehaviour
{
	/// <summary>One edge anchored to a point between the target's edges (relative 0..1) plus a pixel offset.</summary>
	[Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative = 0f;
		public int absolute = 0;
		[NonSerialized] public UIRect rect;

		public AnchorPoint() { }
		public AnchorPoint(float relative) { this.relative = relative; }

		public void Set(float relative, float absolute)
		{
			this.relative = relative;
			this.absolute = Mathf.FloorToInt(absolute + 0.5f);
		}

		public void Set(Transform target, float relative, float absolute)
		{
			this.target = target;
			Set(relative, absolute);
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	public GameObject cachedGameObject { get { return gameObject; } }
	public Transform cachedTransform { get { return transform; } }

	public abstract float alpha { get; set; }

	public bool isAnchored
	{
		get { return leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null; }
	}

	/// <summary>Looks up the rectangles of the anchor targets again.</summary>
	public void ResetAnchors()
	{
		foreach (AnchorPoint ap in new[] { leftAnchor, rightAnchor, bottomAnchor, topAnchor })
			ap.rect = ap.target != null ? ap.target.GetComponent<UIRect>() : null;
	}

	/// <summary>Moves the anchored edges to their targets now.</summary>
	public void UpdateAnchors()
	{
		if (isAnchored) OnAnchor();
	}

	protected virtual void OnAnchor() { }

	protected virtual void Start()
	{
		ResetAnchors();
		UpdateAnchors();
	}

	protected virtual void Update()
	{
		if (isAnchored) OnAnchor();
	}
}

/// <summary>A rectangle drawn by NGUI: colour, size, depth and pivot.</summary>
public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
	public enum AspectRatioSource { Free, BasedOnWidth, BasedOnHeight }

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;

	public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;
	public float aspectRatio = 1f;
	public Vector4 drawRegion = new Vector4(0f, 0f, 1f, 1f);

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public override float alpha
	{
		get { return mColor.a; }
		set { mColor.a = value; }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public virtual int minWidth { get { return 2; } }
	public virtual int minHeight { get { return 2; } }

	/// <summary>Width in pixels; with the aspect kept on width, the height follows.</summary>
	public int width
	{
		get { return mWidth; }
		set
		{
			mWidth = Mathf.Max(value, minWidth);
			if (keepAspectRatio == AspectRatioSource.BasedOnWidth && aspectRatio != 0f)
				mHeight = Mathf.RoundToInt(mWidth / aspectRatio);
		}
	}

	/// <summary>Height in pixels; with the aspect kept on height, the width follows.</summary>
	public int height
	{
		get { return mHeight; }
		set
		{
			mHeight = Mathf.Max(value, minHeight);
			if (keepAspectRatio == AspectRatioSource.BasedOnHeight)
				mWidth = Mathf.RoundToInt(mHeight * aspectRatio);
		}
	}

	public void SetDimensions(int w, int h)
	{
		width = w;
		height = h;
	}

	public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

	/// <summary>Changing the pivot keeps the widget where it is drawn by moving its transform.</summary>
	public Pivot pivot
	{
		get { return mPivot; }
		set
		{
			if (mPivot == value) return;
			Vector2 before = NGUIMath.GetPivotOffset(mPivot);
			mPivot = value;
			Vector2 after = NGUIMath.GetPivotOffset(mPivot);
			Transform t = cachedTransform;
			Vector3 pos = t.localPosition;
			Vector3 scale = t.localScale;
			pos.x = Mathf.Round(pos.x + (after.x - before.x) * mWidth * scale.x);
			pos.y = Mathf.Round(pos.y + (after.y - before.y) * mHeight * scale.y);
			t.localPosition = pos;
		}
	}

	public Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(mPivot); } }

	/// <summary>The drawn rectangle in local space: x0, y0, x1, y1.</summary>
	public virtual Vector4 drawingDimensions
	{
		get
		{
			Vector2 offset = pivotOffset;
			float x0 = -offset.x * mWidth;
			float y0 = -offset.y * mHeight;
			float x1 = x0 + mWidth;
			float y1 = y0 + mHeight;
			return new Vector4(Mathf.Lerp(x0, x1, drawRegion.x), Mathf.Lerp(y0, y1, drawRegion.y),
				Mathf.Lerp(x0, x1, drawRegion.z), Mathf.Lerp(y0, y1, drawRegion.w));
		}
	}

	public Vector3 localCenter
	{
		get
		{
			Vector2 offset = pivotOffset;
			return new Vector3((0.5f - offset.x) * mWidth, (0.5f - offset.y) * mHeight, 0f);
		}
	}

	public Vector3 worldCenter { get { return cachedTransform.TransformPoint(localCenter); } }

	public virtual Material material
	{
		get { return null; }
		set { throw new NotImplementedException(GetType() + " has no material setter"); }
	}

	public virtual Texture mainTexture
	{
		get { Material mat = material; return mat != null ? mat.mainTexture : null; }
		set { throw new NotImplementedException(GetType() + " has no mainTexture setter"); }
	}

	public virtual Shader shader
	{
		get { Material mat = material; return mat != null ? mat.shader : null; }
		set { throw new NotImplementedException(GetType() + " has no shader setter"); }
	}

	/// <summary>Marks the widget for redrawing; nothing is drawn here.</summary>
	public void SetDirty() { }

	public bool isVisible { get { return enabled && mColor.a > 0.001f && NGUITools.GetActive(gameObject); } }

	/// <summary>Snaps the widget to whole pixels.</summary>
	public virtual void MakePixelPerfect()
	{
		Vector3 pos = cachedTransform.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		pos.z = Mathf.Round(pos.z);
		cachedTransform.localPosition = pos;
		Vector3 ls = cachedTransform.localScale;
		cachedTransform.localScale = new Vector3(Mathf.Sign(ls.x), Mathf.Sign(ls.y), 1f);
	}

	/// <summary>Places the anchored edges at their targets, keeping the free edges, and resizes the widget to fit.</summary>
	protected override void OnAnchor()
	{
		Transform trans = cachedTransform;
		Transform parent = trans.parent;
		Vector3 pos = trans.localPosition;
		Vector2 pvt = pivotOffset;
		Vector3 scale = trans.localScale;
		float lt = pos.x - pvt.x * mWidth * scale.x;
		float bt = pos.y - pvt.y * mHeight * scale.y;
		float rt = lt + mWidth * scale.x;
		float tt = bt + mHeight * scale.y;
		if (leftAnchor.target != null) lt = AnchorEdge(leftAnchor, parent, true);
		if (rightAnchor.target != null) rt = AnchorEdge(rightAnchor, parent, true);
		if (bottomAnchor.target != null) bt = AnchorEdge(bottomAnchor, parent, false);
		if (topAnchor.target != null) tt = AnchorEdge(topAnchor, parent, false);
		float sx = scale.x == 0f ? 1f : scale.x;
		float sy = scale.y == 0f ? 1f : scale.y;
		mWidth = Mathf.Max(Mathf.FloorToInt((rt - lt) / sx + 0.5f), minWidth);
		mHeight = Mathf.Max(Mathf.FloorToInt((tt - bt) / sy + 0.5f), minHeight);
		pos.x = Mathf.Round(Mathf.Lerp(lt, rt, pvt.x));
		pos.y = Mathf.Round(Mathf.Lerp(bt, tt, pvt.y));
		if (pos != trans.localPosition) trans.localPosition = pos;
	}

	static float AnchorEdge(AnchorPoint ap, Transform parent, bool horizontal)
	{
		UIWidget w = ap.rect as UIWidget;
		if (w == null && ap.target != null) w = ap.target.GetComponent<UIWidget>();
		Vector3 min, max;
		if (w != null)
		{
			Vector2 o = w.pivotOffset;
			float x0 = -o.x * w.mWidth, y0 = -o.y * w.mHeight;
			min = w.cachedTransform.TransformPoint(new Vector3(x0, y0, 0f));
			max = w.cachedTransform.TransformPoint(new Vector3(x0 + w.mWidth, y0 + w.mHeight, 0f));
		}
		else
		{
			min = ap.target.position;
			max = min;
		}
		if (parent != null)
		{
			min = parent.InverseTransformPoint(min);
			max = parent.InverseTransformPoint(max);
		}
		return horizontal ? Mathf.Lerp(min.x, max.x, ap.relative) + ap.absolute : Mathf.Lerp(min.y, max.y, ap.relative) + ap.absolute;
	}
}

/// <summary>Common part of sprites and textures: the way the image fills the rectangle.</summary>
public abstract class UIBasicSprite : UIWidget
{
	public enum Type { Simple, Sliced, Tiled, Filled, Advanced }
	public enum FillDirection { Horizontal, Vertical, Radial90, Radial180, Radial360 }
	public enum Flip { Nothing, Horizontally, Vertically, Both }

	[SerializeField] protected Type mType = Type.Simple;
	[SerializeField] protected FillDirection mFillDirection = FillDirection.Radial360;
	[SerializeField] protected float mFillAmount = 1f;
	[SerializeField] protected bool mInvert = false;
	[SerializeField] protected Flip mFlip = Flip.Nothing;

	public virtual Type type { get { return mType; } set { mType = value; } }
	public FillDirection fillDirection { get { return mFillDirection; } set { mFillDirection = value; } }
	public bool invert { get { return mInvert; } set { mInvert = value; } }
	public Flip flip { get { return mFlip; } set { mFlip = value; } }

	/// <summary>The filled part, 0..1.</summary>
	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Clamp01(value); }
	}
}

/// <summary>A sprite out of an atlas, named by spriteName.</summary>
public class UISprite : UIBasicSprite
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set { mAtlas = value; }
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value; }
	}

	public bool isValid { get { return GetAtlasSprite() != null; } }

	/// <summary>The atlas entry of the current sprite name, or null.</summary>
	public UISpriteData GetAtlasSprite()
	{
		if (mAtlas == null || string.IsNullOrEmpty(mSpriteName)) return null;
		return mAtlas.GetSprite(mSpriteName);
	}

	public override Material material
	{
		get { return mAtlas != null ? mAtlas.spriteMaterial : null; }
		set { throw new NotImplementedException(GetType() + " takes its material from the atlas"); }
	}

	/// <summary>Simple and filled sprites (and those without a border) take the size of their atlas entry, made even.</summary>
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		if (mType == Type.Tiled) return;
		UISpriteData sp = GetAtlasSprite();
		if (sp == null) return;
		if (mType == Type.Simple || mType == Type.Filled || !sp.hasBorder)
		{
			float ps = mAtlas.pixelSize;
			int x = Mathf.RoundToInt(ps * (sp.width + sp.paddingLeft + sp.paddingRight));
			int y = Mathf.RoundToInt(ps * (sp.height + sp.paddingTop + sp.paddingBottom));
			if ((x & 1) == 1) ++x;
			if ((y & 1) == 1) ++y;
			width = x;
			height = y;
		}
	}
}

/// <summary>A text widget.</summary>
public class UILabel : UIWidget
{
	public enum Effect { None, Shadow, Outline, Outline8 }
	public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

	[SerializeField] string mText = "";

	public Effect effectStyle = Effect.None;
	public Color effectColor = Color.black;
	public Vector2 effectDistance = Vector2.one;
	public Overflow overflowMethod = Overflow.ShrinkContent;
	public int fontSize = 16;
	public int maxLineCount = 0;
	public bool supportEncoding = true;
	public UIFont bitmapFont;
	public Font trueTypeFont;

	/// <summary>The text shown; null becomes empty.</summary>
	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}
}

/// <summary>A widget showing a whole texture.</summary>
public class UITexture : UIBasicSprite
{
	[SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);
	[SerializeField] Texture mTexture;
	[SerializeField] Material mMat;
	[SerializeField] Shader mShader;

	public override Texture mainTexture
	{
		get
		{
			if (mTexture != null) return mTexture;
			return mMat != null ? mMat.mainTexture : null;
		}
		set { mTexture = value; }
	}

	public override Material material
	{
		get { return mMat; }
		set { mMat = value; }
	}

	public override Shader shader
	{
		get { return mMat != null ? mMat.shader : mShader; }
		set { mShader = value; }
	}

	/// <summary>The part of the texture shown, in 0..1 coordinates.</summary>
	public Rect uvRect
	{
		get { return mRect; }
		set { mRect = value; }
	}

	/// <summary>Simple and filled textures take the texture's size (the shown part of it), made even.</summary>
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		if (mType == Type.Tiled) return;
		Texture tex = mainTexture;
		if (tex == null) return;
		if (mType == Type.Simple || mType == Type.Filled)
		{
			int w = Mathf.RoundToInt(tex.width * mRect.width);
			int h = Mathf.RoundToInt(tex.height * mRect.height);
			if ((w & 1) == 1) ++w;
			if ((h & 1) == 1) ++h;
			width = w;
			height = h;
		}
	}
}

/// <summary>One sprite of an atlas: its place on the texture, border and padding.</summary>
[Serializable]
public class UISpriteData
{
	public string name = "Sprite";
	public int x = 0;
	public int y = 0;
	public int width = 0;
	public int height = 0;
	public int borderLeft = 0;
	public int borderRight = 0;
	public int borderTop = 0;
	public int borderBottom = 0;
	public int paddingLeft = 0;
	public int paddingRight = 0;
	public int paddingTop = 0;
	public int paddingBottom = 0;

	public bool hasBorder { get { return (borderLeft | borderRight | borderTop | borderBottom) != 0; } }
	public bool hasPadding { get { return (paddingLeft | paddingRight | paddingTop | paddingBottom) != 0; } }
}

/// <summary>A sprite atlas: a material and the list of its sprites. A replacement atlas answers in its place.</summary>
public class UIAtlas : MonoBehaviour
{
	[SerializeField] Material material;
	[SerializeField] List<UISpriteData> mSprites = new List<UISpriteData>();
	[SerializeField] float mPixelSize = 1f;
	[SerializeField] UIAtlas mReplacement;

	public Material spriteMaterial
	{
		get { return mReplacement != null ? mReplacement.spriteMaterial : material; }
		set
		{
			if (mReplacement != null) mReplacement.spriteMaterial = value;
			else material = value;
		}
	}

	public List<UISpriteData> spriteList
	{
		get { return mReplacement != null ? mReplacement.spriteList : mSprites; }
		set
		{
			if (mReplacement != null) mReplacement.spriteList = value;
			else mSprites = value;
		}
	}

	public Texture texture
	{
		get
		{
			if (mReplacement != null) return mReplacement.texture;
			return material != null ? material.mainTexture : null;
		}
	}

	public float pixelSize
	{
		get { return mReplacement != null ? mReplacement.pixelSize : mPixelSize; }
		set
		{
			if (mReplacement != null) mReplacement.pixelSize = value;
			else mPixelSize = Mathf.Clamp(value, 0.25f, 4f);
		}
	}

	/// <summary>The atlas used instead of this one; an atlas cannot replace itself, and two cannot replace each other.</summary>
	public UIAtlas replacement
	{
		get { return mReplacement; }
		set
		{
			UIAtlas rep = value;
			if (rep == this) rep = null;
			if (mReplacement == rep) return;
			if (rep != null && rep.replacement == this) rep.replacement = null;
			mReplacement = rep;
		}
	}

	/// <summary>The sprite of that name, or null.</summary>
	public UISpriteData GetSprite(string name)
	{
		if (mReplacement != null) return mReplacement.GetSprite(name);
		if (string.IsNullOrEmpty(name)) return null;
		foreach (UISpriteData s in mSprites)
			if (s != null && s.name == name) return s;
		return null;
	}
}

/// <summary>A panel: draws its widgets, with alpha, depth and an optional clip region moved by clipOffset.</summary>
public class UIPanel : UIRect
{
	public delegate void OnClippingMoved(UIPanel panel);

	public static List<UIPanel> list = new List<UIPanel>();

	public OnClippingMoved onClipMove;

	[SerializeField] float mAlpha = 1f;
	[SerializeField] int mDepth = 0;
	[SerializeField] int mSortingOrder = 0;
	[SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
	[SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
	[SerializeField] Vector2 mClipOffset = Vector2.zero;
	public Vector2 clipSoftness = new Vector2(4f, 4f);

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public int sortingOrder
	{
		get { return mSortingOrder; }
		set { mSortingOrder = value; }
	}

	public UIDrawCall.Clipping clipping
	{
		get { return mClipping; }
		set { mClipping = value; }
	}

	public bool hasClipping { get { return mClipping == UIDrawCall.Clipping.SoftClip || mClipping == UIDrawCall.Clipping.TextureMask; } }

	/// <summary>How far the clipped view has moved over the content.</summary>
	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set
		{
			if (mClipOffset == value) return;
			mClipOffset = value;
			if (onClipMove != null) onClipMove(this);
		}
	}

	/// <summary>Clip region before the offset: centre x, y and size z, w.</summary>
	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set
		{
			if (mClipRange == value) return;
			mClipRange = value;
			if (onClipMove != null) onClipMove(this);
		}
	}

	public Vector4 finalClipRegion
	{
		get { return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w); }
	}

	/// <summary>True when the world point falls inside the clip region (always without clipping).</summary>
	public bool IsVisible(Vector3 worldPos)
	{
		if (mAlpha < 0.001f) return false;
		if (!hasClipping) return true;
		Vector3 p = cachedTransform.InverseTransformPoint(worldPos);
		Vector4 cr = finalClipRegion;
		return Mathf.Abs(p.x - cr.x) <= cr.z * 0.5f && Mathf.Abs(p.y - cr.y) <= cr.w * 0.5f;
	}

	public bool IsVisible(UIWidget w)
	{
		if (w == null || !w.isVisible) return false;
		return IsVisible(w.worldCenter);
	}

	/// <summary>How far content spanning min..max must move to stay inside the clip region.</summary>
	public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
	{
		Vector4 cr = finalClipRegion;
		float offsetX = cr.z * 0.5f;
		float offsetY = cr.w * 0.5f;
		Vector2 minArea = new Vector2(cr.x - offsetX, cr.y - offsetY);
		Vector2 maxArea = new Vector2(cr.x + offsetX, cr.y + offsetY);
		if (mClipping == UIDrawCall.Clipping.SoftClip)
		{
			minArea.x += clipSoftness.x;
			minArea.y += clipSoftness.y;
			maxArea.x -= clipSoftness.x;
			maxArea.y -= clipSoftness.y;
		}
		Vector2 offset = NGUIMath.ConstrainRect(min, max, minArea, maxArea);
		return new Vector3(offset.x, offset.y, 0f);
	}

	/// <summary>Rebuilds the draw calls; nothing is drawn here, so there is nothing to rebuild.</summary>
	public void Refresh() { }

	protected virtual void OnEnable() { list.Add(this); }
	protected virtual void OnDisable() { list.Remove(this); }
}
