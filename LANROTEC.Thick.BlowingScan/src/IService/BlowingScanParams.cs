/*
 * Binary message types for exchanging signal records and scan records. SignData is a fixed 13-byte
 * frame that also raises PropertyChanged when its values change. The two response classes share
 * one frame layout: two int32 values named firstbm and lastbm, an int32 count, and then that many
 * element frames. Each element reports its own length, so the parser advances through the array
 * with it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace LANROTEC.Thick.BlowingScan.IService
{
    /// <summary>
    /// Frame layout: int32 No, int64 Time ticks, then one byte for On, 13 bytes in all.
    /// </summary>
    public class SignData : FObjBase.IPack , INotifyPropertyChanged
    {
        /// <summary>
        /// Setting No raises PropertyChanged every time, while Time and On raise it only when the
        /// value actually changes.
        /// </summary>
        public int No { get { return no; } set { no = value; NotifyPropertyChanged("No"); } }
        public DateTime Time { get { return dt; } set { if (dt != value) { dt = value; NotifyPropertyChanged("Time"); } } }
        public bool On { get { return on; } set { if (on != value) { on = value; NotifyPropertyChanged("On"); } } }
        public byte[] ToBytes()
        {
            List<byte> ret = new List<byte>();
            ret.AddRange(BitConverter.GetBytes(No));
            ret.AddRange(BitConverter.GetBytes(Time.Ticks));
            ret.AddRange(BitConverter.GetBytes(On));
            return ret.ToArray();
        }

        public bool TryParse(byte[] value)
        {
            int cnt = 0;
            return TryParse(value, 0,out cnt);
        }
        /// <summary>
        /// cnt is always 13. If the ticks are outside the DateTime range the parse fails, but No
        /// has already been overwritten by then.
        /// </summary>
        public bool TryParse(byte[] value,int index,out int cnt)
        {
            cnt = 13;
            if (value.Length < cnt+index)
                return false;
            int start = index;
            No = BitConverter.ToInt32(value, start);

            start += 4;
            try { Time = new DateTime(BitConverter.ToInt64(value, start)); }
            catch { return false; }

            start += 8;
            On = BitConverter.ToBoolean(value, start);

            start += 1;

            return true;
        }
        protected void NotifyPropertyChanged(String propertyname)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        int no; DateTime dt; bool on;
    }

    /// <summary>
    /// Carries the firstbm and lastbm values with an optional list of SignData frames.
    /// </summary>
    public class GetSignListReponse : FObjBase.IPack
    {
        public int firstbm;
        public int lastbm;
        public List<SignData> datas = null;
        public byte[] ToBytes()
        {
            List<byte> ret = new List<byte>();
            ret.AddRange(BitConverter.GetBytes(firstbm));
            ret.AddRange(BitConverter.GetBytes(lastbm));

            // A null list is written as count 0.
            if (datas != null)
            {
                ret.AddRange(BitConverter.GetBytes(datas.Count()));
                for (int i = 0; i < datas.Count(); i++)
                {
                    ret.AddRange(datas[i].ToBytes());
                }
            }
            else
            {
                ret.AddRange(BitConverter.GetBytes(0));
            }


            return ret.ToArray();
        }

        public bool TryParse(byte[] value)
        {
            // The first 8 bytes must hold firstbm and lastbm, and the count needs 4 more bytes.
            int findDataLen = 8, start = 0;
            if (value.Length < findDataLen)
                return false;
            firstbm = BitConverter.ToInt32(value, start);

            start += 4;
            lastbm = BitConverter.ToInt32(value, start);

            start += 4;

            findDataLen += 4;

            if (value.Length < findDataLen)
                return false;
            int cnt = BitConverter.ToInt32(value, start);
            start += 4;
            // A zero or negative count leaves datas null, so an empty list written by ToBytes
            // comes back as null. Bytes after the last element are not checked.
            if (cnt <= 0)
                datas = null;
            else
            {
                datas = new List<SignData>();
                for (int i = 0; i < cnt; i++)
                {
                    SignData data= new SignData();
                    int ccnt;
                    // Each SignData checks its own 13 bytes against the array length. If one
                    // fails, the whole parse fails, and datas keeps the elements read so far.
                    if (!data.TryParse(value, start, out ccnt))
                    {
                        return false;
                    }
                    datas.Add(data);
                    start += ccnt;
                    findDataLen += ccnt;
                }
            }


            return true;
        }
    }

    /// <summary>
    /// Same header and count layout as GetSignListReponse, but each element is a variable-length
    /// LanrotecData_BlowingScan frame whose size comes back through ccnt.
    /// </summary>
    public class GetBufListReponse : FObjBase.IPack
    {
        public int firstbm;
        public int lastbm;
        public List<Common.LanrotecData_BlowingScan> datas = null;
        public byte[] ToBytes()
        {
            List<byte> ret = new List<byte>();
            ret.AddRange(BitConverter.GetBytes(firstbm));
            ret.AddRange(BitConverter.GetBytes(lastbm));

            if (datas != null)
            {
                ret.AddRange(BitConverter.GetBytes(datas.Count()));
                for (int i = 0; i < datas.Count(); i++)
                {
                    ret.AddRange(datas[i].ToBytes());
                }
            }
            else
            {
                ret.AddRange(BitConverter.GetBytes(0));
            }


            return ret.ToArray();
        }

        public bool TryParse(byte[] value)
        {
            int findDataLen = 8, start = 0;
            if (value.Length < findDataLen)
                return false;
            firstbm = BitConverter.ToInt32(value, start);

            start += 4;
            lastbm = BitConverter.ToInt32(value, start);

            start += 4;

            findDataLen += 4;

            if (value.Length < findDataLen)
                return false;
            int cnt = BitConverter.ToInt32(value, start);
            start += 4;
            // As in GetSignListReponse, a count of zero or less yields a null list rather than an
            // empty one.
            if (cnt <= 0)
                datas = null;
            else
            {
                datas = new List<Common.LanrotecData_BlowingScan>();
                for (int i = 0; i < cnt; i++)
                {
                    Common.LanrotecData_BlowingScan data = new Common.LanrotecData_BlowingScan();
                    int ccnt;
                    // Each element uses the length checks of LanrotecData_BlowingScan.TryParse.
                    // The bytes it reports through ccnt move start to the next element.
                    if (!data.TryParse(value, start, out ccnt))
                    {
                        return false;
                    }
                    datas.Add(data);
                    start += ccnt;
                    findDataLen += ccnt;
                }
            }


            return true;
        }
    }
}
