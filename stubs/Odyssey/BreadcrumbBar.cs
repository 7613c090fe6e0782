// Stand-in for the Odyssey WPF controls' BreadcrumbBar (Odyssey.Controls), a source-only control that no
// registry serves. Only what the file-transfer window's handlers touch: the bar's selected crumb and the
// path of a crumb, and the two event-argument types its handlers take.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Odyssey.Controls
{
    /// <summary>One crumb: its Header is the folder name, its items the crumbs below it.</summary>
    public class BreadcrumbItem : HeaderedItemsControl
    {
    }

    public class BreadcrumbItemEventArgs : RoutedEventArgs
    {
        public BreadcrumbItemEventArgs(BreadcrumbItem item, RoutedEvent routedEvent) : base(routedEvent)
        {
            Item = item;
        }

        public BreadcrumbItem Item { get; private set; }
    }

    public class PathConversionEventArgs : EventArgs
    {
    }

    public class BreadcrumbBar : Control
    {
        public BreadcrumbItem SelectedBreadcrumb { get; set; }

        public string SeparatorString { get; set; } = "\\";

        /// <summary>The headers from the root crumb down to item, joined by the separator.</summary>
        public string PathFromBreadcrumbItem(BreadcrumbItem item)
        {
            List<string> parts = new List<string>();
            for (BreadcrumbItem i = item; i != null; i = ItemsControl.ItemsControlFromItemContainer(i) as BreadcrumbItem)
            {
                parts.Insert(0, Convert.ToString(i.Header));
            }
            return string.Join(SeparatorString, parts);
        }
    }
}
