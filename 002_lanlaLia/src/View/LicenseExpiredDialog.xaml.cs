/*
 * Shows a one-time notice when the account's trial has expired, with the expiry date in bold
 * inside a localized hint. ShowIfNeeded reads the license state from AccountManager and keeps a
 * stored "notice shown" flag in SettingsManager, so the dialog appears once per expiration. It
 * then opens the window on the UI dispatcher behind a mask. The constructor reads the expiry date
 * again and passes it with the hint to SetMessage, which splits the hint around a date
 * placeholder. Each decision is logged through WriteLog.
 */
using lanlaLia.Model;
using lanlaLia.OAM;
using lanlaLia.Tool;
using lanlaLia.ViewModel;
using System;
using System.Linq;
using System.Security.Policy;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace lanlaLia.View
{
    /// <summary>
    /// Advanced trial/license expired dialog
    /// </summary>
    public partial class LicenseExpiredDialog : Window
    {
        /// <summary>
        /// May be called from a non-UI thread, since the window is only created inside the
        /// dispatcher call. It returns without a dialog in local mode, when the trial is not
        /// expired, or when the flag says the notice was already shown.
        /// </summary>
        public static void ShowIfNeeded(
            Window? owner = null)
        {
            if (AccountManager.Instance.IsLocalMode)
            {
                WriteLog(
                    method: "ShowIfNeeded",
                    log: $"Skipped login, no license to check.");
                return;
            }

            var licenseData = AccountManager.OAMControl.CurrentLicenseInformation?.data;
            var expiryText = licenseData?.expiryDate ?? "(null)";
            if (AccountManager.OAMControl.IsTrialExpired == false)
            {
                WriteLog(
                    method: "ShowIfNeeded",
                    log: $"Not a trial expiration (isActive:{licenseData?.isActive?.ToString() ?? "(null)"}, plan:{licenseData?.plan ?? "(null)"}, expiry date:{expiryText}), skip the notice.");

                // For live notify the expiration to users, reuse the same flag
                // to reset the state once new or no expiration is detected.
                SettingsManager.Instance.SaveLicenseExpiredNoticeShown(false);
                return;
            }

            // This version does not support enterprise plan, only enterprise network
            // can set { isActive: null, plan: null, expiryDate: null } info in trial.

            // Trial or License is expired, check if the notice was shown before.
            if (SettingsManager.Instance.GetLicenseExpiredNoticeShown())
            {
                WriteLog(
                    method: "ShowIfNeeded",
                    log: $"License expired on {expiryText}, the notice was shown before.");

                // No need to shown it again
                return;
            }

            WriteLog(
                method: "ShowIfNeeded",
                log: $"Trial expired on {expiryText}, show the notice.");

            // The flag is stored before the dialog opens, so any later call returns at the check
            // above until a non-expired state resets the flag to false.
            SettingsManager.Instance.SaveLicenseExpiredNoticeShown(true);

            Application.Current.Dispatcher.Invoke(() =>
            {
                var wnd = new LicenseExpiredDialog()
                {
                    Owner = owner ?? GetLastWindow(),
                };

                DialogMask.ShowDialogWithMask(wnd);
            });
        }

        /// <summary>
        /// Takes the last entry of Application.Current.Windows after dropping LicenseExpiredDialog
        /// instances. It returns null when none remain or when reading the list throws.
        /// </summary>
        private static Window? GetLastWindow()
        {
            try
            {
                var wndList = Application.Current.Windows.OfType<Window>().ToList();

                // Remove any license expired dialog
                wndList.RemoveAll(x => x.GetType() == typeof(LicenseExpiredDialog));

                return wndList.LastOrDefault();
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Every message carries the MONITOR and class tags plus the method name in brackets, ahead
        /// of the log text.
        /// </summary>
        private static void WriteLog(string method, string log)
        {
            // Notice, this message will be sent to MonitorWindow if it is opened
            SingletonCmd.Instance.BroadcastMsg($"<MONITOR> <LicenseExpiredDialog> [{method}]:" + log);
        }

        // -----------------------------------------------------------------
        public LicenseExpiredDialog()
        {
            InitializeComponent();

            string? expiryDateStr = null;
            // With no expiry date, expiryDateStr stays null and SetMessage drops the placeholder
            // without inserting a date.
            var expiryDate = AccountManager.OAMControl.LicenseExpiryDate;
            if (expiryDate.HasValue)
            {
                // The date is converted to local time before formatting, as a four-digit year,
                // month and day separated by slashes.
                expiryDateStr = expiryDate.Value.LocalDateTime.ToString("yyyy/MM/dd");
            }
            SetMessage(
                hint: Application.Current.FindResource("str_OmsAdvancedTrialExpiredHint").ToString(),
                expiryDate: expiryDateStr);
        }

        private void On_ContactUs_Click(object sender, RoutedEventArgs e)
        {
            ContactUsDialog.Show(this);
        }

        private void On_Continue_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// Example: the hint "Expired on [YYYY/MM/DD]." becomes three runs: "Expired on ", the date
        /// in the CFontBold font, and ".". The text after the placeholder starts at idx plus 12,
        /// the placeholder's length. Only the first occurrence is replaced.
        /// </summary>
        private void SetMessage(string hint, string? expiryDate)
        {
            TxtMessage.Inlines.Clear();

            const string placeholder = "[YYYY/MM/DD]";
            var idx = hint.IndexOf(placeholder, StringComparison.Ordinal);
            if (idx < 0)
            {
                WriteLog(
                    method: "SetMessage",
                    log: "Placeholder not found in the hint, show it without the bold date.");
                TxtMessage.Text = hint;
                return;
            }

            TxtMessage.Inlines.Add(new Run(hint.Substring(0, idx)));
            if (!string.IsNullOrEmpty(expiryDate))
            {
                TxtMessage.Inlines.Add(new Run(expiryDate)
                {
                    FontFamily = (FontFamily)this.FindResource("CFontBold"),
                });
            }
            TxtMessage.Inlines.Add(new Run(hint.Substring(idx + placeholder.Length)));
        }
    }
}
