/*
 * Handles a press on a vertical scroll bar's repeat button by jumping the owning ScrollViewer
 * straight to the clicked point, logging any failure.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace GalviRio
{
    public partial class ScrollBarStyleResource : ResourceDictionary
    {
        #region "ScrollIssueFix"

        private void VerticalScrollBarRepeatButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                RepeatButton btn = (RepeatButton)sender;
                if (btn != null)
                {
                    // These direct casts throw when the templated parents are not a ScrollBar and
                    // a ScrollViewer; the catch logs that.
                    ScrollBar scrollBar = (ScrollBar)btn.TemplatedParent;
                    if (scrollBar != null)
                    {
                        ScrollViewer scrollViewer = (ScrollViewer)scrollBar.TemplatedParent;
                        if (scrollViewer != null)
                        {
                            double actualHeight = scrollBar.ActualHeight;

                            if (actualHeight > 0)
                            {
                                double position = e.GetPosition(scrollBar).Y;

                                // Maps the click's share of the bar height onto the whole extent.
                                // Example: Y=50 on a 200-high bar, Maximum 300, ViewportSize 100
                                // gives 50/200*400 = 100.
                                var offset = (position / actualHeight) * (scrollBar.Maximum + scrollBar.ViewportSize);

                                scrollViewer.ScrollToVerticalOffset(offset);
                            }
                            // Set even when the bar has no height yet, ending the event route here
                            // once a ScrollViewer is found.
                            e.Handled = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ VerticalScrollBarRepeatButton_PreviewMouseLeftButtonDown : " + ex.ToString());
            }
        }
        #endregion
    }
}
