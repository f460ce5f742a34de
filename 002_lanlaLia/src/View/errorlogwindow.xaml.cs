/*
 * Shows projector error records newer than a chosen retention period, lets the user refresh them
 * from the main window's first group, export them to a CSV file or clear them, and draws its own
 * title bar and window buttons. The period is an index from 0 to 3 kept as a serialized string in
 * a settings XML file. The constructor reads that index and turns it into a cutoff time, and the
 * selection handler recomputes the cutoff and writes the index back. The constructor and Refresh
 * both turn each record's image fields into True/False flags, then into fixed icon paths, before
 * adding the record to the bound list. Tag, OldBound and _isSystemMaximized together track the
 * custom maximize state shared by the state-change and button handlers.
 */
using lanlaLia.UIClass;
using lanlaLia.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using System.Xml.Serialization;

namespace lanlaLia.View
{
    /// <summary>
    /// Interaction logic for ErrorLogWindow.xaml
    /// </summary>
    public partial class ErrorLogWindow : Window
    {
        /// <summary>
        /// The path is relative, so the settings file is read and written in the process's current
        /// directory.
        /// </summary>
        private const string FileName = "mcsSettings.Error.xml";
        /// <summary>
        /// This is the list the window shows; the constructor sets DataContext to the window itself
        /// so bindings reach it through ProjectorList.
        /// </summary>
        private ObservableCollection<ErrorProjector> _projectorList = new ObservableCollection<ErrorProjector>();

        public ObservableCollection<ErrorProjector> ProjectorList
        {
            get { return _projectorList; }
        }
        /// <summary>
        /// These are the bounds to return to when leaving the custom maximize, taken from
        /// RestoreBounds before maximizing.
        /// </summary>
        public Rect OldBound { get; set; }
        /// <summary>
        /// Holds the resize mode from before maximizing, so it can be restored after the custom
        /// maximize switches to NoResize.
        /// </summary>
        public ResizeMode OldResizeMode { get; set; }

        /// <summary>
        /// The retention option is the index of LogPeriod, kept as a string because it is
        /// serialized as one; "0" is used when no settings file exists.
        /// </summary>
        string currentKeepLogOption = "0";
        /// <summary>
        /// Records with a CheckedTime before this are hidden. It is computed from DateTime.Now only
        /// when the option is read or changed, so Refresh filters against that fixed instant rather
        /// than a fresh one. An index outside 0 to 3 leaves the previous value in place.
        /// </summary>
        DateTime currentKeepLog = DateTime.Now;
        public ErrorLogWindow(ObservableCollection<ErrorProjector> errorlist)
        {
            DataContext = this;
            InitializeComponent();

            // Tag starts as Normal because the state and button handlers cast it to WindowState,
            // which would fail on a null Tag.
            Tag = WindowState.Normal;
            OldResizeMode = ResizeMode;

            if (File.Exists(FileName))
            {
                // The file holds a single serialized string, the option index.
                XmlSerializer xs = new XmlSerializer(typeof(string));
                using (var reader = XmlReader.Create(FileName))
                {
                    currentKeepLogOption = (string)xs.Deserialize(reader);
                }
            }
            LogPeriod.SelectedIndex = int.Parse(currentKeepLogOption);

            // The index maps to days as 0 → 15, 1 → 30, 2 → 60 and 3 → 90; for example, option "1"
            // sets the cutoff to 30 days before now.
            switch (currentKeepLogOption)
            {
                case "0":
                    currentKeepLog = DateTime.Now.AddDays(-15);
                    break;
                case "1":
                    currentKeepLog = DateTime.Now.AddDays(-30);
                    break;
                case "2":
                    currentKeepLog = DateTime.Now.AddDays(-60);
                    break;
                case "3":
                    currentKeepLog = DateTime.Now.AddDays(-90);
                    break;
            }
            

            if (errorlist!=null)
            {
                // Each kept record is the same object as in errorlist, so the assignments below
                // change the caller's records too.
                var temp = errorlist.Where(p => p.CheckedTime >= currentKeepLog);
                foreach (var item in temp)
                {
                    // A non-empty image string means the error was present. The four flags are set
                    // from that, and then each image is rewritten to the fixed icon for a present
                    // error or left empty. For example, LampErrorImage "x" gives LampError "True"
                    // and then the lamp icon path, while an empty image stays empty. Running this
                    // again on the same record gives the same result.
                    item.NetworkError = item.StatusImage == "" ? "False" : "True";
                    item.LampError = item.LampErrorImage == "" ? "False" : "True";
                    item.FanError = item.FanErrorImage == "" ? "False" : "True";
                    item.TemperatureError = item.TempErrorImage == "" ? "False" : "True";


                    item.StatusImage = item.NetworkError == "True" ? "/LAN_icon_23/ic_error_connect_01.svg" : "";
                    item.LampErrorImage = item.LampError == "True" ? "/LAN_icon_23/ic_error_lamp_01.svg" : "";
                    item.FanErrorImage = item.FanError == "True" ? "/LAN_icon_23/ic_error_fan_01.svg" : "";
                    item.TempErrorImage = item.TemperatureError == "True" ? "/LAN_icon_23/ic_error_temp_01.svg" : "";
                
                    ProjectorList.Add(item);
                }
            }
            // Reports a screen-view event named after the window.
            Analytics.TrackEvent("screen", new Dictionary<string, string> { { "name", "ErrorListWindow.xaml" } });

        }

