/*
 * Holds the shared process values of the weighing system that are not tied to one weigher: flow,
 * production, measuring wheel, film width and thickness, velocity, and two parallel sets of length
 * and thickness readings. The class does no computation. Each setter compares the new value with
 * the stored one, returns early when they are equal, and otherwise stores it and raises an event
 * named after the property. The client and the server register an instance under the "Accessory"
 * key, so these event names are what those services see.
 */
using System.ComponentModel;
using System.Diagnostics;


namespace LANROTEC.Weight.Common
{
    /// <summary>
    /// WeighterObjectAccessory通用附件物体一个
    /// </summary>
    public class WeighterAccessory : INotifyPropertyChanged
    {
        #region 变量
        /// <summary>
        /// 期望目标流量setting
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float totalFlowSetting;        
        /// 总流量
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float totalFlow;
        /// <summary>
        /// 总产量
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float totalProduction;
        /// <summary>
        /// 卷尺轮周长, 单位: mm. 参见zc2_PCS中相关定义
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float wheelPerimeter;        
        /// <summary>
        /// 卷尺脉冲, 单位: 脉冲. 参见zc2_PCS中相关定义
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float wheelPulse;
        /// <summary>
        ///  rim/scrap 密度配方参数
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float density;
        /// <summary>
        /// This is set to false explicitly; the other fields start at their type defaults of 0 or
        /// false.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isRimNoRecycle = false;
        /// <summary>
        /// Nothing here ties rimCharge to RimWidth or IsRimNoRecycle; it changes only when
        /// assigned.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float rimCharge;
        /// <summary>
        /// 实时记录厚度
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float thickness;
        /// <summary>
        /// 实际速度
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float currentVelocity;
        /// <summary>
        /// 速度设置
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float currentVelocitySet;
        /// <summary>
        /// 线宽设置：对应压线轮对两边的压线辊的距离（水平方向的距离mm）
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float totalFilmWidth;                  
        /// <summary>
        /// 压线宽度：每次切刀时边丝切份的宽度
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float rimWidth;  
        /// <summary>
        /// 影响料卷重量的是实际膜宽,它是线宽(totalFilmWidth)去掉边丝宽(rimWidth)产生
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float actFilmWidth;
        /// <summary>
        /// 目标厚度
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float setThickness;
        /// <summary>
        /// 目标速度
        /// </summary> 
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float targetVelocity;
        /// <summary>
        /// 卷尺计数
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float aCurrentLen; 
        /// <summary>
        ///  当前厚度
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float aCurrent;
        /// <summary>
        ///  厚度偏差清零的前当前厚度
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float aLast;
        /// <summary>
        /// bCurrentLen, bCurrent and bLast are handled exactly like their A counterparts above.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float bCurrentLen;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float bCurrent;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float bLast;
        /// <summary>
        /// 优化厚度波动, 归零
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool aClear;
        /// <summary>
        /// bClear is toggled and reported the same way as aClear.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool bClear;                      
        #endregion 变量
        
        #region 接口
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Float setters use ==, so assigning NaN raises an event every time because NaN never
        /// equals itself. Changing 0.0 to -0.0 counts as equal and raises nothing.
        /// </summary>
        public float TotalFlowSetting
        {
            get { return totalFlowSetting; }
            set
            {
                if (totalFlowSetting == value)
                    return;
                totalFlowSetting = value;
                OnPropertyChanged(new PropertyChangedEventArgs("TotalFlowSetting"));
            }
        }
        /// <summary>
        /// The comparison is exact, so a reading that moves by the smallest float step still raises
        /// an event.
        /// </summary>
        public float TotalFlow
        {
            get { return totalFlow; }
            set
            {
                if (totalFlow == value)
                    return;
                totalFlow = value;
                OnPropertyChanged(new PropertyChangedEventArgs("TotalFlow"));
            }
        }
        /// <summary>
        /// The value is stored as given; nothing here accumulates it.
        /// </summary>
        public float TotalProduction
        {
            get { return totalProduction; }
            set
            {
                if (totalProduction == value)
                    return;
                totalProduction = value;
                OnPropertyChanged(new PropertyChangedEventArgs("TotalProduction"));
            }
        }
        /// <summary>
        /// WheelPerimeter and WheelPulse are independent properties; no length per pulse is derived
        /// in this class.
        /// </summary>
        public float WheelPerimeter
        {
            get { return wheelPerimeter; }
            set
            {
                if (wheelPerimeter == value)
                    return;
                wheelPerimeter = value;
                OnPropertyChanged(new PropertyChangedEventArgs("WheelPerimeter"));
            }
        }
        public float WheelPulse
        {
            get { return wheelPulse; }
            set
            {
                if (wheelPulse == value)
                    return;
                wheelPulse = value;
                OnPropertyChanged(new PropertyChangedEventArgs("WheelPulse"));
            }
        }
        public float Density
        {
            get { return density; }
            set
            {
                if (density == value)
                    return;
                density = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Density"));
            }
        }
        /// <summary>
        /// Bool setters raise only on an actual toggle. Assigning false to a new instance raises
        /// nothing, because false is already the stored value.
        /// </summary>
        public bool IsRimNoRecycle
        {
            get { return isRimNoRecycle; }
            set
            {
                if (isRimNoRecycle == value)
                    return;
                isRimNoRecycle = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsRimNoRecycle"));
            }
        }
        public float RimCharge
        {
            get { return rimCharge; }
            set
            {
                if (rimCharge == value)
                    return;
                rimCharge = value;
                OnPropertyChanged(new PropertyChangedEventArgs("RimCharge"));
            }
        }

