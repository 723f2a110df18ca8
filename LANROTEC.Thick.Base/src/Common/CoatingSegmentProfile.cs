/*
 * Keeps a named list of coating segments, where each segment is a pair of doubles, and converts
 * the list to and from a flat byte layout. CoatingSegmentProfile.ToBytes writes a 4-byte name
 * length, the name bytes, a 4-byte segment count and then 16 bytes per segment from
 * CoatingSegmentPart.ToByte. TryParse reads that layout back and reports how many bytes it used.
 * Scalar properties raise PropertyChanged only on a real change, and the segment list reports
 * additions and removals through its ObservableCollection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace LANROTEC.Thick.Base.Common
{
    /// <summary>
    /// One segment holding a Total and a Distance, serialized as two consecutive 8-byte doubles in
    /// the host's byte order.
    /// </summary>
    public class CoatingSegmentPart : INotifyPropertyChanged
    {
        private double _total;
        private double _distance;

        public double Total
        {
            get { return _total; }
            set {
                // The comparison is exact, so the event fires only on a real change. Assigning NaN
                // over NaN still counts as a change, because NaN never equals itself.
                if (_total != value)
                {
                    _total = value;
                    NotifyPropertyChanged("Total");
                }
            }
        }
        public double Distance
        {
            get { return _distance; }
            set
            {
                if (_distance != value)
                {
                    _distance = value;
                    NotifyPropertyChanged("Distance");
                }
            }
        }

        /// <summary>
        /// Copies the two values into a new part through the setters. The copy starts with no
        /// PropertyChanged subscribers.
        /// </summary>
        public CoatingSegmentPart Clone()
        {
            CoatingSegmentPart part = new CoatingSegmentPart();
            part.Total = this.Total;
            part.Distance = this.Distance;

            return part;
        }

        /// <summary>
        /// Always returns 16 bytes: Total at offset 0 and Distance at offset 8.
        /// </summary>
        public byte[] ToByte()
        {
            List<byte> buffer=new List<byte>();
            buffer.AddRange(BitConverter.GetBytes(Total));
            buffer.AddRange(BitConverter.GetBytes(Distance));

            return buffer.ToArray();
        }

        /// <summary>
        /// Needs at least 16 bytes from offset, and assigns nothing when it returns false. For
        /// example, a 20-byte array passes at offset 4 (16 bytes left) and fails at offset 5 (15
        /// bytes left). Values are set through the properties, so subscribers see each changed
        /// field.
        /// </summary>
        public bool TryParse(byte[] value,int offset)
        {
            if (value.Length - offset < 16) return false;

            Total = BitConverter.ToDouble(value, offset);
            Distance = BitConverter.ToDouble(value, offset + 8);

            return true;
        }


        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
    /// <summary>
    /// A product name plus an ordered list of segments. The list instance is created once and never
    /// replaced, so bindings to CoatingPartList stay attached across TryParse.
    /// </summary>
    public class CoatingSegmentProfile:INotifyPropertyChanged
    {
        private string _productname;
        private ObservableCollection<CoatingSegmentPart> coatingpartlist = new ObservableCollection<CoatingSegmentPart>();

        public string ProductName
        {
            get
            {
                return _productname;
            }
            set
            {
                if (_productname != value)
                {
                    _productname = value;
                    NotifyPropertyChanged("ProductName");
                }
            }
        }
        public ObservableCollection<CoatingSegmentPart> CoatingPartList
        {
            get { return coatingpartlist; }
        }

        public byte[] ToBytes()
        {
            List<byte> buffer = new List<byte>();
            byte[] b = Misc.Converter.StringToBytes(ProductName);
            // A null conversion result is written as length 0 with no name bytes, which TryParse
            // reads back as a zero-length name buffer.
            if(b == null)
            {
                buffer.AddRange(BitConverter.GetBytes(0));
            }
            else
            {
                buffer.AddRange(BitConverter.GetBytes(b.Length));
                buffer.AddRange(b);
            }
            buffer.AddRange(BitConverter.GetBytes(CoatingPartList.Count));
            for (int i = 0; i < CoatingPartList.Count; ++i) buffer.AddRange(CoatingPartList[i].ToByte());

            return buffer.ToArray();
        }
        public bool TryParse(byte[] value,int offset,out int cnt)
        {
            // cnt starts at 8 for the two 4-byte headers, the name length and the segment count,
            // and grows to the total bytes consumed. It is assigned even when the method returns
            // false.
            cnt = 8;
            if (value.Length - offset < cnt) return false;

            int s = offset;
            int ss = BitConverter.ToInt32(value, s);
            s += 4;

            // The name must fit in what remains after both headers, so the count read at s
            // afterwards lies inside the array. Example: 30 bytes at offset 0 with ss = 6 gives 30
            // - 0 - 8 = 22 ≥ 6, and cnt becomes 14.
            if (ss < 0 || value.Length - offset - cnt < ss) return false;
            cnt += ss;

            byte[] bs = new byte[ss];
            Array.Copy(value,s,bs,0,ss);
            s += ss;

            string name = Misc.Converter.BytesToString(bs);

            int cc = BitConverter.ToInt32(value, s);
            s += 4;

            // Dividing by 16 bounds the count without computing cc * 16, so a huge count cannot
            // overflow. Continuing the example: (30 - 14) / 16 = 1, so at most one segment fits,
            // and cnt becomes 14 + 16 = 30.
            if (cc < 0 || (value.Length - offset - cnt) / 16 < cc) return false;
            cnt += cc * 16;

            // All length checks are done before this point, so the profile changes only after the
            // whole record is known to fit. A false return leaves it as it was.
            CoatingPartList.Clear();
            ProductName = name;
            for(int i = 0;i < cc;++i)
            {
                CoatingSegmentPart part=new CoatingSegmentPart();
                // The result is not checked here. The count check above already ensures 16 bytes
                // remain for each of the cc parts.
                part.TryParse(value, s);
                s+=16;
                CoatingPartList.Add(part);
            }



            return true;
        }

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
