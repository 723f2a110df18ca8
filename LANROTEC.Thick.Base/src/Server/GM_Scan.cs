/*
 * Runs measuring scans between a start and end position and turns each pass into a bolt-by-bolt
 * thickness frame. During a pass, DataPosEvent converts each incoming chunk to thickness and
 * writes the bolts it completes into the current frame of the bulk-data store. When the pass ends,
 * EndEvent checks the sample, updates film borders and the next scan range, filters and maps the
 * whole pass to bolts, and saves the frame. Start picks the range from border search or the scan
 * bolt range and prepares the frame. Init must supply every collaborator before Start.
 */
using System;
using BriveNia;
using System.Linq;
using LANROTEC.Thick.Base.Common;
using Misc;
using LANROTEC.Thick.BulkDataModule;
namespace LANROTEC.Thick.Base.Server
{
    public class GM_Scan : GM_ScanMotion
    {
        protected LANROTEC.Thick.Base.IService.IBoltMapBase mBoltmap;
        protected BorderSearch mBorderSearch;
        protected LANROTEC.Thick.BulkDataModule.IBulkDataServiceAdd mBulkData;
        protected Common.DynArea mDynArea;
        protected AD2ThickHandler AD2Thick;
        protected Reject mReject;
        public int m_scanCnt;
        public DIRECTION m_scanDir;
        public int[] m_boltmap_thick;

        /// <summary>
        /// Set when DataPosEvent has written bolt data into a frame; Start uses it to choose
        /// between ChangeEmply and AddEmply.
        /// </summary>
        private bool bTemp = false;

        public GM_Scan(QuaviVo7 quavivo, GSample gsample)
            : base(quavivo, gsample)
        {
            ScanCnt = -1;
            DataPosEvent += new EndEventHandler(pollScan_DataPosEvent);
            EndEvent += new EndEventHandler(pollScan_EndEvent);
        }

        public void Init(Reject reject, LANROTEC.Thick.Base.IService.IBoltMapBase boltmap, BorderSearch bordersearch, LANROTEC.Thick.BulkDataModule.IBulkDataServiceAdd bulkdata, Common.DynArea dynarea, AD2ThickHandler func_ad2thick)
        {
            mReject = reject;
            mBoltmap = boltmap;
            mBorderSearch = bordersearch;
            mBulkData = bulkdata;
            mDynArea = dynarea;
            AD2Thick = func_ad2thick;

            BindingOperations.SetBinding(mQuaviVo, "PosLen", mReject, "PosLen");
            BindingOperations.SetBinding(mQuaviVo, "PosOfGrid", mReject, "PosOfGrid");
        }

