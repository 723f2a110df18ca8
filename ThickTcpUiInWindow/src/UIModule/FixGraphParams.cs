/*
 * Holds the collection of fixed-graph settings, stored at the relative path layout/fixgraph.xml.
 * Current creates and loads one shared instance on first access. The static constructor registers
 * the type with the XML save helper before any instance is used.
 */
using System.IO;
using Misc;

namespace ThickTcpUiInWindow.UIModule
{
    public class FixGraphParams : UIModuleParams<FixGraphItemParam>
    {
        static private FixGraphParams current = null;

        static FixGraphParams()
        {
            Misc.SaveToXmlHepler.Regist(typeof(FixGraphParams));
        }

        public FixGraphParams()
        {
            FilePath = Path.Combine("layout", "fixgraph.xml");
        }

        static public FixGraphParams Current
        {
            get
            {
                if (current == null)
                {
                    current = new FixGraphParams();
                    current.Load();
                }
                return current;
            }
        }
    }
}
