/*
 * Contract for writing and reading raw values by area and address.
 */
namespace LANROTEC.Modbus
{
	public interface IModbusRegister
	{
		void SetModbusData(PLCAddressArea area, int addr, object val);
		object GetModbusData(PLCAddressArea area, int addr, int num);
	}
}
