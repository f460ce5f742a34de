using lanlaLia.Common;

namespace lanlaLia.ViewModel
{
    /// <summary>
    /// One entry of the history view's "come from" filter (a device or a group tag).
    /// </summary>
    public class HistorySelectComeFromItemVM : ViewModelBase
    {
        private string _name;

        public string Name
        {
            get { return _name; }
            set { if (_name != value) { _name = value; RaisePropertyChanged("Name"); } }
        }

        public object ComeFrom { get; set; }
    }
}
