/*
 * In Start, shrinks a UISprite so the atlas sprite's aspect ratio fits inside the widget's
 * starting size.
 */
using UnityEngine;

public class SpriteResizer : MonoBehaviour
{
    public UISprite _SpritePlaceHolder;
    UISpriteData d;
    int maxWidth = 1;
    int maxHeight = 1;

    // Use this for initialization
    void Start()
    {
        if (!_SpritePlaceHolder)
        {
            _SpritePlaceHolder = GetComponent<UISprite>();
        }

        if (!_SpritePlaceHolder)
        {
            return;
        }

        maxWidth = _SpritePlaceHolder.width;
        maxHeight = _SpritePlaceHolder.height;

        d = _SpritePlaceHolder.GetAtlasSprite();

        if(d == null)
        {
            return;
        }

        // The sprite fills the container side where it is relatively larger. A 200x100 sprite
        // (ratio 2) in a 100x100 box (ratio 1) keeps width 100 and gets height (int)(100/2) = 50.
        // A relatively taller sprite keeps the full height and narrows instead.
        float SpriteRatio = (float)d.width / (float)d.height;
        float ContainerRatio = (float)maxWidth / (float)maxHeight;

        if (SpriteRatio > ContainerRatio)
        {
            _SpritePlaceHolder.width = maxWidth;
            _SpritePlaceHolder.height = (int)(_SpritePlaceHolder.width / SpriteRatio);
        }
        else
        {
            _SpritePlaceHolder.height = maxHeight;
            _SpritePlaceHolder.width = (int)(_SpritePlaceHolder.height * SpriteRatio);
        }
    }
}
