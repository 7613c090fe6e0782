using System.Drawing.Printing;
using System.Windows;
using ObriTo;

namespace ObbeZa
{
    /// <summary>
    /// Picks the printer for a document the host prints here: App.SelectedPrinter and App.bContinue
    /// (false when cancelled). "Always use this printer" stores it as [RPCPrinter] DefaultPrinter and
    /// stops the dialog for this host (DontShowPrintDailoge_&lt;host machine id&gt;), as PrintImage reads.
    /// </summary>
    public partial class PrinterDailog : Window
    {
        public PrinterDailog()
        {
            InitializeComponent();
            // Closed from its title bar the dialog runs neither button: it is a cancel, not the last print's answer.
            App.bContinue = false;
            foreach (string printer in PrinterSettings.InstalledPrinters)
            {
                PrinterList.Items.Add(printer);
            }
            PrinterList.SelectedItem = new PrinterSettings().PrinterName;
        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            App.SelectedPrinter = PrinterList.SelectedItem as string ?? string.Empty;
            App.bContinue = !string.IsNullOrEmpty(App.SelectedPrinter);
            if (DontShowAgain.IsChecked == true && App.bContinue)
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                ini.Write("DefaultPrinter", App.SelectedPrinter, "RPCPrinter");
                ini.Write("DontShowPrintDailoge_" + App.hostMacID, "1", "RPCPrinter");
            }
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            App.bContinue = false;
            DialogResult = false;
        }
    }
}
