using lanlaLia.Common;
using lanlaLia.Model;
using lanlaLia.Tool;

namespace lanlaLia.ViewModel
{
    /// <summary>
    /// Data context of SettingsView: the alert e-mail settings kept in the settings file.
    /// </summary>
    public class SettingsViewDataContextVM : ViewModelBase
    {
        private EmailSettingsVM _emailSetting = new EmailSettingsVM(new EmailSettingsModel());

        public EmailSettingsVM EmailSetting
        {
            get { return _emailSetting; }
            set { _emailSetting = value; RaisePropertyChanged("EmailSetting"); }
        }

        /// <summary>
        /// Reads the e-mail settings again from the loaded settings file.
        /// </summary>
        public void LoadSettings()
        {
            EmailSetting = new EmailSettingsVM(SettingsManager.Instance.GetEmailSettings());
        }
    }
}
