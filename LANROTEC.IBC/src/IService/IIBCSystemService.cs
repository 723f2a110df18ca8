using LANROTEC.IBC.Common;
using LANROTEC.OBJComponents;
using LANROTEC.OBJComponents.IService;

namespace LANROTEC.IBC.IService
{
    /// <summary>
    /// Read-only view of one controller, combining live data, control settings and the PLC link.
    /// </summary>
    public interface IIBCSystemService
    {
        /// <summary>
        /// get system total data and system status data
        /// 获取系统当前数据，合并了System data & status;
        /// </summary>
        IBCData Item { get; }


        /// <summary>
        /// Control list settings, exposed apart from the live values in Item.
        /// </summary>
        IBCCtrlListData CtrlListData { get; }

        /// <summary>
        /// Proxy to the PLC that drives the cooling air; writes to the machine go through it.
        /// </summary>
        IPLCProxySystemService PLCos { get; }
    }
}
