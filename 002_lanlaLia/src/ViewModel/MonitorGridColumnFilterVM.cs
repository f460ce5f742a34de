/*
 * Holds which columns of a monitor grid are shown, backing a filter panel that is opened, applied
 * or cancelled through three commands, and persists the choice as JSON. Each Is...Checked property
 * reads and writes a flag on the current model, then raises change notifications for itself and
 * for its matching Visibility property, whose getter maps the flag to Visible or Collapsed.
 * Opening the panel keeps a Clone of the model so that Cancel can swap it back, while Apply and a
 * second Open write the model to disk. LoadSettings replaces the model from a file or falls back
 * to defaults, then refreshes every binding.
 */
using lanlaLia.Common;
using lanlaLia.Model;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Windows;

namespace lanlaLia.ViewModel
{
    /// <summary>
    /// All column flags live in _model. Replacing that reference, as Cancel and LoadSettings do,
    /// changes every property at once, which is why those paths raise a refresh of all properties.
    /// </summary>
    public class MonitorGridColumnFilterVM : ViewModelBase
    {
        /// <summary>
        /// This is a relative path, so it is resolved against the process's current directory.
        /// Despite the .bin suffix, SaveSettings writes JSON text to it.
        /// </summary>
        public const string SaveFileName = "mcsSettings.ColumnFilter.bin";

        /// <summary>
        /// Holds the current settings. Every Is...Checked getter and setter goes through it, so it
        /// must be non-null before any binding reads the view model.
        /// </summary>
        MonitorGridColumnFilterModel _model;
        /// <summary>
        /// Snapshot taken when the panel opens, which Cancel makes the current model again. It is
        /// null until the first Open.
        /// </summary>
        MonitorGridColumnFilterModel _oldModel;

        bool _isOpened;
        Visibility _groupNameVisibility;
        Visibility _ipAddressVisibility;
        Visibility _macAddressVisibility;
        Visibility _lampRuntimeVisibility;
        Visibility _muteVisibility;
        Visibility _temperatureVisibility;
        Visibility _inputSourceVisibility;
        Visibility _fanStatusVisibility;
        Visibility _mapdataVisibility;
        Visibility _noteVisibility;
        Visibility _serialNumberVisibility;
        Visibility _systemVersionVisibility;
        Visibility _hybridGatewayVisibility;

        CommandBase _cmdOpen;
        CommandBase _cmdApply;
        CommandBase _cmdCancel;


        /// <summary>
        /// Starts from a fresh model and applies the default column set through the property
        /// setters.
        /// </summary>
        public MonitorGridColumnFilterVM()
        {
            _model = new MonitorGridColumnFilterModel();
            SetDefaultSetting();
        }

        /// <summary>
        /// Uses the given model as it is, without applying defaults, and Clone relies on this to
        /// carry flags over unchanged. Passing null makes every flag property throw on access.
        /// </summary>
        public MonitorGridColumnFilterVM(MonitorGridColumnFilterModel model)
        {
            _model = model;
        }


        /// <summary>
        /// True while the filter panel is open. ExecuteCommand flips it and reads it to decide
        /// whether Open snapshots or saves, and whether Cancel does anything.
        /// </summary>
        public bool IsOpened
        {
            get => _isOpened;
            set
            {
                _isOpened = value;
                RaisePropertyChanged(nameof(IsOpened));
            }
        }

        #region [IsChecked]
        /// <summary>
        /// Each Is...Checked setter stores the flag on the model, then assigns the matching
        /// Visibility property to raise its change notification, because that getter recomputes
        /// from the flag. For example, setting this to false makes GroupNameVisibility return
        /// Collapsed.
        /// </summary>
        public bool IsGroupNameChecked
        {
            get => _model.IsGroupNameChecked;
            set
            {
                _model.IsGroupNameChecked = value;
                GroupNameVisibility = value ? Visibility.Visible : Visibility.Collapsed;
                RaisePropertyChanged(nameof(IsGroupNameChecked));
            }
        }

        public bool IsIpAddressChecked
        {
            get => _model.IsIpAddressChecked;
            set
            {
                _model.IsIpAddressChecked = value;

                //Modify property values that are not bound to scan.
                IpAddressVisibility = value ? Visibility.Visible : Visibility.Collapsed;
                RaisePropertyChanged(nameof(IsIpAddressChecked));
            }
        }

        public bool IsMacAddressChecked
        {
            get => _model.IsMacAddressChecked;
            set
            {
                _model.IsMacAddressChecked = value;
                MacAddressVisibility = value ? Visibility.Visible : Visibility.Collapsed;
                RaisePropertyChanged(nameof(IsMacAddressChecked));
            }
        }

