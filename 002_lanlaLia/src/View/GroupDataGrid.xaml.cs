/*
 * Exposes a bindable visibility for a per-group button in this DataGrid and, when that button is
 * clicked inside a group header, raises GroupButtonClicked with a copied list of the group's
 * items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.View
{
    /// <summary>
    /// GroupDataGrid.xaml 的互動邏輯
    /// </summary>
    public partial class GroupDataGrid : DataGrid
    {
        public GroupDataGrid()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered with a default of Visible, so group buttons show unless a binding or setter
        /// hides them.
        /// </summary>
        public static readonly DependencyProperty GroupButtonVisibilityProperty = DependencyProperty.Register("GroupButtonVisibility", typeof(Visibility), typeof(GroupDataGrid), new UIPropertyMetadata(Visibility.Visible));
        public Visibility GroupButtonVisibility
        {
            get { return (Visibility)GetValue(GroupButtonVisibilityProperty); }
            set { SetValue(GroupButtonVisibilityProperty, value); }
        }

        public event EventHandler<List<object>> GroupButtonClicked;

        private void On_BTN_Groupt_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                // Only a button whose DataContext is a CollectionViewGroup raises the event; items
                // are copied into a new list, so subscribers get a snapshot rather than the live
                // group collection.
                if (btn.DataContext is System.Windows.Data.CollectionViewGroup g)
                {
                    List<object> listItems = new List<object>(g.Items.ToList());
                    GroupButtonClicked?.Invoke(sender, listItems);
                }
            }
        }
    }
}
