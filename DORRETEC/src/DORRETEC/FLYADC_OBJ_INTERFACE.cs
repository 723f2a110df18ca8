/*
 * Defines the message codes and packs for the FLYAD controller object: a 12-byte pack of position,
 * AD value and speed, plus two packs that reuse the position and AD push types from
 * PUSH_DATA_INTERFACE unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FObjBase;

namespace DORRETEC
{
    /// <summary>
    /// FLYAD控制器相关
    /// </summary>
    public class FLYADC_OBJ_INTERFACE
    {
        /// <summary>
        /// ID
        /// </summary>
        public const uint ID = (1 << 28) + (2 << 16) + 1;
  
        /// <summary>
        /// POS1AD1数据推送
        /// <para><typeparamref name="Pack_GetPos1AD1"/></para>
        /// </summary>
        public const ushort GET_POS1AD1 = (1 << 8) + 1;
        /// <summary>
        /// POS2数据推送
        /// <para><typeparamref name="Pack_GetPos2"/></para>
        /// </summary>
        public const ushort GET_POS2 = (1 << 8) + 2;
        /// <summary>
        /// AD2数据推送
        /// <para><typeparamref name="Pack_GetAD2"/></para>
        /// </summary>
        public const ushort GET_AD2 = (1 << 8) + 3;
        /// <summary>
        /// Groups the push codes GET_POS1AD1 and GET_POS2. GET_AD2 is not listed here, and
        /// CALL_RESETPOS has the same value 257 as GET_POS1AD1.
        /// </summary>
        public static class PUSH_DATA { public const ushort GETING_POS1_AD1 = GET_POS1AD1, GETING_POS2 = GET_POS2; }

        /// <summary>
        /// 重置编码器位置为0
        /// </summary>
        public const ushort CALL_RESETPOS = (1 << 8) + 1;

        /// <summary>
        /// GET_POS1AD1
        /// </summary>
        public class Pack_GetPos1AD1 : IPack
        {
            /// <summary>
            /// 位置
            /// </summary>
            public int pos;
            /// <summary>
            /// ad
            /// </summary>
            public int ad;
            /// <summary>
            /// 速度等级
            /// </summary>
            public int speed;

            /// <summary>
            /// Writes pos, ad and speed as 4-byte ints in platform byte order at offsets 0, 4 and
            /// 8, 12 bytes in all.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> li = new List<byte>();
                li.AddRange(BitConverter.GetBytes(pos));
                li.AddRange(BitConverter.GetBytes(ad));
                li.AddRange(BitConverter.GetBytes(speed));
                return li.ToArray();
            }

            /// <summary>
            /// A buffer shorter than 12 bytes returns false without touching the fields; bytes
            /// after offset 11 are ignored.
            /// </summary>
            public bool TryParse(byte[] value)
            {
                if (value.Length < 12)
                {
                    return false;
                }
                this.pos = BitConverter.ToInt32(value,0);
                this.ad = BitConverter.ToInt32(value,4);
                this.speed = BitConverter.ToInt32(value,8);
                return true;
            }
        }
        /// <summary>
        /// GET_POS2
        /// </summary>
        public class Pack_GetPos2 : PUSH_DATA_INTERFACE.Pack_PushPos2
        {
        }
        /// <summary>
        /// GET_AD2
        /// </summary>
        public class Pack_GetAD2 : PUSH_DATA_INTERFACE.Pack_PushAD1
        {

        }
    }
}