        public bool IsLampRuntimeChecked
        {
            get => _model.IsLampRuntimeChecked;
            set
            {
                _model.IsLampRuntimeChecked = value;
                LampRuntimeVisibility = value ? Visibility.Visible : Visibility.Collapsed;
                RaisePropertyChanged(nameof(IsLampRuntimeChecked));
            }
        }

        public bool IsMuteChecked
        {
            get => _model.IsMuteChecked;
            set
            {
                _model.IsMuteChecked = value;

                //Modify property values that are not bound to scan.
                MuteVisibility = value ? Visibility.Visible : Visibility.Collapsed;
                RaisePropertyChanged(nameof(IsMuteChecked));
            }
        }

        public bool IsTemperatureChecked
        {
            get => _model.IsTemperatureChecked;
            set
            {
                _model.IsTemperatureChecked = value;
                TemperatureVisibility = value ? Visibility.Visible : Visibility.Collapsed;
                RaisePropertyChanged(nameof(IsTemperatureChecked));
            }
        }

        public bool IsInputSourceChecked
        {
            get => _model.IsInputSourceChecked;
            set
            {
                _model.IsInputSourceChecked = value;
                InputSourceVisibility = value ? Visibility.Visible : Visibility.Collapsed;
                RaisePropertyChanged(nameof(IsInputSourceChecked));
            }
        }


        public bool IsFanStatusChecked
        {
            get => _model.IsFanStatusChecked;
            set
            {
                _model.IsFanStatusChecked = value;
                FanStatusVisibility = value ? Visibility.Visible : Visibility.Collapsed;
                RaisePropertyChanged(nameof(IsFanStatusChecked));
            }
        }

        public bool IsMapDataChecked
        {
            get => _model.IsMapDataChecked;
            set
            {
                _model.IsMapDataChecked = value;
                MapDataVisibility = value ? Visibility.Visible : Visibility.Collapsed;
                RaisePropertyChanged(nameof(IsMapDataChecked));
            }
        }

        public bool IsNoteChecked
        {
            get => _model.IsNoteChecked;
            set
            {
                _model.IsNoteChecked = value;
                NoteVisibility = value ? Visibility.Visible : Visibility.Collapsed;
                RaisePropertyChanged(nameof(IsNoteChecked));
            }
        }

        /// <summary>
        /// Unlike the setters above, this one and the next two do nothing when the value is
        /// unchanged, so assigning the same value again raises no notification.
        /// </summary>
        public bool IsSerialNumberChecked
        {
            get => _model.IsSerialNumberChecked;
            set
            {
                if (_model.IsSerialNumberChecked != value)
                {
                    _model.IsSerialNumberChecked = value;
                    SerialNumberVisibility = value ? Visibility.Visible : Visibility.Collapsed;
                    RaisePropertyChanged(nameof(IsSerialNumberChecked));
                }
            }
        }

        public bool IsSystemVersionChecked
        {
            get => _model.IsSystemVersionChecked;
            set
            {
                if (_model.IsSystemVersionChecked != value)
                {
                    _model.IsSystemVersionChecked = value;
                    SystemVersionVisibility = value ? Visibility.Visible : Visibility.Collapsed;
                    RaisePropertyChanged(nameof(IsSystemVersionChecked));
                }
            }
        }

        public bool IsHybridGatewayChecked
        {
            get => _model.IsHybridGatewayChecked;
            set
            {
                if (_model.IsHybridGatewayChecked != value)
                {
                    _model.IsHybridGatewayChecked = value;
                    HybridGatewayVisibility = value ? Visibility.Visible : Visibility.Collapsed;
                    RaisePropertyChanged(nameof(IsHybridGatewayChecked));
                }
            }
        }
        #endregion

        #region [Visibility]
        //
        // Actual Ui of grid column 에 Binding 하는 Visibility 값
        // 기본으로는 IsXXXXChecked 를 Binding 함
        //
        public Visibility GroupNameVisibility
        {
            // 일반적일 때
            get => IsGroupNameChecked ? Visibility.Visible : Visibility.Collapsed;
            // These setters are called from the Is...Checked setters. The notification makes the
            // bound column re-read the getter, which always derives its result from the flag.
            set
            {
                _groupNameVisibility = value;
                RaisePropertyChanged(nameof(GroupNameVisibility));
            }
        }

