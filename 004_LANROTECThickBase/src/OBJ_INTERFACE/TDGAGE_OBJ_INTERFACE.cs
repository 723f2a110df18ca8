using FObjBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LANROTEC.Thick.Base.OBJ_INTERFACE
{
    public class TDGAGE_OBJ_INTERFACE
    {
        public const uint ID = 1310721;

        public const ushort GET_CURR = 1;
        public const ushort P1_START = 2;
        public const ushort P2_START = 3;

        public const ushort PUSH_CURR = 1;

        public class Pack_CallStart2 : IPack
        {
            public char order;
            public int targetpos;
            public byte[] ToBytes()
            {
                List<byte> buff = new List<byte>();

                buff.AddRange(BitConverter.GetBytes(order));
                buff.AddRange(BitConverter.GetBytes(targetpos));

                return buff.ToArray();
            }

            public bool TryParse(byte[] value)
            {
                return this.TryParse(value, 0);
            }

            public bool TryParse(byte[] value, int index)
            {
                if (value.Length - index < 6)
                    return false;

                int idx = index;

                order = BitConverter.ToChar(value, idx);
                idx += 2;

                targetpos = BitConverter.ToInt32(value, idx);
                idx += 4;

                return true;
            }
        }
    }
}
