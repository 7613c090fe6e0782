using System.Windows;

// Bind the MVVM DataContext to the view's Resources..
namespace GalviRio
{
    /// <summary>
    /// Freezable proxy that lets elements outside the visual tree reach a DataContext through a
    /// resource; Freezable is used so resource bindings inherit the context.
    /// </summary>
    public class BindingMediator : Freezable
    {
        /// <summary>
        /// Freezable requires this override to create clones.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingMediator();
        }

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingMediator), new UIPropertyMetadata(null));
    }
}
