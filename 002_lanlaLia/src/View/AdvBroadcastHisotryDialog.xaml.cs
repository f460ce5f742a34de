/*
 * Shows past advanced broadcast commands in a grid, wrapping at most the first ten history entries
 * in view models. The collection is filled once in the constructor before being bound as
 * DG_History's source, and an empty history gives an empty grid.
 */
using lanlaLia.Model;
using static lanlaLia.Tool.HistoryManager;
using lanlaLia.ViewModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace lanlaLia.View
{
    /// <summary>
    /// AdvBroadcastHisotryDialog.xaml 的交互逻辑
    /// </summary>
    public partial class AdvBroadcastHisotryDialog : System.Windows.Window
    {
        /// <summary>
        /// Upper limit on rows taken from the history list.
        /// </summary>
        private const int _maxCount = 10;
        private ObservableCollection<AdvBroadcastCommandHistoryVM> _historyColle;

        public AdvBroadcastHisotryDialog()
        {
            InitializeComponent();

            // Init list
            _historyColle = new ObservableCollection<AdvBroadcastCommandHistoryVM>();

            // Load history
            InitAdvBroadcastHistory();

            // Bind list
            this.DG_History.ItemsSource = _historyColle;
        }

        private void InitAdvBroadcastHistory()
        {
            // Get list
            List<AdvBroadcastCommandHistoryModel> list = AdvBroadcastCommandHistory.GetHistoryList();

            // Add to coll
            foreach (var item in list)
            {
                var vm = new AdvBroadcastCommandHistoryVM(item);
                _historyColle.Add(vm);

                // Checked after each add, so a list of 25 entries yields the first 10 in list
                // order.
                if(_historyColle.Count >= _maxCount)
                {
                    break;
                }
            }
        }
    }
}
