using System;
using System.ComponentModel;

namespace Misc
{
    /// <summary>
    /// A span of positions or bolts, End inclusive. A new Range is invalid (both bounds NULL_VALUE).
    /// It is a reference type whose equality is identity, so it can be changed while it is a key.
    /// </summary>
    public class Range : INotifyPropertyChanged
    {
        public int Begin { get; set; } = MyBase.NULL_VALUE;

        public int End { get; set; } = MyBase.NULL_VALUE;

        public int Width
        {
            get { return End - Begin + 1; }
        }

        public int Mid
        {
            get { return (Begin + End) / 2; }
        }

        public bool IsValid
        {
            get { return Begin.ISVALIDATA() && End.ISVALIDATA(); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 8 bytes: Int32 Begin, then Int32 End.
        /// </summary>
        public byte[] ToBytes()
        {
            byte[] b = new byte[8];
            BitConverter.GetBytes(Begin).CopyTo(b, 0);
            BitConverter.GetBytes(End).CopyTo(b, 4);
            return b;
        }

        public bool TryParse(byte[] value, int index)
        {
            if (index < 0 || value.Length - index < 8)
                return false;
            Begin = BitConverter.ToInt32(value, index);
            End = BitConverter.ToInt32(value, index + 4);
            return true;
        }
    }
}
