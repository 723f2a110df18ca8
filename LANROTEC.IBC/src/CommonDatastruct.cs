#region Using

using System.ComponentModel;
#pragma warning disable CS1591, CS0108
#endregion

#region PropertyChangedExtra

/// <summary>
/// Carries two const strings and nothing else; because they are const, any code that reads them
/// gets the values copied in when it is built, so changing them means rebuilding the readers too.
/// </summary>
internal class ProcessedByFody
{
    internal const string FodyVersion = "3.2.13.0";
    internal const string PropertyChanged2 = "2.5.13.0";
}

#endregion

/// <summary>
/// Each field is static readonly and built once when the class is first used, and its field name
/// equals the property name it carries, e.g. AdjustFactor holds "AdjustFactor". Sharing works
/// because PropertyChangedEventArgs only exposes a read-only PropertyName, so one instance can be
/// passed to any number of raises and handlers.
/// </summary>
internal static class PropertyChangedEventArgsConstants
{
    /// <summary>
    /// Fields are kept in ordinal alphabetical order of their names, so Area1DI sits between Area1D
    /// and Area1I; a new entry should go where its name sorts.
    /// </summary>
    internal static readonly PropertyChangedEventArgs AdjustFactor = new PropertyChangedEventArgs("AdjustFactor");

    internal static readonly PropertyChangedEventArgs Area1D = new PropertyChangedEventArgs("Area1D");

    internal static readonly PropertyChangedEventArgs Area1DI = new PropertyChangedEventArgs("Area1DI");

    internal static readonly PropertyChangedEventArgs Area1I = new PropertyChangedEventArgs("Area1I");

    internal static readonly PropertyChangedEventArgs Area1P = new PropertyChangedEventArgs("Area1P");

    internal static readonly PropertyChangedEventArgs Area1Set = new PropertyChangedEventArgs("Area1Set");

    internal static readonly PropertyChangedEventArgs Area2D = new PropertyChangedEventArgs("Area2D");

    internal static readonly PropertyChangedEventArgs Area2I = new PropertyChangedEventArgs("Area2I");

    internal static readonly PropertyChangedEventArgs Area2P = new PropertyChangedEventArgs("Area2P");

    internal static readonly PropertyChangedEventArgs Area2Set = new PropertyChangedEventArgs("Area2Set");

    internal static readonly PropertyChangedEventArgs BubbleCorrA = new PropertyChangedEventArgs("BubbleCorrA");

    internal static readonly PropertyChangedEventArgs BubbleCorrB = new PropertyChangedEventArgs("BubbleCorrB");

    internal static readonly PropertyChangedEventArgs BubbleCorrC = new PropertyChangedEventArgs("BubbleCorrC");

    internal static readonly PropertyChangedEventArgs BubbleCorrR = new PropertyChangedEventArgs("BubbleCorrR");

    internal static readonly PropertyChangedEventArgs DFreq = new PropertyChangedEventArgs("DFreq");

    internal static readonly PropertyChangedEventArgs ErrorCorrection =
        new PropertyChangedEventArgs("ErrorCorrection");

    internal static readonly PropertyChangedEventArgs FilmWidth = new PropertyChangedEventArgs("FilmWidth");

    internal static readonly PropertyChangedEventArgs FilmWidthSet = new PropertyChangedEventArgs("FilmWidthSet");

    internal static readonly PropertyChangedEventArgs InletAirFreq = new PropertyChangedEventArgs("InletAirFreq");

    internal static readonly PropertyChangedEventArgs InletAirFreqSet =
        new PropertyChangedEventArgs("InletAirFreqSet");

    internal static readonly PropertyChangedEventArgs InletAirVelocity =
        new PropertyChangedEventArgs("InletAirVelocity");

    internal static readonly PropertyChangedEventArgs Interval = new PropertyChangedEventArgs("Interval");

    internal static readonly PropertyChangedEventArgs IsConnected = new PropertyChangedEventArgs("IsConnected");

    internal static readonly PropertyChangedEventArgs IsFilmWidthChanged =
        new PropertyChangedEventArgs("IsFilmWidthChanged");

