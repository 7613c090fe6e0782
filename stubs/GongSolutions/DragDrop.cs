// Stand-in for the gong-wpf-dragdrop package (GongSolutions.Wpf.DragDrop), which no registry serves here.
// The window only declares these two interfaces; it calls none of their members, so they carry none.
namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>Marks an object that can start a drag (gong-wpf-dragdrop's IDragSource).</summary>
    public interface IDragSource
    {
    }

    /// <summary>Marks an object that takes drops (gong-wpf-dragdrop's IDropTarget).</summary>
    public interface IDropTarget
    {
    }
}
