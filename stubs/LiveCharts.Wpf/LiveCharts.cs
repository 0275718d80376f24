// Stand-in for LiveCharts 0.9 (LiveCharts, LiveCharts.Wpf): the pie chart and its series hold their
// values, titles and colours but draw no chart.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LiveCharts
{
    /// <summary>
    /// Only None and Right are defined here, while LiveCharts also has Top, Bottom and Left.
    /// </summary>
    public enum LegendLocation
    {
        None,
        Right
    }

    public interface ISeriesView
    {
    }

    public interface IChartValues : IList
    {
    }

    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
    }

    public class SeriesCollection : ObservableCollection<ISeriesView>
    {
        public void AddRange(IEnumerable<ISeriesView> series)
        {
            foreach (var item in series)
                Add(item);
        }
    }

    /// <summary>
    /// Turns a XAML value such as "0" or "1,2.5,3" into ChartValues of double.
    /// </summary>
    public class ChartValuesConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (!(value is string text))
                return base.ConvertFrom(context, culture, value);
            var values = new ChartValues<double>();
            foreach (var part in text.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0))
                values.Add(double.Parse(part, CultureInfo.InvariantCulture));
            return values;
        }
    }
}

namespace LiveCharts.Wpf
{
    public class PieSeries : FrameworkElement, ISeriesView
    {
        public static readonly DependencyProperty ValuesProperty =
            DependencyProperty.Register("Values", typeof(IChartValues), typeof(PieSeries), new PropertyMetadata(null));
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(PieSeries), new PropertyMetadata(null));
        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(Brush), typeof(PieSeries), new PropertyMetadata(null));
        public static readonly DependencyProperty DataLabelsProperty =
            DependencyProperty.Register("DataLabels", typeof(bool), typeof(PieSeries), new PropertyMetadata(false));

        [TypeConverter(typeof(ChartValuesConverter))]
        public IChartValues Values
        {
            get { return (IChartValues)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        public bool DataLabels
        {
            get { return (bool)GetValue(DataLabelsProperty); }
            set { SetValue(DataLabelsProperty, value); }
        }
    }

    public class PieChart : Control
    {
        public static readonly DependencyProperty SeriesProperty =
            DependencyProperty.Register("Series", typeof(SeriesCollection), typeof(PieChart), new PropertyMetadata(null));
        public static readonly DependencyProperty LegendLocationProperty =
            DependencyProperty.Register("LegendLocation", typeof(LegendLocation), typeof(PieChart), new PropertyMetadata(LegendLocation.None));

        public PieChart()
        {
            SetCurrentValue(SeriesProperty, new SeriesCollection());
        }

        public SeriesCollection Series
        {
            get { return (SeriesCollection)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }

        public LegendLocation LegendLocation
        {
            get { return (LegendLocation)GetValue(LegendLocationProperty); }
            set { SetValue(LegendLocationProperty, value); }
        }
    }
}
