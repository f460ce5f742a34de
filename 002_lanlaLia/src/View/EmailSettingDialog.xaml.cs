/*
 * Shows a window for editing email settings that works on a new view model built from a clone of
 * the given view model's model. The view model reports button commands through CommandAction. Save
 * may send a test mail, then saves and exposes the working copy as Result. Cancel closes without
 * setting Result.
 */
using Serilog;
using System.Windows;
using System.Windows.Controls;
using lanlaLia.ViewModel;

namespace lanlaLia.View
{
    /// <summary>
    /// EmailSettingsDialog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class EmailSettingsDialog : Window
    {
        private EmailSettingsVM _vm;
        private EmailSettingsVM _oldVM;
        public EmailSettingsDialog(EmailSettingsVM vm)
        {
            InitializeComponent();
            _oldVM = vm;
            _vm = new EmailSettingsVM(vm.GetModel().Clone());
            _vm.CommandAction = On_CommandAction;
            this.DataContext = _vm;
        }

        // 계정저장시 테스트
        // GUI에서 반영해도 Save 커맨드 실행시 요청
        public EmailSettingsVM Result { get; set; } = null;
        private void ApplySetting()
        {
            if (_vm.IsSetuped)
            {
                _vm.SendTestMail();
            }
            _oldVM = null;
            _vm.Save();
            Result = _vm;
        }
        private bool On_CommandAction(string cmdKey, EmailSettingsVM sender) { 
            // Returns false only for a null sender; any other key, known or not, returns true.
            if (sender == null) { return false; }
            switch (cmdKey)
            {
                case "CmdSave":
                    ApplySetting();
                    DialogResult = true;
                    break;
                case "CmdCancel":
                    DialogResult = false;
                    break;
                case "CmdClearAll":
                    // Clearing applies to both the original and the working copy.
                    _oldVM.ClearAll();
                    _vm.ClearAll();
                    break;
            }
            return true;
        }
    }
}
