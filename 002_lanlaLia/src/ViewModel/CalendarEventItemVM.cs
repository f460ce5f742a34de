/*
 * Groups the schedules that share one event time text, keeping a full list and a preview list
 * capped at MaxShortListCount, which is three by default. AddSchedule fills both lists and raises
 * IsShortListFull once the full list grows beyond the cap. CheckSchedule tells a caller whether a
 * schedule belongs in this group by comparing its time text with the first one. Each list sits
 * behind a WPF collection view with its own lock registered for cross-thread access. The detail
 * command opens a popup whose time text is read from the first schedule.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace lanlaLia.ViewModel
{
    using lanlaLia.Common;
    using System.Windows.Data;

    public class CalendarEventItemVM : ViewModelBase
    {
		#region Properties

		private bool _isShortListFull = false;
		private int _maxShortListCount = 0;
		private bool _isPopupDetail = false;
		private string _eventTimeText;
		#endregion

		#region Collection View Properties

		/// <summary>
		/// Lock shared with WPF binding through EnableCollectionSynchronization. Changes to
		/// _shortScheduleColle are made while holding it, so they can come from a background
		/// thread.
		/// </summary>
		private object _lockShortScheColleObj;
		public ObservableCollection<ScheduleVM> _shortScheduleColle;
		public ICollectionView ShortScheduleColleView { get; private set; }
		private object _lockScheColleObj;
		public ObservableCollection<ScheduleVM> _scheduleColle;
		public ICollectionView ScheduleColleView { get; private set; }
		#endregion

		#region Commands
		CommandBase _cmdOpenDetail ;
        #endregion

        #region Constructor
        public CalendarEventItemVM()
        {
            _lockShortScheColleObj = new object();
            _shortScheduleColle = new ObservableCollection<ScheduleVM>();
            ShortScheduleColleView = CollectionViewSource.GetDefaultView(_shortScheduleColle);
            BindingOperations.EnableCollectionSynchronization(_shortScheduleColle, _lockShortScheColleObj);

            _lockScheColleObj = new object();
            _scheduleColle = new ObservableCollection<ScheduleVM>();
            // The full list gets its own view in ScheduleColleView, separate from the preview's
            // view.
            ScheduleColleView = CollectionViewSource.GetDefaultView(_scheduleColle);
            BindingOperations.EnableCollectionSynchronization(_scheduleColle, _lockScheColleObj);

            // These public properties get collections of their own, separate from the fields
            // behind the views; AddSchedule fills only those fields.
            ShortScheduleColle = new ObservableCollection<ScheduleVM>();
            ScheduleColle = new ObservableCollection<ScheduleVM>();

            // Set after the collections exist; the setter only stores the value and raises a
            // notice.
            MaxShortListCount = 3;
        }
		#endregion

		#region UI Property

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
				_maxShortListCount = value;
				RaisePropertyChanged("MaxShortListCount");
			}
		}

		public bool IsPopupDetail 
		{ 
			get { return _isPopupDetail; }
			set
			{
				_isPopupDetail = value;
                RaisePropertyChanged("IsPopupDetail");
                // EventTimeText is computed on read, so opening the popup re-announces it to pick
                // up the current first schedule.
                RaisePropertyChanged("EventTimeText");
            }
		}

		public string EventTimeText 
		{
			get {
                // With no schedules, the last cached text is returned, which starts as null.
                if (_scheduleColle.Count >= 1)
                {
                    _eventTimeText = _scheduleColle.ElementAt<ScheduleVM>(0).CalendarEventTimeText;
                }
                return _eventTimeText; 
			}
		}

		public ObservableCollection<ScheduleVM> ShortScheduleColle { get; set; }
		public ObservableCollection<ScheduleVM> ScheduleColle { get; set; }
		#endregion

		#region Commands
		
		public CommandBase CmdOpenDetail
		{
			get
			{
				// Created on first access and reused afterwards.
				return _cmdOpenDetail ?? (_cmdOpenDetail = new CommandBase(x => this.OpenDetail()));
			}
		}

		void OpenDetail()
		{
			IsPopupDetail = true;
		}

		#endregion

		#region Kernel Functions

		/// <summary>
		/// Adds to the preview only while it holds fewer than MaxShortListCount items, but always
		/// adds to the full list. With a cap of 3, the fourth schedule goes only to the full list,
		/// and the count 4 &gt; 3 sets IsShortListFull.
		/// </summary>
		public void AddSchedule(ScheduleVM sch)
		{
			//Monthly show short list
			
			if (_shortScheduleColle.Count < MaxShortListCount)
			{
                IsShortListFull = false;
				lock (_lockShortScheColleObj) _shortScheduleColle.Add(sch);
			}

			//used different collectio to show full list
			lock (_lockScheColleObj) _scheduleColle.Add(sch);
			if (_scheduleColle.Count > MaxShortListCount)
			{
				IsShortListFull = true;
			}
		}
		/// <summary>
		/// Check the CalendarEventTimeText between sch and first schedule in _scheduleColle
		/// </summary>
		/// <param name="sch"></param>
		/// <returns></returns>
		public bool CheckSchedule(ScheduleVM sch)
		{
			// An empty group accepts any schedule, so the first one always starts it.
			if (_scheduleColle.Count <= 0)
			{
				return true;
			}

			var fsch = _scheduleColle.First<ScheduleVM>();
			// Only exact string equality of the time text counts; different texts start separate
			// groups.
			if (sch.CalendarEventTimeText == fsch.CalendarEventTimeText)
				return true;
			else
				return false;
		}
		#endregion
	}
}
