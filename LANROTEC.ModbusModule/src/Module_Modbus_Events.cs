/*
 * Event argument carriers: one holds an owner object and a property name for a named-data change,
 * the other holds a Modbus data area with addr and num values.
 */
using System;

namespace LANROTEC.ModbusModule
{
    public class NameDataChangedEventArgs : EventArgs
    {
        private object owner;
        private string propertyName;

        public NameDataChangedEventArgs(object owner, string propertyName)
        {
            this.owner = owner;
            this.propertyName = propertyName;
        }

        public object Owener { get { return owner; } }
        public string PropertyName { get { return propertyName; } }
    }

    public class ModbusDataChangedEventArgs : EventArgs
    { 
        private Modbus_DataArea dataarea;
        private int addr;
        private int num;

        /// <summary>
        /// The values are stored exactly as given, with no range check, and are exposed only
        /// through read-only properties.
        /// </summary>
        public ModbusDataChangedEventArgs(Modbus_DataArea dataarea, int addr, int num)
        {
            this.dataarea = dataarea;
            this.addr = addr;
            this.num = num;
        }
        public virtual Modbus_DataArea DataArea { get { return dataarea; } }
        public virtual int Addr { get { return addr; } }
        public virtual int Num { get { return num; } }
    }
}
