// Stand-in for tk2d's plain sprite.
public class tk2dSprite : tk2dBaseSprite
{
}
