/*
 * Fits the relation between a snapshot's thickness-difference profile and its heat-difference
 * profile, under an adjustable origin bolt and rotation angle. A new CurrData from SnapShotList is
 * stored with its own origin and angle in the Org_ fields. UpdateD stretches that profile by
 * RAngle/Org_RAngle about the origin bolt and shifts it to OrgBoltNo. It then reduces the profile
 * to channel resolution and computes the range, the correlation with the heat profile and a
 * linear-fit factor. Changing RAngle or OrgBoltNo queues a recomputation, Auto searches both for
 * the best correlation, and Factor is bound two-way to mHeatCell.Kp.
 */
using System;
using System.ComponentModel;
using Misc;
using FObjBase;
using LANROTEC.FeedbackRenZiJia.Client;
using LANROTEC.FeedbackRenZiJia.Common;
using LANROTEC.FeedbackRenZiJia.Server;
using LANROTEC.FeedbackRenZiJia.IService;

namespace LANROTEC.FeedbackRenZiJia.UI.Client
{
    public class HeatListHelper : INotifyPropertyChanged
    {
        #region Notify
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
        #endregion

        const int MARKNO_UPDATED = 1;
        const int MARKNO_SHOWD = 2;

        /// <summary>
        /// Starting values until the Kp binding and Auto replace them; the Curr values stay -1
        /// until UpdateD first runs on snapshot data.
        /// </summary>
        double factor = 3;
        public double Factor { get { return factor; } set { if (factor != value) { factor = value; NotifyPropertyChanged("Factor"); } } }

        int orgboltno = 1;
        public int OrgBoltNo { get { return orgboltno; } set { if (orgboltno != value)
            {
                orgboltno = value;
                NotifyPropertyChanged("OrgBoltNo");
            } } }

        double rangle = 350;
        public double RAngle { get { return rangle; } set { if (rangle != value) { rangle = value; NotifyPropertyChanged("RAngle"); } } }

        double currmaxmin = -1;
        public double CurrMaxMin { get { return currmaxmin; } set { if (currmaxmin != value) { currmaxmin = value; NotifyPropertyChanged("CurrMaxMin"); } } }

        double currHeatThickR = -1;
        public double CurrHeatThickR { get { return currHeatThickR; } set { if (currHeatThickR != value) { currHeatThickR = value; NotifyPropertyChanged("CurrHeatThickR"); } } }

        double currFactor = -1;
        public double CurrFactor { get { return currFactor; } set { if (currFactor != value) { currFactor = value; NotifyPropertyChanged("CurrFactor"); } } }


        /// <summary>
        /// Org_ fields hold the snapshot as received and UpdateD never alters them, so repeated
        /// angle or origin changes always start from the original profile instead of compounding.
        /// </summary>
        int NBolts;
        int ChannelCnt;
        int Org_OrgBoltNo;
        double Org_RAngle;
        int[] Org_ThickPercentDiff;
        int[] Org_HeatDiff;

        public int[] ThickPercentDiff;
        public int[] HeatDiff;

        FeedbackHeatServiceClient mFeedback;
        HeatCellServiceClient mHeatCell;
        public HeatListHelper()
        {
        }

        /// <summary>
        /// The snaps subscription comes last, after Clear has sized ThickPercentDiff and HeatDiff,
        /// because UpdateD copies into those arrays.
        /// </summary>
        public void Init(SnapShotList snaps)
        {
            mFeedback = TDGage.Current.mFeedback;
            mHeatCell = TDGage.Current.mHeatCell;

            mFeedback.PropertyChanged += FeedbackHeat_PropertyChanged;
            PropertyChanged += new PropertyChangedEventHandler(HeatListHelper_PropertyChanged);
            Clear(mFeedback.NBolts, mFeedback.ChannelCnt);

            Misc.BindingOperations.SetBinding(mHeatCell, "Kp", this, "Factor", Misc.BindingOperations.BindingMode.TwoWay);

            snaps.PropertyChanged += this.Snaps_PropertyChanged;
        }

        /// <summary>
        /// A null CurrData is skipped, so the previous profile and results remain.
        /// </summary>
        private void Snaps_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrData")
            {
                var t = sender as SnapShotList;
                if (t.CurrData != null)
                {
                    UpdateD(t.CurrData.Thicks, t.CurrData.Heats, t.CurrData.RAngle, t.CurrData.OrgBoltNo);
                }
            }
        }

