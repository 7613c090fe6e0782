/*
 * A one-way WPF value converter that turns a numeric size into layout values. A value above 800
 * selects the wide set and anything else selects the narrow set. The converter parameter names
 * which value is wanted.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Microsoft.Win32;

namespace GalviRio
{
    public class LoginStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Values that are not doubles, and doubles of 800 or less, skip this block and get the
            // narrow set below, so exactly 800 counts as narrow.
            if (value is Double)
            {
                Double _element = (Double)value;
                if (_element > 800)
                {
                    // For example, 1000 with "Width" returns 190 as a double, matching
                    // double-typed targets.
                    if ((parameter != null) && (parameter.ToString() == "Width"))
                    {
                        return 190d;
                    }
                    if ((parameter != null) && (parameter.ToString() == "MarginWidth"))
                    {
                        return 9d;
                    }
                    if ((parameter != null) && (parameter.ToString() == "CornerRadius"))
                    {
                        return new CornerRadius(20);
                    }
                    if ((parameter != null) && (parameter.ToString() == "Visibility"))
                    {
                        return Visibility.Visible;
                    }
                    if ((parameter != null) && (parameter.ToString() == "ToolTipVisibility"))
                    {
                        return false;
                    }
                    // A null or unrecognised parameter returns UnsetValue, so the binding falls
                    // back instead of receiving a value.
                    return DependencyProperty.UnsetValue;
                }
            }
            // Narrow set: for example, 500 or a non-numeric value with "Width" gives 36.
            if ((parameter != null) && (parameter.ToString() == "Width"))
            {
                return 36d;
            }
            if ((parameter != null) && (parameter.ToString() == "MarginWidth"))
            {
                return 0d;
            }
            if ((parameter != null) && (parameter.ToString() == "CornerRadius"))
            {
                return new CornerRadius(12);
            }
            if ((parameter != null) && (parameter.ToString() == "Visibility"))
            {
                return Visibility.Collapsed;
            }
            // This is the inverse of the wide set: the tooltip flag is true exactly when
            // "Visibility" yields Collapsed.
            if ((parameter != null) && (parameter.ToString() == "ToolTipVisibility"))
            {
                return true;
            }
            return DependencyProperty.UnsetValue;
        }
        /// <summary>
        /// Only one-way bindings are supported, and a two-way binding throws here.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
