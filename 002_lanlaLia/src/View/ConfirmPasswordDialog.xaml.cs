/*
 * Shows a password-confirm dialog that passes its command keys to this window through the
 * ConfirmPasswordVM's CommandAction callback. Cancel closes the dialog with false. Confirm closes
 * it with true only if the view model's Confirm succeeds; otherwise the dialog stays open.
 */
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.View;
/// <summary>
/// ConfirmPasswordDialog.xaml 的交互逻辑
/// </summary>
public partial class ConfirmPasswordDialog : Window
{
    #region == 字段 ==

    ConfirmPasswordVM _vm;

    #endregion

    #region == 生命周期 ==

    public ConfirmPasswordDialog()
    {
        InitializeComponent();

        _vm = new ConfirmPasswordVM();
        _vm.EnterPassword = string.Empty;
        _vm.CommandAction = On_CommandAction;
        this.DataContext = _vm;
    }

    #endregion

    #region == 方法 ==

    /// <summary>
    /// Keys it does not recognise, and a Confirm that fails, leave result null, so DialogResult is
    /// not set and the window stays open. It always returns true, whatever the key.
    /// </summary>
    bool On_CommandAction(string cmdKey, ConfirmPasswordVM sender)
    {
        bool? result = null;
        switch(cmdKey)
        {
            case "CmdCancel":
                result = false;
                break;

            case "CmdConfirm":
                if(sender.Confirm())
                {
                    result = true;
                }
                break;
        }

        // 相应结果
        if(result != null)
        {
            this.DialogResult = result;
        }

        return true;
    }

    #endregion
}
