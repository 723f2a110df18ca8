namespace LANROTEC.Thick.Base.Common
{
    public enum STARTP2_MODE
    {
        /// <summary>
        /// Motion command for StartP2; RUNTO needs the overload that takes a target position.
        /// </summary>
        ORG,
        STOP,
        FORW,
        BACKW,
        RUNTO,
        FORW_UNTIL_STOP,
        BACKW_UNTIL_STOP
    }
}
