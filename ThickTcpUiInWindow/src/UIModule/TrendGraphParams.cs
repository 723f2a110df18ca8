/*
 * The process-wide trend graph settings store, kept in layout/trendgraph.xml. Current creates and
 * loads it on first access and returns that same instance afterwards.
 */
using Misc;
using System.IO;

namespace ThickTcpUiInWindow.UIModule
{
    public class TrendGraphParams : UIModuleParams<TrendGraphItemParam>
    {
        /// <summary>
        /// Registers the type with SaveToXmlHepler before any instance exists.
        /// </summary>
        static TrendGraphParams()
        {
            Misc.SaveToXmlHepler.Regist(typeof(TrendGraphParams));
        }

        public TrendGraphParams()
        {
            FilePath = Path.Combine("layout", "trendgraph.xml");
        }

        private static TrendGraphParams current = null;

        public static TrendGraphParams Current
        {
            get 
            {
                if (current == null) 
                {
                    current = new TrendGraphParams();
                    current.Load();
                }
                return current;
            }
        }

    }

}
