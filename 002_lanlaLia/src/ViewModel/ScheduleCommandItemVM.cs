/*
 * Holds one numbered row of a schedule command list: its type, name and text, plus a dropdown of
 * CustomCommandVM choices and the chosen one. ScheduleDialogVM creates these rows and fills
 * CustomCommandSelectColle and SelectedCustomCommandItem.
 */
using lanlaLia.Common;
using lanlaLia.Model;
using lanlaLia.Tool;
using System.Collections.ObjectModel;
namespace lanlaLia.ViewModel
{
    public class ScheduleCommandItemVM : ViewModelBase
    {
        public ScheduleCommandItemVM()
        {
            // Created empty so callers can clear it and add to it right away.
            CustomCommandSelectColle = new ObservableCollection<CustomCommandVM>();
        }

        #region Public Properties
        private int _commandIndex;
        private string _commandIndexText;
        public int CommandIndex
        {
            get => _commandIndex;
            set
            {
                if (_commandIndex != value)
                {
                    _commandIndex = value;
                    RaisePropertyChanged(nameof(CommandIndex));
                }
                // Runs on every assignment, even when the index is unchanged, so setting index 0
                // on a new row still yields "01". The text is one-based with at least two digits:
                // 0 gives "01", 9 gives "10", 99 gives "100".
                CommandIndexText = (_commandIndex + 1).ToString("00");
            }
        }
        public string CommandIndexText
        {
            get => _commandIndexText;
            set
            {
                if (_commandIndexText != value)
                {
                    _commandIndexText = value;
                    RaisePropertyChanged(nameof(CommandIndexText));
                }
            }
        }

        private ScheduleVM.CommandType _commandType;
        public ScheduleVM.CommandType CommandType
        {
            get => _commandType;
            set
            {
                if (_commandType != value)
                {
                    _commandType = value;
                    RaisePropertyChanged(nameof(CommandType));
                }
            }
        }

        private string _commandName;
        public string CommandName
        {
            get => _commandName;
            set
            {
                if (_commandName != value)
                {
                    _commandName = value;
                    RaisePropertyChanged(nameof(CommandName));
                }
            }
        }

        private string _commandText;
        public string CommandText
        {
            get => _commandText;
            set
            {
                if (_commandText != value)
                {
                    _commandText = value;
                    RaisePropertyChanged(nameof(CommandText));
                }
            }
        }
        /// <summary>
        /// The setter accepts any instance. ScheduleDialogVM sets it to the first entry it adds to
        /// CustomCommandSelectColle.
        /// </summary>
        private CustomCommandVM _selectedCustomCommandItem;
        public CustomCommandVM SelectedCustomCommandItem
        {
            get => _selectedCustomCommandItem;
            set
            {
                if (_selectedCustomCommandItem != value)
                {
                    _selectedCustomCommandItem = value;
                    RaisePropertyChanged(nameof(SelectedCustomCommandItem));
                }
            }
        }
        public ObservableCollection<CustomCommandVM> CustomCommandSelectColle { get; set; }
        #endregion
    }
}
