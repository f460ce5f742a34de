/*
 * Holds a dialog that collects a single line of broadcast text and reports through IsOKCancle
 * whether it was sent (true) or dismissed (false). The window is its own binding source, so CmdTxt
 * and its derived properties reach the XAML through RaisePropertyChanged. Typed input is limited
 * to a fixed set of printable ASCII characters, and any other non-ASCII text that gets in is
 * removed after each change.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Drawing;

namespace lanlaLia
{
    public partial class BroadcastMessageWindow : Window, INotifyPropertyChanged
    {
        private string _cmdtxt = "";
        public BroadcastMessageWindow()
        {
            // Set before InitializeComponent so bindings built while the XAML loads already
            // resolve against this window.
            DataContext = this;
            InitializeComponent();
            Analytics.TrackEvent("screen", new System.Collections.Generic.Dictionary<string, string> { { "name", "BroadcastMessageWindow.xaml" } });
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string CmdTxt
        {
            get { return _cmdtxt; }
            // CmdTxtEmpty and CmdTxtUnderlineColor are computed and have no setters, so this
            // setter must announce them for bound elements to refresh.
            set { _cmdtxt = value; RaisePropertyChanged("CmdTxtEmpty"); RaisePropertyChanged("CmdTxtUnderlineColor"); }
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            CultureInfo activeCulture = Properties.Settings.Default.DefaultCulture;
        }
        private void Btn_Send_Click(object sender, RoutedEventArgs e)
        {
            // An empty box leaves the window open and IsOKCancle unchanged.
            if (cmdtxt.Text == "")
                return;
            IsOKCancle = true;
            Close();
        }

        private void Btn_Send_Close(object sender, RoutedEventArgs e)
        {
            IsOKCancle = false;
            Close();
        }

        public bool CmdTxtEmpty
        {
            // Reads the backing field, so it follows the box only when the binding has pushed text
            // through the CmdTxt setter.
            get { return ((_cmdtxt.Length == 0) ? true : false); }
        }

        public bool CmdTxtFocus
        {
            get { return cmdtxt.IsFocused; }   
        }

        public SolidColorBrush CmdTxtUnderlineColor
        {
            get
            {
                // Focused gives the #415284 colour and unfocused gives #8A8D8F; only the RGB parts
                // are copied, so the brush is fully opaque.
                System.Drawing.Color color = cmdtxt.IsFocused ? ColorTranslator.FromHtml("#415284") : ColorTranslator.FromHtml("#8A8D8F");

                SolidColorBrush Ret = new SolidColorBrush(System.Windows.Media.Color.FromRgb(color.R, color.G, color.B));
                return Ret;
            }

        }

        public bool IsOKCancle { get; set; }

        void BlockAltCtrlWin(object sender, KeyEventArgs e)
        {
            // Compares the whole modifier set, so Alt alone or Windows alone is swallowed, while
            // combinations such as Ctrl+Alt fall through to default.
            switch (e.KeyboardDevice.Modifiers)
            {
                case ModifierKeys.Alt:
                case ModifierKeys.Windows:
                    e.Handled = true;
                    break;
                default:
                    break;
            }
        }

        void WhitelistCheck(object sender, TextCompositionEventArgs e)
        {
            string whitelist = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz `1234567890-=[]\\;',./~!@#$%^&*()_+{}|:\"<>?";
            // IndexOf searches for a substring, so a composition of several characters passes only
            // when it appears in that exact order inside the whitelist.
            if (whitelist.IndexOf(e.Text) == -1)
                e.Handled = true;
        }

        private void CmdTxtChangeFocus(object sender, RoutedEventArgs e)
        {
            RaisePropertyChanged("CmdTxtUnderlineColor");
        }

        private void On_cmdtxt_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            string t = cmdtxt.Text;
            // Any run of characters above U+007F is removed, for example "héllo" becomes "hllo".
            cmdtxt.Text = System.Text.RegularExpressions.Regex.Replace(t, @"[^\u0000-\u007F]+", string.Empty);
        }
    }
}
