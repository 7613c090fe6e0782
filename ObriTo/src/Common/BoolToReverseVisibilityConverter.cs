/*
 * Inverts a bool for WPF bindings: true hides the element with Collapsed, false shows it, and any
 * other input yields UnsetValue so the binding falls back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ObriTo.Common
{
    public class BoolToReverseVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter
           , System.Globalization.CultureInfo culture)
        {
            if (value is bool?)
                return (bool)value ? Visibility.Collapsed : Visibility.Visible;
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter
            , System.Globalization.CultureInfo culture)
        {
            // Only Collapsed maps back to true; Visible and Hidden both give false.
            if (value is Visibility?)
                return (Visibility)value == Visibility.Collapsed;
            return DependencyProperty.UnsetValue;
        }
    }
}
