using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace GalviRio
{
    /// <summary>
    /// Builds a clip Rect from [width, height], inset by 2 so that, for example, 100x50 gives
    /// 0,0,98x48.
    /// </summary>
    public class RectConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length == 2)
            {
                if (values[0] is double)
                {
                    double width = (double)values[0];

                    if (values[1] is double)
                    {
                        double height = (double)values[1];

                        if (width > 0 && height > 0)
                        {
                            return new Rect(0, 0, width - 2, height - 2);
                        }
                    }
                }
            }

            // Any missing, non-double or non-positive input gives an empty rect rather than
            // throwing.
            return new Rect(0, 0, 0, 0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
