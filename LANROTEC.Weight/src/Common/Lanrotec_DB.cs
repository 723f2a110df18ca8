/*
 * Models one timestamped flow record: a total plus a flow, ratio and frequency per item, converted
 * to and from comma-separated text. GetHeader and ToString write columns in the same order (time,
 * total, then three per item). TryParse reads them back and uses the header line to learn the item
 * count.
 */
using System;
using System.Linq;
using LANROTEC.Thick.RemoteHistory;

namespace LANROTEC.Weight.Common {
    /// <summary>
    /// 流量数据
    /// </summary>
    public class LanrotecData_FlowItem {
        public float Flow {
            get;
            set;
        }
        public float ScrewPDisp {
            get;
            set;
        }
        public float ScrewMotorFreq {
            get;
            set;
        }
    }

    public class LanrotecData_Flow : ILanrotecData {
        public DateTime Time {
            get;
            set;
        }
        public float Total {
            get;
            set;
        }

        public LanrotecData_FlowItem[] Items {
            get;
            set;
        }

        public string GetHeader() {
            string str = "时间";
            str += ",总流量";
            // Items are labelled with letters from A upward, so item 2 is C. Items must be set
            // first, since Count() on null throws.
            for (int i = 0; i < Items.Count(); ++i) {
                string chr = ((char)('A' + i)) + "";
                str += "," + chr + "层流量";
                str += "," + chr + "层比例";
                str += "," + chr + "层频率";
            }
            return str;
        }

        public override string ToString() {
            string str = Time.ToString();
            // F1 keeps one decimal, so 12.345 is written as 12.3 and the rest is lost on a round
            // trip.
            str += "," + Total.ToString("F1");
            for (int i = 0; i < Items.Count(); ++i) {
                str += "," + Items[i].Flow.ToString("F1");
                str += "," + Items[i].ScrewPDisp.ToString("F1");
                str += "," + Items[i].ScrewMotorFreq.ToString("F1");
            }
            return str;
        }



        public bool TryParse(string header_str, string str) {
            var vs = header_str.Split(',');

            if (vs.Length < 11)
                return false;

            // 11 fields give (11-2)/3 = 3 items and 14 give 4, with leftover columns dropped by
            // integer division.
            int n = (vs.Count() - 2) / 3;

            vs = str.Split(',');
            // Fields beyond 2 + 3n in the data line are ignored.
            if (vs.Length < 2 + n * 3)
                return false;

            int k = 0;
            DateTime time;
            if (!DateTime.TryParse(vs[k], out time)) return false;
            Time = time;
            ++k;

            float dp;
            if (!float.TryParse(vs[k], out dp)) return false;
            Total = dp;
            ++k;

            // Time, Total and Items are assigned as parsing goes, so a false return can leave them
            // partly overwritten, with later Items entries null.
            Items = new LanrotecData_FlowItem[n];
            for (int i = 0; i < n; ++i) {
                Items[i] = new LanrotecData_FlowItem();

                if (!float.TryParse(vs[k], out dp)) return false;
                Items[i].Flow = dp;
                ++k;

                if (!float.TryParse(vs[k], out dp)) return false;
                Items[i].ScrewPDisp = dp;
                ++k;

                if (!float.TryParse(vs[k], out dp)) return false;
                Items[i].ScrewMotorFreq = dp;
                ++k;
            }
            return true;
        }
    }
}
