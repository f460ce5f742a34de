/*
 * Lists the smart calibration logs from a SmartCalibrationControlVM in the DG_History grid. Every
 * log row gets this dialog's On_CommandAction as its CommandAction, so its view button can open
 * the active-focus result picture. Clear asks for confirmation before emptying both the grid and
 * the view model's history. Refresh reloads the logs into the same collection. The title-bar and
 * maximize code works the same way as in the calibration dialog.
 */
using System;
using System.Collections.ObjectModel;
using lanlaLia.ViewModel;
using lanlaLia.Model;
using System.Windows;
using lanlaLia.View.Component;
using System.Windows.Controls;
using lanlaLia.UIClass;

namespace lanlaLia.View
{
	/// <summary>
	/// SmartCalibrationHistoryDialog.xaml 的互動邏輯
	/// </summary>
	public partial class SmartCalibrationHistoryDialog : Window
	{
		private SmartCalibrationControlVM _vm;
		private ObservableCollection<SmartCalibrationLogVM> _logColle;

		public SmartCalibrationHistoryDialog(SmartCalibrationControlVM vm)
		{
			InitializeComponent();
			_vm = vm;
			DataContext = vm;
			// The grid stays bound to this collection instance. Refresh and Clear change its
			// contents instead of replacing it.
			_logColle = _vm.GetLogCollection();
			foreach (var log in _logColle)
			{
				log.CommandAction = On_CommandAction;
			}
			DG_History.ItemsSource = _logColle;
			// As the other dialogs with this button: Tag holds the maximise state, and the resize
			// mode is kept for the restore.
			Tag = WindowState.Normal;
			OldResizeMode = this.ResizeMode;
		}

		public Rect OldBound { get; set; }
		public ResizeMode OldResizeMode { get; set; }

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			ScreenHelper.SetWindowPositionOffset(this, 20, 20);
		}

		#region Window function
		/// <summary>
		/// Marks a maximize that came through WindowState, so a later Normal state also resets Tag.
		/// </summary>
		private bool _isSystemMaximized = false;
		private void On_Window_StateChanged(object sender, EventArgs e)
		{
			// A system maximize is recorded with the bounds to restore; a system restore clears it.
			if (this.WindowState == WindowState.Maximized)
			{
				if ((WindowState)Tag != WindowState.Maximized)
					OldBound = RestoreBounds;
				_isSystemMaximized = true;
				Tag = WindowState.Maximized;
			}
			else if (this.WindowState == WindowState.Normal && _isSystemMaximized)
			{
				_isSystemMaximized = false;
				Tag = WindowState.Normal;
			}
		}

		private void On_WinButton_Click(object sender, RoutedEventArgs e)
		{
			Button btn = (Button)sender;
			if (btn == BTN_WinClose)
			{
				Close();
			}
			else if (btn == BTN_WinMax)
			{
				// When Tag is not Maximized, the button stores RestoreBounds, fills the screen and
				// locks resizing. Otherwise it restores OldBound and OldResizeMode and sets
				// WindowState to Normal, which also undoes a system maximize.
				if ((WindowState)Tag != WindowState.Maximized)
				{
					OldBound = RestoreBounds;
					ScreenHelper.SetWindowMaxSize(this);

					ResizeMode = ResizeMode.NoResize;
					Tag = WindowState.Maximized;
				}
				else
				{
					ScreenHelper.SetWindowRect(this, new Rect(OldBound.Left, OldBound.Top, OldBound.Width, OldBound.Height));
					ResizeMode = OldResizeMode;
					WindowState = WindowState.Normal;
					Tag = WindowState.Normal;
				}
			}
			else if (btn == BTN_WinMin)
			{
				WindowState = WindowState.Minimized;
			}
		}

		private bool _isMouseDownOnMove = false;
		private void On_GD_TitleBar_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
			{
				// DragMove runs only from the second move event with the left button held.
				// Releasing the button resets the flag.
				if (_isMouseDownOnMove)
					DragMove();
				else
					_isMouseDownOnMove = true;
			}
			else
			{
				_isMouseDownOnMove = false;
			}
		}
		#endregion

		#region data click
		private void On_BTN_Clear_Click(object sender, RoutedEventArgs e)
		{
			string msg = (string)Application.Current.FindResource("str_ClearAllHistory");
			string resetStr = (string)Application.Current.FindResource("str_Clear");
			string cancelStr = (string)Application.Current.FindResource("str_Brdcst_cancel");
			// Only an explicit true clears anything; a cancel or a closed dialog leaves the
			// history as it is.
			bool? result = MessageDialog.Show(msg, "", resetStr, cancelStr);
			if (result == true)
			{
				// The grid rows are removed first, then ClearHistory clears the view model's
				// history.
				_logColle.Clear();
				_vm.ClearHistory();
			}
		}
		private void On_BTN_Refresh_Click(object sender, RoutedEventArgs e)
		{
			// The old log objects are unhooked so they no longer call back into this dialog.
			foreach (var log in _logColle)
			{
				log.CommandAction = null;
			}
			_logColle.Clear();

			// Each fresh log is hooked up before it is added, so every row's button works as soon
			// as it appears.
			var newColle = _vm.GetLogCollection();
			foreach (var log in newColle)
			{
				log.CommandAction = On_CommandAction;
				_logColle.Add(log);
			}
		}
		#endregion

		private void On_DG_History_Sorting(object sender, DataGridSortingEventArgs e)
		{
			// Sorting is handed entirely to DataGridHelper.SwitchSorting.
			DataGridHelper.SwitchSorting(sender, e);
		}

		#region CommandAction
		private bool On_CommandAction(string cmdKey, SmartCalibrationLogVM sender)
		{
			// Only CmdViewAFResult is handled. It opens the picture dialog for the clicked log,
			// modally and owned by this window, and the method returns true for every key.
			switch (cmdKey)
			{
			case "CmdViewAFResult":
				ActiveFocusResultPictureDialog dlg = new ActiveFocusResultPictureDialog(sender);
				dlg.Owner = this;
				dlg.ShowDialog();
				break;
			}

			return true;
		}
		#endregion
	}
}
