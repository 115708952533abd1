/// <summary>
/// Each name is its platform ID. ServicesInterface.DragonKillAchievement casts tooth
/// types to 1-16 and 29, so those values are the dragon kills, and it counts the names for
/// ALL_TROPHIES. Saves store the ints, so the order must stay.
/// </summary>
public enum Achievement
{
    KILL_10_DRAGONS = 0,

    KILL_WORLD_1_1 = 1,
    KILL_WORLD_1_2 = 2,
    KILL_WORLD_1_3 = 3,
    KILL_WORLD_1_4 = 4,
    KILL_WORLD_2_1 = 5,
    KILL_WORLD_2_2 = 6,
    KILL_WORLD_2_3 = 7,
    KILL_WORLD_2_4 = 8,
    KILL_WORLD_3_1 = 9,
    KILL_WORLD_4_1 = 10,
    KILL_WORLD_4_2 = 11,
    KILL_WORLD_4_3 = 12,
    KILL_WORLD_4_4 = 13,
    KILL_WORLD_5_1 = 14,
    KILL_MOON = 15,
    KILL_FABERGE = 16,

    WIN_SYD = 17,
    WIN_STAN = 18,
    WIN_UNDER_8_MIN = 19,
    WIN_NO_POWERUPS = 20,
    WIN_HARD_MODE = 21,
    WIN_PACIFIST = 22,
    KILL_ENSIGN = 23,
    KILL_MEECH = 24,
    FOUR_BULLS = 25,
    COMBO_ONE = 26,
    COMBO_ALL = 27,
    MULT_55 = 28,

    KILL_WORLD_6_1 = 29,

    EARTHS_CORE = 30,
    DRILLTOP = 31,
    KEY = 32,
    LEAF = 33,
    UPGRADE_1 = 34,
    UPGRADE_5 = 35,
    MAX_TANK = 36,
    WATER_800 = 37,
    SCRAPS_HALF = 38,
    SCRAPS_ALL = 39,
    FAB_EGG = 40,
    FAB_TOP = 41,
    FAB_MIDDLE = 42,
    FAB_BOTTOM = 43,
    ALL_4_EGGS = 44,
    ALL_TROPHIES = 45
}
