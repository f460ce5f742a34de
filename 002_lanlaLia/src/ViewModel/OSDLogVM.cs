/*
 * Wraps one OSDLogModel as a bindable log entry. Each data property reads and writes the model
 * directly and raises change notification only when the value differs. The three *Text properties
 * format the matching DateTime through CulturesHelper on every read. Setting StartTime or
 * FinishTime also sets LogTime, so LogTime follows whichever of them was set last. Both
 * constructors call Init, which fills an empty creator with the current account's user name.
 * GetModel returns the same model instance the properties edit.
 */
using lanlaLia.Common;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.UIClass;
using System;

namespace lanlaLia.ViewModel
{
    public class OSDLogVM : ViewModelBase
    {
        OSDLogModel _model;

        /// <summary>
        /// Keeps the given model rather than copying it, so edits made through this view model land
        /// in the caller's object.
        /// </summary>
        public OSDLogVM(OSDLogModel model)
        {
            this._model = model;
            Init();
        }

        /// <summary>
        /// Starts from a new model. Init then sets its creator to the current account.
        /// </summary>
        public OSDLogVM()
        {
            this._model = new OSDLogModel();
            Init();
        }

        /// <summary>
        /// Last formatted strings. The getters overwrite them on every read, so a value stored
        /// through a text setter lasts only until the next read.
        /// </summary>
        string _logTimeText;
        string _startTimeText;
        string _finishTimeText;
        #region Public Properties
        public string LogID
        {
            get => _model.LogID;
            set
            {
                if (_model.LogID != value)
                {
                    _model.LogID = value;
                    RaisePropertyChanged(nameof(LogID));
                }
            }
        }
        public string DeviceName
        {
            get => _model.DeviceName;
            set
            {
                if (_model.DeviceName != value)
                {
                    _model.DeviceName = value;
                    RaisePropertyChanged(nameof(DeviceName));
                }
            }
        }
        public bool IsExport
        {
            get => _model.IsExport;
            set
            {
                if (_model.IsExport != value)
                {
                    _model.IsExport = value;
                    RaisePropertyChanged(nameof(IsExport));
                }
            }
        }
        public string FileName
        {
            get => _model.FileName;
            set
            {
                if (_model.FileName != value)
                {
                    _model.FileName = value;
                    RaisePropertyChanged(nameof(FileName));
                }
            }
        }
        public string AliasName
        {
            get => _model.AliasName;
            set
            {
                if (_model.AliasName != value)
                {
                    _model.AliasName = value;
                    RaisePropertyChanged(nameof(AliasName));
                }
            }
        }
        public string ModelName
        {
            get => _model.ModelName;
            set
            {
                if (_model.ModelName != value)
                {
                    _model.ModelName = value;
                    RaisePropertyChanged(nameof(ModelName));
                }
            }
        }

        public string SystemVersion
        {
            get => _model.SystemVersion;
            set
            {
                if (_model.SystemVersion != value)
                {
                    _model.SystemVersion = value;
                    RaisePropertyChanged(nameof(SystemVersion));
                }
            }
        }


        /// <summary>
        /// 這筆log的時間
        /// </summary>
        public DateTime LogTime
        {
            get => _model.LogTime;
            set
            {
                if (_model.LogTime != value)
                {
                    _model.LogTime = value;
                    RaisePropertyChanged(nameof(LogTime));
                    // LogTimeText is computed from LogTime, so it is announced as changed too.
                    RaisePropertyChanged(nameof(LogTimeText));
                }
            }
        }
        public string LogTimeText
        {
            get
            {
                _logTimeText = CulturesHelper.GetLocalDateTimeFormat(LogTime, true, true,false,false);
                return _logTimeText;
            }
            set
            {
                if (_logTimeText != value)
                {
                    _logTimeText = value;
                    RaisePropertyChanged(nameof(LogTimeText));
                }
            }
        }
        /// <summary>
        /// 鏡射開始的時間
        /// </summary>
        public DateTime StartTime
        {
            get => _model.StartTime;
            set
            {
                // Assigned before the change check, so LogTime is set and notified even when
                // StartTime itself is unchanged. Example: setting StartTime and then FinishTime
                // leaves LogTime equal to FinishTime.
                this.LogTime = value; 
                if (_model.StartTime != value)
                {
                    _model.StartTime = value;
                    RaisePropertyChanged(nameof(StartTime));
                    RaisePropertyChanged(nameof(StartTimeText));
                }
            }
        }
        public string StartTimeText
        {
            get
            {
                _startTimeText = CulturesHelper.GetLocalDateTimeFormat(StartTime,true,true,false,false);
                return _startTimeText;
            }
            set
            {
                if (_startTimeText != value)
                {
                    _startTimeText = value;
                    RaisePropertyChanged(nameof(StartTimeText));
                }
            }
        }
        /// <summary>
        /// 鏡射完成的時間
        /// </summary>
        public DateTime FinishTime
        {
            get => _model.FinishTime;
            set
            {
                // As with StartTime, LogTime takes this value whether or not FinishTime changes.
                this.LogTime = value;
                if (_model.FinishTime != value)
                {
                    _model.FinishTime = value;
                    RaisePropertyChanged(nameof(FinishTime));
                    RaisePropertyChanged(nameof(FinishTimeText));
                }
            }
        }
        public string FinishTimeText
        {
            get
            {
                _finishTimeText = CulturesHelper.GetLocalDateTimeFormat(FinishTime,true,true,false,false);
                // An entry whose Result is Unknown shows "- -" instead of a finish time. The
                // formatting above still runs first and fills the cached string.
                if (Result == OSDCloneResult.Unknown)
                {
                    return "- -";
                }
                return _finishTimeText;
            }
            set
            {
                if (_finishTimeText != value)
                {
                    _finishTimeText = value;
                    RaisePropertyChanged(nameof(FinishTimeText));
                }
            }
        }
        /// <summary>
        /// 本次操作的結果
        /// </summary>
        public OSDCloneResult Result
        {
            get => _model.Result;
            set
            {
                if (_model.Result != value)
                {
                    _model.Result = value;
                    RaisePropertyChanged(nameof(Result));
                }
            }
        }
        /// <summary>
        /// 創建者名稱
        /// </summary>
        public string CreatorName
        {
            get
            {
                return _model.CreatorName ;
            }
            set
            {
                if (_model.CreatorName != value)
                {
                    _model.CreatorName = value;
                    RaisePropertyChanged(nameof(CreatorName));
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns the wrapped instance itself, with any edits made through these properties.
        /// </summary>
        public OSDLogModel GetModel()
        {
            return _model;
        }
        #endregion


        #region Private Methods
        void Init()
        {
            // Null and empty names are treated alike, and an existing creator name in the model is
            // kept. AccountManager must have a current account whenever a log view model is
            // constructed with no creator.
            if (_model.CreatorName == "" || _model.CreatorName == null)
            {
                CreatorName = AccountManager.Instance.CurrentAccount.Username;
            }
        }
        #endregion
    }
}
