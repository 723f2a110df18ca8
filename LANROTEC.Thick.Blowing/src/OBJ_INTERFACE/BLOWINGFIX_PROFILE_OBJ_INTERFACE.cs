using FObjBase;

namespace LANROTEC.Thick.Blowing.OBJ_INTERFACE
{
    /// <summary>
    /// GET, SET and PUSH params share id 0; the operation kind, not the id, tells them apart. Call
    /// ids are a separate space.
    /// </summary>
    public class BLOWINGFIX_PROFILE_OBJ_INTERFACE
    {
        // the names the client uses for the ids below
        public enum OBJ_ID { PARAM = GET_PARAMS }
        public enum FUNC_LIST { GETLIST = CALL_GETLIST, DEL = CALL_DEL, READ = CALL_READ }
        /// <summary>
        /// 获取参数。获取参数包(Pack_Params)[out]
        /// </summary>
        public const ushort GET_PARAMS = 0;
        /// <summary>
        /// 设置参数。设置参数包(Pack_Params)[in]
        /// </summary>
        public const ushort SET_PARAMS = 0;
        /// <summary>
        /// 推送主要设置参数(Pack_Params)
        /// </summary>
        public const ushort PUSH_PARAMS = 0;

        /// <summary>
        /// 获取配置项列表。获取与传入对象关联的字符串列表。原型：CallGetList(Pack_Get, out Pack_List) 
        /// </summary>
        public const ushort CALL_GETLIST = 0;
        /// <summary>
        /// 将传入对象从样本列表中删除[in] (Pack_Del) 
        /// </summary>
        public const ushort CALL_DEL = 1;
        /// <summary>
        /// 读取监视对象的数值[in] (Pack_Read) 
        /// </summary>
        public const ushort CALL_READ = 2;
    }
}
