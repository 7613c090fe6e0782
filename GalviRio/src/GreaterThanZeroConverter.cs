/*
 * WPF binding converter that yields true only when the bound value is a boxed int above zero;
 * null, other types, zero and negatives give false, and converting back throws
 * NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace GalviRio
{
    public class GreaterThanZeroConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int number = 0;
            if (value is int)
            {
                number = (int)value;
            }
            return number > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
