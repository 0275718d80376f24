/*
 * WPF value converter that maps true to Visible and false to Collapsed and back, where only
 * Visible counts as true; a null or non-bool value fails the cast and throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ZALVIRIO.SCADA.UICommon.Converter
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
        object parameter, CultureInfo culture)
        {
            return (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType,
        object parameter, CultureInfo culture)
        {
            return (Visibility)value == Visibility.Visible;
        }
    }
}
