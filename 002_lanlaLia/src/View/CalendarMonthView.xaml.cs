/*
 * Month view code-behind that reports the header column width to CalendarVM and keeps the item
 * list at least 540 high.
 */
using lanlaLia.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.View
{
    /// <summary>
    /// CalendarMonthView.xaml 的互動邏輯
    /// </summary>
    public partial class CalendarMonthView
    {
        #region - Constructors -

        /// <summary> 建構 </summary>
        public CalendarMonthView()
        {
            DateTime dt = DateTime.Now;
            this.InitializeComponent();

            TimeSpan span = DateTime.Now - dt;
        }

        #endregion

        #region - Event -

        /// <summary> 調整大小改變事件 </summary>
        private void On_CalendarHeader_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.DataContext is CalendarVM vm)
            {
                vm.HeaderWidth = e.NewSize.Width;
            }
        }
        private void On_GD_Items_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Below 540 the items control is fixed at 540; otherwise NaN restores automatic sizing
            // to the grid.
            if (GD_Items.ActualHeight < 540)
            {
                IC_Items.Height = 540;
            }
            else
            {
                IC_Items.Height = double.NaN;
            }
        }
        /// <summary> 可見改變事件 </summary>
        private void On_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is CalendarVM vm && this.IC_Header.Items.Count > 0)
            {
                // Division happens before the +1: a 700-wide header with 7 items gives 100 + 1 =
                // 101; the Count check avoids dividing by zero.
                vm.HeaderWidth = this.IC_Header.ActualWidth / this.IC_Header.Items.Count + 1;
            }
        }
        #endregion
    }
}
