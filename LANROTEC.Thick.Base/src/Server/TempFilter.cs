/*
 * Smooths successive AD samples and rejects isolated jumps. CalSampleAD reseeds when more than 30
 * minutes pass between calls or no value exists yet. It holds the previous value through up to two
 * consecutive jumps above 1 %, then accepts the third as a new baseline and flags a sample
 * failure. Otherwise it returns the rounded mean of the last swfilterCnt samples from the nested
 * SWFilter ring buffer.
 */
using System;
using LANROTEC.Thick.Base.Common;


namespace LANROTEC.Thick.Base.Server
{
    public class TempFilter
    {
        DateTime sampleTime;
        int sampleFailure;
        int[] tempBuf = new int[3];
        int tempBIndex;
        int swfilterCnt;

        int preValue;

        SWFilter swfilter;

        public TempFilter()
        {
            sampleFailure = 0;
            swfilterCnt = 3;
            tempBIndex = -1;


            swfilter = new SWFilter(50);
            swfilter.Clear(-1);            // 窗口滑动平均

            preValue = -1;

        }

        public void ResetSampleFailure()
        {
            sampleFailure = 0;
        }

        public bool IsSampleFailure()
        {
            // The state goes negative only when a run of jumps forces a new baseline.
            // ResetSampleFailure returns it to 0, which also makes the next sample reseed.
            if (sampleFailure < 0)
                return true;
            return false;
        }

        public int CalSampleAD(int ad)
        {
            int originAD;
            return CalSampleAD(ad, out originAD);
        }

        public int CalSampleAD(int ad, out int originAD)
        {
            originAD = 0;
            int temp;           
            TimeSpan ts = TimeSpan.MaxValue;
            DateTime t = System.DateTime.Now;

            // State 0 records the time and leaves ts at TimeSpan.MaxValue, so the first call after
            // construction or a reset always reseeds.
            switch (sampleFailure)
            {
                case 0:
                    sampleTime = t;
                    sampleFailure = 1;
                    break;
                default:
                    t = System.DateTime.Now;
                    ts = t.Subtract(sampleTime);
                    sampleTime = t;
                    break;
            }

            if (ts.TotalMinutes > 30 || preValue < 0)
            {
                preValue = ad;
                tempBIndex = -1;
                swfilter.Clear(-1);
                swfilter.PushData(preValue);

                originAD = ad;
                return ad;
            }
            else
            {
                temp = Math.Abs(ad - preValue);
                // A jump is a change of more than 1 % of the previous value. For example, 1015
                // after 1000 is a jump, since 15 > 10.
                if (temp > 0.01 * Math.Abs(preValue))
                {
                    // tempBIndex counts held jumps. The first two return preValue and leave
                    // originAD at 0, and a third in a row becomes the new baseline.
                    if (tempBIndex < 1)
                    {
                        tempBIndex++;
                        tempBuf[tempBIndex] = ad;

                        return preValue;
                    }
                    else
                    {
                        preValue = ad;
                        tempBIndex = -1;
                        sampleFailure = -1;
                        swfilter.Clear(-1);
                        swfilter.PushData(preValue);
                    }

                    originAD = ad;
                    return ad;
                }
                else
                {
                    // For example, right after a reseed at 1000, an ad of 1005 leaves 1000 and
                    // 1005 in the window and yields 1002.5 + 0.5 truncated = 1003.
                    tempBIndex = -1;
                    originAD = ad;
                    swfilter.PushData(ad);
                    preValue = swfilter.CalValue(swfilterCnt);
                    return preValue;
                }
            }
        }

        /// <summary>
        /// Only windows below the 50-cell buffer are accepted, and a window of zero or less makes
        /// CalValue return -1.
        /// </summary>
        public void SetWindow(int window)
        {
            if (window < 50)
                swfilterCnt = window;
        }

        #region<Simple Window Fifter>
        /// <summary>
        /// In this ring buffer lastData is the newest slot. Cells equal to initvalue count as
        /// empty, so a real sample equal to -1 is skipped in averages.
        /// </summary>
        class SWFilter
        {
            int[] buffer;
            int bufferSize;
            int lastData;
            int initvalue;
            public SWFilter(int buffersize)
            {
                bufferSize = buffersize;
                buffer = new int[buffersize];
            }

            public int CalValue(int window)
            {
                double sum = 0;
                int k = 0;

                int index = lastData;
                while (window > 0)
                {
                    if (buffer[index] != initvalue)
                    {
                        sum += buffer[index];
                        k++;
                    }


                    index--;
                    if (index < 0)
                        index = bufferSize - 1;

                    window--;
                }

                if(k == 0)
                    return initvalue; 
                return   (int)(sum / k + 0.5);
            }

            public void Clear(int initvalue)
            {
                for (int i = 0; i < bufferSize; i++)
                    buffer[i] = initvalue;
                this.initvalue = initvalue;
                // This points at the last slot so the next PushData lands in slot 0.
                lastData = bufferSize - 1;
            }

            public void PushData(int value)
            {
                lastData++;
                if (lastData >= bufferSize)
                    lastData = 0;
                buffer[lastData] = value;
            }

            public void SetSize(int buffersize)
            {
                if (buffersize != bufferSize)
                {
                    bufferSize = buffersize;
                    buffer = new int[buffersize];
                    Clear(this.initvalue);
                }
            }
        }
        #endregion
    }
}
