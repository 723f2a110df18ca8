/*
 * Holds a flat set of float and bool values under a single object and announces every real change
 * to them through INotifyPropertyChanged. Each public property keeps its own private field, and
 * its setter only writes and raises PropertyChanged when the new value differs from the stored
 * one. Setters feed one shared path, OnPropertyChanged, which invokes the PropertyChanged handlers
 * synchronously with the property's name. No property reads, derives or resets another, so set
 * values, actual values, change flags and error flags are related only by whatever callers write
 * into them.
 */
using System.ComponentModel;

namespace LANROTEC.Winder.Common
{
	/// <summary>
	/// A plain data holder with change notification and no validation: any float, including
	/// negative, infinite or NaN, and any bool is accepted as written.
	/// </summary>
	public class WinderAccessory:INotifyPropertyChanged
	{
		/// <summary>
		/// Nothing is initialised here, so every float starts at 0 and every bool at false, and no
		/// PropertyChanged event is raised for these starting values.
		/// </summary>
		public WinderAccessory()
		{
		}

		#region Properties

		/// <summary>
		/// VelocitySet and Velocity have separate fields; writing one never changes the other or
		/// IsVelocityChanged, so keeping them consistent is the writer's job.
		/// </summary>
		public float VelocitySet
		{
			get { return _velocitySet; }
			// Setter pattern shared by every property: compare, store, then notify. Example: with
			// the field at 0, setting 1.5 stores it and raises one "VelocitySet" event; setting
			// 1.5 again fails the comparison and raises nothing. The field is written before
			// handlers run, so a handler reading VelocitySet already sees the new value.
			set { if (_velocitySet != value) { _velocitySet = value; OnPropertyChanged(new PropertyChangedEventArgs("VelocitySet")); } }
		}

		/// <summary>
		/// Nothing in this class sets or clears this flag, so it stays as last written until a
		/// caller changes it.
		/// </summary>
		public bool IsVelocityChanged
		{
			get { return _isVelocityChanged; }
			set { if (_isVelocityChanged != value) { _isVelocityChanged = value; OnPropertyChanged(new PropertyChangedEventArgs("IsVelocityChanged")); } }
		}

		public float Velocity
		{
			get { return _velocity; }
			// Float comparison with != follows IEEE rules: NaN != NaN is true, so writing NaN
			// twice raises two events, while writing -0 over 0 compares equal and raises none.
			set { if (_velocity != value) { _velocity = value; OnPropertyChanged(new PropertyChangedEventArgs("Velocity")); } }
		}

		public float Traction1Current
		{
			get { return _traction1Current; }
			// The string passed to PropertyChangedEventArgs is typed by hand and must match the
			// property name exactly, because listeners that filter by name compare against it;
			// renaming the property without the string breaks that match.
			set { if (_traction1Current != value) { _traction1Current = value; OnPropertyChanged(new PropertyChangedEventArgs("Traction1Current")); } }
		}

		public bool IsTraction1On
		{
			get { return _isTraction1On; }
			set { if (_isTraction1On != value) { _isTraction1On = value; OnPropertyChanged(new PropertyChangedEventArgs("IsTraction1On")); } }
		}

		public bool IsTraction1OnSet
		{
			get { return _isTraction1OnSet; }
			set { if (_isTraction1OnSet != value) { _isTraction1OnSet = value; OnPropertyChanged(new PropertyChangedEventArgs("IsTraction1OnSet")); } }
		}

		/// <summary>
		/// This value and Traction2TensionSet sit in different fields; no conversion or copying
		/// between the two happens in this class.
		/// </summary>
		public float Traction2TensionKgSet
		{
			get { return _traction2TensionKgSet; }
			set { if (_traction2TensionKgSet != value) { _traction2TensionKgSet = value; OnPropertyChanged(new PropertyChangedEventArgs("Traction2TensionKgSet")); } }
		}

