/*
 * Defines byte-packed records: a pair of renumbered ids, one sign entry that raises change
 * notifications, and a response holding two ints plus a list of sign entries. Each type writes its
 * fields with BitConverter in a fixed order and reads them back from the same offsets.
 * GetSignListReponse nests SignData records and steps through its buffer by the length that
 * SignData.TryParse reports. Lengths are checked before reading, and a parse that fails partway
 * leaves the fields set so far in place.
 */
using FObjBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;

namespace LANROTEC.Thick.Blowing.IService
{
    /// <summary>
    /// Pairs OldNo with NewNo; serialized as 8 bytes, OldNo first.
    /// </summary>
    public class BoltMapCell
    {
        public int OldNo { get; set; }
        public int NewNo { get; set; }

        public BoltMapCell Clone()
        {
            return new BoltMapCell() { NewNo = NewNo, OldNo = OldNo };
        }



        public byte[] ToBytes()
        {
            List<byte> retbylist = new List<byte>();
            retbylist.AddRange(BitConverter.GetBytes(OldNo));
            retbylist.AddRange(BitConverter.GetBytes(NewNo));
            return retbylist.ToArray();
        }

        public bool TryParse(byte[] value)
        {
            return TryParse(value, 0);
        }

        /// <summary>
        /// Unlike SignData, this overload reports no consumed length; a record always takes exactly
        /// 8 bytes.
        /// </summary>
        public bool TryParse(byte[] value, int index)
        {
            int cnt = sizeof(int) + sizeof(int);
            if (value.Length < index + cnt)
                return false;

            int si = index;
            OldNo = BitConverter.ToInt32(value, si);
            si += 4;
            NewNo = BitConverter.ToInt32(value, si);
            si += 4;

            return true;
        }
    }

    public class SignData : IPack, INotifyPropertyChanged
    {
        private int no;
        private DateTime dt;
        private bool on;
        private TimeSpan interval;

        public int No
        {
            get => no;
            set
            {
                if (no == value)
                    return;
                no = value;
                NotifyPropertyChanged("No");
            }
        }
        public DateTime Time
        {
            get => dt;
            set
            {
                if (dt != value)
                {
                    dt = value;
                    NotifyPropertyChanged("Time");
                }
            }
        }

        /// <summary>
        /// Flipping On also raises a change for No, so anything bound to No is refreshed whenever
        /// On changes.
        /// </summary>
        public bool On
        {
            get => on;
            set
            {
                if (on == value)
                    return;

                on = value;
                NotifyPropertyChanged("On");
                NotifyPropertyChanged("No");
            }
        }

        public TimeSpan Interval
        {
            get => interval;
            set
            {
                if (interval != value)
                {
                    interval = value;
                    NotifyPropertyChanged("Interval");
                }
            }
        }

        /// <summary>
        /// Always 21 bytes: No (4), Time ticks (8), On (1), Interval ticks (8).
        /// </summary>
        public byte[] ToBytes()
        {
            List<byte> listbyte = new List<byte>();
            listbyte.AddRange(
                BitConverter.GetBytes(No));//膜片数或编号（当On为TRUE时，为膜片数；为false时，为编号）
            listbyte.AddRange(BitConverter.GetBytes(Time.Ticks));
            listbyte.AddRange(BitConverter.GetBytes(On));
            listbyte.AddRange(BitConverter.GetBytes(Interval.Ticks));
            return listbyte.ToArray();
        }

        public bool TryParse(byte[] value)
        {
            int cnt;
            return TryParse(value, 0, out cnt);
        }

        public bool TryParse(byte[] value, int index, out int cnt)
        {
            cnt = sizeof(int) + sizeof(long) + sizeof(bool) + sizeof(long);
            if (value.Length < cnt + index)
                return false;

            int si = index;
            // Values go through the property setters, so parsing raises PropertyChanged for each
            // field that differs from its current value.
            No = BitConverter.ToInt32(value, si);
            si += 4;
            try
            {
                // DateTime rejects ticks outside its range; the catch reports that as false.
                Time = new DateTime(BitConverter.ToInt64(value, si));
            }
            catch
            {
                return false;
            }
            si += 8;
            On = BitConverter.ToBoolean(value, si);
            si++;

            try
            {
                Interval = TimeSpan.FromTicks(BitConverter.ToInt64(value, si));
            }
            catch
            {
                return false;
            }
            si += 8;
            return true;
        }


        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public class GetSignListReponse : IPack
    {
        public int firstbm;
        public int lastbm;
        public List<SignData> datas = null;

        /// <summary>
        /// A null list is written as count 0; with two entries the result is 4 + 4 + 4 + 2 * 21 =
        /// 54 bytes.
        /// </summary>
        public byte[] ToBytes()
        {
            List<byte> listbyte = new List<byte>();
            listbyte.AddRange(BitConverter.GetBytes(firstbm));
            listbyte.AddRange(BitConverter.GetBytes(lastbm));

            if (datas != null)
            {
                listbyte.AddRange(BitConverter.GetBytes(datas.Count));
                for (int i = 0; i < datas.Count; i++)
                {
                    listbyte.AddRange(datas[i].ToBytes());
                }
            }
            else
            {
                listbyte.AddRange(BitConverter.GetBytes(0));
            }
            return listbyte.ToArray();
        }

        public bool TryParse(byte[] value)
        {
            int cnt = sizeof(int) + sizeof(int);
            if (value.Length < cnt)
                return false;

            int si = 0;
            firstbm = BitConverter.ToInt32(value, si);
            si += 4;
            lastbm = BitConverter.ToInt32(value, si);
            si += 4;
            cnt += 4;
            if (value.Length < cnt)
                return false;
            int mcnt = BitConverter.ToInt32(value, si);
            si += 4;

            // A count of zero or less gives null rather than an empty list, so an empty list and a
            // null list both come back as null.
            if (mcnt <= 0)
                datas = null;
            else
            {
                datas = new List<SignData>();
                for (int i = 0; i < mcnt; i++)
                {
                    SignData sd = new SignData();
                    int sdcnt;
                    // Each SignData checks its own 21 bytes against the buffer and reports how far
                    // to move si; on failure datas keeps the entries parsed before it.
                    if (!sd.TryParse(value, si, out sdcnt))
                    {
                        return false;
                    }
                    datas.Add(sd);
                    si += sdcnt;
                    cnt += sdcnt;
                }
            }

            return true;
        }

    }
}
