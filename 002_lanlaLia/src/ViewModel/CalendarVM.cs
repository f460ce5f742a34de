/*
 * Drives a calendar that shows schedules in day, week and month grids or as a flat list. Static
 * builders make fresh cell and header lists. UpdateItem picks the builders for the view, and a
 * background task copies their values into long-lived observable collections. UpdateEvent then
 * places the selected object's schedules in the matching cells. Each collection has its own lock
 * registered with WPF, so background changes reach the bound views. A mask flag is shown during a
 * rebuild and hidden after the dispatcher goes idle. The view flags, ViewType and the 24-hour
 * switch call one another, so setting any of them can start a rebuild.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using lanlaLia.Common;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.UIClass;

namespace lanlaLia.ViewModel
{
    public class CalendarVM : ViewModelBase
    {
        #region Filed
        /// <summary>
        /// The last cell width and row header height, which are pushed into each cell of the active
        /// grid. They are stored even while no grid is loaded, so the IsItemsLoaded setter can
        /// apply them later.
        /// </summary>
        private double _headerWidth = 0;
        private double _rowHeaderHeight = 0;

        /// <summary>
        /// The constructor sets this to All before it sets IsAllViewChecked. The ViewType
        /// assignment inside that setter then finds no change, so no rebuild runs during
        /// construction.
        /// </summary>
        private CalendarViewTypes _viewType;
        private Visibility _windowMaskVisibility;

        /// <summary>
        /// The date the grid is built around. The builders start their cells at midnight, so the
        /// time of day held here does not move any cell.
        /// </summary>
        private DateTime _currentDateTime;
        private string _currentDateTimeText = null;
        private DateTime _todayDateTime;


        /// <summary>
        /// The group, group tag or device whose schedules are listed. Null leaves every grid cell
        /// without events and the schedule list empty.
        /// </summary>
        private object _selObject;


        private string _prevTooltipText = null;
        private string _todayTooltipText = null;
        private string _nextTooltipText = null;

        /// <summary>
        /// The four view flags are kept mutually exclusive: each setter that turns its flag on
        /// clears the other three and switches ViewType.
        /// </summary>
        private bool _isDayViewChecked = false;
        private bool _isWeeklyViewChecked = false;
        private bool _isMonthViewChecked = false;
        private bool _isAllViewChecked;

        /// <summary>
        /// The backing value for IsUse24HoreTimeFormat. It starts false, so the constructor's
        /// assignment of true counts as a change and runs ChangeTo24Hour once.
        /// </summary>
        private bool _isUse24HourTimeFormat;

        /// <summary>
        /// False while a background rebuild copies into the collections. Setting it true pushes the
        /// stored sizes into each cell of the active grid.
        /// </summary>
        private bool _isItemsLoaded = false;
        #region Weekly Filed
        /// <summary>
        /// Each grid collection has its own lock object, passed to EnableCollectionSynchronization.
        /// WPF then takes the same lock when reading the collection that AccessCollection takes
        /// when the background copy writes to it.
        /// </summary>
        private object _lockWeeklyColleObj;
        private ObservableCollection<CalendarItemVM> _weeklyItemColle;

        private object _lockWeeklyColumnColleObj;
        private ObservableCollection<CalendarItemVM> _weeklyColumnColle;

        private object _lockWeeklyRowColleObj;
        private ObservableCollection<CalendarItemVM> _weeklyRowColle;
        #endregion

        #region Month Filed
        private object _lockMonthColleObj;
        private ObservableCollection<CalendarItemVM> _monthItemColle;

        private object _lockMonthColumnColleObj;
        private ObservableCollection<CalendarItemVM> _monthColumnColle;

        private object _lockMonthRowColleObj;
        private ObservableCollection<CalendarItemVM> _monthRowColle;
        #endregion

        #region Day Filed
        private object _lockDayColleObj;
        private ObservableCollection<CalendarItemVM> _dayItemColle;

        private object _lockDayColumnColleObj;
        private ObservableCollection<CalendarItemVM> _dayColumnColle;

        private object _lockDayRowColleObj;
        private ObservableCollection<CalendarItemVM> _dayRowColle;
        #endregion

        #region All Filed
        /// <summary>
        /// The lock for ScheduleColle. The lock statements around its Add and Clear calls use the
        /// same object that is registered with WPF in the constructor.
        /// </summary>
        private object _lockScheduleColleObj;
        #endregion

        /// <summary>
        /// Each command is created on first read and only forwards a fixed key string to
        /// CommandAction.
        /// </summary>
        private CommandBase _cmdPrev;
        private CommandBase _cmdNext;
        private CommandBase _cmdToday;
        private CommandBase _cmdAddSchedule;
        private CommandBase _cmdEditScheduel;
        private CommandBase _cmdDeleteSchedule;

        /// <summary>
        /// Weekday resource keys ordered Sunday first, matching the numeric DayOfWeek values 0 to
        /// 6, so (int)DayOfWeek indexes this list directly. FindResource looks each key up in the
        /// application's resources.
        /// </summary>
        private static List<string> Header_Key = new List<string>()
        {
            "str_Sunday",
            "str_Monday",
            "str_Tuesday",
            "str_Wednesday",
            "str_Thursday",
            "str_Friday",
            "str_Saturday",
        };
        #endregion

        #region Constructor

        /// <summary>
        /// Creates the ten collections, their default views and their locks, then selects the All
        /// view and 24-hour labels. No grid is built here.
        /// </summary>
        public CalendarVM()
        {
            #region Weekly Collection
            this._lockWeeklyColleObj = new object();
            this._weeklyItemColle = new ObservableCollection<CalendarItemVM>();
            // GetDefaultView returns the view WPF uses for this collection, so the exposed
            // property and any direct binding to the collection share one view.
            this.WeeklyItemsColleView = CollectionViewSource.GetDefaultView(this._weeklyItemColle);
            // Registers the lock so the collection accepts changes from the background rebuild
            // task. Without it, WPF rejects changes to a bound collection made from a thread other
            // than the one that owns the binding.
            BindingOperations.EnableCollectionSynchronization(this._weeklyItemColle, this._lockWeeklyColleObj);

            this._lockWeeklyColumnColleObj = new object();
            this._weeklyColumnColle = new ObservableCollection<CalendarItemVM>();
            this.WeeklyColumnHeaderColleView = CollectionViewSource.GetDefaultView(this._weeklyColumnColle);
            BindingOperations.EnableCollectionSynchronization(this._weeklyColumnColle, this._lockWeeklyColumnColleObj);

            this._lockWeeklyRowColleObj = new object();
            this._weeklyRowColle = new ObservableCollection<CalendarItemVM>();
            this.WeeklyRowHeaderColleView = CollectionViewSource.GetDefaultView(this._weeklyRowColle);
            BindingOperations.EnableCollectionSynchronization(this._weeklyRowColle, this._lockWeeklyRowColleObj);
            #endregion

            #region Month Collection
            this._lockMonthColleObj = new object();
            this._monthItemColle = new ObservableCollection<CalendarItemVM>();
            this.MonthItemsColleView = CollectionViewSource.GetDefaultView(this._monthItemColle);
            BindingOperations.EnableCollectionSynchronization(this._monthItemColle, this._lockMonthColleObj);

            this._lockMonthColumnColleObj = new object();
            this._monthColumnColle = new ObservableCollection<CalendarItemVM>();
            this.MonthColumnHeaderColleView = CollectionViewSource.GetDefaultView(this._monthColumnColle);
            BindingOperations.EnableCollectionSynchronization(this._monthColumnColle, this._lockMonthColumnColleObj);

            this._lockMonthRowColleObj = new object();
            this._monthRowColle = new ObservableCollection<CalendarItemVM>();
            this.MonthRowHeaderColleView = CollectionViewSource.GetDefaultView(this._monthRowColle);
            BindingOperations.EnableCollectionSynchronization(this._monthRowColle, this._lockMonthRowColleObj);
            #endregion

            #region Day Collection
            this._lockDayColleObj = new object();
            this._dayItemColle = new ObservableCollection<CalendarItemVM>();
            this.DayItemsColleView = CollectionViewSource.GetDefaultView(this._dayItemColle);
            BindingOperations.EnableCollectionSynchronization(this._dayItemColle, this._lockDayColleObj);

            this._lockDayColumnColleObj = new object();
            this._dayColumnColle = new ObservableCollection<CalendarItemVM>();
            this.DayColumnHeaderColleView = CollectionViewSource.GetDefaultView(this._dayColumnColle);
            BindingOperations.EnableCollectionSynchronization(this._dayColumnColle, this._lockDayColumnColleObj);

            this._lockDayRowColleObj = new object();
            this._dayRowColle = new ObservableCollection<CalendarItemVM>();
            this.DayRowHeaderColleView = CollectionViewSource.GetDefaultView(this._dayRowColle);
            BindingOperations.EnableCollectionSynchronization(this._dayRowColle, this._lockDayRowColleObj);
            #endregion

            #region All Collection
            this._lockScheduleColleObj = new object();
            this.ScheduleColle = new ObservableCollection<ScheduleVM>();
            this.ScheduleColleView = CollectionViewSource.GetDefaultView(this.ScheduleColle);
            BindingOperations.EnableCollectionSynchronization(this.ScheduleColle, this._lockScheduleColleObj);
            #endregion

            // Setting the field first means IsAllViewChecked's assignment of ViewType = All
            // changes nothing and starts no UpdateItem.
            this._viewType = CalendarViewTypes.All;
            this.IsAllViewChecked = true;
            // The field starts false, so this runs ChangeTo24Hour. In the All view that only walks
            // the still-empty ScheduleColle.
            this.IsUse24HoreTimeFormat = true;

            // Visibility defaults to Visible, so this assignment is a real change and raises the
            // notification that hides the mask.
            this.WindowMaskVisibility = Visibility.Hidden;
            this.IsItemsLoaded = false;
        }
        #endregion

        #region Properties

        /// <summary>
        /// The column width of the current grid. When a grid is loaded, a change is copied into
        /// every cell of the active view's item collection. In the All view the loop runs over an
        /// empty throwaway collection, so only the stored value changes.
        /// </summary>
        public double HeaderWidth
        {
            get => this._headerWidth;
            set
            {
                if (this._headerWidth != value)
                {
                    this._headerWidth = value;
                    RaisePropertyChanged("HeaderWidth");

                    if (IsItemsLoaded)
                    {
                        ObservableCollection<CalendarItemVM> calColle = new ObservableCollection<CalendarItemVM>();
                        if (this.ViewType == CalendarViewTypes.Day)
                        {
                            calColle = this._dayItemColle;
                        }
                        else if (this.ViewType == CalendarViewTypes.Weekly)
                        {
                            calColle = this._weeklyItemColle;
                        }
                        else if (this.ViewType == CalendarViewTypes.Month)
                        {
                            calColle = this._monthItemColle;
                        }

                        foreach (CalendarItemVM ele in calColle)
                            ele.HeaderWidth = this._headerWidth;
                    }
                }
            }
        }
        /// <summary>
        /// Handled like HeaderWidth: the value is stored, announced, and copied into each cell of
        /// the active grid only while IsItemsLoaded is true.
        /// </summary>
        public double RowHeaderHeight
        {
            get => this._rowHeaderHeight;
            set
            {
                if (this._rowHeaderHeight != value)
                {
                    this._rowHeaderHeight = value;
                    RaisePropertyChanged("RowHeaderHeight");

                    if (IsItemsLoaded)
                    {
                        ObservableCollection<CalendarItemVM> calColle = new ObservableCollection<CalendarItemVM>();
                        if (this.ViewType == CalendarViewTypes.Day)
                        {
                            calColle = this._dayItemColle;
                        }
                        else if (this.ViewType == CalendarViewTypes.Weekly)
                        {
                            calColle = this._weeklyItemColle;
                        }
                        else if (this.ViewType == CalendarViewTypes.Month)
                        {
                            calColle = this._monthItemColle;
                        }

                        foreach (CalendarItemVM ele in calColle)
                            ele.RowHeaderHeight = this._rowHeaderHeight;
                    }
                }
            }
        }

        /// <summary>
        /// Changing the view first sets the matching check flag. That flag's setter clears the
        /// other flags and assigns ViewType back, but the inner assignment finds the value already
        /// stored and stops, so the recursion ends after one step.
        /// </summary>
        public CalendarViewTypes ViewType
        {
            get => this._viewType;
            set
            {
                if (this._viewType != value)
                {
                    this._viewType = value;
                    switch (this._viewType)
                    {
                        case CalendarViewTypes.Month:
                            this.IsMonthViewChecked = true;
                            break;
                        case CalendarViewTypes.Weekly:
                            this.IsWeeklyViewChecked = true;
                            break;
                        case CalendarViewTypes.Day:
                            this.IsDayViewChecked = true;
                            break;
                        case CalendarViewTypes.All:
                            this.IsAllViewChecked = true;
                            break;
                    }
                    // A view change always rebuilds around the current time, not around
                    // CurrentDateTime. Switching from month to week therefore lands on the week
                    // holding today.
                    this.UpdateItem(DateTime.Now, this._viewType);

                    RaisePropertyChanged("ViewType");
                    // The tooltip getters compute their text from the check flags, so these
                    // notifications make the bindings fetch the text for the new view.
                    RaisePropertyChanged("PrevTooltipText");
                    RaisePropertyChanged("NextTooltipText");
                    RaisePropertyChanged("TodayTooltipText");
                }
            }
        }
        /// <summary>
        /// No equality check, so every assignment raises the notification. Assigning it does not
        /// rebuild the grid by itself.
        /// </summary>
        public DateTime CurrentDateTime
        {
            get => this._currentDateTime;
            set
            {
                this._currentDateTime = value;
                RaisePropertyChanged("CurrentDateTime");
            }
        }
        public string CurrentDateTimeText
        {
            get => this._currentDateTimeText;
            set
            {
                this._currentDateTimeText = value;
                RaisePropertyChanged("CurrentDateTimeText");
            }
        }
        public DateTime TodayDateTime
        {
            get => _todayDateTime;
            set
            {
                this._todayDateTime = value;
                RaisePropertyChanged("TodayDateTime");
            }
        }
        /// <summary>
        /// Setting true clears the other three flags and switches ViewType to Day, which rebuilds
        /// the grid. Setting false changes only this flag, and the view stays as it was.
        /// </summary>
        public bool IsDayViewChecked
        {
            get => this._isDayViewChecked;
            set
            {
                if (this._isDayViewChecked != value)
                {
                    this._isDayViewChecked = value;
                    if (this._isDayViewChecked)
                    {
                        this.IsMonthViewChecked =
                        this.IsWeeklyViewChecked =
                        this.IsAllViewChecked = false;
                        this.ViewType = CalendarViewTypes.Day;
                    }

                    RaisePropertyChanged("IsDayViewChecked");
                }
            }
        }
        /// <summary>
        /// Same pattern as IsDayViewChecked, for the week view.
        /// </summary>
        public bool IsWeeklyViewChecked
        {
            get => this._isWeeklyViewChecked;
            set
            {
                if (this._isWeeklyViewChecked != value)
                {
                    this._isWeeklyViewChecked = value;
                    if (this._isWeeklyViewChecked)
                    {
                        this.IsMonthViewChecked =
                        this.IsDayViewChecked =
                        this.IsAllViewChecked = false;
                        this.ViewType = CalendarViewTypes.Weekly;
                    }
                    RaisePropertyChanged("IsWeeklyViewChecked");
                }
            }
        }
        public bool IsMonthViewChecked
        {
            get => this._isMonthViewChecked;
            set
            {
                if (this._isMonthViewChecked != value)
                {
                    this._isMonthViewChecked = value;
                    if (this._isMonthViewChecked)
                    {
                        this.IsWeeklyViewChecked =
                        this.IsDayViewChecked =
                        this.IsAllViewChecked = false;
                        this.ViewType = CalendarViewTypes.Month;
                    }
                    RaisePropertyChanged("IsMonthViewChecked");
                }
            }
        }
        public bool IsAllViewChecked
        {
            get => this._isAllViewChecked;
            set
            {
                if (this._isAllViewChecked != value)
                {
                    this._isAllViewChecked = value;
                    if (this._isAllViewChecked)
                    {
                        this.IsWeeklyViewChecked =
                        this.IsMonthViewChecked =
                        this.IsDayViewChecked = false;
                        this.ViewType = CalendarViewTypes.All;
                    }
                    RaisePropertyChanged("IsAllViewChecked");
                }
            }
        }
        /// <summary>
        /// The field is written before the row headers are rebuilt, because ChangeTo24Hour and
        /// ChangeToAMPM copy this property into every listed schedule.
        /// </summary>
        public bool IsUse24HoreTimeFormat
        {
            get => this._isUse24HourTimeFormat;
            set
            {
                if (this._isUse24HourTimeFormat != value)
                {
                    this._isUse24HourTimeFormat = value;

                    if (value == true)
                        this.ChangeTo24Hour();
                    else
                        this.ChangeToAMPM();

                    RaisePropertyChanged("IsUse24HoreTimeFormat");

                }
            }
        }
        /// <summary>
        /// Raises on every set, including a repeated false. UpdateItem's background task sets this
        /// false before copying and true afterwards. Size changes made in between are only stored,
        /// so the true branch catches the cells up.
        /// </summary>
        public bool IsItemsLoaded
        {
            get => this._isItemsLoaded;
            set
            {
                this._isItemsLoaded = value;
                RaisePropertyChanged("IsItemsLoaded");

                // Cells of the active view get both sizes. In the All view calColle stays an empty
                // throwaway collection.
                if (this._isItemsLoaded)
                {
                    ObservableCollection<CalendarItemVM> calColle = new ObservableCollection<CalendarItemVM>();
                    if (this.ViewType == CalendarViewTypes.Day)
                    {
                        calColle = this._dayItemColle;
                    }
                    else if (this.ViewType == CalendarViewTypes.Weekly)
                    {
                        calColle = this._weeklyItemColle;
                    }
                    else if (this.ViewType == CalendarViewTypes.Month)
                    {
                        calColle = this._monthItemColle;
                    }

                    foreach (CalendarItemVM ele in calColle)
                    {
                        ele.HeaderWidth = this._headerWidth;
                        ele.RowHeaderHeight = this._rowHeaderHeight;
                    }
                }
            }
        }
        /// <summary>
        /// No equality check. Changing the selection does not relist schedules until UpdateItem or
        /// UpdateEvent runs.
        /// </summary>
        public object SelectObject
        {
            get => this._selObject;
            set
            {
                this._selObject = value;
                RaisePropertyChanged("SelectObject");
            }
        }

        /// <summary>
        /// Each read looks the text up again from the check flags and stores it. The All view falls
        /// through to the previous-day text.
        /// </summary>
        public string PrevTooltipText
        {
            get
            {
                if (this.IsDayViewChecked)
                    this._prevTooltipText = (string)Application.Current.FindResource("str_PreviousDay");
                else if (this.IsWeeklyViewChecked)
                    this._prevTooltipText = (string)Application.Current.FindResource("str_PreviousWeek");
                else if (this.IsMonthViewChecked)
                    this._prevTooltipText = (string)Application.Current.FindResource("str_PreviousMonth");
                else
                    this._prevTooltipText = (string)Application.Current.FindResource("str_PreviousDay");

                return this._prevTooltipText;
            }
            set
            {
                this._prevTooltipText = value;
                RaisePropertyChanged("PrevTooltipText");
            }
        }
        /// <summary>
        /// Each read looks up the same str_Today resource, whatever view is active.
        /// </summary>
        public string TodayTooltipText
        {
            get
            {
                this._todayTooltipText = (string)Application.Current.FindResource("str_Today");
                return this._todayTooltipText;
            }
            set
            {
                this._todayTooltipText = value;
                RaisePropertyChanged("TodayTooltipText");
            }
        }
        public string NextTooltipText
        {
            get
            {
                if (this.IsDayViewChecked)
                    this._nextTooltipText = (string)Application.Current.FindResource("str_NextDay");
                else if (this.IsWeeklyViewChecked)
                    this._nextTooltipText = (string)Application.Current.FindResource("str_NextWeek");
                else if (this.IsMonthViewChecked)
                    this._nextTooltipText = (string)Application.Current.FindResource("str_NextMonth");
                else
                    this._nextTooltipText = (string)Application.Current.FindResource("str_NextDay");

                return this._nextTooltipText;
            }
            set
            {
                this._nextTooltipText = value;
                RaisePropertyChanged("NextTooltipText");
            }
        }
        /// <summary>
        /// Visible while a rebuild or event placement is under way. It is written from background
        /// tasks as well as the calling thread, and only a real change raises the notification.
        /// </summary>
        public Visibility WindowMaskVisibility
        {
            get => this._windowMaskVisibility;
            set
            {
                if (this._windowMaskVisibility != value)
                {
                    this._windowMaskVisibility = value;
                    RaisePropertyChanged("WindowMaskVisibility");
                }
            }
        }

        #region Weekly
        /// <summary>
        /// Default views over the grid collections, made once in the constructor. The collections
        /// behind them are refilled in place and never replaced.
        /// </summary>
        public ICollectionView WeeklyItemsColleView { get; private set; }
        public ICollectionView WeeklyColumnHeaderColleView { get; private set; }
        public ICollectionView WeeklyRowHeaderColleView { get; private set; }
        #endregion

        #region Month
        public ICollectionView MonthItemsColleView { get; private set; }
        public ICollectionView MonthColumnHeaderColleView { get; private set; }
        public ICollectionView MonthRowHeaderColleView { get; private set; }
        #endregion

        #region Day
        public ICollectionView DayItemsColleView { get; private set; }
        public ICollectionView DayColumnHeaderColleView { get; private set; }
        public ICollectionView DayRowHeaderColleView { get; private set; }
        #endregion

        #region All
        /// <summary>
        /// The flat list of schedules for the current selection. ListTotalSchedule rebuilds it, and
        /// it feeds both the All view and the event placement in the grids.
        /// </summary>
        public ObservableCollection<ScheduleVM> ScheduleColle { get; set; }
        public ICollectionView ScheduleColleView { get; private set; }
        #endregion

        /// <summary>
        /// Keys sent to CommandAction are the property names: CmdPrev, CmdNext, CmdToday,
        /// CmdAddSchedule, CmdEditSchedule and CmdDeleteSchedule.
        /// </summary>
        public CommandBase CmdPrev
        {
            get => this._cmdPrev ?? (this._cmdPrev = new CommandBase(x => this.ExecuteCommand("CmdPrev"), null));
        }
        public CommandBase CmdNext
        {
            get => this._cmdNext ?? (this._cmdNext = new CommandBase(x => this.ExecuteCommand("CmdNext"), null));
        }
        public CommandBase CmdToday
        {
            get => this._cmdToday ?? (this._cmdToday = new CommandBase(x => this.ExecuteCommand("CmdToday"), null));
        }
        public CommandBase CmdAddSchedule
        {
            get => this._cmdAddSchedule ?? (this._cmdAddSchedule = new CommandBase(x => this.ExecuteCommand("CmdAddSchedule"), null));
        }
        public CommandBase CmdEditSchedule
        {
            get => this._cmdEditScheduel ?? (this._cmdEditScheduel = new CommandBase(x => this.ExecuteCommand("CmdEditSchedule"), null));
        }
        public CommandBase CmdDeleteSchedule
        {
            get => this._cmdDeleteSchedule ?? (this._cmdDeleteSchedule = new CommandBase(x => this.ExecuteCommand("CmdDeleteSchedule"), null));
        }

        /// <summary>
        /// Handler for the command keys, given this view model. Its bool result is ignored, and
        /// with no handler set the commands do nothing.
        /// </summary>
        public Func<string, CalendarVM, bool> CommandAction { get; set; }

        #endregion

        #region Method
        private void ExecuteCommand(string cmdKey)
        {
            if (CommandAction != null)
                CommandAction(cmdKey, this);
        }

        /// <summary>
        /// Builds the 42 cells of a six-week month grid starting on the Sunday on or before the
        /// 1st. Cells outside the month get IsInCurrentDate false. IsToday compares against the
        /// clock at build time, so a grid left open past midnight keeps the old mark until rebuilt.
        /// </summary>
        public static List<CalendarItemVM> GetMonthItem(DateTime monthDate)
        {
            // Dropping to the 1st makes the grid identical for any day of the month passed in.
            monthDate = new DateTime(monthDate.Year, monthDate.Month, 1);
            List<CalendarItemVM> result = new List<CalendarItemVM>();
            // DayOfWeek counts Sunday as 0, so pro is the number of leading cells taken from the
            // previous month.
            int pro = (int)monthDate.DayOfWeek;
            DateTime startTime = DateTime.Now;

            // i runs from -pro up to 41 - pro, always 42 cells. With the 1st on a Wednesday, pro
            // is 3 and i runs from -3 to 38. The first cell is then the Sunday three days earlier,
            // and the last falls in the next month.
            for (int i = pro * (-1); i < 42 - pro; i++)
            {
                DateTime item = monthDate.AddDays(i);
                result.Add(new CalendarItemVM()
                {
                    Date = item,
                    DateText = string.Format($"{item.Day}"),
                    IsInCurrentDate = item.Month == monthDate.Month && item.Year == monthDate.Year,
                    IsToday = item.Year == DateTime.Now.Year && item.Month == DateTime.Now.Month && item.Day == DateTime.Now.Day,
                    IsDateTextVisible = true,
                    IsMonthViewItem = true,
                });

                // Shading alternates per week row: the cell index divided by 7 gives the row.
                // Cells 0-6 get 0, cells 7-13 get 1, and cells 14-20 get 0 again.
                result[result.Count - 1].TimeAlternationIndex = ((result.Count - 1) / 7) % 2;
            }

            TimeSpan span = DateTime.Now - startTime;
            return result;
        }

        /// <summary>
        /// Seven weekday headers, Sunday first, with text read from the application resources. They
        /// carry no dates and are the same for every month.
        /// </summary>
        public static List<CalendarItemVM> GetMonthHeader()
        {
            List<CalendarItemVM> result = new List<CalendarItemVM>();
            for (int i = 0; i < 7; i++)
            {
                result.Add(new CalendarItemVM()
                {
                    HeaderText = (string)Application.Current.FindResource(Header_Key.ElementAt(i)),
                    IsHeaderVisible = true,
                    IsDateTextVisible = false,
                    IsMonthViewItem = true,
                    HeaderHorizontalAlignment = HorizontalAlignment.Center,
                    HeaderVerticalAlignment = VerticalAlignment.Center,
                });
            }
            return result;
        }

        /// <summary>
        /// One header per day of the week that holds date, Sunday through Saturday, each at
        /// midnight. i runs from -pro to 6 - pro, so i + pro runs 0 to 6 and picks the weekday
        /// name. With date on a Tuesday, pro is 2 and the first header is two days earlier.
        /// </summary>
        public static List<CalendarItemVM> GetWeeklyColumnHeader(DateTime date)
        {
            List<CalendarItemVM> result = new List<CalendarItemVM>();
            int pro = (int)date.DayOfWeek;
            for (int i = pro * (-1); i < 7 - pro; i++)
            {
                // Rebuilding the date at midnight keeps date's time of day out of the header
                // dates.
                DateTime item = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                item = item.AddDays(i);

                result.Add(new CalendarItemVM
                {
                    Date = item,
                    DateText = string.Format($"{item.Day}"),
                    IsInCurrentDate = true,
                    IsToday = item.Year == DateTime.Now.Year && item.Month == DateTime.Now.Month && item.Day == DateTime.Now.Day,
                    IsDateTextVisible = true,
                    HeaderText = (string)Application.Current.FindResource(Header_Key.ElementAt(i + pro)),
                    IsHeaderVisible = true,
                    IsWeeklyViewItem = true,
                    HeaderHorizontalAlignment = HorizontalAlignment.Center,
                    HeaderVerticalAlignment = VerticalAlignment.Center,
                });

                // All seven headers sit in row 0, so each gets TimeAlternationIndex 0.
                result[result.Count - 1].TimeAlternationIndex = ((result.Count - 1) / 7) % 2;
            }
            return result;
        }

        /// <summary>
        /// Builds 24 hour labels with top-aligned text raised by 8 units, each with
        /// TimeAlternationIndex 1. UpdateItem and ChangeToAMPM overwrite the text when 12-hour
        /// display is on.
        /// </summary>
        public static List<CalendarItemVM> GetWeeklyRowHeader()
        {
            List<CalendarItemVM> result = new List<CalendarItemVM>();
            for (int i = 0; i < 24; i++)
            {
                result.Add(new CalendarItemVM
                {
                    HeaderText = i == 0 ? string.Empty : string.Format("{0:00}:00", i),
                    IsHeaderVisible = true,
                    IsWeeklyViewItem = true,
                    TimeAlternationIndex = 1,
                    HeaderHorizontalAlignment = HorizontalAlignment.Center,
                    HeaderVerticalAlignment = VerticalAlignment.Top,
                    HeaderMargin = new Thickness(0, -8, 0, 0),
                });
            }
            return result;
        }

        /// <summary>
        /// Builds 168 cells for the week holding date, laid out row by row: seven days for each of
        /// 24 hours. The cells start from midnight of date, so its time of day has no effect.
        /// UpdateItem relies on cells 0 and 6 being Sunday and Saturday at 00:00.
        /// </summary>
        public static List<CalendarItemVM> GetWeeklyItem(DateTime date)
        {
            List<CalendarItemVM> result = new List<CalendarItemVM>();

            int ars = (int)date.DayOfWeek;
            int offset = (-1) * ars; // 星期的偏移量
            for (int i = 0, index = 0; i < 24 * 7; i++, index++)
            {
                DateTime item = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                // i % 7 picks the day counted from Sunday and index / 7 the hour; the two counters
                // always hold the same value. For example, i = 10 gives Wednesday at 01:00.
                item = item.AddDays((i % 7) + offset);
                item = item.AddHours(index / 7); // 时间偏移量

                result.Add(new CalendarItemVM
                {
                    Date = item,
                    DateText = string.Format($"{item.Day}"),
                    IsInCurrentDate = true,
                    IsToday = item.Year == DateTime.Now.Year && item.Month == DateTime.Now.Month && item.Day == DateTime.Now.Day,
                    IsDateTextVisible = false,
                    IsWeeklyViewItem = true,
                });
                // Alternates per hour row: cells 0-6 get 0, and cells 7-13 get 1.
                result[result.Count - 1].TimeAlternationIndex = ((result.Count - 1) / 7) % 2;
            }

            return result;
        }

        /// <summary>
        /// A single header for dayDate at midnight, with its weekday name from Header_Key. The text
        /// is left-aligned and indented 44 units.
        /// </summary>
        public static List<CalendarItemVM> GetDayColumnHeader(DateTime dayDate)
        {
            List<CalendarItemVM> result = new List<CalendarItemVM>();

            result.Add(new CalendarItemVM
            {
                Date = new DateTime(dayDate.Year, dayDate.Month, dayDate.Day, 0, 0, 0),
                HeaderText = (string)Application.Current.FindResource(Header_Key.ElementAt((int)dayDate.DayOfWeek)),
                DateText = dayDate.Day.ToString(),
                IsHeaderVisible = true,
                IsDateTextVisible = true,
                IsInCurrentDate = true,
                IsToday = dayDate.Year == DateTime.Now.Year && dayDate.Month == DateTime.Now.Month && dayDate.Day == DateTime.Now.Day,
                IsDayViewItem = true,

                HeaderHorizontalAlignment = HorizontalAlignment.Left,
                HeaderVerticalAlignment = VerticalAlignment.Center,
                HeaderMargin = new Thickness(44, 0, 0, 0),
            });

            return result;
        }

        /// <summary>
        /// The same 24 labels as the week view, but marked as day view items.
        /// </summary>
        public static List<CalendarItemVM> GetDayRowHeader()
        {
            List<CalendarItemVM> result = new List<CalendarItemVM>();
            for (int i = 0; i < 24; i++)
            {
                result.Add(new CalendarItemVM
                {
                    HeaderText = i == 0 ? string.Empty : string.Format("{0:00}:00", i),
                    IsHeaderVisible = true,
                    IsDayViewItem = true,
                    TimeAlternationIndex = 1,
                    HeaderHorizontalAlignment = HorizontalAlignment.Center,
                    HeaderVerticalAlignment = VerticalAlignment.Top,
                    HeaderMargin = new Thickness(0, -8, 0, 0),
                });
            }
            return result;
        }

        /// <summary>
        /// Builds 24 hourly cells from 00:00 to 23:00 of dayDate, with no text.
        /// </summary>
        public static List<CalendarItemVM> GetDayItem(DateTime dayDate)
        {
            List<CalendarItemVM> result = new List<CalendarItemVM>();
            for (int i = 1; i <= 24; i++)
            {
                DateTime item = new DateTime(dayDate.Year, dayDate.Month, dayDate.Day, 0, 0, 0);
                item = item.AddHours(i - 1);
                result.Add(new CalendarItemVM
                {
                    Date = item,
                    HeaderText = string.Empty,
                    DateText = string.Empty,
                    IsDayViewItem = true,
                });
                // Dividing by 1 makes the shading change every hour: cell 0 gets 0, cell 1 gets 1,
                // and cell 2 gets 0.
                result[result.Count - 1].TimeAlternationIndex = ((result.Count - 1) / 1) % 2;
            }

            return result;
        }

        /// <summary>
        /// 更新当前视图的Calendar Items 及其Events
        /// </summary>
        /// <param name="currentDateTime"></param>
        /// <param name="viewType"></param>
        public void UpdateItem(DateTime currentDateTime, CalendarViewTypes viewType)
        {
            // Builds fresh cell and header lists for viewType around currentDateTime. A background
            // task then copies them into that view's collections and places the events. The method
            // returns before that task ends. The mask is shown here and hidden after the task has
            // queued its idle callback.
            DateTime startTime = DateTime.Now;
            List<CalendarItemVM> contentItem = new List<CalendarItemVM>();
            List<CalendarItemVM> colHeader = new List<CalendarItemVM>();
            List<CalendarItemVM> rowHeader = new List<CalendarItemVM>();

            ObservableCollection<CalendarItemVM> ItemsColle = new ObservableCollection<CalendarItemVM>();
            ObservableCollection<CalendarItemVM> ColumnHeaderColle = new ObservableCollection<CalendarItemVM>();
            ObservableCollection<CalendarItemVM> RowHeaderColle = new ObservableCollection<CalendarItemVM>();

            this.WindowMaskVisibility = Visibility.Visible;

            // If viewType differs from the current view, the ViewType setter first runs its own
            // UpdateItem around the current time, and this call then continues with
            // currentDateTime. When the view is unchanged the assignment does nothing.
            this.ViewType = viewType;
            this.CurrentDateTime = currentDateTime;

            switch (viewType)
            {
                case CalendarViewTypes.Month:
                    {
                        contentItem = CalendarVM.GetMonthItem(currentDateTime);
                        // The month view has no row headers. rowHeader stays empty, and copying it
                        // into _monthRowColle adds nothing.
                        colHeader = CalendarVM.GetMonthHeader();

                        this.CurrentDateTimeText = CulturesHelper.GetLocalScheduleDateTimeFormat(currentDateTime, true, true, false);

                        ItemsColle = this._monthItemColle;
                        ColumnHeaderColle = this._monthColumnColle;
                        RowHeaderColle = this._monthRowColle;
                    }
                    break;
                case CalendarViewTypes.Weekly:
                    {
                        contentItem = CalendarVM.GetWeeklyItem(currentDateTime);
                        colHeader = CalendarVM.GetWeeklyColumnHeader(currentDateTime);
                        rowHeader = CalendarVM.GetWeeklyRowHeader();

                        // Items 0 and 6 are the first hour row of the week grid, that is Sunday
                        // and Saturday at 00:00, so the text spans the whole week shown.
                        string currentDateString = string.Format("{0} ~ {1}",
                            CulturesHelper.GetLocalScheduleDateTimeFormat(contentItem[0].Date, true, true, true),
                            CulturesHelper.GetLocalScheduleDateTimeFormat(contentItem[6].Date, false, true, true));
                        this.CurrentDateTimeText = currentDateString;

                        ItemsColle = this._weeklyItemColle;
                        ColumnHeaderColle = this._weeklyColumnColle;
                        RowHeaderColle = this._weeklyRowColle;
                    }
                    break;
                case CalendarViewTypes.Day:
                    {
                        contentItem = CalendarVM.GetDayItem(currentDateTime);
                        colHeader = CalendarVM.GetDayColumnHeader(currentDateTime);
                        rowHeader = CalendarVM.GetDayRowHeader();

                        this.CurrentDateTimeText = CulturesHelper.GetLocalScheduleDateTimeFormat(currentDateTime, true, true, true);

                        ItemsColle = this._dayItemColle;
                        ColumnHeaderColle = this._dayColumnColle;
                        RowHeaderColle = this._dayRowColle;
                    }
                    break;
                case CalendarViewTypes.All:
                    {
                        // The All view has no grid. Only the schedule list is rebuilt, and the
                        // mask is hidden once the dispatcher is idle.
                        ListTotalSchedule(this.SelectObject);
                        Application.Current.Dispatcher.BeginInvoke(new Action(On_CalendarItemRenderingDone), DispatcherPriority.ContextIdle);
                        return;
                    }
            }

            // The builders always produce 24-hour labels. ChangeToAMPM refreshes the current row
            // header collection at once. The same 12-hour text is written into rowHeader so the
            // background copy below does not put the 24-hour text back.
            if (!IsUse24HoreTimeFormat)
            {
                this.ChangeToAMPM();
                SetTwelveHourHeaderText(rowHeader);
            }


            // The copy, the event placement and the IsItemsLoaded toggle run on a thread-pool task
            // that is not awaited. Callers can still see the previous contents right after this
            // method returns.
            Task tk = Task.Factory.StartNew(() =>
            {
                this.IsItemsLoaded = false;
                UpdateItemProperties(colHeader, ColumnHeaderColle);
                UpdateItemProperties(rowHeader, RowHeaderColle);
                UpdateItemProperties(contentItem, ItemsColle);
                // Events are placed only after the cells hold their new dates, because UpdateEvent
                // reads the first and last cell dates and each cell's Date.
                this.UpdateEvent();
                this.IsItemsLoaded = true;
                // Queued at ContextIdle, so the mask handler runs after higher-priority dispatcher
                // work such as binding updates and rendering.
                Application.Current.Dispatcher.BeginInvoke(new Action(On_CalendarItemRenderingDone), DispatcherPriority.ContextIdle);
            });

            TimeSpan span = DateTime.Now - startTime;
        }

        /// <summary>
        /// Reassigns schedules to the cells of the active grid. With no selection every cell is
        /// cleared. Otherwise the schedule list is rebuilt from SelectObject, and each schedule is
        /// added to every cell whose time slot it falls in.
        /// </summary>
        public void UpdateEvent()
        {
            ObservableCollection<CalendarItemVM> ItemsColle = new ObservableCollection<CalendarItemVM>();
            if (this.ViewType == CalendarViewTypes.Day)
            {
                ItemsColle = this._dayItemColle;
            }
            else if (this.ViewType == CalendarViewTypes.Weekly)
            {
                ItemsColle = this._weeklyItemColle;
            }
            else if (this.ViewType == CalendarViewTypes.Month)
            {
                ItemsColle = this._monthItemColle;
            }
            else if (this.ViewType == CalendarViewTypes.All)
            {
                return;
            }

            // An empty collection means the view's grid has not been filled yet, so there are no
            // cells to place events in.
            if (ItemsColle.Count == 0)
                return;

            // Clearing without relisting leaves ScheduleColle as it was, and the mask is not shown
            // on this path.
            if (this.SelectObject == null)
            {
                foreach (CalendarItemVM ele in ItemsColle)
                {
                    ele.ClearEvent();
                }
            }
            else
            {
                this.WindowMaskVisibility = Visibility.Visible;

                List<ScheduleVM> ScheduleList = new List<ScheduleVM>();

                // Relisting here means the placement always reflects the owners' current schedule
                // collections, not earlier additions made to ScheduleColle.
                ListTotalSchedule(this.SelectObject);

                ScheduleList.AddRange(this.ScheduleColle);


                // The window runs from the first cell's start to the end of the last cell: one day
                // past the last month cell, or one hour past the last week or day cell. In the
                // week view the last cell is Saturday 23:00, so the end is the following midnight.
                DateTime viewDateTimeStart = ItemsColle.First().Date;
                DateTime viewDateTimeEnd = ItemsColle.Last().IsMonthViewItem ? ItemsColle.Last().Date.AddDays(1) : ItemsColle.Last().Date.AddHours(1);

                // 清空当前中的所有事件, 才能依照新的视图重新渲染
                foreach (CalendarItemVM ele in ItemsColle)
                {
                    ele.ClearEvent();
                }

                // Sorting by CalendarEventTime makes each cell receive its events in that order.
                ScheduleList = ScheduleList.OrderBy(x => x.CalendarEventTime).ToList();

                foreach (ScheduleVM ele in ScheduleList)
                {
                    // Every listed schedule sends its edit and delete requests back through
                    // On_Schedule_CommandAction and takes the current time format.
                    ele.CommandAction = On_Schedule_CommandAction;

                    ele.IsShowTwentyFourFormat = this.IsUse24HoreTimeFormat;

                    #region OneTimeEvent
                    // These are exact type checks. A subclass of one of the three event types
                    // matches no branch and is not placed.
                    if (ele.ScheduledEvent.GetType() == typeof(OneTimeEvent))
                    {
                        OneTimeEvent oneTimeEvent = ele.ScheduledEvent as OneTimeEvent;

                        // The end bound covers the whole span of the last cell, so an event later
                        // on the last shown day still passes this check. In month view a cell
                        // takes the event if it starts within the 24 hours after the cell's
                        // midnight; in week and day views, within the hour after the cell's start.
                        if (oneTimeEvent.Date >= viewDateTimeStart && oneTimeEvent.Date <= viewDateTimeEnd)
                        {
                            // 需考量视图的类别
                            for (int i = 0; i < ItemsColle.Count; i++)
                            {
                                CalendarItemVM item = ItemsColle.ElementAt(i);

                                TimeSpan tSpan = oneTimeEvent.Date - item.Date;

                                if (item.IsMonthViewItem)
                                {
                                    // 若tSpan为正值, 则表示事件的起始时间大于被渲染Item的时间
                                    if (tSpan.TotalHours >= 0 && tSpan.TotalHours < 24)
                                    {
                                        item.AddEvent(ele);
                                    }
                                }
                                else if (item.IsWeeklyViewItem || item.IsDayViewItem)
                                {
                                    if (tSpan.TotalHours >= 0 && tSpan.TotalHours < 1)
                                    {
                                        item.AddEvent(ele);
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    #region Every Day Event
                    else if (ele.ScheduledEvent.GetType() == typeof(EveryDayEvent))
                    {
                        // The occurrence is the cell's day at the event's hour and minute. An
                        // occurrence earlier than the schedule's CreateTime is skipped. An event
                        // at 09:30 created at 10:00 is therefore not shown on that day, but
                        // appears from the next day on.
                        EveryDayEvent everyDayEvent = ele.ScheduledEvent as EveryDayEvent;

                        for (int i = 0; i < ItemsColle.Count; i++)
                        {
                            CalendarItemVM item = ItemsColle[i];

                            DateTime schDateTime = new DateTime(item.Date.Year, item.Date.Month, item.Date.Day, everyDayEvent.Hours, everyDayEvent.Minutes, 0);
                            TimeSpan tSpan = ele.CreateTime - schDateTime;

                            if (tSpan > TimeSpan.Zero)
                            {
                                //若此时间早于排程建立的时间, 则不显示
                                continue;
                            }

                            // A month cell stands for a whole day, so a daily event goes into
                            // every cell that passed the creation check. A week or day cell takes
                            // it only when the cell's hour equals the event hour.
                            if (item.IsMonthViewItem)
                            {
                                item.AddEvent(ele);
                            }
                            else if (item.IsWeeklyViewItem || item.IsDayViewItem)
                            {
                                if (item.Date.Hour == everyDayEvent.Hours)
                                {
                                    item.AddEvent(ele);
                                }
                            }
                        }
                    }
                    #endregion

                    #region Weekly Event
                    else if (ele.ScheduledEvent.GetType() == typeof(WeeklyEvent))
                    {
                        WeeklyEvent weeklyEvent = ele.ScheduledEvent as WeeklyEvent;

                        for (int i = 0; i < ItemsColle.Count; i++)
                        {
                            CalendarItemVM item = ItemsColle[i];

                            // DayOfWeek counts Sunday as 0, so this indexes Days in the same
                            // Sunday-first order as Header_Key.
                            int offset = (int)item.Date.DayOfWeek;
                            DateTime schDateTime = new DateTime(item.Date.Year, item.Date.Month, item.Date.Day, weeklyEvent.Hours, weeklyEvent.Minutes, 0);

                            TimeSpan tSpan = ele.CreateTime - schDateTime;

                            if (tSpan > TimeSpan.Zero)
                            {
                                //若此时间早于排程建立的时间, 则不显示
                                continue;
                            }

                            // A month cell needs only the day flag; week and day cells also need
                            // the hour to match.
                            if (item.IsMonthViewItem)
                            {
                                if (weeklyEvent.Days[offset] == true)
                                {
                                    item.AddEvent(ele);
                                }
                            }
                            else if (item.IsWeeklyViewItem || item.IsDayViewItem)
                            {
                                if (weeklyEvent.Days[offset] == true && weeklyEvent.Hours == item.Date.Hour)
                                {
                                    item.AddEvent(ele);
                                }
                            }
                        }
                    }
                    #endregion
                }

                // Hides the mask shown above once the dispatcher is idle.
                Application.Current.Dispatcher.BeginInvoke(new Action(On_CalendarItemRenderingDone), DispatcherPriority.ContextIdle);
            }
        }

        /// <summary>
        /// Sets CalendarEventEnable for each schedule as seen from selectItem. A schedule whose
        /// ComeFrom is another object must first pass that origin's check. A GroupVM origin goes
        /// through the group overload, and any other origin is treated as a GroupTagVM. If that
        /// check passes, or if the schedule comes from selectItem itself, selectItem's
        /// IsScheduleEnabled decides.
        /// </summary>
        public void ScanEventEnable(List<ScheduleVM> schList, object selectItem)
        {
            foreach (ScheduleVM item in schList)
            {
                // A reference comparison: a schedule counts as the selection's own only when
                // ComeFrom is that same object.
                if (item.ComeFrom != selectItem)
                {
                    bool enable = false;
                    if (item.ComeFrom.GetType() == typeof(GroupVM))
                        enable = this.IsFatherScheduleEnabled(item, (item.ComeFrom as GroupVM), selectItem);
                    else
                        enable = this.IsFatherScheduleEnabled(item, (item.ComeFrom as GroupTagVM), selectItem);

                    if (enable)
                    {
                        // A selectItem that is none of the three types leaves CalendarEventEnable
                        // unchanged.
                        if (selectItem.GetType() == typeof(GroupVM))
                        {
                            GroupVM gItem = selectItem as GroupVM;
                            item.CalendarEventEnable = gItem.IsScheduleEnabled(item);
                        }
                        else if (selectItem.GetType() == typeof(GroupTagVM))
                        {
                            GroupTagVM gtItem = selectItem as GroupTagVM;
                            item.CalendarEventEnable = gtItem.IsScheduleEnabled(item);
                        }
                        else if (selectItem.GetType() == typeof(DeviceVM))
                        {
                            DeviceVM pjItem = selectItem as DeviceVM;
                            item.CalendarEventEnable = pjItem.IsScheduleEnabled(item);
                        }
                    }
                    else
                    {
                        item.CalendarEventEnable = false;
                    }
                }
                else
                {
                    #region 被选取的Group, 先自行扫描其子Schedule是否Enable                                        
                    if (selectItem.GetType() == typeof(GroupVM))
                    {
                        GroupVM gItem = selectItem as GroupVM;
                        item.CalendarEventEnable = gItem.IsScheduleEnabled(item);
                    }
                    else if (selectItem.GetType() == typeof(GroupTagVM))
                    {
                        GroupTagVM gtItem = selectItem as GroupTagVM;
                        item.CalendarEventEnable = gtItem.IsScheduleEnabled(item);
                    }
                    else if (selectItem.GetType() == typeof(DeviceVM))
                    {
                        DeviceVM pjItem = selectItem as DeviceVM;
                        item.CalendarEventEnable = pjItem.IsScheduleEnabled(item);
                    }
                    #endregion
                }

            }
        }

        /// <summary>
        /// Lets each schedule refresh its status for selectItem. What changes is decided by
        /// ScheduleVM.UpdateStatus.
        /// </summary>
        public void UpdateEventStatus(List<ScheduleVM> schList, object selectItem)
        {
            foreach (ScheduleVM item in schList)
            {
                item.UpdateStatus(selectItem);
            }
        }

        /// <summary>
        /// 切換成24小時制時
        /// </summary>
        public void ChangeTo24Hour()
        {
            // In the week and day views, refills the current row header collection with newly
            // built 24-hour labels. In the month and All views, result stays empty and calColle is
            // a throwaway collection, so Clear and the loop do nothing. Every listed schedule then
            // takes the current format flag.
            List<CalendarItemVM> result = new List<CalendarItemVM>();
            ObservableCollection<CalendarItemVM> calColle = new ObservableCollection<CalendarItemVM>();
            switch (this.ViewType)
            {
                case CalendarViewTypes.None:
                    break;
                case CalendarViewTypes.Month:
                    break;
                case CalendarViewTypes.Weekly:
                    {
                        result = CalendarVM.GetWeeklyRowHeader();
                        calColle = this._weeklyRowColle;
                    }
                    break;
                case CalendarViewTypes.Day:
                    {
                        result = CalendarVM.GetDayRowHeader();
                        calColle = this._dayRowColle;
                    }
                    break;
                case CalendarViewTypes.All:
                    break;
            }

            // The header objects are replaced, not just their text, while the grid cells keep
            // their own instances.
            calColle.Clear();
            foreach (CalendarItemVM ele in result)
                calColle.Add(ele);

            foreach (ScheduleVM ele in this.ScheduleColle)
            {
                ele.IsShowTwentyFourFormat = this.IsUse24HoreTimeFormat;
            }
        }
        /// <summary>
        /// 切換為12小時制時
        /// </summary>
        public void ChangeToAMPM()
        {
            // Works like ChangeTo24Hour, except the new labels get their 12-hour text before they
            // are added. Bound views therefore only receive items that already carry that text.
            List<CalendarItemVM> result = new List<CalendarItemVM>();
            ObservableCollection<CalendarItemVM> calColle = new ObservableCollection<CalendarItemVM>();
            switch (this.ViewType)
            {
                case CalendarViewTypes.None:
                    break;
                case CalendarViewTypes.Month:
                    break;
                case CalendarViewTypes.Weekly:
                    {
                        result = CalendarVM.GetWeeklyRowHeader();
                        calColle = this._weeklyRowColle;
                    }
                    break;
                case CalendarViewTypes.Day:
                    {
                        result = CalendarVM.GetDayRowHeader();
                        calColle = this._dayRowColle;
                    }
                    break;
                case CalendarViewTypes.All:
                    break;
            }
            calColle.Clear();

            // Runs after Clear and before any Add, so the collection is briefly empty but never
            // holds 24-hour text.
            SetTwelveHourHeaderText(result);
            for (int i = 0; i < result.Count; i++)
            {
                CalendarItemVM item = result.ElementAt(i);
                calColle.Add(item);
            }

            foreach (ScheduleVM ele in this.ScheduleColle)
            {
                ele.IsShowTwentyFourFormat = this.IsUse24HoreTimeFormat;
            }
        }

        /// <summary>
        /// Gives the hour rows of a week or day view their 12-hour text; the first row stays empty.
        /// </summary>
        private static void SetTwelveHourHeaderText(List<CalendarItemVM> rowHeader)
        {
            // The row index is the hour. Hours 1 to 11 get AM and 12 becomes 12PM. Hours above 12
            // wrap with i % 12, so row 15 reads 3PM. Row 0 stays blank, as in the 24-hour labels.
            for (int i = 0; i < rowHeader.Count; i++)
            {
                CalendarItemVM item = rowHeader.ElementAt(i);

                if (i == 0)
                {
                    item.HeaderText = string.Empty;
                }
                else if (i > 0 && i < 12)
                {
                    item.HeaderText = string.Format("{0}AM", i);
                }
                else if (i == 12)
                {
                    item.HeaderText = string.Format("{0}PM", i);
                }
                else if (i > 12)
                {
                    item.HeaderText = string.Format("{0}PM", i % 12);
                }
            }
        }

        /// <summary>
        /// Rebuilds only the header dates and texts of the current view around CurrentDateTime,
        /// leaving the cells and their events alone. Month and Day also reset CurrentDateTimeText;
        /// the week text is left as it was. In the All view, each listed schedule runs
        /// UpdateMultiLanguage instead.
        /// </summary>
        public void UpdateCurrentHeader()
        {
            CalendarViewTypes viewT = this.ViewType;
            DateTime curTime = this.CurrentDateTime;

            List<CalendarItemVM> colHeader = new List<CalendarItemVM>();
            List<CalendarItemVM> rowHeader = new List<CalendarItemVM>();

            ObservableCollection<CalendarItemVM> ColumnHeaderColle = new ObservableCollection<CalendarItemVM>();
            ObservableCollection<CalendarItemVM> RowHeaderColle = new ObservableCollection<CalendarItemVM>();

            switch (viewT)
            {
                case CalendarViewTypes.Month:
                    colHeader = CalendarVM.GetMonthHeader();
                    this.CurrentDateTimeText = CulturesHelper.GetLocalScheduleDateTimeFormat(curTime, true, true, false);

                    ColumnHeaderColle = this._monthColumnColle;
                    RowHeaderColle = this._monthRowColle;
                    break;
                case CalendarViewTypes.Weekly:
                    {
                        colHeader = CalendarVM.GetWeeklyColumnHeader(curTime);
                        rowHeader = CalendarVM.GetWeeklyRowHeader();

                        ColumnHeaderColle = this._weeklyColumnColle;
                        RowHeaderColle = this._weeklyRowColle;
                    }
                    break;
                case CalendarViewTypes.Day:
                    {
                        colHeader = CalendarVM.GetDayColumnHeader(curTime);
                        rowHeader = CalendarVM.GetDayRowHeader();

                        this.CurrentDateTimeText = CulturesHelper.GetLocalScheduleDateTimeFormat(curTime, true, true, true);

                        ColumnHeaderColle = this._dayColumnColle;
                        RowHeaderColle = this._dayRowColle;
                    }
                    break;
                case CalendarViewTypes.All:
                    {
                        foreach (ScheduleVM ele in this.ScheduleColle)
                        {
                            ele.UpdateMultiLanguage();
                        }
                        return;
                    }
            }

            // The row headers are built in 24-hour text, so the 12-hour text is applied before
            // they are copied, as in the rebuild.
            if (!IsUse24HoreTimeFormat)
                SetTwelveHourHeaderText(rowHeader);

            // The copy runs on a thread-pool task that is not awaited. Because the collections are
            // already filled, it overwrites text and dates in place without touching IsItemsLoaded
            // or the mask.
            Task tk = Task.Factory.StartNew(() =>
            {
                UpdateItemProperties(colHeader, ColumnHeaderColle);
                UpdateItemProperties(rowHeader, RowHeaderColle);
            });
        }
        /// <summary>
        /// Steps back one month, one week or one day, then rebuilds. In the All view the date stays
        /// the same, but the schedule list is still rebuilt.
        /// </summary>
        public void GoPrev()
        {
            switch (this.ViewType)
            {
                case CalendarViewTypes.Month:
                    // AddMonths keeps the day where the target month has it and otherwise uses
                    // that month's last day. The month grid starts from the 1st anyway.
                    this.CurrentDateTime = this.CurrentDateTime.AddMonths(-1);
                    break;
                case CalendarViewTypes.Weekly:
                    this.CurrentDateTime = this.CurrentDateTime.AddDays(-7);
                    break;
                case CalendarViewTypes.Day:
                    this.CurrentDateTime = this.CurrentDateTime.AddDays(-1);
                    break;
                case CalendarViewTypes.All:
                    break;
            }

            this.UpdateItem(this.CurrentDateTime, this.ViewType);
        }

        /// <summary>
        /// The mirror of GoPrev, one period forward.
        /// </summary>
        public void GoNext()
        {
            switch (this.ViewType)
            {
                case CalendarViewTypes.Month:
                    this.CurrentDateTime = this.CurrentDateTime.AddMonths(1);
                    break;
                case CalendarViewTypes.Weekly:
                    this.CurrentDateTime = this.CurrentDateTime.AddDays(7);
                    break;
                case CalendarViewTypes.Day:
                    this.CurrentDateTime = this.CurrentDateTime.AddDays(1);
                    break;
                case CalendarViewTypes.All:
                    break;
            }

            this.UpdateItem(this.CurrentDateTime, this.ViewType);
        }

        /// <summary>
        /// Moves the grid views to the current time, and all three grid cases set the same value.
        /// The All view keeps its date. Either way the view is rebuilt.
        /// </summary>
        public void GoToday()
        {
            switch (this.ViewType)
            {
                case CalendarViewTypes.Month:
                    this.CurrentDateTime = DateTime.Now;
                    break;
                case CalendarViewTypes.Weekly:
                    this.CurrentDateTime = DateTime.Now;
                    break;
                case CalendarViewTypes.Day:
                    this.CurrentDateTime = DateTime.Now;
                    break;
                case CalendarViewTypes.All:
                    break;
            }

            this.UpdateItem(this.CurrentDateTime, this.ViewType);
        }

        /// <summary>
        /// Attaches sch to its owner, lists it and places events again. GroupVM and DeviceVM owners
        /// are also marked as scheduled; a GroupTagVM is not. Any item other than a GroupVM or
        /// GroupTagVM is handled as a DeviceVM.
        /// </summary>
        public void AddSchedule(object item, ScheduleVM sch)
        {
            if (item.GetType() == typeof(GroupVM))
            {
                (item as GroupVM).AddSchedule(sch);
                (item as GroupVM).IsScheduled = Visibility.Visible;
            }
            else if (item.GetType() == typeof(GroupTagVM))
            {
                (item as GroupTagVM).AddSchedule(sch);
            }
            else
            {
                (item as DeviceVM).AddSchedule(sch);
                (item as DeviceVM).IsScheduled = Visibility.Visible;
            }

            // Hooks the schedule's edit and delete requests before it can appear in a cell.
            sch.CommandAction = On_Schedule_CommandAction;
            lock (this._lockScheduleColleObj) this.ScheduleColle.Add(sch);
            // When a grid is filled and an object is selected, UpdateEvent rebuilds ScheduleColle
            // from SelectObject, so the list then reflects the owners' collections. In the All
            // view UpdateEvent returns at once, and the entry added above stays.
            this.UpdateEvent();
        }

        /// <summary>
        /// For a selected group, lists the schedules owned by the group itself, then those owned by
        /// every group tag and every device of the main view model. Each set is evaluated with its
        /// own owner as the selection. Only schedules whose ComeFrom is the object being scanned
        /// are taken, so inherited entries held by tags or devices are skipped.
        /// </summary>
        private void ListAllGroupSchedule(GroupVM rootGroup)
        {
            List<ScheduleVM> scanList = new List<ScheduleVM>();
            foreach (ScheduleVM ele in rootGroup.ScheduleColle)
            {
                if (ele.ComeFrom == rootGroup)
                {
                    lock (this._lockScheduleColleObj) this.ScheduleColle.Add(ele);
                    scanList.Add(ele);
                }
            }
            // The group's own schedules are evaluated with the group as the selection before the
            // tag and device passes run.
            this.ScanEventEnable(scanList, rootGroup);
            this.UpdateEventStatus(scanList, rootGroup);

            foreach (GroupTagVM ele in GlobalControl.MainViewModel.GroupTagColle)
            {
                // scanList is reused, so each owner's check covers only the schedules just taken
                // from that owner.
                scanList.Clear();
                foreach (ScheduleVM eleE in ele.ScheduleColle)
                {
                    if (eleE.ComeFrom == ele)
                    {
                        lock (this._lockScheduleColleObj) this.ScheduleColle.Add(eleE);
                        scanList.Add(eleE);
                    }
                }
                this.ScanEventEnable(scanList, ele);
                this.UpdateEventStatus(scanList, ele);
            }

            foreach (DeviceVM ele in GlobalControl.MainViewModel.ProjectorList)
            {
                scanList.Clear();
                foreach (ScheduleVM eleE in ele.ScheduleColle)
                {
                    if (eleE.ComeFrom == ele)
                    {
                        lock (this._lockScheduleColleObj) this.ScheduleColle.Add(eleE);
                        scanList.Add(eleE);
                    }
                }
                this.ScanEventEnable(scanList, ele);
                this.UpdateEventStatus(scanList, ele);
            }
        }

        /// <summary>
        /// Lists every schedule in the tag's collection, owned and inherited alike, then evaluates
        /// the whole list with the tag as the selection. ToList gives the scans a snapshot of
        /// ScheduleColle.
        /// </summary>
        private void ListGroupTagSchedule(GroupTagVM gTag)
        {
            foreach (ScheduleVM ele in gTag.ScheduleColle)
            {
                lock (this._lockScheduleColleObj) this.ScheduleColle.Add(ele);
            }
            this.ScanEventEnable(this.ScheduleColle.ToList(), gTag);
            this.UpdateEventStatus(this.ScheduleColle.ToList(), gTag);
        }

        /// <summary>
        /// The device counterpart of ListGroupTagSchedule: every schedule it holds is listed, then
        /// the whole list is evaluated with the device as the selection.
        /// </summary>
        private void ListDeviceSchedule(DeviceVM device)
        {
            foreach (ScheduleVM ele in device.ScheduleColle)
            {
                lock (this._lockScheduleColleObj) this.ScheduleColle.Add(ele);
            }
            this.ScanEventEnable(this.ScheduleColle.ToList(), device);
            this.UpdateEventStatus(this.ScheduleColle.ToList(), device);
        }

        /// <summary>
        /// Clears the list and refills it by the selection's runtime type. Null or any other object
        /// leaves the list empty.
        /// </summary>
        private void ListTotalSchedule(object selObj)
        {
            lock (this._lockScheduleColleObj) this.ScheduleColle.Clear();
            // The is tests also accept subclasses, unlike the exact GetType checks used elsewhere
            // in this class.
            if (selObj is GroupVM)
            {
                ListAllGroupSchedule(selObj as GroupVM);
            }
            else if (selObj is GroupTagVM)
            {
                ListGroupTagSchedule(selObj as GroupTagVM);
            }
            else if (selObj is DeviceVM)
            {
                ListDeviceSchedule(selObj as DeviceVM);
            }
        }

        /// <summary>
        /// Copies a freshly built list into a bound collection. On the first fill, while the
        /// collection is empty, items are added one at a time under its registered lock with a
        /// pause of about 2 ms after each. The 168 week cells therefore take about a third of a
        /// second. Later calls keep the existing items and overwrite their values by index.
        /// </summary>
        private void UpdateItemProperties(List<CalendarItemVM> srcList, ObservableCollection<CalendarItemVM> tarColle)
        {
            if (tarColle.Count == 0)
            {
                foreach (CalendarItemVM item in srcList)
                {
                    BindingOperations.AccessCollection(tarColle, () => tarColle.Add(item), true);
                    // SpinUntil with a condition that never turns true simply waits out the 2 ms
                    // timeout.
                    SpinWait.SpinUntil(() => false, 2);
                }

            }
            else
            {
                // Requires tarColle to hold at least srcList.Count items. Each collection is fed
                // by one builder with a fixed count: 1, 7, 24, 42 or 168, or none for month rows.
                // Alignment, margins, shading and header visibility are not copied; they keep
                // their first-fill values, which the builders reproduce each time.
                for (int i = 0; i < srcList.Count; i++)
                {
                    tarColle[i].Date = srcList[i].Date;
                    tarColle[i].DateText = srcList[i].DateText;
                    tarColle[i].HeaderText = srcList[i].HeaderText;
                    tarColle[i].IsInCurrentDate = srcList[i].IsInCurrentDate;
                    tarColle[i].IsToday = srcList[i].IsToday;
                    tarColle[i].IsDateTextVisible = srcList[i].IsDateTextVisible;

                    tarColle[i].IsMonthViewItem = srcList[i].IsMonthViewItem;
                    tarColle[i].IsWeeklyViewItem = srcList[i].IsWeeklyViewItem;
                    tarColle[i].IsDayViewItem = srcList[i].IsDayViewItem;

                }
            }
        }

        /// <summary>
        /// An inherited schedule passes its group origin only if the schedule is enabled and the
        /// group's FindAllGroupsContainsMe returns true for me and s.
        /// </summary>
        private bool IsFatherScheduleEnabled(ScheduleVM s, GroupVM father, object me)
        {
            if (!s.Enable)
                return false;

            if (!father.FindAllGroupsContainsMe(me, s))
                return false;

            return true;
        }

        /// <summary>
        /// For a tag origin, the schedule must be enabled and the tag must report it as enabled.
        /// </summary>
        private bool IsFatherScheduleEnabled(ScheduleVM s, GroupTagVM father, object me)
        {
            if (!s.Enable)
                return false;

            if (!father.IsScheduleEnabled(s))
                return false;

            return true;
        }

        /// <summary>
        /// Runs an edit or delete request from one schedule through the shared commands. It saves
        /// every IsChecked flag by position and leaves only sender checked while the command runs.
        /// It then restores the saved flags and always returns true. Unknown keys run no command
        /// but still go through the check swap.
        /// </summary>
        private bool On_Schedule_CommandAction(string cmdKey, ScheduleVM sender)
        {
            List<bool> savBool = new List<bool>();

            foreach (ScheduleVM ele in this.ScheduleColle)
            {
                savBool.Add(ele.IsChecked);
                if (ele.IsChecked)
                    ele.IsChecked = false;
            }

            // Other schedules were unchecked above, so sender is the only checked schedule during
            // the command.
            sender.IsChecked = true;

            switch (cmdKey)
            {
                case "CmdDelete":
                    // Reaches CommandAction with the key CmdDeleteSchedule, and the edit case
                    // below with CmdEditSchedule.
                    this.CmdDeleteSchedule.Execute(null);
                    break;
                case "CmdEdit":
                    this.CmdEditSchedule.Execute(null);
                    break;
            }


            // Restoration pairs the saved flags with list positions, so it relies on the command
            // leaving the list's order and length as they were.
            for (int i = 0; i < this.ScheduleColle.Count; i++)
            {
                this.ScheduleColle.ElementAt(i).IsChecked = savBool.ElementAt(i);
            }

            return true;
        }

        /// <summary>
        /// Runs on the dispatcher at ContextIdle and hands off to a thread-pool task, so the
        /// dispatcher thread is not held during the wait.
        /// </summary>
        private void On_CalendarItemRenderingDone()
        {
            Task.Run(() =>
            {
                // Waits out a 100 ms timeout before hiding the mask.
                SpinWait.SpinUntil(() => false, 100);
                this.WindowMaskVisibility = Visibility.Hidden;
            });
        }

        #endregion
    }
}
