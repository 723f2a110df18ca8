/*
 * Holds the state of one weighing and blending unit as bindable properties, and builds per-bin row
 * objects so that list-shaped screens can show the bin-suffixed values. Each property keeps its
 * value in a private field and reports a real change through OnPropertyChanged, which passes a
 * static event-args object to the subscribers of PropertyChanged. The constructor stores Number
 * and BinCnt first and then calls BinsBinding. BinsBinding empties Ingredients and
 * IngredientParams and fills each with BinCnt new rows, pairing row i with the properties whose
 * suffix is i + 1. BinsReBinding sets a new count and runs the same rebuild, so the count is
 * always in place before the rows are made. GetNoSyncPropNames and GetSyncPropNames answer the
 * IPropertyOpt interface with fixed contents that do not depend on the object's state.
 */
using System;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.Generic;

using LANROTEC.OBJComponents.IService;

namespace LANROTEC.Weight.Common {
    /// <summary>
    /// View model for one weighing and blending unit. Every property uses the same setter pattern:
    /// return early when the value is unchanged, store it, then raise PropertyChanged with a cached
    /// event-args instance. The properties suffixed _1 to _6 are per-bin values. BinsBinding pairs
    /// them by name with the rows in Ingredients and IngredientParams, so this class can serve at
    /// most six bins.
    /// </summary>
    public class WeighterC : INotifyPropertyChanged, IPropertyOpt {

        /// <summary>
        /// One row per bin, in bin order. Index i is bin i + 1. BinsBinding clears and refills the
        /// list, so any row a caller keeps becomes detached after a rebind. List&lt;T&gt; raises no
        /// collection-change events, so neither Clear nor Add is announced to anything bound to
        /// this list.
        /// </summary>
        public List<IngredientCell> Ingredients { get; }= new List<IngredientCell>();
        /// <summary>
        /// Parameter rows, filled by the same loop shape as Ingredients. Both lists always hold
        /// BinCnt entries, and the entry at the same index refers to the same bin.
        /// </summary>
        public List<IngredientParamCell> IngredientParams { get; } = new List<IngredientParamCell>();

        /// <summary>
        /// The list initializers run before this body, so both lists already exist when BinsBinding
        /// uses them. BinCnt must be assigned before BinsBinding because the loops read it. A
        /// binCnt of zero or less leaves both lists empty. A value above six builds names such as
        /// "MixPSet_7", and this class declares no property with that name.
        /// </summary>
        public WeighterC(string number, int binCnt) {
            // Routed through the Number setter rather than written to the field, so the ordinal
            // check runs against the initial null. Passing null stores nothing new and skips the
            // event, while any other string, even an empty one, counts as a change and raises one
            // notification.
            this.Number = number;
            // Also goes through the setter, which the constructor can reach because a protected
            // setter is visible inside the class. _BinCnt starts at 0, so WeighterC("1", 0) leaves
            // the count unchanged and raises nothing. WeighterC("1", 4) stores 4 and raises one
            // BinCnt notification before any row exists.
            this.BinCnt = binCnt;
           
            // This runs during construction, so any PropertyChanged handler attached afterwards
            // never sees the Number or BinCnt notifications raised above.
            BinsBinding();
        }

