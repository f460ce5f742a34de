/*
 * Lets the user pick one cell from a 9-column, 7-row grid and exposes its column and row as
 * SelectedPoint, which callers read after DialogResult becomes true.
 */
using lanlaLia.View.Component;
using lanlaLia.ViewModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.View
{
    /// <summary>
    /// ACUSelectPointDialog.xaml 的互動邏輯
    /// </summary>
    public partial class ACUSelectPointDialog : Window
    {
        ObservableCollection<SelectBoxItemVM> _items;

        public ACUSelectPointDialog()
        {
            InitializeComponent();

            _items = new ObservableCollection<SelectBoxItemVM>();

            // Index i is laid out row-major: column i % 9, row i / 9, so i = 62 gives (8, 6).
            for(int i=0;i<63;i++)
            {
                SelectBoxItemVM item = new SelectBoxItemVM();
                item.IndexNumber = i;
                item.Index_X = i % 9;
                item.Index_Y = i / 9;

                _items.Add(item);
                // Cell 31 is preselected, giving a default SelectedPoint of (4, 3) even if the
                // user checks nothing.
                if(i == 31)
                {
                    item.IsSelected = true;
                    SelectedPoint = new Point(item.Index_X, item.Index_Y);
                }
            }
            IC_SelectPoint.ItemsSource = _items;
        }        

        public Point SelectedPoint { get; set; }

        private void On_BTN_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void On_BTN_Add_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void On_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton radio = sender as RadioButton;
            if(radio != null)
            {
                // Assumes the radio's DataContext is a cell view model; each newly checked cell
                // overwrites the point.
                SelectBoxItemVM vm = (SelectBoxItemVM)radio.DataContext;
                Point pt = new Point(vm.Index_X, vm.Index_Y);
                SelectedPoint = pt;
            }
        }
    }
}
