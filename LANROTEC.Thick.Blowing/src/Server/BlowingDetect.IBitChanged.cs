/*
 * Edge detector for a timed bit sample. Update walks a state machine through a high pulse,
 * optionally followed by a second pulse that must rise within twice after the first one falls. It
 * returns true once the mark ends and then puts GetMid's time in dtmid; otherwise dtmid is just
 * dt.
 */
using System;

namespace LANROTEC.Thick.Blowing.Server
{
    public partial class BlowingDetect
    {
        /// <summary>
        /// The half of IBitChanged that BlowingDetect.cs lacks, as 016's copy of the class has it.
        /// </summary>
        partial class IBitChanged
        {
            public bool Update(DateTime dt, bool status, out DateTime dtmid)
            {
                dtmid = dt;
                switch (state)
                {
                    case STATE.WAIT_FOR_RISING_EDGE:
                        if (status)
                        {
                            dt_rising = dt;
                            state = STATE.WAIT_FOR_FALLING_EDGE;
                        }
                        break;
                    case STATE.WAIT_FOR_FALLING_EDGE:
                        if (!status)
                        {
                            dt_falling = dt;
                            // With twice at zero, one pulse is a mark: a rise at 10.0 and a fall
                            // at 10.2 return true on the falling sample.
                            if (twice.TotalSeconds == 0)
                            {
                                dtmid = GetMid();
                                state = STATE.WAIT_FOR_RISING_EDGE;
                                return true;
                            }
                            state = STATE.WAIT_FOR_TWICE_RISING_EDGE;
                        }
                        break;
                    case STATE.WAIT_FOR_TWICE_RISING_EDGE:
                        TimeSpan d = dt - dt_falling;
                        // The timeout is checked before status. With twice at 0.5 s and a fall at
                        // 10.2, a sample at 10.8 returns true as a single pulse even if it is
                        // high, and that high sample does not start a new pulse.
                        if (d > twice)
                        {
                            dtmid = GetMid();
                            state = STATE.WAIT_FOR_RISING_EDGE;
                            return true;
                        }
                        if (status)
                            state = STATE.WAIT_FOR_TWICE_FALLING_EDGE;
                        break;
                    case STATE.WAIT_FOR_TWICE_FALLING_EDGE:
                        if (!status)
                        {
                            // The second fall does not overwrite dt_falling, so dt_rising and
                            // dt_falling keep the first pulse's times.
                            dtmid = GetMid();
                            state = STATE.WAIT_FOR_RISING_EDGE;
                            return true;
                        }
                        break;
                }
                return false;
            }
        }
    }
}
