using System.Windows;
using System.Windows.Controls;
using lanlaLia.UIClass;
using lanlaLia.ViewModel;
using lanlaLia.Model;

namespace lanlaLia.View
{
    /// <summary>
    /// This is a dialog for error logs while OSD Clone operating
    /// </summary>
    public partial class OSDCloneHistoryDialog : Window
    {
        #region Private Property
        
        OSDCloneControlVM _vm;      // ViewModel instance for recording the log object

        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// Constructor of OSDCloneHistoryDialog
        /// </summary>
        /// <param name="vm">ViewModel instance for recording the log object</param>
        public OSDCloneHistoryDialog(OSDCloneControlVM vm)
        {
            InitializeComponent();
            this._vm = vm;
            // The log is reloaded on every open, so entries written since the parent window loaded
            // are included.
            _vm.UpdateLog();
            this.DataContext = _vm;
            // ItemsSource is bound straight to LogColle, so UpdateLog changes to that collection
            // show in the grid.
            DG_LogList.ItemsSource = _vm.LogColle;
        }
        #endregion

        #region Event Handler

        /// <summary>
        /// Load method
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ScreenHelper.SetWindowPositionOffset(this, 20, 20);
        }

        /// <summary>
        /// This is refresh button click event handler
        /// </summary>
        private void On_BTN_Refresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshLog();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// This method refreshes the log list.
        /// </summary>
        private void RefreshLog()
        {
            // The grid shows whatever LogColle holds after UpdateLog.
            _vm.UpdateLog();
        }

        #endregion

    }
}