        #region Property Changed
        /// <summary>
        /// The recomputation is queued through PollModule under MARKNO_UPDATED rather than run
        /// inside the setter.
        /// </summary>
        void HeatListHelper_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RAngle" || e.PropertyName == "OrgBoltNo")
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    UpdateD();
                }, this, MARKNO_UPDATED);
            }
        }

        void UpdateD()
        {
            int[] thick = Org_ThickPercentDiff;
            int[] heat = Org_HeatDiff;
            double rangle = Org_RAngle;
            int orgboltno = Org_OrgBoltNo;

            // Nothing has arrived from a snapshot yet.
            if (thick == null) return;
            // The origin bolt is 1-based, hence the -1. With a current angle of 340 against a
            // snapshot angle of 350, the profile is scaled by about 0.971. The shift is the bolt
            // difference: OrgBoltNo 5 against snapshot origin 3 moves the profile by 2.
            int[] td = LANROTEC.FeedbackRenZiJia.Common.MyMath.ZoomX(thick, orgboltno - 1, RAngle / rangle);
            td = LANROTEC.FeedbackRenZiJia.Common.MyMath.Move(td, OrgBoltNo - orgboltno);

            // td and heat must hold at least NBolts and ChannelCnt entries respectively, or
            // Array.Copy throws.
            Array.Copy(td, ThickPercentDiff, NBolts);
            Array.Copy(heat, HeatDiff, ChannelCnt);

            // Only the DataDiff event is queued, under MARKNO_SHOWD; the statistics below are set
            // at once, so Auto can read CurrHeatThickR right after each call.
            PollModule.Current.Poll_JustOnce(() =>
            {
                NotifyPropertyChanged("DataDiff");
            }, this, MARKNO_SHOWD);


            // Integer bolts per channel, for example 88 / 44 = 2; ZoomOut uses it so t_Data can be
            // compared element by element with heat in Correl and Linest.
            int zoomreg = NBolts / ChannelCnt;
            var t_Data = LANROTEC.FeedbackRenZiJia.Common.MyMath.ZoomOut(ThickPercentDiff, zoomreg);
            int t_min = t_Data.Min();
            int t_max = t_Data.Max();
            // Spread of the reduced profile, maximum minus minimum.
            CurrMaxMin = t_max - t_min;

            CurrHeatThickR = Misc.MyMath.Correl(t_Data, heat);

            double s, factor;
            Misc.MyMath.Linest(heat, t_Data, out factor, out s);
            CurrFactor = factor;

        }
        /// <summary>
        /// Takes the snapshot's profile, angle and origin as the new reference, then recomputes
        /// with the current RAngle and OrgBoltNo.
        /// </summary>
        void UpdateD(int[] org_diff, int[] heat_diff, double rangle, int orgboltno)
        {
            Org_ThickPercentDiff = org_diff;
            Org_HeatDiff = heat_diff;
            Org_RAngle = rangle;
            Org_OrgBoltNo = orgboltno;

            UpdateD();
        }


        /// <summary>
        /// Reallocates the output arrays at the new size and fills the thickness output with
        /// NULL_VALUE; the Org_ reference data is left as it was.
        /// </summary>
        void Clear(int nbolts,int channelcnt)
        {
            ChannelCnt = channelcnt;
            NBolts = nbolts;

            ThickPercentDiff = new int[NBolts];
            HeatDiff = new int[ChannelCnt];

            for (int i = 0; i < NBolts; i++)
            {
                ThickPercentDiff[i] = MyBase.NULL_VALUE;
            }
            NotifyPropertyChanged("DataDiff");
        }

        private void FeedbackHeat_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ChannelCnt" || e.PropertyName == "NBolts")
            {
                Clear(mFeedback.NBolts, mFeedback.ChannelCnt);
            }
        }

        #endregion


        /// <summary>
        /// Two-stage search for the highest CurrHeatThickR. First OrgBoltNo steps through all
        /// NBolts values, wrapping from NBolts to 1, so it ends back at its start, and the best
        /// value is kept. Then, with that origin fixed, RAngle is tried from 300 to 357 in steps of
        /// 1. maxhtr carries over from the first stage, so an angle is adopted only if it beats the
        /// best origin's correlation; if nothing exceeds -1, the starting values stay. Each
        /// property set also queues a deferred UpdateD, but the direct calls give results
        /// immediately. The final fit's factor goes to Factor and through the binding to Kp.
        /// </summary>
        public void Auto()
        {
            // Nothing to search until a snapshot has arrived.
            if (Org_ThickPercentDiff == null) return;
            double maxhtr = -1;
            int bestOrgBoltNo = OrgBoltNo;
            for (int i = 0; i < NBolts; i++)
            {
                if (OrgBoltNo < NBolts) OrgBoltNo++;
                else OrgBoltNo = 1;

                UpdateD();
                if (CurrHeatThickR > maxhtr)
                {
                    maxhtr = CurrHeatThickR;
                    bestOrgBoltNo = OrgBoltNo;
                }
            }
            OrgBoltNo = bestOrgBoltNo;

            double min = 300;
            double max = 358;
            double bestRAngle = RAngle;
            for (double r = min; r < max; r += 1.0)
            {
                RAngle = r;
                UpdateD();
                if (CurrHeatThickR > maxhtr)
                {
                    maxhtr = CurrHeatThickR;
                    bestRAngle = RAngle;
                }
            }
            RAngle = bestRAngle;
            UpdateD();

            Factor = CurrFactor;
        }
    }

}
