/*
 * Defines the validity flag carried with frame data and the eight-byte cell that frames are built
 * from. Each cell writes its Avg and Sigma as two Int32 values in the platform's byte order, and
 * the wire packs use it to read cells back in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LANROTEC.Thick.BulkDataModule
{
    /// <summary>
    /// 文件数据类型
    /// </summary>
    public enum FR_DATA_TYPE
    {
        INVALID = 0,
        VALID = 1,
        /// <summary>
        /// Every alias equals 1, so comparisons cannot tell them apart, and ToString on value 1
        /// returns one of these names, with no guarantee which.
        /// </summary>
        Valid = VALID, MODEL = VALID, FRT_SCAN = VALID,
        // a blowing gauge's frame of either turning direction is valid data (016 L/R, 007 FORWARD/BACKWARD)
        L = VALID, R = VALID, FORWARD = VALID, BACKWARD = VALID,
    }

    /// <summary>
    /// 格子大小
    /// </summary>
    public struct FrameDataCell
    {
        public int Avg;
        public int Sigma;

        public override string ToString()
        {
            return Avg.ToString();
        }

        public byte[] ToBytes()
        {
            List<byte> _bytes = new List<byte>();
            _bytes.AddRange(BitConverter.GetBytes(Avg));
            _bytes.AddRange(BitConverter.GetBytes(Sigma));
            return _bytes.ToArray();
        }

        public bool TryParse(byte[] value, int startIndex)
        {
            int _length = 8;

            // Fails without reading when fewer than 8 bytes remain. For example, a 20-byte array
            // with startIndex 16 needs 24 bytes and is rejected.
            if (value.Length < startIndex + _length)
                return false;

            int i = startIndex;
            this.Avg = BitConverter.ToInt32(value, i);
            i += 4;

            this.Sigma = BitConverter.ToInt32(value, i);
            i += 4;

            return true;

        }

        public FrameDataCell Clone()
        {
            return new FrameDataCell
            {
                Avg = this.Avg,
                Sigma = this.Sigma,
            };
        }
    }
}
