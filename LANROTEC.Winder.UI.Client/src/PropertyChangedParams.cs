/*
 * Cached PropertyChangedEventArgs shared by the view models, so raising a change reuses one
 * instance instead of allocating new args each time. Each string must match its property name
 * exactly, or bindings will not refresh.
 */
using System.ComponentModel;

namespace LANROTEC.Winder.UI.Client
{
    internal static class PropertyChangedParams
    {
        internal static readonly PropertyChangedEventArgs Error = new PropertyChangedEventArgs("Error");
        internal static readonly PropertyChangedEventArgs IsError = new PropertyChangedEventArgs("IsError");
        internal static readonly PropertyChangedEventArgs MeasureLenSet = new PropertyChangedEventArgs("MeasureLenSet");
        internal static readonly PropertyChangedEventArgs MeasurePreWarning = new PropertyChangedEventArgs("MeasurePreWarning");
        internal static readonly PropertyChangedEventArgs ServerEP = new PropertyChangedEventArgs("ServerEP");
    }
}
