/*
 * Backs an account-creation form. The text properties write straight into an AccountModel. Each
 * edit clears that field's validation result and error flag, then recomputes whether creating is
 * enabled. Validation runs only when Create is called: it asks AccountManager to check each field,
 * compares the two password entries, and sets tri-state results and matching error flags. Only
 * when all four checks return true does Create save the model and log in with the entered
 * credentials. A correctness value of null means not checked since the last edit, so an untouched
 * or freshly edited field never shows an error.
 */
using lanlaLia.Common;
using lanlaLia.Model;
using lanlaLia.Tool;
using System;
using System.Text.RegularExpressions;

namespace lanlaLia.ViewModel
{
    public class AccountCreateVM:ViewModelBase
    {
        /// <summary>
        /// Holds the values being entered; Create passes it to AccountManager.Save, and GetModel
        /// hands out this same field.
        /// </summary>
        private AccountModel _model;
        /// <summary>
        /// Kept outside the model, because it is used only for comparison against Password in
        /// CheckConfirmPassword.
        /// </summary>
        private string _confirmPassword;
        /// <summary>
        /// Tri-state results of the last Create: null means not checked since the field was last
        /// edited, and true or false is the check outcome.
        /// </summary>
        private bool? _isUsernameCorrect;
        private bool? _isPasswordCorrect;
        private bool? _isConfirmPasswordCorrect;
        private bool? _isPasswordHintCorrect;

        /// <summary>
        /// Mirrors the last answer of UpdateCreateEnable; Init starts it as false.
        /// </summary>
        private bool _isCreateEnable;

        /// <summary>
        /// Error display flags; Create sets each one to true only where its check returned false,
        /// and editing the matching field clears it.
        /// </summary>
        private bool _isShowUsernameError;
        private bool _isShowPasswordError;
        private bool _isShowPasswordHintError;
        private bool _isShowConfirmPasswordError;

        public AccountCreateVM()
        {
            _model = new AccountModel();
            Init();
        }

