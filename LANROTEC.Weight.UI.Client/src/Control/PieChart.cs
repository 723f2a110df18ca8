/*
 * Draws a pie from ItemsSource. Each item's value is read by reflection from the property named by
 * ValuePath, and its fill from a Color property. The chart redraws when the source is replaced,
 * the collection changes or any item raises PropertyChanged. Hook moves the weak collection and
 * property handlers from the old source to the new one, and OnRender turns the values into
 * consecutive clockwise sectors starting at twelve o'clock.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace LANROTEC.Weight.UI.Client.Control
{
    /// <summary>
    /// Pie of the items in ItemsSource: one sector per item, sized by its ValuePath property and
    /// filled with its Color brush (WeighterC and IngredientCell both have one), clockwise from
    /// the top. Redrawn when the collection or an item changes.
    /// </summary>
    public class PieChart : FrameworkElement
    {
        /// <summary>
        /// Setting a new source rehooks the handlers at once, and AffectsRender schedules the
        /// redraw.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(PieChart),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender,
                    (d, e) => ((PieChart)d).Hook(e.OldValue as IEnumerable, e.NewValue as IEnumerable)));
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public static readonly DependencyProperty ValuePathProperty =
            DependencyProperty.Register("ValuePath", typeof(string), typeof(PieChart),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public string ValuePath
        {
            get { return (string)GetValue(ValuePathProperty); }
            set { SetValue(ValuePathProperty, value); }
        }

        void Hook(IEnumerable old, IEnumerable now)
        {
            if (old is INotifyCollectionChanged)
                CollectionChangedEventManager.RemoveHandler((INotifyCollectionChanged)old, Items_CollectionChanged);
            // Weak event managers keep the chart from holding the source or its items alive, and
            // the empty property name subscribes to every property change.
            if (old != null)
                foreach (var item in old.OfType<INotifyPropertyChanged>())
                    PropertyChangedEventManager.RemoveHandler(item, Item_PropertyChanged, "");
            if (now is INotifyCollectionChanged)
                CollectionChangedEventManager.AddHandler((INotifyCollectionChanged)now, Items_CollectionChanged);
            if (now != null)
                foreach (var item in now.OfType<INotifyPropertyChanged>())
                    PropertyChangedEventManager.AddHandler(item, Item_PropertyChanged, "");
        }

        void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // This unhooks and rehooks every current item, so newly added items get a property
            // handler and each item keeps exactly one.
            Hook(ItemsSource, ItemsSource);
            InvalidateVisual();
        }

        void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (ItemsSource == null || ValuePath == null)
                return;
            var items = ItemsSource.Cast<object>().ToList();
            var values = items.Select(i => Convert.ToDouble(i.GetType().GetProperty(ValuePath).GetValue(i))).ToList();
            double total = values.Sum();
            // An empty source or all-zero values give a total of 0, and nothing is drawn.
            if (total <= 0)
                return;
            double r = Math.Min(ActualWidth, ActualHeight) / 2;
            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            var pen = new Pen(Brushes.White, 1);
            double angle = 0;
            for (int i = 0; i < items.Count; i++)
            {
                // Values 1, 1 and 2 give a total of 4 and sweeps of 90, 90 and 180 degrees,
                // starting at 0, 90 and 180.
                double sweep = values[i] / total * 360;
                var fill = items[i].GetType().GetProperty("Color").GetValue(items[i]) as Brush;
                // A lone item takes 360 degrees. Its arc would start and end on the same point and
                // draw nothing, so a full ellipse is drawn instead.
                if (sweep >= 360)
                    dc.DrawEllipse(fill, pen, center, r, r);
                else if (sweep > 0)
                {
                    var g = new StreamGeometry();
                    using (var ctx = g.Open())
                    {
                        ctx.BeginFigure(center, true, true);
                        ctx.LineTo(OnCircle(center, r, angle), true, false);
                        // The large-arc flag is needed past 180 degrees; without it the short way
                        // round would be drawn.
                        ctx.ArcTo(OnCircle(center, r, angle + sweep), new Size(r, r), 0, sweep > 180, SweepDirection.Clockwise, true, false);
                    }
                    dc.DrawGeometry(fill, pen, g);
                }
                angle += sweep;
            }
        }

        static Point OnCircle(Point center, double r, double degrees)
        {
            double a = degrees * Math.PI / 180;
            // Degrees run clockwise from the top on screen because Y grows downward: 0 gives (cx,
            // cy - r) and 90 gives (cx + r, cy).
            return new Point(center.X + r * Math.Sin(a), center.Y - r * Math.Cos(a));
        }
    }
}
