/*
 * Connection and motion configuration for the QuaviVo controller, committed by Apply, plus
 * asynchronous requests that read access information, write access bytes and fetch the grid for
 * one direction.
 */
using System;
using System.ComponentModel;
using System.Net;
using FObjBase;
using Misc;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.IService
{
    //------configuration message
    public interface IQuaviVoService : INotifyPropertyChanged
    {
        //通信相关的配置信息
        bool HasCRC { set; get; }
        /// <summary>
        /// Network endpoint of the QuaviVo device; changes take effect through Apply.
        /// </summary>
        IPEndPoint EP { set; get; }
        //外部计算得到的数据位置
        int PosOfGrid { set; get; }
        int PosLen { get; }
        MOTORTYPE MotorType { set; get; }
        /// <summary>
        /// Ratio01, Ratio02 and PosOffset are 16-bit, which bounds them to 0 to 65535 and -32768 to
        /// 32767.
        /// </summary>
        UInt16 Ratio01 { set; get; }
        UInt16 Ratio02 { set; get; }
        Int16 PosOffset { set; get; }
        uint JogVelocity { set; get; }

        void Apply();

        /// <summary>
        /// Results come back through AsyncCBHandler together with the caller's AsyncState.
        /// </summary>
        void GetAccessInfo(AsyncCBHandler AsyncDelegate, object AsyncState);
        void SetAccess(byte[] access, AsyncCBHandler AsyncDelegate, object AsyncState);
        void GetGrid(DIRECTION direction, AsyncCBHandler AsyncDelegate, object AsyncState);
    }
}
