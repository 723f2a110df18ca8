namespace Misc
{
    /// <summary>
    /// Scan direction. Names with the same meaning share one value, so values from different
    /// modules compare equal: forward (device byte 0) is 0, backward is 1.
    /// </summary>
    public enum DIRECTION
    {
        FORWARD = 0,
        FORW = FORWARD,
        Forw = FORWARD,
        DIR_POSITIVE = FORWARD,
        POSITIVE = FORWARD,
        正方向 = FORWARD,
        LEFT = FORWARD,
        LR = FORWARD,
        FS0_TO_FS1 = FORWARD,

        BACKWARD = 1,
        BACKWORD = BACKWARD,
        BACKW = BACKWARD,
        Backw = BACKWARD,
        DIR_NEGATIVE = BACKWARD,
        NEGATIVE = BACKWARD,
        反方向 = BACKWARD,
        RIGHT = BACKWARD,
        RIGHT2LEFT = BACKWARD,
        RL = BACKWARD,
        Decrease = BACKWARD,

        /// <summary>
        /// Neither forward nor backward: not scanning.
        /// </summary>
        FIX = 2,
        Stop = FIX,
        DOING = 3,
        LR_RL = 4,
        UNKNOWN = 5
    }
}
