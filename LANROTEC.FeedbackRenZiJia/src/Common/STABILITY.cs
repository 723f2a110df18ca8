namespace LANROTEC.FeedbackRenZiJia.Common
{
    /// <summary>
    /// Negative values are error outcomes, positive values are successful correlations and zero is
    /// idle, so a sign test separates failure from success.
    /// </summary>
    public enum STABILITY
    {
        IDLE = 0,
        ERROR_NO_ARRIVE = -1,
        ERROR_POSITION_NOTSURE = -2,
        ERROR_SIGMA_OVERSIZE = -3,
        ERROR_ROTATE_CHANGED = -4,
        ERROR_THICK_CHANGED = -5,
        ERROR_CORREL = -6,
        OK_HEAT_AND_THICK_CORREL = +3,
        OK_CORREL = +2,
        // Other spellings of the callers: NORMAL is a scan that no check marked (IDLE); ERROR_UNKNOWN is
        // a failure no check sets; the rest are the names of the client screens (011).
        NORMAL = IDLE, ERROR_UNKNOWN = -7,
        UNSTABLE = IDLE, UNSTABLE_WAITPROF = ERROR_NO_ARRIVE, UNSTABLE_POS = ERROR_POSITION_NOTSURE, UNSTABLE_STD = ERROR_SIGMA_OVERSIZE,
        UNSTABLE_RESPEED = ERROR_ROTATE_CHANGED, UNSTABLE_AVGWAVE = ERROR_THICK_CHANGED, UNSTABLE_NOCORREALTION = ERROR_CORREL,
        STABLE_GOODCORREALTION = OK_CORREL, STABLE_HEATCORREALTION = OK_HEAT_AND_THICK_CORREL,
    }

}