		public float Traction2TensionKg
		{
			get { return _traction2TensionKg; }
			set { if (_traction2TensionKg != value) { _traction2TensionKg = value; OnPropertyChanged(new PropertyChangedEventArgs("Traction2TensionKg")); } }
		}

		public float Traction2Current
		{
			get { return _traction2Current; }
			set { if (_traction2Current != value) { _traction2Current = value; OnPropertyChanged(new PropertyChangedEventArgs("Traction2Current")); } }
		}

		/// <summary>
		/// A bool property like any other here: setting it does not switch, enable or block
		/// anything else in this object.
		/// </summary>
		public bool IsTraction2Manual
		{
			get { return _isTraction2Manual; }
			set { if (_isTraction2Manual != value) { _isTraction2Manual = value; OnPropertyChanged(new PropertyChangedEventArgs("IsTraction2Manual")); } }
		}

		public bool IsTraction2On
		{
			get { return _isTraction2On; }
			set { if (_isTraction2On != value) { _isTraction2On = value; OnPropertyChanged(new PropertyChangedEventArgs("IsTraction2On")); } }
		}

		public bool IsTraction2OnSet
		{
			get { return _isTraction2OnSet; }
			set { if (_isTraction2OnSet != value) { _isTraction2OnSet = value; OnPropertyChanged(new PropertyChangedEventArgs("IsTraction2OnSet")); } }
		}

		public bool IsRotaryForw
		{
			get { return _isRotaryForw; }
			set { if (_isRotaryForw != value) { _isRotaryForw = value; OnPropertyChanged(new PropertyChangedEventArgs("IsRotaryForw")); } }
		}

		public bool IsRotaryBackw
		{
			get { return _isRotaryBackw; }
			set { if (_isRotaryBackw != value) { _isRotaryBackw = value; OnPropertyChanged(new PropertyChangedEventArgs("IsRotaryBackw")); } }
		}

		/// <summary>
		/// The limit, turn and origin-sign flags for the rotary side are independent bools; nothing
		/// here makes them mutually exclusive, so several can be true at once.
		/// </summary>
		public bool IsRotaryForwLimit
		{
			get { return _isRotaryForwLimit; }
			set { if (_isRotaryForwLimit != value) { _isRotaryForwLimit = value; OnPropertyChanged(new PropertyChangedEventArgs("IsRotaryForwLimit")); } }
		}

		public bool IsRotaryForwTurn
		{
			get { return _isRotaryForwTurn; }
			set { if (_isRotaryForwTurn != value) { _isRotaryForwTurn = value; OnPropertyChanged(new PropertyChangedEventArgs("IsRotaryForwTurn")); } }
		}

		public bool IsRotaryOrgSign
		{
			get { return _isRotaryOrgSign; }
			set { if (_isRotaryOrgSign != value) { _isRotaryOrgSign = value; OnPropertyChanged(new PropertyChangedEventArgs("IsRotaryOrgSign")); } }
		}

		public bool IsRotaryBackwLimit
		{
			get { return _isRotaryBackwLimit; }
			set { if (_isRotaryBackwLimit != value) { _isRotaryBackwLimit = value; OnPropertyChanged(new PropertyChangedEventArgs("IsRotaryBackwLimit")); } }
		}

		public bool IsRotaryBackwTurn
		{
			get { return _isRotaryBackwTurn; }
			set { if (_isRotaryBackwTurn != value) { _isRotaryBackwTurn = value; OnPropertyChanged(new PropertyChangedEventArgs("IsRotaryBackwTurn")); } }
		}

		public float RotaryFreqSet
		{
			get { return _rotaryFreqSet; }
			set { if (_rotaryFreqSet != value) { _rotaryFreqSet = value; OnPropertyChanged(new PropertyChangedEventArgs("RotaryFreqSet")); } }
		}

		/// <summary>
		/// As with IsVelocityChanged, writing RotaryFreqSet does not raise this flag; a caller must
		/// set and clear it itself.
		/// </summary>
		public bool IsRotaryFreqChanged
		{
			get { return _isRotaryFreqChanged; }
			set { if (_isRotaryFreqChanged != value) { _isRotaryFreqChanged = value; OnPropertyChanged(new PropertyChangedEventArgs("IsRotaryFreqChanged")); } }
		}

