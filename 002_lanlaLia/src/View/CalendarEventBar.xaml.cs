/*
 * Calendar event bar: a click opens its detail popup and raises DetailOpened so the hosting view
 * can close the previously opened bar's popup, while a double click runs the edit command when the
 * DataContext is a ScheduleVM.
 */
using System;
using System.Windows;
using System.Windows.Input;
using lanlaLia.ViewModel;

namespace lanlaLia.View
{
    /// <summary>
    /// CalendarEventBar.xaml 的互動邏輯
    /// </summary>
    public partial class CalendarEventBar
    {
        #region - Events -

        /// <summary> 事件詳細資料開啟 </summary>
        public event Action<CalendarEventBar> DetailOpened;

        #endregion

        #region - Constructors -

        /// <summary> 建構 </summary>
        public CalendarEventBar()
        {
            this.InitializeComponent();
        }

        #endregion

        #region - Event -

        private void On_BTN_Close_Click(object sender, RoutedEventArgs e)
        {
            this.POP_Detail.IsOpen = false;
        }
        private void On_Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.POP_Detail.IsOpen = true;
            // The popup opens before the event is raised, so handlers already see this bar's
            // detail as open.
            this.RaiseDetailOpened();
        }
        /// <summary> 滑鼠雙擊事件(只編輯) </summary>
        private void On_CalendarEventBar_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext is ScheduleVM vm)
            {
                vm.CmdEdit.Execute(null);
            }
        }

        #endregion

        /// <summary> 觸發詳細資料開啟事件 </summary>
        public void RaiseDetailOpened()
        {
            this.DetailOpened?.Invoke(this);
        }
    }
}
