/*
 * Code-behind for a user control that only loads its markup through InitializeComponent; its
 * layout and bindings are defined in the XAML.
 */
using lanlaLia.Tool;
using lanlaLia.ViewModel;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace lanlaLia.View
{
    /// <summary>
    /// Interaction logic for MonitorDataGrid.xaml
    /// </summary>
    public partial class MonitorDataGrid : UserControl
    {
        public MonitorDataGrid()
        {
            InitializeComponent();
        }
    }
}
