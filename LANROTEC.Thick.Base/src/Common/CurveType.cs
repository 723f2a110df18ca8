namespace LANROTEC.Thick.Base.Common
{
    //曲线类型
    public enum CurveType
    {
        /// <summary>
        /// Selects the calibration curve formula; the member order fixes the stored numeric value.
        /// </summary>
        E,              // 指数曲线
        Line,           // 线性曲线    Y = wx + b
        X2              // 拋物线    Y = ax^2 + bx + c
    }
}
