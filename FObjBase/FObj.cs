namespace FObjBase
{
    using System;
    using System.Linq.Expressions;

    public delegate void AsyncCBHandler(object AsyncState, object retdata);

    /// <summary>
    /// A payload that (de)serialises itself; FObjSys only carries the bytes.
    /// </summary>
    public interface IPack
    {
        byte[] ToBytes();
        bool TryParse(byte[] value);
    }

    public interface IPack2 : IPack
    {
        bool TryParse(byte[] value, int index, out int cnt);
    }

    /// <summary>
    /// One link between two object systems, the same instance for its whole life.
    /// </summary>
    public interface IFConn
    {
        bool IsConnected { get; }
    }

    /// <summary>
    /// Where a call came from, kept by a server to answer it later with PushCallFunctionEx.
    /// </summary>
    public class ConnContext
    {
        public IFConn from;
        public uint srcid;
        public uint magic;

        public ConnContext(IFConn from, uint srcid, uint magic)
        {
            this.from = from;
            this.srcid = srcid;
            this.magic = magic;
        }

        /// <summary>
        /// The same caller: one connection and object, whatever call (magic) it came with. The
        /// services find a caller's subscriptions so when it cancels them.
        /// </summary>
        public override bool Equals(object obj)
        {
            ConnContext c = obj as ConnContext;
            return c != null && c.from == from && c.srcid == srcid;
        }

        public override int GetHashCode()
        {
            return (int)srcid;
        }
    }

    /// <summary>
    /// Subscribe (0) or cancel (1) the pushes of the bits in the mask; the other names are the
    /// spellings the parts use.
    /// </summary>
    public enum SENSE_CONFIG
    {
        None = 0, DEFAULT = 0, OnChange = 0, SENSE_CONFIG_NONE = 0, SENSE = 0, EMIT = 0, ALLWAYS = 0,
        AUTOMATIC_SENSING = 0, SC_AUTO = 0, SC_SENSE_MODE = 0, SC_SET_GETSET_INFO = 0, SEND_TO_ROOM = 0, NOT_NOTIFY_THAN_SECOND = 0,
        DEL = 1, SENSE_CONFIG_CLOSE = 1, SC_CANCEL_MODE = 1, SC_DELETE_GETSET_INFO = 1
    }

    public class FObjPropertyAttribute : Attribute
    {
        /// <summary>
        /// The name of the property in x => x.Prop; a value-type property comes wrapped in Convert.
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T, object>> expr)
        {
            Expression body = expr.Body;
            if (body is UnaryExpression)
                body = ((UnaryExpression)body).Operand;
            return ((MemberExpression)body).Member.Name;
        }
    }

    /// <summary>
    /// An object of an object system. A server object sets its well-known ID; a client object
    /// keeps the unique ID it is given here. Requests and replies arrive through the virtuals.
    /// </summary>
    public class FObj : IDisposable
    {
        public uint ID { get; set; }
        public FObjSys CurrObjSys { get; private set; }

        public FObj() : this(0)
        {
        }

        public FObj(int objsys_idx)
        {
            CurrObjSys = FObjSys.Current;
            ID = CurrObjSys.NewID();
            CurrObjSys.ObjAdd(this);
        }

        public virtual void Dispose()
        {
            CurrObjSys.ObjRemove(this, null);
        }

        /// <summary>
        /// Called when a link of this object goes up or down (from.IsConnected tells which).
        /// </summary>
        public virtual void ConnectNotify(IFConn from)
        {
        }

        public virtual void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            infodata = null;
        }

        public virtual void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
        }

        public virtual void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
        }

        public virtual void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
        }

        public virtual void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
        }

        public virtual void PushCallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] retdata, object AsyncDelegate, object AsyncState)
        {
        }
    }
}
