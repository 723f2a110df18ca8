/*
 * Runs closed-loop heating control: thickness frames from the renzijia data event go into
 * mHeatBuf, each paired with the heat setting from mHeatChanged that was in force one transport
 * delay earlier, and mHeatCell turns them into new heats that Output clamps and writes to hmi.
 * Interlocks on PLC connection, fan, circuit faults and film velocity turn auto mode and the check
 * off, stop heating and raise warnings through mWarning. The constructor creates hmi, loads
 * settings and sizes the buffers, and Init must then be called to attach renzijia and bDetect and
 * to install the warning handlers. Settings persist in feedback.xml, and heat profiles persist as
 * per-product files in the feedbackheats folder.
 */
using LANROTEC.FeedbackRenZiJia.Common;
using LANROTEC.FeedbackRenZiJia.IService;
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.Server;
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Blowing.Client;
using LANROTEC.Thick.Blowing.IService;
using FObjBase;
using Misc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using LanrotecData_FeedbackHeat = LANROTEC.FeedbackRenZiJia.Common.LanrotecData_FeedbackHeat;
using ERRNO = LANROTEC.OBJComponents.Common.ERRNO;
using ERR_STATE = LANROTEC.OBJComponents.Common.ERR_STATE;
using ERRNOs = LANROTEC.FeedbackRenZiJia.Common.ERRNOs;

namespace LANROTEC.FeedbackRenZiJia.Server
{
   public class FeedbackHeat : IFeedbackHeat, INotifyPropertyChanged, Misc.ISaveToXml
   {
      /// <summary>
      /// Marks passed to PollModule together with this object; MARKNO_LOAD tags the one-shot reload
      /// after a channel change and MARKNO_DELAY_ISCONNECTED tags the connection-warning
      /// registration.
      /// </summary>
      const int MARKNO_SAVE = 1;
      const int MARKNO_LOAD = 2;
      const int MARKNO_DELAY_ISCONNECTED = 3;
      /// <summary>
      /// Registers HeatCell and HeatBuf with SaveToXmlHepler once per type, before any instance can
      /// load or save.
      /// </summary>
      static FeedbackHeat()
      {
         SaveToXmlHepler.Regist(typeof(HeatCell));
         SaveToXmlHepler.Regist(typeof(HeatBuf));
      }

      #region 核心
      /// <summary>
      /// 是否自动加热
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private bool mIsAuto = false;
      /// <summary>
      /// While true, Add calls mHeatCell.Auto() for frames that match the newest heat entry;
      /// turning it on disables mHeatCheck, and enabling the check turns it off, so the two never
      /// stay on together.
      /// </summary>
      public bool IsAuto
      {
         get { return mIsAuto; }
         set
         {
            if (mIsAuto == value) return;
            mIsAuto = value;
            NotifyPropertyChanged("IsAuto");
         }
      }

      /// <summary>
      /// 延时
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private int mDelay = 10;
      /// <summary>
      /// Seconds added to the film transit time in UpdateTotalDelay; a change recomputes
      /// mHeatBuf.Delay.
      /// </summary>
      public int Delay
      {
         get { return mDelay; }
         set
         {
            if (mDelay == value) return;
            mDelay = value;
            NotifyPropertyChanged("Delay");
         }
      }

      /// <summary>
      /// 此机台是否有循环检测机构
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private bool mHasCheck = false;
      /// <summary>
      /// Bound onto mHeatCheck.Has; while true and HasFan is false, heat applies are refused, the
      /// check cannot be enabled and heating is stopped.
      /// </summary>
      public bool HasCheck
      {
         get { return mHasCheck; }
         set
         {
            if (mHasCheck == value) return;
            mHasCheck = value;
            NotifyPropertyChanged("HasCheck");
         }
      }

      /// <summary>
      /// 步长(调整间隔)
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private int mStep = 5;
      public int Step
      {
         get { return mStep; }
         set
         {
            if (mStep == value) return;
            mStep = value;
            NotifyPropertyChanged("Step");
         }
      }

      /// <summary>
      /// 有多少通道
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private int mChannelCnt = 44;
      /// <summary>
      /// Bound from renzijia in Init; a change rebuilds every buffer through InitBuf and then
      /// reloads the last saved heats.
      /// </summary>
      public int ChannelCnt
      {
         get { return mChannelCnt; }
         protected set
         {
            if (mChannelCnt == value) return;
            mChannelCnt = value;
            NotifyPropertyChanged("ChannelCnt");
         }
      }

