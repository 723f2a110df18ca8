/*
 * Delegate types for the mapper's property-level and address-level change events.
 */
namespace LANROTEC.Modbus
{
	public delegate void NameDataChangedEventHandler(object sender, NameDataChangedEventArgs e);

	public delegate void ModbusDataChangedEventHandler(object sender, ModbusDataChangedEventArgs e);
}
