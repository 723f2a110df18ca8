/*
 * An observable curve point with integer Value, AD and RevisedAD properties. It is registered with
 * SaveToXmlHepler, and only Value and AD are listed for saving.
 */
using System.ComponentModel;
using Misc;

namespace LANROTEC.Thick.Base.Common
{
    public class CurveCell : ISaveToXml, INotifyPropertyChanged
    {
        /// <summary>
        /// The static constructor runs once, before the first instance is created or any static
        /// member is used, so the type is registered before any CurveCell exists.
        /// </summary>
        static CurveCell()
        {
            SaveToXmlHepler.Regist(typeof(CurveCell));
        }

        private int _value;
        private int _ad;
        private int _revisedAD;

        public override string ToString()
        {
            return "value=" + this.Value.ToString() + " ad=" + this.AD.ToString() + " revisedad=" + this.RevisedAD.ToString();
        }

        public int Value
        {
            get { return _value; }
            // Unlike CoatingSegmentPart, these setters raise PropertyChanged on every assignment,
            // even when the value is unchanged.
            set { _value = value; NotifyPropertyChanged("Value"); }
        }
        public int AD
        {
            get { return _ad; }
            set { _ad = value; NotifyPropertyChanged("AD"); }
        }
        public int RevisedAD
        {
            get { return _revisedAD; }
            set { _revisedAD = value; NotifyPropertyChanged("RevisedAD"); }
        }

        #region ISaveToXml 成员

        /// <summary>
        /// RevisedAD is left out, so it is not among the saved properties.
        /// </summary>
        public string[] GetSavePropertyNames()
        {
            return new string[] { "Value", "AD" };
        }

        #endregion

        #region INotifyPropertyChanged 成员

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

    }
}
