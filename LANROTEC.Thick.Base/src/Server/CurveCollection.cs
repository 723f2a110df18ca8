/*
 * Holds a calibration curve of (AD, Value) points and turns a raw AD reading into a value, by log
 * interpolation (CurveType.E) or by straight-line interpolation (CurveType.Line). Revising points
 * pair an original AD with a current AD. From them, ReviseCurve computes a RevisedAD for every
 * point, either by offset or by scale. AD2Value then searches either the AD column or the
 * RevisedAD column, depending on its flag argument. The constructors end with ReviseCurve, so
 * RevisedAD is filled before first use. Apply clears the revising points, recomputes, raises
 * ActiveEvent and saves.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.IService;
using Misc;

namespace LANROTEC.Thick.Base.Server
{
    public class CurveCollection : ICurveService, INotifyPropertyChanged, ISaveToXml
    {
        CurveType flag;

        public CurveCollection()
        {
            // With no revising points, ReviseCurve just copies each AD into RevisedAD.
            SetDefault();
            ReviseCurve();
        }
        public CurveCollection(string param_path)
        {
            if (!String.IsNullOrEmpty(param_path))
                this.param_path = param_path;
            SetDefault();
            // Load clears the revising points, so the ReviseCurve that follows copies AD into
            // RevisedAD for the loaded points.
            Load();
            ReviseCurve();
        }

        CurveCorrectWay correctWay = CurveCorrectWay.OnePointIsScale;

        public CurveCorrectWay CorrectWay
        {
            get { return correctWay; }
            set
            {
                if (value != correctWay)
                {
                    correctWay = value;
                    NotifyPropertyChanged("CorrectWay");
                }
            }
        }
        public CurveType Flag
        {
            get{ return flag;}
            set
            {
                if (value != flag)
                {
                    flag = value;
                    NotifyPropertyChanged("Flag");
                }
            }
        }

        /// <summary>
        /// Both AD2Value methods pair each point with the one before it in list order, so
        /// reordering the list changes which segment a reading falls in.
        /// </summary>
        ObservableCollection<CurveCell> mCurves = new ObservableCollection<CurveCell>();
        public ObservableCollection<CurveCell> Curves
        {
            get{ return mCurves;}
        }

        /// <summary>
        /// Raised only by Apply, after ReviseCurve and before Save.
        /// </summary>
        public event ActiveEventHandler ActiveEvent;

        /// <summary>
        /// Called only from the constructors, and it appends without clearing. The nine points rise
        /// in Value in steps of 88 while AD falls, which is the order the AD2Value_E search
        /// expects.
        /// </summary>
        void SetDefault()
        {
            CorrectWay = CurveCorrectWay.OnePointIsScale;
            Flag = CurveType.E;
            Curves.Add(new CurveCell() { AD = 57564, Value = 0 });
            Curves.Add(new CurveCell(){AD = 30850, Value = 88});
            Curves.Add(new CurveCell(){AD = 19000, Value =176});
            Curves.Add(new CurveCell(){AD = 12528, Value =264});
            Curves.Add(new CurveCell(){AD = 8409, Value =352});
            Curves.Add(new CurveCell(){AD = 5650, Value =440});
            Curves.Add(new CurveCell(){AD = 3779, Value =528});
            Curves.Add(new CurveCell(){AD = 2513, Value =616});
            Curves.Add(new CurveCell(){AD = 1660, Value =704});
        }

        public void Apply()
        {
            // Clearing first sends ReviseCurve into its no-revision branch, so every RevisedAD
            // equals AD before the listeners and Save see the curve.
            ClearExChange();
            ReviseCurve();
            if (ActiveEvent != null)
                ActiveEvent(this);
            Save();
        }
        public void Clear()
        {
            Curves.Clear();
            ClearExChange();
        }

        /// <summary>
        /// One revising point: the AD a reference gave originally (OrgAD) and the AD it gives now
        /// (CurrAD).
        /// </summary>
        public class ExChange : ISaveToXml
        {
            static ExChange()
            {
                SaveToXmlHepler.Regist(typeof(ExChange));
            }
            public int OrgAD { get; set; }
            public int CurrAD { get; set; }

            public string[] GetSavePropertyNames()
            {
                return new string[]{"OrgAD", "CurrAD"};
            }
        }
        /// <summary>
        /// ReviseCurve reads only the first two entries. The collection is not among the saved
        /// properties, and Load clears it.
        /// </summary>
        ObservableCollection<ExChange> mRevisingCurves = new ObservableCollection<ExChange>();

        public ObservableCollection<ExChange> RevisingCurves { get { return mRevisingCurves; } }
        /// <summary>
        /// Replaces the revising points with the entries of list, in list order. It skips any entry
        /// whose OrgAD or CurrAD is 10 or less, and any entry whose OrgAD is already present (the
        /// first one wins). As a result, two points taken from here never share an OrgAD, and the
        /// two-point formula in ReviseCurve never divides by zero.
        /// </summary>
        public void ModifyExChange(List<ExChange> list)
        {
            mRevisingCurves.Clear();
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].OrgAD <= 10 || list[i].CurrAD <= 10) continue;
                var t = from rc in RevisingCurves
                        where rc.OrgAD == list[i].OrgAD
                        select rc;
                if(t.Count() > 0)
                    continue;
                mRevisingCurves.Add(list[i]);
            }
            var ob = from c in RevisingCurves
                     orderby c.OrgAD descending
                     select c;
        }
        public void ClearExChange()
        {
            mRevisingCurves.Clear();
        }

        public static bool CheckRevisingPointValid(int ad)
        {
            if (ad < 3)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Fills RevisedAD for every point and returns whether a revision was applied. With no
        /// point it copies AD; with one point it shifts or scales; with two or more it uses a scale
        /// that varies linearly with AD.
        /// </summary>
        public bool ReviseCurve()
        {
            if (RevisingCurves.Count < 1)
            {
                foreach (var i in Curves)
                {
                    i.RevisedAD = i.AD;
                }
                return false;
            }
            else if (RevisingCurves.Count == 1)
            {
                // A CorrectWay matching neither case leaves RevisedAD as it was, yet still returns
                // true.
                switch (CorrectWay)
                {
                    case CurveCorrectWay.OnePointIsOffset:
                        // Example: OrgAD 30000 and CurrAD 30500 give os 500, so AD 19000 becomes
                        // 19500.
                        int os = RevisingCurves[0].CurrAD - RevisingCurves[0].OrgAD;
                        foreach (var i in Curves)
                        {
                            i.RevisedAD = i.AD + os;
                        }
                        break;
                    case CurveCorrectWay.OnePointIsScale:
                        // Example: OrgAD 30000 and CurrAD 33000 give s 1.1, so AD 19000 becomes
                        // 20900, truncated to int.
                        double s = (double)RevisingCurves[0].CurrAD / (double)RevisingCurves[0].OrgAD;
                        foreach (var i in Curves)
                        {
                            i.RevisedAD = (int)(i.AD * s);
                        }
                        break;
                }
                return true;
            }
            else
            {
                // Only the first two revising points count, taken in collection order.
                int org1 = RevisingCurves[0].OrgAD;
                int org2 = RevisingCurves[1].OrgAD;

                double os1 = (double)RevisingCurves[0].CurrAD / (double)org1;
                double os2 = (double)RevisingCurves[1].CurrAD / (double)org2;

                for (int i = 0; i < Curves.Count; i++)
                {
                    // s equals os1 at AD = org1 and os2 at AD = org2; it is linear in between and
                    // extrapolated outside. Example: org1 30000→33000 (os1 1.1) and org2
                    // 10000→10500 (os2 1.05). For AD 20000, s = 1.1 − 10000×0.05/20000 = 1.075, so
                    // RevisedAD is 21500.
                    double s = os1 - (org1 - Curves[i].AD) * (os1 - os2) / (org1 - org2);
                    Curves[i].RevisedAD = (int)(Curves[i].AD * s);
                }
                return true;
            }
        }
        /// <summary>
        /// Within a segment, thickness is linear in ln(AD). Returns -1 for fewer than two points or a
        /// negative ad. An ad of 0 is raised to 1 so the log stays finite.
        /// </summary>
        private int AD2Value_E(int ad, AD2ValueFlag flag)
        {
            if (Curves.Count < 2) return -1;
            if (ad < 0) return -1;
            if (ad == 0) ad = 1;

            // idx is the first point whose AD is at or below ad (AD falls as Value rises), clamped
            // to 1..Count-1. Outside the curve, the end segment is extrapolated.
            int idx;
            if (flag == AD2ValueFlag.NoRevised)
            {
                for (idx = 0; idx < Curves.Count; idx++)
                {
                    if (ad >= Curves[idx].AD)
                        break;
                }
            }
            else
            {
                for (idx = 0; idx < Curves.Count; idx++)
                {
                    if (ad >= Curves[idx].RevisedAD)
                        break;
                }
            }

            if (idx >= Curves.Count) idx = Curves.Count - 1;
            if (idx == 0) idx = 1;

            int value;
            if (flag == AD2ValueFlag.NoRevised)
            {
                // The factors of 100 cancel, leaving value = V[idx-1] + (V[idx] − V[idx-1]) ×
                // ln(AD[idx-1]/ad) / ln(AD[idx-1]/AD[idx]). Example with the default points and ad
                // 25000: idx is 2 and the segment is (30850, 88)–(19000, 176).
                // ln(1.234)/ln(1.6237) ≈ 0.434, so the value is 88 + 88×0.434 ≈ 126.2, truncated
                // to 126.
                double fs = Math.Log((double)Curves[idx - 1].AD / (double)Curves[idx].AD, Math.E) 
                    * 100f / (Curves[idx].Value - Curves[idx - 1].Value);
                value = (int)(Math.Log((double)Curves[idx - 1].AD / (double)ad, Math.E) 
                    * 100f / fs + Curves[idx - 1].Value);
            }
            else
            {
                // Same formula, with RevisedAD in place of AD at both segment ends.
                double fs = Math.Log((double)Curves[idx - 1].RevisedAD / (double)Curves[idx].RevisedAD, Math.E) 
                    * 100f / (Curves[idx].Value - Curves[idx - 1].Value);
                value = (int)(Math.Log((double)Curves[idx - 1].RevisedAD / (double)ad, Math.E) 
                    * 100f / fs + Curves[idx - 1].Value);
            }
            return value;
        }
        /// <summary>
        /// Straight-line interpolation between the two points around ad, with the end segments
        /// extrapolated. It gives the same -1 results and the same 0-to-1 adjustment as AD2Value_E.
        /// </summary>
        private int AD2Value_Line(int ad, AD2ValueFlag flag)
        {
            if (Curves.Count < 2) return -1;
            if (ad < 0) return -1;
            if (ad == 0) ad = 1;

            int idx;
            // isIncress stays true when the first AD is not below the second. In that case the
            // search stops at the first AD at or below ad; otherwise it stops at the first AD at
            // or above ad. Only the unrevised first two points decide this, in both branches.
            bool isIncress = true;
            if (Curves[0].AD < Curves[1].AD)
                isIncress = false;
            if (flag == AD2ValueFlag.NoRevised)
            {
                if (isIncress)
                {
                    for (idx = 0; idx < Curves.Count; idx++)
                    {
                        if (ad >= Curves[idx].AD)
                            break;
                    }
                }
                else
                {
                    for (idx = 0; idx < Curves.Count; idx++)
                    {
                        if (ad <= Curves[idx].AD)
                            break;
                    }
                }
                if (idx >= Curves.Count) idx = Curves.Count - 1;
                if (idx == 0) idx = 1;

                double offset = (double)Curves[idx].AD - (double)Curves[idx - 1].AD;
                double value = Curves[idx].Value - Curves[idx - 1].Value;
                // K is the Value change per AD unit and b is the line's Value at AD 0. Example
                // with the default points and ad 25000: idx is 2, K = 88/−11850 ≈ −0.00743 and b ≈
                // 317.1. That gives 131.4, truncated to 131.
                double K = value / offset;

                double b = Curves[idx - 1].Value - Curves[idx - 1].AD * K;

                int v = (int)(ad * K + b);

                return v;
            }
            else
            {
                if (isIncress)
                {
                    for (idx = 0; idx < Curves.Count; idx++)
                    {
                        if (ad >= Curves[idx].RevisedAD)
                            break;
                    }
                }
                else
                {
                    for (idx = 0; idx < Curves.Count; idx++)
                    {
                        if (ad <= Curves[idx].RevisedAD)
                            break;
                    }
                }
                if (idx >= Curves.Count) idx = Curves.Count - 1;
                if (idx == 0) idx = 1;

                double offset = (double)Curves[idx].RevisedAD - (double)Curves[idx - 1].RevisedAD;
                double value = Curves[idx].Value - Curves[idx - 1].Value;
                double K = value / offset;

                double b = Curves[idx - 1].Value - Curves[idx - 1].RevisedAD * K;

                int v = (int)(ad * K + b);

                return v;
            }
        }

        /// <summary>
        /// Any Flag other than E or Line falls back to the log form.
        /// </summary>
        public int AD2Value(int ad, AD2ValueFlag flag)
        {
            switch (Flag)
            {
                case CurveType.E:
                    return AD2Value_E(ad, flag);
                case CurveType.Line:
                    return AD2Value_Line(ad, flag);
            }
            return AD2Value_E(ad, flag);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private string param_path = "curve.xml";
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
        /// <summary>
        /// Returns the helper's result. RevisedAD is not recomputed here, so ReviseCurve has to
        /// follow, as it does in the constructor.
        /// </summary>
        public bool Load()
        {
            bool re = SaveToXmlHepler.Load(param_path, this);
            RevisingCurves.Clear();
            // The AD searches rely on the points sorted by Value.
            var sorted = Curves.OrderBy(c => c.Value).ToList();
            Curves.Clear();
            sorted.ForEach(Curves.Add);
            return re;
        }
        public void Save()
        {
            SaveToXmlHepler.Save(param_path, this);
        }
        /// <summary>
        /// RevisingCurves is not listed, so revisions do not survive a save.
        /// </summary>
        public string[] GetSavePropertyNames()
        {
            return new string[] { "CorrectWay", "Flag", "Curves" };
        }
    }
}
