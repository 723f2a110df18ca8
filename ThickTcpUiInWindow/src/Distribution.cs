/*
 * Builds a frequency histogram. To puts each sample into a bucket of width Interval and counts it
 * in Datas and Total, and Result lists the buckets sorted by key. Counts carry over between To
 * calls until Clear.
 */
using System.Collections.Generic;
using System.Linq;

namespace ThickTcpUiInWindow
{
    public class Distribution
    {
        public double Interval = 1;

        Dictionary<double, int> Datas = new Dictionary<double, int>();
        public int Total = 0;
        public IOrderedEnumerable<KeyValuePair<double, int>> Result;

        /// <summary>
        /// 进行统计
        /// </summary>
        /// <param name="sampleData"></param>
        /// <returns></returns>
        public void To(List<double> sampleData)
        {
            foreach (double item in sampleData)
            {
                // Truncates toward zero. With Interval 0.5, 1.7 becomes 3.4, then 3, then 1.5,
                // while -1.7 becomes -1.5, so bucket 0 takes values from both sides of zero.
                double index = (int)(item / Interval) * Interval;

                if (Datas.ContainsKey(index))
                {
                    Datas[index]++;
                }
                else
                {
                    Datas.Add(index, 1);
                }
                Total++;
            }

            // 默认按升序排序
            Result = Datas.OrderBy(kv => kv.Key);
        }


        /// <summary>
        /// 清除统计数据
        /// </summary>
        public void Clear()
        {
            Datas.Clear();
            Total = 0;
            Result = null;
        }

    }
}
