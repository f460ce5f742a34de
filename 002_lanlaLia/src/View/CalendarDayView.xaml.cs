/*
 * Day view of the calendar that keeps the row header and item scroll viewers vertically in step
 * and gives CalendarVM a row height so both columns lay rows out alike.
 */
using System.Windows;
using System.Windows.Controls;
using lanlaLia.ViewModel;

namespace lanlaLia.View
{
    /// <summary>
    /// CalendarDayView.xaml 的互動邏輯
    /// </summary>
    public partial class CalendarDayView
    {
        #region - Constructors -

        /// <summary> 建構 </summary>
        public CalendarDayView()
        {
            this.InitializeComponent();
        }

        #endregion

        #region - Event -

        private void SV_RowHeader_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Each scroll viewer copies its vertical offset to the other, so scrolling either
            // column moves both.
            this.SV_Items.ScrollToVerticalOffset(this.SV_RowHeader.ContentVerticalOffset); // 滾動條偏移動量(垂直滾動)
        }
        private void SV_Items_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            this.SV_RowHeader.ScrollToVerticalOffset(this.SV_Items.ContentVerticalOffset); // 滾動條偏移動量(垂直滾動)
        }
        /// <summary> 調整大小改變事件 </summary>
        private void On_CalendarItemView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.DataContext is CalendarVM vm)
            {
                vm.RowHeaderHeight = e.NewSize.Height;
            }
        }
        /// <summary> 可見改變事件 </summary>
        private void On_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is CalendarVM vm && this.IC_RowHeader.Items.Count > 0)
            {
                // Average row height: a 480-high header with 24 items gives 20; the Count check
                // avoids dividing by zero.
                vm.RowHeaderHeight = this.IC_RowHeader.ActualHeight / this.IC_RowHeader.Items.Count;
            }
        }

        #endregion
    }
}
