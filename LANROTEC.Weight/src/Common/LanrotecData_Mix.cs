/*
 * Holds one mix record and converts it to and from a comma-separated line: a timestamp, a total,
 * then a Disp and PDisp pair for each item. GetHeader lists the column names in the same order
 * that ToString writes values, and TryParse fills the object from a line in that layout.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using LANROTEC.Thick.RemoteHistory;

namespace LANROTEC.Weight.Common
{
    public class LanrotecData_Mix : ILanrotecData
    {
        public DateTime Time { get; set; }

        public float Total { get; set; }

        public List<LanrotecData_MixItem> Items { get; } = new List<LanrotecData_MixItem>();

        public LanrotecData_Mix()
        {
        }

        public string GetHeader()
        {
            string s = "时间";
            s += ",Σ";
            for (int i = 0; i < Items.Count; i++)
            {
                // Column names are 1-based, so two items give "时间,Σ,1#,1#%,2#,2#%".
                var idx = (i + 1).ToString();
                s += $",{idx}#";
                s += $",{idx}#%";
            }
            return s;
        }

        public override string ToString()
        {
            // The time uses the current culture's default format, while every number below uses
            // the invariant culture.
            string s = Time.ToString();
            // Four decimals, so a total of 12.5 is written as "12.5000".
            s += "," + Total.ToString("F4", CultureInfo.InvariantCulture);
            for (int i = 0; i < Items.Count; i++)
            {
                s += "," + Items[i].Disp.ToString("F4", CultureInfo.InvariantCulture);
                // PDisp keeps two decimals, while Disp keeps four.
                s += "," + Items[i].PDisp.ToString("F2", CultureInfo.InvariantCulture);
            }
            return s;
        }

        public bool TryParse(string header_str, string str)
        {
            var strs = str.Split(',');
            // Ten fields are needed: time, total and four Disp/PDisp pairs. A shorter line returns
            // false before any property is set.
            if (strs.Length < 10) return false;
            int idx = 0;
            if (!DateTime.TryParse(strs[idx], out var time)) return false; Time = time;
            idx++;
            if (!float.TryParse(strs[idx], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var total)) return false; Total = total;
            idx++;
            // Exactly four pairs are read; Items is extended to four entries when it holds fewer.
            // Fields already assigned stay set if a later one fails to parse.
            for (int i = 0; i < 4; i++)
            {
                if (Items.Count <= i) Items.Add(new LanrotecData_MixItem());
                if (!float.TryParse(strs[idx], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var f)) return false; Items[i].Disp = f;
                idx++;
                if (!float.TryParse(strs[idx], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out f)) return false; Items[i].PDisp = f;
                idx++;
            }
            return true;
        }
    }

    public class LanrotecData_MixItem
    {
        public float Disp { get; set; }
        public float PDisp { get; set; }

        public LanrotecData_MixItem()
        {
        }
    }
}
