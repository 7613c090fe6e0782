using System.Windows;
using System.Windows.Media;

namespace ObbeZa
{
    public static class VisualHelperClass
    {
        /// <summary>The nearest ancestor of type T in the visual tree (the element itself counts), or null.</summary>
        public static T GetParentOfType<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
            {
                element = element is Visual || element is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(element)
                    : LogicalTreeHelper.GetParent(element);
            }
            return element as T;
        }
    }
}