        /// <summary>
        /// Raised on the thread that called the setter. This class does no marshalling to the UI
        /// thread.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each event-args instance is static, so it is created once and shared by every instance
        /// of WeighterC. Its string must match the property name exactly, or bound screens will not
        /// refresh. Renaming a property therefore means editing this string as well.
        /// </summary>
        static PropertyChangedEventArgs _NumberPropertyChangedEventArgs = new PropertyChangedEventArgs("Number");
        /// <summary>
        /// Backing store for Number, null until the constructor assigns it. Only the Number setter
        /// writes it, so reading the property and reading the field always give the same reference.
        /// </summary>
        string _Number;
        /// <summary>
        /// Identifier of the unit. It is also reported as not synced in GetNoSyncPropNames.
        /// </summary>
        public string Number {
            // Returns the stored reference with no substitution. A unit created with a null number
            // reports null here, and callers that format or compare it must allow for that.
            get => _Number;
            set {
                // Ordinal, case-sensitive comparison. Two nulls count as equal, so assigning null
                // twice raises only one notification. Values that differ only in case are treated
                // as a change.
                if (string.Equals(_Number, value, StringComparison.Ordinal)) return;
                // The new value is stored before the event fires, so a handler that reads Number
                // from inside PropertyChanged already sees it. Every setter in this class keeps
                // this store-then-notify order. Reversing it would let handlers read the old
                // value.
                _Number = value;
                // The sender passed on is this instance, while the args object is shared by all
                // instances. A handler attached to several units can therefore tell them apart
                // only through the sender, never through the args.
                this.OnPropertyChanged(_NumberPropertyChangedEventArgs);
            }
        }
        /// <summary>
        /// Static field initializers run before the type is first used, so this args object already
        /// exists when the first Color setter runs, even inside the constructor.
        /// </summary>
        static PropertyChangedEventArgs _ColorPropertyChangedEventArgs = new PropertyChangedEventArgs("Color");
        /// <summary>
        /// Null until first assigned. The constructor never sets it, so a new unit reports no brush
        /// until a writer supplies one.
        /// </summary>
        System.Windows.Media.Brush _Color;
        /// <summary>
        /// Display brush for the unit. It is listed as not synced in GetNoSyncPropNames.
        /// </summary>
        public System.Windows.Media.Brush Color {
            // Hands back the stored reference itself. If a caller changes a brush it got from
            // here, the change shows wherever that brush is used, yet no PropertyChanged for Color
            // is raised, because the setter never ran.
            get => _Color;
            set {
                // object.Equals relies on whatever equality the brush type provides. A different
                // brush instance carrying the same colour may therefore count as a change and
                // raise a notification.
                if (object.Equals(_Color, value)) return;
                // A null brush is accepted. object.Equals(null, null) is true, so clearing an
                // already-null colour raises nothing, while setting null over an existing brush
                // raises one notification.
                _Color = value;
                this.OnPropertyChanged(_ColorPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _BinCntPropertyChangedEventArgs = new PropertyChangedEventArgs("BinCnt");
        /// <summary>
        /// Starts at 0, which the row loops treat the same as any count of zero or less: no rows
        /// are built.
        /// </summary>
        int _BinCnt;
        /// <summary>
        /// Number of active bins. The setter is protected, so outside code changes it only through
        /// BinsReBinding, which also rebuilds the rows.
        /// </summary>
        public int BinCnt {
            // Read by the loop conditions in BinsBinding before every pass. The value it holds
            // when that method runs decides how many rows are made.
            get => _BinCnt;
            protected set {
                // An unchanged count raises no notification. BinsReBinding still rebuilds the rows
                // even when the count is the same.
                if (_BinCnt == value) return;
                // Any int is accepted, including negatives and values above six. Nothing here
                // clamps the count to the six suffixed property sets.
                _BinCnt = value;
                // Fired before the rows are rebuilt, because BinsReBinding and the constructor
                // call BinsBinding only after this setter returns. A BinCnt handler that reads
                // Ingredients at this moment still finds the rows built for the old count.
                this.OnPropertyChanged(_BinCntPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _AlarmIsOnPropertyChangedEventArgs = new PropertyChangedEventArgs("AlarmIsOn");
        /// <summary>
        /// Starts false like every bool field here, so a new unit shows no alarm until a writer
        /// sets one.
        /// </summary>
        bool _AlarmIsOn;
        /// <summary>
        /// The alarm flags that follow are plain booleans. This class does not derive them from one
        /// another; each is set independently by whoever writes it.
        /// </summary>
        public bool AlarmIsOn {
            get => _AlarmIsOn;
            set {
                // Bool setters compare exactly, so writing the same state on every scan raises
                // nothing. Only a flip between true and false notifies.
                if (_AlarmIsOn == value) return;
                _AlarmIsOn = value;
                this.OnPropertyChanged(_AlarmIsOnPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _IsAlarmResetedPropertyChangedEventArgs = new PropertyChangedEventArgs("IsAlarmReseted");
        bool _IsAlarmReseted;
        /// <summary>
        /// Nothing in this class sets it back to false, and changing AlarmIsOn does not touch it.
        /// Once a writer sets it true, it stays true until some writer clears it. Bindings must use
        /// the name exactly as declared here.
        /// </summary>
        public bool IsAlarmReseted {
            get => _IsAlarmReseted;
            set {
                if (_IsAlarmReseted == value) return;
                _IsAlarmReseted = value;
                this.OnPropertyChanged(_IsAlarmResetedPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _CumulativeProductionPropertyChangedEventArgs = new PropertyChangedEventArgs("CumulativeProduction");
        /// <summary>
        /// Starts at 0f. As a single-precision float it keeps about seven significant digits.
        /// Writing 1234567.8 stores 1234567.75, because floats of that size are spaced 0.125 apart.
        /// This class never adds to it; every value arrives whole from the writer.
        /// </summary>
        float _CumulativeProduction;
        /// <summary>
        /// All float setters below compare with ==. A float difference in the last bit therefore
        /// counts as a change and raises a notification. NaN never equals itself, so assigning NaN
        /// raises a notification on every assignment.
        /// </summary>
        public float CumulativeProduction {
            get => _CumulativeProduction;
            set {
                // 0f == -0f is true. Writing -0 over a stored 0 therefore returns early, and the
                // field keeps its original sign.
                if (_CumulativeProduction == value) return;
                _CumulativeProduction = value;
                this.OnPropertyChanged(_CumulativeProductionPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixBucketWeightPropertyChangedEventArgs = new PropertyChangedEventArgs("MixBucketWeight");
        /// <summary>
        /// A plain stored reading. Nothing here relates it to BinWeight or to the per-bin MixDisp
        /// values, and no sum over the bins is computed into it.
        /// </summary>
        float _MixBucketWeight;
        public float MixBucketWeight {
            get => _MixBucketWeight;
            set {
                if (_MixBucketWeight == value) return;
                _MixBucketWeight = value;
                this.OnPropertyChanged(_MixBucketWeightPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _BucketValveIsOpenPropertyChangedEventArgs = new PropertyChangedEventArgs("BucketValveIsOpen");
        bool _BucketValveIsOpen;
        /// <summary>
        /// Only the flag is kept. Changing it does not alter MixBucketWeight or any other value,
        /// and this class issues no command of its own from it.
        /// </summary>
        public bool BucketValveIsOpen {
            get => _BucketValveIsOpen;
            set {
                if (_BucketValveIsOpen == value) return;
                _BucketValveIsOpen = value;
                this.OnPropertyChanged(_BucketValveIsOpenPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixIsOnPropertyChangedEventArgs = new PropertyChangedEventArgs("MixIsOn");
        bool _MixIsOn;
        /// <summary>
        /// Not tied to MixingTimeSet. Turning it on starts no timer in this class, and it stays
        /// true until a writer sets it false.
        /// </summary>
        public bool MixIsOn {
            get => _MixIsOn;
            set {
                if (_MixIsOn == value) return;
                _MixIsOn = value;
                this.OnPropertyChanged(_MixIsOnPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _BinWeightPropertyChangedEventArgs = new PropertyChangedEventArgs("BinWeight");
        float _BinWeight;
        public float BinWeight {
            get => _BinWeight;
            set {
                // With a live weight reading written on every scan, only changed readings reach
                // the screens. A reading that repeats the same float raises nothing.
                if (_BinWeight == value) return;
                _BinWeight = value;
                this.OnPropertyChanged(_BinWeightPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _CurrentFlowPropertyChangedEventArgs = new PropertyChangedEventArgs("CurrentFlow");
        /// <summary>
        /// Holds the last flow written. No averaging or filtering happens here, and FilterParam is
        /// not applied to it by this class.
        /// </summary>
        float _CurrentFlow;
        public float CurrentFlow {
            get => _CurrentFlow;
            set {
                if (_CurrentFlow == value) return;
                _CurrentFlow = value;
                this.OnPropertyChanged(_CurrentFlowPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _FlowSettingPropertyChangedEventArgs = new PropertyChangedEventArgs("FlowSetting");
        /// <summary>
        /// FlowSetting and CurrentFlow sit side by side but are never compared here. No deviation
        /// between them is computed, and no alarm flag is raised from them.
        /// </summary>
        float _FlowSetting;
        public float FlowSetting {
            get => _FlowSetting;
            set {
                if (_FlowSetting == value) return;
                _FlowSetting = value;
                this.OnPropertyChanged(_FlowSettingPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _ScrewPDispPropertyChangedEventArgs = new PropertyChangedEventArgs("ScrewPDisp");
        float _ScrewPDisp;
        /// <summary>
        /// Writing ScrewPSet leaves this value unchanged, and writing this leaves ScrewPSet
        /// unchanged. Each has its own field and its own notification, so a screen bound to both
        /// sees them change independently.
        /// </summary>
        public float ScrewPDisp {
            get => _ScrewPDisp;
            set {
                if (_ScrewPDisp == value) return;
                _ScrewPDisp = value;
                this.OnPropertyChanged(_ScrewPDispPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _ScrewPSetPropertyChangedEventArgs = new PropertyChangedEventArgs("ScrewPSet");
        float _ScrewPSet;
        public float ScrewPSet {
            get => _ScrewPSet;
            set {
                if (_ScrewPSet == value) return;
                _ScrewPSet = value;
                this.OnPropertyChanged(_ScrewPSetPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _ScrewMotorFreqPropertyChangedEventArgs = new PropertyChangedEventArgs("ScrewMotorFreq");
        float _ScrewMotorFreq;
        /// <summary>
        /// ScrewMotorFreq, ScrewManualFreq and ScrewMotorRatedFreq are three independent floats.
        /// None of them is limited by, or derived from, another in this class.
        /// </summary>
        public float ScrewMotorFreq {
            get => _ScrewMotorFreq;
            set {
                if (_ScrewMotorFreq == value) return;
                _ScrewMotorFreq = value;
                this.OnPropertyChanged(_ScrewMotorFreqPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _ScrewManualFreqPropertyChangedEventArgs = new PropertyChangedEventArgs("ScrewManualFreq");
        float _ScrewManualFreq;
        /// <summary>
        /// Stored whatever ScrewIsAutoMode holds. This setter does not reject or hold back a manual
        /// value while auto mode is on.
        /// </summary>
        public float ScrewManualFreq {
            get => _ScrewManualFreq;
            set {
                if (_ScrewManualFreq == value) return;
                _ScrewManualFreq = value;
                this.OnPropertyChanged(_ScrewManualFreqPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _ScrewIsAutoModePropertyChangedEventArgs = new PropertyChangedEventArgs("ScrewIsAutoMode");
        bool _ScrewIsAutoMode;
        /// <summary>
        /// Switching modes touches neither frequency, so the values written before the switch stay
        /// as they are.
        /// </summary>
        public bool ScrewIsAutoMode {
            get => _ScrewIsAutoMode;
            set {
                if (_ScrewIsAutoMode == value) return;
                _ScrewIsAutoMode = value;
                this.OnPropertyChanged(_ScrewIsAutoModePropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _ScrewMotorIsOnPropertyChangedEventArgs = new PropertyChangedEventArgs("ScrewMotorIsOn");
        bool _ScrewMotorIsOn;
        /// <summary>
        /// A frequency can be nonzero while this is false, and the reverse. The setters do not keep
        /// the two consistent.
        /// </summary>
        public bool ScrewMotorIsOn {
            get => _ScrewMotorIsOn;
            set {
                if (_ScrewMotorIsOn == value) return;
                _ScrewMotorIsOn = value;
                this.OnPropertyChanged(_ScrewMotorIsOnPropertyChangedEventArgs);
            }
        }
        /// <summary>
        /// Start of the six per-bin MixPSet properties. Each one is paired with the MixPSet
        /// property of the Ingredients row whose Number is its suffix. For example, MixPSet_3 goes
        /// to Ingredients[2].
        /// </summary>
        static PropertyChangedEventArgs _MixPSet_1PropertyChangedEventArgs = new PropertyChangedEventArgs("MixPSet_1");
        /// <summary>
        /// Bin 1 value. It has a paired row only when BinCnt was at least 1 at the last rebuild.
        /// With BinCnt 0 the property still stores and notifies, but no row is connected to it.
        /// </summary>
        float _MixPSet_1;
        public float MixPSet_1 {
            get => _MixPSet_1;
            set {
                if (_MixPSet_1 == value) return;
                _MixPSet_1 = value;
                this.OnPropertyChanged(_MixPSet_1PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixPSet_2PropertyChangedEventArgs = new PropertyChangedEventArgs("MixPSet_2");
        float _MixPSet_2;
        public float MixPSet_2 {
            get => _MixPSet_2;
            set {
                if (_MixPSet_2 == value) return;
                _MixPSet_2 = value;
                this.OnPropertyChanged(_MixPSet_2PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixPSet_3PropertyChangedEventArgs = new PropertyChangedEventArgs("MixPSet_3");
        float _MixPSet_3;
        public float MixPSet_3 {
            get => _MixPSet_3;
            set {
                if (_MixPSet_3 == value) return;
                _MixPSet_3 = value;
                this.OnPropertyChanged(_MixPSet_3PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixPSet_4PropertyChangedEventArgs = new PropertyChangedEventArgs("MixPSet_4");
        float _MixPSet_4;
        /// <summary>
        /// With BinCnt 3 the loop stops at num 3, so suffixes 4 to 6 have no row. A value written
        /// to MixPSet_4 stays only on this object until a later BinsReBinding with a count of 4 or
        /// more pairs it with a new row.
        /// </summary>
        public float MixPSet_4 {
            get => _MixPSet_4;
            set {
                if (_MixPSet_4 == value) return;
                _MixPSet_4 = value;
                this.OnPropertyChanged(_MixPSet_4PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixPSet_5PropertyChangedEventArgs = new PropertyChangedEventArgs("MixPSet_5");
        float _MixPSet_5;
        public float MixPSet_5 {
            get => _MixPSet_5;
            set {
                if (_MixPSet_5 == value) return;
                _MixPSet_5 = value;
                this.OnPropertyChanged(_MixPSet_5PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixPSet_6PropertyChangedEventArgs = new PropertyChangedEventArgs("MixPSet_6");
        float _MixPSet_6;
        /// <summary>
        /// The highest suffix, reached when the loop index is 5. Only BinCnt 6 or more pairs it. On
        /// a four-bin unit this property exists, but no Ingredients row is connected to it.
        /// </summary>
        public float MixPSet_6 {
            get => _MixPSet_6;
            set {
                if (_MixPSet_6 == value) return;
                _MixPSet_6 = value;
                this.OnPropertyChanged(_MixPSet_6PropertyChangedEventArgs);
            }
        }
        /// <summary>
        /// Per-bin MixPDisp values, paired with the MixPDisp property of the Ingredients rows by
        /// suffix.
        /// </summary>
        static PropertyChangedEventArgs _MixPDisp_1PropertyChangedEventArgs = new PropertyChangedEventArgs("MixPDisp_1");
        float _MixPDisp_1;
        /// <summary>
        /// The row index is the suffix minus one. MixPDisp_5 goes with Ingredients[4], which exists
        /// only when BinCnt is 5 or 6.
        /// </summary>
        public float MixPDisp_1 {
            get => _MixPDisp_1;
            set {
                if (_MixPDisp_1 == value) return;
                _MixPDisp_1 = value;
                this.OnPropertyChanged(_MixPDisp_1PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixPDisp_2PropertyChangedEventArgs = new PropertyChangedEventArgs("MixPDisp_2");
        float _MixPDisp_2;
        public float MixPDisp_2 {
            get => _MixPDisp_2;
            set {
                if (_MixPDisp_2 == value) return;
                _MixPDisp_2 = value;
                this.OnPropertyChanged(_MixPDisp_2PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixPDisp_3PropertyChangedEventArgs = new PropertyChangedEventArgs("MixPDisp_3");
        float _MixPDisp_3;
        public float MixPDisp_3 {
            get => _MixPDisp_3;
            set {
                if (_MixPDisp_3 == value) return;
                _MixPDisp_3 = value;
                this.OnPropertyChanged(_MixPDisp_3PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixPDisp_4PropertyChangedEventArgs = new PropertyChangedEventArgs("MixPDisp_4");
        float _MixPDisp_4;
        public float MixPDisp_4 {
            get => _MixPDisp_4;
            set {
                if (_MixPDisp_4 == value) return;
                _MixPDisp_4 = value;
                this.OnPropertyChanged(_MixPDisp_4PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixPDisp_5PropertyChangedEventArgs = new PropertyChangedEventArgs("MixPDisp_5");
        float _MixPDisp_5;
        public float MixPDisp_5 {
            get => _MixPDisp_5;
            set {
                if (_MixPDisp_5 == value) return;
                _MixPDisp_5 = value;
                this.OnPropertyChanged(_MixPDisp_5PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixPDisp_6PropertyChangedEventArgs = new PropertyChangedEventArgs("MixPDisp_6");
        float _MixPDisp_6;
        public float MixPDisp_6 {
            get => _MixPDisp_6;
            set {
                if (_MixPDisp_6 == value) return;
                _MixPDisp_6 = value;
                this.OnPropertyChanged(_MixPDisp_6PropertyChangedEventArgs);
            }
        }
        /// <summary>
        /// Per-bin MixSet values, paired with the MixSet property of the Ingredients rows by
        /// suffix.
        /// </summary>
        static PropertyChangedEventArgs _MixSet_1PropertyChangedEventArgs = new PropertyChangedEventArgs("MixSet_1");
        float _MixSet_1;
        /// <summary>
        /// All six Ingredients pairings for one bin target the same IngredientCell. MixSet_1,
        /// MixPSet_1 and the other suffix-1 properties therefore meet in Ingredients[0].
        /// </summary>
        public float MixSet_1 {
            get => _MixSet_1;
            set {
                if (_MixSet_1 == value) return;
                _MixSet_1 = value;
                this.OnPropertyChanged(_MixSet_1PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixSet_2PropertyChangedEventArgs = new PropertyChangedEventArgs("MixSet_2");
        float _MixSet_2;
        public float MixSet_2 {
            get => _MixSet_2;
            set {
                if (_MixSet_2 == value) return;
                _MixSet_2 = value;
                this.OnPropertyChanged(_MixSet_2PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixSet_3PropertyChangedEventArgs = new PropertyChangedEventArgs("MixSet_3");
        float _MixSet_3;
        public float MixSet_3 {
            get => _MixSet_3;
            set {
                if (_MixSet_3 == value) return;
                _MixSet_3 = value;
                this.OnPropertyChanged(_MixSet_3PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixSet_4PropertyChangedEventArgs = new PropertyChangedEventArgs("MixSet_4");
        float _MixSet_4;
        public float MixSet_4 {
            get => _MixSet_4;
            set {
                if (_MixSet_4 == value) return;
                _MixSet_4 = value;
                this.OnPropertyChanged(_MixSet_4PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixSet_5PropertyChangedEventArgs = new PropertyChangedEventArgs("MixSet_5");
        float _MixSet_5;
        public float MixSet_5 {
            get => _MixSet_5;
            set {
                if (_MixSet_5 == value) return;
                _MixSet_5 = value;
                this.OnPropertyChanged(_MixSet_5PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixSet_6PropertyChangedEventArgs = new PropertyChangedEventArgs("MixSet_6");
        float _MixSet_6;
        public float MixSet_6 {
            get => _MixSet_6;
            set {
                if (_MixSet_6 == value) return;
                _MixSet_6 = value;
                this.OnPropertyChanged(_MixSet_6PropertyChangedEventArgs);
            }
        }
        /// <summary>
        /// Per-bin MixDisp values, paired with the MixDisp property of the Ingredients rows by
        /// suffix.
        /// </summary>
        static PropertyChangedEventArgs _MixDisp_1PropertyChangedEventArgs = new PropertyChangedEventArgs("MixDisp_1");
        float _MixDisp_1;
        /// <summary>
        /// Different from the unsuffixed MixDisp further down, which has no row. Only these
        /// suffixed values are named in the pairing strings.
        /// </summary>
        public float MixDisp_1 {
            get => _MixDisp_1;
            set {
                if (_MixDisp_1 == value) return;
                _MixDisp_1 = value;
                this.OnPropertyChanged(_MixDisp_1PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixDisp_2PropertyChangedEventArgs = new PropertyChangedEventArgs("MixDisp_2");
        float _MixDisp_2;
        public float MixDisp_2 {
            get => _MixDisp_2;
            set {
                if (_MixDisp_2 == value) return;
                _MixDisp_2 = value;
                this.OnPropertyChanged(_MixDisp_2PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixDisp_3PropertyChangedEventArgs = new PropertyChangedEventArgs("MixDisp_3");
        float _MixDisp_3;
        public float MixDisp_3 {
            get => _MixDisp_3;
            set {
                if (_MixDisp_3 == value) return;
                _MixDisp_3 = value;
                this.OnPropertyChanged(_MixDisp_3PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixDisp_4PropertyChangedEventArgs = new PropertyChangedEventArgs("MixDisp_4");
        float _MixDisp_4;
        public float MixDisp_4 {
            get => _MixDisp_4;
            set {
                if (_MixDisp_4 == value) return;
                _MixDisp_4 = value;
                this.OnPropertyChanged(_MixDisp_4PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixDisp_5PropertyChangedEventArgs = new PropertyChangedEventArgs("MixDisp_5");
        float _MixDisp_5;
        public float MixDisp_5 {
            get => _MixDisp_5;
            set {
                if (_MixDisp_5 == value) return;
                _MixDisp_5 = value;
                this.OnPropertyChanged(_MixDisp_5PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixDisp_6PropertyChangedEventArgs = new PropertyChangedEventArgs("MixDisp_6");
        float _MixDisp_6;
        public float MixDisp_6 {
            get => _MixDisp_6;
            set {
                if (_MixDisp_6 == value) return;
                _MixDisp_6 = value;
                this.OnPropertyChanged(_MixDisp_6PropertyChangedEventArgs);
            }
        }
        /// <summary>
        /// Per-bin MixLight flags. BinsBinding does not pair them with any row, so screens read
        /// them only from this object.
        /// </summary>
        static PropertyChangedEventArgs _MixLight_1PropertyChangedEventArgs = new PropertyChangedEventArgs("MixLight_1");
        /// <summary>
        /// All six lights start false. With fewer than six bins, the higher-numbered lights still
        /// exist and can be set; nothing limits them to BinCnt.
        /// </summary>
        bool _MixLight_1;
        public bool MixLight_1 {
            get => _MixLight_1;
            set {
                if (_MixLight_1 == value) return;
                _MixLight_1 = value;
                this.OnPropertyChanged(_MixLight_1PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixLight_2PropertyChangedEventArgs = new PropertyChangedEventArgs("MixLight_2");
        bool _MixLight_2;
        public bool MixLight_2 {
            get => _MixLight_2;
            set {
                if (_MixLight_2 == value) return;
                _MixLight_2 = value;
                this.OnPropertyChanged(_MixLight_2PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixLight_3PropertyChangedEventArgs = new PropertyChangedEventArgs("MixLight_3");
        bool _MixLight_3;
        public bool MixLight_3 {
            get => _MixLight_3;
            set {
                if (_MixLight_3 == value) return;
                _MixLight_3 = value;
                this.OnPropertyChanged(_MixLight_3PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixLight_4PropertyChangedEventArgs = new PropertyChangedEventArgs("MixLight_4");
        bool _MixLight_4;
        public bool MixLight_4 {
            get => _MixLight_4;
            set {
                if (_MixLight_4 == value) return;
                _MixLight_4 = value;
                this.OnPropertyChanged(_MixLight_4PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixLight_5PropertyChangedEventArgs = new PropertyChangedEventArgs("MixLight_5");
        bool _MixLight_5;
        public bool MixLight_5 {
            get => _MixLight_5;
            set {
                if (_MixLight_5 == value) return;
                _MixLight_5 = value;
                this.OnPropertyChanged(_MixLight_5PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixLight_6PropertyChangedEventArgs = new PropertyChangedEventArgs("MixLight_6");
        bool _MixLight_6;
        public bool MixLight_6 {
            get => _MixLight_6;
            set {
                if (_MixLight_6 == value) return;
                _MixLight_6 = value;
                this.OnPropertyChanged(_MixLight_6PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixUnloadPropertyChangedEventArgs = new PropertyChangedEventArgs("MixUnload");
        bool _MixUnload;
        /// <summary>
        /// Unit-wide flag with no suffix and no row pairing. It is not tied to BucketValveIsOpen or
        /// MixIsOn in this class; each of the three is written on its own.
        /// </summary>
        public bool MixUnload {
            get => _MixUnload;
            set {
                if (_MixUnload == value) return;
                _MixUnload = value;
                this.OnPropertyChanged(_MixUnloadPropertyChangedEventArgs);
            }
        }
        /// <summary>
        /// Unit-wide values with no suffix. They are not mirrored into any row.
        /// </summary>
        static PropertyChangedEventArgs _MixSetPropertyChangedEventArgs = new PropertyChangedEventArgs("MixSet");
        float _MixSet;
        /// <summary>
        /// A row member is also named MixSet, but every pairing string carries a suffix such as
        /// "MixSet_1". This unsuffixed property is therefore never a pairing source, and writing it
        /// reaches no row.
        /// </summary>
        public float MixSet {
            get => _MixSet;
            set {
                if (_MixSet == value) return;
                _MixSet = value;
                this.OnPropertyChanged(_MixSetPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixDispPropertyChangedEventArgs = new PropertyChangedEventArgs("MixDisp");
        float _MixDisp;
        public float MixDisp {
            get => _MixDisp;
            set {
                if (_MixDisp == value) return;
                _MixDisp = value;
                this.OnPropertyChanged(_MixDispPropertyChangedEventArgs);
            }
        }
        /// <summary>
        /// Per-bin MixCum values, paired with the MixCum property of the Ingredients rows by
        /// suffix.
        /// </summary>
        static PropertyChangedEventArgs _MixCum_1PropertyChangedEventArgs = new PropertyChangedEventArgs("MixCum_1");
        float _MixCum_1;
        /// <summary>
        /// A float total loses whole units beyond 16777216. Writing 16777217 stores 16777216, which
        /// equals a stored 16777216, so the setter returns early and nothing is raised even though
        /// the writer sent a larger number.
        /// </summary>
        public float MixCum_1 {
            get => _MixCum_1;
            set {
                if (_MixCum_1 == value) return;
                _MixCum_1 = value;
                this.OnPropertyChanged(_MixCum_1PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixCum_2PropertyChangedEventArgs = new PropertyChangedEventArgs("MixCum_2");
        float _MixCum_2;
        public float MixCum_2 {
            get => _MixCum_2;
            set {
                if (_MixCum_2 == value) return;
                _MixCum_2 = value;
                this.OnPropertyChanged(_MixCum_2PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixCum_3PropertyChangedEventArgs = new PropertyChangedEventArgs("MixCum_3");
        float _MixCum_3;
        public float MixCum_3 {
            get => _MixCum_3;
            set {
                if (_MixCum_3 == value) return;
                _MixCum_3 = value;
                this.OnPropertyChanged(_MixCum_3PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixCum_4PropertyChangedEventArgs = new PropertyChangedEventArgs("MixCum_4");
        float _MixCum_4;
        public float MixCum_4 {
            get => _MixCum_4;
            set {
                if (_MixCum_4 == value) return;
                _MixCum_4 = value;
                this.OnPropertyChanged(_MixCum_4PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixCum_5PropertyChangedEventArgs = new PropertyChangedEventArgs("MixCum_5");
        float _MixCum_5;
        public float MixCum_5 {
            get => _MixCum_5;
            set {
                if (_MixCum_5 == value) return;
                _MixCum_5 = value;
                this.OnPropertyChanged(_MixCum_5PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixCum_6PropertyChangedEventArgs = new PropertyChangedEventArgs("MixCum_6");
        float _MixCum_6;
        public float MixCum_6 {
            get => _MixCum_6;
            set {
                if (_MixCum_6 == value) return;
                _MixCum_6 = value;
                this.OnPropertyChanged(_MixCum_6PropertyChangedEventArgs);
            }
        }
        /// <summary>
        /// Per-bin MixCumPercent values, paired with the MixCumPercent property of the Ingredients
        /// rows. This class computes nothing from MixCum; each value is stored exactly as written.
        /// </summary>
        static PropertyChangedEventArgs _MixCumPercent_1PropertyChangedEventArgs = new PropertyChangedEventArgs("MixCumPercent_1");
        float _MixCumPercent_1;
        /// <summary>
        /// No range check. A value of 150 or -5 is stored and passed to the pairing as written.
        /// Nothing here keeps the six percentages summing to 100 or ties them to BinCnt.
        /// </summary>
        public float MixCumPercent_1 {
            get => _MixCumPercent_1;
            set {
                if (_MixCumPercent_1 == value) return;
                _MixCumPercent_1 = value;
                this.OnPropertyChanged(_MixCumPercent_1PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixCumPercent_2PropertyChangedEventArgs = new PropertyChangedEventArgs("MixCumPercent_2");
        float _MixCumPercent_2;
        public float MixCumPercent_2 {
            get => _MixCumPercent_2;
            set {
                if (_MixCumPercent_2 == value) return;
                _MixCumPercent_2 = value;
                this.OnPropertyChanged(_MixCumPercent_2PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixCumPercent_3PropertyChangedEventArgs = new PropertyChangedEventArgs("MixCumPercent_3");
        float _MixCumPercent_3;
        public float MixCumPercent_3 {
            get => _MixCumPercent_3;
            set {
                if (_MixCumPercent_3 == value) return;
                _MixCumPercent_3 = value;
                this.OnPropertyChanged(_MixCumPercent_3PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixCumPercent_4PropertyChangedEventArgs = new PropertyChangedEventArgs("MixCumPercent_4");
        float _MixCumPercent_4;
        public float MixCumPercent_4 {
            get => _MixCumPercent_4;
            set {
                if (_MixCumPercent_4 == value) return;
                _MixCumPercent_4 = value;
                this.OnPropertyChanged(_MixCumPercent_4PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixCumPercent_5PropertyChangedEventArgs = new PropertyChangedEventArgs("MixCumPercent_5");
        float _MixCumPercent_5;
        public float MixCumPercent_5 {
            get => _MixCumPercent_5;
            set {
                if (_MixCumPercent_5 == value) return;
                _MixCumPercent_5 = value;
                this.OnPropertyChanged(_MixCumPercent_5PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixCumPercent_6PropertyChangedEventArgs = new PropertyChangedEventArgs("MixCumPercent_6");
        float _MixCumPercent_6;
        public float MixCumPercent_6 {
            get => _MixCumPercent_6;
            set {
                if (_MixCumPercent_6 == value) return;
                _MixCumPercent_6 = value;
                this.OnPropertyChanged(_MixCumPercent_6PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _ClearProductionPropertyChangedEventArgs = new PropertyChangedEventArgs("ClearProduction");
        bool _ClearProduction;
        /// <summary>
        /// Stored as a plain flag. Setting it does not reset CumulativeProduction or any MixCum
        /// value here.
        /// </summary>
        public bool ClearProduction {
            get => _ClearProduction;
            set {
                if (_ClearProduction == value) return;
                // Nothing here resets it. After it is set true, writing true again raises nothing,
                // so a subscriber that waits for a fresh true needs a false in between.
                _ClearProduction = value;
                this.OnPropertyChanged(_ClearProductionPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _FlowCalMethodIsAPropertyChangedEventArgs = new PropertyChangedEventArgs("FlowCalMethodIsA");
        bool _FlowCalMethodIsA;
        /// <summary>
        /// A bool, so only two choices can be stored. A new unit starts with false.
        /// </summary>
        public bool FlowCalMethodIsA {
            get => _FlowCalMethodIsA;
            set {
                if (_FlowCalMethodIsA == value) return;
                _FlowCalMethodIsA = value;
                this.OnPropertyChanged(_FlowCalMethodIsAPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _FlowDispPropertyChangedEventArgs = new PropertyChangedEventArgs("FlowDisp");
        float _FlowDisp;
        /// <summary>
        /// Separate from CurrentFlow and FlowSetting. None of the three is derived from another
        /// here, so each needs its own writer.
        /// </summary>
        public float FlowDisp {
            get => _FlowDisp;
            set {
                if (_FlowDisp == value) return;
                _FlowDisp = value;
                this.OnPropertyChanged(_FlowDispPropertyChangedEventArgs);
            }
        }
        /// <summary>
        /// The control parameters from here to MixingTimeSet belong to the whole unit. None of them
        /// is mirrored into the per-bin rows.
        /// </summary>
        static PropertyChangedEventArgs _FilterParamPropertyChangedEventArgs = new PropertyChangedEventArgs("FilterParam");
        float _FilterParam;
        /// <summary>
        /// There is no range check on this or on any later control parameter. Zero, negative or NaN
        /// values are stored as given and passed on to subscribers.
        /// </summary>
        public float FilterParam {
            get => _FilterParam;
            set {
                if (_FilterParam == value) return;
                _FilterParam = value;
                this.OnPropertyChanged(_FilterParamPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _SwitchLvPropertyChangedEventArgs = new PropertyChangedEventArgs("SwitchLv");
        float _SwitchLv;
        public float SwitchLv {
            get => _SwitchLv;
            set {
                if (_SwitchLv == value) return;
                _SwitchLv = value;
                this.OnPropertyChanged(_SwitchLvPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _UpDownGainPropertyChangedEventArgs = new PropertyChangedEventArgs("UpDownGain");
        float _UpDownGain;
        public float UpDownGain {
            get => _UpDownGain;
            set {
                if (_UpDownGain == value) return;
                _UpDownGain = value;
                this.OnPropertyChanged(_UpDownGainPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _PGainPropertyChangedEventArgs = new PropertyChangedEventArgs("PGain");
        float _PGain;
        public float PGain {
            get => _PGain;
            set {
                if (_PGain == value) return;
                _PGain = value;
                this.OnPropertyChanged(_PGainPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _ITimePropertyChangedEventArgs = new PropertyChangedEventArgs("ITime");
        float _ITime;
        /// <summary>
        /// Stored as given, zero included. This class performs no arithmetic with ITime, PGain or
        /// SampleTime, so no value here can cause a division error in this object.
        /// </summary>
        public float ITime {
            get => _ITime;
            set {
                if (_ITime == value) return;
                _ITime = value;
                this.OnPropertyChanged(_ITimePropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _AdjustFactorPropertyChangedEventArgs = new PropertyChangedEventArgs("AdjustFactor");
        float _AdjustFactor;
        public float AdjustFactor {
            get => _AdjustFactor;
            set {
                if (_AdjustFactor == value) return;
                _AdjustFactor = value;
                this.OnPropertyChanged(_AdjustFactorPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _AdjustUpperPropertyChangedEventArgs = new PropertyChangedEventArgs("AdjustUpper");
        float _AdjustUpper;
        /// <summary>
        /// Not applied to AdjustFactor. A factor outside the range from AdjustLower to AdjustUpper
        /// is stored as written.
        /// </summary>
        public float AdjustUpper {
            get => _AdjustUpper;
            set {
                if (_AdjustUpper == value) return;
                _AdjustUpper = value;
                this.OnPropertyChanged(_AdjustUpperPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _AdjustLowerPropertyChangedEventArgs = new PropertyChangedEventArgs("AdjustLower");
        float _AdjustLower;
        /// <summary>
        /// AdjustUpper and AdjustLower are checked only against their own previous values, never
        /// against each other. A lower bound above the upper one is therefore stored without
        /// complaint.
        /// </summary>
        public float AdjustLower {
            get => _AdjustLower;
            set {
                if (_AdjustLower == value) return;
                _AdjustLower = value;
                this.OnPropertyChanged(_AdjustLowerPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _StableLvSwitchPropertyChangedEventArgs = new PropertyChangedEventArgs("StableLvSwitch");
        float _StableLvSwitch;
        public float StableLvSwitch {
            get => _StableLvSwitch;
            set {
                if (_StableLvSwitch == value) return;
                _StableLvSwitch = value;
                this.OnPropertyChanged(_StableLvSwitchPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _PIDLimitPropertyChangedEventArgs = new PropertyChangedEventArgs("PIDLimit");
        float _PIDLimit;
        /// <summary>
        /// Not applied to PIDResult or PIDAdjust here. Those keep whatever was written, even beyond
        /// this limit.
        /// </summary>
        public float PIDLimit {
            get => _PIDLimit;
            set {
                if (_PIDLimit == value) return;
                _PIDLimit = value;
                this.OnPropertyChanged(_PIDLimitPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _SampleTimePropertyChangedEventArgs = new PropertyChangedEventArgs("SampleTime");
        float _SampleTime;
        public float SampleTime {
            get => _SampleTime;
            set {
                if (_SampleTime == value) return;
                _SampleTime = value;
                this.OnPropertyChanged(_SampleTimePropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _PIDResultPropertyChangedEventArgs = new PropertyChangedEventArgs("PIDResult");
        float _PIDResult;
        /// <summary>
        /// Nothing in this object computes it from PGain, ITime or SampleTime; it holds only the
        /// last value written.
        /// </summary>
        public float PIDResult {
            get => _PIDResult;
            set {
                if (_PIDResult == value) return;
                _PIDResult = value;
                this.OnPropertyChanged(_PIDResultPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _PIDAdjustPropertyChangedEventArgs = new PropertyChangedEventArgs("PIDAdjust");
        float _PIDAdjust;
        public float PIDAdjust {
            get => _PIDAdjust;
            set {
                if (_PIDAdjust == value) return;
                _PIDAdjust = value;
                this.OnPropertyChanged(_PIDAdjustPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _ScrewCurrentSpeedPropertyChangedEventArgs = new PropertyChangedEventArgs("ScrewCurrentSpeed");
        float _ScrewCurrentSpeed;
        /// <summary>
        /// Not linked to ScrewMotorFreq or ScrewMotorRatedFreq. No ratio or percentage of the rated
        /// value is computed here.
        /// </summary>
        public float ScrewCurrentSpeed {
            get => _ScrewCurrentSpeed;
            set {
                if (_ScrewCurrentSpeed == value) return;
                _ScrewCurrentSpeed = value;
                this.OnPropertyChanged(_ScrewCurrentSpeedPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _PGainDispPropertyChangedEventArgs = new PropertyChangedEventArgs("PGainDisp");
        float _PGainDisp;
        /// <summary>
        /// Writing PGain leaves PGainDisp as it was, and the other way round, so the two can differ
        /// until a writer updates both.
        /// </summary>
        public float PGainDisp {
            get => _PGainDisp;
            set {
                if (_PGainDisp == value) return;
                _PGainDisp = value;
                this.OnPropertyChanged(_PGainDispPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _UnloadingTimePropertyChangedEventArgs = new PropertyChangedEventArgs("UnloadingTime");
        float _UnloadingTime;
        /// <summary>
        /// Time values such as this one and MixingTimeSet carry no unit in code. The number is
        /// stored as given, so the writer and the screens have to agree on the unit.
        /// </summary>
        public float UnloadingTime {
            get => _UnloadingTime;
            set {
                if (_UnloadingTime == value) return;
                _UnloadingTime = value;
                this.OnPropertyChanged(_UnloadingTimePropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _ZeroStableTimePropertyChangedEventArgs = new PropertyChangedEventArgs("ZeroStableTime");
        float _ZeroStableTime;
        /// <summary>
        /// ZeroStableTime, WeightStableTime and the per-bin StableTime values are separate fields.
        /// None of them takes a default from another.
        /// </summary>
        public float ZeroStableTime {
            get => _ZeroStableTime;
            set {
                if (_ZeroStableTime == value) return;
                _ZeroStableTime = value;
                this.OnPropertyChanged(_ZeroStableTimePropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _FlowSwitchEnablePropertyChangedEventArgs = new PropertyChangedEventArgs("FlowSwitchEnable");
        float _FlowSwitchEnable;
        /// <summary>
        /// Declared as float even though the name reads as a switch. Bindings and callers must
        /// treat it as a number.
        /// </summary>
        public float FlowSwitchEnable {
            // Every distinct float counts as a change. The values 1 and 1.0000001 differ as
            // floats, so both raise a notification, and a binding that wants an on/off state has
            // to map the number itself.
            get => _FlowSwitchEnable;
            set {
                if (_FlowSwitchEnable == value) return;
                _FlowSwitchEnable = value;
                this.OnPropertyChanged(_FlowSwitchEnablePropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _SampleTimeSetPropertyChangedEventArgs = new PropertyChangedEventArgs("SampleTimeSet");
        float _SampleTimeSet;
        /// <summary>
        /// Separate from SampleTime. Writing this setting does not copy it into SampleTime, and
        /// each raises its own notification.
        /// </summary>
        public float SampleTimeSet {
            get => _SampleTimeSet;
            set {
                if (_SampleTimeSet == value) return;
                _SampleTimeSet = value;
                this.OnPropertyChanged(_SampleTimeSetPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _ScrewMotorRatedFreqPropertyChangedEventArgs = new PropertyChangedEventArgs("ScrewMotorRatedFreq");
        float _ScrewMotorRatedFreq;
        /// <summary>
        /// Not used to cap ScrewMotorFreq or ScrewManualFreq; either can be stored above it.
        /// </summary>
        public float ScrewMotorRatedFreq {
            get => _ScrewMotorRatedFreq;
            set {
                if (_ScrewMotorRatedFreq == value) return;
                _ScrewMotorRatedFreq = value;
                this.OnPropertyChanged(_ScrewMotorRatedFreqPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _WeightStableTimePropertyChangedEventArgs = new PropertyChangedEventArgs("WeightStableTime");
        float _WeightStableTime;
        public float WeightStableTime {
            get => _WeightStableTime;
            set {
                if (_WeightStableTime == value) return;
                _WeightStableTime = value;
                this.OnPropertyChanged(_WeightStableTimePropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MaterialLowLimitSetPropertyChangedEventArgs = new PropertyChangedEventArgs("MaterialLowLimitSet");
        float _MaterialLowLimitSet;
        /// <summary>
        /// Setting this limit raises no IsErrorOfLack flag here, even when BinWeight already sits
        /// below it. The flags change only through their own setters.
        /// </summary>
        public float MaterialLowLimitSet {
            get => _MaterialLowLimitSet;
            set {
                if (_MaterialLowLimitSet == value) return;
                _MaterialLowLimitSet = value;
                this.OnPropertyChanged(_MaterialLowLimitSetPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _AlarmDeviationSetPropertyChangedEventArgs = new PropertyChangedEventArgs("AlarmDeviationSet");
        float _AlarmDeviationSet;
        /// <summary>
        /// Stored only. AlarmIsOn and the error flags are not recomputed when it changes.
        /// </summary>
        public float AlarmDeviationSet {
            get => _AlarmDeviationSet;
            set {
                if (_AlarmDeviationSet == value) return;
                _AlarmDeviationSet = value;
                this.OnPropertyChanged(_AlarmDeviationSetPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _WeightCorrectFactorPropertyChangedEventArgs = new PropertyChangedEventArgs("WeightCorrectFactor");
        float _WeightCorrectFactor;
        /// <summary>
        /// Not applied to BinWeight or MixBucketWeight here. Those readings are stored exactly as
        /// written, without this factor.
        /// </summary>
        public float WeightCorrectFactor {
            get => _WeightCorrectFactor;
            set {
                if (_WeightCorrectFactor == value) return;
                _WeightCorrectFactor = value;
                this.OnPropertyChanged(_WeightCorrectFactorPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _LackErrorSetPropertyChangedEventArgs = new PropertyChangedEventArgs("LackErrorSet");
        float _LackErrorSet;
        /// <summary>
        /// Kept apart from IsErrorOfScrewLack and the per-bin IsErrorOfLack flags; changing it sets
        /// none of them.
        /// </summary>
        public float LackErrorSet {
            get => _LackErrorSet;
            set {
                if (_LackErrorSet == value) return;
                _LackErrorSet = value;
                this.OnPropertyChanged(_LackErrorSetPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MixingTimeSetPropertyChangedEventArgs = new PropertyChangedEventArgs("MixingTimeSet");
        float _MixingTimeSet;
        public float MixingTimeSet {
            get => _MixingTimeSet;
            set {
                if (_MixingTimeSet == value) return;
                _MixingTimeSet = value;
                this.OnPropertyChanged(_MixingTimeSetPropertyChangedEventArgs);
            }
        }
        /// <summary>
        /// Per-bin FeedingDeviation values, paired with the FeedingDeviation property of the
        /// IngredientParams rows by suffix.
        /// </summary>
        static PropertyChangedEventArgs _FeedingDeviation_1PropertyChangedEventArgs = new PropertyChangedEventArgs("FeedingDeviation_1");
        float _FeedingDeviation_1;
        /// <summary>
        /// Goes with IngredientParams[0], a different object from Ingredients[0] even though both
        /// carry Number "1". A screen that shows both lists shows bin 1 in two separate rows.
        /// </summary>
        public float FeedingDeviation_1 {
            get => _FeedingDeviation_1;
            set {
                if (_FeedingDeviation_1 == value) return;
                _FeedingDeviation_1 = value;
                this.OnPropertyChanged(_FeedingDeviation_1PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _FeedingDeviation_2PropertyChangedEventArgs = new PropertyChangedEventArgs("FeedingDeviation_2");
        float _FeedingDeviation_2;
        public float FeedingDeviation_2 {
            get => _FeedingDeviation_2;
            set {
                if (_FeedingDeviation_2 == value) return;
                _FeedingDeviation_2 = value;
                this.OnPropertyChanged(_FeedingDeviation_2PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _FeedingDeviation_3PropertyChangedEventArgs = new PropertyChangedEventArgs("FeedingDeviation_3");
        float _FeedingDeviation_3;
        public float FeedingDeviation_3 {
            get => _FeedingDeviation_3;
            set {
                if (_FeedingDeviation_3 == value) return;
                _FeedingDeviation_3 = value;
                this.OnPropertyChanged(_FeedingDeviation_3PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _FeedingDeviation_4PropertyChangedEventArgs = new PropertyChangedEventArgs("FeedingDeviation_4");
        float _FeedingDeviation_4;
        public float FeedingDeviation_4 {
            get => _FeedingDeviation_4;
            set {
                if (_FeedingDeviation_4 == value) return;
                _FeedingDeviation_4 = value;
                this.OnPropertyChanged(_FeedingDeviation_4PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _FeedingDeviation_5PropertyChangedEventArgs = new PropertyChangedEventArgs("FeedingDeviation_5");
        float _FeedingDeviation_5;
        public float FeedingDeviation_5 {
            get => _FeedingDeviation_5;
            set {
                if (_FeedingDeviation_5 == value) return;
                _FeedingDeviation_5 = value;
                this.OnPropertyChanged(_FeedingDeviation_5PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _FeedingDeviation_6PropertyChangedEventArgs = new PropertyChangedEventArgs("FeedingDeviation_6");
        float _FeedingDeviation_6;
        public float FeedingDeviation_6 {
            get => _FeedingDeviation_6;
            set {
                if (_FeedingDeviation_6 == value) return;
                _FeedingDeviation_6 = value;
                this.OnPropertyChanged(_FeedingDeviation_6PropertyChangedEventArgs);
            }
        }
        /// <summary>
        /// Per-bin FeedSet values, paired with the FeedSet property of the IngredientParams rows by
        /// suffix.
        /// </summary>
        static PropertyChangedEventArgs _FeedSet_1PropertyChangedEventArgs = new PropertyChangedEventArgs("FeedSet_1");
        float _FeedSet_1;
        /// <summary>
        /// With BinCnt 1, FeedSet_2 to FeedSet_6 still store and notify, but only FeedSet_1 has a
        /// row in IngredientParams.
        /// </summary>
        public float FeedSet_1 {
            get => _FeedSet_1;
            set {
                if (_FeedSet_1 == value) return;
                _FeedSet_1 = value;
                this.OnPropertyChanged(_FeedSet_1PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _FeedSet_2PropertyChangedEventArgs = new PropertyChangedEventArgs("FeedSet_2");
        float _FeedSet_2;
        public float FeedSet_2 {
            get => _FeedSet_2;
            set {
                if (_FeedSet_2 == value) return;
                _FeedSet_2 = value;
                this.OnPropertyChanged(_FeedSet_2PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _FeedSet_3PropertyChangedEventArgs = new PropertyChangedEventArgs("FeedSet_3");
        float _FeedSet_3;
        public float FeedSet_3 {
            get => _FeedSet_3;
            set {
                if (_FeedSet_3 == value) return;
                _FeedSet_3 = value;
                this.OnPropertyChanged(_FeedSet_3PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _FeedSet_4PropertyChangedEventArgs = new PropertyChangedEventArgs("FeedSet_4");
        float _FeedSet_4;
        public float FeedSet_4 {
            get => _FeedSet_4;
            set {
                if (_FeedSet_4 == value) return;
                _FeedSet_4 = value;
                this.OnPropertyChanged(_FeedSet_4PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _FeedSet_5PropertyChangedEventArgs = new PropertyChangedEventArgs("FeedSet_5");
        float _FeedSet_5;
        public float FeedSet_5 {
            get => _FeedSet_5;
            set {
                if (_FeedSet_5 == value) return;
                _FeedSet_5 = value;
                this.OnPropertyChanged(_FeedSet_5PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _FeedSet_6PropertyChangedEventArgs = new PropertyChangedEventArgs("FeedSet_6");
        float _FeedSet_6;
        public float FeedSet_6 {
            get => _FeedSet_6;
            set {
                if (_FeedSet_6 == value) return;
                _FeedSet_6 = value;
                this.OnPropertyChanged(_FeedSet_6PropertyChangedEventArgs);
            }
        }
        /// <summary>
        /// Per-bin InitTime values, paired with the InitTime property of the IngredientParams rows
        /// by suffix.
        /// </summary>
        static PropertyChangedEventArgs _InitTime_1PropertyChangedEventArgs = new PropertyChangedEventArgs("InitTime_1");
        float _InitTime_1;
        /// <summary>
        /// InitTime_n and MinTime_n for the same bin are not compared, so MinTime may be stored
        /// above InitTime without any check.
        /// </summary>
        public float InitTime_1 {
            get => _InitTime_1;
            set {
                if (_InitTime_1 == value) return;
                _InitTime_1 = value;
                this.OnPropertyChanged(_InitTime_1PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _InitTime_2PropertyChangedEventArgs = new PropertyChangedEventArgs("InitTime_2");
        float _InitTime_2;
        public float InitTime_2 {
            get => _InitTime_2;
            set {
                if (_InitTime_2 == value) return;
                _InitTime_2 = value;
                this.OnPropertyChanged(_InitTime_2PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _InitTime_3PropertyChangedEventArgs = new PropertyChangedEventArgs("InitTime_3");
        float _InitTime_3;
        public float InitTime_3 {
            get => _InitTime_3;
            set {
                if (_InitTime_3 == value) return;
                _InitTime_3 = value;
                this.OnPropertyChanged(_InitTime_3PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _InitTime_4PropertyChangedEventArgs = new PropertyChangedEventArgs("InitTime_4");
        float _InitTime_4;
        public float InitTime_4 {
            get => _InitTime_4;
            set {
                if (_InitTime_4 == value) return;
                _InitTime_4 = value;
                this.OnPropertyChanged(_InitTime_4PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _InitTime_5PropertyChangedEventArgs = new PropertyChangedEventArgs("InitTime_5");
        float _InitTime_5;
        public float InitTime_5 {
            get => _InitTime_5;
            set {
                if (_InitTime_5 == value) return;
                _InitTime_5 = value;
                this.OnPropertyChanged(_InitTime_5PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _InitTime_6PropertyChangedEventArgs = new PropertyChangedEventArgs("InitTime_6");
        float _InitTime_6;
        public float InitTime_6 {
            get => _InitTime_6;
            set {
                if (_InitTime_6 == value) return;
                _InitTime_6 = value;
                this.OnPropertyChanged(_InitTime_6PropertyChangedEventArgs);
            }
        }
        /// <summary>
        /// Per-bin MinTime values, paired with the MinTime property of the IngredientParams rows by
        /// suffix.
        /// </summary>
        static PropertyChangedEventArgs _MinTime_1PropertyChangedEventArgs = new PropertyChangedEventArgs("MinTime_1");
        float _MinTime_1;
        /// <summary>
        /// Zero and negative times are stored as written. The per-bin parameters have no range
        /// checks, like the unit-wide ones.
        /// </summary>
        public float MinTime_1 {
            get => _MinTime_1;
            set {
                if (_MinTime_1 == value) return;
                _MinTime_1 = value;
                this.OnPropertyChanged(_MinTime_1PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MinTime_2PropertyChangedEventArgs = new PropertyChangedEventArgs("MinTime_2");
        float _MinTime_2;
        public float MinTime_2 {
            get => _MinTime_2;
            set {
                if (_MinTime_2 == value) return;
                _MinTime_2 = value;
                this.OnPropertyChanged(_MinTime_2PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MinTime_3PropertyChangedEventArgs = new PropertyChangedEventArgs("MinTime_3");
        float _MinTime_3;
        public float MinTime_3 {
            get => _MinTime_3;
            set {
                if (_MinTime_3 == value) return;
                _MinTime_3 = value;
                this.OnPropertyChanged(_MinTime_3PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MinTime_4PropertyChangedEventArgs = new PropertyChangedEventArgs("MinTime_4");
        float _MinTime_4;
        public float MinTime_4 {
            get => _MinTime_4;
            set {
                if (_MinTime_4 == value) return;
                _MinTime_4 = value;
                this.OnPropertyChanged(_MinTime_4PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MinTime_5PropertyChangedEventArgs = new PropertyChangedEventArgs("MinTime_5");
        float _MinTime_5;
        public float MinTime_5 {
            get => _MinTime_5;
            set {
                if (_MinTime_5 == value) return;
                _MinTime_5 = value;
                this.OnPropertyChanged(_MinTime_5PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _MinTime_6PropertyChangedEventArgs = new PropertyChangedEventArgs("MinTime_6");
        float _MinTime_6;
        public float MinTime_6 {
            get => _MinTime_6;
            set {
                if (_MinTime_6 == value) return;
                _MinTime_6 = value;
                this.OnPropertyChanged(_MinTime_6PropertyChangedEventArgs);
            }
        }
        /// <summary>
        /// Per-bin StableTime values, paired with the StableTime property of the IngredientParams
        /// rows by suffix.
        /// </summary>
        static PropertyChangedEventArgs _StableTime_1PropertyChangedEventArgs = new PropertyChangedEventArgs("StableTime_1");
        float _StableTime_1;
        /// <summary>
        /// Independent of the unit-wide WeightStableTime and ZeroStableTime. Writing those does not
        /// change any StableTime value, and the reverse holds too.
        /// </summary>
        public float StableTime_1 {
            get => _StableTime_1;
            set {
                if (_StableTime_1 == value) return;
                _StableTime_1 = value;
                this.OnPropertyChanged(_StableTime_1PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _StableTime_2PropertyChangedEventArgs = new PropertyChangedEventArgs("StableTime_2");
        float _StableTime_2;
        public float StableTime_2 {
            get => _StableTime_2;
            set {
                if (_StableTime_2 == value) return;
                _StableTime_2 = value;
                this.OnPropertyChanged(_StableTime_2PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _StableTime_3PropertyChangedEventArgs = new PropertyChangedEventArgs("StableTime_3");
        float _StableTime_3;
        public float StableTime_3 {
            get => _StableTime_3;
            set {
                if (_StableTime_3 == value) return;
                _StableTime_3 = value;
                this.OnPropertyChanged(_StableTime_3PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _StableTime_4PropertyChangedEventArgs = new PropertyChangedEventArgs("StableTime_4");
        float _StableTime_4;
        public float StableTime_4 {
            get => _StableTime_4;
            set {
                if (_StableTime_4 == value) return;
                _StableTime_4 = value;
                this.OnPropertyChanged(_StableTime_4PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _StableTime_5PropertyChangedEventArgs = new PropertyChangedEventArgs("StableTime_5");
        float _StableTime_5;
        public float StableTime_5 {
            get => _StableTime_5;
            set {
                if (_StableTime_5 == value) return;
                _StableTime_5 = value;
                this.OnPropertyChanged(_StableTime_5PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _StableTime_6PropertyChangedEventArgs = new PropertyChangedEventArgs("StableTime_6");
        float _StableTime_6;
        public float StableTime_6 {
            get => _StableTime_6;
            set {
                if (_StableTime_6 == value) return;
                _StableTime_6 = value;
                this.OnPropertyChanged(_StableTime_6PropertyChangedEventArgs);
            }
        }
        /// <summary>
        /// Per-bin BinAlarmSet values, paired with the BinAlarmSet property of the IngredientParams
        /// rows by suffix.
        /// </summary>
        static PropertyChangedEventArgs _BinAlarmSet_1PropertyChangedEventArgs = new PropertyChangedEventArgs("BinAlarmSet_1");
        float _BinAlarmSet_1;
        /// <summary>
        /// Setting it does not change IsErrorOfLack_1, IsErrorOfAdd_1 or AlarmIsOn; it is a stored
        /// value only.
        /// </summary>
        public float BinAlarmSet_1 {
            get => _BinAlarmSet_1;
            set {
                if (_BinAlarmSet_1 == value) return;
                _BinAlarmSet_1 = value;
                this.OnPropertyChanged(_BinAlarmSet_1PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _BinAlarmSet_2PropertyChangedEventArgs = new PropertyChangedEventArgs("BinAlarmSet_2");
        float _BinAlarmSet_2;
        public float BinAlarmSet_2 {
            get => _BinAlarmSet_2;
            set {
                if (_BinAlarmSet_2 == value) return;
                _BinAlarmSet_2 = value;
                this.OnPropertyChanged(_BinAlarmSet_2PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _BinAlarmSet_3PropertyChangedEventArgs = new PropertyChangedEventArgs("BinAlarmSet_3");
        float _BinAlarmSet_3;
        public float BinAlarmSet_3 {
            get => _BinAlarmSet_3;
            set {
                if (_BinAlarmSet_3 == value) return;
                _BinAlarmSet_3 = value;
                this.OnPropertyChanged(_BinAlarmSet_3PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _BinAlarmSet_4PropertyChangedEventArgs = new PropertyChangedEventArgs("BinAlarmSet_4");
        float _BinAlarmSet_4;
        public float BinAlarmSet_4 {
            get => _BinAlarmSet_4;
            set {
                if (_BinAlarmSet_4 == value) return;
                _BinAlarmSet_4 = value;
                this.OnPropertyChanged(_BinAlarmSet_4PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _BinAlarmSet_5PropertyChangedEventArgs = new PropertyChangedEventArgs("BinAlarmSet_5");
        float _BinAlarmSet_5;
        public float BinAlarmSet_5 {
            get => _BinAlarmSet_5;
            set {
                if (_BinAlarmSet_5 == value) return;
                _BinAlarmSet_5 = value;
                this.OnPropertyChanged(_BinAlarmSet_5PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _BinAlarmSet_6PropertyChangedEventArgs = new PropertyChangedEventArgs("BinAlarmSet_6");
        float _BinAlarmSet_6;
        public float BinAlarmSet_6 {
            get => _BinAlarmSet_6;
            set {
                if (_BinAlarmSet_6 == value) return;
                _BinAlarmSet_6 = value;
                this.OnPropertyChanged(_BinAlarmSet_6PropertyChangedEventArgs);
            }
        }
        /// <summary>
        /// Per-bin IsErrorOfLack flags. They are not paired with any row, so a per-bin alarm
        /// display has to bind to these properties directly.
        /// </summary>
        static PropertyChangedEventArgs _IsErrorOfLack_1PropertyChangedEventArgs = new PropertyChangedEventArgs("IsErrorOfLack_1");
        bool _IsErrorOfLack_1;
        /// <summary>
        /// Suffix 1 lines up with Ingredients[0] and IngredientParams[0] by position only. Because
        /// no pairing exists, a screen listing rows has to read this flag from the WeighterC
        /// object, not from a row.
        /// </summary>
        public bool IsErrorOfLack_1 {
            get => _IsErrorOfLack_1;
            set {
                if (_IsErrorOfLack_1 == value) return;
                _IsErrorOfLack_1 = value;
                this.OnPropertyChanged(_IsErrorOfLack_1PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _IsErrorOfLack_2PropertyChangedEventArgs = new PropertyChangedEventArgs("IsErrorOfLack_2");
        bool _IsErrorOfLack_2;
        public bool IsErrorOfLack_2 {
            get => _IsErrorOfLack_2;
            set {
                if (_IsErrorOfLack_2 == value) return;
                _IsErrorOfLack_2 = value;
                this.OnPropertyChanged(_IsErrorOfLack_2PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _IsErrorOfLack_3PropertyChangedEventArgs = new PropertyChangedEventArgs("IsErrorOfLack_3");
        bool _IsErrorOfLack_3;
        public bool IsErrorOfLack_3 {
            get => _IsErrorOfLack_3;
            set {
                if (_IsErrorOfLack_3 == value) return;
                _IsErrorOfLack_3 = value;
                this.OnPropertyChanged(_IsErrorOfLack_3PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _IsErrorOfLack_4PropertyChangedEventArgs = new PropertyChangedEventArgs("IsErrorOfLack_4");
        bool _IsErrorOfLack_4;
        public bool IsErrorOfLack_4 {
            get => _IsErrorOfLack_4;
            set {
                if (_IsErrorOfLack_4 == value) return;
                _IsErrorOfLack_4 = value;
                this.OnPropertyChanged(_IsErrorOfLack_4PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _IsErrorOfLack_5PropertyChangedEventArgs = new PropertyChangedEventArgs("IsErrorOfLack_5");
        bool _IsErrorOfLack_5;
        public bool IsErrorOfLack_5 {
            get => _IsErrorOfLack_5;
            set {
                if (_IsErrorOfLack_5 == value) return;
                _IsErrorOfLack_5 = value;
                this.OnPropertyChanged(_IsErrorOfLack_5PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _IsErrorOfLack_6PropertyChangedEventArgs = new PropertyChangedEventArgs("IsErrorOfLack_6");
        bool _IsErrorOfLack_6;
        public bool IsErrorOfLack_6 {
            get => _IsErrorOfLack_6;
            set {
                if (_IsErrorOfLack_6 == value) return;
                _IsErrorOfLack_6 = value;
                this.OnPropertyChanged(_IsErrorOfLack_6PropertyChangedEventArgs);
            }
        }
        /// <summary>
        /// Per-bin IsErrorOfAdd flags. Like IsErrorOfLack, they are not mirrored into the rows.
        /// </summary>
        static PropertyChangedEventArgs _IsErrorOfAdd_1PropertyChangedEventArgs = new PropertyChangedEventArgs("IsErrorOfAdd_1");
        bool _IsErrorOfAdd_1;
        /// <summary>
        /// Can be true together with IsErrorOfLack_1; the setters do not make the two exclusive.
        /// </summary>
        public bool IsErrorOfAdd_1 {
            get => _IsErrorOfAdd_1;
            set {
                if (_IsErrorOfAdd_1 == value) return;
                _IsErrorOfAdd_1 = value;
                this.OnPropertyChanged(_IsErrorOfAdd_1PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _IsErrorOfAdd_2PropertyChangedEventArgs = new PropertyChangedEventArgs("IsErrorOfAdd_2");
        bool _IsErrorOfAdd_2;
        public bool IsErrorOfAdd_2 {
            get => _IsErrorOfAdd_2;
            set {
                if (_IsErrorOfAdd_2 == value) return;
                _IsErrorOfAdd_2 = value;
                this.OnPropertyChanged(_IsErrorOfAdd_2PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _IsErrorOfAdd_3PropertyChangedEventArgs = new PropertyChangedEventArgs("IsErrorOfAdd_3");
        bool _IsErrorOfAdd_3;
        public bool IsErrorOfAdd_3 {
            get => _IsErrorOfAdd_3;
            set {
                if (_IsErrorOfAdd_3 == value) return;
                _IsErrorOfAdd_3 = value;
                this.OnPropertyChanged(_IsErrorOfAdd_3PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _IsErrorOfAdd_4PropertyChangedEventArgs = new PropertyChangedEventArgs("IsErrorOfAdd_4");
        bool _IsErrorOfAdd_4;
        public bool IsErrorOfAdd_4 {
            get => _IsErrorOfAdd_4;
            set {
                if (_IsErrorOfAdd_4 == value) return;
                _IsErrorOfAdd_4 = value;
                this.OnPropertyChanged(_IsErrorOfAdd_4PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _IsErrorOfAdd_5PropertyChangedEventArgs = new PropertyChangedEventArgs("IsErrorOfAdd_5");
        bool _IsErrorOfAdd_5;
        public bool IsErrorOfAdd_5 {
            get => _IsErrorOfAdd_5;
            set {
                if (_IsErrorOfAdd_5 == value) return;
                _IsErrorOfAdd_5 = value;
                this.OnPropertyChanged(_IsErrorOfAdd_5PropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _IsErrorOfAdd_6PropertyChangedEventArgs = new PropertyChangedEventArgs("IsErrorOfAdd_6");
        bool _IsErrorOfAdd_6;
        public bool IsErrorOfAdd_6 {
            get => _IsErrorOfAdd_6;
            set {
                if (_IsErrorOfAdd_6 == value) return;
                _IsErrorOfAdd_6 = value;
                this.OnPropertyChanged(_IsErrorOfAdd_6PropertyChangedEventArgs);
            }
        }
        /// <summary>
        /// Unit-wide error flags. None of them updates AlarmIsOn here; each is set separately.
        /// </summary>
        static PropertyChangedEventArgs _IsErrorOfScrewLackPropertyChangedEventArgs = new PropertyChangedEventArgs("IsErrorOfScrewLack");
        bool _IsErrorOfScrewLack;
        /// <summary>
        /// Unit-wide and separate from the six per-bin IsErrorOfLack flags. Setting any of those
        /// does not set this one.
        /// </summary>
        public bool IsErrorOfScrewLack {
            get => _IsErrorOfScrewLack;
            set {
                if (_IsErrorOfScrewLack == value) return;
                _IsErrorOfScrewLack = value;
                this.OnPropertyChanged(_IsErrorOfScrewLackPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _IsErrorOfScrewFlowPropertyChangedEventArgs = new PropertyChangedEventArgs("IsErrorOfScrewFlow");
        bool _IsErrorOfScrewFlow;
        public bool IsErrorOfScrewFlow {
            get => _IsErrorOfScrewFlow;
            set {
                if (_IsErrorOfScrewFlow == value) return;
                _IsErrorOfScrewFlow = value;
                this.OnPropertyChanged(_IsErrorOfScrewFlowPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _IsErrorOfBlenderPropertyChangedEventArgs = new PropertyChangedEventArgs("IsErrorOfBlender");
        bool _IsErrorOfBlender;
        public bool IsErrorOfBlender {
            get => _IsErrorOfBlender;
            set {
                if (_IsErrorOfBlender == value) return;
                _IsErrorOfBlender = value;
                this.OnPropertyChanged(_IsErrorOfBlenderPropertyChangedEventArgs);
            }
        }
        static PropertyChangedEventArgs _IsErrorOfScramPropertyChangedEventArgs = new PropertyChangedEventArgs("IsErrorOfScram");
        bool _IsErrorOfScram;
        /// <summary>
        /// Stored like the other flags, and it stops nothing here. MixIsOn, ScrewMotorIsOn and the
        /// valve flag keep their values when it turns true.
        /// </summary>
        public bool IsErrorOfScram {
            get => _IsErrorOfScram;
            set {
                if (_IsErrorOfScram == value) return;
                _IsErrorOfScram = value;
                this.OnPropertyChanged(_IsErrorOfScramPropertyChangedEventArgs);
            }
        }

        static PropertyChangedEventArgs _IsErrorOfBlender2PropertyChangedEventArgs = new PropertyChangedEventArgs("IsErrorOfBlender2");
        bool _IsErrorOfBlender2;
        /// <summary>
        /// Separate from IsErrorOfBlender, with its own field and event args. Both can be true at
        /// once, and each is cleared on its own.
        /// </summary>
        public bool IsErrorOfBlender2 {
            get => _IsErrorOfBlender2;
            set {
                if (_IsErrorOfBlender2 == value) return;
                _IsErrorOfBlender2 = value;
                this.OnPropertyChanged(_IsErrorOfBlender2PropertyChangedEventArgs);
            }
        }

        static PropertyChangedEventArgs _IsErrorOfMixerMotorPropertyChangedEventArgs = new PropertyChangedEventArgs("IsErrorOfMixerMotor");
        bool _IsErrorOfMixerMotor;
        /// <summary>
        /// Not linked to MixIsOn, so the mixer can be reported as on while this flag is also true.
        /// </summary>
        public bool IsErrorOfMixerMotor {
            get => _IsErrorOfMixerMotor;
            set {
                if (_IsErrorOfMixerMotor == value) return;
                _IsErrorOfMixerMotor = value;
                this.OnPropertyChanged(_IsErrorOfMixerMotorPropertyChangedEventArgs);
            }
        }

        /// <summary>
        /// Changes the bin count and rebuilds both row lists. The rows are recreated even when
        /// bincnt equals the current count. The rules on zero, negative values and counts above six
        /// from the constructor apply here too.
        /// </summary>
        public void BinsReBinding(int bincnt) {
            // Goes through the protected setter, so a repeated count raises no BinCnt
            // notification. Subscribers that watch only BinCnt are then not told that the rows
            // were replaced.
            this.BinCnt = bincnt;
            // BinCnt is already updated when this runs, so the loops use the new count.
            BinsBinding();
        }

        /// <summary>
        /// Rebuilds Ingredients and IngredientParams from scratch. Each row gets a 1-based Number
        /// string and is paired with the matching suffixed properties. For example, with BinCnt 2
        /// the rows get Numbers "1" and "2", and the second Ingredients row is paired with
        /// MixPSet_2, MixPDisp_2 and so on.
        /// </summary>
        private void BinsBinding() {
            // Old rows are dropped, not reused, so nothing kept from a previous build stays in
            // either list.
            Ingredients.Clear();
            // With BinCnt 3 the loop runs for i = 0, 1 and 2 and builds rows numbered "1", "2" and
            // "3". The condition is checked against BinCnt before each pass.
            for (int i = 0; i < BinCnt; i++) {
                // Suffixes start at 1 while list indexes start at 0. This offset is what lines row
                // i up with property _(i+1).
                int num = i + 1;

                // Created before any pairing, so SetBinding always receives a non-null row as its
                // target.
                var ingredient = new IngredientCell();
                // The row's Number matches the suffix used in the names below. Screens can
                // therefore show the bin number without recomputing it.
                ingredient.Number = num.ToString();

                // Source and target property names are both plain strings, so the compiler does
                // not check them. Renaming any suffixed property or any IngredientCell member must
                // be matched here by hand.
                Misc.BindingOperations.SetBinding(this, "MixPSet_" + num.ToString(), ingredient, "MixPSet");
                // num.ToString() uses the current culture, but a positive int formats as plain
                // digits, so the names come out as "MixPDisp_1" through "MixPDisp_6".
                Misc.BindingOperations.SetBinding(this, "MixPDisp_" + num.ToString(), ingredient, "MixPDisp");
                // Each pairing names its own source and target, so the order of these six calls
                // does not decide which value lands where.
                Misc.BindingOperations.SetBinding(this, "MixCumPercent_" + num.ToString(), ingredient, "MixCumPercent");
                Misc.BindingOperations.SetBinding(this, "MixSet_" + num.ToString(), ingredient, "MixSet");
                Misc.BindingOperations.SetBinding(this, "MixDisp_" + num.ToString(), ingredient, "MixDisp");
                Misc.BindingOperations.SetBinding(this, "MixCum_" + num.ToString(), ingredient, "MixCum");

                // The row is added only after all its pairings are made, so a row in the list is
                // already connected.
                Ingredients.Add(ingredient);
            }

            // The second list is cleared only after the first is rebuilt. Between those two steps,
            // the two lists can briefly hold different counts.
            IngredientParams.Clear();
            // BinCnt is read again for this loop. Nothing between the two loops changes it, so
            // both lists end with the same count.
            for (int i = 0; i < BinCnt; i++) {
                // Computed the same way as in the first loop, so the parameter row at index i and
                // the ingredient row at index i carry the same suffix.
                int num = i + 1;

                // A different type from IngredientCell, so the data for one bin is split across
                // two objects, one in each list.
                var ingredientParam = new IngredientParamCell();
                ingredientParam.Number = num.ToString();

                // The same string-based pairing as above, here for the IngredientParams members. A
                // renamed member must be updated here by hand as well.
                Misc.BindingOperations.SetBinding(this, "FeedingDeviation_" + num.ToString(), ingredientParam, "FeedingDeviation");
                // FeedSet follows the same name rule: row index i is paired with FeedSet_(i+1), so
                // IngredientParams[2] gets FeedSet_3.
                Misc.BindingOperations.SetBinding(this, "FeedSet_" + num.ToString(), ingredientParam, "FeedSet");
                Misc.BindingOperations.SetBinding(this, "InitTime_" + num.ToString(), ingredientParam, "InitTime");
                Misc.BindingOperations.SetBinding(this, "MinTime_" + num.ToString(), ingredientParam, "MinTime");
                Misc.BindingOperations.SetBinding(this, "StableTime_" + num.ToString(), ingredientParam, "StableTime");
                // BinAlarmSet_n goes to IngredientParams, not to Ingredients. The two lists carry
                // disjoint sets of per-bin properties.
                Misc.BindingOperations.SetBinding(this, "BinAlarmSet_" + num.ToString(), ingredientParam, "BinAlarmSet");
              

                // After both loops, both lists hold BinCnt entries, and the entries at the same
                // index share the same Number.
                IngredientParams.Add(ingredientParam);
            }
        }

        #region IPropertyOpt Members

        /// <summary>
        /// Returns null rather than an empty array. Callers of this interface member must handle
        /// null.
        /// </summary>
        public string[] GetSyncPropNames() {
            // Returned unconditionally; no field and no BinCnt value affects it.
            return null;
        }

        /// <summary>
        /// Reports identity, colour, bin count and the two row lists as not synced. The row lists
        /// are rebuilt locally by BinsBinding, and BinCnt changes only through BinsReBinding. A new
        /// property that should stay local has to be added to this array.
        /// </summary>
        public string[] GetNoSyncPropNames() {
            // A new array is built on each call, so a caller that edits the returned array does
            // not change what the next call returns. Its strings must match the property names
            // exactly, like the event-args names.
            return new string[] { "Number", "Color", "BinCnt", "Ingredients", "IngredientParams" };
        }
        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Takes the event-args object prepared in advance, so no allocation happens per change.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) {
            // The handler is copied to a local first. If the last subscriber detaches between the
            // null check and the call, the copy still holds a non-null delegate, so the call
            // cannot fail on null.
            var eh = this.PropertyChanged;
            // With no subscriber the call is skipped, so setters work on an object that nothing is
            // bound to, as during construction.
            if (eh != null)
                eh(this, eventArgs);
        }
        #endregion

    }
}
