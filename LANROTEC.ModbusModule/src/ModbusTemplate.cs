/*
 * Declares the module's shared contracts. These are delegates for data-change events, a REG_TYPE
 * enum of value encodings, and IModbusClient, with one method per Modbus function code (01, 03,
 * 05, 0F, 10) and write variants that take a callback and state object. IModbusRegister is the
 * data store a slave station reads from and writes into.
 */
using System;
using System.Net.Sockets;

using TCPManager;

namespace LANROTEC.ModbusModule
{
    #region datadef
    /// <summary>
    /// 注册变化的事件响应函数
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ModbusDataChangedEventHandler(object sender, ModbusDataChangedEventArgs e);

    public delegate void NameDataChangedEventHandler(object sender, NameDataChangedEventArgs e);

    public enum REG_TYPE
    {
        Unknown = 0,
        FLOAT = 1,
        UINT16 = 2,
        INT16 = 3,
        UINT32 = 4,
        INT32 = 5,
        BOOL = 6
    }
    #endregion

    /// <summary>
    /// Modbus Interface Define
    /// </summary>
    public interface IModbusClient
    {
        ModbusClient_Errno Do_01(ushort addr, ushort cnt, Action<bool[], object> AsyncDelegate, object AsyncState);

        ModbusClient_Errno Do_03(ushort addr, ushort cnt, Action<ushort[], object> AsyncDelegate, object AsyncState);

        ModbusClient_Errno Do_05(ushort addr, bool data);

        ModbusClient_Errno Do_05(ushort addr, bool data, Action<object> AsyncDelegate, object AsyncState);

        ModbusClient_Errno Do_0F(ushort addr, bool[] datas);

        ModbusClient_Errno Do_0F(ushort addr, bool[] datas, Action<ushort[], object> AsyncDelegate, object AsyncState);

        ModbusClient_Errno Do_10(ushort addr, ushort[] datas);

        ModbusClient_Errno Do_10(ushort addr, ushort[] datas, Action<ushort[], object> AsyncDelegate, object AsyncState);
    }

    /// <summary>
    /// ServerTCP passes bool[] for coils and ushort[] for holding registers as val and treats false
    /// as a rejected address. It casts GetModbusData results to those array types and answers null
    /// with exception 2.
    /// </summary>
    public interface IModbusRegister
    {
        bool SetModbusData(Modbus_DataArea dataarea, int addr, object val);

        object GetModbusData(Modbus_DataArea dataarea, int addr, int num);
    }
}
