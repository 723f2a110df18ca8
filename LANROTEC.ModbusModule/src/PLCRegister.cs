/*
 * Keeps a fixed-size in-memory set of PLC coils (a bool array) and data registers (a ushort
 * array), and serves them to a Modbus server through IModbusRegister. The typed setters write into
 * the same arrays. They store a 32-bit value in two consecutive registers and raise RegChanged
 * only when the stored value differs. The block methods GetValue and SetValue skip positions
 * outside the arrays, and block writes always raise RegChanged for the whole requested range.
 * GetModbusData and SetModbusData route coil areas to the bool array and everything else to the
 * ushort array.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace LANROTEC.ModbusModule
{
    public class PLCRegister : IModbusRegister
    {
        private ushort[] m_D_regs;

        public ushort[] D_regs
        {
            get { return m_D_regs; }
        }

        private bool[] m_M_coils;

        private bool[] M_coils
        {
            get { return m_M_coils; }
        }

        /// <summary>
        /// The sizes are fixed here and the arrays are never replaced, so RegsCount and CoilsCount
        /// stay constant for the object's lifetime.
        /// </summary>
        public PLCRegister(int coil_cnt, int reg_cnt)
        {
            m_M_coils = new bool[coil_cnt];
            m_D_regs = new ushort[reg_cnt];
        }

        public event RegChangedEventHandler RegChanged;

        public delegate void RegChangedEventHandler(object sender, RegChangedEventArgs e);

        private void NotifyRegChanged(RegChangedEventArgs.REG_TYPE type, int addr, int len)
        {
            // Handlers run synchronously on the caller's thread, before the setter that changed
            // the data returns.
            if (RegChanged != null)
            {
                RegChanged(this, new RegChangedEventArgs(type, addr, len));
            }
        }

        public float GetFloat(int addr)
        {
            // Joins the bytes of register addr and then addr+1 and reads them as a single; addr+1
            // must also be in range or the indexer throws. Example: on a little-endian host 1.0f
            // is bytes 00 00 80 3F, so D_regs[addr]=0x0000 and D_regs[addr+1]=0x3F80.
            List<byte> buff = new List<byte>();
            buff.AddRange(BitConverter.GetBytes(D_regs[addr]));
            buff.AddRange(BitConverter.GetBytes(D_regs[addr + 1]));

            return BitConverter.ToSingle(buff.ToArray(), 0);
        }

        public void SetFloat(int addr, float value)
        {
            // Because NaN never equals anything, a NaN value always passes this test and is
            // written and reported each time.
            if (GetFloat(addr) != value)
            {
                // The first two bytes of BitConverter's output go to addr and the next two to
                // addr+1, the same layout that GetFloat reads back.
                byte[] buff = BitConverter.GetBytes(value);
                D_regs[addr] = BitConverter.ToUInt16(buff, 0);
                D_regs[addr + 1] = BitConverter.ToUInt16(buff, 2);
                // Reports both words even if only one of them actually changed.
                NotifyRegChanged(RegChangedEventArgs.REG_TYPE.REG, addr, 2);
            }
        }

        public Int32 GetInt32(int addr)
        {
            List<byte> buff = new List<byte>();
            buff.AddRange(BitConverter.GetBytes(D_regs[addr]));
            buff.AddRange(BitConverter.GetBytes(D_regs[addr + 1]));

            return BitConverter.ToInt32(buff.ToArray(), 0);
        }

        public void SetInt32(int addr, Int32 value)
        {
            // Uses the same two-register layout as SetFloat, so the two methods can interpret the
            // same words differently.
            Int32 old = GetInt32(addr);
            if (old != value)
            {
                byte[] buff = BitConverter.GetBytes(value);
                D_regs[addr] = BitConverter.ToUInt16(buff, 0);
                D_regs[addr + 1] = BitConverter.ToUInt16(buff, 2);
                NotifyRegChanged(RegChangedEventArgs.REG_TYPE.REG, addr, 2);
            }
        }

        public void SetUInt16(int addr, ushort value)
        {
            if (GetUInt16(addr) != value)
            {
                D_regs[addr] = value;
                NotifyRegChanged(RegChangedEventArgs.REG_TYPE.REG, addr, 1);
            }
        }

        public ushort GetUInt16(int addr)
        {
            return D_regs[addr];
        }

        public void SetInt16(int addr, Int16 value)
        {
            if (GetInt16(addr) != value)
            {
                // The cast keeps the bit pattern, so -1 is stored as 0xFFFF, and GetInt16 casts it
                // back to -1.
                D_regs[addr] = (ushort)value;
                NotifyRegChanged(RegChangedEventArgs.REG_TYPE.REG, addr, 1);
            }
        }

        public Int16 GetInt16(int addr)
        {
            return (Int16)D_regs[addr];
        }

        public void SetBool(int addr, bool value)
        {
            if (GetBool(addr) != value)
            {
                M_coils[addr] = value;
                NotifyRegChanged(RegChangedEventArgs.REG_TYPE.COIL, addr, 1);
            }
        }

        public bool GetBool(int addr)
        {
            return M_coils[addr];
        }

        public void GetValue(int addr, bool[] value)
        {
            for (int i = 0; i < value.Length; i++)
            {
                int Indexs = i + addr;

                // Out-of-range positions leave the caller's element untouched, which for the
                // arrays created in GetModbusData means false or 0.
                if (Indexs >= 0 && Indexs < M_coils.Length)
                    value[i] = M_coils[i + addr];
            }
        }

        public void GetValue(int addr, ushort[] value)
        {
            for (int i = 0; i < value.Length; i++)
            {
                int Indexs = i + addr;

                if (Indexs >= 0 && Indexs < D_regs.Length)
                    value[i] = D_regs[i + addr];
            }
        }

        public void SetValue(int addr, bool[] value)
        {
            for (int i = 0; i < value.Length; i++)
            {
                int Indexs = i + addr;
                if (Indexs >= 0 && Indexs < M_coils.Length)
                    M_coils[i + addr] = value[i];
            }

            // Fires even when nothing changed or part of the range lay outside the array, and it
            // reports the requested range rather than the range written.
            NotifyRegChanged(RegChangedEventArgs.REG_TYPE.COIL, addr, value.Length);
        }

        public void SetValue(int addr, ushort[] value)
        {
            for (int i = 0; i < value.Length; i++)
            {
                int Indexs = i + addr;
                if (Indexs >= 0 && Indexs < D_regs.Length)
                    D_regs[i + addr] = value[i];
            }

            NotifyRegChanged(RegChangedEventArgs.REG_TYPE.REG, addr, value.Length);
        }


        /// <summary>
        /// IModbusRegister, as ServerTCP calls it: the coil areas as bool[], the registers as ushort[].
        /// </summary>
        public object GetModbusData(Modbus_DataArea dataarea, int addr, int num)
        {
            // Only the two coil areas read coils; any other area value reads registers.
            if (dataarea == Modbus_DataArea.Out_Coils || dataarea == Modbus_DataArea.Input_Coils)
            {
                bool[] coils = new bool[num];
                GetValue(addr, coils);
                return coils;
            }
            ushort[] regs = new ushort[num];
            GetValue(addr, regs);
            return regs;
        }

        public bool SetModbusData(Modbus_DataArea dataarea, int addr, object val)
        {
            // The target array is chosen by the runtime type of val, not by dataarea. Any other
            // non-null type fails the cast, and null reaches SetValue and fails on value.Length.
            if (val is bool[])
                SetValue(addr, (bool[])val);
            else
                SetValue(addr, (ushort[])val);
            // Returns true even when some positions were skipped as out of range.
            return true;
        }

        public int RegsCount
        {
            get { return D_regs.Length; }
        }

        public int CoilsCount
        {
            get { return M_coils.Length; }
        }

        public class RegChangedEventArgs : EventArgs
        {
            public enum REG_TYPE
            {
                REG = 0,
                COIL = 1,
                /// <summary>
                /// The aliases share their values, so HoldRegister equals REG and Coil equals COIL.
                /// </summary>
                HoldRegister = REG, Coil = COIL
            };

            public RegChangedEventArgs(REG_TYPE type, int addr, int len)
            {
                RegType = type;
                Addr = addr;
                Len = len;
            }

            public REG_TYPE RegType { get; set; }
            public int Addr { get; set; }
            public int Len { get; set; }

            public bool IsCover(int addr)
            {
                // Covers the half-open range from Addr up to Addr+Len; with Addr=10 and Len=2,
                // addresses 10 and 11 are covered and 12 is not.
                if (addr >= Addr && addr < Addr + Len)
                    return true;
                return false;
            }

            public bool IsCover(int addr, int len)
            {
                // Overlap test of two half-open ranges. With the event at 10..11, a query at addr
                // 11 with len 5 overlaps, while one at addr 12 does not.
                if (addr >= Addr + Len)
                    return false;

                if (Addr >= addr + len)
                    return false;

                return true;
            }
        }
    }
}
