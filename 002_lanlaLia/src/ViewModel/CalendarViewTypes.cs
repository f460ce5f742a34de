/*
 * Lists the calendar view kinds; None is zero, so it is the default value.
 */
using lanlaLia.Model;
using lanlaLia.View;
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.ViewModel
{
    public enum CalendarViewTypes {
        None = 0,
        Month,
        Weekly,
        Day,
        All,
    }
}
