/*
 * One calendar cell showing as many event bars as its height allows, with popups for the full list
 * and for a single row's list, and at most one bar detail popup open at a time.
 */
using lanlaLia.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.View
{
    /// <summary>
    /// CalendarItemView.xaml 的互動邏輯
    /// </summary>
    public partial class CalendarItemView
    {
        #region - Constructors -

        /// <summary>
        /// Bar whose detail popup opened last, closed when a different bar opens its own.
        /// </summary>
        private CalendarEventBar _lastDetailOpenedEventBar;
 
        public CalendarItemView()
        {
            CalendarEventItemVM itemVM = new CalendarEventItemVM();

            DateTime dt = DateTime.Now;
            this.InitializeComponent();
            // The row popup starts with an empty CalendarEventItemVM until a row's More button
            // swaps in that row's view model.
            this.POP_RowList.DataContext = itemVM; // RowPopup
            TimeSpan span = DateTime.Now - dt;
        }

        #endregion

        #region - Event -

        private void On_BTN_More_Click(object sender, RoutedEventArgs e)
        {
            // Cell width plus 20, capped at 220: a 150-wide cell gives 170, a 300-wide cell gives
            // 220.
            this.BD_More.Width = Math.Min(this.ActualWidth + 20, 220);
            this.POP_AllList.IsOpen = true;
        }
        private void On_BTN_Close_Click(object sender, RoutedEventArgs e)
        {
            this.POP_AllList.IsOpen = false;
        }
        /// <summary> 調整大小改變事件 </summary>
        private void On_ItemsControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.DataContext is CalendarItemVM vm)
            {
                // The cast applies before the division, so integer division counts whole 16-unit
                // lines: 100.7 gives 100 / 16 = 6.
                vm.MaxShortListCount = (int)e.NewSize.Height / 16;
            }
        }
        private void On_BTN_MoreRowBar_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is CalendarEventItemVM vm)
            {
                this.BD_RowMore.Width = Math.Min(this.ActualWidth + 20, 220);
                this.POP_RowList.DataContext = vm;
                this.POP_RowList.PlacementTarget = btn.Tag as UIElement;

                vm.IsPopupDetail = true;
            }
        }
        private void On_BTN_RowClose_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is CalendarEventItemVM vm)
            {
                vm.IsPopupDetail = false;
            }
        }
        private void On_CalendarEventBar_DetailOpened(CalendarEventBar sender)
        {
            // Reopening the same bar leaves its popup open.
            if (null != this._lastDetailOpenedEventBar && false == ReferenceEquals(this._lastDetailOpenedEventBar, sender))
            {
                this._lastDetailOpenedEventBar.POP_Detail.IsOpen = false;
            }
            this._lastDetailOpenedEventBar = sender;
        }

        #endregion
    }
}
