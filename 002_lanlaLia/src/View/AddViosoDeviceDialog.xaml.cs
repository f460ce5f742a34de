/*
 * Implements a WPF dialog that finds devices on the network and adds the chosen ones, with an
 * AddViosoDeviceVM holding the data and sending its commands back through On_CommandAction. Radio
 * buttons pick one of three search modes: automatic, a single typed address, or an address range.
 * SearchDevice checks the network connection first and then hands off to the right path. The
 * single-address path checks each box, parses the address, matches it against a pattern and pings
 * it before asking the view model to search. Closing or re-searching stops the view model's search
 * on a background task while a modal LoadingWindow blocks the dialog, then sets DialogResult or
 * starts the search again.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using lanlaLia.UIClass;
using lanlaLia.ViewModel;
using lanlaLia.View.Component;


namespace lanlaLia.View
{
    /// <summary>
    /// AddViosoDeviceDialog.xaml 的交互逻辑
    /// </summary>
    public partial class AddViosoDeviceDialog : Window
    {
        /// <summary>
        /// Created in the constructor. The ViewModel setter swaps only this field and does not
        /// reassign DataContext or CommandAction.
        /// </summary>
        private AddViosoDeviceVM _vm;


        #region Public interface

        /// <summary>
        /// Window constructor
        /// </summary>
        public AddViosoDeviceDialog()
        {
            // Must run before InitIpAddressBox, which writes to the named IP controls that
            // InitializeComponent creates.
            InitializeComponent();

            // Initizlie viewmodel
            this._vm = new AddViosoDeviceVM();
            // The view model calls this delegate with a command key, and On_CommandAction maps
            // each key to a dialog action.
            this._vm.CommandAction = On_CommandAction;

            // Set data context
            this.DataContext = this._vm;

            // Init IP address from local
            InitIpAddressBox(this._vm.GetLocalIpAddress());
        }

        /// <summary>
        /// View's Viewmodel
        /// </summary>
        public AddViosoDeviceVM ViewModel
        {
            // Same instance that the constructor set as DataContext, unless the setter has
            // replaced it.
            get { return this._vm; }
            set { this._vm = value; }
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Window loaded callback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void On_Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Set tab header action
            this.ViewModel.IsAutoSearch = true;
            // Runs on Loaded, after layout, so the header's ActualWidth is measured when the
            // underline width is copied from it.
            AnimateTabHeaderChanged(RT_TabHeaderUnderLine, TXT_AutoSearch);
        }

        /// <summary>
        /// AutoSearch checked callback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void On_AutoSearch_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Set tab header action
            AnimateTabHeaderChanged(RT_TabHeaderUnderLine, TXT_AutoSearch);
        }

        /// <summary>
        /// ManualSearch checked callback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void On_ManualSearch_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Set tab header action
            AnimateTabHeaderChanged(RT_TabHeaderUnderLine, TXT_ManualSearch);

            // Set focus
            TXTBOX_Manual_IP.SetFocus(3);
        }

        /// <summary>
        /// RangeSearch checked callback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void On_RangeSearch_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Set tab header action
            AnimateTabHeaderChanged(RT_TabHeaderUnderLine, TXT_RangeSearch);

            // Set focus
            TXTBOX_Range_Start_IP.SetFocus(3);
        }

        /// <summary>
        /// The IsCheck changed callback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void On_Device_IsCheckChanged(object sender, RoutedEventArgs e)
        {
            // Any single row's check box change makes the view model recompute the "check all"
            // state.
            this.ViewModel.UpdateCheckAllState();
        }

        /// <summary>
        /// DG_SearchResult sorting callback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void On_DG_SearchResult_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Sorting is delegated entirely to the shared helper, which receives the grid and
            // event arguments.
            DataGridHelper.SwitchSorting(sender, e);
        }

        #endregion

        #region Private Fucntion

        /// <summary>
        /// Null leaves all boxes untouched. Otherwise only the first three elements are read, so
        /// the array needs at least three. Example: {"192","168","1",…} puts 192.168.1 in all three
        /// boxes and ends the default range at 192.168.1.255.
        /// </summary>
        private void InitIpAddressBox(string[] ipAddress)
        {
            if (ipAddress != null)
            {
                TXTBOX_Manual_IP.IP1 = TXTBOX_Range_Start_IP.IP1 = TXTBOX_Range_End_IP.IP1 = ipAddress[0];
                TXTBOX_Manual_IP.IP2 = TXTBOX_Range_Start_IP.IP2 = TXTBOX_Range_End_IP.IP2 = ipAddress[1];
                TXTBOX_Manual_IP.IP3 = TXTBOX_Range_Start_IP.IP3 = TXTBOX_Range_End_IP.IP3 = ipAddress[2];
                // Only the range end gets a fourth octet. The manual box and the range start keep
                // whatever they held.
                TXTBOX_Range_End_IP.IP4 = "255";
            }
        }

        private void SearchDevice()
        {
            // The wait cursor covers the connection check and is reset to Arrow on both branches.
            this.Cursor = Cursors.Wait;

            // Check VComm state
            if (false == this.ViewModel.CheckNetworkConnection())
            {
                this.Cursor = Cursors.Arrow;
                string str_CheckNetworkConnection = (string)Application.Current.FindResource("str_CheckNetworkConnection");
                MessageDialog.Show(str_CheckNetworkConnection);
                return;
            }

            // Check searching method
            this.Cursor = Cursors.Arrow;

            // 自动搜索
            if (this.ViewModel.IsAutoSearch)
            {
                // Log analytics
                Analytics.WriteEvent(AnalyticsEvents.ViosoView_AddDevice_Auto);
                // The mode flags are tested in this order, and if none is set the method does
                // nothing more.
                this.ViewModel.SearchDevice();
            }
            // 指定IP搜索
            else if (this.ViewModel.IsManualSearch)
            {
                // Log analytics
                Analytics.WriteEvent(AnalyticsEvents.ViosoView_AddDevice_Manual);

                GotoManualSearch();
            }
            // 指定IP范围搜索
            else if (this.ViewModel.IsRangeSearch)
            {
                // Log analytics
                Analytics.WriteEvent(AnalyticsEvents.ViosoView_AddDevice_Range);

                GotoRangeSearch();
            }
        }

        /// <summary>
        /// Returns false if any of the first three boxes is empty, or if the fourth is empty, 0 or
        /// 255. The first bad box in order gets focus after the message.
        /// </summary>
        private bool CheckManualIpFormat()
        {
            string str_WrongIP = (string)Application.Current.FindResource("str_WrongIP");
            NumericTextBox wrongIpBox = null;
            // The else-if chain stops at the first fault. With IP2 empty and IP4 "0", only IP2 is
            // reported and focused.
            if (TXTBOX_Manual_IP.IP1 == "")
            {
                wrongIpBox = TXTBOX_Manual_IP.TXTBOX_IP1;
            }
            else if (TXTBOX_Manual_IP.IP2 == "")
            {
                wrongIpBox = TXTBOX_Manual_IP.TXTBOX_IP2;
            }
            else if (TXTBOX_Manual_IP.IP3 == "")
            {
                wrongIpBox = TXTBOX_Manual_IP.TXTBOX_IP3;
            }
            else if (TXTBOX_Manual_IP.IP4 == "" || int.Parse(TXTBOX_Manual_IP.IP4) == 0 || int.Parse(TXTBOX_Manual_IP.IP4) == 255)
            {
                wrongIpBox = TXTBOX_Manual_IP.TXTBOX_IP4;
            }

            // On failure the window is re-enabled and the cursor reset so the user can correct the
            // entry.
            if (wrongIpBox != null)
            {
                MessageDialog.Show(str_WrongIP);
                this.IsEnabled = true;
                wrongIpBox.Focus();
                this.Cursor = Cursors.Arrow;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs four checks in order, and each failure returns early after a message: the box
        /// check, IPAddress.Parse, the regex and a ping. Only a successful ping reaches the view
        /// model's search.
        /// </summary>
        private void GotoManualSearch()
        {
            //Check IP foramt
            if (CheckManualIpFormat() == false)
            {
                return;
            }

            //Get IP
            string IP = TXTBOX_Manual_IP.IP1 + "." + TXTBOX_Manual_IP.IP2 + "." + TXTBOX_Manual_IP.IP3 + "." + TXTBOX_Manual_IP.IP4;
            string str_WrongIP = (string)Application.Current.FindResource("str_WrongIP");
            try
            {
                //Check IP Valid
                IPAddress ip = IPAddress.Parse(IP.ToString());
                string AddrPattern = @"^([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])(\.([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])){3}$";
                Regex AddrRegex = new Regex(AddrPattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                Match AddrMatch = AddrRegex.Match(ip.ToString());
                if (AddrMatch.Success == false)
                {
                    MessageDialog.Show(str_WrongIP);
                    this.IsEnabled = true;
                    this.Cursor = Cursors.Arrow;
                    return;
                }
            }
            catch (ArgumentNullException ee)
            {
                // The exception text is appended to the localized wrong-IP message, and the same
                // recovery as the regex failure follows.
                MessageDialog.Show(str_WrongIP + ":" + ee.Message);
                this.IsEnabled = true;
                this.Cursor = Cursors.Arrow;
                return;
            }
            catch (FormatException ee)
            {
                MessageDialog.Show(str_WrongIP + ":" + ee.Message);
                this.IsEnabled = true;
                this.Cursor = Cursors.Arrow;
                return;
            }
            catch (Exception ee)
            {
                MessageDialog.Show(str_WrongIP + ":" + ee.Message);
                this.IsEnabled = true;
                this.Cursor = Cursors.Arrow;
                return;
            }

            //Check device valid
            string CheckMsg = "Ping IP:" + IP + " -> ";
            // PingDevice is called on the UI thread, so the dialog waits here for the reply.
            PingReply pingReply = this._vm.PingDevice(IP);
            // Any status other than Success counts as unreachable. The failure is shown with the
            // address and logged.
            if (pingReply.Status != IPStatus.Success)
            {
                CheckMsg += "PING Failed.";

                string str_ErrorIPFail = (string)Application.Current.FindResource("str_ErrorIPFail");

                MessageDialog.Show(IP + " " + str_ErrorIPFail, "", false);
                this.IsEnabled = true;
                this.Cursor = Cursors.Arrow;
                LogWriteLine("ManualSearch", CheckMsg);
            }
            else
            {
                CheckMsg += String.Format("PING {0}ms.", pingReply.RoundtripTime);

                // Blocks the UI thread for 500 ms before logging and starting the search.
                Thread.Sleep(500);
                LogWriteLine("ManualSearch", CheckMsg);
                this.ViewModel.SearchDevice(IP);
            }
        }

        /// <summary>
        /// The two range addresses go to the view model as they are, with none of the checks the
        /// manual path makes.
        /// </summary>
        private void GotoRangeSearch()
        {
            //Get IP
            string ipStart = TXTBOX_Range_Start_IP.IPAddress;
            string ipEnd = TXTBOX_Range_End_IP.IPAddress;

            this.ViewModel.SearchDevice(ipStart, ipEnd);
        }

        /// <summary>
        /// Sets the underline's width to the target header's width at once. It then animates a new
        /// TranslateTransform's X from the underline's position to the header's position, both
        /// measured relative to GD_SearchSetting.
        /// </summary>
        private void AnimateTabHeaderChanged(System.Windows.Shapes.Rectangle tabLine, TextBlock tabHeader)
        {
            // Set tabline width
            tabLine.Width = tabHeader.ActualWidth;

            // Get position
            var pos_tabLine = LayoutTreeHelper.GetPosition(tabLine, this.GD_SearchSetting);
            var pos_tabHeader = LayoutTreeHelper.GetPosition(tabHeader, this.GD_SearchSetting);

            // Init TranslateTransform
            var trans = new TranslateTransform();
            // A fresh transform replaces any earlier one on every call.
            tabLine.RenderTransform = trans;

            DoubleAnimationUsingKeyFrames translateXAnimation = new DoubleAnimationUsingKeyFrames();

            EasingDoubleKeyFrame frame1 = new EasingDoubleKeyFrame();
            frame1.EasingFunction = new CircleEase() { EasingMode = EasingMode.EaseInOut };
            frame1.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0));
            frame1.Value = pos_tabLine.X;

            EasingDoubleKeyFrame frame2 = new EasingDoubleKeyFrame();
            // The 0.5 s move follows this frame's exponential ease-out (exponent 3): fast at
            // first, then slowing into place.
            frame2.EasingFunction = new ExponentialEase() { EasingMode = EasingMode.EaseOut, Exponent = 3 };
            frame2.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.5));
            frame2.Value = pos_tabHeader.X;

            translateXAnimation.KeyFrames.Add(frame1);
            translateXAnimation.KeyFrames.Add(frame2);

            trans.BeginAnimation(TranslateTransform.XProperty, translateXAnimation);
        }

        /// <summary>
        /// Stops and clears the search on a worker task while the modal loading window blocks
        /// input, then runs the view model's search command again.
        /// </summary>
        private void ReSearch()
        {
            this.Cursor = Cursors.Wait;

            //Start a dialog to show loading.
            LoadingWindow dlg = new LoadingWindow(30000);
            // Owner ties the loading window to this dialog so it stays above it.
            dlg.Owner = this;
            Task.Run(() =>
            {
                //Stop Search
                this.ViewModel.StopSearchDevice();

                //Clear All Device
                this.ViewModel.Clear();

                //Close Dialog
                dlg.CloseDialog();
            });

            // Blocks until the background task calls CloseDialog. Only then is the cursor restored
            // and the search restarted.
            dlg.ShowDialog();
            this.Cursor = Cursors.Arrow;
            this.ViewModel.CmdSearch.Execute(null);
        }

        /// <summary>
        /// Disables the dialog, then stops the search and runs CheckSearchResult off the UI thread.
        /// Setting DialogResult to true afterwards closes the modally shown dialog.
        /// </summary>
        private void CloseByAdd()
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            this.IsEnabled = false;

            //Start a dialog to show loading.
            LoadingWindow dlg = new LoadingWindow(30000);
            dlg.Owner = this;
            Task.Factory.StartNew(() =>
            {
                //Close search
                this.ViewModel.StopSearchDevice();

                // Check search
                this.ViewModel.CheckSearchResult();

                //Close Dialog
                dlg.CloseDialog();
            });

            dlg.ShowDialog();
            this.IsEnabled = true;
            this.Cursor = Cursors.Arrow;
            this.DialogResult = true;
        }

        /// <summary>
        /// Mirrors CloseByAdd, but clears the found devices and closes with DialogResult false.
        /// </summary>
        private void CloseByCancel()
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;

            //Start a dialog to show loading.
            LoadingWindow dlg = new LoadingWindow(30000);
            dlg.Owner = this;
            Task.Run(() =>
            {
                //Stop Search
                this.ViewModel.StopSearchDevice();

                //Clear All Device
                this.ViewModel.Clear();

                //Close Dialog
                dlg.CloseDialog();
            });

            dlg.ShowDialog();
            this.DialogResult = false;
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Example: ("ManualSearch", "x") gives "&lt;MONITOR&gt; &lt;ManualSearch&gt; x", or
        /// "&lt;ManualSearch&gt; x" when isBackground is false. The text is then broadcast through
        /// SingletonCmd.
        /// </summary>
        private void LogWriteLine(String method, String msg, bool isBackground = true)
        {
            if (isBackground == true)
            {
                msg = "<MONITOR> <" + method + "> " + msg;
            }
            else
            {
                msg = "<" + method + "> " + msg;
            }

            SingletonCmd.Instance.BroadcastMsg(msg);
        }

        #endregion

        #region Model callbacks

        /// <summary>
        /// Returns false only for a null sender. Unknown keys are ignored but still return true.
        /// </summary>
        private bool On_CommandAction(String cmdKey, AddViosoDeviceVM sender)
        {
            if (sender == null)
            {
                return false;
            }

            switch (cmdKey)
            {
                case "CmdAdd":
                    CloseByAdd();
                    break;
                case "CmdClose":
                    CloseByCancel();
                    break;
                case "CmdSearch":
                    SearchDevice();
                    break;
                case "CmdReSearch":
                    ReSearch();
                    break;
            }

            return true;
        }

        #endregion
    }
}