        private void On_Window_Loaded(object sender, RoutedEventArgs e)
        {
            ScreenHelper.SetWindowPositionOffset(this, 20, 20);
        }

        private void Btn_Refresh_Click(object sender, RoutedEventArgs e)
        {
            Btn_Refresh.IsEnabled = false;
            ProjectorList.Clear();
            // This reads the live error collection of the owner's first group, so Owner must be a
            // MainWindow whose Groups[0] is a GroupVM. The cutoff used is the stored one and is
            // not recomputed.
            var temp = (((MainWindow)this.Owner).Groups[0] as GroupVM).ErrorColle.Where(p => p.CheckedTime >= currentKeepLog);
            foreach (var item in temp)
            {
                // This is the same flag and icon rewrite as in the constructor, applied again to
                // the shared records.
                item.NetworkError = item.StatusImage == "" ? "False" : "True";
                item.LampError = item.LampErrorImage == "" ? "False" : "True";
                item.FanError = item.FanErrorImage == "" ? "False" : "True";
                item.TemperatureError = item.TempErrorImage == "" ? "False" : "True";


                item.StatusImage = item.NetworkError == "True" ? "/LAN_icon_23/ic_error_connect_01.svg" : "";
                item.LampErrorImage = item.LampError == "True" ? "/LAN_icon_23/ic_error_lamp_01.svg" : "";
                item.FanErrorImage = item.FanError == "True" ? "/LAN_icon_23/ic_error_fan_01.svg" : "";
                item.TempErrorImage = item.TemperatureError == "True" ? "/LAN_icon_23/ic_error_temp_01.svg" : "";

                 ProjectorList.Add(item);
            }
            Btn_Refresh.IsEnabled = true;
        }

        private void Btn_Save_Click(object sender, RoutedEventArgs e)
        {
            if (_projectorList!=null && _projectorList.Count==0)
            {
                // An empty list only shows a localized message, and no file dialog opens.
                string str_EmptyRecord = (string)Application.Current.FindResource("str_EmptyRecord");
                MessageDialog.Show(str_EmptyRecord);
            }
            else
            {
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                // The default name is errorlist_ followed by the current local time, formatted by
                // CulturesHelper with "_" as the separator.
                dlg.FileName = "errorlist_" + CulturesHelper.GetLocalDateTimeFileNameFormat(DateTime.Now, "_");
                dlg.DefaultExt = ".csv";
                dlg.Filter = "Comma-Separated Values Files (*.csv)|*.csv";

                // Show save file dialog box
                Nullable<bool> result = dlg.ShowDialog();

                // Process save file dialog box results 
                if (result == true)
                {
                    string fileName = dlg.FileName;
                    if (fileName != "")
                    {
                        // Check Extension
                        string extension = System.IO.Path.GetExtension(dlg.FileName);
                        // Any other extension is kept and .csv is appended, so "log.txt" becomes
                        // "log.txt.csv"; the check ignores case, so "LOG.CSV" stays as it is.
                        if (extension.ToLower() != ".csv")
                        {
                            fileName = fileName + ".csv";
                        }

                        // Write Datagrid to File
                        List<object> data = new List<object>();
                        foreach (ErrorProjector item in _projectorList)
                        {
                            // Each row is an ExpandoObject whose property names become the CSV
                            // columns, in the order they are assigned. The flags are recomputed
                            // from the image fields rather than read from the flag properties.
                            dynamic exo = new System.Dynamic.ExpandoObject();
                            exo.DeviceName = item.Name;
                            exo.IP = item.IpAddress;
                            exo.Group = item.GroupName;
                            exo.TimeStamp = item.CheckedTimeText;
                            exo.NetworkError = item.StatusImage == "" ? "False" : "True";
                            exo.LampError = item.LampErrorImage == "" ? "False" : "True";
                            exo.FanError = item.FanErrorImage == "" ? "False" : "True";
                            exo.TemperatureError = item.TempErrorImage == "" ? "False" : "True";
                            data.Add(exo);
                        }


                        // Passing false overwrites any existing file, and Encoding.Unicode writes
                        // UTF-16 little-endian with a byte order mark.
                        using (var writer = new StreamWriter(fileName, false, Encoding.Unicode))
                        using (var csvWriter = new CsvHelper.CsvWriter(writer, System.Globalization.CultureInfo.InvariantCulture, false))
                        {
                            csvWriter.WriteRecords(data);
                            // The success message joins two localized resources with a space.
                            string str_Saved = (string)Application.Current.FindResource("str_Saved") + " " + (string)Application.Current.FindResource("str_Successfully");
                            MessageDialog.Show(str_Saved);
                        }
                    }
                }
            }
        }

