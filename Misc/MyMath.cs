using System;
using System.Collections.Generic;
using System.Linq;

namespace Misc
{
    /// <summary>
    /// Statistics over int data that may hold NULL_VALUE cells. Invalid cells are skipped, and a
    /// result with no valid cell is NULL_VALUE.
    /// </summary>
    public static class MyMath
    {
        /// <summary>
        /// Integer mean of the valid cells.
        /// </summary>
        public static int Avg(this int[] d)
        {
            return Avg(d, 0, d.Length - 1);
        }

        public static int Avg(IEnumerable<int> d)
        {
            long sum = 0;
            int n = 0;
            foreach (int v in d)
            {
                if (v.ISVALIDATA())
                {
                    sum += v;
                    n++;
                }
            }
            return n == 0 ? MyBase.NULL_VALUE : (int)(sum / n);
        }

        /// <summary>
        /// Mean of d[begin..end], end inclusive.
        /// </summary>
        public static int Avg(int[] d, int begin, int end)
        {
            return Avg(Cells(d, begin, end));
        }

        /// <summary>
        /// Population standard deviation of the valid cells.
        /// </summary>
        public static int Sigma(IEnumerable<int> d)
        {
            List<int> valid = d.Where(v => v.ISVALIDATA()).ToList();
            if (valid.Count == 0)
                return MyBase.NULL_VALUE;
            double avg = valid.Average();
            return (int)Math.Sqrt(valid.Sum(v => (v - avg) * (v - avg)) / valid.Count);
        }

        /// <summary>
        /// Sigma of d[begin..end], end inclusive.
        /// </summary>
        public static int Sigma(int[] d, int begin, int end)
        {
            return Sigma(Cells(d, begin, end));
        }

        public static int Min(this int[] d)
        {
            int min = MyBase.NULL_VALUE;
            foreach (int v in d)
            {
                if (v.ISVALIDATA() && (min == MyBase.NULL_VALUE || v < min))
                    min = v;
            }
            return min;
        }

        public static int Max(this int[] d)
        {
            int max = MyBase.NULL_VALUE;
            foreach (int v in d)
            {
                if (v.ISVALIDATA() && (max == MyBase.NULL_VALUE || v > max))
                    max = v;
            }
            return max;
        }

        /// <summary>
        /// Pearson correlation over the pairs where both cells are valid; 0 when it is undefined.
        /// </summary>
        public static double Correl(int[] x, int[] y)
        {
            return Correl(x, 0, y, 0, Math.Min(x.Length, y.Length));
        }

        /// <summary>
        /// Correl of x[xStart..] against y[yStart..] over len cells.
        /// </summary>
        public static double Correl(int[] x, int xStart, int[] y, int yStart, int len)
        {
            double mx, my, sxx, syy, sxy;
            Moments(x, xStart, y, yStart, len, out mx, out my, out sxx, out syy, out sxy);
            if (sxx == 0 || syy == 0)
                return 0;
            return sxy / Math.Sqrt(sxx * syy);
        }

        /// <summary>
        /// Least-squares line y = slope * x + intercept over the valid pairs, like Excel LINEST
        /// (y first, slope first). With no spread in x the slope is 0 and the intercept the mean of y.
        /// </summary>
        public static void Linest(int[] y, int[] x, out double slope, out double intercept)
        {
            double mx, my, sxx, syy, sxy;
            Moments(x, 0, y, 0, Math.Min(x.Length, y.Length), out mx, out my, out sxx, out syy, out sxy);
            slope = sxx == 0 ? 0 : sxy / sxx;
            intercept = my - slope * mx;
        }

        static IEnumerable<int> Cells(int[] d, int begin, int end)
        {
            for (int i = begin; i <= end; i++)
                yield return d[i];
        }

        /// <summary>
        /// Means, and sums of squared deviations and of cross products, over the valid pairs.
        /// </summary>
        static void Moments(int[] x, int xStart, int[] y, int yStart, int len,
            out double mx, out double my, out double sxx, out double syy, out double sxy)
        {
            int n = 0;
            mx = my = sxx = syy = sxy = 0;
            for (int i = 0; i < len; i++)
            {
                if (x[xStart + i].ISVALIDATA() && y[yStart + i].ISVALIDATA())
                {
                    mx += x[xStart + i];
                    my += y[yStart + i];
                    n++;
                }
            }
            if (n == 0)
                return;
            mx /= n;
            my /= n;
            for (int i = 0; i < len; i++)
            {
                if (x[xStart + i].ISVALIDATA() && y[yStart + i].ISVALIDATA())
                {
                    double dx = x[xStart + i] - mx;
                    double dy = y[yStart + i] - my;
                    sxx += dx * dx;
                    syy += dy * dy;
                    sxy += dx * dy;
                }
            }
        }
    }
}
