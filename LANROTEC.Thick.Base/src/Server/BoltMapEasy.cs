/*
 * Describes a uniform bolt layout: BoltCnt equal bolts, each BoltWidth positions wide, numbered
 * from 0. It implements the bolt-map interfaces by rebuilding the Range array from those two
 * values. It passes per-scan averaging to a DynBoltAD and bolt-to-position mapping to a
 * BoltMapHelper, and both call back into this object for bolts, widths and Smooth. Settings
 * persist through SaveToXmlHepler under the names listed in GetSavePropertyNames. After BoltWidth
 * or BoltCnt changes, Apply must be called, because the bolts array only changes in create_bolts.
 */
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.IService;
using Misc;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LANROTEC.Thick.Base.Server
{
    public class BoltMapEasy : IBoltMapEasy, INotifyPropertyChanged, ISaveToXml,IBoltMapBase
    {
        #region "Properties"


        /// <summary>
        /// Positions per bolt. GetBoltIndex_fromPos divides by it, so it must stay nonzero.
        /// </summary>
        private int boltwidth = 100;
        public int BoltWidth
        {
            get { return boltwidth; }
            set
            {
                if (boltwidth != value)
                {
                    boltwidth = value;
                    NotifyPropertyChanged("BoltWidth");
                }
            }
        }

        private int boltcnt = 90;
        public int BoltCnt
        {
            get { return boltcnt; }
            set
            {
                if (boltcnt != value)
                {
                    boltcnt = value;
                    NotifyPropertyChanged("BoltCnt");
                }
            }
        }

        private int smooth = 0;
        public int Smooth
        {
            get { return smooth; }
            set
            {
                if (smooth != value)
                {
                    smooth = value;
                    NotifyPropertyChanged("Smooth");
                }
            }
        }

        private int borderboltno_b = 0;
        public int BorderBoltNo_B
        {
            get { return borderboltno_b; }
            set
            {
                if (borderboltno_b != value)
                {
                    borderboltno_b = value;
                    NotifyPropertyChanged("BorderBoltNo_B");
                }
            }
        }

        private BORDER_TYPE bordertype;
        public BORDER_TYPE BorderType
        {
            get { return bordertype; }
            set
            {
                if (bordertype != value)
                {
                    bordertype = value;
                    NotifyPropertyChanged("BorderType");
                }
            }
        }

        #endregion

        #region "bolts"
        /// <summary>
        /// Bolt numbers start at 0, so a bolt number equals its index in the bolts array, and
        /// GetScanRange and CalExChange use it directly as an index.
        /// </summary>
        public int FirstBoltNo
        {
            get { return 0; }
        }

        #endregion

        /// <summary>
        /// Filled only by create_bolts, so it goes stale if BoltWidth or BoltCnt is set without
        /// calling Apply.
        /// </summary>
        Range[] bolts;
        DynBoltAD dyn;
        BoltMapHelper helper;
        public BoltMapEasy()
        {
            dyn = new DynBoltAD(this);
            helper = new BoltMapHelper(this);
            create_bolts();
        }
        /// <summary>
        /// Load runs before create_bolts, so the bolts are built from the saved BoltWidth and
        /// BoltCnt rather than the field defaults. A null or empty path keeps the default file
        /// name.
        /// </summary>
        public BoltMapEasy(string param_path)
        {
            if (!String.IsNullOrEmpty(param_path))
                this.param_path = param_path;
            dyn = new DynBoltAD(this);
            helper = new BoltMapHelper(this);
            Load();
            create_bolts();
        }



        /// <summary>
        /// Bolt b spans b*BoltWidth to (b+1)*BoltWidth, so one bolt's End equals the next bolt's
        /// Begin. With width 100, bolt 0 is 0..100 and bolt 1 is 100..200.
        /// </summary>
        void create_bolts()
        {
            bolts = new Range[BoltCnt];
            for (int b = 0; b < BoltCnt; b++)
            {
                bolts[b] = new Range { Begin = b * BoltWidth, End = ((b + 1) * BoltWidth) };
            }
        }

        /// <summary>
        /// Rebuilds the bolts before saving and raising ActiveEvent, so listeners that call
        /// GetBolts see the new layout.
        /// </summary>
        public void Apply()
        {
            create_bolts();
            Save();
            if (ActiveEvent != null)
                ActiveEvent(this);
        }

        #region "IBoltMapService implements"

        public int NBolts
        {
            get { return BoltCnt; }
        }


        public void GetBolts(out int boltno1st, out IEnumerable<Range> bolts)
        {
            boltno1st = FirstBoltNo;
            bolts = this.bolts;
        }

        /// <summary>
        /// Clamps both bolt numbers into 0..BoltCnt-1 and converts them to positions, with the end
        /// taken as the far edge of the last bolt. With width 100, the range 2..4 gives 200..500,
        /// and 2..95 with 90 bolts gives 200..9000.
        /// </summary>
        public void GetScanRange(Range boltno, out int posBegin, out int posEnd)
        {
            int b = boltno.Begin;
            if (b < 0) b = 0;
            else if (b >= BoltCnt) b = BoltCnt - 1;
            posBegin = b * BoltWidth;

            b = boltno.End;
            if (b < 0) b = 0;
            else if (b >= BoltCnt) b = BoltCnt - 1;
            posEnd = b * BoltWidth + BoltWidth;
        }

        /// <summary>
        /// Integer division, so with width 100, position 250 falls in bolt 2. Positions are not
        /// clamped, and a negative position yields 0 or a negative index.
        /// </summary>
        public int GetBoltIndex_fromPos(int pos)
        {
            return pos / BoltWidth;
        }

        public void InitBoltAD()
        {
            dyn.Init();
        }
        public bool UpdateBoltAD(int[] data, int start_pos, int posOfGrid, DIRECTION direction, out int start_boltIndex, out int[] boltAD)
        {
            return dyn.UpdateBoltAD(data, start_pos, posOfGrid, direction, out start_boltIndex, out boltAD);
        }

        public void InitExChange()
        {
            helper.InitExChange();
        }

        /// <summary>
        /// Only the Begin border type is handled. The slot is reset to identity first, so any other
        /// type leaves positions unshifted.
        /// </summary>
        public void CalExChange(DIRECTION direction, Range bolt_r)
        {
            int border_posb = bolt_r.Begin;
            int k = 0;
            if (direction == DIRECTION.RIGHT)
                k = 1;
            BoltMapHelper.ExChange ex = helper.mExChange[k];
            ex.Init();

            int eb;

            // An out-of-range border bolt number falls back to bolt 0, not to the nearest valid
            // bolt.
            int n = BorderBoltNo_B;
            if (n < 0) n = 0;
            else if (n >= BoltCnt) n = 0;
            switch (BorderType)
            {
                default: return;
                case BORDER_TYPE.Begin:
                    // Shifts the map so the border bolt's start lands on the measured border. With
                    // border bolt 3, width 100 and a measured begin of 350, Offset becomes 50.
                    eb = n * BoltWidth;
                    ex.Offset = border_posb - eb;
                    break;
            }
        }

        public int PositionExchange(DIRECTION direction, int position)
        {
            return helper.PositionExchange(direction, position);
        }

        public int BoltExchange(DIRECTION direction, int bolt_pos)
        {
            return helper.BoltExchange(direction, bolt_pos);
        }

        public int[] Map(DIRECTION direction, int posBegin, int posOfGrid, int[] dat)
        {
            return helper.Map(direction, posBegin, posOfGrid, dat);
        }


        #endregion


        #region "INotifyPropertyChanged Members"

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }


        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region "IActiveable Members"

        public event ActiveEventHandler ActiveEvent;

        #endregion
        #region "ISerToXml Members"
        /// <summary>
        /// The default file name is relative, so it resolves against the process working directory.
        /// </summary>
        string param_path = "boltmap_easy.xml";
        public bool Load()
        {
            return SaveToXmlHepler.Load(param_path, this);
        }
        public bool Save()
        {
            return SaveToXmlHepler.Save(param_path, this);
        }

        /// <summary>
        /// These property names are the ones SaveToXmlHepler reads and writes. The bolts array is
        /// not among them because it is rebuilt.
        /// </summary>
        public string[] GetSavePropertyNames()
        {
            return new string[] { "BoltWidth", "BoltCnt",  "BorderType", "BorderBoltNo_B", "Smooth" };
        }
        #endregion
    }

}
