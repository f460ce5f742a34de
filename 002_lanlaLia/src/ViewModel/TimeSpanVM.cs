using lanlaLia.Common;

namespace lanlaLia.ViewModel
{
    /// <summary>
    /// A play length as hours, minutes and seconds (BroadcastPlayLengthFields binds them).
    /// </summary>
    public class TimeSpanVM : ViewModelBase
    {
        private int _hour;
        private int _minute;
        private int _second;

        public int Hour
        {
            get { return _hour; }
            set { if (_hour != value) { _hour = value; RaisePropertyChanged("Hour"); } }
        }
        public int Minute
        {
            get { return _minute; }
            set { if (_minute != value) { _minute = value; RaisePropertyChanged("Minute"); } }
        }
        public int Second
        {
            get { return _second; }
            set { if (_second != value) { _second = value; RaisePropertyChanged("Second"); } }
        }

        public void SetByTotalSecond(int totalSeconds)
        {
            Hour = totalSeconds / 3600;
            Minute = totalSeconds % 3600 / 60;
            Second = totalSeconds % 60;
        }

        public int GetTotalSecond()
        {
            return Hour * 3600 + Minute * 60 + Second;
        }
    }
}
