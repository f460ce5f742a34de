/*
 * Shows a dialog that changes an account's password through an AccountChangeVM built from the
 * given AccountModel. Focusing an input raises its StackPanel to the top of the z-order and pushes
 * the next panel behind the rest. Confirm runs the view model's asynchronous change behind a modal
 * LoadingWindow, which its continuation closes. The dialog then closes with a true result on
 * success, or shows an error message and stays open.
 */
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.View.Component;
using lanlaLia.ViewModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.View;
/// <summary>
/// ChangePasswordDialog.xaml 的交互逻辑
/// </summary>
public partial class ChangePasswordDialog : Window
{
    #region == 字段 ==

    const int Top_ZIndex = 5;
    AccountChangeVM _vm;

    #endregion

    #region == 生命周期 ==

    public ChangePasswordDialog(AccountModel model)
    {
        InitializeComponent();

        _vm = new AccountChangeVM(model);
        this.DataContext = _vm;
    }

    #endregion

    #region == 方法 ==

    /// <summary>
    /// The focused panel gets idx, the panel after it gets -1 and the others get idx - 1.
    /// Incrementing i inside the loop skips that next panel, so its -1 is not overwritten. Focusing
    /// SP_NewPw gives 4, 5, -1, 4. Focusing SP_Hint wraps vIdx to 0, so SP_CurPw ends at -1 instead
    /// of 4.
    /// </summary>
    private void SetZIndexToTop(StackPanel sp, int idx = Top_ZIndex)
    {
        // 前景板上移
        List<StackPanel> ins = new List<StackPanel>();
        ins.Add(SP_CurPw);
        ins.Add(SP_NewPw);
        ins.Add(SP_RepeatPw);
        ins.Add(SP_Hint);

        for(int i = 0; i < ins.Count; i++)
        {
            StackPanel u = ins.ElementAt(i);
            if(u == sp)
            {
                Panel.SetZIndex(u, idx);
                int vIdx = (++i) % ins.Count;
                Panel.SetZIndex(ins.ElementAt(vIdx), -1);
            }
            else
            {
                Panel.SetZIndex(u, idx - 1);
            }
        }
    }

    #endregion

    #region == 事件处理 ==

    private void On_BTN_Confirm_Click(object sender, RoutedEventArgs e)
    {
        LoadingWindow dlg = new LoadingWindow(30000);
        dlg.Owner = this;

        bool isSuccess = false;
        // The continuation sets isSuccess before closing the loading window, so the value is final
        // once ShowDialog returns.
        var vmf = _vm.ConfirmByOAM().ContinueWith((x) =>
        {
            // A faulted change (e.g. a network error) counts as a failure.
            isSuccess = x.Status == System.Threading.Tasks.TaskStatus.RanToCompletion && x.Result;
            dlg.CloseDialog();  // 关闭窗体
        });
        // Blocks here until the continuation calls CloseDialog.
        dlg.ShowDialog();

        if(isSuccess)
        {
            this.DialogResult = true;
        }
        else
        {
            // The dialog stays open on failure, so the user can correct the input and confirm
            // again.
            string? msg = (string)Application.Current.FindResource("str_ConfirmPasswordError");
            MessageDialog.Show(msg ?? "", "", false);
        }
    }

    private void On_TXTBOX_CurPw_GotFocus(object sender, RoutedEventArgs e)
    {
        SetZIndexToTop(SP_CurPw, Top_ZIndex);
    }

    private void On_TXTBOX_NewPassword_GotFocus(object sender, RoutedEventArgs e)
    {
        SetZIndexToTop(SP_NewPw, Top_ZIndex);
    }

    private void On_TXTBOX_NewPassword_LostFocus(object sender, RoutedEventArgs e)
    {

    }

    private void On_TXTBOX_RepeatPw_GotFocus(object sender, RoutedEventArgs e)
    {
        SetZIndexToTop(SP_RepeatPw, Top_ZIndex);
    }

    private void On_TXTBOX_PasswordHint_GotFocus(object sender, RoutedEventArgs e)
    {
        SetZIndexToTop(SP_Hint, Top_ZIndex);
    }

    private void On_TXTBOX_PasswordHint_LostFocus(object sender, RoutedEventArgs e)
    {

    }

    #endregion
}
