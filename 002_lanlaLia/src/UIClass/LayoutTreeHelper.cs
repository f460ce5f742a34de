using System;
using System.Windows;
using System.Windows.Media;

namespace lanlaLia.UIClass
{
    /// <summary>
    /// Finds elements in the visual tree (template parts such as a DataGrid's header check box)
    /// and positions of one element relative to another.
    /// </summary>
    public static class LayoutTreeHelper
    {
        /// <summary>
        /// Depth-first search below root for the first T that matches; null when there is none.
        /// </summary>
        public static T GetVisualChild2<T>(DependencyObject root, Func<T, bool> match) where T : DependencyObject
        {
            if (root == null)
                return null;

            int count = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(root, i);
                if (child is T found && (match == null || match(found)))
                    return found;

                T result = GetVisualChild2(child, match);
                if (result != null)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// Top-left corner of element in the coordinates of relativeTo.
        /// </summary>
        public static Point GetPosition(this Visual element, Visual relativeTo)
        {
            return element.TransformToAncestor(relativeTo).Transform(new Point(0, 0));
        }
    }
}
