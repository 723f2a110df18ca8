// Stand-in for the LiveCharts 0.9 core library (not part of the product; the package is not served
// here): the values collection and the X/Y mapper that the chart pages use. IPointMapper lets the
// LiveCharts.Wpf stand-in read points of any type.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LiveCharts
{
    public class ChartValues<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
                Add(item);
        }
    }
}

namespace LiveCharts.Configurations
{
    public interface IPointMapper
    {
        Tuple<double, double> Map(object value, int index);
    }

    public static class Mappers
    {
        public static CartesianMapper<T> Xy<T>()
        {
            return new CartesianMapper<T>();
        }
    }

    public class CartesianMapper<T> : IPointMapper
    {
        Func<T, double> x = null;
        Func<T, double> y = null;

        public CartesianMapper<T> X(Func<T, double> predicate) { x = predicate; return this; }
        public CartesianMapper<T> Y(Func<T, double> predicate) { y = predicate; return this; }

        public Tuple<double, double> Map(object value, int index)
        {
            return Tuple.Create(x == null ? index : x((T)value), y((T)value));
        }
    }
}
