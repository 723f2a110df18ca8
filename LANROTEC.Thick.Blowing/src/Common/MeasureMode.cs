/*
 * Three measurement modes, edge, normal and bag, numbered zero to two.
 */
namespace LANROTEC.Thick.Blowing.Common
{
    /// <summary>
    /// 测量模式
    /// </summary>
    public enum MeasureMode
    {
        Edge = 0,
        Normal = 1,
        Bag = 2,
    }
}
