/*
 * Lists the first ten entries of the stored OSD lock command history by wrapping each entry in a
 * view model bound to the grid.
 */
using lanlaLia.Model;
using lanlaLia.ViewModel;
using lanlaLia.Tool;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace lanlaLia.View
{
    /// <summary>
    /// OSDLockViewHistoryDialog.xaml 的互動邏輯
    /// </summary>
    public partial class OSDLockViewHistoryDialog : Window
    {
        private const int _maxCount = 10;
        private ObservableCollection<OSDLockCommandHistoryVM> _historyColle;

        public OSDLockViewHistoryDialog()
        {
            InitializeComponent();

            _historyColle = new ObservableCollection<OSDLockCommandHistoryVM>();
            InitOSDLockHistory();
            DG_History.ItemsSource = _historyColle;
        }

        private void InitOSDLockHistory()
        {
            var list = HistoryManager.OSDLockCommandHistory.GetHistoryList();

            foreach (var item in list)
            {
                //Convert the model to ViewMode, for datagrid binding operation.
                var vm = new OSDLockCommandHistoryVM(item);
                _historyColle.Add(vm);

                // The check runs after each add, so the loop stops once the tenth item is in.
                // Entries keep the order GetHistoryList returns, and an empty history leaves the
                // grid empty.
                if (!(_historyColle.Count < _maxCount))
                    break;
            }
        }
    }
}
