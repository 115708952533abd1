/// <summary>
/// The names are also the Ink stitch names of the appraiser's POWERUPS knot and the market's keys
/// (AppraiserScreen parses them back by name), and saves store the ints, so names and order must
/// stay. The order follows jUIPowerUpSlot's sprite switch.
/// </summary>
public enum PowerUpType
{
    DOUBLE_JUMP,
    INVULN,
    HOVER,
    SPEED_BOOTS,
    SWORD_LIGHT,
    PIXELATE,
    SHIELD,
    SWORD_DARK,
    MIND_CONTROL,
    SPIKE_BOOTS,
    BOUNCY_BOOTS,
    WINGSUIT,
    COOKIE,
    CITY_KEY,
    LEAF,
    BLACK_WHITE,
    BINOCULARS,
    CLEAVER,
    FABERGE1,
    FABERGE2,
    FABERGE3,
    FABERGE_COMPLETE,
    LIGHT_DARK,
    PIXEL_BW,
    SPEED_BW,
    SPEED_PIXEL,
    SPEED_PIXEL_BW,
    DOUBLE_BOUNCY,
    DOUBLE_SPIKE,
    SPIKE_BOUNCY,
    SPIKE_BOUNCY_DOUBLE,
    BREAD_LIGHT,
    BREAD_DARK,
    BREAD_LIGHT_DARK,
    GAUNTLET
}
