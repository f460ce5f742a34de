using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using lanlaLia.Model;
using lanlaLia.UIClass;
using System.Windows.Threading;
using lanlaLia.ViewModel;

namespace lanlaLia.View
{
    /// <summary>
    /// This is the dialog for OSD Clone Control
    /// </summary>
    public partial class OSDCloneDialog : Window
    {
        #region --- Private Property ---

        OSDCloneControlVM _vm;              // View Model

        #endregion

        #region --- Constructor & Destructor ---

        /// <summary>
        /// Constructor of OSCCloneDialog
        /// </summary>
        /// <param name="ls">A list of device list currently connected.</param>
        public OSDCloneDialog(List<DeviceVM> ls)
        {
            // InitializeComponent must run first so named controls such as DG_Files and MT_Msg
            // exist before anything below uses them.
            InitializeComponent();
            _vm = new OSDCloneControlVM();
            // Files and log are loaded before DataContext is set, so the first binding pass
            // already shows saved files and history.
            _vm.LoadData();
            _vm.UpdateLog();
            // Use the device list given from outside
            _vm.DeviceList.AddRange(ls);
            // DataContext is assigned only after the outside device list is appended, so bindings
            // start from the complete list.
            this.DataContext = _vm;
            // Initialize action
            _vm.CommandAction = On_OSDControl_CommandAction;
            // Setup grouping
            var view = (CollectionView)CollectionViewSource.GetDefaultView(_vm.OSDDataFileColle);

            var unused = new OSDDataVM();
            var groupDesc = new PropertyGroupDescription("ModelName");
            view.GroupDescriptions.Add(groupDesc);
            
            // Initialize maximum switch and entry members
            Tag = WindowState.Normal;
            // Captured once here so leaving the custom maximized state can restore whatever resize
            // mode the window started with.
            OldResizeMode = ResizeMode;
        }

        #endregion

        #region --- Public Property ---

        /// <summary>
        /// Window original bound
        /// </summary>
        public Rect OldBound { get; set; }

        /// <summary>
        /// (Hide button) Original resizemode
        /// </summary>
        public ResizeMode OldResizeMode { get; set; }

        #endregion

        #region --- Window Draging ---

        /// <summary>
        /// This is for "window maximum after drag marker leave window area" bug that bad behavior on titlebar.
        /// Please refer to on_GD_TitleBar_MouseMove and on_Window_StateChanged.
        /// </summary>
        private Boolean _isMouseDownOnMove = false;

        #endregion

        #region --- Event Handler ---

        /// <summary>
        /// This is a loaded event handler
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ScreenHelper.SetWindowPositionOffset(this, 20, 20);
        }

        /// <summary>
        /// This is a state changed event handler
        /// </summary>
        private bool _isSystemMaximized = false;
        private void On_Window_StateChanged(object sender, EventArgs e)
        {
            // Tag, not WindowState, drives the max button. A maximize that does not come from
            // BTN_WinMax is recorded here, with the bounds to restore, so the next button click
            // restores instead of maximizing again; a system restore clears it.
            if (WindowState == System.Windows.WindowState.Maximized)
            {
                if ((System.Windows.WindowState)Tag != System.Windows.WindowState.Maximized)
                    OldBound = RestoreBounds;
                _isSystemMaximized = true;
                Tag = System.Windows.WindowState.Maximized;
            }
            else if (WindowState == System.Windows.WindowState.Normal && _isSystemMaximized)
            {
                _isSystemMaximized = false;
                Tag = System.Windows.WindowState.Normal;
            }
        }

        /// <summary>
        /// This is a click event handler for button in window control bar
        /// </summary>
        private void On_WinButton_Click(object sender, RoutedEventArgs e)
        {
            var btn = (Button)sender;

            if (btn == BTN_WinClose)
            {
                Close();
            }
            else if (btn == BTN_WinMax)
            {
                // Tag is set to Normal in the constructor, so this unboxing cast always finds a
                // WindowState.
                if ((WindowState)Tag != System.Windows.WindowState.Maximized)
                {
                    // RestoreBounds is saved before resizing; the restore branch rebuilds the
                    // window rect from it.
                    OldBound = RestoreBounds;
                    ScreenHelper.SetWindowMaxSize(this);
                    // NoResize while maximized stops the edges being dragged away from the
                    // maximized size; OldResizeMode brings the original mode back.
                    ResizeMode = System.Windows.ResizeMode.NoResize;
                    Tag = System.Windows.WindowState.Maximized;
                }
                else
                {
                    ScreenHelper.SetWindowRect(this, new System.Windows.Rect(OldBound.Left, OldBound.Top, OldBound.Width, OldBound.Height));

                    ResizeMode = OldResizeMode;
                    // Resetting WindowState also undoes a maximize recorded by
                    // On_Window_StateChanged, keeping it in step with Tag.
                    WindowState = System.Windows.WindowState.Normal;
                    Tag = System.Windows.WindowState.Normal;
                }
            }
            else if (btn == BTN_WinMin)
            {
                WindowState = System.Windows.WindowState.Minimized;
            }
        }

