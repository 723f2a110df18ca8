/*
 * Holds a flat set of float and Boolean values: fan states and frequencies, film width and its
 * settings, formula constants, PID terms, sensor parameters and alarm flags. Every property has a
 * private backing field and a setter that stores the value and raises PropertyChanged only when it
 * differs from the stored one. No property computes, clamps or checks another, so inputs such as
 * K1, K2, PIDResult and AdjustFactor sit beside their results without being combined here.
 * IBCSystemClient passes one instance to both its sync client and its PLC proxy client. Handlers
 * run synchronously inside the setter, after the field has changed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace LANROTEC.IBC.Common
{
    [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
    public partial class IBCData : INotifyPropertyChanged
    {
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The delegate is copied to a local so a handler removed on another thread between the
        /// check and the call cannot cause a null dereference; with no subscribers the call does
        /// nothing.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        { var e = PropertyChanged; if (e != null) e(this, eventArgs); }


        /// <summary>
        /// Every backing field in the class carries this attribute, so debugger variable windows
        /// show only the public property and not a duplicate.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Boolean _isInletAirOn;
        /// <summary>
        /// 進風風馬達狀態(是否有啟動)<para />
        /// <para />PLC -> PC
        /// </summary>
        public Boolean IsInletAirOn
        {
            get { return this._isInletAirOn; }
            set
            {
                // Assigning the current value is a no-op with no event, so listeners see only
                // transitions: false to true raises once, and a second true raises nothing.
                if (this._isInletAirOn == value) return;
                this._isInletAirOn = value;
                // The event args come from PropertyChangedEventArgsConstants rather than a new string, so the property name is
                // fixed in one place and the same args object can be reused on every change.
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.IsInletAirOn);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _inletAirFreq;
        /// <summary>
        /// 回報輸入風機的頻率
        /// </summary>
        public float InletAirFreq
        {
            get { return this._inletAirFreq; }
            set
            {
                // Floats are compared with exact ==, so 50.0 followed by 50.00001 counts as a
                // change. NaN never equals itself, so assigning NaN notifies every time. 0 and -0
                // compare equal, so switching between them is silent.
                if (this._inletAirFreq == value) return;
                this._inletAirFreq = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.InletAirFreq);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _inletAirFreqSet;
        /// <summary>
        /// 送風機馬達目標頻率(Hz)的設定值<para />
        /// <para />PC -> PLC
        /// </summary>
        public float InletAirFreqSet
        {
            get { return this._inletAirFreqSet; }
            set
            {
                // This is a separate field from InletAirFreq; setting the target leaves the
                // reported frequency unchanged, and the two can hold different values.
                if (this._inletAirFreqSet == value) return;
                this._inletAirFreqSet = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.InletAirFreqSet);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Boolean _isOutletAirOn;
        /// <summary>
        /// 出風馬達是否有啟動
        /// </summary>
        public Boolean IsOutletAirOn
        {
            get { return this._isOutletAirOn; }
            set
            {
                // Independent of IsOutletAirMotorError and IsOutletAirCommError; nothing here
                // clears or sets one when another changes.
                if (this._isOutletAirOn == value) return;
                this._isOutletAirOn = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.IsOutletAirOn);
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _outletAirFreq;
        /// <summary>
        /// 回報輸出風機的頻率
        /// </summary>
        public float OutletAirFreq
        {
            get { return this._outletAirFreq; }
            set
            {
                // Same exact float comparison as InletAirFreq, with the same NaN and signed-zero
                // behaviour.
                if (this._outletAirFreq == value) return;
                this._outletAirFreq = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.OutletAirFreq);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _outletAirFreqSet;
        /// <summary>
        /// 送風機馬達目標頻率(Hz)的設定值<para />
        /// <para />PC -> PLC
        /// </summary>
        public float OutletAirFreqSet
        {
            get { return this._outletAirFreqSet; }
            set
            {
                // Setting this does not touch IsOutletAirFreqChanged; that flag has to be written
                // on its own.
                if (this._outletAirFreqSet == value) return;
                this._outletAirFreqSet = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.OutletAirFreqSet);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Boolean _isOutletAirFreqChanged;
        /// <summary>
        /// 只回報信號不改變變數<para />
        /// PLC -> PC信號<para />
        /// <para/>送風馬達頻設定改變
        /// </summary>
        public Boolean IsOutletAirFreqChanged
        {
            get { return this._isOutletAirFreqChanged; }
            set
            {
                // Because of the equality guard, a signal held true notifies only once. To signal
                // again it must return to false first, and that also raises an event, so listeners
                // should read the new value rather than treat every notification as a change
                // signal.
                if (this._isOutletAirFreqChanged == value) return;
                this._isOutletAirFreqChanged = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.IsOutletAirFreqChanged);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _filmWidth;
        /// <summary>
        /// 1.要顯示膜寬
        /// </summary>
        public float FilmWidth
        {
            get { return this._filmWidth; }
            set
            {
                // Stored separately from FilmWidthSet and from the Sensor3 parameters; no
                // conversion with Sensor3Factor or Sensor3DeadZone happens in this setter.
                if (this._filmWidth == value) return;
                this._filmWidth = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.FilmWidth);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _filmWidthSet;
        /// <summary>
        /// 讀取膨膜自動控制膜寬設置的值，PLC=>PC<para />
        /// <para />信號 <br />
        /// PC-><br />
        /// </summary>
        public float FilmWidthSet
        {
            get { return this._filmWidthSet; }
            set
            {
                // Independent of FilmWidth; writing the setting raises only its own notification.
                if (this._filmWidthSet == value) return;
                this._filmWidthSet = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.FilmWidthSet);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Boolean _isFilmWidthChanged;
        /// <summary>
        /// 膜寬是否有改變
        /// </summary>
        public Boolean IsFilmWidthChanged
        {
            get { return this._isFilmWidthChanged; }
            set
            {
                // Follows the same transition-only rule as IsOutletAirFreqChanged, so repeated
                // true writes after the first stay silent.
                if (this._isFilmWidthChanged == value) return;
                this._isFilmWidthChanged = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.IsFilmWidthChanged);
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _errorCorrec;
        /// <summary>
        /// 2.偏差補正值
        /// </summary>
        public float ErrorCorrection
        {
            get { return this._errorCorrec; }
            set
            {
                // The backing field is _errorCorrec while the property is ErrorCorrection; the
                // event uses the property's own args.
                if (this._errorCorrec == value) return;
                this._errorCorrec = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.ErrorCorrection);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Boolean _isIBCAuto;
        /// <summary>
        /// 膨膜是否開在自動控制模式
        /// </summary>
        public Boolean IsIBCAuto
        {
            get { return this._isIBCAuto; }
            set
            {
                // No setter in this class checks this mode, so PID and frequency values can be
                // written whether it is true or false.
                if (this._isIBCAuto == value) return;
                this._isIBCAuto = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.IsIBCAuto);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _k1;
        /// <summary>
        /// 3.Area1計算時所需要的常數MaterialCoo[1]<para />
        /// c=k1*(膜寬-k2)<para />
        /// 4.c = K1*(膜寬-K2)
        /// </summary>
        public float K1
        {
            get { return this._k1; }
            set
            {
                // The summary gives c = K1*(width-K2); for example, K1 0.5, K2 100 and width 300
                // give 0.5*200 = 100. This class never evaluates it, so changing K1 does not
                // update L.
                if (this._k1 == value) return;
                this._k1 = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.K1);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _k2;
        /// <summary>
        /// 3.Area1計算時所需要的常數MaterialCoo[1]<para />
        /// c=k1*(膜寬-k2)<para />
        /// 3.(以下同)c = K1*(膜寬-K2)
        /// </summary>
        public float K2
        {
            get { return this._k2; }
            set
            {
                // In the summary's formula, a K2 larger than the width makes c negative; the
                // setter stores any value, including that one.
                if (this._k2 == value) return;
                this._k2 = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.K2);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _k3;
        /// <summary>
        /// 4.c = K1*(膜寬-K2)
        /// </summary>
        public float K3
        {
            get { return this._k3; }
            set
            {
                // Stored alone, like K1 and K2, with no link to L or FilmWidth in this class.
                if (this._k3 == value) return;
                this._k3 = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.K3);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _l;
        /// <summary>
        /// 5.計算Area1的公式所需係數(輸入膜寬時算出的結果存在L)
        /// </summary>
        public float L
        {
            get { return this._l; }
            set
            {
                // A stored result only: changing K1, K2, K3 or FilmWidth does not recompute it, so
                // whoever computes it must write it.
                if (this._l == value) return;
                this._l = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.L);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _bCorra;
        /// <summary>
        /// 6a.隨著膨脹泡泡(主線1)直徑與長度補償參數。
        /// </summary>
        public float BubbleCorrA
        {
            get { return this._bCorra; }
            set
            {
                // The backing fields are _bCorra, _bCorrb, _bCorrc and _bCorrR; each of the four
                // bubble parameters notifies only for itself.
                if (this._bCorra == value) return;
                this._bCorra = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.BubbleCorrA);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _bCorrb;
        /// <summary>
        /// 6b.隨著膨脹泡泡(主線1)直徑與長度補償參數
        /// </summary>
        public float BubbleCorrB
        {
            get { return this._bCorrb; }
            set
            {
                if (this._bCorrb == value) return;
                this._bCorrb = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.BubbleCorrB);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _bCorrc;
        /// <summary>
        /// 6c.隨著膨脹泡泡(主線1)直徑與長度補償參數。
        /// </summary>
        public float BubbleCorrC
        {
            get { return this._bCorrc; }
            set
            {
                if (this._bCorrc == value) return;
                this._bCorrc = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.BubbleCorrC);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _bCorrR;
        /// <summary>
        /// 隨著膨脹泡泡(主線1)直徑與長度補償參數中的常數
        /// </summary>
        public float BubbleCorrR
        {
            get { return this._bCorrR; }
            set
            {
                if (this._bCorrR == value) return;
                this._bCorrR = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.BubbleCorrR);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _sampleInterval;
        /// <summary>
        /// PID在確認膜寬的時間間隔
        /// </summary>
        public float SampleInterval
        {
            get { return this._sampleInterval; }
            set
            {
                // No unit or lower bound is enforced, so zero or a negative interval is stored and
                // announced like any other value.
                if (this._sampleInterval == value) return;
                this._sampleInterval = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.SampleInterval);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _area1Set;
        /// <summary>
        /// PID的Area1設定值<para />
        /// <para />給PID算出目標頻率的條件
        /// </summary>
        public float Area1Set
        {
            get { return this._area1Set; }
            set
            {
                // A setpoint only; assigning it does not rerun any PID calculation or change
                // PIDResult.
                if (this._area1Set == value) return;
                this._area1Set = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.Area1Set);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _area1P;
        /// <summary>
        /// PID方程式的P
        /// </summary>
        public float Area1P
        {
            get { return this._area1P; }
            set
            {
                // Gains are stored exactly as given; none of the Area1 terms are tied together.
                if (this._area1P == value) return;
                this._area1P = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.Area1P);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _area1I;
        /// <summary>
        /// PID方程式的I(-1~1)
        /// </summary>
        public float Area1I
        {
            get { return this._area1I; }
            set
            {
                // The range in the summary is not enforced: 1.5 or -3 is stored and notified
                // unchanged.
                if (this._area1I == value) return;
                this._area1I = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.Area1I);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _area1D;
        /// <summary>
        /// PID方程式的D(-1~1)
        /// </summary>
        public float Area1D
        {
            get { return this._area1D; }
            set
            {
                // As with Area1I, values outside the stated range are accepted.
                if (this._area1D == value) return;
                this._area1D = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.Area1D);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _area1Di;
        /// <summary>
        /// PID方程式的DI
        /// </summary>
        public float Area1DI
        {
            get { return this._area1Di; }
            set
            {
                // Backed by _area1Di; Area1 has this extra DI term, which the Area2 set lacks.
                if (this._area1Di == value) return;
                this._area1Di = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.Area1DI);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _adjustFactor;
        /// <summary>
        /// PID的校正係數
        /// </summary>
        public float AdjustFactor
        {
            get { return this._adjustFactor; }
            set
            {
                // Feeds the correction described on PIDAdjust, but only by convention: changing it
                // here leaves PIDAdjust as it was.
                if (this._adjustFactor == value) return;
                this._adjustFactor = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.AdjustFactor);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _pidResult;
        /// <summary>
        /// PID計算出來的值
        /// </summary>
        public float PIDResult
        {
            get { return this._pidResult; }
            set
            {
                // Holds the raw result; setting it does not derive PIDAdjust.
                if (this._pidResult == value) return;
                this._pidResult = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.PIDResult);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _pidAdjust;
        /// <summary>
        /// 真正輸出到PLC的值(校正過後，進入與出風量的補正= pidresult - abs|adjust_factor*0.05*pidresult|)
        /// </summary>
        public float PIDAdjust
        {
            get { return this._pidAdjust; }
            set
            {
                // By the summary's formula, PIDResult 40 and AdjustFactor 2 give 40 - |2*0.05*40|
                // = 40 - 4 = 36. Because of the absolute value, the output is never above
                // PIDResult when PIDResult is positive. This setter only stores the value it
                // receives.
                if (this._pidAdjust == value) return;
                this._pidAdjust = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.PIDAdjust);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _inletAirVelocity;
        /// <summary>
        /// 回報輸入風機的風速 (單位是 m/s)
        /// </summary>
        public float InletAirVelocity
        {
            get { return this._inletAirVelocity; }
            set
            {
                // Velocity has its own field and is not derived from InletAirFreq, Sensor1Factor
                // or Sensor1DeadZone here.
                if (this._inletAirVelocity == value) return;
                this._inletAirVelocity = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.InletAirVelocity);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _outletAirVelocity;
        /// <summary>
        /// 回報輸出風機的風速 (單位是 m/s)
        /// </summary>
        public float OutletAirVelocity
        {
            get { return this._outletAirVelocity; }
            set
            {
                // Set independently of OutletAirFreq and the Sensor2 parameters.
                if (this._outletAirVelocity == value) return;
                this._outletAirVelocity = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.OutletAirVelocity);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _area2Set;
        /// <summary>
        /// PID的Area2設定值<para />
        /// <para />把面積２(補風管喉開度)設成一個定值
        /// </summary>
        public float Area2Set
        {
            get { return this._area2Set; }
            set
            {
                // Like Area1Set, a stored setpoint with no effect on other properties when
                // assigned.
                if (this._area2Set == value) return;
                this._area2Set = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.Area2Set);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _area2P;
        /// <summary>
        /// Area2的PID方程式的P
        /// </summary>
        public float Area2P
        {
            get { return this._area2P; }
            set
            {
                if (this._area2P == value) return;
                this._area2P = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.Area2P);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _area2I;
        /// <summary>
        /// Area2的PID方程式的I(-1~1)
        /// </summary>
        public float Area2I
        {
            get { return this._area2I; }
            set
            {
                // The range in the summary is not checked by the setter.
                if (this._area2I == value) return;
                this._area2I = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.Area2I);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _area2D;
        /// <summary>
        /// Area2的PID方程式的D(-1~1)
        /// </summary>
        public float Area2D
        {
            get { return this._area2D; }
            set
            {
                // Values outside the stated range are stored as given, as with Area2I.
                if (this._area2D == value) return;
                this._area2D = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.Area2D);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _sensor1DeadZone;
        /// <summary>
        /// 輸入風機風速設備參數的死區
        /// </summary>
        public float Sensor1DeadZone
        {
            get { return this._sensor1DeadZone; }
            set
            {
                // Numbering follows the summaries: sensor 1 is the inlet velocity, sensor 2 the
                // outlet velocity, sensor 3 the film width. No dead zone is applied in this class.
                if (this._sensor1DeadZone == value) return;
                this._sensor1DeadZone = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.Sensor1DeadZone);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _sensor2DeadZone;
        /// <summary>
        /// 輸出風機風速設備參數的死區
        /// </summary>
        public float Sensor2DeadZone
        {
            get { return this._sensor2DeadZone; }
            set
            {
                // Stored only; the outlet velocity value is not filtered by it here.
                if (this._sensor2DeadZone == value) return;
                this._sensor2DeadZone = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.Sensor2DeadZone);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _sensor3DeadZone;
        /// <summary>
        /// 膨膜寬設備參數的死區
        /// </summary>
        public float Sensor3DeadZone
        {
            get { return this._sensor3DeadZone; }
            set
            {
                // Has no effect on FilmWidth when assigned; it is a separate stored parameter.
                if (this._sensor3DeadZone == value) return;
                this._sensor3DeadZone = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.Sensor3DeadZone);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _sensor1Factor;
        /// <summary>
        /// 輸入風機風速設備參數的係數
        /// </summary>
        public float Sensor1Factor
        {
            get { return this._sensor1Factor; }
            set
            {
                // A factor of zero is accepted and announced like any other value; nothing here
                // divides by it or checks it.
                if (this._sensor1Factor == value) return;
                this._sensor1Factor = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.Sensor1Factor);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _sensor2Factor;
        /// <summary>
        /// 輸出風機風速設備參數的係數
        /// </summary>
        public float Sensor2Factor
        {
            get { return this._sensor2Factor; }
            set
            {
                // Independent of Sensor1Factor and Sensor3Factor; each factor notifies only for
                // itself.
                if (this._sensor2Factor == value) return;
                this._sensor2Factor = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.Sensor2Factor);
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _sensor3Factor;
        /// <summary>
        /// 膨膜寬設備參數的係數
        /// </summary>
        public float Sensor3Factor
        {
            get { return this._sensor3Factor; }
            set
            {
                // Like the other factors, it is not applied to FilmWidth or FilmWidthSet in this
                // class.
                if (this._sensor3Factor == value) return;
                this._sensor3Factor = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.Sensor3Factor);
            }
        }

        #region 異常訊號(IBCIO.dtalarm)
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean _isInletAirMotorAlarm;
        /// <summary>
        /// PLC -> PC<para />
        /// 送風馬達異常，接風機的出報警點
        /// </summary>
        public Boolean IsInletAirMotorError
        {
            get { return this._isInletAirMotorAlarm; }
            set
            {
                // The backing fields in this region use Alarm names while the properties use Error
                // names; raising an alarm repeatedly notifies only on the first true.
                if (this._isInletAirMotorAlarm == value) return;
                this._isInletAirMotorAlarm = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.IsInletAirMotorError);
            }
        }


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean _isOutletAirMotorAlarm;
        /// <summary>
        /// PLC -> PC<para />
        /// 出風馬達異常，接風機的出報警點
        /// </summary>
        public Boolean IsOutletAirMotorError
        {
            get { return this._isOutletAirMotorAlarm; }
            set
            {
                // Stays true until something writes false; nothing in this class clears alarm
                // flags.
                if (this._isOutletAirMotorAlarm == value) return;
                this._isOutletAirMotorAlarm = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.IsOutletAirMotorError);
            }
        }


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean _isInletAirCommAlarm;
        /// <summary>
        /// PLC -> PC<para />
        /// 輸入風機通訊異常
        /// </summary>
        public Boolean IsInletAirCommError
        {
            get { return this._isInletAirCommAlarm; }
            set
            {
                // Separate from the motor alarm, so a communication fault and a motor fault can
                // both be true at once.
                if (this._isInletAirCommAlarm == value) return;
                this._isInletAirCommAlarm = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.IsInletAirCommError);
            }
        }


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean _isOutletAirCommAlarm;
        /// <summary>
        /// PLC -> PC<para />
        /// 輸出風機通訊異常
        /// </summary>
        public Boolean IsOutletAirCommError
        {
            get { return this._isOutletAirCommAlarm; }
            set
            {
                // Unlike the ones above, the getters and setters in this region use the short
                // DebuggerBrowsable attribute form through the System.Diagnostics using, with the
                // same effect.
                if (this._isOutletAirCommAlarm == value) return;
                this._isOutletAirCommAlarm = value;
                this.OnPropertyChanged(PropertyChangedEventArgsConstants.IsOutletAirCommError);
            }
        }
        #endregion
    }
}
