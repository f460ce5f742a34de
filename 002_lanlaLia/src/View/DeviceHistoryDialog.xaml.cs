/*
 * Fills a grid with recent command history for one kind of view. The constructor uses ViewEnum to
 * choose which HistoryManager list to load, which title resource to show and which grid columns to
 * hide. Unknown and ScheduleView load nothing and leave the title and columns as they are. Each
 * loader wraps the history models in CommandHistoryVM rows and stops at _maxCount, and the filled
 * collection then becomes the grid's ItemsSource.
 */
using static lanlaLia.Interface.CommandFromEnumerator;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.View
{
    /// <summary>
    /// DeviceHistoryDialog.xaml 的互動邏輯
    /// </summary>
    public partial class DeviceHistoryDialog : Window
    {
        /// <summary>
        /// Upper bound on rows. The count check runs after each Add, so a history of 25 entries
        /// shows the first 10 in the order GetHistoryList returns them, and a history of 3 shows
        /// all 3.
        /// </summary>
        private const int _maxCount = 10;
        private System.Collections.ObjectModel.ObservableCollection<CommandHistoryVM> _historyColle;
        public DeviceHistoryDialog(ViewEnum view)
        {
            InitializeComponent();
            this._historyColle = new System.Collections.ObjectModel.ObservableCollection<CommandHistoryVM>();
            switch (view)
            {
                case ViewEnum.Unknown:
                    break;
                case ViewEnum.DeviceView:
                    InitDeviceHistory();
                    // FindResource throws if the key is missing from the application resources, so
                    // each title key used here must exist.
                    this.TXT_ContentTitle.Text = (string)Application.Current.FindResource("str_DeviceHistory");
                    // Device view hides both the group and map columns; only group view shows the
                    // group column, and only map view shows the map column.
                    this.DG_Col_Group.Visibility = Visibility.Collapsed;
                    this.DG_Col_Map.Visibility = Visibility.Collapsed;
                    break;
                case ViewEnum.Groupview:
                    InitGroupHistory();
                    this.TXT_ContentTitle.Text = (string)Application.Current.FindResource("str_GroupHistory");
                    this.DG_Col_Group.Visibility = Visibility.Visible;
                    this.DG_Col_Map.Visibility = Visibility.Collapsed;
                    break;
                case ViewEnum.MapView:
                    InitMapHistory();
                    this.TXT_ContentTitle.Text = (string)Application.Current.FindResource("str_MapHistory");
                    this.DG_Col_Group.Visibility = Visibility.Collapsed;
                    this.DG_Col_Map.Visibility = Visibility.Visible;
                    break;
                case ViewEnum.ScheduleView:
                    break;
                case ViewEnum.ViosoView:
                    InitViosoHistory();
                    this.TXT_ContentTitle.Text = (string)Application.Current.FindResource("str_Nano6");
                    this.DG_Col_Group.Visibility = Visibility.Collapsed;
                    this.DG_Col_Map.Visibility = Visibility.Collapsed;
                    // Only the Vioso view hides the type column; the other views leave it as the
                    // XAML sets it.
                    this.DG_Col_Type.Visibility = Visibility.Collapsed;
                    break;
            }
            // The grid gets the collection already filled; for Unknown and ScheduleView it stays
            // empty.
            this.DG_History.ItemsSource = this._historyColle;
        }
        private void InitDeviceHistory()
        {
            // The four loaders share the same body and the same limit; only the HistoryManager
            // list they read differs.
            var history = HistoryManager.DeviceCommandHistory.GetHistoryList();
            // The foreach casts each entry to DeviceCommandHistoryModel, so an entry of another
            // type would throw InvalidCastException.
            foreach (DeviceCommandHistoryModel model in history)
            {
                CommandHistoryVM vm = new CommandHistoryVM(model);
                this._historyColle.Add(vm);
                if (this._historyColle.Count >= _maxCount)
                {
                    break;
                }
            }
        }
        private void InitGroupHistory()
        {
            // Same as the device loader, reading the group command history.
            var history = HistoryManager.GroupCommandHistory.GetHistoryList();
            foreach (DeviceCommandHistoryModel model in history)
            {
                CommandHistoryVM vm = new CommandHistoryVM(model);
                this._historyColle.Add(vm);
                if (this._historyColle.Count >= _maxCount)
                {
                    break;
                }
            }
        }
        private void InitMapHistory()
        {
            // Same as the device loader, reading the map command history.
            var history = HistoryManager.MapCommandHistory.GetHistoryList();
            foreach (DeviceCommandHistoryModel model in history)
            {
                CommandHistoryVM vm = new CommandHistoryVM(model);
                this._historyColle.Add(vm);
                if (this._historyColle.Count >= _maxCount)
                {
                    break;
                }
            }
        }
        private void InitViosoHistory()
        {
            // Same as the device loader, reading the Vioso command history.
            var history = HistoryManager.ViosoCommandHistory.GetHistoryList();
            foreach (DeviceCommandHistoryModel model in history)
            {
                CommandHistoryVM vm = new CommandHistoryVM(model);
                this._historyColle.Add(vm);
                if (this._historyColle.Count >= _maxCount)
                {
                    break;
                }
            }
        }

    }
}
