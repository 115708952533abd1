// Stand-in for tk2d's clipped sprite: shows the part of the sprite inside ClipRect (0..1 of its size).
using UnityEngine;

public class tk2dClippedSprite : tk2dBaseSprite
{
    [SerializeField] Rect _clipRect = new Rect(0f, 0f, 1f, 1f);

    public Rect ClipRect
    {
        get => _clipRect;
        set => _clipRect = value;
    }
}