      /// <summary>
      /// 有多少个螺栓
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private int mNBolts = 88;
      /// <summary>
      /// Frames reaching Add must have exactly this many values; a change rebuilds the buffers.
      /// </summary>
      public int NBolts
      {
         get { return mNBolts; }
         protected set
         {
            if (mNBolts == value) return;
            mNBolts = value;
            NotifyPropertyChanged("NBolts");
         }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private string mHeatsProductName = "default";
      /// <summary>
      /// Set by SaveHeats and LoadHeatsFile and persisted, so the last product name survives a
      /// restart.
      /// </summary>
      public string HeatsProductName
      {
         get { return mHeatsProductName; }
         protected set
         {
            if (string.Equals(mHeatsProductName, value, StringComparison.Ordinal)) return;
            mHeatsProductName = value;
            NotifyPropertyChanged("HeatsProductName");
         }
      }

      /// <summary>
      /// 是否成功连接到PLC
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private bool mIsConnectedWithPLC = false;
      /// <summary>
      /// Driven by hmi.Errno in hmi_PropertyChanged; losing it disables both the check and auto
      /// mode.
      /// </summary>
      public bool IsConnectedWithPLC
      {
         get { return mIsConnectedWithPLC; }
         set
         {
            if (mIsConnectedWithPLC == value) return;
            mIsConnectedWithPLC = value;
            NotifyPropertyChanged("IsConnectedWithPLC");
         }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private DateTime mLastChangedTime = DateTime.MinValue;
      /// <summary>
      /// Bound one way from mHeatChanged.Last.
      /// </summary>
      public DateTime LastChangedTime
      {
         get { return mLastChangedTime; }
         set
         {
            if (DateTime.Equals(mLastChangedTime, value)) return;
            mLastChangedTime = value;
            NotifyPropertyChanged("LastChangedTime");
         }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private int[] mCurrs = null;
      /// <summary>
      /// 加热电流总和
      /// </summary>
      public int[] Currs
      {
         get { return mCurrs; }
         set
         {
            // object.Equals compares arrays by reference, so the in-place element updates in
            // hmi_PropertyChanged never pass through here and must raise the notification
            // themselves.
            if (object.Equals(mCurrs, value)) return;
            mCurrs = value;
            NotifyPropertyChanged("Currs");
         }
      }

      /// <summary>
      /// Reads straight through to mHeatCheck; the change notification is forwarded by the
      /// constructor's handler on mHeatCheck.
      /// </summary>
      public bool[] Bads
      {
         get
         {
            return mHeatCheck.Bads;
         }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private bool mHasFan = false;
      /// <summary>
      /// 是否有风机
      /// </summary>
      public bool HasFan
      {
         // Bound from hmi.HasFan in the constructor.
         get { return mHasFan; }
         set
         {
            if (mHasFan == value) return;
            mHasFan = value;
            NotifyPropertyChanged("HasFan");
         }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private bool mHasElectricity = false;
      /// <summary>
      /// Bound from hmi.HasElectricity, which is also bound onto mHeatCheck.
      /// </summary>
      public bool HasElectricity
      {
         get { return mHasElectricity; }
         set
         {
            if (mHasElectricity == value) return;
            mHasElectricity = value;
            NotifyPropertyChanged("HasElectricity");
         }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private bool mHasFilmVelocity = false;
      /// <summary>
      /// 是否有速度
      /// </summary>
      public bool HasFilmVelocity
      {
         // Recomputed on every FilmVelocity change as FilmVelocity > 3.
         get { return mHasFilmVelocity; }
         set
         {
            if (mHasFilmVelocity == value) return;
            mHasFilmVelocity = value;
            NotifyPropertyChanged("HasFilmVelocity");
         }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private bool mHasCheckFilmVelocity = false;
      /// <summary>
      /// 对薄膜速度的监测
      /// </summary>
      public bool HasCheckFilmVelocity
      {
         // When true, losing film velocity stops heating and turns auto off.
         get { return mHasCheckFilmVelocity; }
         set
         {
            if (mHasCheckFilmVelocity == value) return;
            mHasCheckFilmVelocity = value;
            NotifyPropertyChanged("HasCheckFilmVelocity");
         }
      }
      #endregion

      #region 检测
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private int mCheckNo = -2;
      /// <summary>
      /// Bound one way from mHeatCheck.CheckNo.
      /// </summary>
      public int CheckNo
      {
         get { return mCheckNo; }
         set
         {
            if (mCheckNo == value) return;
            mCheckNo = value;
            NotifyPropertyChanged("CheckNo");
         }
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private bool mCheckEnable = false;
      /// <summary>
      /// Bound two-way with mHeatCheck.Enable, so writing it can be vetoed by
      /// mHeatCheck_PropertyChanged.
      /// </summary>
      public bool CheckEnable
      {
         get { return mCheckEnable; }
         set
         {
            if (mCheckEnable == value) return;
            mCheckEnable = value;
            NotifyPropertyChanged("CheckEnable");
         }
      }
      /// <summary>
      /// Last hmi.CurrUpdate counter value seen; currents are re-read only when the counter differs
      /// from it.
      /// </summary>
      ushort CurrsUpdate = 0;
      #endregion

      IPLCLink hmi;
      IBlowing renzijia;
      IBlowingDetect mBDetect;
      public WarningSystem mWarning;

      /// <summary>
      /// mHeatCell holds the heats and pending pre-heats, mHeatChanged the history of applied heats
      /// used for undo and delay lookup, and mHeatBuf the thickness frames.
      /// </summary>
      public HeatCell mHeatCell = new HeatCell();
      HeatChanged mHeatChanged = new HeatChanged();
      public HeatBuf mHeatBuf = new HeatBuf();
      HeatCheck mHeatCheck = new HeatCheck();
      public SnapShotBuf mSnapShotBuf = new SnapShotBuf();
      /// <summary>
      /// Load runs before the own PropertyChanged handler is attached, so loaded values such as
      /// Delay do not trigger UpdateTotalDelay or InitBuf yet.
      /// </summary>
      public FeedbackHeat(ushort hmiPort)
      {

         hmi = new HMI(hmiPort);
         hmi.PropertyChanged += new PropertyChangedEventHandler(hmi_PropertyChanged);
         BindingOperations.SetBinding(hmi, "HasElectricity", this, "HasElectricity");
         BindingOperations.SetBinding(hmi, "HasFan", this, "HasFan");
         Load();
         InitBuf();
         mWarning = new WarningSystem();

         PropertyChanged += new PropertyChangedEventHandler(FeedbackHeat_PropertyChanged);

         mHeatCell.Init(mHeatBuf);
         // Returning false refuses a heat apply while the machine has a check but no fan.
         mHeatCell.PreHeatApplyEvent = (c) =>
         {
            if (HasCheck && !HasFan) return false;
            return true;
         };
         // Applies made while the check runs are not recorded; otherwise heats are written to the
         // last-record file and appended to history, and UndoIdx points at the newest entry, e.g.
         // three items give 2.
         mHeatCell.AfterHeatApplyEvent += (c) =>
         {
            if (mHeatCheck.Enable) return;
            SaveHeatsLast();
            mHeatChanged.Add(mHeatCell.Heats);
            UndoIdx = mHeatChanged.mItem.Count() - 1;
         };
         // Clearing offsets resets the undo position to the newest history entry.
         mHeatCell.AfterClearOffsetsEvent += (c) =>
         {
            UndoIdx = mHeatChanged.mItem.Count() - 1;//重置撤消；
         };
         mHeatCell.PropertyChanged += new PropertyChangedEventHandler(mHeatCell_PropertyChanged);
         // Kp is kept equal in both directions between mHeatCell and mHeatBuf.
         BindingOperations.SetBinding(mHeatCell, "Kp", mHeatBuf, "Kp", BindingOperations.BindingMode.TwoWay);
         if (!System.IO.Directory.Exists("feedbackheats"))
         {
            System.IO.Directory.CreateDirectory("feedbackheats");
         }

         #region mHeatChanged
         BindingOperations.SetBinding(mHeatChanged, "Last", this, "LastChangedTime");
         #endregion

         #region mHeatCheck
         mHeatCheck.Init(mHeatCell);
         mHeatCheck.PropertyChanged += new PropertyChangedEventHandler(mHeatCheck_PropertyChanged);
         BindingOperations.SetBinding(hmi, "HasElectricity", mHeatCheck, "HasElectricity");
         BindingOperations.SetBinding(this, "HasCheck", mHeatCheck, "Has");
         BindingOperations.SetBinding(mHeatCheck, "Enable", this, "CheckEnable", BindingOperations.BindingMode.TwoWay);
         BindingOperations.SetBinding(mHeatCheck, "CheckNo", this, "CheckNo");
         // Re-raises Bads so that listeners of this object see mHeatCheck's changes.
         mHeatCheck.PropertyChanged += new PropertyChangedEventHandler((s, e) =>
         {
            if (e.PropertyName == "Bads")
            {
               NotifyPropertyChanged("Bads");
            }
         });
         #endregion

      }

      /// <summary>
      /// Vetoes enabling the check without a PLC connection, or with HasCheck set and no fan, by
      /// writing Enable back to false; an accepted enable turns auto mode off. The write-back
      /// re-enters this handler but takes no branch, because Enable is then false.
      /// </summary>
      private void mHeatCheck_PropertyChanged(
          object sender,
          PropertyChangedEventArgs e)
      {
         if (e.PropertyName == "Enable")
         {
            if (mHeatCheck.Enable)
            {
               if (!(IsConnectedWithPLC))
               {
                  mHeatCheck.Enable = false;
               }
               else if (HasCheck && (!HasFan))
               {
                  mHeatCheck.Enable = false;
               }
               else
               {
                  IsAuto = false;
               }
            }
         }
      }

      private void InitError()
      {

         #region 通讯报警
         // Registered with PollModule using a TimeSpan of three seconds under this object and
         // MARKNO_DELAY_ISCONNECTED; once bound, each IsConnectedWithPLC change sets the
         // PLC-disconnected warning to NORMAL or ALARM.
         PollModule.Current.Poll_Config(
             PollModule.POLL_CONFIG.POLL_NORMAL,
             () =>
             {
                BindingOperations.SetBinding(
                    this,
                    "IsConnectedWithPLC",
                    () =>
                    {
                       var state = IsConnectedWithPLC ? ERR_STATE.NORMAL : ERR_STATE.ALARM;
                       var err = ERRNOs.ERRNO_PLC_DISCONNECTED;
                       this.mWarning.Add(err.Code, err.Descrption, state);
                    });
             }
             , TimeSpan.FromSeconds(3), true, false, this, MARKNO_DELAY_ISCONNECTED, true);
         #endregion

         #region 禁止循环情况
         //禁止循环时
         this.PropertyChanged += ((s, e) =>
         {
            // When HasCheck is turned off, the fan and circuit warnings are forced to NORMAL,
            // since they are no longer monitored; a fan change is reported only while HasCheck is
            // set.
            if (e.PropertyName == "HasCheck")
            {
               if (!this.HasCheck)
               {
                  foreach (
                      var err in
                      new ERRNO[] {
                      ERRNOs.ERRNO_NO_FAN,
                      ERRNOs.ERRNO_OPEN_CIRCUIT,
                      ERRNOs.ERRNO_SHORT_CIRCUIT,
                      ERRNOs.ERRNO_POWER_OFF
                      }
                      )
                  {
                     mWarning.Add(err.Code, err.Descrption, ERR_STATE.NORMAL);
                  }


               }
            }
            else if (e.PropertyName == "HasFan")
            {
               if (this.HasCheck)
               {
                  ERR_STATE state = HasFan ? ERR_STATE.NORMAL : ERR_STATE.ALARM;
                  var err = ERRNOs.ERRNO_NO_FAN;
                  mWarning.Add(err.Code, err.Descrption, state);
               }
            }
         });

         // Maps mHeatCheck property names to warning codes; a true value becomes ALARM and false
         // becomes NORMAL, and this is reported only while HasCheck is set.
         Dictionary<string, ERRNO> error_property = new Dictionary<string, ERRNO>();
         error_property.Add("OpenCircuit", ERRNOs.ERRNO_OPEN_CIRCUIT);
         error_property.Add("ShortCircuit", ERRNOs.ERRNO_SHORT_CIRCUIT);
         error_property.Add("PowerOff", ERRNOs.ERRNO_POWER_OFF);

         //未报fan 出现循环报警时
         this.mHeatCheck.PropertyChanged += ((s, e) =>
         {
            if (this.HasCheck)
            {
               if (error_property.ContainsKey((e.PropertyName)))
               {
                  // The cast assumes every mapped mHeatCheck property is a bool.
                  ERR_STATE state = (bool)PropertiesManager.GetValue(mHeatCheck, e.PropertyName) ? 
                                          ERR_STATE.ALARM : 
                                          ERR_STATE.NORMAL;
                  var err = error_property[e.PropertyName];
                  mWarning.Add(err.Code, err.Descrption, state);
               }
            }
         });
         #endregion
         #region 禁止检测薄膜速度情况
         //禁止速度监测时
         this.PropertyChanged += ((s, e) =>
         {
            // Mirrors the fan logic: disabling velocity monitoring clears the no-velocity warning,
            // and a velocity change is reported only while monitoring is on.
            if (e.PropertyName == "HasCheckFilmVelocity")
            {
               if (!this.HasCheckFilmVelocity)
               {
                  var err = ERRNOs.ERRNO_NO_VELOCITY;
                  mWarning.Add(err.Code, err.Descrption, ERR_STATE.NORMAL);
               }
            }
            else if (e.PropertyName == "HasFilmVelocity")
            {
               if (this.HasCheckFilmVelocity)
               {
                  ERR_STATE state = HasFilmVelocity ? ERR_STATE.NORMAL : ERR_STATE.ALARM;
                  var err = ERRNOs.ERRNO_NO_VELOCITY;
                  mWarning.Add(err.Code, err.Descrption, state);
               }
            }
         });

         #endregion
      }

      /// <summary>
      /// 初始化数据缓冲区
      /// </summary>
      private void InitBuf()
      {
         // The ChannelCnt to ushort cast assumes a non-negative count. Currs is replaced with
         // zeros and the history is reset, so UndoIdx is recomputed. Runs from the constructor and
         // after every ChannelCnt or NBolts change.
         hmi.ChannelCnt = (ushort)ChannelCnt;
         Currs = new int[ChannelCnt];
         mHeatChanged.Init(ChannelCnt);
         mHeatBuf.Init(NBolts, ChannelCnt);
         mHeatCell.Init2(NBolts, ChannelCnt);

         UndoIdx = mHeatChanged.mItem.Count() - 1;//重置撤消；
         mSnapShotBuf.Init(NBolts, ChannelCnt);
      }

      void hmi_PropertyChanged(
          object sender,
          PropertyChangedEventArgs e)
      {
         // CurrUpdate acts as a change counter; only when it differs from CurrsUpdate are all
         // channels compared. For example, if channel 3 goes from 10 to 12, only Currs[3] is
         // written, and one notification plus one ModifyHeats with the whole array follow.
         if (e.PropertyName == "CurrUpdate")
         {
            if (hmi.CurrUpdate != CurrsUpdate)
            {
               CurrsUpdate = hmi.CurrUpdate;
               bool hasModify = false;
               for (int i = 0; i < ChannelCnt; i++)
               {
                  if (Currs[i] != hmi.GetCurr(i))
                  {
                     Currs[i] = hmi.GetCurr(i);
                     hasModify = true;
                  }
               }
               if (hasModify)
               {
                  NotifyPropertyChanged("Currs");
                  mHeatCell.ModifyHeats(Currs);
               }
            }
         }
         else if (e.PropertyName == "Errno")
         {
            // An Errno of -1 means disconnected; any other value counts as connected.
            if (hmi.Errno == -1)
               IsConnectedWithPLC = false; 
            else
            {
               IsConnectedWithPLC = true; 
            }
         }
      }

      private int test_index = 0;
      public int TestIndex
      {
         get
         {
            return test_index;
         }
         set
         {
            if (test_index != value)
            {
               test_index = value;
               NotifyPropertyChanged("TestIndex");
            }
         }
      }



      List<LanrotecData_FeedbackHeat> test_data = new List<LanrotecData_FeedbackHeat>();


      bool TestMode = false;
      public void Test()
      {
         TestMode = true;

         TestMode = false;
      }

      void mHeatCell_PropertyChanged(
          object sender,
          PropertyChangedEventArgs e)
      {
         // Every Heats change on mHeatCell is pushed to the PLC through Output.
         if (e.PropertyName == "Heats")
         {
            Output(mHeatCell.Heats.ToArray());
         }

      }

      void FeedbackHeat_PropertyChanged(
          object sender,
          PropertyChangedEventArgs e)
      {
         // After the buffers are rebuilt, the last saved heats are reloaded as pre-heats through a
         // one-shot poll tagged MARKNO_LOAD rather than inline.
         if (e.PropertyName == "ChannelCnt")
         {
            InitBuf();
            PollModule.Current.Poll_JustOnce(() =>
            {
               LoadHeatsLast();
            }, this, MARKNO_LOAD);
         }
         else if (e.PropertyName == "NBolts")
         {
            InitBuf();
         }
         else if (e.PropertyName == "Delay")
         {
            UpdateTotalDelay();
         }
         else if (e.PropertyName == "HasFan")
         {
            // Losing the fan on a machine with a check stops any heating at once.
            if (HasCheck && (!HasFan))
            {
               StopAnyHeating();
            }
         }
         else if (e.PropertyName == "IsAuto")
         {
            if (IsAuto)
            {
               mHeatCheck.Enable = false;
            }
         }
         else if (e.PropertyName == "IsConnectedWithPLC")
         {
            if (!IsConnectedWithPLC)
            {
               mHeatCheck.Enable = false;
               IsAuto = false;
            }
         }

      }
      /// <summary>
      /// Must be called after the constructor. Before it, mBDetect is null and UpdateTotalDelay
      /// does nothing; the NBolts and ChannelCnt bindings made here may rebuild the buffers, and
      /// InitError installs the warning handlers last.
      /// </summary>
      public void Init(
          DynArea dynarea,
          BlowingServiceClient renzijia,
          IBlowingDetect bDetect
          )
      {
         this.renzijia = renzijia;
         mBDetect = bDetect;
         // OrgBoltNo, RAngle and FilmLength are read when each event arrives, not taken from the
         // event.
         renzijia.DataEvent += new RenZiJiaDataEventHandler((s, e) =>
         {
            Add(e.Time, e.EndTime, e.Direction,
                e.RotatePeriod,
                e.RotationCnt,
                renzijia.OrgBoltNo,
                this.mBDetect.RAngle,
                mBDetect.FilmLength,
                e.Frame);
         });

         BindingOperations.SetBinding(renzijia, "NBolts", this, "NBolts");
         BindingOperations.SetBinding(renzijia, "ChannelCnt", this, "ChannelCnt");

         mBDetect.PropertyChanged += new PropertyChangedEventHandler(MBDetect_PropertyChanged);
         InitError();
      }

      private void MBDetect_PropertyChanged(
          object sender,
          PropertyChangedEventArgs e)
      {
         if (e.PropertyName == "FilmLength")
         {
            UpdateTotalDelay();
         }
         else if (e.PropertyName == "FilmVelocity")
         {
            UpdateTotalDelay();
            // Above 3 counts as moving; the delay calculation itself needs at least 10.
            HasFilmVelocity = mBDetect.FilmVelocity > 3;
            if (HasCheckFilmVelocity && (!HasFilmVelocity))
            {
               StopAnyHeating();
               IsAuto = false;
            }
         }
      }

      /// <summary>
      /// Turns auto off and applies with the pre-heats cleared. The earlier pre-heats are then
      /// restored as pending values without being applied, unless the check was running, in which
      /// case its pre-heats are dropped.
      /// </summary>
      void StopAnyHeating()
      {
         IsAuto = false;
         var presets = mHeatCell.PreHeats.ToArray();
         bool rollbackpresetes = true;
         if (mHeatCheck.Enable)
         {
            mHeatCheck.Enable = false;
            rollbackpresetes = false;
         }
         mHeatCell.ClearPreHeats();
         mHeatCell.HeatApply();
         if (rollbackpresetes)
            mHeatCell.ModifyPreHeats(presets);
      }
      void UpdateTotalDelay()
      {
         if (mBDetect == null)
            return;
         // Below a velocity of 10 the existing delay is kept.
         if (mBDetect.FilmVelocity < 10)
            return;//不生效
         //因为 时间单位 比较 大 用秒 精确
         int totalseconds =
             (int)(this.Delay + (mBDetect.FilmLength / mBDetect.FilmVelocity) * 60);
         int nowo =
             (int)(this.mHeatBuf.Delay.TotalSeconds);
         // Changes of 5 s or less are ignored to avoid churn; with a current 157 s a new 160 is
         // skipped, while 150 → 160 is applied.
         if (Math.Abs(totalseconds - nowo) > 5)
         {
            this.mHeatBuf.Delay = TimeSpan.FromSeconds(totalseconds);
         }

      }
      /// <summary>
      /// 输出控制
      /// </summary>
      /// <param name="heats"></param>
      void Output(int[] heats)
      {
         // heats must hold at least ChannelCnt values; each one is clamped to 0..100, so -5
         // becomes 0 and 130 becomes 100.
         for (int pi = 0; pi < ChannelCnt; pi++)
         {
            int heat = heats[pi];
            if (heat < 0)
               heat = 0;
            else if (heat > 100)
               heat = 100;
            hmi.SetHeat(pi, (ushort)heat);
         }
         // Bumping HeatUpdate marks the new set; when it wraps to 0 it is set to 1.
         hmi.HeatUpdate += 1;
         if (hmi.HeatUpdate == 0)
         {
            hmi.HeatUpdate = 1;
         }
      }

      /// <summary>
      /// 更新厚度
      /// </summary>
      void Add(DateTime time,
          DateTime endtime,
          DIRECTION direction,
          TimeSpan period,
          int rotateCnt,
          int orgboltno,
          double rAngle,
          double filmLength,
          int[] frame)
      {
         // Frames of the wrong length are dropped, as are frames with more than half invalid
         // values, e.g. with 88 bolts 45 invalid values reject a frame while 44 do not.
         if (!(frame.Count() == NBolts))
            return;
         int nzeroCnt =
             frame.Count(_d => !MyBase.ISVALIDATA(_d));
         if (nzeroCnt > NBolts / 2)
            return;

         bool _IsLastItem = true;

         // Looks up the heats in force at time + period − delay, i.e. the setting whose effect
         // this frame shows; if that is not the newest entry, auto control is skipped because a
         // newer change has not yet reached the measurement.
         var hitem = mHeatChanged.Get(time + period - mHeatBuf.Delay);
         if (!(hitem == mHeatChanged.mItem.Last()))
         {
            _IsLastItem = false;
         }
         // The buffer gets the current auto-ONo state before Add; if Add leaves that mode and the
         // result is OK, the best OrgBoltNo is applied to renzijia when it differs, and IsAutoONo
         // is cleared.
         mHeatBuf.IsIntoAutoONo = mHeatCell.IsInAutoONo;

         bool isDone = mHeatBuf.Add(
             time,
             endtime,
             direction,
             period,
             rotateCnt,
             orgboltno,
             rAngle,
             filmLength,
             frame, hitem.Time, hitem.Heats);
         if (!(isDone))
         {
         }
         else
         {
            if (!(mHeatBuf.IsIntoAutoONo == mHeatCell.IsInAutoONo))
            {
               if (!(mHeatBuf.IsIntoAutoONo))
               {
                  if (mHeatBuf.AutoONoResult == EAutoONoResult.OK)
                  {
                     if (!(renzijia.OrgBoltNo == mHeatBuf.BestOrgBoltNo))
                     {
                        renzijia.OrgBoltNo = mHeatBuf.BestOrgBoltNo;
                        renzijia.Apply();
                     }
                  }
                  mHeatCell.IsAutoONo = false;
               }
            }
            //最后一条的信息 一般情况下 最接近 这次
            var last = mHeatBuf.mData.Last();
            mHeatCell.SetThickPercents(last.Thicks);

            if (IsAuto && _IsLastItem)
            {
               mHeatCell.Auto();
            }
         }
      }

      private bool Load()
      {
         // Reads the properties named in GetSavePropertyNames from feedback.xml in the working
         // directory.
         return SaveToXmlHepler.Load("feedback.xml", this);
      }
      private void Save()
      {
         SaveToXmlHepler.Save("feedback.xml", this);
      }

      private int undoidx = 0;
      /// <summary>
      /// Index into mHeatChanged.mItem of the current undo position; it is reset to the newest
      /// entry after each recorded apply, offset clear or buffer rebuild.
      /// </summary>
      public int UndoIdx
      {
         get { return undoidx; }
         protected set
         {
            if (undoidx == value)
               return;
            undoidx = value;
            NotifyPropertyChanged("UndoIdx");
         }
      }

      /// <summary>
      /// Steps back one entry and loads its heats as pre-heats only, without applying them; for
      /// example, UndoIdx 2 loads item 1 and becomes 1, and at 0 nothing happens.
      /// </summary>
      public void Undo()
      {
         var x = UndoIdx - 1;
         if (x < 0)
            return;
         if (!(x < mHeatChanged.mItem.Count()))
            return;
         mHeatCell.ModifyPreHeats(mHeatChanged.mItem[x].Heats);
         UndoIdx--;
      }


      /// <summary>
      /// Only persists the settings; heat values are not applied here.
      /// </summary>
      public void Apply()
      {
         Save();
      }

      private void SaveHeatsLast()
      {
         // One fixed file, overwritten after each recorded apply and read back by LoadHeatsLast.
         string last_file_path = System.IO.Path.Combine("feedbackheats", "最后记录.xml");
         var fbheat = new FeedbackHeatsMark();
         fbheat.heats = mHeatCell.Heats.ToArray();
         fbheat.Save(last_file_path);
      }
      private void LoadHeatsLast()
      {
         string last_file_path = System.IO.Path.Combine("feedbackheats", "最后记录.xml");
         var fbheat = FeedbackHeatsMark.Load(last_file_path);
         // A missing file or empty heats leave the pre-heats unchanged.
         if (fbheat != null && fbheat.heats != null)
         {
            mHeatCell.ModifyPreHeats(fbheat.heats);
         }
      }

      public void SaveHeats(string productname)
      {
         // The product name is used directly as the file name and any existing file is
         // overwritten.
         var file_path = System.IO.Path.Combine("feedbackheats", productname + ".xml");

         this.HeatsProductName = productname;
         var fbheat = new FeedbackHeatsMark();
         fbheat.heats = mHeatCell.Heats.ToArray();
         fbheat.Save(file_path);
      }

      public void GetHeatsFileList(AsyncCBHandler AsyncDelegate, object AsyncState)
      {
         System.IO.DirectoryInfo directory =
             new System.IO.DirectoryInfo("feedbackheats");
         List<string> list = new List<string>();
         if (directory.Exists)
         {
            foreach (var fi in
                directory.GetFiles()
                )
            {
               // The extension test is case-sensitive, and the last-record file is listed too,
               // since it sits in the same folder; the callback runs synchronously.
               if (System.IO.Path.GetExtension(fi.Name) == ".xml")
               {
                  list.Add(System.IO.Path.GetFileNameWithoutExtension(fi.Name));
               }
            }
         }

         AsyncDelegate(AsyncState, list);
      }

      public void DelHeatsFile(string productname)
      {
         var file_path = System.IO.Path.Combine("feedbackheats", productname + ".xml");
         // Deleting a product that has no file does nothing.
         if (System.IO.File.Exists(file_path))
            System.IO.File.Delete(file_path);
      }

      public void LoadHeatsFile(string productname)
      {
         var file_path = System.IO.Path.Combine("feedbackheats", productname + ".xml");

         // The name is set even when the file is missing; loaded heats become pre-heats only, not
         // applied.
         this.HeatsProductName = productname;
         var fbheat = FeedbackHeatsMark.Load(file_path);
         if (fbheat != null && fbheat.heats != null)
         {
            mHeatCell.ModifyPreHeats(fbheat.heats);
         }
      }

      public event PropertyChangedEventHandler PropertyChanged;
      /// <summary>
      /// Raised synchronously, so handlers in this class may re-enter setters and change other
      /// properties before this returns.
      /// </summary>
      protected void NotifyPropertyChanged(string propertyname)
      {
         if (PropertyChanged != null)
         {
            PropertyChanged(
                this,
                new PropertyChangedEventArgs(propertyname));
         }
      }

      /// <summary>
      /// ChannelCnt and NBolts are not persisted; they come from renzijia through the bindings made
      /// in Init.
      /// </summary>
      public string[] GetSavePropertyNames()
      {
         return new string[]{
             "Step",
             "Delay",
             "HasCheck",
             "HeatsProductName",
             "HasCheckFilmVelocity",
         };
      }
   }
}
