// Stand-in for tk2d's tiled sprite: the sprite repeated over `dimensions` (in pixels), which sets its bounds.
using UnityEngine;

public class tk2dTiledSprite : tk2dBaseSprite
{
    [SerializeField] Vector2 _dimensions = new Vector2(50f, 50f);

    public Vector2 dimensions
    {
        get => _dimensions;
        set => _dimensions = value;
    }

    public override Bounds GetBounds()
    {
        Vector3 size = Scaled(new Vector3(_dimensions.x, _dimensions.y, 0f));
        return new Bounds(Vector3.zero, Abs(size));
    }
}
