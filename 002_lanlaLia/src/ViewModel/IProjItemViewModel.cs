/*
 * Declares the properties a project item view model exposes: name and memo text, an icon,
 * scheduled state as a Visibility value, error and selection flags, and two observable
 * collections.
 */
using CsvHelper;
using lanlaLia.Model;
using lanlaLia.View;
using lanlaLia.View.Component;
using Serilog;
using Serilog.Filters;
using System.Collections.ObjectModel;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace lanlaLia.ViewModel{
    internal interface IProjItemViewModel {
        string Name { get; set; }
        string Memo { get; set; }
        ImageSource Icon { get; set; }
        Visibility IsScheduled { get; set; }
        bool IsErrorOccur { get; set; }
        bool IsSelected { get; set; }
        /// <summary>
        /// Both collections have public setters, so an implementer may replace a whole collection
        /// as well as change its items.
        /// </summary>
        ObservableCollection<ScheduleVM> ScheduleColle { get; set; }
        ObservableCollection<bool> ScheduleEnableColle { get; set; }

    }
}
