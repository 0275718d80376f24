// Stand-in for Xceed WPF Toolkit (Extended.Wpf.Toolkit): the up-down editors, DateTimePicker and
// CheckComboBox the views create, with the dependency properties they set and bind. The controls
// carry their values but draw no editor of their own.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public enum DateTimeFormat
    {
        ShortTime,
        Custom
    }

    public class InputBase : Control
    {
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(InputBase), new PropertyMetadata(false));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }
    }

    public class UpDownBase<T> : InputBase
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// Minimum and Maximum default to null here, and Value is never coerced into them. The
        /// toolkit's numeric up-downs default to their type's full range and clamp Value.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(T), typeof(UpDownBase<T>), new PropertyMetadata(default(T)));
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(T), typeof(UpDownBase<T>), new PropertyMetadata(default(T)));

        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public T Minimum
        {
            get { return (T)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public T Maximum
        {
            get { return (T)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
    }

    public class IntegerUpDown : UpDownBase<int?> { }

    public class LongUpDown : UpDownBase<long?> { }

    public class ShortUpDown : UpDownBase<short?> { }

    public class ByteUpDown : UpDownBase<byte?> { }

    public class SingleUpDown : UpDownBase<float?> { }

    public class DoubleUpDown : UpDownBase<double?> { }

    public class DecimalUpDown : UpDownBase<decimal?> { }

    public class TimeSpanUpDown : UpDownBase<TimeSpan?> { }

    public class DateTimeUpDown : UpDownBase<DateTime?>
    {
        public static readonly DependencyProperty FormatProperty =
            DependencyProperty.Register("Format", typeof(DateTimeFormat), typeof(DateTimeUpDown), new PropertyMetadata(DateTimeFormat.Custom));
        public static readonly DependencyProperty FormatStringProperty =
            DependencyProperty.Register("FormatString", typeof(string), typeof(DateTimeUpDown), new PropertyMetadata(null));

        public DateTimeFormat Format
        {
            get { return (DateTimeFormat)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }
    }

    public class DateTimePicker : DateTimeUpDown
    {
        public static readonly DependencyProperty TimePickerShowButtonSpinnerProperty =
            DependencyProperty.Register("TimePickerShowButtonSpinner", typeof(bool), typeof(DateTimePicker), new PropertyMetadata(true));
    }

    public class CheckComboBox : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemsOverrideProperty = DependencyProperty.Register("SelectedItemsOverride", typeof(IList),
            typeof(CheckComboBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public IList SelectedItemsOverride
        {
            get { return (IList)GetValue(SelectedItemsOverrideProperty); }
            set { SetValue(SelectedItemsOverrideProperty, value); }
        }
    }
}
