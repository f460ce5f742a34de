/*
 * Tree of groups and devices that moves an item into another group by drag and drop and toggles
 * expansion when a row is clicked. A left-button drag on the selected row starts DoDragDrop from
 * MouseMove, which blocks until the drop ends. While it runs, DragOver records the dragged item
 * and checks each hovered group, DragEnter and DragLeave highlight rows, and Drop records the
 * target. When DoDragDrop returns Move, MouseMove removes the item from its old parent group and
 * adds it to the target, so mDraggedItem and mTargetGroup carry state across these handlers. The
 * drag handlers and TreeView_Unselected discard any exception in empty catch blocks.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using lanlaLia.UIClass;
using lanlaLia.ViewModel;

namespace lanlaLia.View.Component
{
    public partial class ProjTreeView
    {
        /// <summary>
        /// Set from the selected item on the first DragOver of a drag. Cleared when the
        /// mouse moves with the left button up, or after a completed move.
        /// </summary>
        private object mDraggedItem;
        /// <summary>
        /// Group under the pointer at the last Drop, or null when the drop landed on a non-group
        /// row; MouseMove reads it after DoDragDrop returns and clears it after a completed move.
        /// </summary>
        private GroupVM mTargetGroup;

        public ProjTreeView()
        {
            this.InitializeComponent();
        }

        private void TreeView_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.Items.Count > 0 && this.SelectedItem == null)
            {
                TreeViewItem rootTVI = this.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
                rootTVI.Focus();
            }
        }

        /// <summary>
        /// Attached to every TreeViewItem through the style. The first DragOver records the dragged
        /// item, which is the selected item the drag started from.
        /// </summary>
        private void TreeView_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                var tvItem = this.GetNearestContainer(e.OriginalSource as UIElement);

                if (this.mDraggedItem == null)
                {
                    this.mDraggedItem = this.SelectedItem;
                }

                // Only a GroupVM header can be a target; a device row yields null and therefore
                // None.
                if (this.CheckDropTarget(this.mDraggedItem, tvItem.Header as GroupVM))
                {
                    e.Effects = DragDropEffects.Move;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }

                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }

        private void TreeView_DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                var tvItem = this.GetNearestContainer(e.OriginalSource as UIElement);
                if (tvItem != null)
                {
                    // The hover brush marks the row under the drag; DragLeave, Drop and
                    // TreeView_Unselected restore the normal background.
                    tvItem.Background = (SolidColorBrush)this.FindResource("TreeViewItemHoverBackgroundColorBrush");
                }

                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }

        private void TreeView_DragLeave(object sender, DragEventArgs e)
        {
            try
            {
                var tvItem = this.GetNearestContainer(e.OriginalSource as UIElement);
                if (tvItem != null)
                {
                    tvItem.Background = (SolidColorBrush)this.FindResource("TreeViewBackgroundColorBrush");
                }

                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }

        private void TreeView_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // Effects starts as None, so the drag reports Move only when both a container and
                // a dragged item exist; that effect is what DoDragDrop returns to MouseMove.
                e.Effects = DragDropEffects.None;
                e.Handled = true;

                var tvItem = this.GetNearestContainer(e.OriginalSource as UIElement);

                if (tvItem != null && this.mDraggedItem != null)
                {
                    this.mTargetGroup = tvItem.Header as GroupVM;

                    e.Effects = DragDropEffects.Move;
                    tvItem.Background = (SolidColorBrush)this.FindResource("TreeViewBackgroundColorBrush");
                }
            }
            catch (Exception)
            {
            }
        }

        private void TreeView_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Clearing on release makes DragOver read SelectedItem afresh on the next drag.
                if (e.LeftButton == MouseButtonState.Released)
                {
                    this.mDraggedItem = null;
                }

                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    var pressedItem = this.GetNearestContainer(e.OriginalSource as UIElement);
                    // A drag starts only when the pressed row's header is the current selection,
                    // so pressing on another row never drags the selected item.
                    if (this.SelectedItem != null && pressedItem != null && pressedItem.Header == this.SelectedItem)
                    {
                        // SelectedValue is passed as the drag data, but the move below works from
                        // mDraggedItem and mTargetGroup.
                        DragDropEffects finalDropEffect = DragDrop.DoDragDrop(this, this.SelectedValue, DragDropEffects.Move);

                        if (finalDropEffect == DragDropEffects.Move)
                        {
                            if (this.mDraggedItem != null)
                            {
                                if (this.mTargetGroup != null)
                                {
                                    // Equals stops a group from being moved onto itself. After
                                    // that, the exact runtime type of SelectedItem picks group or
                                    // device handling; any other type moves nothing but still
                                    // clears the state.
                                    if (!this.mDraggedItem.Equals(this.mTargetGroup))
                                    {
                                        if (this.SelectedItem.GetType() == typeof(GroupVM))
                                        {
                                            var tempGroup = this.mDraggedItem as GroupVM;
                                            tempGroup.ParentGroup.DeleteGroup(tempGroup, false);
                                            this.mTargetGroup.AddGroup(tempGroup);

                                            tempGroup.IsSelected = true;
                                        }
                                        else if (this.SelectedItem.GetType() == typeof(DeviceVM))
                                        {
                                            var tempDevice = this.mDraggedItem as DeviceVM;
                                            tempDevice.ParentGroup.DeleteDevice(tempDevice, false);
                                            this.mTargetGroup.AddDevice(tempDevice);

                                            tempDevice.IsSelected = true;
                                        }

                                        this.mTargetGroup = null;
                                        this.mDraggedItem = null;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops the surrounding ScrollViewer from scrolling rows
            // into view when they are selected or focused.
            e.Handled = true;
        }

        /// <summary>
        /// Walks up visual parents until a TreeViewItem is found; returns null if element is null,
        /// or if the walk passes the root or reaches a parent that is not a UIElement.
        /// </summary>
        private TreeViewItem GetNearestContainer(UIElement element)
        {
            TreeViewItem container = element as TreeViewItem;
            while (container == null && element != null)
            {
                element = VisualTreeHelper.GetParent(element) as UIElement;
                container = element as TreeViewItem;
            }

            return container;
        }

        /// <summary>
        /// A drop is valid only when the target is a group, differs from the source and is not
        /// inside it. The loop climbs from the target through ParentGroup: for source A and target
        /// C, with C under B under A, the second step finds B's parent is A and rejects the drop.
        /// Since sourceItem is typed object, the comparison is by reference.
        /// </summary>
        private bool CheckDropTarget(object sourceItem, GroupVM targetItem)
        {
            bool _isEqualRecursive = false;

            if (targetItem != null)
            {
                for (GroupVM tempGroup = targetItem; tempGroup != null; tempGroup = tempGroup.ParentGroup)
                {
                    if (tempGroup.ParentGroup == sourceItem)
                    {
                        _isEqualRecursive = true;
                        break;
                    }
                }
            }

            return sourceItem != targetItem
                && targetItem != null
                && !_isEqualRecursive;
        }

        // Responsible for the expander button
        private void TreeViewItem_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Right clicks are ignored so they never toggle expansion.
            if (e.ChangedButton == MouseButton.Right)
            {
                return;
            }

            DependencyObject source = e.OriginalSource as DependencyObject;
            if (e.OriginalSource is Border)
            {
                // This means the user clicked next to the image! no need to expand/collpase the tree view
                return;
            }
            else if (e.OriginalSource is TextBlock)
            {
                // Four parent steps from the TextBlock reach the element whose subtree holds the
                // Expander; the count depends on the item template's nesting, so changing the
                // template means updating it.
                source = VisualTreeHelper.GetParent(source);
                source = VisualTreeHelper.GetParent(source);
                source = VisualTreeHelper.GetParent(source);
                source = VisualTreeHelper.GetParent(source);
            }
            else if (e.OriginalSource is Image)
            {
                // An Image whose parent is a Border is treated as the expander and left alone;
                // otherwise three more steps reach the same level as the TextBlock path.
                source = VisualTreeHelper.GetParent(source);

                if (source is Border)
                {
                    Trace.WriteLine("Expander");
                    return;
                }

                source = VisualTreeHelper.GetParent(source);
                source = VisualTreeHelper.GetParent(source);
                source = VisualTreeHelper.GetParent(source);
            }

            // Looks under the climbed element for the ExpandCollapseToggleButton named Expander;
            // for other source types the original element is searched directly.
            var tempExpander = LayoutTreeHelper.GetVisualChild2<ExpandCollapseToggleButton>(source, v => v.Name == "Expander");
            if (tempExpander != null)
            {
                // Toggle the values
                tempExpander.IsChecked = !tempExpander.IsChecked;
            }
        }

        /// <summary>
        /// Resets the deselected row's background, clearing any drag highlight left by DragEnter.
        /// </summary>
        private void TreeView_Unselected(object sender, RoutedEventArgs e)
        {
            try
            {
                var newSender = this.GetNearestContainer(sender as UIElement);

                if (newSender != null)
                {
                    newSender.Background = (SolidColorBrush)this.FindResource("TreeViewBackgroundColorBrush");
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
