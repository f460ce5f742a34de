/*
 * Backs a login form over an AccountModel, which is either newly created or supplied by the caller
 * and can be swapped later through ResetModel. Username and Password edits write into the model
 * and recompute IsLoginEnable. Login calls AccountManager only while that flag is true. A failed
 * username lookup or a failed login turns on the error flags and shows the password hint read from
 * AccountManager.LastPasswordHint.
 */
using lanlaLia.Common;
using lanlaLia.Model;
using lanlaLia.Tool;
using System;

namespace lanlaLia.ViewModel
{
    public class AccountLoginVM:ViewModelBase
    {
        /// <summary>
        /// Replaced by ResetModel; all text properties read and write through it.
        /// </summary>
        private AccountModel _model;
        private bool _isShowPasswordHint;
        private bool _isShowUsernameError;
        private bool _isShowPasswordError;

        private bool _isLoginEnable;

        public AccountLoginVM()
        {
            _model = new AccountModel();
            Init();
        }
        /// <summary>
        /// Uses the given model instead of a blank one, so the properties start with its values.
        /// </summary>
        public AccountLoginVM(AccountModel model)
        {
            _model = model;
            Init();
        }

        public string Username
        {
            get { return _model.Username; }
            set
            {
                if (_model.Username != value)
                {
                    _model.Username = value;

                    RaisePropertyChanged("Username");

                    IsShowUsernameError = false;
                }

                // Runs even when the value is unchanged, so the enable state is recomputed on
                // every assignment.
                UpdateLoginEnable();
            }
        }
        public string Password
        {
            get { return _model.Password; }
            set
            {
                if (_model.Password != value)
                {
                    _model.Password = value;

                    RaisePropertyChanged("Password");

                    IsShowPasswordError = false;
                }

                UpdateLoginEnable();
            }
        }
        public string PasswordHint
        {
            get { return _model.PasswordHint; }
            set
            {
                if (_model.PasswordHint != value)
                {
                    _model.PasswordHint = value;

                    RaisePropertyChanged("PasswordHint");
                }
            }
        }
        public bool IsShowPasswordHint
        {
            get { return _isShowPasswordHint; }
            // Raises the notification on every set, even when the value is the same; IsLoginEnable
            // behaves the same way.
            set
            {
                _isShowPasswordHint = value;

                RaisePropertyChanged("IsShowPasswordHint");
            }
        }
        public bool IsShowUsernameError
        {
            get { return _isShowUsernameError; }
            set
            {
                if(_isShowUsernameError!=value)
                {
                    _isShowUsernameError = value;

                    RaisePropertyChanged("IsShowUsernameError");
                }
            }
        }
        public bool IsShowPasswordError
        {
            get { return _isShowPasswordError; }
            set
            {
                if (_isShowPasswordError != value)
                {
                    _isShowPasswordError = value;

                    RaisePropertyChanged("IsShowPasswordError");
                }
            }
        }

        /// <summary>
        /// Read-only here; it only exposes the model's value.
        /// </summary>
        public DateTime CreateTime
        {
            get { return _model.CreateTime; }
        }
        public DateTime LastLoginTime
        {
            get { return _model.LastLoginTime; }
            set
            {
                if (_model.LastLoginTime != value)
                {
                    _model.LastLoginTime = value;

                    RaisePropertyChanged("LastLoginTime");
                }
            }
        }


        public bool IsLoginEnable
        {
            get { return _isLoginEnable; }
            set { 
                _isLoginEnable = value; 
                
                RaisePropertyChanged("IsLoginEnable"); 
            }
        }


        /// <summary>
        /// Returns AccountManager's answer for the current Username. When the name is not found, it
        /// marks both fields as wrong and fills in LastPasswordHint; otherwise it only clears the
        /// username error.
        /// </summary>
        public bool CheckUsernameExist()
        {
            bool b = AccountManager.Instance.CheckUsernameExist(Username);
            if (!b)
            {
                IsShowUsernameError = true;
                IsShowPasswordError = true;
                PasswordHint = AccountManager.Instance.LastPasswordHint;
                IsShowPasswordHint = true;
            }
            else
            {
                IsShowUsernameError = false;
            }

            return b;
        }
        public bool Login()
        {
            // When login is not enabled, returns false without calling AccountManager or writing
            // the analytics event.
            if(IsLoginEnable)
            {
                bool b = AccountManager.Instance.Login(Username, Password);

                // Written after the attempt, whatever its result.
                Analytics.WriteEvent(AnalyticsEvents.Account_Login, null);

                if (!b)
                {
                    IsShowPasswordError = true;
                    PasswordHint = AccountManager.Instance.LastPasswordHint;
                    IsShowPasswordHint = true;
                }

                return b;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Passes an empty property name, which under the INotifyPropertyChanged convention means
        /// all properties changed, so bindings reread every value of the new model. The error, hint
        /// and enable flags are not changed here.
        /// </summary>
        public void ResetModel(AccountModel model)
        {
            _model = model;
            Init();

            RaisePropertyChanged("");
        }

        private void Init()
        {
        }

        private void UpdateLoginEnable()
        {
            // True only when both Username and Password are neither null nor empty; for example, a
            // filled username with an empty password disables login.
            if(Username!="" && Username !=null && Password!=""&& Password != null)
            {
                IsLoginEnable = true;
            }
            else
            {
                IsLoginEnable = false;
            }
        }
    }
}
