/*
 * Cancels a TextBlock's tooltip when its text already fits in the block, so the tooltip only
 * appears for clipped text.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GalviRio
{
    public partial class DesktopNotificationStyle : ResourceDictionary
    {
        private void Control_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                var textBlock = sender as TextBlock;
                Typeface typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
                FormattedText formattedText = new FormattedText(textBlock.Text, Thread.CurrentThread.CurrentCulture, textBlock.FlowDirection, typeface, textBlock.FontSize, textBlock.Foreground);
                // FormattedText measures the whole string, unwrapped, in the block's own font.
                // Marking the event handled cancels the tooltip. If anything throws, including a
                // sender that isn't a TextBlock, the tooltip still opens.
                if (formattedText.Width <= textBlock.ActualWidth)
                {
                    e.Handled = true;
                }
            }
            catch (Exception) { }
        }
    }
}