        /// <summary>
        /// polldata结束后 保存数据及剔除坏值
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        protected virtual void pollScan_EndEvent(object obj, MiniGridEventArgs e)//这个找到扫描边缘
        {
            DIRECTION direction = e.direction;
            int posOfGrid = e.posOfGrid;
            int start_grid = e.grid_start;
            int start_pos = e.grid_start * e.posOfGrid;
            int[] buf = e.buf;            
            mBoltmap.InitBoltAD();
            // A failing sample check discards the pass: ChangeEmply is called and nothing is
            // mapped or saved.
            if (gsample.Enable)
            {
                if (!gsample.OK())
                {
                    mBulkData.ChangeEmply();
                    return;
                }
            }
            if (mBorderSearch.Enable)
            {
                bool rtn = mBorderSearch.FindFilm(direction, posOfGrid, start_grid, buf);
                // Film not found: border search and the bolt exchange are reset before the range
                // is read back.
                if (!rtn)
                {
                    mBorderSearch.Init();
                    mBoltmap.InitExChange();
                }
                int scanStart, scanEnd;
                // The range read here becomes ScanStart and ScanEnd for the following passes.
                mBorderSearch.GetScanRange(out scanStart, out scanEnd);
                ScanStart = scanStart;
                ScanEnd = scanEnd;
                Range rb = mBorderSearch.GetBorder(direction);
                mBoltmap.CalExChange(direction, rb);
            }
            int cnt3 = buf.Length;
            int[] buf3 = new int[cnt3];
            for (int i = 0; i < cnt3; i++)
            {
                buf3[i] = AD2Thick(buf[i]);
            }
            // The reject filter works on thickness values against the target from DynArea,
            // starting at this pass's first grid.
            mReject.DoFrameFilter(mDynArea.Target, start_grid, buf3);
            m_boltmap_thick = mBoltmap.Map(direction, start_pos, posOfGrid, buf3);

            for (int i = 0; i < m_boltmap_thick.Count(); i++)
            {
                // Bolts outside the data bolt range are blanked, with indices counted from
                // FirstBoltNo. With FirstBoltNo 1, DataBoltNoBegin 3 and DataBoltNoEnd 10, indices
                // 0, 1 and 10 upward become NULL_VALUE while 2 to 9 are kept.
                if (i < (mDynArea.DataBoltNoBegin - mDynArea.FirstBoltNo) || i > (mDynArea.DataBoltNoEnd - mDynArea.FirstBoltNo))
                {
                    m_boltmap_thick[i] = MyBase.NULL_VALUE;
                }
            }
            m_scanCnt++;
            m_scanDir = direction;
            FR_DATA_TYPE datatype = FR_DATA_TYPE.INVALID;
            if (mDynArea.DataValid)
                datatype = FR_DATA_TYPE.VALID;
            // The finished frame is written and saved, then a new empty frame is added for the
            // next pass's incremental updates.
            mBulkData.Change(0, 0, m_boltmap_thick, datatype);
            mBulkData.Save();
            mBulkData.AddEmply();

        }
        private void pollScan_DataPosEvent(object obj, MiniGridEventArgs e)
        {
            DIRECTION direction = e.direction;
            int posOfGrid = e.posOfGrid;
            int start_grid = e.grid_start;
            int start_pos = e.grid_start * e.posOfGrid;
            // Copied so the conversion below leaves e.buf raw for other handlers of the event.
            int[] buf = e.buf.Clone() as int[];
            mDynArea.Direction = direction;
            // The display gets the raw AD of the chunk's first grid here, and below the thickness
            // of the first completed bolt.
            mDynArea.AD = buf[0];
            int bolt_pos;
            int[] thicks;

            for (int i = 0; i < buf.Length; i++)
            {
                buf[i] = AD2Thick(buf[i]);
            }
            if (mBoltmap.UpdateBoltAD(buf, start_pos, posOfGrid, direction, out bolt_pos, out thicks))//螺栓数据计算
            {
                mDynArea.Thick = thicks[0];

                FR_DATA_TYPE datatype = FR_DATA_TYPE.INVALID;
                if (mDynArea.DataValid) datatype = FR_DATA_TYPE.VALID;
                // If the current frame refuses the change, an empty frame is added and the same
                // bolts are written into it.
                if (!mBulkData.Change(0, bolt_pos, thicks, datatype))
                {
                    mBulkData.AddEmply();
                    mBulkData.Change(0, bolt_pos, thicks, datatype);
                }
                bTemp = true;
            }
        }

        public override bool Start()
        {
            bool rtn = base.Start();
            if (!rtn)
                return false;

            int begin = 0;
            int end = mQuaviVo.PosLen - 1;

            if (mBorderSearch.Enable)
            {
                mBorderSearch.Init();
                mBorderSearch.GetScanRange(out begin, out end);
            }
            else
            {
                mBoltmap.GetScanRange(new Range()
                {
                    Begin = mDynArea.ScanBoltNoBegin,
                    End = mDynArea.ScanBoltNoEnd,
                }, out begin, out end);
            }

            // Begin is raised to 0 and end lowered to PosLen if the chosen range runs outside the
            // span.
            if (begin < 0)
                begin = 0;
            if (end > mQuaviVo.PosLen)
                end = mQuaviVo.PosLen;

            mBoltmap.InitBoltAD();
            mBulkData.InitPush();
            // After a run that wrote partial bolt data, ChangeEmply is tried first and a frame is
            // added only if it returns false. Otherwise a new empty frame is always added.
            if (bTemp)
            {
                if (!mBulkData.ChangeEmply())
                    mBulkData.AddEmply();
            }
            else
            {
                mBulkData.AddEmply();
            }
            bTemp = false;
            return base.Start2(begin, end);
        }

        public override void Stop()
        {
            base.Stop();
        }
    }
}
