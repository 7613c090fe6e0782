using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// Makes a tooltip visible only when its TextBlock is narrower than its text wants.
    /// </summary>
    public class TextTrimmedVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is DependencyObject obj)
            { 
                TextBlock textBlock = FindTextBlock(obj);
                // "GroupSchedulerName" is excluded by name, and a TextBlock without a tooltip
                // falls through to Visible.
                if (textBlock != null && textBlock.ToolTip != null && textBlock.Name != "GroupSchedulerName")
                {
                    // Measuring with infinite space gives the full untrimmed text width to compare
                    // with the width it actually has.
                    textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    return textBlock.ActualWidth < textBlock.DesiredSize.Width ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            return Visibility.Visible;
        }

        /// <summary>
        /// Depth-first search of the visual tree; returns the first TextBlock found, or null if
        /// there is none.
        /// </summary>
        private TextBlock FindTextBlock(DependencyObject obj)
        {
            if (obj is TextBlock textBlock)
                return textBlock;

            int childrenCount = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < childrenCount; i++)
            {
                TextBlock foundTextBlock = FindTextBlock(VisualTreeHelper.GetChild(obj, i));
                if (foundTextBlock != null)
                    return foundTextBlock;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
