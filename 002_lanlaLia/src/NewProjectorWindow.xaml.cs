/*
 * A dialog for finding devices to add, in one of three modes: auto search, a single manual IP, or
 * an IP range. Radio buttons pick the mode, swap the content grids and slide an underline under
 * the chosen header. The constructor wraps the caller's root group and map collection in an
 * AddDeviceVM, uses it as DataContext, and prefills the IP boxes from the host's first IPv4
 * address. Search checks connectivity and dispatches on the view model's mode flags. Add,
 * Re-search and Close each stop the running search on a background task behind a modal
 * LoadingWindow, and IsOKCancle reports whether Add closed the window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq.Expressions;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.Serialization;
using lanlaLia;
using lanlaLia.Interface;
using lanlaLia.UIClass;
using lanlaLia.View;
using lanlaLia.ViewModel;
using lanlaLia.View.Component;
using System.Windows.Interop;


namespace lanlaLia
{
    public partial class NewProjectorWindow : Window
    {
        #region Field

        //搜尋結果：裝置清單
        private ObservableCollection<DeviceVM> _searchResultCollection = new ObservableCollection<DeviceVM>();

        /// <summary>
        /// The view model must exist before DataContext is set, because the XAML bindings resolve
        /// against it.
        /// </summary>
        public NewProjectorWindow(GroupVM rootGroup, ObservableCollection<MapDataVM> mapColle)
        {
            InitializeComponent();

            this.AddDeviceMainVM = new AddDeviceVM();
            this.AddDeviceMainVM.RootGroup = rootGroup;
            this.AddDeviceMainVM.SelectMapDataColle = mapColle;
            this.DataContext = this.AddDeviceMainVM;

            //IP輸入框預設值讀取
            //--取得本機端IP
            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            // Stays null when the host has no IPv4 address. In that case the IP boxes keep their
            // XAML defaults.
            IPAddress ipAddr = null;
            string[] arrIP;
            // AddressList can also hold IPv6 entries. The dotted-quad pattern below skips them,
            // and the loop stops at the first IPv4 match.
            foreach (IPAddress ip in host.AddressList)
            {
                try
                {
                    Console.WriteLine("Parsing your input string: \"{0}\" produces this address (shown in its standard notation): {1}",
                    ip?.ToString(), ip);

                    //--Regex檢查
                    string regIP = @"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$";
                    Regex reg = new Regex(regIP, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    Match m = reg.Match(ip.ToString());
                    if (m.Success)
                    {
                        Console.WriteLine("valid: {0}", ip.ToString());
                        ipAddr = ip;
                        break;
                    }

                }
                catch (ArgumentNullException nullEx)
                {
                    Console.WriteLine("ArgumentNullException caught!!!");
                    Console.WriteLine("Source : " + nullEx.Source);
                    Console.WriteLine("Message : " + nullEx.Message);
                    // Any of these exceptions returns from the constructor early, which also skips
                    // the IsCrestron default and the screen analytics event.
                    return;
                }
                catch (FormatException formatEx)
                {
                    Console.WriteLine("FormatException caught!!!");
                    Console.WriteLine("Source : " + formatEx.Source);
                    Console.WriteLine("Message : " + formatEx.Message);
                    return;
                }
                catch (Exception uriEx)
                {
                    Console.WriteLine("Exception caught!!!");
                    Console.WriteLine("Source : " + uriEx.Source);
                    Console.WriteLine("Message : " + uriEx.Message);
                    return;
                }
            }
            if ( ipAddr != null )
            {
                //拆解IP給輸入框預設值
                arrIP = ipAddr.ToString().Split('.');
                this.TXTBOX_Manual_IP.IP1 = this.TXTBOX_Range_Start_IP.IP1 = this.TXTBOX_Range_End_IP.IP1 = arrIP[0];
                this.TXTBOX_Manual_IP.IP2 = this.TXTBOX_Range_Start_IP.IP2 = this.TXTBOX_Range_End_IP.IP2 = arrIP[1];
                this.TXTBOX_Manual_IP.IP3 = this.TXTBOX_Range_Start_IP.IP3 = this.TXTBOX_Range_End_IP.IP3 = arrIP[2];
                // Only the range end's last octet is set, so the default range ends at x.y.z.255.
                // The manual and range-start last octets are left as they were.
                this.TXTBOX_Range_End_IP.IP4 = "255";
            }

            //共用屬性預設
            this.IsCrestron = false;

            Analytics.TrackEvent("screen", new Dictionary<string, string> { { "name", "NewProjectorWindow.xaml" } });
        }

        /// <summary>
        /// Checking the auto-search radio button also runs its Checked handler. The underline is
        /// animated here as well, once layout has given the header text its real width.
        /// </summary>
        private void On_Window_Loaded(object sender, RoutedEventArgs e)
        {
            //--當視窗初始化完成時，設置選中自動搜尋
            this.RB_AutoSearch.IsChecked = true;
            this.AnimateTabHeaderChanged(this.RT_TabHeaderUnderLine, this.TXT_AutoSearch);
        }

        #endregion

        #region Property

        public AddDeviceVM AddDeviceMainVM;

        public string IP_Address { get; set; }

        public bool IsOKCancle { get; set; }

        public bool IsCrestron { get; set; }

        public DeviceTypeEnum.DeviceType DeviceType { get; set; }
               
        #endregion

        #region Method

        /// <summary>
        /// The wait cursor covers only the connectivity check. If more than one mode flag is true,
        /// the first in the order auto, manual, range wins.
        /// </summary>
        private void On_BTN_Search_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            // A failed check returns before any search starts or any analytics event is written.
            if (!AddDeviceMainVM.CheckNetworkConnection())
            {
                this.Cursor = Cursors.Arrow;
                string msg = (string)Application.Current.FindResource("str_CheckNetworkConnection");
                MessageDialog.Show(msg, "", false, null);
                return;
            }

            this.Cursor = Cursors.Arrow;

            if (AddDeviceMainVM.IsAutoSearch)
            {
                Analytics.WriteEvent(AnalyticsEvents.MainWnd_AddDevice_Auto, null);

                AddDeviceMainVM.SearchDevice();
            }
            else if (AddDeviceMainVM.IsManualSearch)
            {
                Analytics.WriteEvent(AnalyticsEvents.MainWnd_AddDevice_Manual, null);

                this.GotoManualSearch();
            }
            else if (AddDeviceMainVM.IsRangeSearch)
            {
                Analytics.WriteEvent(AnalyticsEvents.MainWnd_AddDevice_Range, null);

                this.GotoRangeSearch();
            }
        }

        /// <summary>
        /// The window is disabled and blocked by the modal LoadingWindow until the background task
        /// has stopped the search and checked the results.
        /// </summary>
        private void On_BTN_Add_Click(object sender, RoutedEventArgs e)
        {
            //等待
            this.Cursor = Cursors.Wait;
            this.IsEnabled = false;

            //阻擋等待視窗
            LoadingWindow dlg = new LoadingWindow(30000);
            dlg.Owner = this;

            // The view model calls run off the UI thread. The task ends the modal dialog itself
            // through CloseDialog, which lets ShowDialog below return.
            Task task = Task.Factory.StartNew(() =>
            {
                this.AddDeviceMainVM.StopSearchDevice();
                this.AddDeviceMainVM.CheckSearchResult();
                dlg.CloseDialog();
            });
            // ShowDialog blocks this handler until the task closes the dialog, so the lines after
            // it run only once the search is stopped.
            dlg.ShowDialog();

            this.IsEnabled = true;
            this.Cursor = Cursors.Arrow;
            // IsOKCancle is set to true after Close. The caller still sees it, because the rest of
            // this handler runs before the caller's ShowDialog returns.
            this.Close();
            IsOKCancle = true;
        }     

        /// <summary>
        /// Stops the current search, clears the view model's results, then starts a fresh search in
        /// the currently selected mode.
        /// </summary>
        private void On_BTN_ReSearch_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            //阻擋等待視窗
            LoadingWindow dlg = new LoadingWindow(30000);
            dlg.Owner = this;

            Task task = Task.Factory.StartNew(() =>
            {
                this.AddDeviceMainVM.StopSearchDevice();
                this.AddDeviceMainVM.Clear();

                dlg.CloseDialog();
            });
            dlg.ShowDialog();

            this.Cursor = Cursors.Arrow;
            // Calls the Search handler with null arguments, so the same connectivity check and
            // mode dispatch apply to the new search.
            this.On_BTN_Search_Click(null, null);
        }

        /// <summary>
        /// Stops any running search before closing, so nothing keeps searching after the window is
        /// gone, and reports a cancel through IsOKCancle.
        /// </summary>
        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            //等待
            this.Cursor = Cursors.Wait;
            //阻擋等待視窗
            LoadingWindow dlg = new LoadingWindow(30000);
            dlg.Owner = this;

            Task task = Task.Factory.StartNew(() =>
            {
                this.AddDeviceMainVM.StopSearchDevice();
                dlg.CloseDialog();
            });
            dlg.ShowDialog();

            this.Close();
            this.Cursor = Cursors.Arrow;
            this.IsOKCancle = false;
        }

        /// <summary>
        /// Pumps the current dispatcher. It pushes a nested frame that runs queued work until the
        /// Background-priority ExitFrame callback ends the frame.
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        public void DoEvents()//DoEvents
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(this.ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }
        /// <summary>
        /// Setting Continue to false makes the nested PushFrame return once this callback finishes.
        /// </summary>
        public object ExitFrame(object f)
        {
            ((DispatcherFrame)f).Continue = false;
            return null;
        }

        /// <summary>
        /// Sends a status message through the shared command singleton.
        /// </summary>
        private void BroadcastMsg(string str)
        {
            SingletonCmd.Instance.BroadcastMsg(str);
            // The WinForms message pump runs pending window messages right away, so each broadcast
            // is handled before the caller goes on.
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// Validates the four manual octet boxes in order and focuses the first bad one. A valid
        /// address is then re-checked, pinged once, and passed to the view model as a
        /// single-address search.
        /// </summary>
        private void GotoManualSearch()
        {
            var msg = (string)Application.Current.FindResource("str_WrongIP");
            // All validation failures share this one localized message, and each failure branch
            // returns control to the user without searching.
            if (this.TXTBOX_Manual_IP.IP1 == "")
            {
                MessageDialog.Show(msg, "", false, null);
                this.IsEnabled = true;
                this.TXTBOX_Manual_IP.TXTBOX_IP1.Focus();
                this.Cursor = Cursors.Arrow;
            }
            else if (this.TXTBOX_Manual_IP.IP2 == "")
            {
                MessageDialog.Show(msg, "", false, null);
                this.IsEnabled = true;
                this.TXTBOX_Manual_IP.TXTBOX_IP2.Focus();
                this.Cursor = Cursors.Arrow;
            }
            else if (this.TXTBOX_Manual_IP.IP3 == "")
            {
                MessageDialog.Show(msg, "", false, null);
                this.IsEnabled = true;
                this.TXTBOX_Manual_IP.TXTBOX_IP3.Focus();
                this.Cursor = Cursors.Arrow;
            }
            else if (this.TXTBOX_Manual_IP.IP4 == "" || int.Parse(this.TXTBOX_Manual_IP.IP4) == 0 || int.Parse(this.TXTBOX_Manual_IP.IP4) == 255)
            {
                MessageDialog.Show(msg, "", false, null);
                this.IsEnabled = true;
                this.TXTBOX_Manual_IP.TXTBOX_IP4.Focus();
                this.Cursor = Cursors.Arrow;
            }
            else
            {
                // The address is built by joining the four box values with dots, giving for
                // example 192.168.1.37.
                this.IP_Address = this.TXTBOX_Manual_IP.IP1 + "." + this.TXTBOX_Manual_IP.IP2 + "." + this.TXTBOX_Manual_IP.IP3 + "." + this.TXTBOX_Manual_IP.IP4;

                #region 雙重檢查容錯

                try
                {
                    IPAddress IP = IPAddress.Parse(this.IP_Address.ToString());
                    string regIP = @"^([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])(\.([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])){3}$";
                    Regex reg = new Regex(regIP, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    Match m = reg.Match(IP.ToString());
                    if (!m.Success)
                    {
                        MessageDialog.Show(msg, "", false, null);
                        this.IsEnabled = true;
                        this.Cursor = Cursors.Arrow;
                        return;
                    }

                }
                catch (ArgumentNullException ex2)
                {
                    MessageDialog.Show(msg + ":" + ex2.Message, "", false, null);
                    this.IsEnabled = true;
                    this.Cursor = Cursors.Arrow;
                    return;
                }
                catch (FormatException fEx)
                {
                    MessageDialog.Show(msg + ":" + fEx.Message, "", false, null);
                    this.IsEnabled = true;
                    this.Cursor = Cursors.Arrow;
                    return;
                }
                catch (Exception uriEx)
                {
                    MessageDialog.Show(msg + ":" + uriEx.Message, "", false, null);
                    this.IsEnabled = true;
                    this.Cursor = Cursors.Arrow;
                    return;
                }

                #endregion

                // A common prefix for both broadcast messages: the address followed by a fixed
                // tag.
                string tempMsg = IP_Address + "  <AddDevice telnet>";
                #region 搜尋

                // One ping with a 1000 ms timeout and DontFragment set must succeed before the
                // device search starts.
                Ping ping = new Ping();
                PingOptions pingOptions = new PingOptions();

                pingOptions.DontFragment = true;



                // Create a 32-byte seed whose hash is sent as the ping data.
                string data = "aaaaavendoraanbdaaaaaasampleaaaa";
                byte[] bufferData = Encoding.ASCII.GetBytes(data);
                SHA1Managed sha1 = new SHA1Managed();
                // The ICMP payload is the 20-byte SHA-1 digest of this seed, not the seed itself.
                byte[] hash = sha1.ComputeHash(bufferData);


                // Wait 1 second for a reply.

                int timeout = 1000;



                // Send the ping request.

                PingReply pingReply = ping.Send(IPAddress.Parse(this.IP_Address), timeout, hash, pingOptions);



                // Verify the status.

                if (pingReply.Status != IPStatus.Success)
                {

                    BroadcastMsg(tempMsg + " PING Failed");
                    string text = (string)Application.Current.FindResource("str_ErrorIPFail");
                    MessageDialog.Show(this.IP_Address + " " + text, "", false, null);
                    this.IsEnabled = true;
                    this.Cursor = Cursors.Arrow;
                    return;
                }



                // Print the results.
                Console.WriteLine("Address: {0}", pingReply.Address.ToString());
                Console.WriteLine("RoundTrip time: {0}", pingReply.RoundtripTime);
                Console.WriteLine("Time to live: {0}", pingReply.Options.Ttl);
                Console.WriteLine("Don't fragment: {0}", pingReply.Options.DontFragment);
                Console.WriteLine("Buffer size: {0}", pingReply.Buffer.Length);
                // Blocks the UI thread for half a second before the round-trip time is broadcast.
                Thread.Sleep(500);
                BroadcastMsg(tempMsg + " PING " + pingReply.RoundtripTime.ToString() + "ms");
                #endregion
                // Reached only after every octet check, the pattern check and the ping have
                // passed.
                AddDeviceMainVM.SearchDevice(this.IP_Address);
            }
        }

        /// <summary>
        /// Passes the two range boxes' full address strings straight to the view model, with no
        /// validation of order or format here.
        /// </summary>
        private void GotoRangeSearch()
        {
            string addrStart = TXTBOX_Range_Start_IP.IPAddress;
            string addrEnd = TXTBOX_Range_End_IP.IPAddress;
            this.AddDeviceMainVM.SearchDevice(addrStart, addrEnd);
        }

        /// <summary>
        /// Returns true for any command key, since the switch has no cases.
        /// </summary>
        private bool On_AddDevice_CommandAction(string cmdKey, AddDeviceVM sender)
        {
            switch (cmdKey)
            {

            }

            return true;
        }

        private void On_AutoSearch_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            this.AnimateTabHeaderChanged(this.RT_TabHeaderUnderLine, this.TXT_AutoSearch);
            this.GD_AutoSearchContent.Visibility = Visibility.Visible;
            this.GD_ManualSearchContent.Visibility = Visibility.Collapsed;
            this.GD_RangeSearchContent.Visibility = Visibility.Collapsed;
        }
        private void On_ManualSearch_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            this.AnimateTabHeaderChanged(this.RT_TabHeaderUnderLine, this.TXT_ManualSearch);
            this.GD_AutoSearchContent.Visibility = Visibility.Collapsed;
            this.GD_ManualSearchContent.Visibility = Visibility.Visible;
            this.GD_RangeSearchContent.Visibility = Visibility.Collapsed;
            // Focus goes to the manual box's input at index 3, which is passed to the IP control's
            // SetFocus.
            this.TXTBOX_Manual_IP.SetFocus(3);
        }
        private void On_RangeSearch_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            this.AnimateTabHeaderChanged(this.RT_TabHeaderUnderLine, this.TXT_RangeSearch);
            this.GD_AutoSearchContent.Visibility = Visibility.Collapsed;
            this.GD_ManualSearchContent.Visibility = Visibility.Collapsed;
            this.GD_RangeSearchContent.Visibility = Visibility.Visible;
            // Focus goes to the range-start box's input at index 3, through the same SetFocus call
            // as the manual box.
            this.TXTBOX_Range_Start_IP.SetFocus(3);
        }

        /// <summary>
        /// Recomputes the view model's check-all state whenever a row's check box changes.
        /// </summary>
        private void On_Device_IsCheckChanged(object sender, RoutedEventArgs e)
        {
            this.AddDeviceMainVM.UpdateCheckAllState();
        }

        private void On_DG_SearchResult_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Sorting is handed to the shared DataGridHelper.SwitchSorting routine.
            DataGridHelper.SwitchSorting(sender, e);
        }

        /// <summary>
        /// Slides the underline from its current X position to the header's X over half a second,
        /// after first matching its width to the header. Both positions are measured relative to
        /// GD_SearchSetting.
        /// </summary>
        public void AnimateTabHeaderChanged(Rectangle tabLine, TextBlock tabHeader)
        {
            tabLine.Width = tabHeader.ActualWidth;//底線長度與header切齊
            Point linePosi = LayoutTreeHelper.GetPosition(tabLine, this.GD_SearchSetting);//目標底線的目前位置
            Point headerPosi = LayoutTreeHelper.GetPosition(tabHeader, this.GD_SearchSetting);//目標底線的標頭文字的目前位置
            // A new TranslateTransform replaces any earlier one on each call, so the animation
            // always starts from the measured position in keyFrameOne.
            TranslateTransform posiTransf = new TranslateTransform();//設置位置轉換實例
            tabLine.RenderTransform = posiTransf;//套用轉換實例
            DoubleAnimationUsingKeyFrames ani = new DoubleAnimationUsingKeyFrames();//設置動畫
            EasingDoubleKeyFrame keyFrameOne = new EasingDoubleKeyFrame();
            keyFrameOne.EasingFunction = new CircleEase() { EasingMode = EasingMode.EaseInOut };
            keyFrameOne.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0));
            // The first key frame at time 0 pins the start value. With the line at X=0 and the
            // header at X=120, the line moves across 120 units.
            keyFrameOne.Value = linePosi.X;//起始值

            EasingDoubleKeyFrame keyFrameTwo = new EasingDoubleKeyFrame();
            keyFrameTwo.EasingFunction = new ExponentialEase() { EasingMode = EasingMode.EaseOut, Exponent = 3 };
            // The move lasts 0.5 seconds and uses an exponent-3 ease-out, so it slows as it
            // reaches the header.
            keyFrameTwo.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.5));
            keyFrameTwo.Value = headerPosi.X;//目標值(按下的標頭)

            ani.KeyFrames.Add(keyFrameOne);
            ani.KeyFrames.Add(keyFrameTwo);
            posiTransf.BeginAnimation(TranslateTransform.XProperty, ani);
        }

        #endregion      
    }
}
