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
        BACKW_UNTIL_STOP,
        // The blowing-fix host's (007) own commands.
        MEASURING, MASKINGLEFT, MASKINGRIGHT, F8PROGRAM, REMARKERCENTER,
        // The same commands as the host 016 and the 024 pages name them.
        ORIGIN = ORG, SOURCE = STOP, FW = FORW, BW = BACKW, FW_WORKING = FORW_UNTIL_STOP, BW_WORKING = BACKW_UNTIL_STOP,
        CONST_MOTO_ORG = ORG, CONST_MOTO_STOP = STOP, CONST_MOTO_FORW = FORW, CONST_MOTO_BACK = BACKW, CONST_MOTO_STEP_TO = RUNTO,
        FORW_PP = FORW, BACKW_PP = BACKW
    }
}
