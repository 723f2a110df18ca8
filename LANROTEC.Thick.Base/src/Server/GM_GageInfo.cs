/*
 * Records a reference profile across the full span: one forward and one backward pass, each stored
 * grid by grid in ForwData and BackwData with PosLen / PosOfGrid slots. Start resets both lists to
 * NULL_VALUE and starts the motion through the base class. DataPosEvent updates Progress during a
 * pass, and EndEvent copies each finished pass into its list. Stop keeps the data only if DataOK
 * is set, otherwise blanks it, and always saves to the XML file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BriveNia;
using LANROTEC.Thick.Base.Common;
using Misc;

namespace LANROTEC.Thick.Base.Server
{
    public class GM_GageInfo : GM_ScanMotion2, IService.IGageInfoService, System.ComponentModel.INotifyPropertyChanged, ISaveToXml
    {
        private string param_path;
        /// <summary>
        /// Set true when a backward pass is stored. It is also recomputed at construction and on
        /// device changes from whether the stored PosLen and PosOfGrid match the device's.
        /// </summary>
        public bool DataOK
        {
            get { return dataok; }
            set
            {
                if (dataok != value)
                {
                    dataok = value;
                    NotifyPropertyChanged("DataOK");
                }
            }
        }
        private bool dataok = false;
        public int PosLen//测量跨度
        {
            get { return poslen; }//测量跨度为9000
            set
            {
                if (poslen != value)
                {
                    poslen = value;
                }
            }
        }
        private int poslen = 9000;
        public int PosOfGrid//每格脉冲数
        {
            get { return posofgrid; }//每格脉冲数10
            set
            {
                if (posofgrid != value)
                {
                    posofgrid = value;
                    NotifyPropertyChanged("PosOfGrid");
                }
            }
        }
        private int posofgrid = 10;
        public List<int> ForwData
        {
            get { return forwdata; }
            set
            {
                if (forwdata != value)
                {                                           
                    forwdata = value;
                    NotifyPropertyChanged("ForwData");
                }
            }
        }
        private List<int> forwdata = new List<int>();
        public List<int> BackwData
        {
            get { return backdata; }
        }
        private List<int> backdata = new List<int>();

        protected int progress;
        public int Progress
        {
            get { return progress; }
            set
            {
                if (progress != value)
                {
                    progress = value;
                    NotifyPropertyChanged("Progress");
                }
            }
        }

        /// <summary>
        /// Number of passes finished since Start; each pass counts for half of Progress, so 0, 1
        /// and 2 map to 0, 50 and 100.
        /// </summary>
        private int tempDataCnt = 0;
        public override bool Start()
        {
            bool rtn = base.Start();
            if (!rtn)
                return false;
            
            Progress = 0;
            tempDataCnt = 0;
            ScanCnt = 1;
            DataOK = false;
            PosOfGrid = mQuaviVo.PosOfGrid;
            PosLen = mQuaviVo.PosLen;
            // With the default 9000 and 10 this gives 900 slots per direction.
            int gridcnt = PosLen / PosOfGrid;                        
            ForwData.Clear();
            BackwData.Clear();            
            for (int i = 0; i < gridcnt; i++)
            {
                ForwData.Add(MyBase.NULL_VALUE);
                BackwData.Add(MyBase.NULL_VALUE);
            }
            // "Data" is raised once for both lists, because they are filled in place and their own
            // setters do not fire.
            NotifyPropertyChanged("Data");
            // Motion starts only after the lists are sized, so the first pass has slots to land
            // in.
            return base.Start2();
        }


        public override void Stop()
        {
            base.Stop();

            if (DataOK)
            {
                Progress = 100;

            }
            else                                                     //dataOk 为false时
            {
                // The scan stopped before a backward pass was stored, or the device's span or grid
                // size changed. The partial or stale profile is replaced by blanks sized to the
                // device's current values.
                PosOfGrid = mQuaviVo.PosOfGrid;
                PosLen = mQuaviVo.PosLen;
                int gridcnt = PosLen / PosOfGrid;
                ForwData.Clear();
                BackwData.Clear();
                for (int i = 0; i < gridcnt; i++)            
                {
                    ForwData.Add(MyBase.NULL_VALUE);
                    BackwData.Add(MyBase.NULL_VALUE);
                }
                NotifyPropertyChanged("Data");
            }
            // Saved in both cases, so a blanked profile also overwrites the file.
            Save();
        }

        public GM_GageInfo(QuaviVo7 quavivo)
            : this(quavivo, "gageinfo.xml")
        {

        }
        public GM_GageInfo(QuaviVo7 quavivo, string param_path)
            : base(quavivo)
        {
            GMState = Common.CTRL_STATE.GAGEINFO;
            this.param_path = param_path;
            Load();
            // The profile loaded from the file is only treated as valid if it was recorded with
            // the device's current grid size and span.
            if (this.PosOfGrid != mQuaviVo.PosOfGrid || this.PosLen != mQuaviVo.PosLen)
                DataOK = false;
            else
                DataOK = true;
            quavivo.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(quavivo_PropertyChanged);
            DataPosEvent += new EndEventHandler(pollCorrect_DataPosEvent);
            EndEvent += new EndEventHandler(pollCorrect_EndEvent);
        }

        void quavivo_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PosOfGrid" || e.PropertyName == "PosLen")
            {
                if (this.PosOfGrid != mQuaviVo.PosOfGrid || this.PosLen != mQuaviVo.PosLen)
                    DataOK = false;
                else
                    DataOK = true;
            }
        }

        #region 测量跨度等数据类变量
        void pollCorrect_EndEvent(object obj, MiniGridEventArgs e)
        {
            DataEnd(e.direction, e.posOfGrid, e.grid_start, e.buf);
        }

        void pollCorrect_DataPosEvent(object obj, MiniGridEventArgs e)
        {
            int gridcnt = PosLen / PosOfGrid;
            if (e.direction == Misc.DIRECTION.FORW)
            {
                // Forward progress grows with grid_start. With 900 grids, grid_start 450 gives 50,
                // and with no finished pass Progress = (0 + 50) / 2 = 25.
                int tmp = e.grid_start * 100 / gridcnt;
                Progress = (100 * tempDataCnt + tmp) / 2;
            }
            else
            {
                // Backward progress counts down from gridcnt. grid_start 225 of 900 gives 75, and
                // after one finished pass Progress = (100 + 75) / 2 = 87.
                int tmp = (gridcnt - e.grid_start) * 100 / gridcnt;
                Progress = (100 * tempDataCnt + tmp) / 2;
            }
        }

        private void DataEnd(Misc.DIRECTION direction, int posOfGrid, int start_grid, int[] dat)
        {
            if (direction == Misc.DIRECTION.FORW)
            {
                for (int i = 0; i < dat.Length; i++)
                {
                    int tmpi = i + start_grid;
                    // Grids past the list end are dropped, so a buffer reaching beyond PosLen /
                    // PosOfGrid does not throw.
                    if (tmpi >= ForwData.Count())
                        break;
                    ForwData[tmpi] = dat[i];
                }
            }
            else
            {
                for (int i = 0; i < dat.Length; i++)
                {
                    int tmpi = i + start_grid;
                    if (tmpi >= BackwData.Count())
                        break;
                    BackwData[tmpi] = dat[i];
                }
                // Only finishing a backward pass sets DataOK; a forward pass alone leaves it
                // unchanged.
                this.DataOK = true;
            }
            NotifyPropertyChanged("Data");
            tempDataCnt++;
            Progress = 100 * tempDataCnt / 2;
        }
        #endregion

        private void Save()
        {
            SaveToXmlHepler.Save(param_path, this);
        }
        private void Load()
        {
            SaveToXmlHepler.Load(param_path, this);
        }
        public virtual string[] GetSavePropertyNames()
        {
            // These four properties are what Load reads from param_path and Save writes back to
            // it.
            return new string[] { "PosLen", "PosOfGrid", "ForwData", "BackwData" };
        }
    }
}
