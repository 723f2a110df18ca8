namespace LANROTEC.Thick.Base.Common
{
    //数据有效的来源: 1. En2的信号; 2. PLC; 3. 用户按键; 4 强制数据有效; 5. 强制数据无效
    public enum DATAVALIDSRC
    {
        /// <summary>
        /// Starts at 1, so a zero value matches no defined source and should be handled explicitly.
        /// </summary>
        BYEN2 = 1,
        BYPLC,
        BYINPUT,
        VALID,
        INVALID,
        // The host 016's names: film speed (EN2), device state, input bit 5, forced valid/invalid.
        FILMVELOCITY = BYEN2, BYDEVICESTATE = BYPLC, ISTATUSBIT5 = BYINPUT, SOFTWARE = VALID, POWEROFF = INVALID
    }
}
