namespace LANROTEC.Thick.Base.Common
{
    //产品运行速度来源 EN2编码器 or 感应器
    public enum FilmVSRC
    {
        /// <summary>
        /// EN2 takes film speed from the encoder, ROUND from the sensor, as the comment above says.
        /// </summary>
        EN2,
        ROUND
    }
   
}
