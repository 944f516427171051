/*
 * Defines the shared enums for rail attachment, rail shape, direction and sight effects; only
 * ATTACHEMENT_TYPE is inside the namespace, the rest are global.
 */
namespace Valrelio.EduApp32
{
    public enum ATTACHEMENT_TYPE
    {
        ALL,
        GROUND,
        NOT_GROUND
    }
}

public enum DESTINATION
{
    STRAIGHT,
    TURNLEFT,
    TURNRIGHT,
    UP,
    DOWN
}

public enum RAIL_TYPE
{
    S0,     // STRIGHT_ZERO
    S1,     // STRIGHT_ONE
    C0_L,     // CURB_LEFT_ZERO
    C0_R,     // CURB_RIGHT_ZERO
    C1_L,     // CURB_LEFT_ONE 
    C1_R,     // CURB_RIGHT_ONE 
    U0,     // UP_ZERO
    U1,     // UP_ONE
    D0,     // DOWN_ZERO
    D1,     // DOWN_ONE
    S2,     // STRIGHT_TWO
}

public enum DIRECTION
{
    /// <summary>
    /// Eight compass directions numbered 0 to 7, stepping counterclockwise from E; RailData stores
    /// this as a number, so reordering changes saved data.
    /// </summary>
    E, NE, N, NW, W, SW, S, SE
}

public enum SIGHT_FX_TYPE
{
    NONE,
    NORMAL
}

public enum SIGHT_SE_TYPE
{
    NONE,
    NORMAL,
    CHEER
}
