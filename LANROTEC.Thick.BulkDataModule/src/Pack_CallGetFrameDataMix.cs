/*
 * Defines the binary request and response packs for fetching mixed frame data and for cancelling
 * its push. The classes are layered by inheritance: each ToBytes appends its fields after the base
 * bytes, and each TryParse first parses the base and then reads at a fixed offset. The close
 * request takes 16 bytes, the get request adds a NeedPush byte for 17, and the response adds 33
 * fixed bytes plus 8 bytes per cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FObjBase;

namespace LANROTEC.Thick.BulkDataModule
{
    public class Pack_CallClosePushFrameDataMixRequest : IPack
    {
        /// <summary>
        /// These three fields form the key that IsSame compares.
        /// </summary>
        public int bm;
        public int mix;
        public DateTime start_dt;

        #region IPack Members

        public virtual byte[] ToBytes()
        {
            List<byte> _bytes = new List<byte>();
            _bytes.AddRange(BitConverter.GetBytes(bm));
            _bytes.AddRange(BitConverter.GetBytes(mix));
            // Ticks is an Int64, so the pack totals 4 + 4 + 8 = 16 bytes, matching _len in
            // TryParse.
            _bytes.AddRange(BitConverter.GetBytes(start_dt.Ticks));
            return _bytes.ToArray();
        }

        public virtual bool TryParse(byte[] value)
        {
            int _len = 16;

            if (value.Length < _len)
                return false;

            int i = 0;
            bm = BitConverter.ToInt32(value, i);
            i += 4;
            mix = BitConverter.ToInt32(value, i);
            i += 4;
            try
            {
                // The DateTime constructor throws when ticks are out of range; here that falls
                // back to MinValue and parsing still succeeds.
                start_dt = new DateTime(BitConverter.ToInt64(value, i));
            }
            catch
            {
                start_dt = DateTime.MinValue;
            }
            i += 8;

            return true;
        }

        #endregion

        /// <summary>
        /// A Pack_CallGetFrameDataMixRequest can be passed here, and only bm, mix and start_dt are
        /// compared, so NeedPush is ignored. A null dest throws NullReferenceException.
        /// </summary>
        public bool IsSame(Pack_CallClosePushFrameDataMixRequest dest)
        {
            if (this.bm == dest.bm && this.mix == dest.mix && this.start_dt == dest.start_dt)
            {
                return true;
            }

            return false;
        }
    }

    public class Pack_CallGetFrameDataMixRequest : Pack_CallClosePushFrameDataMixRequest
    {
        public bool NeedPush;

        #region IPack Members

        public override byte[] ToBytes()
        {
            List<byte> _bytes = new List<byte>();
            _bytes.AddRange(base.ToBytes());
            // BitConverter.GetBytes(bool) yields one byte, which puts NeedPush at offset 16.
            _bytes.AddRange(BitConverter.GetBytes(NeedPush));
            return _bytes.ToArray();
        }

        public override bool TryParse(byte[] value)
        {
            if (!base.TryParse(value))
                return false;

            // The base call has already validated and read the first 16 bytes, so only one more
            // byte is required.
            int _len = 16, _offset = 1;

            if (value.Length < _len + _offset)
                return false;

            int i = _len;

            NeedPush = BitConverter.ToBoolean(value, i);
            i++;

            return true;
        }

        #endregion
    }

    public class Pack_CallGetFrameDataMixReponse : Pack_CallGetFrameDataMixRequest
    {
        /// <summary>
        /// These defaults (bookmark -1, MinValue times, INVALID type, null cells) describe a
        /// response that has not been filled.
        /// </summary>
        public int bookmark = -1;
        public DateTime dt = DateTime.MinValue;
        public DateTime act_startDt = DateTime.MinValue;
        public int fromBoltIndex = 0;
        public int toBoltIndex = 0;
        public FR_DATA_TYPE type = FR_DATA_TYPE.INVALID;
        public FrameDataCell[] result = null;

        #region IPack Members

        public override byte[] ToBytes()
        {
            List<byte> _bytes = new List<byte>();
            _bytes.AddRange(base.ToBytes());

            _bytes.AddRange(BitConverter.GetBytes(bookmark));
            _bytes.AddRange(BitConverter.GetBytes(dt.Ticks));
            _bytes.AddRange(BitConverter.GetBytes(act_startDt.Ticks));
            _bytes.AddRange(BitConverter.GetBytes(fromBoltIndex));
            _bytes.AddRange(BitConverter.GetBytes(toBoltIndex));
            // The type is written as a single byte; the declared values 0 and 1 fit.
            _bytes.Add((byte)type);

            if (this.result != null)
            {
                _bytes.AddRange(BitConverter.GetBytes(result.Length));
                foreach (var t in result)
                    _bytes.AddRange(t.ToBytes());
            }
            else
            {
                // Both a null result and an empty array write count 0, and TryParse turns count 0
                // back into null.
                _bytes.AddRange(BitConverter.GetBytes(0));
            }

            return _bytes.ToArray();
        }

        public override bool TryParse(byte[] value)
        {
            if (!base.TryParse(value))
                return false;

            // The fixed fields after the 17-byte request prefix total 33 bytes, so the smallest
            // valid response is 50 bytes.
            int _len = 4 + 8 + 8 + 4 + 4 + 1 + 4, _offset = 17;

            if (value.Length < _len + _offset)
                return false;

            int i = _offset;

            bookmark = BitConverter.ToInt32(value, i);
            i += 4;
            try
            {
                // Unlike the base request, an out-of-range tick value here rejects the whole pack.
                dt = new DateTime(BitConverter.ToInt64(value, i));
            }
            catch
            {
                return false;
            }
            i += 8;
            try
            {
                act_startDt = new DateTime(BitConverter.ToInt64(value, i));
            }
            catch
            {
                return false;
            }
            i += 8;
            this.fromBoltIndex = BitConverter.ToInt32(value, i);
            i += 4;
            this.toBoltIndex = BitConverter.ToInt32(value, i);
            i += 4;
            this.type = (FR_DATA_TYPE)value[i];
            i++;
            int _count = BitConverter.ToInt32(value, i);
            i += 4;

            // A negative count falls to the else branch and leaves result null.
            if (_count > 0)
            {
                // Dividing instead of multiplying keeps _count * 8 from overflowing. For a 74-byte
                // pack, i is 50, so (74 - 50) / 8 = 3, and any count above 3 is rejected.
                if (_count > (value.Length - i) / 8)
                    return false;

                _len += _count * 8;
                if (value.Length < _len + _offset)
                    return false;

                result = new FrameDataCell[_count];
                for (int k = 0; k < _count; k++)
                {
                    result[k] = new FrameDataCell();
                    // Array elements are variables, so this struct call fills the stored cell in
                    // place. Its return value can be ignored because the length was already
                    // checked.
                    result[k].TryParse(value, i);
                    i += 8;
                }
            }
            else
            {
                result = null;
            }

            return true;
        }

        #endregion
    }
}
