/*
 * Keeps one measuring mode running at a time. AddGM watches each mode's IsRunning changes. When a
 * mode starts, it stops the previous one and sets State to its GMState. When the running mode
 * stops, the first added mode is started as the fallback.
 */
using System.Collections.Generic;
using System.ComponentModel;

using GAGE = LANROTEC.Thick.Base.Server.IGageMode;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.Server
{
    public class GageModeManager : INotifyPropertyChanged
    {
        public CTRL_STATE State 
        {
            get { return state; }
            set
            {
                if (state != value)
                {
                    state = value;
                    NotifyPropertyChanged("State");
                }
            }
        }
        private CTRL_STATE state = CTRL_STATE.FIX;



        /// <summary>
        /// The first entry is the fallback started whenever the running mode stops, so at least one
        /// mode must be added before any mode stops.
        /// </summary>
        private List<GAGE> GMs = new List<GAGE>();  // ²âÁ¿Ä£Ê½

        private GAGE GMofRunning = null;            // µ±Ç°ÔËÐÐ²âÁ¿Ä£Ê½

        public GageModeManager() { }

        public void AddGM(GAGE gm)
        {
            GMs.Add(gm);
            gm.PropertyChanged += gm_PropertyChanged;
        }

        void gm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var gm = sender as GAGE;
            if (e.PropertyName == "IsRunning")
            {
                if (gm.IsRunning)
                {
                    if (GMofRunning != null)
                    {
                        // GMofRunning is switched before old.Stop(), so if old then reports
                        // IsRunning false, it no longer matches GMofRunning and does not start
                        // GMs[0].
                        GAGE old = GMofRunning;
                        GMofRunning = gm;
                        old.Stop();
                    }
                    else
                    {
                        GMofRunning = gm;
                    }

                    State = gm.GMState;
                }
                else
                {
                    // Only the current mode stopping starts the fallback; this includes GMs[0]
                    // itself, which is then started again.
                    if (gm == GMofRunning)
                    {
                        GMofRunning = null;
                        GMs[0].Start();     // £Ò£Þ¸ø GMs[0]
                    }
                }
            }
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
