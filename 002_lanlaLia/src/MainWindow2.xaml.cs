using Microsoft.Win32;
using lanlaLia.View;
using lanlaLia.View.Component;
using lanlaLia.ViewModel;
using Serilog;
using Serilog.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;
using lanlaLia.Model;
using System.Threading;
using System.Security.Cryptography;
using Microsoft.Web.WebView2.Core;
using Image = System.Windows.Controls.Image;
using Application = System.Windows.Application;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using CsvHelper;
using CsvHelper.Configuration;
using lanlaLia.Tool;
using lanlaLia.UIClass;
using Flurl.Http;
using Serilog.Events;
using lanlaLia.Interface;

namespace lanlaLia
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow2 : Window
	{
		private const string FileNameV3 = "SavedLoanV3.bin";
		private const string FileName = "SavedLoanV4.bin";
		//for settingview, load form to md
		private const string settingsFileName = "mcsSettings.xml";
		private const string ErrorsettingsFileName = "mcsSettings.Error.xml";
		private const string LangSettingsFileName = "mcsSettings.Lang.xml";
		private const string ErrorFileName = "Error.SavedLoanV4.bin";

		/// <summary>
		/// The number of frames rendered in the "Rendering" event after the main window content is rendered.
		/// </summary>
		private const int RenderedFrameCountBeforeCloseLoading = 2;

		/// <summary>
		/// The number of milliseconds to keep the loading dialog visible after the rendering event reaches the render-complete threshold.
		/// If there is additional remaining setup work after rendering, the loading dialog stays active during that tail period.
		/// </summary>
		private const int LoadingKeepAliveAfterRenderedMs = 500;

		/// <summary>
		/// The threshold in milliseconds for logging a rendering stall.
		/// When the gap between rendering passes exceeds this threshold, a log record is written.
		/// </summary>
		private const int RenderingGapLogThresholdMs = 150;

		/// <summary>
		/// The duration in milliseconds to continue monitoring render passes after
		/// the main window content is rendered because setup can finish during the tail-end work.
		/// </summary>
		private const int RenderingWatchDurationMs = 10000;

		private MainVM _mainVM;

		/// <summary>
		/// The number of frames rendered in the "Rendering" event since the main window content was rendered.
		/// </summary>
		private int _renderedFrameCount;

		/// <summary>
		/// The time when the "ContentRendered" event was fired.
		/// </summary>
		private DateTime _contentRenderedTime;

		private bool _isLoadingDlgClosed;
		private System.DateTime _lastRenderingTime;

		/// <summary>
		/// Registers itself as the application's main window before the view model is touched, so
		/// anything that looks up the main window during settings or device loading finds this
		/// instance.
		/// </summary>
		public MainWindow2()
		{
			Application.Current.MainWindow = this;

			_mainVM = GlobalControl.MainViewModel;
			_mainVM.MainOwner = this;
			// Settings and saved devices are loaded, and groups converted to group tags, before
			// InitializeComponent, so the views built from XAML bind to data that is already in
			// place.
			_mainVM.LoadSettings();
			_mainVM.LoadBinFile();
			_mainVM.ConvertGroupToGroupTag();
			
			InitializeComponent();

			this.DataContext = _mainVM;

			// One button per supported culture; the button text is the key later passed back to
			// CulturesHelper.getCulture, so it must stay the culture's display string.
			foreach (string info in CulturesHelper.SupportedCultures)
			{
				Button Btn = new Button();
				Btn.Content = info;
				Btn.Click += On_Lang_Clcik;
				this.SP_Lang.Children.Add(Btn);
			}

			_mainVM.OpenProtectorProcess();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			WriteLog(nameof(Window_Loaded), "The main window is loaded.");

			// Startup dialogs run off the UI thread after a one-second wait so the first frames
			// can draw before license, version, announcement and password prompts appear.
			_ = Task.Factory.StartNew(() =>
			{
				SpinWait.SpinUntil(() => false, 1000);

				LicenseExpiredDialog.ShowIfNeeded(this);

				_mainVM.VersionCheck();
				_ = _mainVM.ShowAnnouncementDialog();
				_mainVM.ShowNotificationTraiExtensionDialog();
				_mainVM.StartCheckOAM();
				if (!AppPasswordManager.Instance.IsSet)
				{
					ProtectAppDialog.Show(this);
				}
			});

			// The sign-in at start leaves the OMSC custom command lists to here, with the user's
			// settings loaded (MainVM.LoadSettings shows a newer general list when it is saved).
			if (!AccountManager.Instance.IsLocalMode && AccountManager.Instance.IsLoginOAM)
			{
				LoginOamDialog.DownloadCustomCommandLists();
			}

			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary.Add("Data", (string)Application.Current.FindResource("str_VersionCode"));
			Analytics.WriteEvent(AnalyticsEvents.MainWnd_Loaded, dictionary);

			_mainVM.OpenHybridGatewayProcess(auto_open: false);

			//for close app, child window close too
			var helper = new WindowInteropHelper(this);
			// The handle exists once Loaded fires, so the hook can be attached here; WndProc then
			// sees system-menu and taskbar close requests.
			HwndSource main = HwndSource.FromHwnd(helper.Handle);
			main.AddHook(WndProc);

		}

		private void Window_ContentRendered(object sender, EventArgs e)
		{
			WriteLog(nameof(Window_ContentRendered), "The main window content is rendered.");

			_contentRenderedTime = DateTime.Now;
			_lastRenderingTime = _contentRenderedTime;

			// The "Rendering" event is fired directly by the main UI thread after each frame is submitted.
			// Then "CloseLoadingDialogIfRendered" and "WatchRenderingGap" are also executed in the main UI thread via the event handler.
			// "ContentRendered" is fired outside of the event handler for "Rendering" and after the frame is rendered.
			CompositionTarget.Rendering += On_CompositionTarget_Rendering;
		}

		/// <summary>
		/// Runs once per frame while subscribed: it counts frames, closes the splash once, and logs
		/// stalls until the watch period ends.
		/// </summary>
		private void On_CompositionTarget_Rendering(object sender, EventArgs e)
		{
			_renderedFrameCount++;

			CloseLoadingDialogIfRendered();
			WatchRenderingGap();
		}

		private void CloseLoadingDialogIfRendered()
		{
			// The splash closes only after at least 2 frames and 500 ms after ContentRendered,
			// e.g. frames 1 to 30 within 400 ms keep it open and the first frame at or after 500
			// ms closes it.
			if (_isLoadingDlgClosed || _renderedFrameCount < RenderedFrameCountBeforeCloseLoading)
			{
				return;
			}

			var renderedElapsedMs = (DateTime.Now - _contentRenderedTime).TotalMilliseconds;
			if (renderedElapsedMs < LoadingKeepAliveAfterRenderedMs)
			{
				return;
			}

			// Set first so later frames skip this block; briefly making the window Topmost brings
			// it in front of the closing splash without leaving it pinned on top.
			_isLoadingDlgClosed = true;
			Topmost = true;
			Activate();
			Topmost = false;
			ScreenHelper.CloseLoadingDialog();
			StartupWindow.CloseAfterLaunch();
			WriteLog(nameof(CloseLoadingDialogIfRendered), $"Close the loading dialog and the startup window, frames:{_renderedFrameCount}.");
		}

		private void WatchRenderingGap()
		{
			var now = DateTime.Now;
			// The first gap is measured from ContentRendered, so a slow first frame is logged as a
			// stall too.
			var renderingGapMs = (now - _lastRenderingTime).TotalMilliseconds;
			_lastRenderingTime = now;

			if (renderingGapMs > RenderingGapLogThresholdMs)
			{
				WriteLog(nameof(WatchRenderingGap), $"Rendering stalled for {renderingGapMs:F0} ms, frame:{_renderedFrameCount}.");
			}

			var renderWatchElapsedMs = (now - _contentRenderedTime).TotalMilliseconds;
			// Watching stops 10 s after ContentRendered; unsubscribing here also ends splash
			// checks, which is fine because the splash closes at 500 ms.
			if (renderWatchElapsedMs < RenderingWatchDurationMs)
			{
				return;
			}

			CompositionTarget.Rendering -= On_CompositionTarget_Rendering;
			WriteLog(nameof(WatchRenderingGap), $"Stop watching, frames:{_renderedFrameCount}.");
		}

		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg == 0x112) //WM_SYSCOMMAND
			{
				const int SC_CLOSE = 0xF060;
				if (wParam.ToInt32() == SC_CLOSE)
				{
					// The most recently opened window is taken as the one in front; if that is a
					// child window, the whole main window is closed and the message marked
					// handled.
					Window currentWindow = Application.Current.Windows[Application.Current.Windows.Count - 1];

					if (currentWindow != this)
					{
						string log = "Window is being closed from the taskbar.";
						SingletonCmd.Instance.BroadcastMsg("<" + CommandFromEnumerator.TypeEnum.Monitor.ToString().ToUpper() + "> [WndProc]:" + log);

						Close();
						handled = true;
					}
				}
			}
			return IntPtr.Zero;
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			// Settings and the error log are saved before CloseApplication, since that call may
			// end the process.
			_mainVM.SaveSetting();
			_mainVM.SaveErrorLog();
			_mainVM.CloseApplication(false);

		}

		private void On_WinBtn_PreviewCloseClick(Button sender, RoutedEventArgs e)
		{
			if (sender != null)
			{
				_mainVM.CloseApplication(false);
			}
		}

		private void BTN_Account_Click(object sender, RoutedEventArgs e)
		{
			if (sender == null) return;

			Button btn = sender as Button;
			if (btn == null) return;

			var popupMenu = btn.Tag as Popup;
			if (popupMenu == null) return;

			popupMenu.IsOpen = !popupMenu.IsOpen;
		}

		private void BTN_UserManual_Click(object sender, RoutedEventArgs e)
		{
			_mainVM.OpenUsermanual();
		}

		private void On_Lang_Clcik(object sender, RoutedEventArgs e)
		{
			this.POP_Lang.IsOpen = false;

			// Content holds the culture's display string set in the constructor, which getCulture
			// maps back to a culture name.
			Button clickedBtn = (Button)sender;
			var clickInfo = CulturesHelper.getCulture((string)clickedBtn.Content);
			string culture = clickInfo.Name;

			//choose language
			CulturesHelper.LoadCultureByString(culture);

			// update protector status & ect
			foreach (DeviceVM m in _mainVM.ProjectorList)
			{
				m.UpdateActiveFocusStatusText();
			}

			//save language
			XmlSerializer _serializerlang = new XmlSerializer(typeof(string));
			XmlWriterSettings settingslang = new XmlWriterSettings { Indent = true };
			using (XmlWriter writerlang = XmlWriter.Create(LangSettingsFileName, settingslang))
			{
				_serializerlang.Serialize(writerlang, culture);
			}
			_mainVM.UpdateMultiLanguage();

		}

		private void BTN_Settings_Click(object sender, RoutedEventArgs e)
		{

			Analytics.WriteEvent(AnalyticsEvents.MainWnd_Settings);
			this.POP_Account.IsOpen = false;
			_mainVM.IsSettingsViewChecked = true;
		}

		private void BTN_ContactUs_Click(object sender, RoutedEventArgs e)
		{
			this.POP_Account.IsOpen = false;
			ContactUsDialog.Show(null);
		}

		private void BTN_Login_Click(object sender, RoutedEventArgs e)
		{
			this.POP_Account.IsOpen = false;
			_mainVM.SignInByOam();
		}

		private void BTN_Logout_Click(object sender, RoutedEventArgs e)
		{
			Analytics.WriteEvent(AnalyticsEvents.MainWnd_Logout);
			this.POP_Account.IsOpen = false;
			// In local mode there is no online session, so only the application is closed;
			// otherwise the account is logged out first.
			if (!AccountManager.Instance.IsLocalMode)
			{
				AccountManager.OAMControl.Logout();
			}
			_mainVM.CloseApplication(true);
		}

		private void BTN_HybridGateway_Click(object sender, RoutedEventArgs e)
		{
			_mainVM.OpenHybridGatewayProcess(auto_open: true);
		}

		private void BTN_VisualSuite_Click(object sender, RoutedEventArgs e)
		{
			_mainVM.OpenVisualSuite();
		}

		private static void WriteLog(string method, string log) => SingletonCmd.Instance.BroadcastMsg($"<MONITOR> <{nameof(MainWindow2)}> [{method}]:{log}");

	}

	internal class OMWAppVersionDetail
	{
		public string current_version { get; set; }
		public string major_version { get; set; }
		public string major_update { get; set; }
		public string open_url { get; set; }
	}

	internal class OMWAppVersion
	{
		public OMWAppVersionDetail ios { get; set; }
		public OMWAppVersionDetail windows { get; set; }
		public OMWAppVersionDetail android { get; set; }
		public OMWAppVersionDetail windows_oam { get; set; }
	}

	internal class VersionCheckInfo
	{
		public string date { get; set; }
	}
}
