/*
 * Implements an on/off switch control whose state lives in the private Toggled field. The state is
 * shown by the Back shape's fill and by the Dot's fill and margin. A left click on either part
 * flips the state and repaints both, and SetToggled reuses those same handlers. Toggled1 reads or
 * writes the field without repainting.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ToggleSwitch
{
    /// <summary>
    /// Interaction logic for ToggleButton.xaml
    /// </summary>
    public partial class ToggleButton : UserControl
    {
        private bool Toggled;
        /// <summary>
        /// The negative margins push the dot 32 units toward the left or right edge; off sits left
        /// and on sits right.
        /// </summary>
        private Thickness LeftSide = new Thickness(-32, 0, 0, 0);
        private Thickness RightSide = new Thickness(0, 0, -32, 0);
        /// <summary>
        /// Off shows a blue background with a light dot; on shows a white background with a blue
        /// dot.
        /// </summary>
        private SolidColorBrush Off = new SolidColorBrush(
            Color.FromRgb(0, 113, 188));
        private SolidColorBrush On = new SolidColorBrush(
            Colors.White);
        private SolidColorBrush OffDot = new SolidColorBrush(
            Color.FromRgb(204, 225, 239));
        private SolidColorBrush OnDot = new SolidColorBrush(
            Color.FromRgb(0, 113, 188));

        public ToggleButton()
        {
            InitializeComponent();
            this.Back.Fill = this.Off;
            this.Back.Stroke = new SolidColorBrush(Colors.White);
            this.Back.StrokeThickness = 2.0;
            this.Dot.Fill = this.OffDot;
            this.Toggled = false;
            this.Dot.Margin = this.LeftSide;
        }

        /// <summary>
        /// Setting Toggled1 changes only the field, so the visuals stay unchanged, and the next
        /// click flips relative to the new value.
        /// </summary>
        public bool Toggled1
        {
            get { return Toggled; }
            set { Toggled = value; }
        }

        /// <summary>
        /// Stores value, then runs both click handlers, each of which flips the state, so the two
        /// flips cancel and the state ends equal to value with matching visuals. Example:
        /// SetToggled(true) flips to false, then back to true, leaving the white background and the
        /// right-hand dot.
        /// </summary>
        public void SetToggled(bool value)
        {
            Toggled = value;
            Dot_MouseLeftButtonDown(null, null);
            Back_MouseLeftButtonDown(null, null);          
        }
        /// <summary>
        /// Accepts null sender and args, since SetToggled calls it directly.
        /// </summary>
        private void Dot_MouseLeftButtonDown(object sender,
            MouseButtonEventArgs e)
        {
            if (Toggled == false)
            {
                Back.Fill = On;
                Dot.Fill = OnDot;
                Toggled = true;
                Dot.Margin = RightSide;
            }
            else
            {
                Back.Fill = Off;
                Dot.Fill = OffDot;
                Toggled = false;
                Dot.Margin = LeftSide;
            }
        }

        /// <summary>
        /// Performs the same flip as the dot handler, so clicking either part has the same effect.
        /// </summary>
        private void Back_MouseLeftButtonDown(object sender,
            MouseButtonEventArgs e)
        {

            if (Toggled == false)
            {
                Back.Fill = On;
                Dot.Fill = OnDot;
                Toggled = true;
                Dot.Margin = RightSide;
                return;
            }
            else
            {
                Back.Fill = Off;
                Dot.Fill = OffDot;
                Toggled = false;
                Dot.Margin = LeftSide;
            }
        }
    }
}
