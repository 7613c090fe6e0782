using System.Windows.Controls;

namespace ObbeZa
{
    /// <summary>
    /// The remote pane's list: a DataGrid whose rows are picked by clicking or by dragging over them
    /// (DataGrid does both in its Extended selection mode, which the view sets).
    /// </summary>
    public class DragSelectDataGrid : DataGrid
    {
    }
}