        public Visibility IpAddressVisibility
        {
            // 일반적일 때
            get => IsIpAddressChecked ? Visibility.Visible : Visibility.Collapsed;
            set
            {
                _ipAddressVisibility = value;
                RaisePropertyChanged(nameof(IpAddressVisibility));
            }
        }

        public Visibility MacAddressVisibility
        {
            // 일반적일 때
            get => IsMacAddressChecked ? Visibility.Visible : Visibility.Collapsed;
            set
            {
                _macAddressVisibility = value;
                RaisePropertyChanged(nameof(MacAddressVisibility));
            }
        }

        public Visibility LampRuntimeVisibility
        {
            // 일반적일 때
            get => IsLampRuntimeChecked ? Visibility.Visible : Visibility.Collapsed;
            set
            {
                _lampRuntimeVisibility = value;
                RaisePropertyChanged(nameof(LampRuntimeVisibility));
            }
        }

        public Visibility MuteVisibility
        {
            // 일반적일 때
            get => IsMuteChecked ? Visibility.Visible : Visibility.Collapsed;
            set
            {
                _muteVisibility = value;
                RaisePropertyChanged(nameof(MuteVisibility));
            }
        }

        public Visibility TemperatureVisibility
        {
            // 일반적일 때
            get => IsTemperatureChecked ? Visibility.Visible : Visibility.Collapsed;
            set
            {
                _temperatureVisibility = value;
                RaisePropertyChanged(nameof(TemperatureVisibility));
            }
        }

        public Visibility InputSourceVisibility
        {
            // 일반적일 때
            get => IsInputSourceChecked ? Visibility.Visible : Visibility.Collapsed;
            set
            {
                _inputSourceVisibility = value;
                RaisePropertyChanged(nameof(InputSourceVisibility));
            }
        }

        public Visibility FanStatusVisibility
        {
            // 일반적일 때
            get => IsFanStatusChecked ? Visibility.Visible : Visibility.Collapsed;
            set
            {
                _fanStatusVisibility = value;
                RaisePropertyChanged(nameof(FanStatusVisibility));
            }
        }

        public Visibility MapDataVisibility
        {
            // 일반적일 때
            get => IsMapDataChecked ? Visibility.Visible : Visibility.Collapsed;
            set
            {
                _mapdataVisibility = value;
                RaisePropertyChanged(nameof(MapDataVisibility));
            }
        }

        public Visibility NoteVisibility
        {
            // 일반적일 때
            get => IsNoteChecked ? Visibility.Visible : Visibility.Collapsed;
            set
            {
                _noteVisibility = value;
                RaisePropertyChanged(nameof(NoteVisibility));
            }
        }

        /// <summary>
        /// As with the other columns, the result depends only on IsSerialNumberChecked, so a
        /// refresh of all properties after the model is replaced also updates this column.
        /// </summary>
        public Visibility SerialNumberVisibility
        {
            // 일반적일 때
            get => IsSerialNumberChecked ? Visibility.Visible : Visibility.Collapsed;
            set
            {
                _serialNumberVisibility = value;
                RaisePropertyChanged(nameof(SerialNumberVisibility));
            }
        }

        public Visibility SystemVersionVisibility
        {
            // 일반적일 때
            get => IsSystemVersionChecked ? Visibility.Visible : Visibility.Collapsed;
            set
            {
                _systemVersionVisibility = value;
                RaisePropertyChanged(nameof(SystemVersionVisibility));
            }
        }

        public Visibility HybridGatewayVisibility
        {
            // 일반적일 때
            get => IsHybridGatewayChecked ? Visibility.Visible : Visibility.Collapsed;
            set
            {
                _hybridGatewayVisibility = value;
                RaisePropertyChanged(nameof(HybridGatewayVisibility));
            }
        }
        #endregion

        /// <summary>
        /// Sets flags through the public setters so that each change notifies the UI, writing into
        /// the current _model instead of creating a new one. The columns left visible are IP
        /// address, lamp runtime, mute, temperature, input source and fan status.
        /// IsHybridGatewayChecked raises a notification only if it was true before.
        /// </summary>
        public void SetDefaultSetting()
        {
            IsGroupNameChecked = false;

            IsIpAddressChecked = true;

            IsMacAddressChecked = false;

            IsLampRuntimeChecked = true;

            IsMuteChecked = true;

            IsTemperatureChecked = true;

            IsInputSourceChecked = true;

            IsFanStatusChecked = true;

            IsMapDataChecked = false;

            IsNoteChecked = false;

            IsHybridGatewayChecked = false;
        }


        #region [Command]

