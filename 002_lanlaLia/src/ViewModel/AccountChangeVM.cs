/*
 * Backs a password-change form in which four text inputs each clear their own validation state and
 * recompute whether Confirm is enabled on every edit. Real checking happens only when Confirm or
 * ConfirmByOAM is called. Confirm verifies the current password against the held AccountModel,
 * checks the new password, its repeat and the hint, raises one error flag per failing field, and
 * writes and saves the model only when all four pass. ConfirmByOAM runs on a background task,
 * checks only the new password and its repeat, and then reports whether the OAMControl change
 * request got a success status.
 */
using System.Threading.Tasks;
using lanlaLia.Model;
using lanlaLia.Common;
using lanlaLia.Tool;

namespace lanlaLia.ViewModel
{
    /// <summary>
    /// AccountChangeWindow <see cref="AccountChangeWindow"/> 的 VM。
    /// </summary>
    public class AccountChangeVM : ViewModelBase
    {
        #region 字段 private variable
        /// <summary>
        /// The account being changed. Confirm reads its stored password and hash and, on success,
        /// writes the new password and hint back into it before saving. With the parameterless
        /// constructor it is a fresh AccountModel.
        /// </summary>
        private AccountModel _model;

        private string _currentPassword;
        private string _newPassword;
        private string _newPasswordHint;
        private string _repeatNewPassword;

        /// <summary>
        /// Tri-state results: null means not checked since the field was last edited, and true or
        /// false is the outcome of the last Confirm or ConfirmByOAM.
        /// </summary>
        private bool? _isCurrentPasswordCorrect;
        private bool? _isNewPasswordCorrect;
        private bool? _isRepeatNewPasswordCorrect;
        private bool? _isNewPasswordHintCorrect;

        /// <summary>
        /// True only while the current, new and repeat fields are all non-empty; the hint is not
        /// required for this.
        /// </summary>
        private bool _isConfirmEnable;

        /// <summary>
        /// These error-text flags are set only from a result that is exactly false, so an unchecked
        /// (null) result never shows an error.
        /// </summary>
        private bool _isShowCurrentPasswordError;
        private bool _isShowRepeatNewPasswordError;
        private bool _isShowNewPasswordError;
        private bool _isShowNewPasswordHintError;

        #endregion

        #region 构造方法 Constructors
        /// <summary>
        /// 无参构造方法
        /// </summary>
        public AccountChangeVM()
        {
            _model = new AccountModel();
            // Init assigns backing fields directly, not through the properties, so no change
            // notifications fire and IsConfirmEnable keeps its default of false.
            Init();
        }

        /// <summary>
        /// 有参构造方法 - AccountModel
        /// </summary>
        /// <param name="model">AccountModel 数据模型</param>
        public AccountChangeVM(AccountModel model)
        {
            _model = model;
            Init();
        }
        #endregion

        #region 属性 Properties
        /// <summary>
        /// 当前密码
        /// </summary>
        public string CurrentPassword
        {
            get
            {
                return _currentPassword;
            }
            set
            {
                // Setting the same text again returns early, so the previous validation result and
                // error text stay visible.
                if (_currentPassword != value)
                {
                    _currentPassword = value;
                    RaisePropertyChanged(nameof(CurrentPassword));

                    // An edit makes the last check stale: the result goes back to null, its error
                    // text hides until the next Confirm, and the button state is recomputed.
                    IsCurrentPasswordCorrect = null;
                    IsShowCurrentPasswordError = false;
                    UpdateConfirmEnable();
                }
            }
        }

        /// <summary>
        /// 新密码
        /// </summary>
        public string NewPassword
        {
            get
            {
                return _newPassword;
            }
            set
            {
                if (_newPassword != value)
                {
                    _newPassword = value;
                    RaisePropertyChanged(nameof(NewPassword));

                    // Only this field's own result is cleared. The repeat and hint results, which
                    // were checked against the old NewPassword, stay as they were until their own
                    // field changes or a confirm runs again.
                    IsNewPasswordCorrect = null;
                    IsShowNewPasswordError = false;
                    UpdateConfirmEnable();
                }
            }
        }

        /// <summary>
        /// 重复新密码
        /// </summary>
        public string RepeatNewPassword
        {
            get
            {
                return _repeatNewPassword;
            }
            set
            {
                if (_repeatNewPassword != value)
                {
                    _repeatNewPassword = value;
                    RaisePropertyChanged(nameof(RepeatNewPassword));

                    IsRepeatNewPasswordCorrect = null;
                    IsShowRepeatNewPasswordError = false;
                    UpdateConfirmEnable();
                }
            }
        }