    internal static readonly PropertyChangedEventArgs IsIBCAuto = new PropertyChangedEventArgs("IsIBCAuto");

    internal static readonly PropertyChangedEventArgs IsInletAirCommError =
        new PropertyChangedEventArgs("IsInletAirCommError");

    internal static readonly PropertyChangedEventArgs IsInletAirMotorError =
        new PropertyChangedEventArgs("IsInletAirMotorError");

    internal static readonly PropertyChangedEventArgs IsInletAirOn = new PropertyChangedEventArgs("IsInletAirOn");

    internal static readonly PropertyChangedEventArgs IsOutletAirCommError =
        new PropertyChangedEventArgs("IsOutletAirCommError");

    internal static readonly PropertyChangedEventArgs IsOutletAirFreqChanged =
        new PropertyChangedEventArgs("IsOutletAirFreqChanged");

    internal static readonly PropertyChangedEventArgs IsOutletAirMotorError =
        new PropertyChangedEventArgs("IsOutletAirMotorError");

    internal static readonly PropertyChangedEventArgs IsOutletAirOn = new PropertyChangedEventArgs("IsOutletAirOn");

    internal static readonly PropertyChangedEventArgs K1 = new PropertyChangedEventArgs("K1");

    internal static readonly PropertyChangedEventArgs K2 = new PropertyChangedEventArgs("K2");

    internal static readonly PropertyChangedEventArgs K3 = new PropertyChangedEventArgs("K3");

    internal static readonly PropertyChangedEventArgs L = new PropertyChangedEventArgs("L");

    internal static readonly PropertyChangedEventArgs OutletAirFreq = new PropertyChangedEventArgs("OutletAirFreq");

    internal static readonly PropertyChangedEventArgs OutletAirFreqSet =
        new PropertyChangedEventArgs("OutletAirFreqSet");

    internal static readonly PropertyChangedEventArgs OutletAirVelocity =
        new PropertyChangedEventArgs("OutletAirVelocity");

    internal static readonly PropertyChangedEventArgs PIDAdjust = new PropertyChangedEventArgs("PIDAdjust");

    internal static readonly PropertyChangedEventArgs PIDResult = new PropertyChangedEventArgs("PIDResult");

    /// <summary>
    /// The string equals the name of the PLCos property on IIBCSystemService; listeners such as
    /// data bindings compare PropertyName exactly, case included, so if that property is renamed
    /// this string no longer names it and those listeners stop reacting.
    /// </summary>
    internal static readonly PropertyChangedEventArgs PLCos = new PropertyChangedEventArgs("PLCos");

    internal static readonly PropertyChangedEventArgs SampleInterval =
        new PropertyChangedEventArgs("SampleInterval");

    internal static readonly PropertyChangedEventArgs Sensor1DeadZone =
        new PropertyChangedEventArgs("Sensor1DeadZone");

    internal static readonly PropertyChangedEventArgs Sensor1Factor = new PropertyChangedEventArgs("Sensor1Factor");

    internal static readonly PropertyChangedEventArgs Sensor2DeadZone =
        new PropertyChangedEventArgs("Sensor2DeadZone");

    internal static readonly PropertyChangedEventArgs Sensor2Factor = new PropertyChangedEventArgs("Sensor2Factor");

    internal static readonly PropertyChangedEventArgs Sensor3DeadZone =
        new PropertyChangedEventArgs("Sensor3DeadZone");

    internal static readonly PropertyChangedEventArgs Sensor3Factor = new PropertyChangedEventArgs("Sensor3Factor");

    /// <summary>
    /// A handler that switches on PropertyName sees exactly "Size"; an args object with a null or
    /// empty name would instead signal that every property changed, which none of these named
    /// instances do.
    /// </summary>
    internal static readonly PropertyChangedEventArgs Size = new PropertyChangedEventArgs("Size");

    /// <summary>
    /// Last entry; adding a property means adding a field with the same spelling in its sorted
    /// place, since a mistyped string still compiles but leaves listeners unaware of the change.
    /// </summary>
    internal static readonly PropertyChangedEventArgs Time = new PropertyChangedEventArgs("Time");
}
