using System.Collections.Generic;

namespace LANROTEC.Thick.Blowing.Server
{
    static class FrameMap
    {
        /// <summary>
        /// The frame reordered by map (old index → new index); indices not in the map keep their value.
        /// </summary>
        public static int[] Map(this int[] frame, Dictionary<int, int> map)
        {
            int[] ret = (int[])frame.Clone();
            foreach (var kv in map)
                ret[kv.Value] = frame[kv.Key];
            return ret;
        }
    }
}
