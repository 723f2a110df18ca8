/*
 * Keeps a client copy of a calibration table made of points that hold AD, RevisedAD and Value,
 * together with the curve type and correction way. On connect it subscribes and requests the
 * curves member, and each reply or notice replaces the whole list and both settings. AD2Value
 * turns a reading into a value by interpolating between two adjacent table points. It uses a
 * straight line when Flag is Line and a logarithmic curve otherwise, reading either the AD or the
 * RevisedAD column as the caller's flag selects. SetRevised and edits to Curves stay local until
 * Apply sends the table, sorted by Value.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using FObjBase;
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using LANROTEC.Thick.Base.IService;
namespace LANROTEC.Thick.Base.Client
{
    public class CurveService : FObj, ICurveService, INotifyPropertyChanged
    {
        public CurveService()
        {
            mServerID = (uint)SERVICE_WELL_KNOWN_OBJECT_ID.CURVE_SERVICE_OBJECT_ID;
        }

        /// <summary>
        /// These setters only raise PropertyChanged; the server sees the new values only when Apply
        /// sends them.
        /// </summary>
        public CurveCorrectWay CorrectWay { get { return correctWay; } set { if (correctWay != value) { correctWay = value; NotifyPropertyChanged("CorrectWay"); } } }
        public CurveType Flag { get { return flag; } set { if (flag != value) { flag = value; NotifyPropertyChanged("Flag"); } } }

        /// <summary>
        /// This is the live table that pushes replace in place; AD2Value reads it in its current
        /// order, so adjacent entries form the interpolation segments.
        /// </summary>
        public ObservableCollection<CurveCell> Curves { get { return curves; } }

        /// <summary>
        /// Copies each point's RevisedAD into AD locally; the server receives it only on the next
        /// Apply.
        /// </summary>
        public void SetRevised()
        {
            for (int i = 0; i < Curves.Count(); ++i)
            {
                Curves[i].AD = Curves[i].RevisedAD;
            }
        }

        public void Apply()
        {
            // Sent sorted by Value; the server's push brings the sorted list back into Curves.
            var sorted = Curves.OrderBy(c => c.Value);

            CURVE_OBJ_INTERFACE.Pack_CurveList pcl = new CURVE_OBJ_INTERFACE.Pack_CurveList();

            // Only the sent array is sorted; the order of the local Curves is left as it is.
            pcl.list = sorted.ToArray();
            pcl.flag = Flag;
            pcl.correctway = CorrectWay;
            CurrObjSys.SetValueEx(mConn, mServerID, ID, (ushort)CURVE_OBJ_MEMBER.CURVE_OBJ_MEMBER_CURVES, pcl.ToBytes());
        }

        /// <summary>
        /// Log interpolation: value = slope*ln(ad) + intercept through the two chosen points. Returns -1 with
        /// fewer than two points or a negative ad; ad 0 is raised to 1 because ln(0) is undefined.
        /// </summary>
        private int AD2Value_E(int ad, AD2ValueFlag flag)
        {
            if (Curves.Count < 2)
            {
                return -1;
            }
            if (ad < 0)
                return -1;
            if (0 == ad)
                ad = 1;

            int idx;
            if (flag == AD2ValueFlag.NoRevised)
            {

                // Finds the first point whose AD is at or below the reading, which assumes AD
                // falls as the index rises. With ADs 1000, 800 and 500, a reading of 900 stops at
                // index 1, 1200 stops at 0 and 300 runs off the end to 3.
                idx = 0;
                while (idx < Curves.Count)
                {
                    if (ad >= Curves[idx].AD)
                        break;
                    idx++;
                }
            }
            else
            {

                idx = 0;
                while (idx < Curves.Count)
                {
                    if (ad >= Curves[idx].RevisedAD)
                        break;
                    idx++;
                }
            }
            // Clamps to the last segment past the end and to the first segment at index 0, so
            // readings outside the table are extrapolated from the end segment. At least two
            // points are present here, so idx - 1 and idx are both in range.
            if (idx >= Curves.Count)
                idx = Curves.Count - 1;
            if (0 == idx)
                idx = 1;

            int result;


            if (flag == AD2ValueFlag.NoRevised)
            {
                // Example: points (AD 1000, value 0) and (AD 500, value 100) give slope = 100/ln(0.5)
                // ≈ -144.3; ad 707 gives about 50.
                double span = Math.Log(Curves[idx].AD) - Math.Log(Curves[idx - 1].AD);
                // Table AD values must be positive, because Math.Log of 0 gives negative infinity
                // and of a negative number gives NaN.
                double rise = Curves[idx].Value - Curves[idx - 1].Value;
                double slope = rise / span;
                double intercept = Curves[idx - 1].Value - Math.Log(Curves[idx - 1].AD) * slope;
                // The int cast truncates toward zero, so 49.9 becomes 49.
                result = (int)(Math.Log(ad) * slope + intercept);
            }
            else
            {
                // Only the table column changes here; the reading ad is used as given.
                double span = Math.Log(Curves[idx].RevisedAD) - Math.Log(Curves[idx - 1].RevisedAD);
                double rise = Curves[idx].Value - Curves[idx - 1].Value;
                double slope = rise / span;
                double intercept = Curves[idx - 1].Value - Math.Log(Curves[idx - 1].RevisedAD) * slope;
                result = (int)(Math.Log(ad) * slope + intercept);
            }
            return result;
        }

        /// <summary>
        /// Straight-line interpolation between the two chosen points, with the same -1 results and
        /// the same raising of ad 0 to 1 as the log version.
        /// </summary>
        private int AD2Value_Line(int ad, AD2ValueFlag flag)
        {
            if (Curves.Count < 2)
            {
                return -1;
            }
            if (ad < 0)
                return -1;
            if (0 == ad)
                ad = 1;

            int idx, result;
            bool adFalls = true;

            // adFalls is true when AD falls with index; then the scan looks for ad >= AD, otherwise ad
            // <= AD.
            if (Curves[0].AD < Curves[1].AD)
                adFalls = false;
            else
                adFalls = true;

            if (flag == AD2ValueFlag.NoRevised)
            {
                if (adFalls)
                {
                    idx = 0;
                    while (idx < Curves.Count)
                    {
                        if (ad >= Curves[idx].AD)
                            break;
                        idx++;
                    }
                }
                else
                {
                    // Rising table: finds the first point whose AD is at or above the reading.
                    // With ADs 500, 800 and 1000, a reading of 900 stops at index 2 and uses the
                    // pair at 1 and 2.
                    idx = 0;
                    while (idx < Curves.Count)
                    {
                        if (ad <= Curves[idx].AD)
                            break;
                        idx++;
                    }
                }
                // Same clamping as the log version: past the end it uses the last segment, and at
                // index 0 it uses the first, so readings outside the table are extrapolated.
                if (idx >= Curves.Count)
                    idx = Curves.Count - 1;
                if (0 == idx)
                    idx = 1;


                // Equal ADs in the chosen pair make span zero and the division gives infinity or NaN
                // before the int cast.
                double span = Curves[idx].AD - Curves[idx - 1].AD;
                double rise = Curves[idx].Value - Curves[idx - 1].Value;
                double slope = rise / span;
                double intercept = Curves[idx - 1].Value - Curves[idx - 1].AD * slope;
                // Example: points (AD 1000, value 0) and (AD 500, value 100) give slope = -0.2 and intercept
                // = 200; ad 750 gives 50.
                result = (int)(ad * slope + intercept);

                return result;
            }
            else
            {
                // adFalls was taken from the AD column even on this RevisedAD branch, so the two
                // columns are assumed to run in the same direction.
                if (adFalls)
                {
                    idx = 0;
                    while (idx < Curves.Count)
                    {
                        if (ad >= Curves[idx].RevisedAD)
                            break;
                        idx++;
                    }
                }
                else
                {
                    idx = 0;
                    while (idx < Curves.Count)
                    {
                        if (ad <= Curves[idx].RevisedAD)
                            break;
                        idx++;
                    }
                }
                if (idx >= Curves.Count)
                    idx = Curves.Count - 1;
                if (0 == idx)
                    idx = 1;


                double span = Curves[idx].RevisedAD - Curves[idx - 1].RevisedAD;
                double rise = Curves[idx].Value - Curves[idx - 1].Value;
                double slope = rise / span;
                double intercept = Curves[idx - 1].Value - Curves[idx - 1].RevisedAD * slope;
                // The int cast truncates toward zero, the same as the non-revised branch.
                result = (int)(ad * slope + intercept);

                return result;
            }
        }

        /// <summary>
        /// The property Flag picks the curve shape, and the argument flag picks the AD or RevisedAD
        /// column. Any curve type other than Line falls through to the log form.
        /// </summary>
        public int AD2Value(int ad, AD2ValueFlag flag)
        {
            switch (Flag)
            {
                case CurveType.Line:
                    return AD2Value_Line(ad, flag);
                default:
                    return AD2Value_E(ad, flag);
            }
        }

        public override void Dispose()
        {
            CurrObjSys.ObjRemove(this, mConn);
        }
        /// <summary>
        /// Subscribes to every notice, then asks for the current table, whose reply arrives through
        /// PushGetValue.
        /// </summary>
        public override void ConnectNotify(IFConn from)
        {
            mConn = from;

            if (from.IsConnected)
            {
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, uint.MaxValue, SENSE_CONFIG.SENSE_CONFIG_NONE);
                CurrObjSys.GetValueEx(mConn, mServerID, ID, (ushort)CURVE_OBJ_MEMBER.CURVE_OBJ_MEMBER_CURVES);
            }
        }

        /// <summary>
        /// Replies and notices carry the same member ID, so both are decoded in PushInfo.
        /// </summary>
        public override void PushGetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            PushInfo(from, srcid, memid, infodata);
        }


        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            switch (infoid)
            {
                case (ushort)CURVE_OBJ_MEMBER.CURVE_OBJ_MEMBER_CURVES:
                    {
                        CURVE_OBJ_INTERFACE.Pack_CurveList pcl = new CURVE_OBJ_INTERFACE.Pack_CurveList();
                        // A packet that fails to parse leaves the settings and the table
                        // untouched.
                        if (!pcl.TryParse(infodata))
                            return;
                        CorrectWay = pcl.correctway;
                        Flag = pcl.flag;
                        // The table is cleared and refilled in the order received, so bound views
                        // see a reset followed by one add for each point.
                        Curves.Clear();
                        foreach (CurveCell item in pcl.list)
                        {
                            Curves.Add(item);
                        }
                        break;
                    }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }

        private uint mServerID;
        private IFConn mConn;
        private CurveType flag;
        /// <summary>
        /// This correction way holds until the first curves packet arrives.
        /// </summary>
        private CurveCorrectWay correctWay = CurveCorrectWay.OnePointIsScale;

        private ObservableCollection<CurveCell> curves = new ObservableCollection<CurveCell>();
    }
}
