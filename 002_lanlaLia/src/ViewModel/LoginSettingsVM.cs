/*
 * Binds the login settings model to the view. IsAutoLogin, Username and AutoLoginKey read and
 * write straight through to the model and notify only on change. SaveData passes the model to
 * LoginSettingsFileHelper with an empty second argument.
 */
using lanlaLia.Common;
using lanlaLia.Model;
using lanlaLia.Tool;

namespace lanlaLia.ViewModel
{
    public class LoginSettingsVM : ViewModelBase
    {
        private LoginSettingsModel _model;
        public LoginSettingsVM()
        {
            _model = new LoginSettingsModel();
        }
        /// <summary>
        /// The given model is used as-is and must not be null, since every property reads through
        /// it.
        /// </summary>
        public LoginSettingsVM(LoginSettingsModel model)
        {
            _model = model;
        }

        public bool IsAutoLogin
        {
            get { return _model.IsAutoLogin; }
            set 
            {
                if(_model.IsAutoLogin != value)
                {
                    _model.IsAutoLogin = value;
                    RaisePropertyChanged(nameof(IsAutoLogin));
                }
            }
        }

        public string Username
        {
            get { return _model.Username; }
            set
            {
                if (_model.Username != value)
                {
                    _model.Username = value;
                    RaisePropertyChanged(nameof(Username));
                }
            }
        }

        public string AutoLoginKey
        {
            get { return _model.AutoLoginKey; }
            set
            {
                if (_model.AutoLoginKey != value)
                {
                    _model.AutoLoginKey = value;
                    RaisePropertyChanged(nameof(AutoLoginKey));
                }
            }
        }

        public void SaveData()
        {
            LoginSettingsFileHelper.SaveData(_model, "");
        }
        /// <summary>
        /// Returns the held model, including any edits made through the properties.
        /// </summary>
        public LoginSettingsModel GetModel()
        {
            return _model;
        }
    }
}
