using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;

namespace lanlaLia.UIClass
{
    public static class DataGridHelper
    {
        /// <summary>
        /// Sorting handler of the device grids: a column header click goes ascending, descending,
        /// then back to the unsorted order.
        /// </summary>
        public static void SwitchSorting(object sender, DataGridSortingEventArgs e)
        {
            DataGrid grid = sender as DataGrid;
            if (grid == null || e.Column.SortDirection != ListSortDirection.Descending)
                return;

            e.Column.SortDirection = null;
            ICollectionView view = CollectionViewSource.GetDefaultView(grid.ItemsSource);
            if (view != null)
                view.SortDescriptions.Clear();
            e.Handled = true;
        }
    }
}