		public float RotaryFreq
		{
			get { return _rotaryFreq; }
			set { if (_rotaryFreq != value) { _rotaryFreq = value; OnPropertyChanged(new PropertyChangedEventArgs("RotaryFreq")); } }
		}

		public float RotaryCurrent
		{
			get { return _rotaryCurrent; }
			set { if (_rotaryCurrent != value) { _rotaryCurrent = value; OnPropertyChanged(new PropertyChangedEventArgs("RotaryCurrent")); } }
		}

		public bool IsRotaryOrg
		{
			get { return _isRotaryOrg; }
			set { if (_isRotaryOrg != value) { _isRotaryOrg = value; OnPropertyChanged(new PropertyChangedEventArgs("IsRotaryOrg")); } }
		}

		/// <summary>
		/// RotaryOrg and IsRotaryOrg use distinct fields and raise distinct event names, so a
		/// listener bound to one is not told about the other.
		/// </summary>
		public bool RotaryOrg
		{
			get { return _rotaryOrg; }
			set { if (_rotaryOrg != value) { _rotaryOrg = value; OnPropertyChanged(new PropertyChangedEventArgs("RotaryOrg")); } }
		}

		public bool IsRotaryOn
		{
			get { return _isRotaryOn; }
			set { if (_isRotaryOn != value) { _isRotaryOn = value; OnPropertyChanged(new PropertyChangedEventArgs("IsRotaryOn")); } }
		}

		/// <summary>
		/// Same split as RotaryOrg: RotaryOn and IsRotaryOn change and notify independently.
		/// </summary>
		public bool RotaryOn
		{
			get { return _rotaryOn; }
			set { if (_rotaryOn != value) { _rotaryOn = value; OnPropertyChanged(new PropertyChangedEventArgs("RotaryOn")); } }
		}

		public bool IsTraction1Debug
		{
			get { return _isTraction1Debug; }
			set { if (_isTraction1Debug != value) { _isTraction1Debug = value; OnPropertyChanged(new PropertyChangedEventArgs("IsTraction1Debug")); } }
		}

		public float Traction1RollerD
		{
			get { return _traction1RollerD; }
			set { if (_traction1RollerD != value) { _traction1RollerD = value; OnPropertyChanged(new PropertyChangedEventArgs("Traction1RollerD")); } }
		}

		public float Traction1GearRatio
		{
			get { return _traction1GearRatio; }
			set { if (_traction1GearRatio != value) { _traction1GearRatio = value; OnPropertyChanged(new PropertyChangedEventArgs("Traction1GearRatio")); } }
		}

		public float Traction1SyncV
		{
			get { return _traction1SyncV; }
			set { if (_traction1SyncV != value) { _traction1SyncV = value; OnPropertyChanged(new PropertyChangedEventArgs("Traction1SyncV")); } }
		}

		public float Traction1Velocity
		{
			get { return _traction1Velocity; }
			set { if (_traction1Velocity != value) { _traction1Velocity = value; OnPropertyChanged(new PropertyChangedEventArgs("Traction1Velocity")); } }
		}

		public float Traction2Tension
		{
			get { return _traction2Tension; }
			set { if (_traction2Tension != value) { _traction2Tension = value; OnPropertyChanged(new PropertyChangedEventArgs("Traction2Tension")); } }
		}

		/// <summary>
		/// Independent of Traction2Tension and Traction2TensionKgSet; each of the three keeps its
		/// own stored value.
		/// </summary>
		public float Traction2TensionSet
		{
			get { return _traction2TensionSet; }
			set { if (_traction2TensionSet != value) { _traction2TensionSet = value; OnPropertyChanged(new PropertyChangedEventArgs("Traction2TensionSet")); } }
		}