        /// <summary>
        /// 新密码提示
        /// </summary>
        public string NewPasswordHint
        {
            get
            {
                return _newPasswordHint;
            }
            set
            {
                if (_newPasswordHint != value)
                {
                    _newPasswordHint = value;
                    RaisePropertyChanged(nameof(NewPasswordHint));

                    // The hint's state is reset like the others, but an empty hint never disables
                    // the Confirm button.
                    IsNewPasswordHintCorrect = null;
                    IsShowNewPasswordHintError = false;
                    UpdateConfirmEnable();
                }
            }
        }

        /// <summary>
        /// 当前密码是否正确
        /// </summary>
        public bool? IsCurrentPasswordCorrect
        {
            get
            {
                return _isCurrentPasswordCorrect;
            }
            // The setter is private, so only the checks in this class change the result; the view
            // can only read it.
            private set
            {
                if (_isCurrentPasswordCorrect != value)
                {
                    _isCurrentPasswordCorrect = value;
                    RaisePropertyChanged(nameof(IsCurrentPasswordCorrect));
                }
            }
        }

        /// <summary>
        /// 新密码是否正确
        /// </summary>
        public bool? IsNewPasswordCorrect
        {
            get
            {
                return _isNewPasswordCorrect;
            }
            private set
            {
                if (_isNewPasswordCorrect != value)
                {
                    _isNewPasswordCorrect = value;
                    RaisePropertyChanged(nameof(IsNewPasswordCorrect));
                }
            }
        }

        /// <summary>
        /// 重复新密码是否正确
        /// </summary>
        public bool? IsRepeatNewPasswordCorrect
        {
            get
            {
                return _isRepeatNewPasswordCorrect;
            }
            private set
            {
                if (_isRepeatNewPasswordCorrect != value)
                {
                    _isRepeatNewPasswordCorrect = value;
                    RaisePropertyChanged(nameof(IsRepeatNewPasswordCorrect));
                }
            }
        }

        /// <summary>
        /// 新密码提示是否正确
        /// </summary>
        public bool? IsNewPasswordHintCorrect
        {
            get
            {
                return _isNewPasswordHintCorrect;
            }
            private set
            {
                if (_isNewPasswordHintCorrect != value)
                {
                    _isNewPasswordHintCorrect = value;
                    RaisePropertyChanged(nameof(IsNewPasswordHintCorrect));
                }
            }
        }

        /// <summary>
        /// 是否确认按钮是可用 = 所有字段皆有输入
        /// </summary>
        public bool IsConfirmEnable
        {
            get
            {
                return _isConfirmEnable;
            }
            private set
            {
                if (_isConfirmEnable != value)
                {
                    _isConfirmEnable = value;
                    RaisePropertyChanged(nameof(IsConfirmEnable));
                }
            }
        }

        /// <summary>
        /// 是否显示当前错误文字
        /// </summary>
        public bool IsShowCurrentPasswordError
        {
            get
            {
                return _isShowCurrentPasswordError;
            }
            private set
            {
                if (_isShowCurrentPasswordError != value)
                {
                    _isShowCurrentPasswordError = value;
                    RaisePropertyChanged(nameof(IsShowCurrentPasswordError));
                }
            }
        }

        /// <summary>
        /// 是否显示新密码错误文字
        /// </summary>
        public bool IsShowNewPasswordError
        {
            get
            {
                return _isShowNewPasswordError;
            }
            private set
            {
                if (_isShowNewPasswordError != value)
                {
                    _isShowNewPasswordError = value;
                    RaisePropertyChanged(nameof(IsShowNewPasswordError));
                }
            }
        }

        /// <summary>
        /// 是否显示重复新密码错误文字
        /// </summary>
        public bool IsShowRepeatNewPasswordError
        {
            get
            {
                return _isShowRepeatNewPasswordError;
            }
            private set
            {
                if (_isShowRepeatNewPasswordError != value)
                {
                    _isShowRepeatNewPasswordError = value;
                    RaisePropertyChanged(nameof(IsShowRepeatNewPasswordError));
                }
            }
        }

        /// <summary>
        /// 是否显示新密码提示错误文字
        /// </summary>
        public bool IsShowNewPasswordHintError
        {
            get
            {
                return _isShowNewPasswordHintError;
            }
            private set
            {
                if (_isShowNewPasswordHintError != value)
                {
                    _isShowNewPasswordHintError = value;
                    RaisePropertyChanged(nameof(IsShowNewPasswordHintError));
                }
            }
        }

        #endregion

