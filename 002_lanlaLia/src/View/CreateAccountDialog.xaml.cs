/*
 * Shows the account-creation dialog, with its own title-bar buttons for close, maximize and
 * restore, and minimize. Dragging the title grid moves the window. Focusing an input raises its
 * panel above the others and shows that field's hint tip, which hides again when focus leaves.
 * Create is refused if App.CheckAppRunning reports true or the AccountCreateVM's Create fails.
 * Otherwise the launch animation is shown and the dialog closes with true. The wait cursor and the
 * disabled Create button are reset on every exit path.
 */
using lanlaLia.UIClass;
using lanlaLia.ViewModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lanlaLia.View;
/// <summary>
/// CreateAccountDialog.xaml 的交互逻辑
/// </summary>
public partial class CreateAccountDialog : Window
{
    #region == 字段 ==

    const int Top_ZIndex = 5;
    AccountCreateVM _vm;
    private bool _isMouseDownOnMove = false;

    #endregion

    #region == 生命周期 ==

    public CreateAccountDialog()
    {
        InitializeComponent();

        _vm = new AccountCreateVM();
        this.DataContext = _vm;

        // Tag holds this window's own maximize state, because maximizing goes through ScreenHelper
        // and not through WindowState.
        this.Tag = WindowState.Normal;
        this.OldResizeMode = this.ResizeMode;
    }

    #endregion

    #region == 属性 ==

    /// <summary>
    /// Bounds saved just before maximizing, so that restoring can put the window back where it was.
    /// </summary>
    public Rect OldBound { get; set; }
    public ResizeMode OldResizeMode { get; set; }

    #endregion

    #region == 事件处理 ==

    private void On_WinButton_Click(object sender, RoutedEventArgs e)
    {
        Button btn = (Button)sender;
        if(btn == BTN_WinClose)
        {
            // 关闭
            this.Close();
        }
        else if(btn == BTN_WinMax)
        {
            if((WindowState)this.Tag != WindowState.Maximized)
            {
                // 记录原窗口的位置
                OldBound = RestoreBounds;

                // 最大化
                ScreenHelper.SetWindowMaxSize(this);

                // 禁止拖拽
                ResizeMode = ResizeMode.NoResize;

                this.Tag = WindowState.Maximized;
            }
            else
            {
                // 恢复
                ScreenHelper.SetWindowRect(this, new Rect(OldBound.Left, OldBound.Top, OldBound.Width, OldBound.Height));

                // 允许拖拽
                ResizeMode = OldResizeMode;
                this.WindowState = WindowState.Normal;

                this.Tag = WindowState.Normal;
            }
        }
        else if(btn == BTN_WinMin)
        {
            this.WindowState = WindowState.Minimized;
        }
    }

    /// <summary>
    /// Dragging starts only on the second mouse move while the left button is held over GD_Title.
    /// The first such move just arms the flag, and any other move clears it.
    /// </summary>
    private void On_MouseMove(object sender, MouseEventArgs e)
    {
        Grid? gd = e.Source as Grid;

        if(e.LeftButton == MouseButtonState.Pressed && gd == GD_Title)
        {
            if(_isMouseDownOnMove)
                this.DragMove();
            else
                _isMouseDownOnMove = true;
        }
        else
        {
            _isMouseDownOnMove = false;
        }
    }

    private void On_BTN_Create_Click(object sender, RoutedEventArgs e)
    {
        // The wait cursor and disabled button block repeat clicks while the checks run, and each
        // early return undoes both.
        this.Cursor = System.Windows.Input.Cursors.Wait;
        BTN_Create.IsEnabled = false;

        // 检查进程
        bool isRunning = App.CheckAppRunning();
        if(isRunning)
        {
            this.Cursor = Cursors.Arrow;
            BTN_Create.IsEnabled = true;
            return;
        }

        // 检查错误
        if(!_vm.Create())
        {
            this.Cursor = Cursors.Arrow;
            BTN_Create.IsEnabled = true;
            return;
        }

        // 创建账户
        LaunchAnimateWindow.ShowAnimationDialog();
        // The predicate is never true, so this just blocks the calling thread for 500 ms after the
        // animation is shown, then closes the dialog.
        SpinWait.SpinUntil(() => false, 500);
        this.DialogResult = true;

        this.Cursor = Cursors.Arrow;
        BTN_Create.IsEnabled = true;
        return;
    }

    private void On_TXTBOX_Username_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // Marking the input handled drops characters the view model rejects before they reach the
        // text box.
        e.Handled = !_vm.IsUsernameTextAllowed(e.Text);
    }

    private void On_TXTBOX_Username_GotFocus(object sender, RoutedEventArgs e)
    {
        SetZIndex(SP_Username, Top_ZIndex);
        TIP_UsernameHint.Visibility = Visibility.Visible;
    }

    private void On_TXTBOX_Username_LostFocus(object sender, RoutedEventArgs e)
    {
        TIP_UsernameHint.Visibility = Visibility.Collapsed;
    }

    private void On_TXTBOX_Password_GotFocus(object sender, RoutedEventArgs e)
    {
        SetZIndex(SP_Password, Top_ZIndex);
        TIP_PwHint.Visibility = Visibility.Visible;
    }

    private void On_TXTBOX_Password_LostFocus(object sender, RoutedEventArgs e)
    {
        TIP_PwHint.Visibility = Visibility.Collapsed;
    }

    private void On_VisiblePasswordBox_GotFocus(object sender, RoutedEventArgs e)
    {
        SetZIndex(SP_Confirm, Top_ZIndex);
    }

    private void On_TXTBOX_PasswordHint_GotFocus(object sender, RoutedEventArgs e)
    {
        SetZIndex(SP_Hint, Top_ZIndex);
        TIP_Hint.Visibility = Visibility.Visible;
    }

    private void On_TXTBOX_PasswordHint_LostFocus(object sender, RoutedEventArgs e)
    {
        TIP_Hint.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Uses the same layering as the other dialogs, except the panel after the focused one gets 0
    /// instead of -1. Focusing SP_Password gives SP_Username 4, SP_Password 5, SP_Confirm 0 and
    /// SP_Hint 4. Focusing SP_Hint wraps to index 0 and sets SP_Username to 0.
    /// </summary>
    private void SetZIndex(StackPanel sp, int idx = Top_ZIndex)
    {
        // 前景板上移
        List<StackPanel> ins = new List<StackPanel>();
        ins.Add(SP_Username);
        ins.Add(SP_Password);
        ins.Add(SP_Confirm);
        ins.Add(SP_Hint);

        for(int i = 0; i < ins.Count; i++)
        {
            StackPanel u = ins.ElementAt(i);
            if(u == sp)
            {
                Panel.SetZIndex(u, idx);
                int vIdx = (++i) % ins.Count;
                Panel.SetZIndex(ins.ElementAt(vIdx), 0);
            }
            else
            {
                Panel.SetZIndex(u, idx - 1);
            }
        }
    }

    #endregion
}