        public string Username
        {
            get { return _model.Username; }
            set 
            { 
                // Only a real change clears the result, so assigning the same text again keeps any
                // error that is shown.
                if(_model.Username!=value)
                {
                    _model.Username = value;

                    RaisePropertyChanged("Username");

                    // Resetting to null rather than false hides the error until the next Create
                    // validates again.
                    IsUsernameCorrect = null;
                    IsShowUsernameError = false;
                    UpdateCreateEnable();
                }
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

                    IsPasswordCorrect = null;
                    IsShowPasswordError = false;
                    UpdateCreateEnable();
                }
            }
        }
        public string PasswordEncrypt
        {
            get { return _model.PasswordEncrypt; }
            set
            {
                if (_model.PasswordEncrypt != value)
                {
                    _model.PasswordEncrypt = value;

                    RaisePropertyChanged("PasswordEncrypt");
                }
            }
        }
        public string ConfirmPassword
        {
            get { return _confirmPassword; }
            set
            {
                if (_confirmPassword != value)
                {
                    _confirmPassword = value;

                    RaisePropertyChanged("ConfirmPassword");

                    IsConfirmPasswordCorrect = null;
                    IsShowConfirmPasswordError = false;
                    UpdateCreateEnable();
                }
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

                    IsShowPasswordHintError = false;
                    UpdateCreateEnable();
                }
            }
        }
        public DateTime CreateTime
        {
            get { return _model.CreateTime; }
            set
            {
                if (_model.CreateTime != value)
                {
                    _model.CreateTime = value;

                    RaisePropertyChanged("CreateTime");
                }
            }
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

        public bool? IsUsernameCorrect
        {
            get { return _isUsernameCorrect; }
            // Private setter, so only this class changes the result: Create sets it from a check
            // and the Username setter resets it to null.
            private set 
            { 
                if(_isUsernameCorrect!=value)
                {
                    _isUsernameCorrect = value;

                    RaisePropertyChanged("IsUsernameCorrect");
                }
            }
        }
        public bool? IsPasswordHintCorrect
        {
            get { return _isPasswordHintCorrect; }
            private set
            {
                if (_isPasswordHintCorrect != value)
                {
                    _isPasswordHintCorrect = value;

                    RaisePropertyChanged("IsPasswordHintCorrect");
                }
            }
        }
        public bool? IsPasswordCorrect
        {
            get { return _isPasswordCorrect; }
            private set
            {
                if (_isPasswordCorrect != value)
                {
                    _isPasswordCorrect = value;

                    RaisePropertyChanged("IsPasswordCorrect");
                }
            }
        }
        public bool? IsConfirmPasswordCorrect
        {
            get { return _isConfirmPasswordCorrect; }
            private set
            {
                if (_isConfirmPasswordCorrect != value)
                {
                    _isConfirmPasswordCorrect = value;

                    RaisePropertyChanged("IsConfirmPasswordCorrect");
                }
            }
        }

        public bool IsCreateEnable
        {
            get { return _isCreateEnable; }
            private set 
            { 
                if(_isCreateEnable != value)
                {
                    _isCreateEnable = value;

                    RaisePropertyChanged("IsCreateEnable");
                }
            }
        }

        /// <summary>
        /// Public setter, so the view can hide the message itself; Create overwrites it on each
        /// call.
        /// </summary>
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
        public bool IsShowConfirmPasswordError
        {
            get { return _isShowConfirmPasswordError; }
            set
            {
                if (_isShowConfirmPasswordError != value)
                {
                    _isShowConfirmPasswordError = value;

                    RaisePropertyChanged("IsShowConfirmPasswordError");
                }
            }
        }
        public bool IsShowPasswordHintError
        {
            get { return _isShowPasswordHintError; }
            set
            {
                if (_isShowPasswordHintError != value)
                {
                    _isShowPasswordHintError = value;

                    RaisePropertyChanged("IsShowPasswordHintError");
                }
            }
        }
        /// <summary>
        /// Returns true when every character of text lies between U+0020 and U+00FF, testing one
        /// character at a time against a single-character class. For example "ab c" passes, while a
        /// tab (U+0009) or any character above U+00FF returns false at the first one found. Null
        /// and the empty string both return true because nothing is tested.
        /// </summary>
        public bool IsUsernameTextAllowed(string text)
        {
            string regex = @"[\x20-\xFF]";
            if (text == null)
            {
                return true;
            }
            foreach (char c in text)
            {
                if(!Regex.IsMatch(c.ToString(),regex))
                {
                    return false;
                }
            }

            return true;
        }

        public bool Create()
        {
            // The event is written before validation, so every attempt is logged, including failed
            // ones.
            Analytics.WriteEvent(AnalyticsEvents.Account_Create, null);

            // All four checks run on every call, even after one fails, so each field gets a result
            // and an error flag in one pass.
            IsUsernameCorrect = AccountManager.Instance.CheckUsernameFormat(_model.Username);
            IsPasswordCorrect = AccountManager.Instance.CheckPasswordFormat(_model.Password);
            IsConfirmPasswordCorrect = CheckConfirmPassword();
            // The hint check also receives the password, so the hint result depends on both
            // fields.
            IsPasswordHintCorrect = AccountManager.Instance.CheckPasswordHintFormat(_model.Password,_model.PasswordHint);

            // Comparing with false keeps a null result from showing an error.
            IsShowUsernameError = (IsUsernameCorrect == false);
            IsShowPasswordError = (IsPasswordCorrect == false);
            IsShowConfirmPasswordError = (IsConfirmPasswordCorrect == false);
            IsShowPasswordHintError = (IsPasswordHintCorrect == false);
            // These are nullable comparisons with true, so a null result counts as a failure here.
            if(IsUsernameCorrect==true&& 
                IsPasswordCorrect == true&& 
                IsConfirmPasswordCorrect == true&& 
                IsPasswordHintCorrect == true)
            {
                // Saves the model, then logs in with the entered username and password; the Login
                // result is not checked, and Create returns true either way.
                AccountManager.Instance.Save(_model);
                AccountManager.Instance.Login(Username,Password);
                return true;
            }
            else
            {
                return false;
            }
        }

        public AccountModel GetModel()
        {
            return _model;
        }


        /// <summary>
        /// Sets the starting state; ConfirmPassword starts as an empty string, so IsCreateEnable
        /// cannot become true until a confirmation is typed.
        /// </summary>
        private void Init()
        {
            _confirmPassword = "";

            _isUsernameCorrect = null;
            _isPasswordCorrect = null;
            _isConfirmPasswordCorrect = null;
            _isPasswordHintCorrect = null;

            _isCreateEnable = false;

            _isShowUsernameError = false;
            _isShowPasswordError = false;
            _isShowPasswordHintError = false;
        }

        /// <summary>
        /// Plain string equality: the two entries must match exactly, including case, and an empty
        /// confirmation matches only an empty password.
        /// </summary>
        private bool CheckConfirmPassword()
        {
            return ConfirmPassword == Password;
        }

        private void UpdateCreateEnable()
        {
            // True only when Username, ConfirmPassword and PasswordHint are neither null nor empty
            // and Password is not the empty string. For example, all fields filled but an empty
            // hint leaves creating disabled. This only gates the action; the format checks happen
            // in Create.
            if(Username!=""&&Username != null&&
                Password != "" &&
                ConfirmPassword != "" && ConfirmPassword != null &&
                PasswordHint != "" && PasswordHint != null)
            {
                IsCreateEnable = true;
            }
            else
            {
                IsCreateEnable = false;
            }
        }
    }
}
