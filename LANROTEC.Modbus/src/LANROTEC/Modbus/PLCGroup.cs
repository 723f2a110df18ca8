/*
 * Holds a list of PLC devices, each with a network endpoint, and a list of variables, each with a
 * device index, address and owner and property name. Both are filled by passing the group itself
 * to SaveToXmlHepler.Load.
 */
using Misc;
using System;
using System.Collections.Generic;
using System.Net;

namespace LANROTEC.Modbus
{
	public class PLCGroup
	{
		/// <summary>
		/// Runs before any Load, so both element types are registered first.
		/// </summary>
		static PLCGroup()
		{
			SaveToXmlHepler.Regist(typeof(PLCDevice));
			SaveToXmlHepler.Regist(typeof(PLCVariable));
		}
		public void Load(string filepath)
		{
			// Load here returns nothing, so loaded data can only reach callers through this
			// object's fields.
			SaveToXmlHepler.Load(filepath,this);
		}
		public List<PLCDevice> Devices = new List<PLCDevice>();
		public List<PLCVariable> Variables = new List<PLCVariable>();

		public class PLCDevice
		{
			public IPEndPoint EP { get; set; }
		}
		public class PLCVariable
		{
			public int DeviceIndex { get; set; }
			public String Mode { get; set; }
			public int Addr { get; set; }
			public String Type { get; set; }
			public double Scale { get; set; }
			public string OwnerName { get; set; }
			public string PropertyName { get; set; }

			public override string ToString()
			{
				// Owner "Pump", property "Speed", device 2, mode "HR", address 40 gives
				// "Pump.Speed dev2 [HR](40)". Null strings show as empty text.
				return OwnerName + "." + PropertyName + " dev" + DeviceIndex + " [" + Mode + "](" + Addr + ")";
			}
		}
	}
}
