/*
 * Wraps an inner element named PopupControl in a UserControl whose Title, Message, PlacementTarget
 * and IsOpen are dependency properties, so a host can set or bind them. Changes to IsOpen and
 * PlacementTarget are pushed through static change callbacks onto PopupControl; Title and Message
 * are only stored here. A left click on the border closes PopupControl directly and leaves this
 * control's IsOpen value unchanged.
 */
using System.Windows;
using System.Windows.Controls;

namespace GalviRio.PopUpWindows
{
	/// <summary>
	/// Interaction logic for CopyErrorPopup.xaml
	/// </summary>
	public partial class CopyErrorPopup : UserControl
	{
		/// <summary>
		/// Title defaults to "Not Allowed" and Message to an empty string when never set.
		/// </summary>
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(CopyErrorPopup), new PropertyMetadata("Not Allowed"));
		public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(CopyErrorPopup), new PropertyMetadata(string.Empty));
		public static readonly DependencyProperty PlacementTargetProperty = DependencyProperty.Register("PlacementTarget", typeof(UIElement), typeof(CopyErrorPopup), new PropertyMetadata(null, OnPlacementTargetChanged));
		public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(CopyErrorPopup), new PropertyMetadata(false, OnIsOpenChanged));

		public CopyErrorPopup()
		{
			InitializeComponent();
		}

		// Title property
		public string Title
		{
			get => (string)GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}

		// Message property
		public string Message
		{
			get => (string)GetValue(MessageProperty);
			set => SetValue(MessageProperty, value);
		}

		// PlacementTarget property
		public UIElement PlacementTarget
		{
			get => (UIElement)GetValue(PlacementTargetProperty);
			set => SetValue(PlacementTargetProperty, value);
		}

		// IsOpen property
		public bool IsOpen
		{
			get => (bool)GetValue(IsOpenProperty);
			set => SetValue(IsOpenProperty, value);
		}

		/// <summary>
		/// Fires only when IsOpen actually changes; while PopupControl is null the new value is not
		/// forwarded.
		/// </summary>
		private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is CopyErrorPopup popup && popup.PopupControl != null)
			{
				popup.PopupControl.IsOpen = (bool)e.NewValue;
			}
		}

		private static void OnPlacementTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is CopyErrorPopup popup && popup.PopupControl != null)
			{
				popup.PopupControl.PlacementTarget = e.NewValue as UIElement;
			}
		}
		private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			PopupControl.IsOpen = false;
		}

	}
}
