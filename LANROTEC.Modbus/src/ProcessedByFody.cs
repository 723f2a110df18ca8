// ReSharper disable InconsistentNaming

internal class ProcessedByFody
{
	internal const  string FodyVersion = "3.2.13.0";
	internal const string PropertyChanged2 = "2.5.13.0";
}
// ReSharper restore InconsistentNaming
