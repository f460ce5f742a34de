/*
 * Edits email notification settings for a settings view by wrapping an EmailSettingsModel and
 * exposing its fields as change-notifying properties. The password is held decrypted in the view
 * model: Init decrypts it from the model, and Save encrypts it back just before persisting through
 * SettingsManager. Property setters that affect readiness re-raise IsSetuped, so bound views
 * re-read it. The Save, ClearAll and Cancel commands do no work themselves; each passes its own
 * name to CommandAction, so the owner decides what happens. SendTestMail sends from a cloned model
 * on a background task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using lanlaLia.Common;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.View;

namespace lanlaLia.ViewModel
{
    public class EmailSettingsVM : ViewModelBase
    {
        private EmailSettingsModel _model;

        /// <summary>
        /// Plaintext password kept only here; the model stores just the encrypted form.
        /// </summary>
        private string _password;



        /// <summary>
        /// Inverse of IsUseSSL, kept in step by the IsUseSSL setter and by Init.
        /// </summary>
        private bool _isNotUseSSL;



        //Commands

        private CommandBase _cmdSave = null;
        private CommandBase _cmdClearAll = null;
        private CommandBase _cmdCancel = null;

        //property

        public EmailSettingsVM(EmailSettingsModel model)
        {
            if (model == null)
            {
                // _model must be assigned before the defaults below, because the SMTPPort and
                // IsUseSSL setters write through _model.
                model = new EmailSettingsModel();
                _model = model;

                //default ... ex"SSL アクセプト"をchecked 

                SMTPPort = 587;
                IsUseSSL = true;
            }

            _model = model;

            Init();
        }


        public string Sender
        {
            get { return _model.Sender; }
            set
            {
                // Each setter writes and notifies only on a real change, then re-raises IsSetuped.
                if (_model.Sender != value)
                {
                    _model.Sender = value;
                    RaisePropertyChanged(nameof(Sender));
                    UpdateIsSetuped();
                }
            }
        }
        public string SMTPServer
        {
            get { return _model.SMTPServer; }
            set
            {
                if (_model.SMTPServer != value)
                {
                    _model.SMTPServer = value;
                    RaisePropertyChanged(nameof(SMTPServer));
                    UpdateIsSetuped();
                }
            }
        }
        public int SMTPPort
        {
            get { return _model.SMTPPort; }
            set
            {
                if (_model.SMTPPort != value)
                {
                    _model.SMTPPort = value;
                    RaisePropertyChanged(nameof(SMTPPort));
                    UpdateIsSetuped();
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
                    UpdateIsSetuped();
                }
            }
        }
        public string Password
        {
            get { return _password; }
            set
            {
                if (_password != value)
                {
                    _password = value;
                    RaisePropertyChanged(nameof(Password));
                    UpdateIsSetuped();
                }
            }
        }

        public bool IsUseSSL
        {
            get { return _model.IsUseSSL; }
            set
            {
                if (_model.IsUseSSL != value)
                {
                    _model.IsUseSSL = value;
                    RaisePropertyChanged(nameof(IsUseSSL));

                    // IsUseSSL does not affect IsSetuped, so only its inverse is updated.
                    IsNotUseSSL = !value;
                }
            }
        }

        public bool IsNotUseSSL
        {
            get { return _isNotUseSSL; }
            set
            {
                if (_isNotUseSSL != value)
                {
                    _isNotUseSSL = value;
                    RaisePropertyChanged(nameof(IsNotUseSSL));
                }
            }
        }


        /// <summary>
        /// Computed on every read, so it depends on the setters calling UpdateIsSetuped.
        /// </summary>
        public bool IsSetuped => CheckIsSetuped();



        //command

        
        public CommandBase CmdSave
        {
            // Created lazily once; the command passes its name to CommandAction, and the bool that
            // CommandAction returns is ignored.
            get { return _cmdSave ?? (_cmdSave = new CommandBase(x => ExecuteCommand(nameof(CmdSave)), null)); }
        }
        public CommandBase CmdClearAll
        {
            get { return _cmdClearAll ?? (_cmdClearAll = new CommandBase(x => ExecuteCommand(nameof(CmdClearAll)), null)); }
        }
        public CommandBase CmdCancel
        {
            get { return _cmdCancel ?? (_cmdCancel = new CommandBase(x => ExecuteCommand(nameof(CmdCancel)), null)); }
        }


        public Func<string, EmailSettingsVM, bool> CommandAction { get; set; }



        private void ExecuteCommand(string cmdKey)
        {
            // With no CommandAction assigned, all three commands do nothing.
            if (CommandAction != null)
            {
                CommandAction(cmdKey, this);
            }
        }

        public void Init()
        {
            // Goes through the Password setter, so IsSetuped is re-raised after loading.
            Password = DataProtectionHelper.DecryptData(_model.PasswordEncrypt);



            IsNotUseSSL = !IsUseSSL;


            // Later list methods assume a non-null list.
            if (_model.NotificationToList == null)
            {
                _model.NotificationToList = new List<string>();
            }
        }

        public void ClearAll()
        {
            // Resets through the setters so every bound view is notified; the notification list is
            // left unchanged.
            Username = "";
            Password = "";

            IsUseSSL = true;
            Sender = "";
            SMTPServer = "";
            SMTPPort = 587;
        }

        /// <summary>
        /// Returns a separate list, so callers can change it without affecting the model.
        /// </summary>
        public List<string> GetNotificationList()
        {
            List<string> list = new List<string>();
            foreach (string temp in _model.NotificationToList)
            {
                list.Add(string.Copy(temp));
            }

            return list;
        }

        public void SetNotificationList(int idx, string emailAddr)
        {
            // Pads with empty strings until idx exists; for example, with a count of 1 and an idx
            // of 3, listSize is 3, and the list grows to 4 before index 3 is replaced.
            int listSize = idx + 1 - _model.NotificationToList.Count;
            if (listSize > 0)
            {
                for (int i = 0; i < listSize; i++)
                {
                    _model.NotificationToList.Add("");
                }
            }

            // A negative idx makes RemoveAt throw ArgumentOutOfRangeException.
            _model.NotificationToList.RemoveAt(idx);
            _model.NotificationToList.Insert(idx, emailAddr);
        }

        public void UpdateIsSetuped()
        {
            RaisePropertyChanged(nameof(IsSetuped));
        }

        public bool CheckIsSetuped()
        {
            // Only empty strings count as missing; SMTPPort and IsUseSSL are not checked.
            if (Username == ""
                || Password == ""
                || Sender == ""
                || SMTPServer == ""
            )
            {
                return false;
            }

            return true;
        }


        public void Save()
        {
            // Encrypts the current password into the model right before persisting, so the saved
            // model has the latest password.
            _model.PasswordEncrypt = DataProtectionHelper.EncryptData(Password);
            SettingsManager.Instance.SaveEmailSettings(_model);
        }

        public bool SendTestMail()
        {
            EmailCtrl mailCtrl = new EmailCtrl();

            EmailMessageModel mailMsg = mailCtrl.CreateTestMessage();


            //上位スレッドによる_modelの編集を防ぐため、EmailSettingsの複製を作る
            var tempModel = _model.Clone();

            //メール送信処理はSMTPの設定によっては時間がかかる時があるため、非同期処理で行う
            Task.Run(() =>
            {
                // The sender is added to the clone's recipients, so the test mail also goes to the
                // sender's own address.
                tempModel.NotificationToList.Add(tempModel.Sender);
                mailCtrl.SendMailWithRetry(tempModel, mailMsg);
            }
                );

            // Returns before the send finishes; the outcome of SendMailWithRetry is not reported
            // to the caller.
            return true;
        }

        public EmailSettingsModel GetModel()
        {
            // Returns the live instance, whose PasswordEncrypt reflects only the last load or
            // Save.
            return _model;
        }
    }
}
