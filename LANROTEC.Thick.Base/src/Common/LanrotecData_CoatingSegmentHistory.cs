/*
 * Holds one coating-segment record: a time, an alarm code and a list of parts, each with a total
 * length and a blank distance. The record round-trips through two forms: a CSV line whose header
 * names one column pair per part, and a byte block that embeds the part count. PartCount is the
 * declared number of parts and can differ from CoatingPart.Count, and both writers reconcile the
 * two. Time, Errno and PartCount raise PropertyChanged for bound views, while the part list
 * notifies through its own ObservableCollection.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LANROTEC.Thick.RemoteHistory;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Misc;

namespace LANROTEC.Thick.Base.Common
{
    public class LanrotecData_CoatingSegmentHistory : ILanrotecData, INotifyPropertyChanged
    {
        private DateTime time;
        public DateTime Time { get { return this.time; } set { this.time = value; NotifyPropertyChanged("Time"); } }

        private int errno;
        public int Errno { get { return this.errno; } set { this.errno = value; NotifyPropertyChanged("Errno"); } }
        /// <summary>
        /// Starts at 1, so a fresh record writes one column pair.
        /// </summary>
        private int partcount = 1;
        private ObservableCollection<CoatingSegmentPart> coatingPart = new ObservableCollection<Common.CoatingSegmentPart>();

        /// <summary>
        /// Unlike Time and Errno, this notifies only when the value actually changes.
        /// </summary>
        public int PartCount { get { return this.partcount; } set { if (this.partcount != value) { this.partcount = value; NotifyPropertyChanged("PartCount"); } } }
        public ObservableCollection<CoatingSegmentPart> CoatingPart { get { return this.coatingPart; } }


        //############# ILanrotecData - 字符串 ########################
        #region ILanrotecData - 字符串

        public string GetHeader()
        {
            string desc = "时间,报警码";
            // Adds one pair of columns per declared part, numbered from 0, so PartCount 2 gives
            // 总长0,留白0,总长1,留白1.
            for (int i = 0; i < this.PartCount; i++)
            {
                desc += ",总长" + i.ToString();
                desc += ",留白" + i.ToString();
            }

            return desc;
        }
        #region ToString

        public override string ToString()
        {
            string str = this.Time.ToString("yyyy/MM/dd HH:mm:ss") + "," + this.Errno.ToString();

            // Writes PartCount pairs even when fewer parts exist, and missing ones become empty
            // pairs. A line therefore always has 2 + 2×PartCount fields, matching GetHeader's
            // columns.
            for (int i = 0; i < this.PartCount; i++)
            {
                if (i < this.CoatingPart.Count)
                {
                    str += "," + this.CoatingPart[i].Total.ToString("F1", CultureInfo.InvariantCulture);
                    str += "," + this.CoatingPart[i].Distance.ToString("F1", CultureInfo.InvariantCulture);
                }
                else
                {
                    str += ",,";
                }
            }

            return str;
        }

        #endregion

        #region TryParse

        public bool TryParse(string header_str, string str)
        {
            this.CoatingPart.Clear();

            int index = 0;



            String[] headers = header_str.Split(',');
            if (headers.Length < 4) return false;

            Regex r = new Regex(@"留白\d+");

            // The part count comes from the last header column. 留白2 yields index 2, so PartCount
            // becomes 3 and the line needs at least 8 fields.
            Match m = r.Match(headers.Last());
            if (!m.Success) return false;
            r = new Regex(@"\d+");
            PartCount = int.Parse(r.Match(m.Value).Value) + 1;

            String[] datas = str.Split(',');
            if (datas.Length < (2 + this.PartCount * 2)) return false;

            DateTime dt;
            int i;
            double d;

            #region 时间

            if (!DateTime.TryParse(datas[index], out dt))
            {
                return false;
            }
            index++;

            this.Time = dt;

            #endregion
            #region 出错点
            if (!int.TryParse(datas[index], out i))
            {
                return false;
            }
            index += 1;
            this.Errno = i;

            #endregion

            for (int j = 0; j < PartCount; j++)
            {
                // An empty total cell skips both of its columns and adds no part. CoatingPart then
                // holds fewer entries than PartCount, and later parts move to lower indices.
                if (string.IsNullOrWhiteSpace(datas[index]))
                {
                    index += 2;
                    continue;
                }
                CoatingSegmentPart part = new CoatingSegmentPart();
                #region Total
                if (!double.TryParse(datas[index], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d))
                {
                    return false;
                }
                index++;
                part.Total = d;

                #endregion

                #region Distance

                if (!double.TryParse(datas[index], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d))
                {
                    return false;
                }

                index += 1;
                part.Distance = d;

                #endregion

                this.CoatingPart.Add(part);
            }

            return true;
        }

        #endregion
        #endregion

        //################### ILanrotecData - Bytes ########################
        #region ILanrotecData - Bytes

        public bool TryParse(byte[] value, int offset, out int count)
        {
            int index = offset;

            // The fixed header is 20 bytes: 8 for ticks, 4 for Errno, 4 for PartCount and 4 for
            // the number of stored parts.
            count = 20;

            if (value.Length - offset < count) return false;

            this.CoatingPart.Clear();

            this.Time = new DateTime(BitConverter.ToInt64(value, index)); index += 8;
            this.Errno = BitConverter.ToInt32(value, index); index += 4;

            // On a later false return, Time, Errno and PartCount have already been overwritten and
            // CoatingPart has been cleared.
            this.PartCount = BitConverter.ToInt32(value, index); index += 4;

            int partcount = BitConverter.ToInt32(value, index); index += 4;

            // Caps the stored count at the whole 16-byte parts left after the header, which also
            // rejects a negative value before the multiplication.
            if (partcount < 0 || partcount > (value.Length - offset - count) / 16) return false;

            // count reports the bytes consumed, so a caller can continue at offset + count. Two
            // parts give 20 + 32 = 52.
            count += partcount * 16;

            if (value.Length - offset < count) return false;

            for (int i = 0; i < partcount; i++)
            {
                CoatingSegmentPart part = new CoatingSegmentPart();
                part.TryParse(value, index); index += 16;
                this.CoatingPart.Add(part);
            }

            return true;
        }

        public byte[] ToBytes()
        {
            List<byte> arr = new List<byte>();

            arr.AddRange(BitConverter.GetBytes(this.Time.Ticks));
            arr.AddRange(BitConverter.GetBytes(this.Errno));
            arr.AddRange(BitConverter.GetBytes(this.PartCount));
            // Only min(PartCount, CoatingPart.Count) parts are written, so parts beyond PartCount
            // are dropped while the declared PartCount itself is kept.
            int count = this.PartCount < this.CoatingPart.Count ? this.PartCount : this.CoatingPart.Count;

            arr.AddRange(BitConverter.GetBytes(count));
            for (int i = 0; i < count; i++) arr.AddRange(this.CoatingPart[i].ToByte());

            return arr.ToArray();
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
    }
}
