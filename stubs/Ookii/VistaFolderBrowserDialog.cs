// Stands in for Ookii.Dialogs.Wpf (VistaFolderBrowserDialog), which no registry serves: the members
// the suite calls, handing the work on to System.Windows.Forms.FolderBrowserDialog.
namespace Ookii.Dialogs.Wpf
{
    /// <summary>A folder picker: asks the user for a folder and returns it in <see cref="SelectedPath"/>.</summary>
    public partial class VistaFolderBrowserDialog
    {
        public string Description { get; set; } = string.Empty;
        public bool ShowNewFolderButton { get; set; } = true;
        public bool UseDescriptionForTitle { get; set; }
        public string SelectedPath { get; set; } = string.Empty;

        public bool? ShowDialog()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.Description = Description;
                dialog.ShowNewFolderButton = ShowNewFolderButton;
                dialog.SelectedPath = SelectedPath;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SelectedPath = dialog.SelectedPath;
                    return true;
                }
                return false;
            }
        }
    }
}
