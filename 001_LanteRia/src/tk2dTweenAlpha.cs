/*
 * Fades a tk2d sprite's alpha through the UITweener base, lerping from 'from' to 'to' by the tween
 * factor while keeping the RGB channels.
 */
using UnityEngine;

[RequireComponent(typeof(tk2dBaseSprite))]
public class tk2dTweenAlpha : UITweener
{
    public float from;

    tk2dBaseSprite _sprite;

    public float to = 1f;

    tk2dBaseSprite Sprite
    {
        get
        {
            // The sprite component is looked up once and cached.
            if (_sprite == null)
            {
                _sprite = GetComponent<tk2dBaseSprite>();
            }
            return _sprite;
        }
    }

    float alpha
    {
        get
        {
            return Sprite.color.a;
        }
        set
        {
            Sprite.color = new Color(Sprite.color.r, Sprite.color.g, Sprite.color.b, value);
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        alpha = Mathf.Lerp(from, to, factor);
    }

    public static tk2dTweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        tk2dTweenAlpha comp = UITweener.Begin<tk2dTweenAlpha>(go, duration);
        // Starting from the current alpha lets a new fade continue smoothly from wherever the
        // sprite is now.
        comp.from = comp.alpha;
        comp.to = alpha;
        return comp;
    }
}
