/*
 * Shows projector error records checked within a chosen retention window of 15, 30, 60 or 90 days,
 * and can refresh, delete or export them to CSV. The retention choice is kept as its index string
 * in an XML settings file, read in the constructor and rewritten on every selection change, and
 * both places turn it into the cutoff date currentKeepLog. The constructor and Refresh copy
 * qualifying records into ProjectorList and set four "True"/"False" error flags from whether each
 * image string is empty. Refresh and Delete go through the owner window's first group, so Owner
 * must be a MainWindow.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CsvHelper;
using Microsoft.Win32;
using System.Windows.Media.Animation;
using System.Xml;
using System.Xml.Serialization;
using System.Dynamic;

namespace lanlaLia
{
    public partial class ErrorListWindow : Window
    {
        /// <summary>
        /// Relative path, so the settings file resolves against the process working directory.
        /// </summary>
        const string FileName = "mcsSettings.Error.xml";

        /// <summary>
        /// Adding to or clearing this collection notifies the bound view; records are held by
        /// reference, not copied.
        /// </summary>
        private ObservableCollection<ErrorProjector> _projectorList = new ObservableCollection<ErrorProjector>();
        public ObservableCollection<ErrorProjector> ProjectorList { get { return _projectorList; } }

        private string currentKeepLogOption = "0";//0=15 Days 1=30 Days 2=60 Days 3=90 Days
        /// <summary>
        /// Records whose CheckedTime is earlier than this are left out of the list.
        /// </summary>
        private DateTime currentKeepLog = DateTime.Now;
        public ErrorListWindow(ObservableCollection<ErrorProjector> errorlist)
        {
            // Set before InitializeComponent so bindings to ProjectorList resolve when the XAML
            // loads.
            DataContext = this;
            this.InitializeComponent();

            if (File.Exists(FileName))
            {
                // The settings file holds one serialized string, the option index.
                XmlSerializer deserializer = new XmlSerializer(typeof(String));
                using (XmlReader xmlReader = XmlReader.Create(FileName))
                {
                    currentKeepLogOption = (string)deserializer.Deserialize(xmlReader);
                }
            }
            LogPeriod.SelectedIndex = int.Parse(currentKeepLogOption);

            // Example: option "2" gives now minus 60 days, so a record checked 45 days ago is kept
            // and one checked 61 days ago is dropped; any other value leaves the cutoff at
            // construction time.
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
            if (errorlist != null)
            {
                // Records are added by reference, so the flag assignments below also change the
                // objects in the caller's collection.
                var query = errorlist.Where(p => p.CheckedTime >= currentKeepLog);

                foreach (var p in query)
                {
                    // An empty image string means no error of that kind.
                    p.NetworkError = p.StatusImage == "" ? "False" : "True";
                    p.LampError = p.LampErrorImage == "" ? "False" : "True";
                    p.FanError = p.FanErrorImage == "" ? "False" : "True";
                    p.TemperatureError = p.TempErrorImage == "" ? "False" : "True";

                    ProjectorList.Add(p);
                }
            }

            Analytics.TrackEvent("screen", new Dictionary<string, string> { { "name", "ErrorListWindow.xaml" } });
        }

        private void LogPeriod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index -1 becomes "-1", which matches no case below, so the cutoff stays as it was
            // but "-1" is still saved.
            currentKeepLogOption = LogPeriod.SelectedIndex.ToString();

            // Only the cutoff changes here; the shown list is not refiltered until Refresh is
            // pressed.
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

            //Serialized
            XmlSerializer serializer = new XmlSerializer(typeof(string));
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // Overwrites the settings file each time, so the latest choice is the one read next
            // time the window opens.
            using (XmlWriter xmlWriter = XmlWriter.Create(FileName, settings))
            {
                serializer.Serialize(xmlWriter, currentKeepLogOption);
            }
        }

        private void Btn_Refresh_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled while the list is rebuilt.
            Btn_Refresh.IsEnabled = false;
            ProjectorList.Clear();
            // Reads the live ErrorColle of the owner's first group rather than the list passed to
            // the constructor, so records added since opening appear.
            var query = ((Owner as MainWindow).Groups[0] as ViewModel.GroupVM).ErrorColle.Where(p => p.CheckedTime >= currentKeepLog);
            foreach (var p in query)
            {
                p.NetworkError = p.StatusImage == "" ? "False" : "True";
                p.LampError = p.LampErrorImage == "" ? "False" : "True";
                p.FanError = p.FanErrorImage == "" ? "False" : "True";
                p.TemperatureError = p.TempErrorImage == "" ? "False" : "True";

                ProjectorList.Add(p);
            }
            Btn_Refresh.IsEnabled = true;
        }

        private void Btn_Delete_Click(object sender, RoutedEventArgs e)
        {
            Btn_Delete.IsEnabled = false;
            // Clears the owner's source collection as well, so deleted records do not come back on
            // a later Refresh.
            ProjectorList.Clear();
            ((Owner as MainWindow).Groups[0] as ViewModel.GroupVM).ErrorColle.Clear();
            Btn_Delete.IsEnabled = true;
        }

        private void Btn_Save_Click(object sender, RoutedEventArgs e)
        {
            // Only an empty list shows the message; any other case goes on to the export.
            if (_projectorList != null && _projectorList.Count == 0)
            {
                MessageBox.Show("Empty record.", "ProService", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                SaveFileDialog dlg = new SaveFileDialog()
                {
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    FileName = "errorlist_" + DateTime.Now.ToString("dd_MM_yyy"),
                    DefaultExt = ".csv",
                    Filter = "Comma-Separated Values Files (*.csv)|*.csv"
                };

                if (dlg.ShowDialog() == true)
                {
                    string filename = dlg.FileName;
                    if (filename != "")
                    {
                        string ext = System.IO.Path.GetExtension(dlg.FileName);
                        // Any other extension gets ".csv" appended, so "log.txt" becomes
                        // "log.txt.csv".
                        if (ext.ToLower() != ".csv")
                        {
                            filename += ".csv";
                        }
                        // ExpandoObject rows let CsvHelper take the header names from the member
                        // names, in the order they are assigned below.
                        List<dynamic> ListLog = new List<dynamic>();
                        foreach (ErrorProjector p in this._projectorList)
                        {
                            dynamic data = new ExpandoObject();
                            data.DeviceName = p.Name;
                            data.IP = p.IpAddress;
                            data.Group = p.GroupName;
                            data.TimeStamp = p.CheckedTime;
                            // Flags are computed again from the image strings rather than read
                            // from the record's flag properties.
                            data.NetworkError = p.StatusImage == "" ? "False" : "True";
                            data.LampError = p.LampErrorImage == "" ? "False" : "True";
                            data.FanError = p.FanErrorImage == "" ? "False" : "True";
                            data.TemperatureError = p.TempErrorImage == "" ? "False" : "True";
                            ListLog.Add(data);
                        }

                        // StreamWriter replaces any existing file of that name.
                        using (var writer = new StreamWriter(filename))
                        using (var csv = new CsvWriter(writer, System.Globalization.CultureInfo.InvariantCulture, false))
                        {
                            csv.WriteRecords(ListLog);
                            // Message text is built from two application resource strings.
                            string strMsg = (string)Application.Current.FindResource("str_Saved") + " " + (string)Application.Current.FindResource("str_Successfully");
                            MessageBox.Show(strMsg, "ProService", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            }
        }

    }
}
