/*
 * Shows the schedule command history in the DG_History grid. It wraps each model from the shared
 * HistoryManager history list in a ScheduleCommandHistoryVM and shows at most ten of them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.ViewModel;

namespace lanlaLia.View
{
	public partial class ScheduleViewHistoryDialog : Window
	{
		private const int _maxCount = 10;
		private ObservableCollection<ScheduleCommandHistoryVM> _historyColle;

		public ScheduleViewHistoryDialog()
		{
			InitializeComponent();
			_historyColle = new ObservableCollection<ScheduleCommandHistoryVM>();
			InitScheduleHistory();
			DG_History.ItemsSource = _historyColle;
		}

		private void InitScheduleHistory()
		{
			List<ScheduleCommandHistoryModel> colle = HistoryManager.ScheduleCommandHistory.GetHistoryList();
			foreach(ScheduleCommandHistoryModel mdl in colle)
			{
				ScheduleCommandHistoryVM vm = new ScheduleCommandHistoryVM(mdl);
				_historyColle.Add(vm);
				// The count is checked after each Add, so at most the first ten entries in list
				// order are shown. For example, a 25-entry list shows entries one to ten, and an
				// empty list leaves the grid empty.
				if (_historyColle.Count >= _maxCount)
					break;
			}
		}
	}
}
