/*
 * Represents one day cell of the schedule calendar and sorts that day's schedules into
 * CalendarEventItemVM groups. AddEvent records every schedule in an all-schedules list. Each
 * schedule then joins an existing group with the same time text in day and week views, or is
 * wrapped in a new group in month view or when no group matches. New groups go into a full event
 * list and, while room remains, into a preview list capped by MaxShortListCount; changing that cap
 * rebuilds the preview from the front of the full list. All three lists sit behind WPF collection
 * views with registered locks, so they can be filled off the UI thread, and ClearEvent empties
 * them together.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace lanlaLia.ViewModel
{
    using lanlaLia.Common;
    using lanlaLia.UIClass;
    using System.Collections.Concurrent;

    /// <summary>
    /// One CalendarItem present for one day on the entire MDS Schedule
    /// </summary>
    public class CalendarItemVM : ViewModelBase
	{
		#region Properties

		private string _dateText;
		private string _headerText;	//include watting status will display on the date box.
		private string _dateFullText;
		private bool _isHeaderVisible = false;
		private bool _isDateTextVisible = false;
		private int _timeAlternationIndex = 0;
		private bool _isInCurrentDate = false;
		private bool _isToday = false;
		private bool _isDayViewItem = false;
		private bool _isWeeklyViewItem = false;
		private bool _isMonthViewItem = false;
		private bool _isShortListFull = false;
		private int _maxShortListCount = 0;
		private HorizontalAlignment _headerHorizontalAlignment;
		private VerticalAlignment _headerVerticalAlignment;
		private Thickness _headerMargin;
		private double _headerWidth = 0;
		private double _rowHeaderHeight = 0;
		private DateTime _date;
		#endregion

		#region Collection View Properties

		private object _lockEvShortColleObj;
		private object _lockEvColleObj;
		private object _lockAllSchColleObj;
		private ObservableCollection<CalendarEventItemVM> _evShortColle;
		public ICollectionView EventShortColleView { get; private set; }
		private ObservableCollection<CalendarEventItemVM> _evColle;
		public ICollectionView EventColleView { get; private set; }
		private ObservableCollection<ScheduleVM> _allSchColle;
		public ICollectionView AllScheduleColleView { get; private set; }
		#endregion

		#region Constructor
		public CalendarItemVM()
		{
			_lockEvColleObj = new object();
			_evColle = new ObservableCollection<CalendarEventItemVM>();
			EventColleView = CollectionViewSource.GetDefaultView(_evColle);
			// Registers the lock so WPF takes it while reading _evColle; code that changes the
			// list takes the same lock.
			BindingOperations.EnableCollectionSynchronization(_evColle, _lockEvColleObj);

			_lockEvShortColleObj = new object();
			_evShortColle = new ObservableCollection<CalendarEventItemVM>();
			EventShortColleView = CollectionViewSource.GetDefaultView(_evShortColle);
			BindingOperations.EnableCollectionSynchronization(_evShortColle, _lockEvShortColleObj);

			_lockAllSchColleObj = new object();
			_allSchColle = new ObservableCollection<ScheduleVM>();
			AllScheduleColleView = CollectionViewSource.GetDefaultView(_allSchColle);
			BindingOperations.EnableCollectionSynchronization(_allSchColle, _lockAllSchColleObj);

			// These public properties get collections of their own; AddEvent and ClearEvent work
			// only on the private fields behind the views.
			EventShortColle = new ObservableCollection<CalendarEventItemVM>();
			EventColle = new ObservableCollection<CalendarEventItemVM>();
			AllScheduleColle = new ObservableCollection<ScheduleVM>();
		}
		#endregion

		#region UI Property
		public String HeaderText
		{
			get { return _headerText; }
			set
			{
				_headerText = value;
				RaisePropertyChanged("HeaderText");
			}
		}

		public string DateText
		{
			get { return _dateText; }
			set
			{
				_dateText = value;
				RaisePropertyChanged("DateText");
			}
		}

		public string DateFullText
		{
			get
			{
				// Recomputed from Date on every read; the field only keeps the last result.
				_dateFullText = CulturesHelper.GetLocalScheduleDateTimeFormat(Date, true, true, true);
				return _dateFullText;
			}
		}

		public bool IsHeaderVisible
		{
			get { return _isHeaderVisible; }
			set
			{
				_isHeaderVisible = value;
				RaisePropertyChanged("IsHeaderVisible");
			}
		}

		public bool IsDateTextVisible
		{
			get { return _isDateTextVisible; }
			set
			{
				_isDateTextVisible = value;
				RaisePropertyChanged("IsDateTextVisible");
			}
		}

		public bool IsInCurrentDate
		{
			get { return _isInCurrentDate; }
			set
			{
				_isInCurrentDate = value;
				RaisePropertyChanged("IsInCurrentDate");
			}
		}

		public bool IsToday
		{
			get { return _isToday; }
			set
			{
				_isToday = value;
				RaisePropertyChanged("IsToday");
			}
		}

		public bool IsDayViewItem
		{
			get { return _isDayViewItem; }
			set
			{
				_isDayViewItem = value;
				RaisePropertyChanged("IsDayViewItem");
			}
		}

		public bool IsWeeklyViewItem
		{
			get { return _isWeeklyViewItem; }
			set
			{
				_isWeeklyViewItem = value;
				RaisePropertyChanged("IsWeeklyViewItem");
			}
		}

		public bool IsMonthViewItem
		{
			get { return _isMonthViewItem; }
			set
			{
				_isMonthViewItem = value;
				RaisePropertyChanged("IsMonthViewItem");
			}
		}

		public int TimeAlternationIndex
		{
			get { return _timeAlternationIndex; }
			set
			{
				_timeAlternationIndex = value;
				RaisePropertyChanged("TimeAlternationIndex");
			}
		}

		public HorizontalAlignment HeaderHorizontalAlignment
		{
			get { return _headerHorizontalAlignment; }
			set
			{
				_headerHorizontalAlignment = value;
				RaisePropertyChanged("HeaderHorizontalAlignment");
			}
		}

		public VerticalAlignment HeaderVerticalAlignment
		{
			get { return _headerVerticalAlignment; }
			set
			{
				_headerVerticalAlignment = value;
				RaisePropertyChanged("HeaderVerticalAlignment");
			}
		}

		public Thickness HeaderMargin
		{
			get { return _headerMargin; }
			set
			{
				_headerMargin = value;
				RaisePropertyChanged("HeaderMargin");
			}
		}

		public double HeaderWidth
		{
			get { return _headerWidth; }
			set
			{
				_headerWidth = value;
				RaisePropertyChanged("HeaderWidth");
			}
		}

		public double RowHeaderHeight
		{
			get { return _rowHeaderHeight; }
			set
			{
				_rowHeaderHeight = value;
				RaisePropertyChanged("RowHeaderHeight");
			}
		}

		public DateTime Date
		{
			get { return _date; }
			set
			{
				_date = value;
				RaisePropertyChanged("Date");
			}
		}

		public bool IsShortListFull
		{
			get { return _isShortListFull; }
			set
			{
				_isShortListFull = value;
				RaisePropertyChanged("IsShortListFull");
			}
		}

		public int MaxShortListCount
		{
			get { return _maxShortListCount; }
			set
			{
				// Setting the same value does nothing: no rebuild and no change notice.
				if (_maxShortListCount != value)
				{
					_maxShortListCount = value;

					// Takes the first MaxShortListCount groups of the full list, or fewer if the
					// list is shorter.
					List<CalendarEventItemVM> evsQueue = new List<CalendarEventItemVM>();

					for (int i = 0; i < _maxShortListCount && i < _evColle.Count; i++)
					{
						evsQueue.Add(_evColle.ElementAt<CalendarEventItemVM>(i));
					}

					// Rebuilds only when the preview length would change. Example: with 5 groups
					// and the cap moving from 3 to 2, the queue holds 2 while the preview held 3,
					// so the preview is cleared and refilled. With 5 groups and the cap moving
					// from 6 to 5, both counts are 5 and the rebuild is skipped.
					if (evsQueue.Count != _evShortColle.Count)
					{
						lock (_lockEvShortColleObj)
						{
							_evShortColle.Clear();
							foreach (var ev in evsQueue)
							{
								_evShortColle.Add(ev);
							}
						}
					}
					// The flag is true only when groups outnumber the new cap, as with 5 > 2.
					if (_evColle.Count > MaxShortListCount)
						IsShortListFull = true;
					else
						IsShortListFull = false;
					RaisePropertyChanged("MaxShortListCount");
				}
			}
		}

		public ObservableCollection<CalendarEventItemVM> EventShortColle { get; set; }
		public ObservableCollection<CalendarEventItemVM> EventColle { get; set; }
		public ObservableCollection<ScheduleVM> AllScheduleColle { get; set; }
		#endregion

		/// <summary>
		/// It won't set the DateText, IsHeaderVisible, and IsDateTextVisible
		/// Those will be set on the MDSCalendarVM.GetDateCalendarItem
		/// </summary>
		public CalendarEventItemVM AddEvent(ScheduleVM sch)
		{
			//fill all _allSchColle
			lock (_lockAllSchColleObj) _allSchColle.Add(sch);

			// evItem is the group built for this call; mevItem stays null unless that group also
			// enters the preview list.
			CalendarEventItemVM evItem = null;
			CalendarEventItemVM mevItem = null;

			//UI Thread
			Application.Current.Dispatcher.Invoke(new Action(() =>
			{
				// The new group creates collection views in its constructor, so it is built on the
				// UI thread even when AddEvent runs elsewhere; Invoke waits until it exists.
				evItem = new CalendarEventItemVM();
			}));

			//empty list
			if (_evColle.Count == 0)
			{
				// The first group of the day goes into both lists without a cap check, and mevItem
				// stays null.
				evItem.AddSchedule(sch);
				lock (_lockEvShortColleObj) _evShortColle.Add(evItem);
				lock (_lockEvColleObj) _evColle.Add(evItem);
			}
			else
			{
				//if calendar item is in week or day view will have alternating event list
				if (this.IsMonthViewItem == false)
				{
					// Day and week views merge a schedule into the first group whose first
					// schedule has the same time text; month view skips this and always opens a
					// new group.
					foreach (var ev in _evColle)
					{
						if (ev.CheckSchedule(sch))
						{
							ev.AddSchedule(sch);
							// After a merge nothing new is listed, and the group built above is
							// returned without being added to any list.
							return evItem;
						}
					}
				}

				//not yet find the close time schedule list, then create a new CalendarEventItemVM with this schedule
				evItem.AddSchedule(sch);

				//fill in the list
				if (_evShortColle.Count < MaxShortListCount)
				{
					// A group enters the preview only while there is room; with a cap of 3, the
					// fourth group goes only to the full list.
					IsShortListFull = false;
					lock (_lockEvShortColleObj) _evShortColle.Add(evItem);
					var sorted = _evShortColle.OrderBy(x => x._scheduleColle.First<ScheduleVM>().CalendarEventTimeText);
					mevItem = evItem;
				}
        
                // Every new group joins the full list in arrival order.
                lock (_lockEvColleObj) _evColle.Add(evItem);
        var sorted2 = _evColle.OrderBy(x => x._scheduleColle.First<ScheduleVM>().CalendarEventTimeText);

				// More groups than the cap marks the preview as full, as with 4 groups and a cap
				// of 3.
				if (_evColle.Count > MaxShortListCount)
				{
					IsShortListFull = true;
				}
			}

			// Non-null only when the new group made it into the preview list.
			return mevItem;
		}

		public void ClearEvent()
		{
			// Each list is cleared under its own lock, then the full flag is reset;
			// MaxShortListCount is left unchanged.
			lock (_lockEvShortColleObj) _evShortColle.Clear();
			lock (_lockEvColleObj) _evColle.Clear();
			lock (_lockAllSchColleObj) _allSchColle.Clear();

			IsShortListFull = false;
		}
	}
}
