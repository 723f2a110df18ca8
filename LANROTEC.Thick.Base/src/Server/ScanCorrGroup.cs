/*
 * Holds one calibration curve pair, with forward and backward AD values per grid point and their
 * combined average over a chosen span. Make replaces both curves with scan results, Smooth applies
 * a moving average that skips NULL_VALUE entries, and CalAvg recomputes AvgAD. Both lists are
 * exposed directly, so the owner can load, trim and pad them in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using LANROTEC.Thick.Base.IService;
using Misc;
using System.ComponentModel;

namespace LANROTEC.Thick.Base.Server
{
    public class ScanCorrGroup : IScanCorrGroup , INotifyPropertyChanged , ISaveToXml
    {

        /// <summary>
        /// Stays NULL_VALUE until CalAvg finds at least one valid sample.
        /// </summary>
        int _avgad = MyBase.NULL_VALUE;

        /// <summary>
        /// 平均值
        /// </summary>
        public int AvgAD
        {
            set
            {
                _avgad = value;
                NotifyPropertyChanged("AvgAD");
            }
            get
            {
                return _avgad;
            }
        }

      

        List<int> forwdatas = new List<int>();

        /// <summary>
        /// 前向值
        /// </summary>
        public List<int> ForwDatas
        {
            get { return forwdatas; }
        }

        List<int> backwdatas = new List<int>();

        /// <summary>
        /// 后向值
        /// </summary>
        public List<int> BackwDatas
        {
            get { return backwdatas; }
        }

       

        public ScanCorrGroup()
        {
            Clear();
        }

        public void Clear()
        {
            AvgAD = MyBase.NULL_VALUE;
            ForwDatas.Clear();
            BackwDatas.Clear();          
            NotifyPropertyChanged("ForwDatas");
            NotifyPropertyChanged("BackwDatas");
        }


        /// <summary>
        /// Clear also resets AvgAD to NULL_VALUE, so the average stays invalid until CalAvg runs.
        /// </summary>
        public void Make(int[] f_ad, int[] b_ad)
        {
            Clear();          
            ForwDatas.AddRange(f_ad);
            BackwDatas.AddRange(b_ad);           
            NotifyPropertyChanged("ForwDatas");
            NotifyPropertyChanged("BackwDatas");
        }

        /// <summary>
        /// Averages both curves together over grids begin to end, inclusive, skipping NULL_VALUE
        /// entries. Only end is clamped to the forward length. Forward values 100 and NULL_VALUE
        /// with backward values 110 and 120 over grids 0 to 1 give (100 + 110 + 120) / 3 = 110.
        /// </summary>
        public void CalAvg(int begin, int end)
        {
            if (ForwDatas.Count() == 0 || BackwDatas.Count() == 0)
                return;
            if (begin < 0)
                begin = 0;
            if (end >= ForwDatas.Count())
                end = ForwDatas.Count() - 1;

            int sum = 0;
            int chargecount = 0;
            for (int i = begin; i <= end; i++)
            {
                if (MyBase.ISVALIDATA(ForwDatas[i]))
                {
                    sum += ForwDatas[i];
                    chargecount++;
                }
                if (MyBase.ISVALIDATA(BackwDatas[i]))
                {
                    sum += BackwDatas[i];
                    chargecount++;
                }
            }
            if (chargecount > 0)
                AvgAD = sum / chargecount;
            else
                AvgAD = MyBase.NULL_VALUE;
           
        }

        /// <summary>
        /// Each entry becomes the truncated mean of the valid values within ±smoothfactor, with the
        /// window clipped at both ends; a window with no valid value gives NULL_VALUE. Results go
        /// to temp first, so every window reads unsmoothed input. With factor 1 and values 10,
        /// NULL_VALUE, 30, the middle entry becomes 20 and the first stays 10.
        /// </summary>
        void Smooth(int smoothfactor, List<int> corr)
        {
            int[] temp = new int[corr.Count()];

            for (int i = 0; i < corr.Count(); i++)
            {
                int begin = i - smoothfactor;
                int end = i + smoothfactor;
                if (begin < 0)
                    begin = 0;
                if (end >= corr.Count())
                    end = corr.Count() - 1;
                double sum = 0;
                int cnt = 0;

                for (int j = begin; j <= end; j++)
                {
                    if (MyBase.ISVALIDATA(corr[j]))
                    {
                        sum += corr[j];
                        cnt++;
                    }
                }
                if (cnt > 0)
                    temp[i] = (int)(sum / cnt);
                else
                    temp[i] = MyBase.NULL_VALUE;
            }
            for (int i = 0; i < corr.Count(); i++)
            {
                corr[i] = temp[i];
            }
        }

        /// <summary>
        /// 平滑
        /// </summary>
        /// <param name="smoothfactor"></param>
        public void Smooth(int smoothfactor)
        {
            // A factor of zero or less leaves both curves and their notifications untouched.
            if (smoothfactor <= 0)
                return;
            Smooth(smoothfactor, ForwDatas);
            Smooth(smoothfactor, BackwDatas);

            NotifyPropertyChanged("ForwDatas");
            NotifyPropertyChanged("BackwDatas");

        }


        protected void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;


        public string[] GetSavePropertyNames()
        {
            return new string[] { "AvgAD", "ForwDatas", "BackwDatas" };
        }
    }
}
