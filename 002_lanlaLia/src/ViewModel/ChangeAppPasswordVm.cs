/*
 * Extends the password form with a check of the current password. Its setter stores the input,
 * hides the current-password error and re-announces IsSaveEnabled, which now also needs the
 * manager to verify that input. The error flag turns on only when RefreshCurrentError runs, so
 * typing never shows it.
 */
using lanlaLia.Tool;

namespace lanlaLia.ViewModel
{
    /// <summary>AppPassword 修改 ViewModel（继承 SetAppPasswordVm，增加旧 AppPassword 验证）。</summary>
    public class ChangeAppPasswordVm : SetAppPasswordVm
    {
        private string _currentPassword = "";
        private bool   _isCurrentError;

        /// <summary>
        /// The stored hint goes through the base Hint setter, so the rule checks run once at
        /// construction.
        /// </summary>
        public ChangeAppPasswordVm() => Hint = AppPasswordManager.Instance.GetHint();

        public string CurrentPassword
        {
            get => _currentPassword;
            set
            {
                if (_currentPassword == value) return;
                _currentPassword = value;
                RaisePropertyChanged(nameof(CurrentPassword));
                IsCurrentError = false;
                RaisePropertyChanged(nameof(IsSaveEnabled));
            }
        }

        /// <summary>原 AppPassword 不正确时显示错误。</summary>
        public bool IsCurrentError
        {
            get => _isCurrentError;
            set
            {
                if (_isCurrentError == value) return;
                _isCurrentError = value;
                RaisePropertyChanged(nameof(IsCurrentError));
            }
        }

        /// <summary>修改模式下的保存条件：原 AppPassword 正确 + 基类条件。</summary>
        public override bool IsSaveEnabled
            => base.IsSaveEnabled && IsCurrentMatched;

        /// <summary>
        /// Calls Verify on every read and caches nothing, so each IsSaveEnabled evaluation asks the
        /// manager again.
        /// </summary>
        private bool IsCurrentMatched
            => AppPasswordManager.Instance.Verify(_currentPassword);

        /// <summary>在原 AppPassword 框失焦后调用，检查 AppPassword 是否正确。</summary>
        public void RefreshCurrentError()
            => IsCurrentError = !string.IsNullOrEmpty(_currentPassword) && !IsCurrentMatched;
    }
}
