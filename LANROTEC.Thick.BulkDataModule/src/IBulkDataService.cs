/*
 * Declares two interfaces: a read side that raises property-change and DatasChanged notices, and a
 * write side that fills and edits frames. On the read side, most Get or Push requests have a
 * ClosePush counterpart that takes its own close pack. Replies reach the caller through
 * AsyncDelegate, with AsyncState passed alongside. Datas, Count, NBolts, BoltNo1st and
 * CurrentBookmark are exposed read-only here, while IBulkDataServiceAdd makes NBolts and BoltNo1st
 * settable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using FObjBase;

namespace LANROTEC.Thick.BulkDataModule
{
    public interface IBulkDataService : INotifyPropertyChanged
    {
        /// <summary>
        /// Only the Get and Push calls take an AsyncCBHandler, because they produce replies; the
        /// close calls take only the state object.
        /// </summary>
        void GetFrameData(BULKDATA_OBJ_INTERFACE.Pack_CallGetFrameDataParam param, AsyncCBHandler AsyncDelegate, Object AsyncState);

        void ClosePushFrameData(BULKDATA_OBJ_INTERFACE.Pack_CallClosePushFrameData param, Object AsyncState);

        void GetTrendData(BULKDATA_OBJ_INTERFACE.Pack_CallGetTrendDataParam param, AsyncCBHandler AsyncDelegate, Object AsyncState);

        void ClosePushTrendData(BULKDATA_OBJ_INTERFACE.Pack_CallClosePushTrendData param, Object AsyncState);

        void PushNewFrameData(BULKDATA_OBJ_INTERFACE.Pack_CallPushNewFrameDataParam param, AsyncCBHandler AsyncDelegate, Object AsyncState);

        void ClosePushNewFrameData(BULKDATA_OBJ_INTERFACE.Pack_CallClosePushNewFrameData param, Object AsyncState);


        /// <summary>
        /// Unlike the calls above, the mix pair uses the pack classes defined in
        /// Pack_CallGetFrameDataMix.cs rather than nested BULKDATA_OBJ_INTERFACE types.
        /// </summary>
        void GetFrameDataMix(Pack_CallGetFrameDataMixRequest param, AsyncCBHandler AsyncDelegate, Object AsyncState);

        void ClosePushFrameDataMix(Pack_CallClosePushFrameDataMixRequest param, Object AsyncState);
        
        void Clear();

        void ClosePush(Predicate<Object> match);

        bool IsReady { get; }

        List<FR_DATA> Datas { get; }

        int Count { get; }
            
        int NBolts { get; }

        int BoltNo1st { get; }
        /// <summary>
        /// 当前书签
        /// </summary>
        int CurrentBookmark { get; }
        /// <summary>
        /// 数据集变更通知
        /// </summary>
        event NotifyDatasChangedEventHandler DatasChanged;
    }

    public interface IBulkDataServiceAdd 
    {
        /// <summary>
        /// 釜数
        /// </summary>
        int NBolts { get; set; }

        int BoltNo1st { get; set; }

        /// <summary>
        /// 初始化Push
        /// </summary>
        void InitPush();

        int AddEmply();

        int Add(Int32[] buf, FR_DATA_TYPE type, DateTime dt);

        int Add(Int32[] buf, FR_DATA_TYPE type);
        
        /// <summary>
        /// The overload pairs differ only in whether a DateTime is supplied. The bm argument picks
        /// the entry to change, and start_boltIndex positions buf within it.
        /// </summary>
        bool Change(Int32 bm, Int32 start_boltIndex, Int32[] buf, FR_DATA_TYPE type, DateTime time);
        bool Change(Int32 bm, Int32 start_boltIndex, Int32[] buf, FR_DATA_TYPE type);

        bool ChangeEmply(Int32 bm);
        bool ChangeEmply();

        void Save();
    }
}
