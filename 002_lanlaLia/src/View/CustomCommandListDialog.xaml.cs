/*
 * Shows an editable list of custom commands, with the caller's collection as the ItemsSource. OK
 * checks the items in order and stops at the first error, showing a single message and keeping the
 * dialog open. If no item fails, or the list is empty, the dialog closes with true. Cancel closes
 * it with false.
 */
using lanlaLia.Tool;
using lanlaLia.ViewModel;
using System.Collections.ObjectModel;
using System.Windows;

namespace lanlaLia.View;
/// <summary>
/// CustomCommandListDialog.xaml 的交互逻辑
/// </summary>
public partial class CustomCommandListDialog : Window
{
    #region == 字段 ==

    // 数据
    ObservableCollection<CustomCommandVM> _customCommandColle;

    #endregion

    #region == 生命周期 ==

    public CustomCommandListDialog(ObservableCollection<CustomCommandVM> colle)
    {
        InitializeComponent();

        _customCommandColle = colle;
        IC_CommandList.ItemsSource = _customCommandColle;
    }

    #endregion

    #region == 事件处理 ==

    private void On_BTN_Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    private void On_BTN_OK_Click(object sender, RoutedEventArgs e)
    {
        // 出现的错误
        string errString = "";

        foreach(var item in _customCommandColle)
        {
            // 名称检查
            if(item.CheckNameEmptyError())
            {
                // An empty name and an empty command text both show the same resource message.
                errString = (string)Application.Current.FindResource("str_CommandCannotBeEmpty");
                break;
            }

            // 命令文本
            if(item.CheckCommandTextEmptyError())
            {
                errString = (string)Application.Current.FindResource("str_CommandCannotBeEmpty");
                break;
            }

            // 命令格式错误
            if(item.CommandText != "" && item.CheckCommandFormatError())
            {
                errString = (string)Application.Current.FindResource("str_WrongCommandFormat");
                break;
            }
        }

        if(errString != "")
        {
            MessageDialog.Show(errString);
        }
        else
        {
            // 确认
            DialogResult = true;
        }
    }

    #endregion
}