		public float Traction2Gain
		{
			get { return _traction2Gain; }
			set { if (_traction2Gain != value) { _traction2Gain = value; OnPropertyChanged(new PropertyChangedEventArgs("Traction2Gain")); } }
		}

		public float Traction2ITime
		{
			get { return _traction2ITime; }
			set { if (_traction2ITime != value) { _traction2ITime = value; OnPropertyChanged(new PropertyChangedEventArgs("Traction2ITime")); } }
		}

		public float Traction2Factor
		{
			get { return _traction2Factor; }
			set { if (_traction2Factor != value) { _traction2Factor = value; OnPropertyChanged(new PropertyChangedEventArgs("Traction2Factor")); } }
		}

		public float Traction2RollerD
		{
			get { return _traction2RollerD; }
			set { if (_traction2RollerD != value) { _traction2RollerD = value; OnPropertyChanged(new PropertyChangedEventArgs("Traction2RollerD")); } }
		}

		public float Traction2GearRatio
		{
			get { return _traction2GearRatio; }
			set { if (_traction2GearRatio != value) { _traction2GearRatio = value; OnPropertyChanged(new PropertyChangedEventArgs("Traction2GearRatio")); } }
		}

		/// <summary>
		/// Only stored and announced; no calculation behind it exists in this class, so its value
		/// is whatever was last assigned.
		/// </summary>
		public float Traction2PIDResult
		{
			get { return _traction2PIDResult; }
			set { if (_traction2PIDResult != value) { _traction2PIDResult = value; OnPropertyChanged(new PropertyChangedEventArgs("Traction2PIDResult")); } }
		}

		public float Traction2PIDAdjust
		{
			get { return _traction2PIDAdjust; }
			set { if (_traction2PIDAdjust != value) { _traction2PIDAdjust = value; OnPropertyChanged(new PropertyChangedEventArgs("Traction2PIDAdjust")); } }
		}

		public float Traction2SyncV
		{
			get { return _traction2SyncV; }
			set { if (_traction2SyncV != value) { _traction2SyncV = value; OnPropertyChanged(new PropertyChangedEventArgs("Traction2SyncV")); } }
		}

		public float Traction2Velocity
		{
			get { return _traction2Velocity; }
			set { if (_traction2Velocity != value) { _traction2Velocity = value; OnPropertyChanged(new PropertyChangedEventArgs("Traction2Velocity")); } }
		}

		/// <summary>
		/// Stored as given; this class does not apply VelocityFactor to Velocity or any other
		/// property.
		/// </summary>
		public float VelocityFactor
		{
			get { return _velocityFactor; }
			set { if (_velocityFactor != value) { _velocityFactor = value; OnPropertyChanged(new PropertyChangedEventArgs("VelocityFactor")); } }
		}

		/// <summary>
		/// A zero or negative value is accepted unchanged; any check on its range must happen
		/// before it is assigned here.
		/// </summary>
		public float AccDecTime
		{
			get { return _accDecTime; }
			set { if (_accDecTime != value) { _accDecTime = value; OnPropertyChanged(new PropertyChangedEventArgs("AccDecTime")); } }
		}

		public float Traction2LiftGain
		{
			get { return _traction2LiftGain; }
			set { if (_traction2LiftGain != value) { _traction2LiftGain = value; OnPropertyChanged(new PropertyChangedEventArgs("Traction2LiftGain")); } }
		}

		public float TensionDetection
		{
			get { return _tensionDetection; }
			set { if (_tensionDetection != value) { _tensionDetection = value; OnPropertyChanged(new PropertyChangedEventArgs("TensionDetection")); } }
		}

		public float WinderMeasurePerimeter
		{
			get { return _winderMeasurePerimeter; }
			set { if (_winderMeasurePerimeter != value) { _winderMeasurePerimeter = value; OnPropertyChanged(new PropertyChangedEventArgs("WinderMeasurePerimeter")); } }
		}

		public float TensionDetectionRange
		{
			get { return _tensionDetectionRange; }
			set { if (_tensionDetectionRange != value) { _tensionDetectionRange = value; OnPropertyChanged(new PropertyChangedEventArgs("TensionDetectionRange")); } }
		}

