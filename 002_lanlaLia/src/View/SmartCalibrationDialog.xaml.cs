/*
 * Runs smart calibration for a list of devices. On load it shows a modal loading window while
 * every device, in parallel, stops monitoring and checks its support state. It then re-sorts the
 * grid so devices where IsWebpagePasswordSupport is true come first. Buttons in the view model
 * reach this window through the CommandAction callback, which either starts a calibration step or
 * shows an instruction message. The title-bar code runs its own maximize, restore and drag, using
 * Tag as the maximize flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using lanlaLia.ViewModel;
using lanlaLia.UIClass;
using System.Windows;
using System.Windows.Controls;
using lanlaLia.View.Component;

namespace lanlaLia.View
{
	/// <summary>
	/// SmartCalibrationDialog.xaml 的互動邏輯
	/// </summary>
	public partial class SmartCalibrationDialog : Window
	{
		private SmartCalibrationControlVM _vm;

		public SmartCalibrationDialog(List<DeviceVM> deviceList)
		{
			InitializeComponent();
			_vm = new SmartCalibrationControlVM();
			_vm.SetDeviceList(deviceList);
			_vm.OwnWindow = this;
			// On_CommandAction lets the view model's commands open dialogs owned by this window.
			_vm.CommandAction = On_CommandAction;
			DataContext = _vm;
			DG_Device.DataContext = _vm;
			// Tag holds the maximize state used by the window buttons, and OldResizeMode is the
			// resize mode to put back on restore.
			Tag = WindowState.Normal;
			OldResizeMode = this.ResizeMode;
		}

		public Rect OldBound { get; set; }
		public ResizeMode OldResizeMode { get; set; }

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			ScreenHelper.SetWindowPositionOffset(this, 20, 20);

			// The 30000 ms given here matches the Task.WaitAll limit below.
			LoadingWindow waitDlg = new LoadingWindow(30000);
			waitDlg.Owner = this;

			// ShowDialog blocks this handler until the background task calls CloseDialog, so the
			// re-sort below runs only after the checks finish or the wait gives up.
			Task.Run(() => 
				{
					List<Task> loadCheckList = new List<Task>();
					foreach(var vm in _vm.DeviceColle)
					{
						// Each foreach iteration has its own vm variable, so every task works on
						// its own device.
						Task task = Task.Run(() => 
							{
								vm.OriginalDevice.StopMonitor();
								vm.CheckSupportState();
							});
						loadCheckList.Add(task);
					}
					
					// If 30000 ms pass first, WaitAll returns and the dialog closes anyway. The
					// sort then uses whatever support states are set by that time.
					Task.WaitAll(loadCheckList.ToArray(), 30000);
					waitDlg.CloseDialog();
				});
			waitDlg.ShowDialog();

			// OrderByDescending on a bool puts true before false. Because a new collection
			// replaces DeviceColle, ItemsSource has to be set again.
			_vm.DeviceColle = new ObservableCollection<SmartCalibrationDeviceVM>(
				_vm.DeviceColle.OrderByDescending(x => x.IsWebpagePasswordSupport));
			DG_Device.ItemsSource = _vm.DeviceColle;
		}

		#region Window function
		/// <summary>
		/// Set only when the window reaches Maximized through WindowState, so a later return to
		/// Normal clears Tag for that case alone.
		/// </summary>
		private bool _isSystemMaximized = false;
		private void On_Window_StateChanged(object sender, EventArgs e)
		{
			// Keeps Tag in step when the system maximizes the window instead of BTN_WinMax, with
			// the bounds to restore, and when the system restores it.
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
				// BTN_WinMax toggles on Tag rather than on WindowState. When the window is not
				// maximized, it stores RestoreBounds, fills the screen through ScreenHelper and
				// locks resizing. Otherwise it puts back the stored rectangle and resize mode.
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
					// Also takes the window out of a system maximize, whose bounds
					// On_Window_StateChanged stored in OldBound.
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
				// The first move with the left button down only sets the flag, and DragMove starts
				// on the next one. Releasing the button resets the flag.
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

		#region CommandAction
		private bool On_CommandAction(string cmdKey, SmartCalibrationControlVM sender)
		{
			// Keys it does not list do nothing, and the method returns true in every case.
			switch (cmdKey)
			{
			case "CmdAF":
				sender.StartActiveFocus();
				break;
			case "CmdAFInstruction":
				{
					string title = (string)Application.Current.FindResource("str_ActiveFocus");
					string msg = (string)Application.Current.FindResource("str_ActiveFocusInstructions");
					ShowInstruction(title, msg);
				}
				break;
			case "CmdACU":
				sender.ShowACUSelectPointDialog();
				break;
			case "CmdACUInstruction":
				{
					string title = (string)Application.Current.FindResource("str_ActiveColorUniformity");
					string msg = (string)Application.Current.FindResource("str_ActiveColorUniformityInstruction");
					ShowInstruction(title, msg);
				}
				break;
			case "CmdCA":
				sender.StartCameraAutoTune();
				break;
			case "CmdCAInstruction":
				{
					string title = (string)Application.Current.FindResource("str_CameraAutoTune");
					string msg = (string)Application.Current.FindResource("str_CameraAutoTuneInstruction");
					ShowInstruction(title, msg);
				}
				break;
			case "CmdHistory":
				sender.ShowHistoryDialog();
				break;
			}

			return true;
		}

		private void ShowInstruction(string title, string msg)
		{
			// The message box is owned by this window, at most 390 wide and as tall as this
			// window's MinHeight, sized to its text, and shows only the OK button.
			MessageDialog dlg = new MessageDialog();
			dlg.Owner = this;
			dlg.MaxWidth = 390;
			dlg.MaxHeight = MinHeight;
			dlg.SizeToContent = SizeToContent.WidthAndHeight;
			dlg.Title = title;
			dlg.Message = msg;
			dlg.IsOKCancel = false;
			dlg.BTN_OK.Visibility = Visibility.Visible;
			dlg.SP_OKCancelButton.Visibility = Visibility.Collapsed;
			dlg.ShowDialog();
		}
		#endregion
	}
}