        /// <summary>
        /// Each command is created on first access and cached, so bindings always see the same
        /// instance, and each forwards its own name to ExecuteCommand.
        /// </summary>
        public CommandBase CmdOpen
        {
            get => _cmdOpen ?? (_cmdOpen = new CommandBase(x => ExecuteCommand(nameof(CmdOpen)), null));
        }

        public CommandBase CmdApply
        {
            get => _cmdApply ?? (_cmdApply = new CommandBase(x => ExecuteCommand(nameof(CmdApply)), null));
        }

        public CommandBase CmdCancel
        {
            get => _cmdCancel ?? (_cmdCancel = new CommandBase(x => ExecuteCommand(nameof(CmdCancel)), null));
        }

        /// <summary>
        /// Called with the command name and this view model before ExecuteCommand changes any
        /// state, so a handler sees IsOpened as it was before the command ran.
        /// </summary>
        public Func<string, MonitorGridColumnFilterVM, bool> CommandAction { get; set; }  //Cmd 실행 완료후 Callback

        /// <summary>
        /// Dispatches on the name passed by the command lambdas. An unknown name still reaches
        /// CommandAction but changes nothing here.
        /// </summary>
        private void ExecuteCommand(string cmdKey)
        {
            CommandAction?.Invoke(cmdKey, this);    //back to control

            switch (cmdKey)
            {
                // Open acts as a toggle. When the panel is closed, it opens it and keeps a Clone
                // of the model for Cancel. When the panel is already open, it closes it and saves
                // to the default file, as Apply does.
                case nameof(CmdOpen):
                    if (IsOpened == false)
                    {
                        IsOpened = true;

                        _oldModel = _model.Clone();
                    }
                    else
                    {
                        IsOpened = false;
                        SaveSettings();
                    }
                    break;
                // Closes the panel and writes the current model to SaveFileName. The snapshot is
                // left as it is and gets replaced on the next Open.
                case nameof(CmdApply):
                    IsOpened = false;
                    SaveSettings(SaveFileName);
                    break;
                // Has an effect only while the panel is open. For example, after Open, ticking
                // Note, then Cancel, _model becomes the snapshot, so IsNoteChecked reads false
                // again and the refresh hides the Note column.
                case nameof(CmdCancel):
                    if (IsOpened)
                    {
                        _model = _oldModel;
                        RaisePropertyChanged(""); //all property refresh

                        IsOpened = false;
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region [Serialize]
        /// <summary>
        /// Serializes the whole model with Newtonsoft.Json and overwrites the file. I/O errors,
        /// such as a locked or read-only file, propagate to the caller, including when the call
        /// comes from the Open or Apply command.
        /// </summary>
        public void SaveSettings(string fileName = SaveFileName)
        {
            File.WriteAllText(fileName, JsonConvert.SerializeObject(_model));
        }

        /// <summary>
        /// Returns true only when a non-null model was read. A missing file, malformed JSON or a
        /// null result applies defaults to the current model and returns false. Exceptions other
        /// than JsonException, such as read failures, are not caught, and neither IsOpened nor the
        /// Cancel snapshot is touched.
        /// </summary>
        public bool LoadSettings(string fileName = SaveFileName)      //Last Setting Recovery data for each program run
        {
            if (!File.Exists(fileName))
            {
                SetDefaultSetting();
                return false;
            }

            MonitorGridColumnFilterModel dataTempFromFile;
            try
            {
                dataTempFromFile = JsonConvert.DeserializeObject<MonitorGridColumnFilterModel>(File.ReadAllText(fileName));
            }
            catch (JsonException)
            {
                dataTempFromFile = null;
            }

            if (dataTempFromFile == null)
            {
                SetDefaultSetting();
                return false;
            }

            // Replacing the reference changes every flag at once, so the refresh below is needed
            // for bound checkboxes and columns to update.
            _model = dataTempFromFile;

            RaisePropertyChanged(""); //all property refresh

            return true;
        }
        #endregion

        #region Required for control Cloning
        /// <summary>
        /// The copy wraps a Clone of the model and starts with IsOpened false, no CommandAction and
        /// its own lazily created commands, so it shares no callback with the source.
        /// </summary>
        public MonitorGridColumnFilterVM Clone()
        {
            MonitorGridColumnFilterVM target = new MonitorGridColumnFilterVM(_model.Clone()); //delegate 복사를 위해 MonitorGridColumnFilterVM을 사용하지 않고, MonitorGridColumnFilterModel 을 사용함.
            return target;
        }
        #endregion
    }
}
