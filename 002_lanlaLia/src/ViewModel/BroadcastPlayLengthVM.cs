/*
 * Holds the playback-length settings for a broadcast item and reduces them to one number of
 * seconds. Three sources feed that number: a length set through SetYoutubeLength, a custom length
 * the user can edit, and a general length set through SetByTotalSecond. GetTotalSecond chooses
 * among them from the IsShowOnce and IsYoutubePlayOnce flags. Each flag setter raises change
 * notices for the properties derived from it. Turning on the live flag also forces custom mode,
 * and IsPlayLengthValid then demands a positive custom length.
 */
using lanlaLia.Common;
using System.Windows;

namespace lanlaLia.ViewModel
{
    public class BroadcastPlayLengthVM : ViewModelBase
    {
		#region Properties
		bool _isYoutubeLive { get; set; } = false;
		TimeSpanVM _timespanVM { get; set; } = new TimeSpanVM();

		TimeSpanVM _customTimeLenth { get; set; } = new TimeSpanVM();

		bool _isShowOnce { get; set; } = false;

		bool _isYoutubePlayOnce { get; set; } = true;
		int _youtubeLength { get; set; } = 0;
		#endregion

		#region Constructor
		public BroadcastPlayLengthVM()
		{
        }
        #endregion

        #region UI Proerty
        public TimeSpanVM TheTimespanVM { get { return _timespanVM; } }
		public bool IsShowOnce
		{
			get { return _isShowOnce; }
			set
			{
				SetIsShowOnce(value);
			}
		}

		/// <summary>
		/// Collapsed while IsShowOnce is true; IsNotShowOnceVisible is its exact opposite, so the
		/// view shows exactly one of two panels.
		/// </summary>
		public Visibility IsShowOnceVisible
		{
			get { return  _isShowOnce ? Visibility.Collapsed : Visibility.Visible ; }
		}
		public Visibility IsNotShowOnceVisible
		{
			get { return !_isShowOnce ? Visibility.Collapsed : Visibility.Visible; }
		}
		private void SetIsShowOnce(bool val)
		{
			if (_isShowOnce != val)
			{
				_isShowOnce = val;
				this.RaisePropertyChanged("IsShowOnce");
				this.RaisePropertyChanged("IsShowOnceVisible");
				this.RaisePropertyChanged("IsNotShowOnceVisible");
			}
		}

		public bool IsYoutubePlayOnce
		{
			get { return _isYoutubePlayOnce; }
			set
			{
				SetYoutubePlayOnce(value);
			}
		}

		/// <summary>
		/// Inverse view of the same field as IsYoutubePlayOnce, so the two bindings behave like a
		/// radio pair.
		/// </summary>
		public bool IsYoutubeCustom
		{
			get { return !_isYoutubePlayOnce; }
			set
			{
				SetYoutubePlayOnce(!value);
			}
		}
		private void SetYoutubePlayOnce(bool val)
		{
			if (_isYoutubePlayOnce != val)
			{
				_isYoutubePlayOnce = val;
				this.RaisePropertyChanged("IsYoutubePlayOnce");
				this.RaisePropertyChanged("IsYoutubeCustom");
			}
		}

		public bool IsYoutubeLive
		{
			get { return _isYoutubeLive; }
			set
			{
				SetYoutubeLive(value);
			}
		}

		public bool IsYoutubePlayOnceEnabled
		{
			get { return !_isYoutubeLive; }
		}
		private void SetYoutubeLive(bool val)
		{
			if (_isYoutubeLive != val)
			{
				_isYoutubeLive = val;
				this.RaisePropertyChanged("IsYoutubeLive");
				this.RaisePropertyChanged("IsYoutubePlayOnceEnabled");
				// Going live switches to custom mode; turning live off leaves the mode as it is.
				if (val == true)
				{
					IsYoutubeCustom = true;
				}
			}
		}

        public int YoutubeLength
		{
			get { return _youtubeLength; }
			set
			{
				if (_youtubeLength != value)
				{
					_youtubeLength = value;
					this.RaisePropertyChanged("YoutubeLength");
					// The same seconds are handed to the custom length, so custom mode starts from
					// the reported length.
					CustomTimeLenth.SetByTotalSecond(value);
					this.RaisePropertyChanged("CustomTimeLenth");
				}
			}
		}

		public TimeSpanVM CustomTimeLenth { get { return _customTimeLenth; } }

		#endregion

		public int GetTotalSecond()
		{
			// Example: IsShowOnce false with play-once true skips both branches and returns the
			// general length. Play-once false always returns the custom length, whatever
			// IsShowOnce is.
			if (IsShowOnce && IsYoutubePlayOnce)
				return YoutubeLength;
			else if (IsYoutubeCustom)
			{
				return CustomTimeLenth.GetTotalSecond();
			}
			else
				return TheTimespanVM.GetTotalSecond();
		}

		public string GetStrTotalSecond()
		{
			return GetTotalSecond().ToString();
		}

		public void SetYoutubeLength(int totalSeconds)
        {
			YoutubeLength = totalSeconds;

		}

		/// <summary>
		/// Only live items are checked, and they need a custom length above zero.
		/// </summary>
		public bool IsPlayLengthValid() { return !IsYoutubeLive || CustomTimeLenth.GetTotalSecond() > 0; }

		public void SetByTotalSecond(int totalSeconds)
		{
            TheTimespanVM.SetByTotalSecond(totalSeconds);
		}
    }

}
