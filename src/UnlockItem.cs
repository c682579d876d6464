/*
 * Shows one unlock notice item as a clickable sprite in a scroll view and reports clicks through a
 * callback set by its owner.
 */
using System;
using UnityEngine;

public class UnlockItem : MonoBehaviour
{
    private UISprite sprite;
    private UIDragScrollView dragScrollView;
    public UpgradeNoticeItem Item;
    public Action<UnlockItem> OnClickCb;

    private void Awake()
    {
        // Looked up once; Init skips the sprite setup if no sprite was found.
        sprite = GetComponentInChildren<UISprite>();
        dragScrollView = GetComponent<UIDragScrollView>();
    }

    private void OnClick()
    {
        if (OnClickCb != null)
        {
            OnClickCb(this);
        }
    }

    public void SetOnClickCb(Action<UnlockItem> cb)
    {
        OnClickCb = cb;
    }

    public void SetDragScrollView(UIScrollView view)
    {
        dragScrollView.scrollView = view;
    }

    public void Init(UpgradeNoticeItem item)
    {
        this.Item = item;

        if (sprite)
        {
            sprite.spriteName = item.imageSprite;
            sprite.MakePixelPerfect();
            // Scales the width to keep the pixel-perfect aspect ratio at a height of 173. For
            // example, a 346 by 200 sprite becomes 299 by 173, since the float result 299.29 is
            // truncated.
            sprite.width = (int)(sprite.width / (float)sprite.height * 173);
            sprite.height = 173;
            sprite.atlas = item.imageAtlas;
        }
    }
}
