/*
 * Binding converter that indents an element by its nesting depth inside a TreeView. It walks
 * visual parents from the element's parent up to the enclosing TreeView, counting each
 * TreeViewItem on the way, and returns a left margin of Length times that count. For example, an
 * element inside a second-level item has two item ancestors, so with Length 19 it gets a 38
 * margin. A value that is not a DependencyObject, or a Length left at 0, gives no indent.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;

namespace lanlaLia.UIClass
{ 
    public class TreeViewLeftMarginConverter : IValueConverter
    {
        public double Length { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int depth = 0;
            if (value is DependencyObject)
            {
                DependencyObject obj = VisualTreeHelper.GetParent(value as DependencyObject);

                // Also stops when the parent chain ends without reaching a TreeView, keeping the
                // count gathered so far.
                while (!(obj is TreeView) && obj != null)
                {
                    if (obj is TreeViewItem)
                    {
                        depth++;
                    }
                    obj = VisualTreeHelper.GetParent(obj);
                }
            }
            return new Thickness(Length * depth, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only.
            throw new NotSupportedException();
        }
    }
}
