/*
 * Defines a Modbus client call set. Reads hand back bool[] or ushort[] through a callback together
 * with a caller state object. Writes take one bool, a bool[] or a ushort[] and come in plain and
 * callback forms. Every call returns a ModbusClient_Errno status.
 */
using System;

namespace LANROTEC.Modbus
{
	public interface IModbusClient
	{
		ModbusClient_Errno Do_01(ushort addr, ushort cnt, Action<bool[], Object> AsyncDelegate, Object AsyncState);
		ModbusClient_Errno Do_03(ushort addr, ushort cnt, Action<ushort[], Object> AsyncDelegate, Object AsyncState);

		ModbusClient_Errno Do_05(ushort addr, bool data);
		ModbusClient_Errno Do_05(ushort addr, bool data, Action<Object> AsyncDelegate, Object AsyncState);
		ModbusClient_Errno Do_0F(ushort addr, bool[] datas);
		ModbusClient_Errno Do_0F(ushort addr, bool[] datas, Action<Object> AsyncDelegate, Object AsyncState);
		ModbusClient_Errno Do_10(ushort addr, ushort[] datas);
		ModbusClient_Errno Do_10(ushort addr, ushort[] datas, Action<Object> AsyncDelegate, Object AsyncState);
	}
}
