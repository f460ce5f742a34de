using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

/// <summary>
/// A TreeView whose items can be dragged out: the drag carries the DataContext of the item
/// under the mouse in the "DataContext" format (the map data dialog drops devices and group
/// tags with it). MapDataDialog.xaml names it through xmlns "clr-namespace:", so it lives in
/// the global namespace.
/// </summary>
public class DraggableTreeView : TreeView
{
    private Point? _dragStart;
    private object _dragData;

    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseLeftButtonDown(e);

        TreeViewItem item = FindItem(e.OriginalSource as DependencyObject);
        _dragData = item?.DataContext;
        _dragStart = _dragData == null ? null : e.GetPosition(this);
    }

    protected override void OnPreviewMouseMove(MouseEventArgs e)
    {
        base.OnPreviewMouseMove(e);

        if (_dragStart == null || e.LeftButton != MouseButtonState.Pressed)
            return;

        Vector moved = e.GetPosition(this) - _dragStart.Value;
        if (System.Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
            System.Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            return;

        object data = _dragData;
        _dragStart = null;
        _dragData = null;
        DragDrop.DoDragDrop(this, new DataObject("DataContext", data), DragDropEffects.Copy | DragDropEffects.Move);
    }

    private static TreeViewItem FindItem(DependencyObject source)
    {
        while (source != null && !(source is TreeViewItem))
            source = source is Visual ? VisualTreeHelper.GetParent(source) : LogicalTreeHelper.GetParent(source);
        return source as TreeViewItem;
    }
}
