/*
 * Defines the request and reply objects exchanged for file operations: a Message pairs an order
 * string with a MessageArgs subclass that carries the path and the fields of one operation.
 * ToBytes serializes a Message with BinaryFormatter, and Bytes2Message restores it through a
 * binder that accepts only a fixed set of types. The Read and Write argument classes carry the
 * GUID, package number, package size and total size that FileSystemInfoRW uses to split content
 * into packages.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace OBJ_FileBus {
    [Serializable]
    public class Message {

        public string order;
        public MessageArgs args;


        /// <summary>
        /// Each type named in the stream is resolved by its name and assembly. It is accepted only
        /// if it is Message, any MessageArgs subclass, an enum, a primitive, string, DateTime or
        /// byte[]. Anything else, including a name that cannot be resolved, throws
        /// SerializationException and stops deserialization.
        /// </summary>
        private sealed class MessageBinder : SerializationBinder {
            public override Type BindToType(string assemblyName, string typeName) {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type != null && (type == typeof(Message) || typeof(MessageArgs).IsAssignableFrom(type)
                    || type.IsEnum || type.IsPrimitive || type == typeof(string)
                    || type == typeof(DateTime) || type == typeof(byte[])))
                    return type;
                throw new SerializationException("Unexpected type in message: " + typeName);
            }
        }

        public static Message Bytes2Message(byte[] order_bytes) {
            Stream stream = new MemoryStream(order_bytes);
            IFormatter deForm = new BinaryFormatter();
            deForm.Binder = new MessageBinder();
            Message msg = ((Message)deForm.Deserialize(stream));
            stream.Close();
            return msg;
        }

        /// <summary>
        /// Serializes without the binder, then rewinds the stream and copies its whole length into
        /// a new array.
        /// </summary>
        public Byte[] ToBytes() {
            Stream ms = new MemoryStream();
            IFormatter serform = new BinaryFormatter();

            serform.Serialize(ms, this);
            byte[] bufstream = new byte[ms.Length];

            ms.Seek(0, SeekOrigin.Begin);
            ms.Read(bufstream, 0, (int)ms.Length);
            ms.Close();
            return bufstream;
        }

    }

    [Serializable]
    public class MessageArgs {
    }


    [Serializable]
    public class FileOptMessageArgs : MessageArgs {
        public string path;
    }


    [Serializable]
    public class RetMessageArgs : FileOptMessageArgs {
        public ERRNO errno = ERRNO.OK;
    }





    //读文件信息
    [Serializable]
    public class ReadInfoRetMessageArgs : RetMessageArgs {
        public FileAttributes fileattr;
        public DateTime lastwritetime;
        public DateTime createtime;
        public int size;
    }





    //读文件原始数据
    [Serializable]
    public class ReadParamMessageArgs : FileOptMessageArgs {
        /// <summary>
        /// package_no 0 starts a read and needs path. Later numbers need the guid returned for
        /// package 0 and the same package_size.
        /// </summary>
        public UInt16 package_size;
        public UInt16 package_no;
        public string guid;
    }

    [Serializable]
    public class ReadRetMessageArgs : RetMessageArgs {
        public FileAttributes fileattr;
        public DateTime lastwritetime;
        public DateTime createtime;
        public string guid;
        public UInt32 filesize;
        public UInt16 package_size;
        public UInt16 package_no;
        public byte[] filecontent;
    }





    [Serializable]
    public class WriteParamMessageArgs : FileOptMessageArgs {
        /// <summary>
        /// filesize is the total length, and the file is moved into place once a package reaches
        /// it.
        /// </summary>
        public FileAttributes fileattr;
        public string guid;
        public UInt32 filesize;
        public UInt16 package_size;
        public UInt16 package_no;
        public byte[] filecontent;
    }


    //写文件数据返回
    [Serializable]
    public class WriteRetMessageArgs : RetMessageArgs {
        public FileAttributes fileattr;
        public string guid;
        public DateTime lastwritetime = DateTime.MinValue;
        public DateTime createtime = DateTime.MinValue;
    }






    //推送
    [Serializable]
    public class PushParamMessageArgs : FileOptMessageArgs {
    }

    [Serializable]
    public class PushRetMessageArgs : RetMessageArgs {
    }


    [Serializable]
    public class PushMessageArgs : FileOptMessageArgs {
        public FileAttributes fileattr;
        public DateTime lastwritetime;
        public DateTime createtime;
        public int size;
    }
}