        /// <summary>
        /// This is mouse move event handler for GD_TitleBar.
        /// Resolved the bug that when user try to drag the window and move mouse outside the window,
        /// the window will become maximum state when mouse up.
        /// </summary>
        private void On_GD_TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            // Handles the left mouse dragging.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // The following are transitions of _isMouseDownOnMove's value:
                // 1. Mouse down                = False
                // 2. First mouse move          = False (Gone to true while mouse up)
                // 3. Move out the window area, 
                //    then when mouse up        = True  (After that, value back to false)
                // 4. Second time mouse move    = True  (invoke DragMove, after that gone to true while mouse up)
                // 5. Move out the window area,
                //    then when mouse up        = True  (Value back to false agagin)
                if (_isMouseDownOnMove)
                {
                    // DragMove only starts on a move with the flag already armed, so the first
                    // move after a press only arms it, as listed above.
                    DragMove();
                }
                else
                {
                    _isMouseDownOnMove = true;
                }
            }
            else
            {
                // Any move without the left button disarms the flag, so a new drag again needs one
                // move to arm first.
                _isMouseDownOnMove = false;
            }
        }

        /// <summary>
        /// This is click event handler for DG_Files
        /// </summary>
        private void On_DG_Files_GroupButtonClicked(object sender, List<object> e)
        {
            Analytics.WriteEvent(AnalyticsEvents.OSDClone_Delete_Group);
            // Each group item is cast to OSDDataVM; any other item type throws
            // InvalidCastException.
            var selectItems = new List<OSDDataVM>();
            foreach (var item in e)
            {
                selectItems.Add((OSDDataVM)item);
            }

            var result = _vm.AskDeleteGroup(selectItems);

            // AskDeleteGroup gives a nullable result; only an explicit true deletes, while false
            // or null keeps the files.
            if (result == true)
            {
                // An empty group deletes nothing even when confirmed.
                if (e.Count > 0)
                {
                    // Delete selected item(s)
                    foreach (OSDDataVM data in selectItems)
                    {
                        _vm.DeleteFile(data);
                    }
                }
            }
        }

        /// <summary>
        /// This is a callback action to receive button click on buttom button bar
        /// </summary>
        /// <param name="cmdKey">The command key VM has given</param>
        /// <param name="sender">VM instance</param>
        /// <returns>Return false to prevent the UI request used to refresh. Otherwise true.</returns>
        private bool On_OSDControl_CommandAction(string cmdKey, OSDCloneControlVM sender)
        {
            switch(cmdKey)
            {
                case "CmdExport":
                ShowExportDialog(sender);
                break;
                case "CmdImport":
                ShowImportDialog(sender);
                break;
                case "CmdHistory":
                ShowHistoryDialog(sender);
                break;
            }

            // Always true, so every command, including an unknown key, lets the VM refresh.
            return true;
        }

        /// <summary>
        /// Show the export dialog window
        /// </summary>
        /// <param name="vm">View Model Instance</param>
        private void ShowExportDialog(OSDCloneControlVM vm)
        {
            Analytics.WriteEvent(AnalyticsEvents.OSDClone_Export);
            var dlg = new OSDCloneExportDialog(vm);
            // Owner keeps the modal dialog tied to and above this window.
            dlg.Owner = this;
            var result = dlg.ShowDialog();

            // When export is clicked from export dialog, show some message to indicate user.
            if (result == true)
            {
                // The export dialog returns before its task finishes, so this toast only says
                // exporting has started, not that it succeeded.
                var msg = (string)Application.Current.FindResource("str_FileExporting");
                MT_Msg.Show(msg, 3000);
            }
        }

        /// <summary>
        /// Show the import dialog window
        /// </summary>
        /// <param name="vm">View Model Instance</param>
        private void ShowImportDialog(OSDCloneControlVM vm)
        {
            Analytics.WriteEvent(AnalyticsEvents.OSDClone_Import);
            var dlg = new OSDCloneImportDialog(vm);
            dlg.Owner = this;
            var result = dlg.ShowDialog();
            // Clearing ItemsSource after the dialog closes detaches its grid from the VM
            // collection this window keeps using.
            dlg.DG_Files.ItemsSource = null;

            if (result == true)
            {
                var msg = (string)Application.Current.FindResource("str_FileImporting");
                MT_Msg.Show(msg, 3000);
            }
        }

        /// <summary>
        /// Show the history dialog window
        /// </summary>
        /// <param name="vm">View Model Instance</param>
        private void ShowHistoryDialog(OSDCloneControlVM vm)
        {
            Analytics.WriteEvent(AnalyticsEvents.OSDClone_History);
            var dlg = new OSDCloneHistoryDialog(vm);
            dlg.Owner = this;
            // The result is ignored; the history dialog offers no action that needs confirming.
            dlg.ShowDialog();
        }

        #endregion
    }
}
