/*
 * Defines the message codes and packs for the controller IO object: the IO push reuses
 * PUSH_DATA_INTERFACE.Pack_PushIO, and output ports are set with a 4-byte pack of a mask and port
 * bits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FObjBase;

namespace DORRETEC
{
    /// <summary>
    /// 控制器IO管理
    /// </summary>
    public class FLYIO_OBJ_INTERFACE
    {
        /// <summary>
        /// ID
        /// </summary>
        public const uint   ID = (1 << 28) + (3 << 16) + 2;

        /// <summary>
        /// DIIO数据推送
        /// <para><typeparamref name="Pack_GetIO"/></para>
        /// </summary>
        public const ushort GET_IO = (1 << 8) + 1;
        /// <summary>
        /// Lists GET_IO as the only push code. CALL_OUTPORT has the same value 257, so the code
        /// alone does not say whether a message is a push or a call.
        /// </summary>
        public static class PUSH_DATA { public const ushort GETING_IO = GET_IO; }

        /// <summary>
        /// 配置输出端口输出状态。受ds_port权限管理。
        /// <para><typeparamref name="Pack_CallOutPort"/></para>
        /// </summary>
        public const ushort CALL_OUTPORT = (1 << 8) + 1;
 
        /// <summary>
        /// GET_IO数据包
        /// </summary>
        public class Pack_GetIO : PUSH_DATA_INTERFACE.Pack_PushIO
        {
        }
        /// <summary>
        /// CALL_OUTPORT 数据包
        /// </summary>
        public class Pack_CallOutPort : IPack
        {
            /// <summary>
            /// 掩码如7 即111表示低3个有效
            /// </summary>
            public UInt16 mask;
            /// <summary>
            /// 端口状态，按位对应掩码，如3 011
            /// </summary>
            public UInt16 port;

            /// <summary>
            /// Writes mask, then port, as 2-byte values. For mask 7 and port 3 on a little-endian
            /// platform this gives 07 00 03 00.
            /// </summary>
            public byte[] ToBytes()
            {
                List<byte> li = new List<byte>();
                li.AddRange(BitConverter.GetBytes(this.mask));
                li.AddRange(BitConverter.GetBytes(this.port));
                return li.ToArray();
            }

            /// <summary>
            /// Needs 4 bytes: the mask is read from offset 0 and the port bits from offset 2. A
            /// shorter buffer returns false with both fields unchanged.
            /// </summary>
            public bool TryParse(byte[] value)
            {
                if (value.Length < 4)
                {
                    return false;
                }
                this.mask = BitConverter.ToUInt16(value, 0);
                this.port = BitConverter.ToUInt16(value, 2);
                return true;
            }
        }


    }
}
