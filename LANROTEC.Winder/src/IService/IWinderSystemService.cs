using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.IService;
using LANROTEC.Winder.Common;
using System.Collections.Generic;

namespace LANROTEC.Winder.IService
{
    /// <summary>
    /// 收放卷系统接口
    /// </summary>
    public interface IWinderSystemService
    {
        /// <summary>
        /// 主轴
        /// </summary>
        WinderAccessory Accessory { get; }
        /// <summary>
        /// 内座外座
        /// </summary>
        List<WinderInsideOutside> Items { get; }
        /// <summary>
        /// PLC代理
        /// </summary>
        IPLCProxySystemService PLCos { get; }
    }
}
