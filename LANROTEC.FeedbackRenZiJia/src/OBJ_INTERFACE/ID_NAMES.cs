namespace LANROTEC.FeedbackRenZiJia.OBJ_INTERFACE
{
    /// <summary>
    /// The names FeedbackHeatServiceClient uses (its alias FEEDBACK_OBJ_INTERFACE): the packs of
    /// FEEDBACK_OBJ_INTERFACE and, as FEEDBACK_OBJ_INTERFACE.ID_*, its member and function ids.
    /// </summary>
    public class FEEDBACK_ID_NAMES : FEEDBACK_OBJ_INTERFACE
    {
        public class FEEDBACK_OBJ_INTERFACE
        {
            public const ushort ID_Params = GET_PARAMS, ID_SetParams = SET_PARAMS, ID_PLCSTATUS = GET_STATE, ID_ERROR = GET_ERROR,
                ID_CheckEnable = GET_CHECKENABLE, ID_SetCheckEnable = SET_CHECKENABLE, ID_IsAuto = GET_ENABLE, ID_SetEnable = SET_ENABLE,
                ID_HeatsProductName = GET_PRODUCTNAME, ID_UndoIdx = GET_UNDOIDX, ID_SaveHeats = CALL_SAVEHEATS, ID_LoadHeatsFile = CALL_LOADHEATS,
                ID_GetHeatsFileList = CALL_GETLIST, ID_DelHeatsFile = CALL_DEL, ID_Undo = CALL_UNDO;
        }
    }

    /// <summary>
    /// The names HeatBufServiceClient uses (its alias HEATBUF_OBJ_INTERFACE), as above.
    /// </summary>
    public class HEATBUF_ID_NAMES : HEATBUF_OBJ_INTERFACE
    {
        public class HEATBUF_OBJ_INTERFACE
        {
            public const ushort ID_Params = GET_PARAMS, ID_Status = GET_STATE, ID_BM = GET_BM, ID_IsStables = GET_ISSTABLES,
                ID_GetHeatsData = CALL_GETHEATDATA, ID_ClearBoltHeat = CALL_CLEARBOLTHEAT, ID_GetBoltHeatRecord = CALL_GETBOLTHEATRECORD;
        }
    }
}
