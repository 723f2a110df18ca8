/*
 * Checks heater faults on a HeatCell from a one-second poll callback, comparing the heat pattern
 * the cell applies with the externally set HasElectricity flag. When idle, it watches the cell's
 * current heats: with all channels at zero, current raises ShortCircuit; with any channel on, a
 * lasting lack of current raises PowerOff. Setting Enable to true starts a stepwise self-test: all
 * heaters off, all heaters at 30, each heater alone at 100 to mark open channels in Bads, then
 * heaters in pairs to clear false marks. Clearing Enable stops the test, turns the heaters off and
 * saves Bads to bads.xml, which is reloaded on start-up and whenever ChannelCnt changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using FObjBase;
using LANROTEC.FeedbackRenZiJia.Common;
using LANROTEC.FeedbackRenZiJia.IService;

namespace LANROTEC.FeedbackRenZiJia.Server
{
    class HeatCheck : IHeatCheck , INotifyPropertyChanged
    {
        /// <summary>
        /// Number of polls between applying a heat pattern and reading HasElectricity, giving the
        /// hardware time to respond.
        /// </summary>
        const int HEAT_WAIT = 3;
        HeatCell mHeatCell;

        bool _Has;
        bool _Enable;
        bool _HasElectricity;
        int _CheckNo;
        int _CheckStep;
        bool[] _Bads;
        bool _ShortCircuit;
        bool _PowerOff;
        bool _OpenCircuit;

        public bool Has
        {
            get { return _Has; }
            set
            {
                if (_Has != value)
                {
                    _Has = value;
                    NotifyPropertyChanged("Has");
                }
            }
        }

        public bool Enable
        {
            get { return _Enable; }
            set
            {
                if (_Enable != value)
                {
                    _Enable = value;
                    NotifyPropertyChanged("Enable");
                }
            }
        }

        public bool HasElectricity
        {
            get { return _HasElectricity; }
            set
            {
                if (_HasElectricity != value)
                {
                    _HasElectricity = value;
                    NotifyPropertyChanged("HasElectricity");
                }
            }
        }

        public int CheckNo
        {
            get { return _CheckNo; }
            set
            {
                if (_CheckNo != value)
                {
                    _CheckNo = value;
                    NotifyPropertyChanged("CheckNo");
                }
            }
        }

        public int CheckStep
        {
            get { return _CheckStep; }
            set
            {
                if (_CheckStep != value)
                {
                    _CheckStep = value;
                    NotifyPropertyChanged("CheckStep");
                }
            }
        }

        /// <summary>
        /// Raises a change only when a new array is assigned; code that writes elements in place
        /// calls NotifyPropertyChanged("Bads") itself.
        /// </summary>
        public bool[] Bads
        {
            get { return _Bads; }
            set
            {
                if (_Bads != value)
                {
                    _Bads = value;
                    NotifyPropertyChanged("Bads");
                }
            }
        }

        public bool ShortCircuit
        {
            get { return _ShortCircuit; }
            set
            {
                if (_ShortCircuit != value)
                {
                    _ShortCircuit = value;
                    NotifyPropertyChanged("ShortCircuit");
                }
            }
        }

        public bool PowerOff
        {
            get { return _PowerOff; }
            set
            {
                if (_PowerOff != value)
                {
                    _PowerOff = value;
                    NotifyPropertyChanged("PowerOff");
                }
            }
        }

        public bool OpenCircuit
        {
            get { return _OpenCircuit; }
            set
            {
                if (_OpenCircuit != value)
                {
                    _OpenCircuit = value;
                    NotifyPropertyChanged("OpenCircuit");
                }
            }
        }

        #region Command
        /// <summary>
        /// Registers the poll before Bads exists, so Init(HeatCell) must be called before any poll
        /// fires. Init() must come before Load(), because Load writes into a Bads array sized to
        /// ChannelCnt.
        /// </summary>
        public void Init(HeatCell heatCell)
        {
            this.mHeatCell = heatCell;

            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.ADD, this.OnPoll, TimeSpan.FromSeconds(1));
            Init();
            Load();
            mHeatCell.PropertyChanged += mHeatCell_PropertyChanged;
            this.PropertyChanged += HeatCheck_PropertyChanged;
        }

        /// <summary>
        /// Runs synchronously, so when OnPoll_Check sets Enable to false, Stop has already switched
        /// to IDLE and saved before the poll returns.
        /// </summary>
        private void HeatCheck_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Enable")
            {
                if (Enable) Start();
                else Stop();
            }
        }

        /// <summary>
        /// A new channel count resizes Bads, which drops the current marks, and then reloads the
        /// saved ones.
        /// </summary>
        void mHeatCell_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ChannelCnt")
            {
                Init();
                Load();
            }
        }
        void Init()
        {
            Bads = new bool[this.mHeatCell.ChannelCnt];
            OpenCircuit = false;
            PowerOff = false;
            ShortCircuit = false;
        }
        /// <summary>
        /// Clears the marks loaded from bads.xml, so each self-test starts with no channel flagged
        /// bad.
        /// </summary>
        void Start()
        {
            checkMode = CHECK_MODE.CHECK_EVERYONE;
            CheckStep = 0;
            counter = 0;
            Array.Clear(Bads, 0, Bads.Count());
            NotifyPropertyChanged("Bads");
            OpenCircuit = false;
            PowerOff = false;
            ShortCircuit = false;
        }
        /// <summary>
        /// Turns every heater off by clearing the pre-heats and applying them. It then persists the
        /// marks found by the test.
        /// </summary>
        void Stop()
        {
            checkMode = CHECK_MODE.IDLE;
            mHeatCell.ClearPreHeats();
            mHeatCell.HeatApply();
            Save();
        }
        /// <summary>
        /// A nonzero entry in the file marks a channel bad. Channels past the end of the file are
        /// set to good, and extra file entries are ignored. If the file gives no array, Bads keeps
        /// its current values.
        /// </summary>
        void Load()
        {
            string filename = "bads.xml";
            FeedbackHeatsMark mark = FeedbackHeatsMark.Load(filename);
            if (mark != null && mark.heats != null)
            {
                for (int i = 0; i < Bads.Count(); i++)
                {
                    if (i < mark.heats.Count()) Bads[i] = mark.heats[i] == 0? false:true;
                    else Bads[i] = false;
                }
                NotifyPropertyChanged("Bads");
                OpenCircuit = Bads.Any(b => b);
            }
        }
        void Save()
        {
            string filename = "bads.xml";

            FeedbackHeatsMark mark = new FeedbackHeatsMark();
            mark.heats = Bads.Select(b => b ? 1: 0).ToArray();
            mark.Save(filename);
        }
        #endregion

        #region
        enum CHECK_MODE
        {
            IDLE = 0,
            CHECK_ZERO,
            CHECK_NOZERO,
            CHECK_EVERYONE,
        };
        CHECK_MODE checkMode = CHECK_MODE.IDLE;
        int counter = 0;

        private void OnPoll()
        {
            // Only the self-test has its own handler; IDLE, CHECK_ZERO and CHECK_NOZERO all go to
            // the normal watch.
            switch (checkMode)
            {
                case CHECK_MODE.CHECK_EVERYONE:
                    OnPoll_Check();
                    break;
                default:
                    OnPoll_Normal();
                    break;
            }
        }

        private void OnPoll_Normal()
        {
            // The normal watch does nothing unless Has is set; the self-test does not check Has.
            if (!Has) return;

            //加热器无功率
            if (mHeatCell.Heats.All(h => h == 0))
            {
                // Switching between the zero and nonzero branches restarts the counter, so each
                // count covers only one continuous state.
                if (checkMode != CHECK_MODE.CHECK_ZERO)
                {
                    checkMode = CHECK_MODE.CHECK_ZERO;
                    counter = 0;
                }

                counter++;
                // The flag is updated on every sixth poll while all heats stay zero, and it takes
                // the current reading from that poll.
                if (counter > 5)
                {
                    counter = 0;
                    if (HasElectricity) //有电流还原
                    {
                        ShortCircuit = true;
                    }
                    else ShortCircuit = false;
                }
            }
            //加热器有功率
            else
            {
                if (checkMode != CHECK_MODE.CHECK_NOZERO)
                {
                    checkMode = CHECK_MODE.CHECK_NOZERO;
                    counter = 0;
                }

                // Any poll with current resets the count, so PowerOff needs an unbroken run
                // without current.
                if (HasElectricity)
                {
                    counter = 0;
                    PowerOff = false;
                }
                else
                {
                    counter++;
                    // HEAT_WAIT*2+1 is 7, so PowerOff is set on the eighth consecutive poll
                    // without current.
                    if (counter > HEAT_WAIT*2 + 1)
                    {
                        this.PowerOff = true;
                        counter = 0;
                    }
                }
            }
        }

        private void OnPoll_Check()
        {

            switch (CheckStep)
            {
                // Step 0 turns all heaters off on the first poll and reads current on the poll
                // when counter reaches HEAT_WAIT. Current with nothing heating flags ShortCircuit
                // and ends the test.
                case 0: //全不加热检查短路情况  Step : 5 - 6 
                    if (counter == 0)
                    {
                        mHeatCell.ClearPreHeats();
                        mHeatCell.HeatApply();
                        counter++;
                    }
                    else if (counter < HEAT_WAIT)
                    {
                        counter++;
                    }
                    else
                    {
                        if (HasElectricity) //有电流还原
                        {
                            ShortCircuit = true;
                            this.Enable = false;
                        }
                        else
                        {
                            CheckStep++;
                            counter = 0;
                        }
                    }
                    break;
                // Step 1 heats every channel at 30. Current seen on any waiting poll moves on to
                // step 2 at once. If none arrives by HEAT_WAIT, PowerOff is flagged and the test
                // ends.
                case 1: //30%加热,检查错误、是否有电    Step : 1 - 4,  6 只实际动作一次。
                    if (counter == 0)
                    {
                        mHeatCell.ModifyPreHeats(getAllHeat_30(mHeatCell.ChannelCnt));
                        mHeatCell.HeatApply();
                        counter++;
                    }
                    else if (counter < HEAT_WAIT)
                    {
                        if (HasElectricity)
                        {
                            this.CheckStep++;
                            counter = 0;
                            break;
                        }
                        counter++;
                    }
                    else
                    {
                        PowerOff = true;
                        this.Enable = false; //检查App发送关闭
                    }
                    break;
                // Step 2 heats one channel at a time at 100; CheckNo is 1-based, so channel
                // CheckNo-1 is the one heated. Each reading either marks that channel bad or
                // leaves it as it is, and then the next channel is applied.
                case 2: //100% 加热，逐个检查电流        Step : 7 - 12, 下标为 0 - n
                    if (counter == 0)
                    {
                        CheckNo = 1;
                        mHeatCell.ModifyPreHeats(getSingleHeat_100(mHeatCell.ChannelCnt, CheckNo - 1));
                        mHeatCell.HeatApply(); counter = 1;
                    }
                    else if (counter < HEAT_WAIT)
                    {
                        counter++;
                    }
                    else
                    {
                        if (!HasElectricity)
                        {
                            Bads[CheckNo - 1] = true;
                            NotifyPropertyChanged("Bads");
                            OpenCircuit = true;
                        }

                        if (CheckNo < mHeatCell.ChannelCnt)
                        {
                            CheckNo++;
                            mHeatCell.ModifyPreHeats(getSingleHeat_100(mHeatCell.ChannelCnt, CheckNo - 1));
                            mHeatCell.HeatApply(); counter = 1;
                        }
                        else
                        {
                            int bads_cnt = Bads.Count(b => b);
                            // Step 3 pairs candidates and reads maybeIdx[1], so it needs at least
                            // two marked channels; with zero or one, the marks stand and the test
                            // ends.
                            if (bads_cnt < 2)
                            {
                                this.Enable = false;
                                break;
                            }

                            CheckStep++; counter = 0;
                        }
                    }
                    break;
                // Step 3 collects the marked indices. It heats the first two together to see
                // whether current flows when a pair is heated.
                case 3: //成对加热,错误最大为2.      Step : 13 - 19
                    if (counter == 0)
                    {
                        HalfIdx = -1;
                        maybeIdx.Clear();
                        for (int i = 0; i < Bads.Count(); i++)
                        {
                            if (Bads[i]) { maybeIdx.Add(i); }
                        }
                        CheckNo = maybeIdx.First() + 1;
                        mHeatCell.ModifyPreHeats(getSingleHeat_100(mHeatCell.ChannelCnt, new[] { maybeIdx[0], maybeIdx[1] }));
                        mHeatCell.HeatApply(); counter = 1;
                    }
                    else if (counter < HEAT_WAIT)
                    {
                        counter++;
                    }
                    else
                    {
                        if (!HasElectricity)
                        {
                            // Before any pair has passed, a pair with no current keeps both marks
                            // and the next two candidates are tried. The test ends when fewer than
                            // two remain.
                            if (HalfIdx < 0)
                            {
                                maybeIdx.RemoveRange(0, 2);
                                if (!(maybeIdx.Count() > 1))
                                {
                                    this.Enable = false; 
                                    break; 
                                }
                            }
                            else
                            {
                                // Once a good partner exists, a candidate that draws no current
                                // with it keeps its mark.
                                maybeIdx.RemoveAt(0);
                                if (maybeIdx.Count() == 0)
                                {
                                    this.Enable = false; 
                                    break; 
                                }
                            }

                            //还有候选者, 继续!
                            CheckNo = maybeIdx[0] + 1;
                            // Example with marks at 3, 7, 9: if the pair (3,7) passed, HalfIdx is
                            // 3 and the next test is (9,3); if it failed, only 9 remains and the
                            // test ends.
                            int idx = HalfIdx >= 0 ? HalfIdx : maybeIdx[1];
                            mHeatCell.ModifyPreHeats(getSingleHeat_100(mHeatCell.ChannelCnt, new[] { maybeIdx[0], idx}));
                            mHeatCell.HeatApply(); counter = 1;
                        }
                        else
                        {
                            if (HalfIdx < 0)
                            {
                                // Current with the first pair clears both marks. The first of the
                                // two then becomes HalfIdx, the partner paired with every later
                                // candidate.
                                Bads[maybeIdx[0]] = false;
                                Bads[maybeIdx[1]] = false;
                                HalfIdx = maybeIdx[0];
                                maybeIdx.RemoveRange(0, 2);
                            }
                            else
                            {
                                Bads[maybeIdx[0]] = false;
                                maybeIdx.RemoveAt(0);
                            }
                            NotifyPropertyChanged("Bads");
                            OpenCircuit = Bads.Any(b => b);
                            //成功! 
                            if (!(maybeIdx.Count() > 0))
                            {
                                this.Enable = false;
                                break;
                            }
                            CheckNo = maybeIdx[0] + 1;
                            mHeatCell.ModifyPreHeats(getSingleHeat_100(mHeatCell.ChannelCnt, new int[] { maybeIdx[0], HalfIdx }));
                            mHeatCell.HeatApply(); counter = 1;
                        }

                    }
                    break;
                default: break;
            }
            
        }

        /// <summary>
        /// Is -1 until a pair draws current, then holds the index of a channel that is paired with
        /// each remaining candidate.
        /// </summary>
        int HalfIdx;
        /// <summary>
        /// Indices still under test in step 3; entries are removed from the front as each test
        /// resolves.
        /// </summary>
        private List<int> maybeIdx = new List<int>();

        /// <summary>
        /// Heats only the listed channels at 100: channelcnt 4 with indices {1,3} gives
        /// [0,100,0,100].
        /// </summary>
        private int[] getSingleHeat_100(int channelcnt, params int[] index)
        {
            int[] heats = new int[channelcnt];
            Array.Clear(heats, 0, heats.Count());
            foreach (int i in index) heats[i] = 100;
            return heats;
        }
        private int[] getSingleHeat_100(int channelcnt, int index)
        {
            int[] heats = new int[channelcnt];
            Array.Clear(heats, 0, heats.Count());
            heats[index] = 100;
            return heats;
        }
        /// <summary>
        /// Every channel at 30, used by step 1 to confirm that current flows at all.
        /// </summary>
        int[] getAllHeat_30(int channelcnt)
        {
            int[] heats = new int[channelcnt];
            for (int i = 0; i < heats.Count(); i++)
            {
                heats[i] = 30;
            }
            return heats;
        }
        #endregion
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }

        #endregion
    }
}
