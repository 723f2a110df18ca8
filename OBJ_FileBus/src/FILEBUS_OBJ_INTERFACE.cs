using System;
using FObjBase;
using System.Net.Sockets;

namespace OBJ_FileBus {
    /// <summary>
    /// Identifies the file bus object and its call and push message kinds; both values travel in
    /// messages, so every party must use the same ones.
    /// </summary>
    public class FILEBUS_OBJ_INTERFACE {
        /// <summary>
        /// 对象ID
        /// </summary>
        public const UInt32 ID = 270008321;

        /// <summary>
        /// 调用消息
        /// </summary>
        public const ushort CALL_MSG = 32;
        /// <summary>
        /// 推送消息
        /// </summary>
        public const ushort PUSH_MSG = 2;
    }
}
