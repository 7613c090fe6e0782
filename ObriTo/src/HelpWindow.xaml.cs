/*
 * Shows a help message; the overloads set txbMessage from msg, and the last one also makes parent
 * the Owner, which ties this window to that parent.
 */
using System.Windows;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for HelpWindow.xaml
    /// </summary>
    public partial class HelpWindow : Window
    {
        public HelpWindow()
        {
            InitializeComponent();
        }

        public HelpWindow(string msg)
        {
            InitializeComponent();
            txbMessage.Text = msg;
        }
        public HelpWindow(Window parent,string msg)
        {
            InitializeComponent();
            txbMessage.Text = msg;
            this.Owner = parent;
        }
    }
}
