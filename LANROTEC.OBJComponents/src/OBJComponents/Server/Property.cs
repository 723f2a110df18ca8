using System.ComponentModel;

namespace LANROTEC.OBJComponents.Server
{
    /// <summary>
    /// One PropertyChangedEventArgs per notifying property of this assembly, shared by every raise.
    /// </summary>
    internal static class Property
    {
        public static readonly PropertyChangedEventArgs NewestID = new PropertyChangedEventArgs("NewestID");
        public static readonly PropertyChangedEventArgs Count = new PropertyChangedEventArgs("Count");
        public static readonly PropertyChangedEventArgs Capacity = new PropertyChangedEventArgs("Capacity");
        public static readonly PropertyChangedEventArgs IsConnectedWithPLC = new PropertyChangedEventArgs("IsConnectedWithPLC");
    }
}
