namespace ObbeZa
{
    public partial class App
    {
        partial void OpenMainWindow()
        {
            MainWindow = new Browser();
            MainWindow.Show();
        }
    }
}