        #region 公共方法 Methods
        /// <summary>
        /// 修改密码
        /// </summary>
        /// <returns></returns>
        public bool Confirm()
        {
            // The event is written before any check, so it is recorded for failed attempts as well
            // as successful ones.
            Analytics.WriteEvent(AnalyticsEvents.Account_ChangePassword, null);

            // All four checks run even when an earlier one fails, so a single call flags every bad
            // field at once.
            IsCurrentPasswordCorrect = CheckCurrentPassword();
            IsNewPasswordCorrect = AccountManager.Instance.CheckPasswordFormat(NewPassword);
            IsRepeatNewPasswordCorrect = CheckRepeatPassword();
            // The hint is checked together with the new password, not on its own.
            IsNewPasswordHintCorrect = AccountManager.Instance.CheckPasswordHintFormat(NewPassword, NewPasswordHint);

            // Comparing with false means only an explicit failure turns the error text on.
            IsShowCurrentPasswordError = IsCurrentPasswordCorrect == false;
            IsShowNewPasswordError = IsNewPasswordCorrect == false;
            IsShowRepeatNewPasswordError = IsRepeatNewPasswordCorrect == false;
            IsShowNewPasswordHintError = IsNewPasswordHintCorrect == false;

            // Every result must be exactly true. For example, if the current password matches but
            // the new one fails its format check, the method returns false, the model is
            // untouched, and only IsShowNewPasswordError becomes true.
            if (IsCurrentPasswordCorrect == true && IsNewPasswordCorrect == true && IsRepeatNewPasswordCorrect == true && IsNewPasswordHintCorrect == true)
            {
                // The model is changed only on this all-pass path and is then handed to
                // AccountManager.Instance.Save.
                _model.Password = NewPassword;
                _model.PasswordHint = NewPasswordHint;
                AccountManager.Instance.Save(_model);
                return true;
            }
            else
            {
                return false;
            }
        }



        /// <summary>
        /// 使用OAM修改密码
        /// </summary>
        /// <returns></returns>
        public Task<bool> ConfirmByOAM()
        {
            // The checks and the request run on a thread-pool thread through Task.Run, so the
            // result properties below raise PropertyChanged from that thread. If ChangePassword
            // throws, the returned task faults.
            var task = Task.Run(() =>
            {
                // Only the new password and its repeat are checked here. The current password and
                // the hint are not checked locally, and no error-display flags are set.
                IsNewPasswordCorrect = AccountManager.Instance.CheckPasswordFormat(NewPassword);
                IsRepeatNewPasswordCorrect = CheckRepeatPassword();

                // Comparing with true treats both a null result and a false result as failure, and
                // no request is sent.
                if (IsNewPasswordCorrect != true || IsRepeatNewPasswordCorrect != true)
                {
                    return false;
                }

                // The outcome is only the response's IsSuccessStatusCode. Any non-success status
                // returns false, and the response body is not read.
                bool isSuccess = AccountManager.OAMControl.ChangePassword(CurrentPassword, NewPassword).HttpResponseMsg.IsSuccessStatusCode;

                return isSuccess;
            });

            return task;
        }
        #endregion

        #region 私有方法 Private Methods
        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            // The fields start as empty strings rather than null, so the empty-field test and the
            // change comparisons begin from a known blank state.
            _currentPassword = "";
            _newPassword = "";
            _newPasswordHint = "";
            _repeatNewPassword = "";

            _isCurrentPasswordCorrect = null;
            _isNewPasswordCorrect = null;
            _isRepeatNewPasswordCorrect = null;
            _isNewPasswordHintCorrect = null;

            _isShowCurrentPasswordError = false;
            _isShowNewPasswordError = false;
            _isShowRepeatNewPasswordError = false;
            _isShowNewPasswordHintError = false;
        }

        /// <summary>
        /// 更新确认是否能按
        /// </summary>
        private void UpdateConfirmEnable()
        {
            // Both null and "" count as missing, and whitespace counts as input. For example,
            // current "abc", new "x" and repeat "" give false until the repeat field is filled.
            if (CurrentPassword != "" && CurrentPassword != null &&
                    NewPassword != "" && NewPassword != null &&
                    RepeatNewPassword != "" && RepeatNewPassword != null)
            {
                IsConfirmEnable = true;
            }
            else
            {
                IsConfirmEnable = false;
            }
        }

        /// <summary>
        /// 检测当前密码是否正确
        /// </summary>
        /// <returns></returns>
        private bool CheckCurrentPassword()
        {
            // The check passes if either the hash of the typed text equals PasswordHashString or
            // the typed text equals the stored Password, so a model that holds either form can be
            // verified.
            string tmp = DataProtectionHelper.ToMD5(CurrentPassword, null);
            bool ret = tmp == _model.PasswordHashString || CurrentPassword == _model.Password;
            return ret;
        }

        /// <summary>
        /// 检测重复新密码是否正确
        /// </summary>
        /// <returns></returns>
        private bool CheckRepeatPassword()
        {
            // This is an exact, case-sensitive string comparison: "Abc" and "abc" do not match.
            // Two empty strings do match, and Confirm itself does not look at IsConfirmEnable.
            return RepeatNewPassword == NewPassword;
        }
        #endregion

    }
}