        private void Btn_Delete_Click(object sender, RoutedEventArgs e)
        {
            Btn_Delete.IsEnabled = false;
            // Clearing both the shown list and the owner's first-group collection means a later
            // Refresh has nothing to show until new errors are added there.
            ProjectorList.Clear();
            (((MainWindow)this.Owner).Groups[0] as GroupVM).ErrorColle.Clear();
            Btn_Delete.IsEnabled = true;
        }

        private void LogPeriod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected index becomes the stored option, and the same day mapping as in the
            // constructor follows.
            currentKeepLogOption = LogPeriod.SelectedIndex.ToString();
            switch (currentKeepLogOption)
            {
                case "0":
                    currentKeepLog = DateTime.Now.AddDays(-15);
                    break;
                case "1":
                    currentKeepLog = DateTime.Now.AddDays(-30);
                    break;
                case "2":
                    currentKeepLog = DateTime.Now.AddDays(-60);
                    break;
                case "3":
                    currentKeepLog = DateTime.Now.AddDays(-90);
                    break;
            }

            XmlSerializer xs = new XmlSerializer(typeof(string));
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true,
            };
            // This overwrites the settings file with the new option as an indented XML string, so
            // the next window opens with this period.
            using (XmlWriter writer = XmlWriter.Create(FileName, settings))
            {
                xs.Serialize(writer, currentKeepLogOption);
            }
        }

        /// <summary>
        /// True after a maximize that came from the system rather than from BTN_WinMax, so that a
        /// later system restore knows to reset Tag.
        /// </summary>
        private bool _isSystemMaximized = false;
        private void On_Window_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                // Tag tracks the custom maximize state because maximizing via the button sets the
                // size directly instead of WindowState. A system maximize also keeps the bounds
                // to restore, and a system restore clears it.
                if ((WindowState)Tag != WindowState.Maximized)
                    OldBound = RestoreBounds;
                _isSystemMaximized = true;
                Tag = WindowState.Maximized;
            }
            else if (WindowState == WindowState.Normal && _isSystemMaximized)
            {
                // Only a restore from a system maximize resets Tag here; the button's restore path
                // sets Tag itself.
                _isSystemMaximized = false;
                Tag = WindowState.Normal;
            }
        }

        private void On_WinButton_Click(object sender, RoutedEventArgs e)
        {
            // One handler serves the three title-bar buttons and tells them apart by reference.
            Button button = (Button)sender;
            if (button == BTN_WinClose)
            {
                this.Close();
            }
            else if (button == BTN_WinMax)
            {
                if ((WindowState)Tag != WindowState.Maximized)
                {
                    // Saves the current bounds before ScreenHelper sizes the window to the
                    // maximum, and NoResize stops edge resizing while it stays maximized.
                    OldBound = this.RestoreBounds;
                    ScreenHelper.SetWindowMaxSize(this);
                    this.ResizeMode = ResizeMode.NoResize;
                    Tag = WindowState.Maximized;
                }
                else
                {
                    // Restores the saved bounds and resize mode. Setting WindowState to Normal
                    // also leaves a system maximize, and that raises the state handler, which
                    // clears _isSystemMaximized.
                    ScreenHelper.SetWindowRect(this, new Rect(OldBound.Left, OldBound.Top, OldBound.Width, OldBound.Height));
                    this.ResizeMode = OldResizeMode;
                    WindowState = WindowState.Normal;
                    Tag = WindowState.Normal;
                }
            }
            else if (button == BTN_WinMin)
            {
                WindowState = WindowState.Minimized;
            }
        }

        /// <summary>
        /// Set on the first move with the left button down; DragMove starts only on the next such
        /// move, and releasing the button resets the flag.
        /// </summary>
        private bool _isMouseDownOnMove = false;
        private void On_GD_TitleBar_MouseMove(object sender, MouseEventArgs e)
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
    }
}
