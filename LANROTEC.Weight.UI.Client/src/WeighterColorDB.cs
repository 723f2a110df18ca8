/*
 * Loads the cell-colour resource dictionary once, in the static constructor. It maps each weigher
 * letter A to E to its own brush and five item brushes. The two value converters pass bound
 * weigher numbers to these lookups for XAML.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace LANROTEC.Weight.UI.Client
{
    public class WeighterColorDB
    {
        const int BIN_COUNT = 5;
        const int WEIGHT_COUNT = 5;

        class WeighterColor
        {
            public Brush Self = null;
            public List<Brush> Items = new List<Brush>();
        }

        static Dictionary<String, WeighterColor> mWeighters = null;

        /// <summary>
        /// Weigher w gets the key "Color_g{w+1}#0" for its own colour and "#1" to "#5" for its
        /// items. So index 1 reads "Color_g2#0" and is stored under "B". A resource that is not a
        /// Brush is stored as null.
        /// </summary>
        static WeighterColorDB()
        {
            System.Windows.ResourceDictionary rd = new System.Windows.ResourceDictionary();
            rd.Source = new Uri("pack://application:,,,/LANROTEC.Weight.UI.Client;component/Themes/Dictionary_CellColor.xaml");

            mWeighters = new Dictionary<string, WeighterColor>();
            for (int w = 0; w < WEIGHT_COUNT; ++w)
            {
                WeighterColor wc = new WeighterColor();
                String key = "Color_g" + (w + 1).ToString() + "#" + "0";
                wc.Self = rd[key] as Brush;

                for (int i = 0; i < BIN_COUNT; ++i)
                {
                    key = "Color_g" + (w + 1).ToString() + "#" + (i + 1).ToString();
                    wc.Items.Add(rd[key] as Brush);
                }

                mWeighters.Add(((char)('A'+w)).ToString(), wc);
            }
        }
       

        /// <summary>
        /// Returns null for a number outside A to E. Otherwise it returns the weigher's own colour in Self.
        /// </summary>
        public static Brush GetSelf(String Number)
        {
            if (!mWeighters.ContainsKey(Number)) return null;
            return mWeighters[Number].Self;
        }

        public static Brush GetItem(String Number, int index)
        {
            if (!mWeighters.ContainsKey(Number)) return null;
            // An index outside 0 to 4 is replaced by Next(4). That gives 0 to 3, so the fifth item
            // colour is never picked this way.
            if (index >= BIN_COUNT || index < 0)
            {
                Random r = new Random();
                index = r.Next(BIN_COUNT - 1);
            }

            return mWeighters[Number].Items[index];
        }
    }

    public class Number2ColorValueConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a string becomes null. Dictionary.ContainsKey throws
            // ArgumentNullException for a null key.
            String n = value as String;
            return WeighterColorDB.GetSelf(n);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Used only one way: the colour is never mapped back to a number.
            throw new NotSupportedException();
        }
    }

    public class Number2ColorItemValueConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            String n = value as String;
            // The unbox only works when the parameter is a boxed int. Any other type, including a
            // string, throws InvalidCastException.
            int i = (int)parameter;
            return WeighterColorDB.GetItem(n, i);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
