/*
 * Keeps the weekly calendar's row-header and item panes scrolling together vertically, and passes
 * the measured column width and row height to the CalendarVM in the DataContext. Size-change
 * events feed those two values as the layout changes. When the control becomes visible, they are
 * worked out again from the item controls. If the DataContext is not a CalendarVM, every handler
 * does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using lanlaLia.ViewModel;

namespace lanlaLia.View;

/// <summary>
/// CalendarWeeklyView.xaml 的交互逻辑
/// </summary>
public partial class CalendarWeeklyView : UserControl {
    #region == 生命周期 ==

    public CalendarWeeklyView() {
        InitializeComponent();
    }

    #endregion

    #region == 事件处理 ==

    /// <summary>
    /// Each pane copies the other's offset, so scrolling either one moves both.
    /// </summary>
    private void SV_RowHeader_ScrollChanged(object sender, ScrollChangedEventArgs e) {
        // 竖向滚动同步
        SV_Items.ScrollToVerticalOffset(SV_RowHeader.ContentVerticalOffset);
    }

    private void SV_Items_ScrollChanged(object sender, ScrollChangedEventArgs e) {
        // 竖向滚动同步
        SV_RowHeader.ScrollToVerticalOffset(SV_Items.ContentVerticalOffset);
    }

    /// <summary>
    /// 列表头尺寸变化
    /// </summary>
    private void On_CalendarHeader_SizeChanged(object sender, SizeChangedEventArgs e) {
        CalendarVM? vm = this.DataContext as CalendarVM;
        if(vm != null) {
            vm.HeaderWidth = e.NewSize.Width;   // 记录
        }
    }

    /// <summary>
    /// 行头尺寸变化
    /// </summary>
    private void On_CalendarItemView_SizeChanged(object sender, SizeChangedEventArgs e) {
        CalendarVM? vm = this.DataContext as CalendarVM;
        if(vm != null) {
            vm.RowHeaderHeight = e.NewSize.Height;   // 记录
        }
    }

    /// <summary>
    /// 控件可见性变化
    /// </summary>
    private void On_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
        // 需在有数据后运算
        CalendarVM? vm = this.DataContext as CalendarVM;
        if(vm != null) {
            if(IC_Header.Items.Count > 0 && IC_RowHeader.Items.Count > 0) {
                // The width is divided first and then 1 is added, so 700 px over 7 header items
                // gives 101.
                vm.HeaderWidth = IC_Header.ActualWidth / IC_Header.Items.Count + 1;
                vm.RowHeaderHeight = IC_RowHeader.ActualHeight / IC_RowHeader.Items.Count;
            }
        }
    }

    #endregion
}
