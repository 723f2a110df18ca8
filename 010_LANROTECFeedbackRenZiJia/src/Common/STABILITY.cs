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
    }

}