		/// <summary>
		/// Each error condition is a separate bool with its own event name; nothing combines them,
		/// so code that needs "any error" must test each flag or listen for each name.
		/// </summary>
		public bool IsError_Traction1Fan
		{
			get { return _isError_Traction1Fan; }
			set { if (_isError_Traction1Fan != value) { _isError_Traction1Fan = value; OnPropertyChanged(new PropertyChangedEventArgs("IsError_Traction1Fan")); } }
		}

		public bool IsError_Traction1VFD
		{
			get { return _isError_Traction1VFD; }
			set { if (_isError_Traction1VFD != value) { _isError_Traction1VFD = value; OnPropertyChanged(new PropertyChangedEventArgs("IsError_Traction1VFD")); } }
		}

		public bool IsError_Traction2VFD
		{
			get { return _isError_Traction2VFD; }
			set { if (_isError_Traction2VFD != value) { _isError_Traction2VFD = value; OnPropertyChanged(new PropertyChangedEventArgs("IsError_Traction2VFD")); } }
		}

		public bool IsError_Traction2Fan
		{
			get { return _isError_Traction2Fan; }
			set { if (_isError_Traction2Fan != value) { _isError_Traction2Fan = value; OnPropertyChanged(new PropertyChangedEventArgs("IsError_Traction2Fan")); } }
		}

		public bool IsError_RotaryVFD
		{
			get { return _isError_RotaryVFD; }
			set { if (_isError_RotaryVFD != value) { _isError_RotaryVFD = value; OnPropertyChanged(new PropertyChangedEventArgs("IsError_RotaryVFD")); } }
		}

		public bool IsError_RotaryFan
		{
			get { return _isError_RotaryFan; }
			set { if (_isError_RotaryFan != value) { _isError_RotaryFan = value; OnPropertyChanged(new PropertyChangedEventArgs("IsError_RotaryFan")); } }
		}

		public bool IsError_Traction2Scram
		{
			get { return _isError_Traction2Scram; }
			set { if (_isError_Traction2Scram != value) { _isError_Traction2Scram = value; OnPropertyChanged(new PropertyChangedEventArgs("IsError_Traction2Scram")); } }
		}

		/// <summary>
		/// Independent of the Traction1, Traction2 and customer scram flags; setting any of those
		/// leaves this one untouched.
		/// </summary>
		public bool IsError_Scram
		{
			get { return _isError_Scram; }
			set { if (_isError_Scram != value) { _isError_Scram = value; OnPropertyChanged(new PropertyChangedEventArgs("IsError_Scram")); } }
		}

		public bool IsError_Traction1Scram
		{
			get { return _isError_Traction1Scram; }
			set { if (_isError_Traction1Scram != value) { _isError_Traction1Scram = value; OnPropertyChanged(new PropertyChangedEventArgs("IsError_Traction1Scram")); } }
		}

		public bool IsError_CustomerScram
		{
			get { return _isError_CustomerScram; }
			set { if (_isError_CustomerScram != value) { _isError_CustomerScram = value; OnPropertyChanged(new PropertyChangedEventArgs("IsError_CustomerScram")); } }
		}

		public bool IsError_RotaryForwLimit
		{
			get { return _isError_RotaryForwLimit; }
			set { if (_isError_RotaryForwLimit != value) { _isError_RotaryForwLimit = value; OnPropertyChanged(new PropertyChangedEventArgs("IsError_RotaryForwLimit")); } }
		}

		public bool IsError_RotaryBackwLimit
		{
			get { return _isError_RotaryBackwLimit; }
			set { if (_isError_RotaryBackwLimit != value) { _isError_RotaryBackwLimit = value; OnPropertyChanged(new PropertyChangedEventArgs("IsError_RotaryBackwLimit")); } }
		}

