using System;
using System.Reflection;

namespace Misc
{
    /// <summary>
    /// The program's name and version for titles, e.g. "LANROTECWeightUIServer v1.0.0.0".
    /// </summary>
    public class Ver
    {
        /// <summary>
        /// A type from the assembly to describe.
        /// </summary>
        public Type SrcType { get; set; }

        public override string ToString()
        {
            AssemblyName name = SrcType.Assembly.GetName();
            return name.Name + " v" + name.Version;
        }
    }
}