        /// <summary>
        /// Thickness and SetThickness are separate values that the class never compares.
        /// </summary>
        public float Thickness
        {
            get { return thickness; }
            set
            {
                if (thickness == value)
                    return;
                thickness = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Thickness"));
            }
        }

        /// <summary>
        /// CurrentVelocity, CurrentVelocitySet and TargetVelocity are three independent stored
        /// values.
        /// </summary>
        public float CurrentVelocity
        {
            get { return currentVelocity; }
            set
            {
                if (currentVelocity == value)
                    return;
                currentVelocity = value;
                OnPropertyChanged(new PropertyChangedEventArgs("CurrentVelocity"));
            }
        }
        public float CurrentVelocitySet
        {
            get { return currentVelocitySet; }
            set
            {
                if (currentVelocitySet == value)
                    return;
                currentVelocitySet = value;
                OnPropertyChanged(new PropertyChangedEventArgs("CurrentVelocitySet"));
            }
        }

        /// <summary>
        /// Assigning TotalFilmWidth or RimWidth raises only that property's own event; no
        /// ActFilmWidth event follows.
        /// </summary>
        public float TotalFilmWidth
        {
            get { return totalFilmWidth; }
            set
            {
                if (totalFilmWidth == value)
                    return;
                totalFilmWidth = value;
                OnPropertyChanged(new PropertyChangedEventArgs("TotalFilmWidth"));
            }
        }
        public float RimWidth
        {
            get { return rimWidth; }
            set
            {
                if (rimWidth == value)
                    return;
                rimWidth = value;
                OnPropertyChanged(new PropertyChangedEventArgs("RimWidth"));
            }
        }
        /// <summary>
        /// ActFilmWidth is not computed from TotalFilmWidth and RimWidth here. It changes only when
        /// assigned, so it keeps its last assigned value after either of those changes.
        /// </summary>
        public float ActFilmWidth
        {
            get { return actFilmWidth; }
            set
            {
                if (actFilmWidth == value)
                    return;
                actFilmWidth = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ActFilmWidth"));
            }
        }

        public float SetThickness
        {
            get { return setThickness; }
            set
            {
                if (setThickness == value)
                    return;
                setThickness = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SetThickness"));
            }
        }

        public float TargetVelocity
        {
            get { return targetVelocity; }
            set
            {
                if (targetVelocity == value)
                    return;
                targetVelocity = value;
                OnPropertyChanged(new PropertyChangedEventArgs("TargetVelocity"));
            }
        }

        /// <summary>
        /// ACurrentLen, ACurrent and ALast each raise their own event, so a caller that updates all
        /// three produces three separate notifications in assignment order.
        /// </summary>
        public float ACurrentLen
        {
            get { return aCurrentLen; }
            set
            {
                if (aCurrentLen == value)
                    return;
                aCurrentLen = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ACurrentLen"));
            }
        }

        public float ACurrent
        {
            get { return aCurrent; }
            set
            {
                if (aCurrent == value)
                    return;
                aCurrent = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ACurrent"));
            }
        }

        public float ALast
        {
            get { return aLast; }
            set
            {
                if (aLast == value)
                    return;
                aLast = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ALast"));
            }
        }

        /// <summary>
        /// The B properties use the same names with B in place of A, so their event strings differ
        /// only in that letter.
        /// </summary>
        public float BCurrentLen
        {
            get { return bCurrentLen; }
            set
            {
                if (bCurrentLen == value)
                    return;
                bCurrentLen = value;
                OnPropertyChanged(new PropertyChangedEventArgs("BCurrentLen"));
            }
        }

        public float BCurrent
        {
            get { return bCurrent; }
            set
            {
                if (bCurrent == value)
                    return;
                bCurrent = value;
                OnPropertyChanged(new PropertyChangedEventArgs("BCurrent"));
            }
        }

        public float BLast
        {
            get { return bLast; }
            set
            {
                if (bLast == value)
                    return;
                bLast = value;
                OnPropertyChanged(new PropertyChangedEventArgs("BLast"));
            }
        }

        /// <summary>
        /// AClear raises on both transitions, from true to false as well as from false to true.
        /// </summary>
        public bool AClear
        {
            get { return aClear; }
            set
            {
                if (aClear == value)
                    return;
                aClear = value;
                OnPropertyChanged(new PropertyChangedEventArgs("AClear"));
            }
        }

        public bool BClear
        {
            get { return bClear; }
            set
            {
                if (bClear == value)
                    return;
                bClear = value;
                OnPropertyChanged(new PropertyChangedEventArgs("BClear"));
            }
        }
        #endregion 接口

        #region INotifyPropertyChanged成员
        /// <summary>
        /// Handlers run synchronously on the calling thread, so they finish before the setter
        /// returns.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            if (PropertyChanged != null) PropertyChanged(this, eventArgs);
        }
        #endregion
    }
}
