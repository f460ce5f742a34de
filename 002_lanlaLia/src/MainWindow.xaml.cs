/*
 * Drives the main management window. It binds the group tree and device grid to the shared MainVM
 * collections, turns tree selection and check boxes into the set of devices that commands act on,
 * and hands those commands to SingletonCmd. Most tree edits end with SerializeTree, which writes
 * the root groups to the save file, while map layout is saved on its own through
 * MapControlVM.SaveData. Groups[0] is treated as the root GroupVM throughout, and the
 * CMB_MainPanel index (0 general panel, 1 map panel) decides which collection and which check flag
 * each operation reads. Settings can be exported to a zip or imported from a zip or save file, and
 * an import is followed by a restart.
 */
using lanlaLia.Interface;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.UIClass;
using lanlaLia.View;
using lanlaLia.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Serialization;

namespace lanlaLia
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Older save-file name; ImportSettings copies a .bin here only when it cannot be read in
        /// the current format but loads through SaveFileHelper.LoadSaveFileV3.
        /// </summary>
        private const string FileNameV3 = "SavedLoanV3.bin";
        /// <summary>
        /// Current tree save file. SerializeTree writes it, CreateSettingsZipFile packs it, and
        /// imports delete or overwrite it. The path is relative, so it resolves against the working
        /// directory.
        /// </summary>
        private const string FileName = "SavedLoanV4.bin";
        /// <summary>
        /// XML file holding one serialized string, "0" to "3", that picks how many days of errors
        /// SaveErrorLog keeps.
        /// </summary>
        private const string ErrorsettingsFileName = "mcsSettings.Error.xml";
        /// <summary>
        /// File that SaveErrorLog overwrites with the error entries that pass the retention
        /// cut-off.
        /// </summary>
        private const string ErrorFileName = "Error.SavedLoanV4.bin";

        /// <summary>
        /// Guard flag that keeps the right-click handler from running again while a previous call
        /// is still building a menu. It is a plain bool, so it is only meaningful on the UI thread.
        /// </summary>
        private bool criticalSectionLock;
        private MonitorGridColumnFilterVM _monitorGridFilterVM;
        private ConsoleLogVM _consoleLogVM;
        private MapControlVM _mapControlVM;
        private MainVM _mainVM;

        /// <summary>
        /// UTC time of the last close of a popup whose placement target is an Image. PopupClosing
        /// is the only code that writes it.
        /// </summary>
        private DateTime lastInputToolBarStateTs = DateTime.UtcNow;
        /// <summary>
        /// Records the tree item whose devices were last loaded into the grid.
        /// </summary>
        private object _curr_itemtree_item = null;
        /// <summary>
        /// This initial collection is replaced in the constructor by _mainVM.ProjectorList, so the
        /// grid and the view model share one collection.
        /// </summary>
        private ObservableCollection<DeviceVM> _projectorList = new ObservableCollection<DeviceVM>();
        private ViewableCollection<object> _groups = new ViewableCollection<object>();
        /// <summary>
        /// Set while a schedule dialog is open so that selection changes caused by the dialog do
        /// not rebuild ProjectorList. The previous selection is restored afterwards.
        /// </summary>
        private bool _stopUpdateTreeViewSelectChange = false;
        /// <summary>
        /// Arms window dragging: the first mouse move with the left button down only sets this
        /// flag, and the next one starts DragMove.
        /// </summary>
        private bool _isMouseDownOnMove = false;

        /// <summary>
        /// Devices shown in the monitor grid. Its contents are swapped whenever the tree selection
        /// changes.
        /// </summary>
        public ObservableCollection<DeviceVM> ProjectorList
        {
            get { return _projectorList; }
        }

        /// <summary>
        /// Tree roots. Index 0 is cast to GroupVM across the class, so an empty collection or a
        /// non-group first entry makes those casts fail or throw.
        /// </summary>
        public ViewableCollection<object> Groups
        {
            get { return _groups; }
        }

        /// <summary>
        /// Window bounds saved before the custom maximize, used to put the window back on restore.
        /// </summary>
        public Rect OldBound { get; set; }

        public ResizeMode OldResizeMode { get; set; }

        /// <summary>
        /// Loads an SVG resource by relative URI and converts it to an ImageSource, for example
        /// when the maximize button switches icons.
        /// </summary>
        private ImageSource getImage(string image)
        {
            SVGConverter converter = new SVGConverter();
            return converter.GetImage(new Uri(image, UriKind.Relative));
        }

        public MainWindow()
        {
            // DataContext is set before InitializeComponent so that bindings in the markup resolve
            // against this window's properties as they are created.
            this.DataContext = this;
            InitializeComponent();

            // A second window is opened alongside the main one. No reference to it is kept here.
            MainWindow2 secondWindow = new MainWindow2();
            secondWindow.Show();

            _mainVM = GlobalControl.MainViewModel;

            _monitorGridFilterVM = new MonitorGridColumnFilterVM();
            // Column-filter settings are loaded from their file, and the same view model is bound
            // to both the grid filter view and the map filter view, so both views show the same
            // column choices.
            _monitorGridFilterVM.LoadSettings("mcsSettings.ColumnFilter.bin");
            monitorGrid_FilterView.DataContext = _monitorGridFilterVM;
            monitorGrid_MapFilterView.DataContext = _monitorGridFilterVM;

            _consoleLogVM = new ConsoleLogVM();
            txtConsole.DataContext = _consoleLogVM;

            // The list view is the starting mode, so its button starts disabled, matching the
            // state On_BTN_ListView_Click sets.
            BTN_ListView.IsEnabled = false;

            // The executable path is stored in the registry before the check, and the VisualSuite
            // button appears only if the executable is found.
            VisualSuiteManager.SetOMSLExecutePathToRegistry(App.ExecuteLocation);
            bool isVisualSuiteExist = VisualSuiteManager.IsVsExecuteFileExist("");
            BTN_VisualSuite.Visibility = isVisualSuiteExist ? Visibility.Visible : Visibility.Collapsed;

            // Other components publish to these keys. Each handler catches its own exceptions, so
            // a bad message cannot escape into the publisher.
            NotificationCenter.Subscribe("ConsoleWriteKey", new Action<object>(ConsoleWrite));
            NotificationCenter.Subscribe("ReloadSchedule", new Action<object>(ReloadSchedule));
            NotificationCenter.Subscribe("DeviceError", new Action<object>(DeviceError));

            SingletonCmd.Instance.BroadcastMsg("Mivatix Management Suite started.");

            // The window's fields are pointed at the view-model collections before they are
            // assigned as ItemsSource, so the tree and grid show the shared data rather than the
            // empty initial collections.
            _groups = _mainVM.Groups;
            _projectorList = _mainVM.ProjectorList;
            ItemTree.ItemsSource = Groups;
            monitorGrid.ItemsSource = ProjectorList;
            criticalSectionLock = false;

            // The root group keeps the localized name of "All"
            string allText = (string)Application.Current.FindResource("str_All");
            // If the saved root name is "All" in any of the listed languages, it is replaced with
            // the current localized text. A save made under one language then shows the current
            // language's word, while a root renamed to anything else keeps its name.
            string rootName = (Groups[0] as GroupVM).Name;
            List<string> allNames = new List<string>() { "All", "全部", "Alles", "Tout", "Tutti", "Todas", "全部", "모두", "Todos", "Alle", "Все" };
            if (allNames.Contains(rootName))
                (Groups[0] as GroupVM).Name = allText;
            ItemTree.InvalidateVisual();

            // The static location source is loaded before the instance LoadData call, which reads
            // the map file and links its entries to the root group's devices.
            MapControlVM.LoadLocationDataSource();
            _mapControlVM = new MapControlVM();
            _mapControlVM.LoadData("MapConfig\\MapData.json", (Groups[0] as GroupVM).DeviceColle.ToList());
            // Map toolbar commands are routed back into this window through
            // On_MapControl_CommandAction.
            _mapControlVM.CommandAction = new Func<string, MapControlVM, bool>(On_MapControl_CommandAction);
            GD_Map.DataContext = _mapControlVM;

            SmartCalibrationFileHelper.Instance.Initialize("");

            // Tag records the window state this class manages itself, because maximize is done by
            // sizing through ScreenHelper rather than by setting WindowState. Button_Click casts
            // Tag to WindowState, so it must be set here first.
            this.Tag = WindowState.Normal;
            OldResizeMode = ResizeMode;
        }

        /// <summary>
        /// Rebuilds the tree from loaded model objects; entries that are not GroupModel are
        /// skipped. Afterwards Groups[0] must exist, because the root's devices are copied into the
        /// grid, reinitialized and set monitoring.
        /// </summary>
        private void InitGroups(List<object> rootItems)
        {
            Groups.Clear();
            foreach (object item in rootItems)
            {
                if (item.GetType() == typeof(GroupModel))
                {
                    Groups.Add(new GroupVM(item as GroupModel));
                }
            }

            ProjectorList.Clear();
            // Every root device is shown in the grid and restarted: Reinit runs before
            // StartMonitor(false), so monitoring begins from a reset view model.
            foreach (DeviceVM device in (Groups[0] as GroupVM).DeviceColle)
            {
                ProjectorList.Add(device);
                device.Reinit();
                device.StartMonitor(false);
            }
            (Groups[0] as GroupVM).UnselectedAllItems();

            List<GroupVM> subGroups = (Groups[0] as GroupVM).GetAllSubGroups();
            List<IProjItemViewModel> allItems = new List<IProjItemViewModel>();
            allItems.AddRange(subGroups);
            allItems.AddRange((Groups[0] as GroupVM).DeviceColle);

            // Untitled schedules get numbers that continue across all subgroups and then the
            // root's devices. For example, two untitled schedules on a subgroup and one on a
            // device become "Schedule 01", "Schedule 02" and "Schedule 03". The 00 format pads to
            // two digits, and a hundredth schedule becomes "Schedule 100".
            int scheduleIndex = 1;
            foreach (IProjItemViewModel item in allItems)
            {
                foreach (ScheduleVM schedule in item.ScheduleColle)
                {
                    if (schedule.Title == null || schedule.Title == "")
                    {
                        schedule.Title = string.Format("Schedule {0:00}", scheduleIndex++);
                    }
                }
            }
        }

        /// <summary>
        /// Turns a device-error notification into a snapshot that is added to the root group's
        /// error list. CheckedTime is the moment of the call, and SaveErrorLog later filters on it.
        /// </summary>
        private void DeviceError(object message)
        {
            try
            {
                // A message that is not a DeviceVM, or a device without a parent group, throws
                // inside the try. The catch swallows it, so nothing is added.
                DeviceVM device = message as DeviceVM;
                ErrorProjector errorProjector = new ErrorProjector()
                {
                    IpAddress = device.IpAddress,
                    Name = device.Name,
                    GroupName = device.ParentGroup.Name,
                    CheckedTime = DateTime.Now,
                    Lamp1Runtime = device.Lamp1Runtime,
                    Lamp2Runtime = device.Lamp2Runtime,
                    Temperature = device.Temperature,
                    InputSource = device.InputSource,
                    Memo = device.Memo,
                    StatusImage = device.NetworkErrorImage,
                    LampErrorImage = device.LampErrorImage,
                    FanErrorImage = device.FanErrorImage,
                    TempErrorImage = device.TempErrorImage
                };
                (Groups[0] as GroupVM).ErrorColle.Add(errorProjector);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Starts a background task that waits two seconds and writes a console line, and returns
        /// at once without awaiting it. SerializeTree calls this after every save.
        /// </summary>
        private void ReloadSchedule(object message)
        {
            try
            {
                Task reloadTask = Task.Run(async () =>
                {
                    await Task.Delay(2000);
                    Console.WriteLine("ReloadSchedule");
                });
            }
            catch
            {
            }
        }

        private void ConsoleWrite(object message)
        {
            try
            {
                // A null message throws on ToString, and the catch below drops it.
                UpdateLog(message.ToString());
            }
            catch
            {
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // SpinUntil with a condition that never becomes true simply waits the full 1000 ms on
            // a pool thread; then the launch animation is closed.
            Task.Factory.StartNew(() =>
            {
                SpinWait.SpinUntil(() => false, 1000);
                LaunchAnimateWindow.CloseAnimationDialog();
            });

            // Setting Topmost and clearing it again brings the window to the front without leaving
            // it pinned above other windows.
            Topmost = true;
            Activate();
            Topmost = false;

            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("Data", (string)Application.Current.FindResource("str_VersionCode"));
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_Loaded, data);
        }

        /// <summary>
        /// Shutdown is requested first, then uploads stop, and the tree and error log are written
        /// to disk.
        /// </summary>
        private void On_Window_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
            Analytics.StopUploader();
            Analytics.StopUploader();
            SerializeTree();
            SaveErrorLog();
        }

        private void On_Window_StateChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// One handler serves the three caption buttons and chooses the action by button Name.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            if (button.Name == "Btn_WinClose")
            {
                // On close, the tree and error log are written to disk before the grid list is
                // cleared and the window closes.
                Analytics.StopUploader();
                SerializeTree();
                SaveErrorLog();
                ProjectorList.Clear();
                Close();
            }
            else if (button.Name == "Btn_WinMax")
            {
                // Maximize and restore are tracked through Tag. Maximizing saves RestoreBounds,
                // sizes the window through ScreenHelper and blocks resizing; restoring puts back
                // the saved rectangle and resize mode.
                if ((WindowState)this.Tag != WindowState.Maximized)
                {
                    OldBound = RestoreBounds;
                    ScreenHelper.SetWindowMaxSize(this);
                    ResizeMode = ResizeMode.NoResize;
                    this.Tag = WindowState.Maximized;
                    button.Tag = "LAN_icon_23/btn_winrestore_01_normal.svg";
                }
                else
                {
                    ScreenHelper.SetWindowRect(this, new Rect(OldBound.Left, OldBound.Top, OldBound.Width, OldBound.Height));
                    ResizeMode = OldResizeMode;
                    WindowState = WindowState.Normal;
                    this.Tag = WindowState.Normal;
                    button.Tag = "LAN_icon_23/btn_winmax_01_normal.svg";
                }
                // The button's Tag now holds the new icon path, which is loaded as the background
                // brush so the icon matches the state.
                button.Background = new ImageBrush() { ImageSource = getImage(button.Tag.ToString()) };
            }
            else if (button.Name == "Btn_WinMin")
            {
                WindowState = WindowState.Minimized;
            }
        }

        /// <summary>
        /// Builds a mailto URI from resources, with the version code inserted into the body's {0}
        /// placeholder. EscapeUriString percent-encodes characters such as spaces, and
        /// Process.Start passes the URI to the system's mail handler. Any failure is shown in a
        /// dialog.
        /// </summary>
        private void BTN_MailTo_Click(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_MailTo, null);
            string address = (string)Application.Current.FindResource("str_MailToAddress");
            string subject = (string)Application.Current.FindResource("str_MailToSubject");
            string body = (string)Application.Current.FindResource("str_MailToBody");
            string version = (string)Application.Current.FindResource("str_VersionCode");
            body = string.Format(body, version);
            string mailTo = "mailto:" + address + "?Subject=" + subject + "&Body=" + body + "\r\n";
            try
            {
                mailTo = Uri.EscapeUriString(mailTo);
                Process.Start(mailTo);
            }
            catch (Exception ex)
            {
                MessageDialog.Show(ex.Message, "", false, null);
            }
        }

        /// <summary>
        /// Copies the current log file to the chosen path, overwriting an existing file, and
        /// reports the target in the console log.
        /// </summary>
        private void Btn_ExportLog_Click(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_Log_Export, null);
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.DefaultExt = ".txt";
            dialog.Filter = "Text documents (.txt)|*.txt";
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                Analytics.WriteEvent(AnalyticsEvents.MainWnd_Log_Export, null);
                File.Copy(SingletonCmd.Instance.filename(), dialog.FileName, true);
                SingletonCmd.Instance.BroadcastMsg("Save logfile to:" + dialog.FileName);
            }
        }

        private void Btn_Errors_Click(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_Log_ErrorList, null);
            // The error dialog is given the root group's live error collection.
            ErrorLogWindow window = new ErrorLogWindow((Groups[0] as GroupVM).ErrorColle);
            window.Owner = this;
            window.ShowDialog();
        }

        /// <summary>
        /// Writes every top-level GroupVM's model as a List&lt;object&gt; with BinaryFormatter.
        /// File.Create truncates the save file first, so the file holds only the latest tree. Most
        /// tree edits call this immediately afterwards.
        /// </summary>
        private void SerializeTree()
        {
            List<object> models = new List<object>();
            foreach (object item in Groups)
            {
                if (item.GetType() == typeof(GroupVM))
                {
                    GroupVM group = item as GroupVM;
                    models.Add(group.GetModel());
                }
            }

            Stream stream = File.Create(FileName);
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(stream, models);
            stream.Close();
            Console.WriteLine("data serialized");

            ItemTree.InvalidateVisual();
            ReloadSchedule("");
        }

        /// <summary>
        /// Keeps only recent error entries and writes them to ErrorFileName. With no settings file
        /// the setting is "0".
        /// </summary>
        private void SaveErrorLog()
        {
            string keepLogSetting = "0";
            DateTime currentKeepLog = DateTime.Now;
            if (File.Exists(ErrorsettingsFileName))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(string));
                using (XmlReader reader = XmlReader.Create(ErrorsettingsFileName))
                {
                    keepLogSetting = (string)serializer.Deserialize(reader);
                }
            }

            // "0" keeps 15 days, "1" 30, "2" 60 and "3" 90. Any other value leaves the cut-off at
            // now, so only entries checked at or after this moment pass. For example, with "1" and
            // a save at 10:00 on day 40, entries from 10:00 on day 10 onward are kept.
            switch (keepLogSetting)
            {
                case "0":
                    currentKeepLog = currentKeepLog.AddDays(-15);
                    break;
                case "1":
                    currentKeepLog = currentKeepLog.AddDays(-30);
                    break;
                case "2":
                    currentKeepLog = currentKeepLog.AddDays(-60);
                    break;
                case "3":
                    currentKeepLog = currentKeepLog.AddDays(-90);
                    break;
            }

            if ((Groups[0] as GroupVM).ErrorColle != null)
            {
                // The filtered copy is serialized and the live ErrorColle is not changed, so older
                // entries stay visible until the next load.
                ObservableCollection<ErrorProjector> keptErrors = new ObservableCollection<ErrorProjector>(
                    (Groups[0] as GroupVM).ErrorColle.Where(p => p.CheckedTime >= currentKeepLog));
                Stream stream = File.Create(ErrorFileName);
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, keptErrors);
                stream.Close();
            }
        }

        private void UpdateLog(string log)
        {
            _consoleLogVM.UpdateLog(log);
        }

        private void On_TxtConsole_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the newest console line in view by scrolling to the bottom on every text
            // change.
            scrollConsole.ScrollToBottom();
        }

        private void On_Cmdtxt_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Return sends the text as if the Send button were clicked; the click handler does not
            // read its null sender or arguments.
            if (e.Key == Key.Return)
            {
                Btn_Send_Click(null, null);
            }
        }

        private void On_TXTBOX_MapSendCommand_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                On_BTN_Map_Send_Click(null, null);
            }
        }

        private void Btn_Send_Click(object sender, RoutedEventArgs e)
        {
            // Only a truly empty box is rejected; whitespace-only text is passed on to
            // SendCommand.
            if (cmdtxt.Text != "")
            {
                Analytics.WriteEvent(AnalyticsEvents.MainWnd_SendCommand, null);
                SendCommand(cmdtxt.Text);
            }
            else
            {
                string message = (string)Application.Current.FindResource("str_ErrorEmptyCommand");
                SingletonCmd.Instance.BroadcastMsg(message);
                MessageDialog.Show(message, "", false, null);
            }
        }

        private void On_BTN_Map_Send_Click(object sender, RoutedEventArgs e)
        {
            // The same flow as Btn_Send_Click for the map panel's command box, without the
            // analytics event.
            if (TXTBOX_MapSendCommand.Text != "")
            {
                SendCommand(TXTBOX_MapSendCommand.Text);
            }
            else
            {
                string message = (string)Application.Current.FindResource("str_ErrorEmptyCommand");
                SingletonCmd.Instance.BroadcastMsg(message);
                MessageDialog.Show(message, "", false, null);
            }
        }

        private void On_BTN_ClearLog_Click(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_ClearConsoleLog, null);
            _consoleLogVM.ClearLog();
        }

        private void On_MonitorGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            DataGridHelper.SwitchSorting(sender, e);
        }

        /// <summary>
        /// Needs two mouse-move events with the left button down before DragMove is called.
        /// Releasing the button resets the flag, so each drag starts by arming again.
        /// </summary>
        private void DragWindow(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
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

        /// <summary>
        /// Builds a context-menu entry whose header comes from a string resource. FindResource
        /// throws if the key is missing.
        /// </summary>
        private MenuItem CreateMenuItem(string resourceKey, RoutedEventHandler handler)
        {
            MenuItem menuItem = new MenuItem();
            menuItem.Header = (string)Application.Current.FindResource(resourceKey);
            menuItem.Click += handler;
            return menuItem;
        }

        /// <summary>
        /// Anchors the context menu to the selected item's icon rather than to the mouse.
        /// ItemTree.Tag must hold the selected TreeViewItem. Offsets are icon minus mouse plus 28
        /// horizontally and plus 24 vertically; for example, an icon at (100,200) and the mouse at
        /// (150,210) give (-22, 14).
        /// </summary>
        private void PlaceTreeContextMenu(TreeView treeView, MouseButtonEventArgs e)
        {
            Image iconImage = LayoutTreeHelper.GetVisualChild2<Image>(ItemTree.Tag as DependencyObject, v => v.Name == "SP1Image");
            Point mousePosition = e.GetPosition(this);
            Point iconPosition = iconImage.TranslatePoint(new Point(0, 0), this);
            treeView.ContextMenu.HorizontalOffset = iconPosition.X - mousePosition.X + 24 + 4;
            treeView.ContextMenu.VerticalOffset = iconPosition.Y - mousePosition.Y + 24;
        }

        private void TreeView_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A call that arrives while the flag is set returns at once, and the flag is cleared
            // at the end of the handler.
            if (criticalSectionLock) return;
            criticalSectionLock = true;
            Thread.Sleep(10);

            TreeView treeView = sender as TreeView;
            // Climbs from the clicked element to its TreeViewItem; a right-click on empty tree
            // space finds none and clears the menu below.
            TreeViewItem clickedItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);
            if (clickedItem != null)
            {
                // Focusing the item selects it, which updates ItemTree.Tag and SelectedItem
                // through TreeViewItem_OnItemSelected before they are read. Handled stops the
                // default right-click processing.
                clickedItem.Focus();
                e.Handled = true;

                TreeViewItem selectedTreeItem = ItemTree.Tag as TreeViewItem;
                Console.WriteLine("tvi.Header.GetType()={0}", selectedTreeItem.Header.GetType().ToString());
                if (selectedTreeItem.Header.GetType() == typeof(GroupVM))
                {
                    string rootName = "Root Group";
                    Console.WriteLine("rootname = {0}", rootName);
                    GroupVM selectedGroup = ItemTree.SelectedItem as GroupVM;
                    Console.WriteLine("selectedGroup.Memo = {0}", selectedGroup.Memo);

                    ContextMenu menu = new ContextMenu();
                    // The root is recognised by the Memo text "Root Group" and gets no Delete
                    // entry, so the root cannot be deleted from this menu.
                    if (selectedGroup.Memo == rootName)
                    {
                        Console.WriteLine("TagRootGroup is Selected");
                        menu.Items.Add(CreateMenuItem("str_AddNewGroup", Add_New_Group));
                        menu.Items.Add(CreateMenuItem("str_AddNewProjector", Add_New_Projector));
                        menu.Items.Add(CreateMenuItem("str_Schedule", Schedule_Group));
                        menu.Items.Add(CreateMenuItem("str_Properties", Properties_Group));
                    }
                    else
                    {
                        Console.WriteLine("TagGroup is Selected");
                        menu.Items.Add(CreateMenuItem("str_AddNewGroup", Add_New_Group));
                        menu.Items.Add(CreateMenuItem("str_AddNewProjector", Add_New_Projector));
                        menu.Items.Add(CreateMenuItem("str_Delete", Delete_Group));
                        menu.Items.Add(CreateMenuItem("str_Schedule", Schedule_Group));
                        menu.Items.Add(CreateMenuItem("str_Properties", Properties_Group));
                    }
                    treeView.ContextMenu = menu;
                    PlaceTreeContextMenu(treeView, e);
                }
                else if (selectedTreeItem.Header.GetType() == typeof(DeviceVM))
                {
                    Console.WriteLine("TagProjector is Selected");
                    ContextMenu menu = new ContextMenu();
                    menu.Items.Add(CreateMenuItem("str_Delete", Delete_Projector));
                    menu.Items.Add(CreateMenuItem("str_Schedule", Schedule_Projector));
                    menu.Items.Add(CreateMenuItem("str_Properties", Properties_Projector));
                    treeView.ContextMenu = menu;
                    PlaceTreeContextMenu(treeView, e);
                }
            }
            else
            {
                treeView.ContextMenu = null;
            }
            criticalSectionLock = false;
        }

        /// <summary>
        /// Opens the new-group dialog and, on OK, adds the group under the selected tree group and
        /// saves. The menu is built only for group items, so SelectedItem is a GroupVM here.
        /// </summary>
        private void Add_New_Group(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_AddGroup, null);
            NewGroupWindow window = new NewGroupWindow();
            window.Owner = this;
            window.ShowDialog();
            if (window.IsOKCancle)
            {
                Console.WriteLine("Add_New_Group");
                GroupVM parentGroup = ItemTree.SelectedItem as GroupVM;
                string groupName = window.GroupName.Text;
                GroupVM newGroup = new GroupVM(groupName, window.Memo.Text);
                parentGroup.AddGroup(newGroup);
                SerializeTree();
            }
        }

        /// <summary>
        /// Adds devices chosen in the add dialog. Devices with a password error first go through a
        /// retry dialog; the rest are reset to a disconnected display state, added to the root
        /// unless their IP already exists, placed on any chosen map, and saved.
        /// </summary>
        private void Add_New_Projector(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_AddDevice, null);
            NewProjectorWindow window = new NewProjectorWindow(Groups[0] as GroupVM, _mapControlVM.MapDataColle);
            window.Owner = this;
            window.ShowDialog();
            if (!window.IsOKCancle)
                return;

            Console.WriteLine("Add_New_Projector");
            List<DeviceVM> failedDevices = new List<DeviceVM>();
            // Removed entries are moved to failedDevices, and index-- makes sure the entry that
            // shifts into the freed slot is still checked.
            for (int index = 0; index < window.AddDeviceMainVM.AddDeviceList.Count; index++)
            {
                DeviceVM device = window.AddDeviceMainVM.AddDeviceList[index];
                if (device.IsPJLinkPasswordError)
                {
                    failedDevices.Add(device);
                    window.AddDeviceMainVM.AddDeviceList.RemoveAt(index--);
                }
            }

            if (failedDevices.Count > 0)
            {
                DeviceFailedListWindow failedWindow = new DeviceFailedListWindow(failedDevices);
                failedWindow.Owner = this;
                failedWindow.ShowDialog();
                if (failedWindow.IsOKCancle)
                {
                    // Only devices the retry dialog returns are put back into the list; the others
                    // are dropped.
                    window.AddDeviceMainVM.AddDeviceList.AddRange(failedWindow.ResultList);
                }
            }

            foreach (DeviceVM device in window.AddDeviceMainVM.AddDeviceList)
            {
                // Status 5 matches DeviceEnum.NETWORK_ERROR, and the gray icons and "N/A" match
                // StateEnum's NoImage and RuntimeNA, so each new device starts as not reachable
                // until monitoring updates it.
                device.Status = 5;
                device.IsChecked = false;
                device.IsSelected = false;
                device.Lamp1Runtime = "";
                device.Lamp2Runtime = "";
                device.IsScheduled = Visibility.Hidden;
                device.IsErrorOccur = false;
                device.MuteStatus = "N/A";
                device.LampImage = "LAN_icon_23/ic_gray_01.svg";
                device.TempImage = "LAN_icon_23/ic_gray_01.svg";
                device.FanImage = "LAN_icon_23/ic_gray_01.svg";
                device.AmuteImage = "";
                device.VmuteImage = "";

                GroupVM rootGroup = Groups[0] as GroupVM;
                bool isNewDevice = true;
                // The duplicate test compares IP addresses only; a device whose IP is already in
                // the root is reported in a warning and not added.
                foreach (DeviceVM existing in (Groups[0] as GroupVM).DeviceColle)
                {
                    if (existing.IpAddress == device.IpAddress)
                    {
                        isNewDevice = false;
                    }
                }

                if (!isNewDevice)
                {
                    string warning = (string)Application.Current.FindResource("str_WarningProjectorExist");
                    warning = warning + "\n" + device.IpAddress;
                    MessageDialog.Show(warning, "", false, null);
                }
                else
                {
                    rootGroup.AddDevice(device);
                    // A new device appears in the grid at once only when the root is the selected
                    // tree item.
                    if (rootGroup == ItemTree.SelectedItem || ItemTree.SelectedItem == Groups[0])
                    {
                        ProjectorList.Add(device);
                    }
                }
            }

            // Devices that were given a map are placed on it unlocated
            Dictionary<MapDataVM, List<DeviceVM>> devicesByMap = new Dictionary<MapDataVM, List<DeviceVM>>();
            foreach (DeviceVM device in window.AddDeviceMainVM.AddDeviceList)
            {
                // Only devices that were really added to the root are placed on a map, so rejected
                // duplicates are skipped here.
                if (device.SelectedMapData != null && (Groups[0] as GroupVM).DeviceColle.Contains(device))
                {
                    if (devicesByMap.ContainsKey(device.SelectedMapData))
                    {
                        devicesByMap[device.SelectedMapData].Add(device);
                    }
                    else
                    {
                        List<DeviceVM> mapDevices = new List<DeviceVM>();
                        mapDevices.Add(device);
                        devicesByMap.Add(device.SelectedMapData, mapDevices);
                    }
                }
            }

            foreach (MapDataVM map in devicesByMap.Keys)
            {
                int offsetIndex = 0;
                foreach (DeviceVM device in devicesByMap[map])
                {
                    device.IsUnlocatedOnMap = true;
                    MapDeviceModel mapDevice = new MapDeviceModel();
                    mapDevice.DeviceUID = device.IpAddress;
                    mapDevice.MapHeight = 0;
                    mapDevice.MapWidth = 0;
                    // Devices for the same map are lined up from the middle of the map's width, 30
                    // units apart, 20 units down. For an 800-wide map they are placed at 400, 430
                    // and 460.
                    mapDevice.PositionX = device.SelectedMapData.MapImageWidth / 2 + offsetIndex * 30;
                    offsetIndex++;
                    mapDevice.PositionY = 20;
                    mapDevice.OriginalDevice = device;
                    device.SelectedMapData.AddDevice(mapDevice);
                    device.SelectedMapData.HasUnlocatedDevice = true;
                }
            }

            if (devicesByMap.Keys.Count > 0)
            {
                _mapControlVM.SaveData();
            }

            // The toast appears whenever AddDeviceList still has entries, and that count includes
            // any entries warned about as duplicates.
            if (window.AddDeviceMainVM.AddDeviceList.Count > 0)
            {
                string message = (string)Application.Current.FindResource("str_DeviceAdded");
                MTC_ToastMsg.Show(message, 3000);
            }

            SerializeTree();
        }

        private void On_BTN_DeviceRemove_Click(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_Device_Delete, null);
            // ToList copies the checked devices before removal so the list being iterated is not
            // changed by the deletions.
            List<DeviceVM> devices = GetCheckDeviceColletion().ToList();
            RemoveDevice(devices);
        }

        /// <summary>
        /// Removes the checked devices from the selected map only; they stay in the tree. The map
        /// is then redrawn, the map data is saved and the header check box is synced. There is no
        /// confirmation.
        /// </summary>
        private void On_BTN_MapDeviceRemove_Click(object sender, RoutedEventArgs e)
        {
            List<DeviceVM> devices = GetCheckDeviceColletion().ToList();
            foreach (DeviceVM device in devices)
            {
                _mapControlVM.SelectedMapData.DeleteDevice(device);
            }
            On_MapTabView_DataContextChanged(null, default(DependencyPropertyChangedEventArgs));
            _mapControlVM.SaveData();
            updatcheckAll();
        }

        private void Delete_Group(object sender, RoutedEventArgs e)
        {
            GroupVM group = ItemTree.SelectedItem as GroupVM;
            string question = (string)Application.Current.FindResource("str_WarningDeleteGroup1") + ": " + group.Name + "?";
            if (!MessageDialog.Show(question, "", true, null).GetValueOrDefault())
                return;

            // The root has no Delete entry, so the group deleted here always has a ParentGroup.
            group.ParentGroup.DeleteGroup(group, true);
            SerializeTree();
        }

        private void Delete_Projector(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_Device_Delete, null);
            DeviceVM device = ItemTree.SelectedItem as DeviceVM;
            List<DeviceVM> devices = new List<DeviceVM>();
            devices.Add(device);
            RemoveDevice(devices);
        }

        private void Schedule_Group(object sender, RoutedEventArgs e)
        {
            GroupVM group = ItemTree.SelectedItem as GroupVM;
            if (group != null)
            {
                // Grid rebuilds are suppressed while the schedule dialog is open, then the group
                // is selected again so the tree and grid return to it. The tree is saved even when
                // no group was selected.
                _stopUpdateTreeViewSelectChange = true;
                ListAllScheduleDialog dialog = new ListAllScheduleDialog(Groups);
                dialog.Owner = this;
                dialog.ShowDialog();
                _stopUpdateTreeViewSelectChange = false;
                group.IsSelected = true;
            }
            SerializeTree();
        }

        private void On_BTN_OSDClone_Click(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_OSDClone, null);
            // The clone dialog receives every root device; the tree is saved afterwards because
            // the dialog can change device data.
            List<DeviceVM> devices = (Groups[0] as GroupVM).DeviceColle.ToList();
            OSDCloneDialog dialog = new OSDCloneDialog(devices);
            dialog.Owner = this;
            dialog.ShowDialog();
            SerializeTree();
        }

        private void On_BTN_SmartCalibration_Click(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_SmartCalibration, null);
            // After the calibration dialog closes, monitoring is restarted only for devices that
            // the active-focus queue is neither processing nor holding, so queued work keeps the
            // device.
            List<DeviceVM> devices = new List<DeviceVM>((Groups[0] as GroupVM).DeviceColle);
            SmartCalibrationDialog dialog = new SmartCalibrationDialog(devices);
            dialog.Owner = this;
            dialog.ShowDialog();

            foreach (DeviceVM device in devices)
            {
                bool isProcessing = SmartCalibrationTasker.ActiveFocusQueue.CheckIsProcessingByDeviceID(device.IpAddress);
                bool isQueued = SmartCalibrationTasker.ActiveFocusQueue.FindInQueueByDeviceID(device.IpAddress) != null;
                if (!isProcessing && !isQueued)
                {
                    device.StartMonitor(false);
                }
            }
        }

        private void On_BTN_VisualSuite_Click(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_VisualSuite, null);
            VisualSuiteManager.ExecuteVisualSuite();
        }

        private void On_BTN_DeviceSchedule_Click(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_Device_Schedule, null);
            // ElementAt(0) needs at least one checked device; UpdateOperationButtonEnable enables
            // this button only when exactly one is checked.
            DeviceVM device = GetCheckDeviceColletion().ElementAt(0);
            OpenDeviceScheduleDialog(device);
        }

        private void Schedule_Projector(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_Device_Schedule, null);
            DeviceVM device = ItemTree.SelectedItem as DeviceVM;
            OpenDeviceScheduleDialog(device);
        }

        private void On_BTN_DeviceProperty_Click(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_Device_Properties, null);
            DeviceVM device = GetCheckDeviceColletion().ElementAt(0);
            OpenDevicePropertyDialog(device);
        }

        private void Properties_Group(object sender, RoutedEventArgs e)
        {
            GroupVM group = ItemTree.SelectedItem as GroupVM;
            OpenGroupPropertyDialog(group);
        }

        /// <summary>
        /// Stops the device's monitor thread before opening the editor. Cancel restarts monitoring;
        /// OK saves the tree and map data and redraws the map if the map panel is showing.
        /// </summary>
        private void Properties_Projector(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            DeviceVM device = ItemTree.SelectedItem as DeviceVM;
            if (device != null)
            {
                device.RemoveThread();
                device.SelectMapDataColle = _mapControlVM.MapDataColle;
                PropertyProjectorWindow window = new PropertyProjectorWindow(device, Groups[0] as GroupVM);
                window.Owner = this;
                this.Cursor = Cursors.Arrow;
                window.ShowDialog();
                if (window.IsOKCancle)
                {
                    SerializeTree();
                    _mapControlVM.SaveData();
                    int panelIndex = GetMainPanelIndex();
                    if (panelIndex == 1)
                    {
                        On_MapTabView_DataContextChanged(null, default(DependencyPropertyChangedEventArgs));
                    }
                }
                else
                {
                    device.StartMonitor(false);
                }
            }
        }

        /// <summary>
        /// Tree selection drives the grid: a device shows alone, and a group shows its DeviceColle.
        /// The selected TreeViewItem is kept in ItemTree.Tag for the right-click code.
        /// </summary>
        private void TreeViewItem_OnItemSelected(object sender, RoutedEventArgs e)
        {
            // While a schedule dialog is open, selection changes do not replace the grid or Tag.
            if (_stopUpdateTreeViewSelectChange)
                return;

            ItemTree.Tag = e.OriginalSource;
            _curr_itemtree_item = ItemTree.SelectedItem;
            if (ItemTree.SelectedItem.GetType() == typeof(DeviceVM))
            {
                ProjectorList.Clear();
                ProjectorList.Add(ItemTree.SelectedItem as DeviceVM);
                (ItemTree.SelectedItem as DeviceVM).IsSelected = true;
            }
            else if (ItemTree.SelectedItem.GetType() == typeof(GroupVM))
            {
                ProjectorList.Clear();
                GroupVM group = ItemTree.SelectedItem as GroupVM;
                foreach (DeviceVM device in group.DeviceColle)
                {
                    ProjectorList.Add(device);
                }
                (ItemTree.SelectedItem as GroupVM).IsSelected = true;
            }
            // After the grid list changes, the header check box and the buttons are recomputed
            // from the new list.
            updatcheckAll();
        }

        /// <summary>
        /// Walks up visual parents until it finds a TreeViewItem. A non-Visual source, such as a
        /// text element, stops the walk and gives null.
        /// </summary>
        private static TreeViewItem VisualUpwardSearch(DependencyObject source)
        {
            while (source != null && !(source is TreeViewItem))
            {
                if (source is Visual)
                    source = VisualTreeHelper.GetParent(source);
                else
                    break;
            }
            return source as TreeViewItem;
        }

        /// <summary>
        /// Header "select all" click: sets the general-panel or map-panel check flag on every
        /// listed device, then refreshes the buttons.
        /// </summary>
        private void chkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            List<DeviceVM> sourceList = new List<DeviceVM>();
            int panelIdx = GetMainPanelIndex();
            if (panelIdx == 0)
            {
                sourceList.AddRange(ProjectorList);
            }
            else if (panelIdx == 1 && _mapControlVM.SelectedMapData != null)
            {
                sourceList.AddRange(_mapControlVM.SelectedMapData.OriginaleDeviceColle);
            }

            Action<bool> setChecked = (bool bSet) =>
            {
                if (panelIdx == 0)
                {
                    sourceList.ForEach(p => p.IsChecked = bSet);
                }
                else if (panelIdx == 1)
                {
                    sourceList.ForEach(p => p.IsChecked_MapCtrl = bSet);
                }
            };

            // If a click leaves the box indeterminate, it is treated as clear-all and the box is
            // forced to unchecked, so a click never leaves it in the mixed state.
            bool? state = checkBox.IsChecked;
            if (!state.HasValue)
            {
                setChecked(false);
                checkBox.IsChecked = false;
            }
            else if (state.Value)
            {
                setChecked(true);
                checkBox.IsChecked = true;
            }
            else
            {
                setChecked(false);
            }

            UpdateOperationButtonEnable();
        }

        /// <summary>
        /// Syncs the header check box with the devices on the active panel and refreshes the
        /// buttons. The box is found by name inside the grid template, so before the grid is
        /// rendered only the buttons are updated.
        /// </summary>
        private void updatcheckAll()
        {
            DataGridColumnHeadersPresenter headersPresenter = null;
            List<DeviceVM> devices = new List<DeviceVM>();
            int panelIndex = GetMainPanelIndex();
            if (panelIndex == 0)
            {
                headersPresenter = LayoutTreeHelper.GetVisualChild2<DataGridColumnHeadersPresenter>(monitorGrid, v => v.Name == "PART_ColumnHeadersPresenter");
                devices.AddRange(ProjectorList);
            }
            else if (panelIndex == 1 && _mapControlVM.SelectedMapData != null)
            {
                headersPresenter = LayoutTreeHelper.GetVisualChild2<DataGridColumnHeadersPresenter>(DG_MapDevice, v => v.Name == "PART_ColumnHeadersPresenter");
                devices.AddRange(_mapControlVM.SelectedMapData.OriginaleDeviceColle);
            }

            if (headersPresenter != null)
            {
                CheckBox selectAll = LayoutTreeHelper.GetVisualChild2<CheckBox>(headersPresenter, v => v.Name == "chkSelectAll");
                if (selectAll != null)
                {
                    if (panelIndex == 0)
                    {
                        int checkedCount = devices.FindAll(p => p.IsChecked).Count();
                        int totalCount = devices.Count();
                        bool? state;
                        // None checked or an empty list gives false, all checked gives true, and a
                        // partial selection gives null (mixed). For example, 3 of 5 checked shows
                        // mixed. This count reads IsChecked alone and ignores IsCheckEnabled.
                        if (checkedCount == 0 || totalCount == 0)
                            state = false;
                        else if (checkedCount == totalCount)
                            state = true;
                        else
                            state = null;
                        CKB_SelectAll.IsChecked = state;
                        selectAll.IsChecked = state;
                    }
                    else if (panelIndex == 1)
                    {
                        int checkedCount = devices.FindAll(p => p.IsChecked_MapCtrl).Count();
                        int totalCount = devices.Count();
                        if (checkedCount == 0 || totalCount == 0)
                            selectAll.IsChecked = false;
                        else if (checkedCount == totalCount)
                            selectAll.IsChecked = true;
                        else
                            selectAll.IsChecked = null;
                    }
                }
            }

            UpdateOperationButtonEnable();
        }

        /// <summary>
        /// Property and schedule need exactly one usable checked device, and remove needs at least
        /// one. The count comes from GetCheckDeviceColletionCount, which also requires
        /// IsCheckEnabled.
        /// </summary>
        private void UpdateOperationButtonEnable()
        {
            int checkedCount = GetCheckDeviceColletionCount();
            int panelIndex = GetMainPanelIndex();
            if (panelIndex == 0)
            {
                BTN_DeviceProperty.IsEnabled = checkedCount == 1;
                BTN_DeviceSchedule.IsEnabled = checkedCount == 1;
                BTN_DeviceRemove.IsEnabled = checkedCount > 0;
            }
            else if (panelIndex == 1)
            {
                BTN_MapDeviceProperty.IsEnabled = checkedCount == 1;
                BTN_MapDeviceSchedule.IsEnabled = checkedCount == 1;
                BTN_MapDeviceRemove.IsEnabled = checkedCount > 0;
            }
        }

        private void chkSelect_Checked(object sender, RoutedEventArgs e)
        {
            int panelIndex = GetMainPanelIndex();
            CheckBox checkBox = sender as CheckBox;
            if (checkBox == null) return;

            // The row's DataContext is its DeviceVM; the flag is written for the active panel
            // only, then the header box is recalculated.
            DeviceVM device = checkBox.DataContext as DeviceVM;
            if (device != null)
            {
                if (panelIndex == 0)
                    device.IsChecked = true;
                else if (panelIndex == 1)
                    device.IsChecked_MapCtrl = true;
            }
            updatcheckAll();
        }

        private void chkSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            int panelIndex = GetMainPanelIndex();
            CheckBox checkBox = sender as CheckBox;
            if (checkBox == null) return;

            DeviceVM device = checkBox.DataContext as DeviceVM;
            if (device != null)
            {
                if (panelIndex == 0)
                    device.IsChecked = false;
                else if (panelIndex == 1)
                    device.IsChecked_MapCtrl = false;
            }
            updatcheckAll();
        }

        private void On_BTN_UserManual_Clicked(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_UserManual, null);
            string link = (string)Application.Current.FindResource("link_UserManual");
            // The manual link from resources is opened with the system's default handler.
            Process.Start(link);
        }

        /// <summary>
        /// Checks the command syntax on each checked device, shows the failures, and sends the
        /// command to the rest. This also runs on a pool thread from the input-source menu, which
        /// is why panel lookup and the multi-error dialog go through the dispatcher.
        /// </summary>
        private void SendCommand(string cmd)
        {
            ObservableCollection<DeviceVM> devices = GetCheckDeviceColletion();
            List<DeviceVM> errorDevices = new List<DeviceVM>();
            foreach (DeviceVM device in devices)
            {
                if (!device.CheckCommandSyntax(cmd))
                {
                    // A syntax failure for these two command prefixes on a device that uses PJLink
                    // is reported as "not supported"; any other failure is reported as a wrong
                    // format.
                    if ((cmd.IndexOf("~0012") >= 0 || cmd.IndexOf("~00210") >= 0) && device.IsUsePJLink)
                        device.ErrorText = (string)Application.Current.FindResource("str_NotSupport");
                    else
                        device.ErrorText = (string)Application.Current.FindResource("str_WrongCommandFormat");
                    errorDevices.Add(device);
                }
            }

            ShowErrorDialog(errorDevices);
            foreach (DeviceVM device in errorDevices)
            {
                // devices is a fresh collection from GetCheckDeviceColletion, so removing failures
                // does not touch ProjectorList. ErrorText is cleared after the dialog has shown
                // it.
                devices.Remove(device);
                device.ErrorText = "";
            }

            // The method returns only when every checked device failed. With nothing checked, both
            // counts are zero and an empty collection is still passed to SingletonCmd.
            if (devices.Count == 0 && errorDevices.Count > 0)
                return;

            SingletonCmd.Instance.SendCommand(cmd, devices, "MENU");
        }

        private void SendMuteCommands(StateEnum.MuteStates cmd)
        {
            ObservableCollection<DeviceVM> devices = GetCheckDeviceColletion();
            SingletonCmd.Instance.SendMuteCommand(cmd, devices, "MENU");
        }

        private void SendPowerCommands(StateEnum.PowerStates cmd)
        {
            ObservableCollection<DeviceVM> devices = GetCheckDeviceColletion();
            // Only power-off asks for confirmation; power-on is sent at once.
            if (cmd == StateEnum.PowerStates.Off)
            {
                string question = (string)Application.Current.FindResource("str_AreYouSureToPowerOff");
                if (!MessageDialog.Show(question, "", true, null).GetValueOrDefault())
                {
                    return;
                }
            }
            SingletonCmd.Instance.SendPowerCommand(cmd, devices, "MENU");
        }

        /// <summary>
        /// Sends SendWOL to each checked device that has at least one MAC address and lists the
        /// others in an error dialog. The hint dialog is modal and comes first, so nothing is sent
        /// until it is closed.
        /// </summary>
        private void SendWOL()
        {
            ObservableCollection<DeviceVM> devices = GetCheckDeviceColletion();
            if (devices.Count == 0)
            {
                string message = (string)Application.Current.FindResource("str_ErrorNoProjector");
                SingletonCmd.Instance.BroadcastMsg(message ?? "");
                MessageDialog.Show(message, "", false, null);
                return;
            }

            string hint = (string)Application.Current.FindResource("str_WOLHint");
            string hintDescription = (string)Application.Current.FindResource("str_WOLHint_Desc");
            MessageDialog.Show(hint, hintDescription, false, null);

            List<DeviceVM> errorDevices = new List<DeviceVM>();
            foreach (DeviceVM device in devices)
            {
                if (device.MacAddressList.Count == 0)
                {
                    device.ErrorText = (string)Application.Current.FindResource("str_WOLError");
                    errorDevices.Add(device);
                }
                else
                {
                    device.SendWOL("");
                }
            }

            if (errorDevices.Count > 0)
            {
                ErrorListDialogVM dialogVM = new ErrorListDialogVM();
                dialogVM.Title = (string)Application.Current.FindResource("str_WOLError");
                dialogVM.Note = (string)Application.Current.FindResource("str_WOLErrorNote");
                foreach (DeviceVM device in errorDevices)
                {
                    dialogVM.ErrorDeviceColle.Add(device);
                }
                dialogVM.DeviceNameVisibility = Visibility.Visible;
                dialogVM.GroupNameVisibility = Visibility.Visible;
                dialogVM.ErrorTextVisibility = Visibility.Visible;

                ErrorListDialog dialog = new ErrorListDialog(dialogVM);
                dialog.Owner = this;
                dialog.ShowDialog();

                // Error text is shown only in the dialog and is cleared afterwards so it does not
                // remain on the devices.
                foreach (DeviceVM device in dialogVM.ErrorDeviceColle)
                {
                    device.ErrorText = "";
                }
            }
        }

        private void BtnAbout_Click(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_Settings_About, null);
            string versionLabel = (string)Application.Current.FindResource("str_Version");
            string versionCode = (string)Application.Current.FindResource("str_VersionCode");
            string license = (string)Application.Current.FindResource("str_License");
            string message = versionLabel + " " + versionCode + "\n" + license;
            MessageDialog.Show(message, "", false, null);
        }

        private void WebControl_Click(object sender, RoutedEventArgs e)
        {
            DeviceVM device = monitorGrid.SelectedItem as DeviceVM;
            if (device == null) return;

            // Status 5 is the not-reachable code, so the device's web page is opened in the
            // default browser only for any other status.
            if (device.Status != 5)
            {
                Process.Start("http://" + device.IpAddress);
            }
            else
            {
                string message = (string)Application.Current.FindResource("str_ErrorNotConnected");
                MessageDialog.Show(message, "", false, null);
            }
        }

        private void BtnSchedule_Click(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_Schedule, null);
            // The current tree item is remembered so it can be selected again once the schedule
            // dialog has closed and grid rebuilds are allowed again.
            IProjItemViewModel selectedItem = ItemTree.SelectedItem as IProjItemViewModel;
            _stopUpdateTreeViewSelectChange = true;
            ListAllScheduleDialog dialog = new ListAllScheduleDialog(Groups);
            dialog.Owner = this;
            dialog.ShowDialog();
            _stopUpdateTreeViewSelectChange = false;
            selectedItem.IsSelected = true;
            SerializeTree();
        }

        private void On_BTN_Trash_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Each main-menu button carries its popup in Tag. The click toggles it open or closed and
        /// logs an event for the Add, Settings or Log popups.
        /// </summary>
        private void On_MainMenuButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender == null) return;
            Button button = sender as Button;
            if (button == null) return;
            Popup popup = button.Tag as Popup;
            if (popup == null) return;

            popup.IsOpen = !popup.IsOpen;
            if (popup == POP_Add)
            {
                Analytics.WriteEvent(AnalyticsEvents.MainWnd_Add, null);
            }
            if (popup == POP_Settings)
            {
                Analytics.WriteEvent(AnalyticsEvents.MainWnd_Settings, null);
            }
            if (popup == POP_Log)
            {
                Analytics.WriteEvent(AnalyticsEvents.MainWnd_Log, null);
            }
        }

        /// <summary>
        /// Highlights the button that owns the opening popup; PopupClosing restores its normal
        /// color.
        /// </summary>
        private void PopupOpening(object sender, EventArgs e)
        {
            Popup popup = sender as Popup;
            Button button = popup.PlacementTarget as Button;
            if (button != null)
                button.Foreground = Application.Current.Resources["MainMenuFontSelectedColorBrush"] as SolidColorBrush;
        }

        private void PopupClosing(object sender, EventArgs e)
        {
            Popup popup = sender as Popup;
            Button button = popup.PlacementTarget as Button;
            if (button != null)
                button.Foreground = Application.Current.Resources["MainMenuFontColorBrush"] as SolidColorBrush;

            // Popups anchored to an Image update lastInputToolBarStateTs when they close.
            Image image = popup.PlacementTarget as Image;
            if (image != null)
                lastInputToolBarStateTs = getTs();
        }

        private void LanguageSettings(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_Settings_Language, null);
            SettingsWindow window = new SettingsWindow();
            window.Owner = this;
            window.ShowDialog();
        }

        private void RunTimeSettings(object sender, RoutedEventArgs e)
        {
            RuntimeSettingWindow window = new RuntimeSettingWindow();
            window.Owner = this;
            window.ShowDialog();
            // After the runtime-settings dialog, only devices currently listed in the grid reload
            // their settings.
            foreach (DeviceVM device in ProjectorList)
                device.LoadSetting();
        }

        /// <summary>
        /// Packs the tree save file and the three config folders into a new zip. The folders are
        /// created first so each folder entry exists, even if it is empty.
        /// </summary>
        private void CreateSettingsZipFile(string outputFile)
        {
            List<string> entries = new List<string>();
            entries.Add(FileName);
            entries.Add("MapConfig");
            Directory.CreateDirectory("MapConfig");
            entries.Add("OSDConfig");
            Directory.CreateDirectory("OSDConfig");
            entries.Add("SmartConfig");
            Directory.CreateDirectory("SmartConfig");

            // ZipFile.Open in Create mode fails if the file already exists, so an earlier file at
            // that path is deleted first.
            if (File.Exists(outputFile))
            {
                File.Delete(outputFile);
            }

            using (ZipArchive archive = ZipFile.Open(outputFile, ZipArchiveMode.Create))
            {
                foreach (string entry in entries)
                {
                    if (Directory.Exists(entry))
                    {
                        List<string> files = Directory.GetFiles(entry, "*", SearchOption.AllDirectories).ToList();
                        foreach (string file in files)
                        {
                            if (File.Exists(file))
                            {
                                // Folder files keep their relative path as the entry name (for
                                // example under "MapConfig"), so extraction rebuilds the same
                                // folders. The save file is stored by name only.
                                archive.CreateEntryFromFile(file, file);
                            }
                        }
                    }
                    else
                    {
                        archive.CreateEntryFromFile(entry, Path.GetFileName(entry));
                    }
                }
            }
        }

        /// <summary>
        /// Opening the archive and reading its entries first makes an unreadable zip fail before
        /// any current config is deleted. Errors are shown here and not rethrown.
        /// </summary>
        public void ExtraSettingsZipFile(string inputFile)
        {
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(inputFile))
                {
                    ReadOnlyCollection<ZipArchiveEntry> entries = archive.Entries;
                }
            }
            catch (Exception ex)
            {
                string message = (string)Application.Current.FindResource("str_ErrorImportSettings") + "\n" + ex.Message;
                MessageDialog.Show(message, "", false, null);
                return;
            }

            try
            {
                // ExtractToDirectory will not overwrite existing files, so the old folders and
                // save file are removed first. The deletes use relative paths while extraction
                // targets App.ExecuteDirectory, so they refer to the same place only when the
                // working directory is the executable's folder.
                if (Directory.Exists("SmartConfig"))
                {
                    Directory.Delete("SmartConfig", true);
                }
                if (Directory.Exists("OSDConfig"))
                {
                    Directory.Delete("OSDConfig", true);
                }
                if (Directory.Exists("MapConfig"))
                {
                    Directory.Delete("MapConfig", true);
                }
                if (File.Exists(FileName))
                {
                    File.Delete(FileName);
                }
                ZipFile.ExtractToDirectory(inputFile, App.ExecuteDirectory);
            }
            catch (Exception ex)
            {
                string message = (string)Application.Current.FindResource("str_ErrorImportSettings") + "\n" + ex.Message;
                MessageDialog.Show(message, "", false, null);
            }
        }

        /// <summary>
        /// Imports a zip through ExtraSettingsZipFile, or a .bin save file. A .bin is tried in the
        /// current format and then the older format, and a successful import restarts the
        /// application.
        /// </summary>
        private void ImportSettings(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_Settings_Open, null);
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            dialog.DefaultExt = ".zip";
            dialog.Filter = "Settings Files|*.zip;*.bin";
            if (!dialog.ShowDialog().GetValueOrDefault())
                return;

            string filePath = dialog.FileName;
            if (filePath == "")
                return;

            string extension = Path.GetExtension(dialog.FileName);
            Console.WriteLine(filePath);
            bool isImported = false;
            // The extension is compared in lower case, so ".ZIP" and ".Bin" are also accepted.
            if (extension.ToLower() == ".zip")
            {
                try
                {
                    ExtraSettingsZipFile(filePath);
                }
                catch (Exception)
                {
                    isImported = false;
                }
                isImported = true;
            }
            else if (extension.ToLower() == ".bin")
            {
                try
                {
                    // A successful deserialization with the custom binder shows the file is in the
                    // current format; only then is it copied over FileName.
                    Stream stream = File.OpenRead(filePath);
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Binder = new SaveFileDeserializationBinder();
                    List<object> items = (List<object>)formatter.Deserialize(stream);
                    stream.Close();
                    File.Copy(filePath, FileName, true);
                    isImported = true;
                }
                catch (Exception)
                {
                    isImported = false;
                }

                try
                {
                    // Runs only if the current-format read failed; a file that loads with the
                    // older loader is copied to FileNameV3, and a failure here shows the import
                    // error.
                    if (!isImported)
                    {
                        List<object> items = SaveFileHelper.LoadSaveFileV3(filePath);
                        File.Copy(filePath, FileNameV3, true);
                        isImported = true;
                    }
                }
                catch (Exception ex)
                {
                    string message = (string)Application.Current.FindResource("str_ErrorImportSettings") + "\n" + ex.Message;
                    MessageDialog.Show(message, "", false, null);
                    isImported = false;
                }
            }

            if (isImported)
            {
                string message = (string)Application.Current.FindResource("str_infoImportSettings");
                MessageDialog.Show(message, "", false, null);
                // Starts a new instance of the same executable and shuts this one down.
                Process.Start(Process.GetCurrentProcess().MainModule.FileName);
                Application.Current.Shutdown();
            }
        }

        private void ExportSettings(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_Settings_Save, null);
            // The tree is saved first so the zip contains the current state.
            SerializeTree();

            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            string zipExtension = ".zip";
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            dialog.FileName = "MivatixManagementSuite_" + CulturesHelper.GetLocalDateTimeFileNameFormat(DateTime.Now, "_");
            dialog.DefaultExt = zipExtension;
            dialog.Filter = "ZIP Files (*" + zipExtension + ")|*" + zipExtension;
            if (!dialog.ShowDialog().GetValueOrDefault())
                return;

            string filePath = dialog.FileName;
            if (filePath == "")
                return;

            string extension = Path.GetExtension(dialog.FileName);
            // Any other extension gets ".zip" appended, so "backup.txt" becomes "backup.txt.zip".
            if (extension.ToLower() != zipExtension)
            {
                filePath += zipExtension;
            }

            try
            {
                CreateSettingsZipFile(filePath);
            }
            catch (Exception ex)
            {
                MessageDialog.Show((string)Application.Current.FindResource("str_ErrorUnknown"), ex.Message, false, null);
                return;
            }

            string message = (string)Application.Current.FindResource("str_infoExportSettings");
            MessageDialog.Show(message, "", false, null);
        }

        /// <summary>
        /// Reports command failures. Several devices go into a list dialog on the UI thread through
        /// Dispatcher.Invoke, one device gets a message box, and an empty list shows nothing.
        /// </summary>
        private void ShowErrorDialog(List<DeviceVM> errorDeviceList)
        {
            if (errorDeviceList.Count > 1)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ErrorListDialogVM dialogVM = new ErrorListDialogVM();
                    dialogVM.Title = (string)Application.Current.FindResource("str_CommandError");
                    dialogVM.DeviceNameVisibility = Visibility.Visible;
                    dialogVM.IpAddressVisibility = Visibility.Visible;
                    dialogVM.GroupNameVisibility = Visibility.Visible;
                    dialogVM.ProtocolTextVisibility = Visibility.Visible;
                    dialogVM.ErrorTextVisibility = Visibility.Visible;
                    foreach (DeviceVM device in errorDeviceList)
                    {
                        dialogVM.ErrorDeviceColle.Add(device);
                    }

                    ErrorListDialog dialog = new ErrorListDialog(dialogVM);
                    dialog.Owner = Application.Current.MainWindow;
                    dialog.ShowDialog();
                });
            }
            else if (errorDeviceList.Count == 1)
            {
                DeviceVM device = errorDeviceList.ElementAt(0);
                string title = "";
                string message = device.ErrorText;
                // For a PJLink device whose error is "not supported", that text becomes the title
                // and the device name the message. Other PJLink errors get the PJLink title with
                // the error text, and other devices get the device-command error title.
                if (device.IsUsePJLink)
                {
                    if (message == (string)Application.Current.FindResource("str_NotSupport"))
                    {
                        title = message;
                        message = device.Name;
                    }
                    else
                    {
                        title = (string)Application.Current.FindResource("str_PJLinkCommandError");
                    }
                }
                else
                {
                    title = (string)Application.Current.FindResource("str_MivatixCommandError");
                }
                MessageDialog.Show(title, message, false, null);
            }
        }

        private void OpenGroupPropertyDialog(GroupVM group)
        {
            if (group == null)
                return;

            PropertyGroupWindow window = new PropertyGroupWindow(group.Name, group.Memo);
            window.Owner = this;
            window.ShowDialog();
            if (window.IsOKCancle)
            {
                // On OK the dialog's name and memo are copied to the group and the tree is saved;
                // Cancel changes nothing.
                group.Name = window.GroupName.Text;
                group.Memo = window.Memo.Text;
                SerializeTree();
            }
        }

        private void OpenDevicePropertyDialog(DeviceVM device)
        {
            if (device == null)
                return;

            // The same steps as Properties_Projector, without the wait cursor: monitoring stops
            // while editing and restarts only on Cancel.
            device.RemoveThread();
            device.SelectMapDataColle = _mapControlVM.MapDataColle;
            PropertyProjectorWindow window = new PropertyProjectorWindow(device, Groups[0] as GroupVM);
            window.Owner = this;
            window.ShowDialog();
            if (window.IsOKCancle)
            {
                SerializeTree();
                _mapControlVM.SaveData();
                int panelIndex = GetMainPanelIndex();
                if (panelIndex == 1)
                {
                    On_MapTabView_DataContextChanged(null, default(DependencyPropertyChangedEventArgs));
                }
            }
            else
            {
                device.StartMonitor(false);
            }
        }

        private void OpenDeviceScheduleDialog(DeviceVM vm)
        {
            if (vm != null)
            {
                // The current tree item is remembered, vm is marked selected before the dialog is
                // built, and the remembered item is selected again afterwards. Grid rebuilds are
                // suppressed in between. The tree is saved even when vm is null.
                IProjItemViewModel selectedItem = ItemTree.SelectedItem as IProjItemViewModel;
                _stopUpdateTreeViewSelectChange = true;
                vm.IsSelected = true;
                ListAllScheduleDialog dialog = new ListAllScheduleDialog(Groups);
                dialog.Owner = this;
                dialog.ShowDialog();
                _stopUpdateTreeViewSelectChange = false;
                selectedItem.IsSelected = true;
            }
            SerializeTree();
        }

        /// <summary>
        /// Reloads the grid from the current tree selection in the same way as
        /// TreeViewItem_OnItemSelected, but leaves ItemTree.Tag as it is.
        /// </summary>
        private void RefreshDeviceMonitorGrid()
        {
            _curr_itemtree_item = ItemTree.SelectedItem;
            if (ItemTree.SelectedItem.GetType() == typeof(DeviceVM))
            {
                ProjectorList.Clear();
                ProjectorList.Add(ItemTree.SelectedItem as DeviceVM);
                (ItemTree.SelectedItem as DeviceVM).IsSelected = true;
            }
            else if (ItemTree.SelectedItem.GetType() == typeof(GroupVM))
            {
                ProjectorList.Clear();
                GroupVM group = ItemTree.SelectedItem as GroupVM;
                foreach (DeviceVM device in group.DeviceColle)
                {
                    ProjectorList.Add(device);
                }
                (ItemTree.SelectedItem as GroupVM).IsSelected = true;
            }
            updatcheckAll();
        }

        private void RemoveDevice(List<DeviceVM> delDevices)
        {
            // An empty list returns before the prompt, so nothing is asked.
            if (delDevices.Count == 0) return;

            string question = (string)Application.Current.FindResource("str_WarningDeleteProjector") + "?";
            if (!MessageDialog.Show(question, "", true, null).GetValueOrDefault()) return;

            foreach (DeviceVM device in delDevices)
            {
                // Each device is removed from its own parent group, then the grid is reloaded from
                // the tree and the tree is saved.
                device.ParentGroup.DeleteDevice(device, true);
            }
            RefreshDeviceMonitorGrid();
            SerializeTree();
        }

        /// <summary>
        /// Counts checked devices that are also IsCheckEnabled on the active panel. A map panel
        /// with no selected map counts 0. Unlike GetCheckDeviceColletion, this has no side effects.
        /// </summary>
        private int GetCheckDeviceColletionCount()
        {
            List<DeviceVM> devices = new List<DeviceVM>();
            int panelIndex = GetMainPanelIndex();
            int count = 0;
            if (panelIndex == 0)
            {
                devices.AddRange(ProjectorList);
                count = devices.FindAll(x => x.IsChecked && x.IsCheckEnabled).Count;
            }
            else if (panelIndex == 1 && _mapControlVM.SelectedMapData != null)
            {
                devices.AddRange(_mapControlVM.SelectedMapData.OriginaleDeviceColle);
                count = devices.FindAll(x => x.IsChecked_MapCtrl && x.IsCheckEnabled).Count;
            }
            return count;
        }

        /// <summary>
        /// Returns a new collection of checked, enabled devices for the active panel, so callers
        /// can remove items without changing the grid.
        /// </summary>
        private ObservableCollection<DeviceVM> GetCheckDeviceColletion()
        {
            ObservableCollection<DeviceVM> checkedDevices = new ObservableCollection<DeviceVM>();
            List<DeviceVM> devices = new List<DeviceVM>();
            int panelIndex = GetMainPanelIndex();
            if (panelIndex == 0)
            {
                devices.AddRange(ProjectorList);
            }
            else if (panelIndex == 1 && _mapControlVM.SelectedMapData != null)
            {
                devices.AddRange(_mapControlVM.SelectedMapData.OriginaleDeviceColle);
            }

            foreach (DeviceVM device in devices)
            {
                bool isChecked = panelIndex == 0 ? device.IsChecked : device.IsChecked_MapCtrl;
                if (isChecked && device.IsCheckEnabled)
                {
                    // Just collecting the checked devices closes any open active-focus state on
                    // them, so every command path that calls this ends active focus first.
                    if (!device.IsActiveFocusClosed)
                    {
                        device.CloseActiveFocusState();
                    }
                    checkedDevices.Add(device);
                }
            }
            return checkedDevices;
        }

        /// <summary>
        /// Reads the panel index through the dispatcher so it can be called from pool threads, as
        /// SendCommand is. On the UI thread the call runs directly.
        /// </summary>
        private int GetMainPanelIndex()
        {
            int idx = 0;
            this.Dispatcher.Invoke(() =>
            {
                idx = CMB_MainPanel.SelectedIndex;
            });
            return idx;
        }

        private DateTime getTs()
        {
            return DateTime.UtcNow;
        }

        /// <summary>
        /// Marks the selected panel label with the medium font and the others with the normal font,
        /// then switches between the general and map grids.
        /// </summary>
        private void On_CMB_MainPanel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (object removedItem in e.RemovedItems)
            {
                Label label = removedItem as Label;
                if (label != null)
                    label.FontFamily = (FontFamily)Application.Current.FindResource("CFont");
            }

            if (CMB_MainPanel.SelectedItem != null)
            {
                ((Label)CMB_MainPanel.SelectedItem).FontFamily = (FontFamily)Application.Current.FindResource("CFontMedium");
            }

            // SelectionChanged can fire while the markup is still loading, before the named grids
            // are assigned, so the switch is skipped in that case.
            if (GD_General == null && GD_Map == null)
                return;

            switch (CMB_MainPanel.SelectedIndex)
            {
                case 0:
                    Analytics.WriteEvent(AnalyticsEvents.MainWnd_GeneralControl, null);
                    GD_General.Visibility = Visibility.Visible;
                    GD_Map.Visibility = Visibility.Collapsed;
                    break;
                case 1:
                    Analytics.WriteEvent(AnalyticsEvents.MainWnd_MapControl, null);
                    GD_General.Visibility = Visibility.Collapsed;
                    GD_Map.Visibility = Visibility.Visible;
                    // Entering the map panel redraws the selected map, because the map view is
                    // built in code rather than bound.
                    On_MapTabView_DataContextChanged(null, default(DependencyPropertyChangedEventArgs));
                    break;
            }
            updatcheckAll();
        }

        private void On_BTN_DropDwon_Power_Clicked(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null || menuItem.Tag == null)
                return;

            // Tag "0" is power-off, which asks for confirmation; "1" is power-on. Other tags do
            // nothing.
            switch ((string)menuItem.Tag)
            {
                case "0":
                    Analytics.WriteEvent(AnalyticsEvents.MainWnd_General_PowerOFF, null);
                    SendPowerCommands(StateEnum.PowerStates.Off);
                    break;
                case "1":
                    Analytics.WriteEvent(AnalyticsEvents.MainWnd_General_PowerON, null);
                    SendPowerCommands(StateEnum.PowerStates.On);
                    break;
            }
        }

        private void On_BTN_DropDown_WOL_Clicked(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_General_WOL, null);
            SendWOL();
        }

        private void On_BTN_DropDwon_InputSource_Clicked(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null || menuItem.Tag == null)
                return;

            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("Data", menuItem.Header.ToString());
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_General_InputSource, data);
            SingletonCmd.Instance.BroadcastMsg("Set selected device to " + menuItem.Header?.ToString());

            // The tag text is appended after the command prefix and sent on a pool thread, so the
            // menu closes without waiting for the send.
            string tag = (string)menuItem.Tag;
            Task.Run(() =>
            {
                string command = "~0012 " + tag;
                SendCommand(command);
            });
        }

        private void On_BTN_DropDown_AVMute_Clicked(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null || menuItem.Tag == null)
                return;

            // Tag "0" turns AV mute off and "1" turns it on; other tags are ignored.
            switch ((string)menuItem.Tag)
            {
                case "0":
                    Analytics.WriteEvent(AnalyticsEvents.MainWnd_General_AVMuteOFF, null);
                    SendMuteCommands(StateEnum.MuteStates.AVmuteOff);
                    break;
                case "1":
                    Analytics.WriteEvent(AnalyticsEvents.MainWnd_General_AVMuteON, null);
                    SendMuteCommands(StateEnum.MuteStates.AVmuteOn);
                    break;
            }
        }

        private void On_BTN_DropDown_Mute_Clicked(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null || menuItem.Tag == null)
                return;

            // Tag "0" turns audio mute off and "1" turns it on; other tags are ignored.
            switch ((string)menuItem.Tag)
            {
                case "0":
                    Analytics.WriteEvent(AnalyticsEvents.MainWnd_General_MuteOFF, null);
                    SendMuteCommands(StateEnum.MuteStates.AmuteOff);
                    break;
                case "1":
                    Analytics.WriteEvent(AnalyticsEvents.MainWnd_General_MuteON, null);
                    SendMuteCommands(StateEnum.MuteStates.AmuteOn);
                    break;
            }
        }

        private void On_BTN_DropDown_ActiveFocus_Clicked(object sender, RoutedEventArgs e)
        {
            ObservableCollection<DeviceVM> devices = GetCheckDeviceColletion();
            List<DeviceVM> errorDevices = new List<DeviceVM>();
            foreach (DeviceVM device in devices)
            {
                // Devices that use PJLink are rejected as "not supported" and removed. The rest
                // start active focus unless all of them were rejected.
                if (device.IsUsePJLink)
                {
                    device.ErrorText = (string)Application.Current.FindResource("str_NotSupport");
                    errorDevices.Add(device);
                }
            }

            ShowErrorDialog(errorDevices);
            foreach (DeviceVM device in errorDevices)
            {
                devices.Remove(device);
                device.ErrorText = "";
            }

            if (devices.Count == 0 && errorDevices.Count > 0)
                return;

            SingletonCmd.Instance.StartActiveFocus(devices, "MENU");
        }

        private void On_BTN_DropDown_BroadcastSend_Clicked(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_BroadcastSend, null);
            ObservableCollection<DeviceVM> devices = GetCheckDeviceColletion();
            if (devices.Count > 0)
            {
                BroadcastMessageWindow window = new BroadcastMessageWindow();
                window.Owner = this;
                window.ShowDialog();
                if (window.IsOKCancle)
                {
                    // The text is trimmed and cut to 30 characters, so a 45-character entry sends
                    // its first 30. It is sent device by device.
                    string message = window.cmdtxt.Text.Trim();
                    if (message.Length > 30)
                        message = message.Substring(0, 30);
                    foreach (DeviceVM device in devices)
                    {
                        SingletonCmd.Instance.SendBroadcastCommandSingle(device, message, "MENU");
                    }
                }
            }
            else
            {
                string message = (string)Application.Current.FindResource("str_ErrorNoProjector");
                MessageDialog.Show(message, "", false, null);
            }
        }

        private void On_BTN_DropDown_BroadcastClear_Clicked(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_BroadcastStop, null);
            ObservableCollection<DeviceVM> devices = GetCheckDeviceColletion();
            List<DeviceVM> errorDevices = new List<DeviceVM>();
            foreach (DeviceVM device in devices)
            {
                // Devices that use PJLink are rejected with the wrong-format message; the clear
                // command goes to the rest unless all of them were rejected.
                if (device.IsUsePJLink)
                {
                    device.ErrorText = (string)Application.Current.FindResource("str_WrongCommandFormat");
                    errorDevices.Add(device);
                }
            }

            ShowErrorDialog(errorDevices);
            foreach (DeviceVM device in errorDevices)
            {
                devices.Remove(device);
                device.ErrorText = "";
            }

            if (devices.Count == 0 && errorDevices.Count > 0)
                return;

            SingletonCmd.Instance.SendClearBroadcastCommand(devices, "MENU");
        }

        private void On_BTN_ListView_Click(object sender, RoutedEventArgs e)
        {
            BTN_ListView.IsEnabled = false;
            BTN_GridView.IsEnabled = true;
            monitorGrid.Visibility = Visibility.Visible;
            LV_Monitor.Visibility = Visibility.Collapsed;
            SP_GridViewHead.Visibility = Visibility.Collapsed;
        }

        private void On_BTN_GridView_Click(object sender, RoutedEventArgs e)
        {
            BTN_ListView.IsEnabled = true;
            BTN_GridView.IsEnabled = false;
            // Switching to the tile view runs the filter's cancel command before the grid is
            // hidden.
            _monitorGridFilterVM.CmdCancel.Execute(null);
            monitorGrid.Visibility = Visibility.Collapsed;
            LV_Monitor.Visibility = Visibility.Visible;
            SP_GridViewHead.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Routes map toolbar command keys to their handlers. Keys must match exactly, including
        /// "CmdDelteMap". Unknown keys do nothing, and the result is true in every case.
        /// </summary>
        private bool On_MapControl_CommandAction(string cmdKey, MapControlVM sender)
        {
            switch (cmdKey)
            {
                case "CmdAddNewMap":
                    AddNewMap();
                    break;
                case "CmdApplyGroupToMap":
                    ApplyGroupToMap();
                    break;
                case "CmdEditMap":
                    EditMap();
                    break;
                case "CmdDelteMap":
                    DeleteMap();
                    break;
            }
            return true;
        }

        private void AddNewMap()
        {
            // The add button is disabled and a loading dialog is shown, then the UI thread waits
            // 100 ms before opening the map dialog. The button is enabled again whatever the
            // result.
            _mapControlVM.IsAddMapEnable = false;
            ScreenHelper.ShowLoadingDialog(this);
            SpinWait.SpinUntil(() => false, 100);

            MapDataDialog dialog = new MapDataDialog(null, Groups);
            dialog.Owner = this;
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                if (!dialog.IsEditMode)
                {
                    _mapControlVM.AddMap(dialog.ResultData);
                }
                // On OK the last map in the list is selected and saved; in edit mode no map is
                // added, so the current last map is selected.
                _mapControlVM.SelectedMapData = _mapControlVM.MapDataColle.ElementAt(_mapControlVM.MapDataColle.Count - 1);
                _mapControlVM.SaveData();
            }
            _mapControlVM.IsAddMapEnable = true;
        }

        /// <summary>
        /// Creates one new map per subgroup returned by GetAllSubGroups, named after the group. The
        /// group's devices are lined up unlocated at x = 0, 30, 60… and y = 20. The first map is
        /// then selected and everything is saved.
        /// </summary>
        private void ApplyGroupToMap()
        {
            GroupVM rootGroup = Groups[0] as GroupVM;
            List<GroupVM> subGroups = rootGroup.GetAllSubGroups();
            foreach (GroupVM group in subGroups)
            {
                MapDataVM map = new MapDataVM();
                map.HasUnlocatedDevice = true;
                map.Name = group.Name;

                int offsetIndex = 0;
                foreach (object item in group.AllItems)
                {
                    if (item.GetType() == typeof(DeviceVM))
                    {
                        DeviceVM device = item as DeviceVM;
                        device.IsUnlocatedOnMap = true;
                        MapDeviceModel mapDevice = new MapDeviceModel();
                        mapDevice.DeviceUID = device.IpAddress;
                        mapDevice.MapHeight = 0;
                        mapDevice.MapWidth = 0;
                        mapDevice.PositionX = offsetIndex * 30;
                        offsetIndex++;
                        mapDevice.PositionY = 20;
                        mapDevice.OriginalDevice = device;
                        map.AddDevice(mapDevice);
                    }
                }
                _mapControlVM.AddMap(map);
            }
            _mapControlVM.SelectedMapData = _mapControlVM.MapDataColle.ElementAt(0);
            _mapControlVM.SaveData();
        }

        private void EditMap()
        {
            _mapControlVM.IsEditMapEnable = false;
            ScreenHelper.ShowLoadingDialog(this);
            SpinWait.SpinUntil(() => false, 100);

            MapDataVM selectedMap = _mapControlVM.SelectedMapData;
            MapDataDialog dialog = new MapDataDialog(selectedMap, Groups);
            dialog.Owner = this;
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                // On OK the selected map is replaced by the dialog's result; the enable flag is
                // restored either way.
                _mapControlVM.ReplaceMap(selectedMap, dialog.ResultData);
            }
            _mapControlVM.IsEditMapEnable = true;
        }

        private void DeleteMap()
        {
            MapDataVM selectedMap = _mapControlVM.SelectedMapData;
            string question = (string)Application.Current.FindResource("str_Delete") + " " + selectedMap.Name + "?";
            if (MessageDialog.Show(question, "", true, null).GetValueOrDefault())
            {
                _mapControlVM.DeleteMap(selectedMap);
            }
        }

        /// <summary>
        /// Rebuilds the map view: an image layer plus a canvas with one tile per map device. It is
        /// also called directly with null arguments. Without a view box or a selected map, it only
        /// clears the map grid's header check box.
        /// </summary>
        private void On_MapTabView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ZB_MapViewBox == null || _mapControlVM.SelectedMapData == null)
            {
                if (DG_MapDevice != null)
                {
                    DataGridColumnHeadersPresenter headersPresenter = LayoutTreeHelper.GetVisualChild2<DataGridColumnHeadersPresenter>(DG_MapDevice, v => v.Name == "PART_ColumnHeadersPresenter");
                    if (headersPresenter != null)
                    {
                        CheckBox selectAll = LayoutTreeHelper.GetVisualChild2<CheckBox>(headersPresenter, v => v.Name == "chkSelectAll");
                        if (selectAll != null)
                        {
                            selectAll.IsChecked = false;
                        }
                    }
                }
                return;
            }

            ZB_MapViewBox.Content = null;
            Grid mapGrid = new Grid();
            mapGrid.ClipToBounds = true;

            Image mapImage = new Image();
            mapImage.ClipToBounds = true;
            mapImage.HorizontalAlignment = HorizontalAlignment.Center;
            mapImage.VerticalAlignment = VerticalAlignment.Top;
            mapImage.Stretch = Stretch.None;

            if (!File.Exists(_mapControlVM.SelectedMapData.MapImagePath))
            {
                // No map image: use a transparent canvas of the empty map size
                Size emptySize = _mapControlVM.SelectedMapData.GetEmptyMapSize();
                // With no image file, a transparent Bgra32 bitmap of the empty-map size plus 2 and
                // 22 is used. Stride is (width*32+7)/8 = width*4, so 500x300 becomes 502x322 with
                // a stride of 2008 and 646,576 zero bytes.
                int width = (int)emptySize.Width + 2;
                int height = (int)emptySize.Height + 22;
                int stride = (width * PixelFormats.Bgra32.BitsPerPixel + 7) / 8;
                byte[] pixels = new byte[height * stride];
                mapImage.Source = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, pixels, stride);
                ZB_MapViewBox.Width = width;
                ZB_MapViewBox.Height = height;
            }
            else
            {
                mapImage.Source = UIClass.ImageConverter.BitmapFromPath(_mapControlVM.SelectedMapData.MapImagePath);
                ZB_MapViewBox.Width = _mapControlVM.SelectedMapData.MapImageWidth;
                ZB_MapViewBox.Height = _mapControlVM.SelectedMapData.MapImageHeight;
            }

            mapGrid.Children.Add(mapImage);
            ZB_MapViewBox.Content = mapGrid;

            // The shift for an empty map is added to every device position so the tiles line up
            // with the canvas drawn for that case.
            Tuple<double, double> shift = _mapControlVM.SelectedMapData.GetEmptyMapShiftPosition();
            Canvas deviceCanvas = new Canvas();
            deviceCanvas.ClipToBounds = true;
            mapGrid.Children.Add(deviceCanvas);

            foreach (MapDeviceModel mapDevice in _mapControlVM.SelectedMapData.DeviceColle)
            {
                View.Component.GridViewItem deviceItem = new View.Component.GridViewItem();
                // Each tile is a fixed 195 by 127 and bound to the real DeviceVM, so it shows live
                // status.
                deviceItem.Width = 195;
                deviceItem.Height = 127;
                deviceItem.IsMapViewItem = true;
                deviceItem.DataContext = mapDevice.OriginalDevice;
                deviceCanvas.Children.Add(deviceItem);
                Canvas.SetLeft(deviceItem, mapDevice.PositionX + shift.Item1);
                Canvas.SetTop(deviceItem, mapDevice.PositionY + shift.Item2);
            }

            // The view is reset to its original zoom after rebuilding, then the header box is
            // synced with the map's devices.
            ZB_MapViewBox.ZoomToOriginal();
            updatcheckAll();
        }

        private void On_BTN_MapZoomOut_Click(object sender, RoutedEventArgs e)
        {
            Point center = new Point(ZB_MapViewBox.ActualWidth / 2, ZB_MapViewBox.ActualHeight / 2);
            Point translatedCenter = new Point(center.X + ZB_MapViewBox.TranslateX, center.Y + ZB_MapViewBox.TranslateY);
            // The factor moves the zoom up by 0.1 relative to its current value: at zoom 1.0 it is
            // 1.1, and at 2.0 it is 1.05. The view centre is used as the anchor.
            double factor = (ZB_MapViewBox.Zoom + 0.1) / ZB_MapViewBox.Zoom;
            ZB_MapViewBox.DoZoom(factor, center, translatedCenter, translatedCenter);
        }

        private void On_BTN_MapZoomIn_Click(object sender, RoutedEventArgs e)
        {
            Point center = new Point(ZB_MapViewBox.ActualWidth / 2, ZB_MapViewBox.ActualHeight / 2);
            Point translatedCenter = new Point(center.X + ZB_MapViewBox.TranslateX, center.Y + ZB_MapViewBox.TranslateY);
            // The factor moves the zoom down by 0.1: at zoom 1.0 it is 0.9, and at 0.5 it is 0.8.
            double factor = (ZB_MapViewBox.Zoom - 0.1) / ZB_MapViewBox.Zoom;
            ZB_MapViewBox.DoZoom(factor, center, translatedCenter, translatedCenter);
        }

        private void On_BTN_MapZoomFit_Click(object sender, RoutedEventArgs e)
        {
            ZB_MapViewBox.ZoomToOriginal();
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            // Each header radio button's DataContext is its MapDataVM, which becomes the selected
            // map.
            MapDataVM map = radioButton.DataContext as MapDataVM;
            _mapControlVM.SelectedMapData = map;
            updatcheckAll();
        }

        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            // Adds a copy of the first map's cloned model to the list without saving; it throws if
            // there are no maps.
            MapDataVM map = new MapDataVM(_mapControlVM.MapDataColle.ElementAt(0).GetModel().Clone());
            _mapControlVM.MapDataColle.Add(map);
        }

        private void SV_MapHeader_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Each scroll arrow is shown and enabled only when the header can scroll in that
            // direction, and both are hidden when there is no horizontal scrollbar.
            if (SV_MapHeader.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
            {
                if (SV_MapHeader.HorizontalOffset != 0)
                {
                    BTN_MapScrollHeaderLeft.Visibility = Visibility.Visible;
                    BTN_MapScrollHeaderLeft.IsEnabled = true;
                }
                else
                {
                    BTN_MapScrollHeaderLeft.Visibility = Visibility.Hidden;
                    BTN_MapScrollHeaderLeft.IsEnabled = false;
                }

                if (SV_MapHeader.HorizontalOffset != SV_MapHeader.ScrollableWidth)
                {
                    BTN_MapScrollHeaderRight.Visibility = Visibility.Visible;
                    BTN_MapScrollHeaderRight.IsEnabled = true;
                }
                else
                {
                    BTN_MapScrollHeaderRight.Visibility = Visibility.Hidden;
                    BTN_MapScrollHeaderRight.IsEnabled = false;
                }
            }
            else
            {
                BTN_MapScrollHeaderRight.IsEnabled = false;
                BTN_MapScrollHeaderRight.Visibility = Visibility.Hidden;
                BTN_MapScrollHeaderLeft.IsEnabled = false;
                BTN_MapScrollHeaderLeft.Visibility = Visibility.Hidden;
            }
        }

        private void On_BTN_MapScrollHeaderLeft_Click(object sender, RoutedEventArgs e)
        {
            // Scrolls the header 20 units per click; ScrollToHorizontalOffset limits the offset to
            // the scrollable range.
            SV_MapHeader.ScrollToHorizontalOffset(SV_MapHeader.HorizontalOffset - 20);
        }

        private void On_BTN_MapScrollHeaderRight_Click(object sender, RoutedEventArgs e)
        {
            SV_MapHeader.ScrollToHorizontalOffset(SV_MapHeader.HorizontalOffset + 20);
        }

        private void On_DG_MapDevice_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                // Pass the wheel to the parent so the page scrolls instead of the grid
                e.Handled = true;
                // A new event is raised because the original is now marked handled. Raising
                // MouseWheelEvent on the parent lets the enclosing scroll viewer scroll; a missing
                // parent throws and is ignored by the catch.
                MouseWheelEventArgs args = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                args.RoutedEvent = UIElement.MouseWheelEvent;
                args.Source = sender;
                UIElement parent = ((Control)sender).Parent as UIElement;
                parent.RaiseEvent(args);
            }
            catch (Exception)
            {
            }
        }

        private void ChangePassword(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_Settings_ChangePW, null);
            AccountModel account = AccountManager.Instance.CurrentAccount;
            // On a successful change the user is told to log in again, and the application
            // restarts by starting a new instance and shutting this one down.
            ChangePasswordDialog dialog = new ChangePasswordDialog(account);
            dialog.Owner = this;
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                string title = (string)Application.Current.FindResource("str_PasswordChanged");
                string message = (string)Application.Current.FindResource("str_YouCanLoginWithPasswordNow");
                string buttonText = (string)Application.Current.FindResource("str_ReturnToLogin");
                MessageDialog.Show(title, message, buttonText);
                Process.Start(Process.GetCurrentProcess().MainModule.FileName);
                Application.Current.Shutdown();
            }
        }
    }
}