		public bool IsError_RotaryForwLock
		{
			get { return _isError_RotaryForwLock; }
			set { if (_isError_RotaryForwLock != value) { _isError_RotaryForwLock = value; OnPropertyChanged(new PropertyChangedEventArgs("IsError_RotaryForwLock")); } }
		}

		/// <summary>
		/// Last notifying property; its event name, like all the others, equals the property name.
		/// </summary>
		public bool IsError_RotaryBackwLock
		{
			get { return _isError_RotaryBackwLock; }
			set { if (_isError_RotaryBackwLock != value) { _isError_RotaryBackwLock = value; OnPropertyChanged(new PropertyChangedEventArgs("IsError_RotaryBackwLock")); } }
		}
		#endregion
		
		/// <summary>
		/// Backing fields for the float properties, read and written only through the matching
		/// property, so every change made from outside goes through a notifying setter.
		/// </summary>
		float _velocitySet;

		float _velocity;

		float _traction1RollerD;

		float _traction2RollerD;

		float _traction1GearRatio;

		float _traction2GearRatio;

		float _traction1Current;

		float _traction2Current;

		float _traction2TensionKgSet;

		float _traction2TensionKg;

		float _traction1SyncV;

		float _traction2SyncV;

		float _traction1Velocity;

		float _traction2Velocity;

		float _traction2Gain;

		float _traction2ITime;

		float _traction2Factor;
		
		float _traction2PIDResult;

		float _traction2PIDAdjust;

		/// <summary>
		/// These two bool fields sit among the float fields, but they behave like every other bool:
		/// they start false and change only through their properties.
		/// </summary>
		bool _rotaryOrg;

		bool _rotaryOn;

		float _rotaryFreqSet;

		float _rotaryFreq;

		float _rotaryCurrent;

		float _velocityFactor;

		float _accDecTime;

		float _traction2LiftGain;

		float _tensionDetection;

		float _winderMeasurePerimeter;

		float _tensionDetectionRange;

		float _traction2Tension;

		float _traction2TensionSet;


		/// <summary>
		/// Backing fields for the bool properties. Their order has no effect; each one is paired
		/// with one property by name.
		/// </summary>
		bool _isVelocityChanged;

		bool _isTraction1Debug;

		bool _isError_Traction1Fan;

		bool _isError_Traction1VFD;

		bool _isTraction1On;

		bool _isTraction1OnSet;

		bool _isError_Traction2VFD;

		bool _isTraction2Manual;

		bool _isError_Traction2Fan;

		bool _isTraction2On;

		bool _isTraction2OnSet;

		bool _isError_RotaryVFD;

		bool _isError_RotaryFan;

		bool _isRotaryForw;

		bool _isRotaryBackw;

		bool _isRotaryFreqChanged;

		bool _isRotaryOn;

		bool _isError_Traction2Scram;

		bool _isError_Scram;

		bool _isError_Traction1Scram;

		bool _isError_CustomerScram;

		bool _isRotaryForwLimit;

		bool _isRotaryForwTurn;
		
		bool _isRotaryOrgSign;

		bool _isError_RotaryForwLimit;

		bool _isRotaryBackwLimit;

		bool _isRotaryBackwTurn;

		bool _isError_RotaryBackwLimit;
		
		bool _isRotaryOrg;

		bool _isError_RotaryForwLock;

		bool _isError_RotaryBackwLock;
		/// <summary>
		/// Handlers receive this object as sender and a PropertyChangedEventArgs naming the changed
		/// property; they run on whatever thread called the setter.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Protected and non-virtual: derived classes can raise notifications through it but cannot
		/// change how they are delivered.
		/// </summary>
		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
		    // The delegate is copied to a local before the null check, so a handler removed on
		    // another thread between the check and the call cannot leave a null to invoke.
		    PropertyChangedEventHandler handler = PropertyChanged;
		    // With no subscribers nothing happens. An exception thrown by a handler escapes
		    // through the setter after the field has already changed, and later handlers in the
		    // list are not called.
		    if (handler != null) handler(this, eventArgs);
		}
	}
}
