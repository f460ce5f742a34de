/*
 * Holds the password form inputs and derives the button and rule-panel state from them. A change
 * to Password or Hint reruns both rule checks in RefreshRules, which replaces the rule models and
 * re-raises the flags that read them. ConfirmPassword feeds no rule, so it only re-raises
 * IsSaveEnabled. Save passes the password and hint to the manager and does not check IsSaveEnabled
 * itself.
 */
using lanlaLia.Common;
using lanlaLia.Model;
using lanlaLia.Tool;

namespace lanlaLia.ViewModel
{
    /// <summary>AppPassword 手动设置窗口 ViewModel（初次设置）。</summary>
    public class SetAppPasswordVm : ViewModelBase
    {
        /// <summary>
        /// Starting from "" rather than null keeps the comparisons simple: "" == "" makes
        /// IsConfirmMatched true before anything is typed.
        /// </summary>
        private string _password = "";
        private string _confirmPassword = "";
        private string _hint = "";
        /// <summary>
        /// Until Password or Hint first changes, the rule flags come from these default-built
        /// models rather than from a check of the empty input.
        /// </summary>
        private AppPasswordRulesModel _passwordRules = new AppPasswordRulesModel();
        private AppPasswordHintRulesModel _hintRules = new AppPasswordHintRulesModel();
        private bool _isConfirmError;

        /// <summary>AppPassword 输入框，实时触发规则检查。</summary>
        public string Password
        {
            get => _password;
            set
            {
                if (_password == value) return;
                _password = value;
                RaisePropertyChanged(nameof(Password));
                IsConfirmError = false;   // 重新输入时清除错误
                // IsSaveEnabled is raised inside RefreshRules, which also covers IsConfirmMatched
                // changing when only the password moves.
                RefreshRules();
            }
        }

        /// <summary>AppPassword 确认输入框。</summary>
        public string ConfirmPassword
        {
            get => _confirmPassword;
            set
            {
                if (_confirmPassword == value) return;
                _confirmPassword = value;
                RaisePropertyChanged(nameof(ConfirmPassword));
                IsConfirmError = false;
                // No rule depends on the confirmation, so RefreshRules is skipped and only the
                // save condition is re-announced.
                RaisePropertyChanged(nameof(IsSaveEnabled));
            }
        }

        /// <summary>免密提示输入框，实时触发规则检查。</summary>
        public string Hint
        {
            get => _hint;
            set
            {
                if (_hint == value) return;
                _hint = value;
                RaisePropertyChanged(nameof(Hint));
                RefreshRules();
            }
        }

        /// <summary>规则检查结果（供规则面板绑定）。</summary>
        public AppPasswordRulesModel PasswordRules
        {
            get => _passwordRules;
            // There is no equality check, so every RefreshRules call notifies the panel even when
            // the results are unchanged.
            private set { _passwordRules = value; RaisePropertyChanged(nameof(PasswordRules)); }
        }

        /// <summary>提示规则检查结果（供规则面板绑定）。</summary>
        public AppPasswordHintRulesModel HintRules
        {
            get => _hintRules;
            private set { _hintRules = value; RaisePropertyChanged(nameof(HintRules)); }
        }

        /// <summary>确认密码不一致错误。</summary>
        public bool IsConfirmError
        {
            get => _isConfirmError;
            set
            {
                if (_isConfirmError == value) return;
                _isConfirmError = value;
                RaisePropertyChanged(nameof(IsConfirmError));
            }
        }

        /// <summary>密码规则未全部通过且用户已输入时显示（用于控制规则面板）。</summary>
        public bool IsPasswordRuleUnfinished => !string.IsNullOrEmpty(_password) && !_passwordRules.IsAllPassed;

        /// <summary>提示规则未全部通过且用户已输入时显示。</summary>
        public bool IsHintRuleUnfinished => !string.IsNullOrEmpty(_hint) && !_hintRules.IsAllPassed;

        /// <summary>保存按钮可用条件。</summary>
        public virtual bool IsSaveEnabled =>
            _passwordRules.IsAllPassed &&
            _hintRules.IsAllPassed &&
            !string.IsNullOrEmpty(_hint) &&
            IsConfirmMatched;

        /// <summary>确认密码是否与 AppPassword 一致。</summary>
        public bool IsConfirmMatched => _password == _confirmPassword;

        // === 公共方法 ============================================

        /// <summary>保存 AppPassword 和 Hint。</summary>
        public void Save()
            => AppPasswordManager.Instance.Save(_password, _hint);

        // === 私有方法 ============================================

        private void RefreshRules()
        {
            // The models must be assigned before the flags below are raised, since those flags
            // read _passwordRules and _hintRules.
            PasswordRules = AppPasswordManager.CheckPassword(_password);
            // The hint check also receives the password, so editing only the password can change
            // the hint results as well.
            HintRules = AppPasswordManager.CheckHint(_password, _hint);
            RaisePropertyChanged(nameof(IsPasswordRuleUnfinished));
            RaisePropertyChanged(nameof(IsHintRuleUnfinished));
            // With password "a1" and confirmation "a1", changing the password to "a12" makes
            // IsConfirmMatched false, and this notification is what disables the button.
            RaisePropertyChanged(nameof(IsSaveEnabled));
        }
    }
}
