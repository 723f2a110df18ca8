using System.ComponentModel;

// ReSharper disable once CheckNamespace
internal static class PropertyChangedEventArgsCache
{
	/// <summary>
	/// Cached instances, so raising property changes allocates no new event args.
	/// </summary>
	internal static readonly PropertyChangedEventArgs ActUpdateInterval = new PropertyChangedEventArgs("ActUpdateInterval");

	// ReSharper disable once UnusedMember.Global
	internal static readonly PropertyChangedEventArgs DRCnt = new PropertyChangedEventArgs("DRCnt");
	internal static readonly PropertyChangedEventArgs DRNeedUpdateCnt = new PropertyChangedEventArgs("DRNeedUpdateCnt");
}
// ReSharper restore InconsistentNaming
