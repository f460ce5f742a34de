/*
 * Settings dialog for choosing the UI language. On load it shows the saved culture's full name,
 * and each later selection loads the new culture and then refreshes the owning MainWindow: device
 * status text, main panel selection, the default group name and auto-sized grid columns. On
 * closing, the last chosen culture name, if there is one, is written as an XML string to a
 * relative file. Owner must be a MainWindow, because every refresh casts it.
 */
using lanlaLia.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using System.Xml.Serialization;
using Application = System.Windows.Application;

namespace lanlaLia
{
    /// <summary>
    /// SettingsWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Only the first SelectionChanged is ignored; every later change applies a language.
        /// </summary>
        private bool IsFirstLoaded = true;
        /// <summary>
        /// Stays empty until the user picks a language; OnClosing writes nothing while it is empty.
        /// </summary>
        private string lang = "";

        public SettingsWindow()
        {
            InitializeComponent();
            Analytics.TrackEvent("screen", new Dictionary<string, string>()
            {
                { "name", "SettingsWindow.xaml" },
            });
        }


        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            CultureInfo culture = Properties.Settings.Default.DefaultCulture;

            selectLanguage.Text = lanlaLia.UIClass.CulturesHelper.getCultureFullName(culture.Name);
        }
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsFirstLoaded == true)
            {
                IsFirstLoaded = false;
                return;
            }

            // 仍然需要对主窗口数据进行修改
            ComboBox cmb = (ComboBox)sender;

            // Turns the selected display name into a culture name such as "en-US" and loads it.
            lang = lanlaLia.UIClass.CulturesHelper.getCulture(cmb.SelectedItem as string).Name;
            lanlaLia.UIClass.CulturesHelper.LoadCultureByString(lang);

            // Read after the new culture is loaded, so this is the new language's word for All.
            string lang_all = (string)Application.Current.FindResource("str_All");
            string lang_global = (((MainWindow)this.Owner).Groups[0] as GroupVM).Name;
            // Built-in translations of "All". Only a first group whose name matches one of them is
            // renamed, so a group the user renamed keeps its name.
            List<string> inner_lang_list = new List<string>()
            {
                "All",//en-US
                "全部",//zh-TW
                "Alles",//de-DE
                "Tout",//fr-FR
                "Tutti",//it-IT
                "Todas",//pt-PT
                "全部",//zh-CN
                "모두",//ko-KR
                "Todos",//es-ES
                "Alle",//nl-NL
                "Все"//ru-RU
            };

            foreach (DeviceVM device in ((MainWindow)this.Owner).ProjectorList)
            {
                device.UpdateActiveFocusStatusText();
            }

            // Setting the selection to null and back makes the main panel re-evaluate it, so its
            // content picks up the new language.
            var temp = ((MainWindow)this.Owner).CMB_MainPanel.SelectedItem;
            ((MainWindow)this.Owner).CMB_MainPanel.SelectedItem = null;
            ((MainWindow)this.Owner).CMB_MainPanel.SelectedItem = temp;

            // 如果群組名稱仍是預設的 All，改為新語言的名稱
            if (inner_lang_list.Contains(lang_global)) (((MainWindow)this.Owner).Groups[0] as GroupVM).Name = lang_all;

            FitDataGridHeaderToContent();
        }

        private void NumberOnly(object sender, KeyEventArgs e)
        {
            // 避免输入非数字的字符
            if (((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                || e.Key == Key.Tab || e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Left) || (e.Key == Key.Right))
            {
                // 備用鍵盤的話 ModifierKeys 會有值
                if (e.KeyboardDevice.Modifiers != 0)
                {
                    e.Handled = true;
                }
            }
            else
            {
                e.Handled = true;
            }
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            if(lang == "") return;

            // Writes <string>…</string> to FileName, overwriting any earlier file; the relative
            // name resolves against the process's current directory.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(string));
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true };
            using (XmlWriter writer = XmlWriter.Create(FileName, settings))
            {
                xmlSerializer.Serialize(writer, lang);
            }
        }

        private void On_BTN_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void FitDataGridHeaderToContent()
        {
            foreach (var column in ((MainWindow)this.Owner).monitorGrid.Columns)
            {
                // Only Auto-width columns are touched. Switching to SizeToHeader and back to Auto
                // makes them recompute their width for the new header text.
                if (!column.Width.IsAuto) continue;
                // Set column width to the width of its header
                column.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToHeader);

                // Reset column width to auto
                column.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
            }
        }

        private const string FileName = "mcsSettings.Lang.xml";
    }
}
