/*
 * Backs a password re-entry prompt: the view binds EnterPassword and IsShowCurrentPasswordError,
 * and both buttons report back through CommandAction with their key and this view model. Confirm
 * hashes the typed password and compares it with the current account's stored hash, updating the
 * error flag so the view can show or hide its message.
 */
using lanlaLia.Common;
using lanlaLia.Tool;
using System;

namespace lanlaLia.ViewModel
{
    public class ConfirmPasswordVM : ViewModelBase
    {
        #region variable
        private string _enterPassword;
        private bool _isShowCurrentPasswordError;
        #endregion

        #region command
        private CommandBase _cmdConfirm;
        public CommandBase CmdConfirm
        {
            // Created on first read and reused afterwards; the command itself only hands the key
            // "CmdConfirm" to the owner's callback.
            get { return _cmdConfirm ?? (_cmdConfirm = new CommandBase(x => ExecuteCommand("CmdConfirm"))); }
        }

        private CommandBase _cmdCancel;
        public CommandBase CmdCancel
        {
            get { return _cmdCancel ?? (_cmdCancel = new CommandBase(x => ExecuteCommand("CmdCancel"))); }
        }
        #endregion

        #region property
        public Func<string, ConfirmPasswordVM, bool> CommandAction { get; set; }
        #endregion

        #region contructor
        public ConfirmPasswordVM()
        {
        }
        #endregion

        #region public function
        public string EnterPassword
        {
            get { return _enterPassword; }
            set
            {
                if (_enterPassword != value)
                {
                    _enterPassword = value;
                    RaisePropertyChanged("EnterPassword");
                }
            }
        }

        public bool IsShowCurrentPasswordError
        {
            get { return _isShowCurrentPasswordError; }
            set
            {
                if (_isShowCurrentPasswordError != value)
                {
                    _isShowCurrentPasswordError = value;
                    RaisePropertyChanged("IsShowCurrentPasswordError");
                }
            }
        }

        public bool Confirm()
        {
            string tmpPWD = DataProtectionHelper.ToMD5(EnterPassword);
            // Plain ordinal string equality, so the stored hash string and the helper's output
            // must use the same text form, including letter case.
            bool IsOK = (tmpPWD == AccountManager.Instance.CurrentAccount.PasswordHashString);
            // Set on every call, so a successful retry clears an error left by an earlier failed
            // attempt.
            IsShowCurrentPasswordError = !IsOK;
            return IsOK;
        }
        #endregion

        #region private function
        private void ExecuteCommand(string cmdKey)
        {
            // Without a callback assigned, both commands do nothing.
            if (CommandAction != null)
            {
                CommandAction(cmdKey, this);
            }
        }
        #endregion
    }
}
