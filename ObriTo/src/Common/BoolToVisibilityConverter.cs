/*
 * Maps a bool to Visibility for WPF bindings, true to Visible and false to Collapsed, and returns
 * UnsetValue for input that is not a bool.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ObriTo.Common
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter
            , System.Globalization.CultureInfo culture)
        {
            // A null value fails the nullable type test, so it gets UnsetValue rather than
            // Collapsed.
            if (value is bool?)
                return (bool)value ? Visibility.Visible : Visibility.Collapsed;
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter
            , System.Globalization.CultureInfo culture)
        {
            // Hidden converts back to false, the same as Collapsed.
            if (value is Visibility?)
                return (Visibility)value == Visibility.Visible;
            return DependencyProperty.UnsetValue;
        }
    }
}
