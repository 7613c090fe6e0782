using System.Windows.Controls;

namespace ObriTo
{
    /// <summary>
    /// The computer tree of the main window and of the group editor. The window keeps the
    /// multi-selection itself (SelectedNodes, with Ctrl and Shift), so the tree is a plain
    /// TreeView under this name.
    /// </summary>
    public class NewMultiSelectTreeView : TreeView
    {
    }
}
