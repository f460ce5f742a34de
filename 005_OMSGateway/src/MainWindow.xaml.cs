/*
 * Hosts the gateway's main window bound to the shared MainWindowVM, and takes runtime commands
 * from standard input. When the startup arguments request taskbar mode, it creates a tray icon,
 * starts hidden, and replaces the close button with hide-plus-balloon. A looping task reads
 * console lines and applies visibility, language or close commands. Visibility changes and
 * shutdown are queued on the dispatcher, so they can be triggered from the loop, the tray menu or
 * the UI. F1 opens the about dialog.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using OMSGateway.Model;
using OMSGateway.Model.Utility;
using OMSGateway.View.ViewModel;

using Mivatix.Utility.Model;
using Mivatix.Utility.Model.GAUpload;
using Mivatix.Utility.Model.Utility;

using Serilog;

namespace OMSGateway
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Properties and Const

        private ILogger Logger { get; set; }
        private MainWindowVM VM { get; set; }

        #endregion

        #region Init
        /// <summary>
        /// MainWindowInit must run before TheMainWindowVM is read, since the view model is taken
        /// from GlobalInstance right after.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            GlobalInstance.I.MainWindowInit(this);

            Logger = GlobalInstance.I.CreateLogger("MainWindow");
            VM = GlobalInstance.I.TheMainWindowVM;
            DataContext = VM;

            // Set during App startup when the hide argument was passed.
            if (GlobalInstance.I.TheArgSettings.InitTaskbarMode)
            {
                GlobalInstance.I.TheNotifyIcon = CreateNotifyIcon();
                SwitchWindowVisibility(false);

                // In taskbar mode, closing only hides the window and shows a one-second balloon;
                // the process keeps running.
                winBtns.SetNewCloseEvent(() =>
                {
                    SwitchWindowVisibility(false);
                    GlobalInstance.I.TheNotifyIcon.ShowBalloonTip(
                        1000,
                        LangRescHelper.Get(LangRescTag.lang_Msg_title),
                        LangRescHelper.CusConcat(LangRescTag.lang_main_hybrid_gateway, LangRescTagSuffix.lang_msg_1_notify_balloon_tip_background),
                        System.Windows.Forms.ToolTipIcon.Info);
                });
            }

            #region Task

            // The loop's condition always returns true, and its body blocks on Console.ReadLine,
            // so the task waits for input between iterations; the last delegate supplies 500 as
            // the loop's timing value.
            GlobalInstance.I.TheTaskManager.AddTaskLoop(
                "ConsoleCommand", (elapsed) => true,
                (logger) =>
                {
                    ProcessCommandLineTask();
                },
                () => 500);

            #endregion
        }

        private static void StartLoop()
        {
        }

        /// <summary>
        /// Both "open" and double-click restore the window, while "exit" runs the full exit path.
        /// The icon is loaded from the application's pack resources.
        /// </summary>
        private System.Windows.Forms.NotifyIcon CreateNotifyIcon()
        {
            var menu = new System.Windows.Forms.ContextMenuStrip();
            menu.Items.Add(
                LangRescHelper.Get(LangRescTag.lang_menu_open),
                null, (_, _) =>
                {
                    SwitchWindowVisibility(true);
                });
            menu.Items.Add(
                LangRescHelper.Get(LangRescTag.lang_menu_exit),
                null, (_, _) =>
                {
                    ExitWindow("Notify");
                });

            var result = new System.Windows.Forms.NotifyIcon()
            {
                Visible = true,
                Icon = new System.Drawing.Icon(
                    Application.GetResourceStream(
                        new Uri("pack://application:,,,/Images/icons/favicon.ico")).Stream),
                Text = LangRescHelper.Get(LangRescTag.lang_main_hybrid_gateway),
                ContextMenuStrip = menu,
            };
            result.DoubleClick += (_, _) =>
            {
                SwitchWindowVisibility(true);
            };

            return result;
        }

        /// <summary>
        /// Queued with BeginInvoke, so it is callable from non-UI threads and returns before the
        /// change is applied. A minimized window is restored first. Topmost is set briefly around
        /// Activate to bring the window to the front, and whether activation succeeded is logged.
        /// </summary>
        public void SwitchWindowVisibility(bool isShow)
        {
            Dispatcher.BeginInvoke(() =>
            {
                Logger.Information("SwitchWindowVisibility: isShow:{IsShow}, state:{State}, visibility:{Visible}", isShow, WindowState, Visibility);

                if (isShow && WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                    SystemCommands.RestoreWindow(this);
                }
                Visibility = isShow ? Visibility.Visible : Visibility.Hidden;
                ShowInTaskbar = isShow;

                if (isShow)
                {
                    this.Topmost = true;
                    bool ret = this.Activate();
                    this.Topmost = false;
                    Logger.Information("SwitchWindowVisibility: activated:{IsActivated}", ret);
                }
            });
        }

        #endregion


        #region Action

        /// <summary>
        /// Shutdown is queued on the dispatcher so this works from the console loop and tray
        /// callbacks. Shutdown also raises App's Exit event, whose handler writes its own exit
        /// analytics.
        /// </summary>
        private static void ExitWindow(string tag)
        {
            GlobalInstance.I.WriteAnalyticsEvent(AnalyticsEvents.AppClose_EnterAppExit, tag);
            GlobalInstance.I.WriteAnalyticsEvent(AnalyticsEvents.AppClose_ExitAppForProgramDuration, TimeSpanHelper.ToString(App.ProgramDuration));
            Task.Factory.StartNew(async () =>
            {
                await Task.Delay(1000);
                GlobalInstance.I.TheAnalytics.StopUploader();
            });

            if (GlobalInstance.I.TheNotifyIcon != null)
            {
                GlobalInstance.I.TheNotifyIcon.Visible = false;
                GlobalInstance.I.TheNotifyIcon.Dispose();
            }

            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                Application.Current.Shutdown();
            });
        }

        #region Event Handler

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            StartLoop();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
        }


        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            CusKeyDown(e);
        }

        #endregion


        /// <summary>
        /// F1 opens the about dialog capped at the window height minus 40, e.g. 700 gives 660. The
        /// debug hook runs for every key.
        /// </summary>
        private void CusKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                GlobalInstance.I.WriteAnalyticsEvent(AnalyticsEvents.OpenAboutPage);
                var aboutPage = new View.Component.PageElement.AboutPage()
                {
                    DataContext = new View.Component.PageElement.AboutPageVM(
                        GlobalInstance.I.TheUserSettingsVM, GlobalInstance.I.TheRegistryVM)
                };
                DialogHelper.ShowDialog(GlobalInstance.I.TheMainWindowVM, aboutPage, maxHeight: this.Height - 40);
            }

            Debug_CusKeyDown(e);
        }

        #endregion


        #region Task

        /// <summary>
        /// A null line, which ReadLine returns at end of input, ends this iteration quietly. For
        /// visibility, only the exact show string shows the window; any other value hides it. For
        /// language, the culture is set before ResetCulture, which reads CurrentCultureName.
        /// </summary>
        private void ProcessCommandLineTask()
        {
            var argResult = Console.ReadLine();
            if (argResult == null)
            {
                return;
            }
            Logger.Information("Receive: " + argResult);

            var parseResult = HybridGatewayCommandLineHelper.TryParse(argResult);
            foreach (var key in parseResult.Keys)
            {
                switch (key)
                {
                    case HybridGatewayCommandLineEnum.CmdKey_Visibility:
                        var v = parseResult[key];
                        SwitchWindowVisibility(v == HybridGatewayCommandLineHelper.GetString(HybridGatewayCommandLineEnum.Arg_Show));
                        break;
                    case HybridGatewayCommandLineEnum.CmdKey_Language:
                        var lang = parseResult[key];
                        GlobalInstance.I.TheUserSettingsVM.SetCurrentCulture(new List<string>() { lang });
                        GlobalInstance.I.LangHelper.ResetCulture(Application.Current.Resources.MergedDictionaries, GlobalInstance.I.TheUserSettingsVM.CurrentCultureName);
                        break;
                    case HybridGatewayCommandLineEnum.CmdKey_Close:
                        ExitWindow("Command");
                        break;
                }
            }
        }

        #endregion

        #region Debug

        /// <summary>
        /// The Conditional attribute removes calls to this method from builds without the DEBUG
        /// symbol.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private static void Debug_CusKeyDown(KeyEventArgs e)
        {

        }

        #endregion
    }
}
