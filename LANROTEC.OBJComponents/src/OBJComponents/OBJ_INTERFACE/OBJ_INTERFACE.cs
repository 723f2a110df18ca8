/*
 * Numeric codes for get, set, push and call operations on four remote object interfaces, with
 * enums that name those codes and plain request classes that carry call arguments. Codes are
 * unique only within one operation kind: 0 is at once the get, set and push code for parameters,
 * and 1 is both a push code and a call code in the buffer interface.
 */
using System.Collections.Generic;
using FObjBase;
using System.Xml.Serialization;
using LANROTEC.OBJComponents.IService;

namespace LANROTEC.OBJComponents.OBJ_INTERFACE
{
    public class BUFFER_OBJ_INTERFACE
    {
        public const ushort SET_PARAMS = 0;
        public const ushort GET_PARAMS = 0;
        public const ushort PUSH_PARAMS = 0;
        public const ushort PUSH_BUFFERCHANGED = 1;
        public const ushort CALL_GETRECORD = 1;
        public const ushort CALL_GETRECORD_NEWEST = 2;
        public const ushort CALL_RESET = 3;

        /// <summary>
        /// The enum values reuse the constants, so (ushort)MEMBER_ID.Property equals GET_PARAMS,
        /// and changing a constant moves the enum value with it.
        /// </summary>
        public enum MEMBER_ID { Property = GET_PARAMS }
        public enum PUSH_INFOID { Property = PUSH_PARAMS, Changed = PUSH_BUFFERCHANGED }
        public enum FUNC_ID { GetRecord = CALL_GETRECORD, GetRecordNewest = CALL_GETRECORD_NEWEST, Reset = CALL_RESET }

        public class Pack_GetRecordRequest
        {
            ///<summary>最近的一条记录号
            ///</summary>
            public int last_id;
            public int count;
        }

        public class Pack_GetRecordNewestRequest
        {
            public int count;
        }
    }

    public class WARNING_OBJ_INTERFACE
    {
        public const ushort GET_PARAMS = 0;
        public const ushort SET_PARAMS = 0;
        public const ushort PUSH_PARAMS = 0;
        /// <summary>
        /// Reset is call 1 here but call 3 in the buffer interface, so a call code only has meaning
        /// together with its interface.
        /// </summary>
        public const ushort CALL_RESET = 1;

        public enum MEMBER_ID { Properties = GET_PARAMS }
        public enum PUSH_INFOID { Properties = PUSH_PARAMS }
        public enum FUNC_ID { Reset = CALL_RESET }
    }

    public class PLCOS_OBJ_INTERFACE
    {
        public const ushort CALL_SET_PLAN = 3;
        public const ushort CALL_FEED_PLAN = 4;

        public enum FUNC_ID { SetPlan = CALL_SET_PLAN, FeedPlan = CALL_FEED_PLAN }

        public class Pack_SetPlanRequest
        {
            public string objname;
            public IEnumerable<string> propertyNames;
            public long planid;
        }

        public class Pack_FeedPlanRequest
        {
            public long planid; 
        }
    }

    public class SYNCPROP_OBJ_INTERFACE
    {
        public const ushort PUSH_DATA = 5;
        public const ushort CALL_GET_ALL_DATA = 1;
        public const ushort CALL_GET_DATA = 2;
        public const ushort CALL_SET_DATA = 3;
    }
}
