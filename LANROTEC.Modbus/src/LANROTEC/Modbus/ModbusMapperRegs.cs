/*
 * Enumerations for value encodings, the two address areas and client call status codes.
 */
namespace LANROTEC.Modbus
{
	public enum REG_TYPE
	{
		Unknown,
		FLOAT,
		UINT16,
		INT16,
		UINT32,
		INT32,

		BOOL,

	}
	public enum PLCAddressArea
	{
		Coil,//：可读可写的线圈寄存器
		Register,
	}


	public enum ModbusClient_Errno
	{
		OK = 0, 
		TOO_MUCH_TRANS = -1, //请求发送太频繁 
	}
}
