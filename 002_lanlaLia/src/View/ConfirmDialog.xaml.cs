/*
 * Offers a static Show that opens a modal OK/Cancel dialog on the application dispatcher and
 * returns whether OK was pressed. With no owner given, it uses the most recently listed open
 * window that is not itself a ConfirmDialog. The message text comes from the Message dependency
 * property, which the XAML can bind to.
 */
using lanlaLia.Tool;
using System.Linq;
using System.Windows;

namespace lanlaLia.View;
/// <summary>
/// ConfirmDialog.xaml 的交互逻辑
/// </summary>
public partial class ConfirmDialog : Window
{
    #region == 字段 ==
    public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(ConfirmDialog));
    #endregion

    #region == 属性 ==

    public string Message {
        get => (string)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    #endregion

    #region == 方法 ==

    /// <summary>
    /// 公开显示接口
    /// </summary>
    public static bool Show(string title, string message, Window owner = null)
    {
        bool ret = false;
        // Invoke runs synchronously, so ret is set before Show returns, even when Show is called
        // from a worker thread.
        Application.Current.Dispatcher.Invoke(() =>
        {
            // 实例化
            ConfirmDialog dlg = new ConfirmDialog()
            {
                Owner = owner ?? GetLastWindow(),
                Title = title,
                Message = message
            };

            // 显示
            ret = dlg.ShowDialogWithMask() == true;
        });
        return ret;
    }

    private static Window GetLastWindow()
    {
        try
        {
            var wins = Application.Current.Windows.OfType<Window>().ToList();
            // Leaves out other confirm dialogs, so a new one is not owned by another confirm
            // dialog.
            wins.RemoveAll(x => x.GetType() == typeof(ConfirmDialog));
            return wins.LastOrDefault();
        }
        catch
        {
            return null;
        }
    }

    #endregion

    #region == 生命周期 ==

    public ConfirmDialog()
    {
        InitializeComponent();
    }

    #endregion

    #region == 事件处理 ==

    private void On_Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    private void On_OK_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    #endregion
}
