/*
 * Holds one shaft's values: length counter settings, servo command flags, millisecond timings,
 * tension and PID tuning values, line speeds and alarm flags. It does no calculation, validation
 * or range checking. Every member is a public float or bool property over a private field. Each
 * setter compares the new value with the stored one, and only when they differ does it store the
 * value and raise PropertyChanged with the property's name as a string literal. Listeners
 * therefore learn only of real transitions, and two instances of this class sit in the client's
 * Items list.
 */
using System.ComponentModel;

namespace LANROTEC.Winder.Common
{
    /// <summary>
    /// 收放卷内涨/外涨轴共用数据
    /// </summary>
    public class WinderInsideOutside : INotifyPropertyChanged
    {
        #region Set伺服 -> 清尺
        /// <summary>
        /// 测长长度
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float measureLen;
        /// <summary>
        /// The comparison is exact float inequality, so even 12.5 to 12.500001 raises an event.
        /// Writing 12.5 twice in a row raises only one.
        /// </summary>
        public float MeasureLen
        {
            get { return measureLen; }
            set
            {
                // Fields start at 0, so assigning 0 before any other write raises nothing. Because
                // 0f != -0f is false, switching between positive and negative zero is also silent.
                if (measureLen != value)
                {
                    measureLen = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("MeasureLen"));
                }
            }
        }
        /// <summary>
        /// 测长设定值
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float measureLenSet;
        /// <summary>
        /// Stored separately from MeasureLen. This class never compares the two, so it never
        /// detects that the set length has been reached.
        /// </summary>
        public float MeasureLenSet
        {
            get { return measureLenSet; }
            set
            {
                if (measureLenSet != value)
                {
                    measureLenSet = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("MeasureLenSet"));
                }
            }
        }
        /// <summary>
        /// 测长预警值
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float measurePreWarning;
        /// <summary>
        /// No ordering against MeasureLenSet is enforced, so a warning value larger than the set
        /// value is stored unchanged.
        /// </summary>
        public float MeasurePreWarning
        {
            get { return measurePreWarning; }
            set
            {
                if (measurePreWarning != value)
                {
                    measurePreWarning = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("MeasurePreWarning"));
                }
            }
        }
        /// <summary>
        /// 测长到设定停机
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool measureStop;
        /// <summary>
        /// Bool flags raise an event on each false-to-true and true-to-false transition. Repeated
        /// writes of the current value raise nothing.
        /// </summary>
        public bool MeasureStop
        {
            get { return measureStop; }
            set
            {
                if (measureStop != value)
                {
                    measureStop = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("MeasureStop"));
                }
            }
        }
        /// <summary>
        /// 清除当前料长
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool measureReset;
        /// <summary>
        /// An event fires only on a transition, so writing true while the flag is already true
        /// gives listeners no second notice. To signal again, the flag must first return to false.
        /// </summary>
        public bool MeasureReset
        {
            get { return measureReset; }
            set
            {
                if (measureReset != value)
                {
                    measureReset = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("MeasureReset"));
                }
            }
        }
        /// <summary>
        /// 翻转轴寸动
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool turnoverInching;
        /// <summary>
        /// Starts false after construction and keeps the last written value; nothing in this class
        /// clears it.
        /// </summary>
        public bool TurnoverInching
        {
            get { return turnoverInching; }
            set
            {
                if (turnoverInching != value)
                {
                    turnoverInching = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("TurnoverInching"));
                }
            }
        }
        /// <summary>
        /// 切膜
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool cuttingFilm;
        /// <summary>
        /// Setting this flag starts nothing in this class: it only stores the value and notifies.
        /// It has no link to CuttingFilmDelay or the elapsed-time values.
        /// </summary>
        public bool CuttingFilm
        {
            get { return cuttingFilm; }
            set
            {
                if (cuttingFilm != value)
                {
                    cuttingFilm = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("CuttingFilm"));
                }
            }
        }
        /// <summary>
        /// 翻转复位
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool turnoverOrg;
        /// <summary>
        /// The event carries the literal "TurnoverOrg". Renaming the property without updating the
        /// string would break listeners that match on the name.
        /// </summary>
        public bool TurnoverOrg
        {
            get { return turnoverOrg; }
            set
            {
                if (turnoverOrg != value)
                {
                    turnoverOrg = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("TurnoverOrg"));
                }
            }
        }
        /// <summary>
        /// 压臂偏移
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool pressureArmOffset;
        /// <summary>
        /// The field is assigned before the event is raised, so a handler that reads
        /// PressureArmOffset inside the callback already sees the new value.
        /// </summary>
        public bool PressureArmOffset
        {
            get { return pressureArmOffset; }
            set
            {
                if (pressureArmOffset != value)
                {
                    pressureArmOffset = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("PressureArmOffset"));
                }
            }
        }
        #endregion
        #region Set时间
        /// <summary>
        /// 翻转上升完成到切膜启动间隔时间(ms)
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float turnoverUpperWait;
        /// <summary>
        /// Times are floats, so fractional values such as 250.5 are kept as given. Negative values
        /// are accepted because there is no range check.
        /// </summary>
        public float TurnoverUpperWait
        {
            get { return turnoverUpperWait; }
            set
            {
                if (turnoverUpperWait != value)
                {
                    turnoverUpperWait = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("TurnoverUpperWait"));
                }
            }
        }
        /// <summary>
        /// 切膜到复位开始时间(ms)
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float turnoverOrgDelay;
        /// <summary>
        /// If NaN is assigned, NaN != NaN is true, so every later write of NaN raises
        /// PropertyChanged again.
        /// </summary>
        public float TurnoverOrgDelay
        {
            get { return turnoverOrgDelay; }
            set
            {
                if (turnoverOrgDelay != value)
                {
                    turnoverOrgDelay = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("TurnoverOrgDelay"));
                }
            }
        }
        /// <summary>
        /// 复位完成到启动停机间隔时间(ms)
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float turnoverBackDelay;
        /// <summary>
        /// Handlers run synchronously inside the setter, on the thread that made the assignment, so
        /// a slow handler delays the caller.
        /// </summary>
        public float TurnoverBackDelay
        {
            get { return turnoverBackDelay; }
            set
            {
                if (turnoverBackDelay != value)
                {
                    turnoverBackDelay = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("TurnoverBackDelay"));
                }
            }
        }
        /// <summary>
        /// 切膜等待时间(ms)
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float cuttingFilmDelay;
        /// <summary>
        /// No relation to CuttingFilmElapsed is enforced, so an elapsed value larger than this
        /// delay is stored without complaint.
        /// </summary>
        public float CuttingFilmDelay
        {
            get { return cuttingFilmDelay; }
            set
            {
                if (cuttingFilmDelay != value)
                {
                    cuttingFilmDelay = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("CuttingFilmDelay"));
                }
            }
        }
        /// <summary>
        /// 切膜动画经过的时间(ms)
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float cuttingFilmElapsed;
        /// <summary>
        /// A frequently written elapsed value raises an event only when it moves. Writing 100, 100,
        /// then 150 after construction raises two events: 0 to 100 and 100 to 150.
        /// </summary>
        public float CuttingFilmElapsed
        {
            get { return cuttingFilmElapsed; }
            set
            {
                if (cuttingFilmElapsed != value)
                {
                    cuttingFilmElapsed = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("CuttingFilmElapsed"));
                }
            }
        }
        /// <summary>
        /// 压臂回退经过的时间(ms)
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float pressureArmBackElapsed;
        /// <summary>
        /// Independent of OffsetElapsed and the other elapsed fields; each field changes and
        /// notifies on its own.
        /// </summary>
        public float PressureArmBackElapsed
        {
            get { return pressureArmBackElapsed; }
            set
            {
                if (pressureArmBackElapsed != value)
                {
                    pressureArmBackElapsed = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("PressureArmBackElapsed"));
                }
            }
        }
        /// <summary>
        /// 气膨检查时间(ms)
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float airRollerCheck;
        /// <summary>
        /// Stored exactly as written, and no conversion between seconds and milliseconds happens
        /// here.
        /// </summary>
        public float AirRollerCheck
        {
            get { return airRollerCheck; }
            set
            {
                if (airRollerCheck != value)
                {
                    airRollerCheck = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("AirRollerCheck"));
                }
            }
        }
        /// <summary>
        /// 压臂偏移经过的时间(ms)
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float offsetElapsed;
        /// <summary>
        /// Above 16,777,216 (2^24) a float cannot hold every whole number, so adding 1 ms to a
        /// large value can produce the same float, and the setter then ignores it.
        /// </summary>
        public float OffsetElapsed
        {
            get { return offsetElapsed; }
            set
            {
                if (offsetElapsed != value)
                {
                    offsetElapsed = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("OffsetElapsed"));
                }
            }
        }
        /// <summary>
        /// 高/低速切换时间(ms)
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float elapsedWait;
        /// <summary>
        /// Any value that differs from the current one, including a negative one, is stored and
        /// announced.
        /// </summary>
        public float ElapsedWait
        {
            get { return elapsedWait; }
            set
            {
                if (elapsedWait != value)
                {
                    elapsedWait = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("ElapsedWait"));
                }
            }
        }
        #endregion
        /// <summary>
        /// 过卷警示
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float tapeLimit;
        /// <summary>
        /// This class never compares TapeLimit with MeasureLen or any other length.
        /// </summary>
        public float TapeLimit
        {
            get { return tapeLimit; }
            set
            {
                if (tapeLimit != value)
                {
                    tapeLimit = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("TapeLimit"));
                }
            }
        }

        /// <summary>
        /// 张力设定KG
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float tensionKgSet;
        /// <summary>
        /// The set point and the measured TensionKg are separate fields, and writing one never
        /// changes the other.
        /// </summary>
        public float TensionKgSet
        {
            get { return tensionKgSet; }
            set
            {
                if (tensionKgSet != value)
                {
                    tensionKgSet = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("TensionKgSet"));
                }
            }
        }

        /// <summary>
        /// 张力实际KG
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float tensionKg;
        /// <summary>
        /// No tolerance is applied to the comparison, so a measured value that fluctuates slightly
        /// raises an event for every change.
        /// </summary>
        public float TensionKg
        {
            get { return tensionKg; }
            set
            {
                if (tensionKg != value)
                {
                    tensionKg = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("TensionKg"));
                }
            }
        }
        /// <summary>
        /// 电流
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float current;
        /// <summary>
        /// Stored as given with no sign or range check, so a negative reading is kept.
        /// </summary>
        public float Current
        {
            get { return current; }
            set
            {
                if (current != value)
                {
                    current = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Current"));
                }
            }
        }
        /// <summary>
        /// 当前是手动/自动
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool isManual;
        /// <summary>
        /// Each flip between the two modes raises one event. The class does not block writes to
        /// other properties in either mode.
        /// </summary>
        public bool IsManual
        {
            get { return isManual; }
            set
            {
                if (isManual != value)
                {
                    isManual = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsManual"));
                }
            }
        }
        /// <summary>
        /// 当前内张/外涨
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool isOn;
        /// <summary>
        /// IsOn is separate from IsOnSet, and writing IsOnSet does not update IsOn, so the two can
        /// disagree until IsOn itself is written.
        /// </summary>
        public bool IsOn
        {
            get { return isOn; }
            set
            {
                if (isOn != value)
                {
                    isOn = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsOn"));
                }
            }
        }
        /// <summary>
        /// 设置内张/外涨
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool isOnSet;
        /// <summary>
        /// Writing the requested state raises only "IsOnSet"; listeners watching "IsOn" are not
        /// notified.
        /// </summary>
        public bool IsOnSet
        {
            get { return isOnSet; }
            set
            {
                if (isOnSet != value)
                {
                    isOnSet = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsOnSet"));
                }
            }
        }
        /// <summary>
        /// 当前张力
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float tension;
        /// <summary>
        /// Tension and TensionKg are distinct fields, and this class does no conversion between
        /// them.
        /// </summary>
        public float Tension
        {
            get { return tension; }
            set
            {
                if (tension != value)
                {
                    tension = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Tension"));
                }
            }
        }
        /// <summary>
        /// 设置张力
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float tensionSet;
        /// <summary>
        /// Writing the same set point twice yields a single event, so a repeated value produces no
        /// new notification.
        /// </summary>
        public float TensionSet
        {
            get { return tensionSet; }
            set
            {
                if (tensionSet != value)
                {
                    tensionSet = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("TensionSet"));
                }
            }
        }
        /// <summary>
        /// PID参数 GAIN
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float gain;
        /// <summary>
        /// Zero and negative gains are accepted, and the class uses Gain in no calculation.
        /// </summary>
        public float Gain
        {
            get { return gain; }
            set
            {
                if (gain != value)
                {
                    gain = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Gain"));
                }
            }
        }
        /// <summary>
        /// PID参数 ITime（S）
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float iTime;
        /// <summary>
        /// A value of 0 is stored unchanged; nothing in this class divides by it.
        /// </summary>
        public float ITime
        {
            get { return iTime; }
            set
            {
                if (iTime != value)
                {
                    iTime = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("ITime"));
                }
            }
        }
        /// <summary>
        /// PID参数 增益系数(m)0.1
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float factor;
        /// <summary>
        /// The value is 0 after construction, whatever the summary suggests, because the
        /// constructor sets no starting values.
        /// </summary>
        public float Factor
        {
            get { return factor; }
            set
            {
                if (factor != value)
                {
                    factor = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Factor"));
                }
            }
        }
        /// <summary>
        /// PID参数 磨损直径
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float rollerD;
        /// <summary>
        /// No lower bound is enforced, so 0 or a negative diameter is stored as written.
        /// </summary>
        public float RollerD
        {
            get { return rollerD; }
            set
            {
                if (rollerD != value)
                {
                    rollerD = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("RollerD"));
                }
            }
        }
        /// <summary>
        /// PID参数 减速比
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float gearRatio;
        /// <summary>
        /// This class never multiplies Velocity by the ratio; Velocity holds exactly what is
        /// assigned to it.
        /// </summary>
        public float GearRatio
        {
            get { return gearRatio; }
            set
            {
                if (gearRatio != value)
                {
                    gearRatio = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("GearRatio"));
                }
            }
        }
        /// <summary>
        /// PID计算结果
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float pIDResult;
        /// <summary>
        /// Holds a value written from outside; the class does not compute it from Gain, ITime or
        /// the tension values.
        /// </summary>
        public float PIDResult
        {
            get { return pIDResult; }
            set
            {
                if (pIDResult != value)
                {
                    pIDResult = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("PIDResult"));
                }
            }
        }
        /// <summary>
        /// PID人工微调
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float pIDAdjust;
        /// <summary>
        /// Kept separate from PIDResult, and the two are never summed here.
        /// </summary>
        public float PIDAdjust
        {
            get { return pIDAdjust; }
            set
            {
                if (pIDAdjust != value)
                {
                    pIDAdjust = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("PIDAdjust"));
                }
            }
        }
        /// <summary>
        /// 算出来的线速
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float syncV;
        /// <summary>
        /// Stored as assigned; nothing here derives it from Velocity or VelocityComp.
        /// </summary>
        public float SyncV
        {
            get { return syncV; }
            set
            {
                if (syncV != value)
                {
                    syncV = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("SyncV"));
                }
            }
        }
        /// <summary>
        /// 实际线速度(通过变频器反馈的速度 * 减速比)
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float velocity;
        /// <summary>
        /// With no tolerance, speed feedback that alternates between two close values raises an
        /// event on every alternation.
        /// </summary>
        public float Velocity
        {
            get { return velocity; }
            set
            {
                if (velocity != value)
                {
                    velocity = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Velocity"));
                }
            }
        }
        /// <summary>
        /// 线速度补偿的增益
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float liftGain;
        /// <summary>
        /// Changing the gain does not recompute VelocityComp; the two fields are independent.
        /// </summary>
        public float LiftGain
        {
            get { return liftGain; }
            set
            {
                if (liftGain != value)
                {
                    liftGain = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("LiftGain"));
                }
            }
        }
        /// <summary>
        /// 储存当前的速度补偿值
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float velocityComp;
        /// <summary>
        /// Keeps its last written value until it is overwritten. It is not reset when LiftGain or
        /// Velocity changes.
        /// </summary>
        public float VelocityComp
        {
            get { return velocityComp; }
            set
            {
                if (velocityComp != value)
                {
                    velocityComp = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("VelocityComp"));
                }
            }
        }
        /// <summary>
        /// 变频器报警
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool isError_VFD;
        /// <summary>
        /// The alarm flags are plain booleans with no combined alarm property. Clearing one does
        /// not affect the others.
        /// </summary>
        public bool IsError_VFD
        {
            get { return isError_VFD; }
            set
            {
                if (isError_VFD != value)
                {
                    isError_VFD = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsError_VFD"));
                }
            }
        }
        /// <summary>
        /// 风机报警
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool isError_Fan;
        /// <summary>
        /// An alarm that stays true produces only one event, at its rising edge. Listeners that
        /// need the current state should read the property rather than count events.
        /// </summary>
        public bool IsError_Fan
        {
            get { return isError_Fan; }
            set
            {
                if (isError_Fan != value)
                {
                    isError_Fan = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsError_Fan"));
                }
            }
        }
        /// <summary>
        /// 翻转复位超时
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool isError_Turnover;
        /// <summary>
        /// Nothing here times the reset; the flag only reflects what was last written.
        /// </summary>
        public bool IsError_Turnover
        {
            get { return isError_Turnover; }
            set
            {
                if (isError_Turnover != value)
                {
                    isError_Turnover = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsError_Turnover"));
                }
            }
        }
        /// <summary>
        /// 紧急停止
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool isError_Scram;
        /// <summary>
        /// A false-to-true write raises "IsError_Scram" once, and a later true-to-false write
        /// raises it once more.
        /// </summary>
        public bool IsError_Scram
        {
            get { return isError_Scram; }
            set
            {
                if (isError_Scram != value)
                {
                    isError_Scram = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsError_Scram"));
                }
            }
        }
        /// <summary>
        /// 气胀未准备完成
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool isError_AirRollerNoReady;
        /// <summary>
        /// Starts false, so the first notification can only come from a write of true.
        /// </summary>
        public bool IsError_AirRollerNoReady
        {
            get { return isError_AirRollerNoReady; }
            set
            {
                if (isError_AirRollerNoReady != value)
                {
                    isError_AirRollerNoReady = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsError_AirRollerNoReady"));
                }
            }
        }
        /// <summary>
        /// 长度足够时按启动前报警
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool isError_MeasurePreWarning;
        /// <summary>
        /// Separate from the float MeasurePreWarning; writing that threshold never sets this flag.
        /// </summary>
        public bool IsError_MeasurePreWarning
        {
            get { return isError_MeasurePreWarning; }
            set
            {
                if (isError_MeasurePreWarning != value)
                {
                    isError_MeasurePreWarning = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsError_MeasurePreWarning"));
                }
            }
        }
        /// <summary>
        /// 估算料卷收卷完成,请更换料卷
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool isError_ChangeRoll;
        /// <summary>
        /// Only stored here; the class itself never estimates roll completion or sets this flag.
        /// </summary>
        public bool IsError_ChangeRoll
        {
            get { return isError_ChangeRoll; }
            set
            {
                if (isError_ChangeRoll != value)
                {
                    isError_ChangeRoll = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsError_ChangeRoll"));
                }
            }
        }
        /// <summary>
        /// 切膜、翻转类未复位中，上料压杆不可操作
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool isError_UnloadArm;
        /// <summary>
        /// Not linked in code to CuttingFilm or TurnoverOrg; the flag holds whatever was last
        /// written.
        /// </summary>
        public bool IsError_UnloadArm
        {
            get { return isError_UnloadArm; }
            set
            {
                if (isError_UnloadArm != value)
                {
                    isError_UnloadArm = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsError_UnloadArm"));
                }
            }
        }

        /// <summary>
        /// Events are raised per instance, so each of the two shaft records in the client's list
        /// has its own set of subscribers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Leaves every float at 0 and every bool at false.
        /// </summary>
        public WinderInsideOutside()
        {
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the delegate to a local before the null test means a handler removed on
            // another thread in between cannot cause a null invocation.
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
                propertyChanged(this, eventArgs);
        }
    }
}
