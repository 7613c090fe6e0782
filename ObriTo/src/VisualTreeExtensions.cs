using System.Windows;
using System.Windows.Media;

namespace ObriTo
{
    /// <summary>Finding elements above and below a control in the visual tree (drag-scrolling).</summary>
    public static class VisualTreeExtensions
    {
        /// <summary>The first element of type T below <paramref name="d"/>, searched breadth-first.</summary>
        public static T GetVisualDescendent<T>(this DependencyObject d) where T : DependencyObject
        {
            if (d == null)
                return null;
            var queue = new System.Collections.Generic.Queue<DependencyObject>();
            queue.Enqueue(d);
            while (queue.Count > 0)
            {
                DependencyObject current = queue.Dequeue();
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is T found)
                        return found;
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        /// <summary>The nearest element of type T above <paramref name="d"/>.</summary>
        public static T GetVisualAncestor<T>(this DependencyObject d) where T : DependencyObject
        {
            DependencyObject current = d == null ? null : VisualTreeHelper.GetParent(d);
            while (current != null && !(current is T))
                current = VisualTreeHelper.GetParent(current);
            return current as T;
        }
    }
}
