/*
 * Bindable wrapper around an OSDDataModel for one saved OSD clone snapshot. Most properties read
 * and write the model directly, so edits land in the object that GetModel returns and that
 * SaveData and DeleteData pass along through this wrapper. ExportResult and IsSelected live only
 * in this view model. A delete request is not carried out here; it is passed to the owner through
 * CommandAction.
 */
using lanlaLia.Common;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.UIClass;
using System;

namespace lanlaLia.ViewModel
{
    public class OSDDataVM : ViewModelBase
    {
        private OSDDataModel _model;
        
        private string _exportTimeText;
        private bool _isSelected;
        private OSDCloneResult _exportResult;

        /// <summary>
        /// Starts from an empty model.
        /// </summary>
        public OSDDataVM()
        {
            _model = new OSDDataModel();
            Init();
        }

        /// <summary>
        /// Keeps the given model reference, so edits through this wrapper change that same
        /// instance.
        /// </summary>
        public OSDDataVM(OSDDataModel model)
        {
            _model = model;
            Init();
        }

        #region Properties

        public string FileName
        {
            get { return _model.FileName; }
            set
            {
                if (_model.FileName != value)
                {
                    _model.FileName = value;
                    RaisePropertyChanged("FileName");
                }
            }
        }

        public string DeviceName
        {
            get { return _model.DeviceName; }
            set
            {
                if (_model.DeviceName != value)
                {
                    _model.DeviceName = value;
                    RaisePropertyChanged("DeviceName");
                }
            }
        }

        public string IP
        {
            get { return _model.IP; }
            set
            {
                if (_model.IP != value)
                {
                    _model.IP = value;
                    RaisePropertyChanged("IP");
                }
            }
        }

        public string ModelName
        {
            get { return _model.ModelName; }
            set
            {
                if (_model.ModelName != value)
                {
                    _model.ModelName = value;
                    RaisePropertyChanged("ModelName");
                }
            }
        }

        public string AliasName
        {
            get { return _model.AliasName; }
            set
            {
                if (_model.AliasName != value)
                {
                    _model.AliasName = value;
                    RaisePropertyChanged("AliasName");
                }
            }
        }

        public string Creator
        {
            get { return _model.Creator; }
            set
            {
                if (_model.Creator != value)
                {
                    _model.Creator = value;
                    RaisePropertyChanged("Creator");
                }
            }
        }

        public string SystemVersion
        {
            get { return _model.SystemVersion; }
            set
            {
                if (_model.SystemVersion != value)
                {
                    _model.SystemVersion = value;
                    RaisePropertyChanged("SystemVersion");
                }
            }
        }

        public DateTime ExportTime
        {
            get { return _model.ExportTime; }
            set
            {
                if (_model.ExportTime != value)
                {
                    _model.ExportTime = value;
                    // ExportTimeText is derived from ExportTime, so its change notice is raised
                    // too.
                    RaisePropertyChanged("ExportTime");
                    RaisePropertyChanged("ExportTimeText");
                }
            }
        }

        /// <summary>
        /// The serialized payload that OSDImportAsync on the device row sends to the device.
        /// </summary>
        public string Base64Data
        {
            get { return _model.Base64Data; }
            set
            {
                if (_model.Base64Data != value)
                {
                    _model.Base64Data = value;
                    RaisePropertyChanged("Base64Data");
                }
            }
        }

        public string ExportTimeText
        {
            get
            {
                // Recomputed from ExportTime on every read, so a value given to the setter is
                // replaced on the next read; the setter matters only for its change notice.
                _exportTimeText = CulturesHelper.GetLocalDateTimeFormat(ExportTime, true, true, true, false);
                return _exportTimeText;
            }

            set
            {
                if (_exportTimeText != value)
                {
                    _exportTimeText = value;
                    RaisePropertyChanged("ExportTimeText");
                }
            }
        }

        /// <summary>
        /// Held only in this view model, not in the model; the export path reads it to pick success
        /// or failure.
        /// </summary>
        public OSDCloneResult ExportResult
        {
            get { return _exportResult; }
            set
            {
                if (_exportResult != value)
                {
                    _exportResult = value;
                    RaisePropertyChanged("ExportResult");
                }
            }
        }
        #endregion

        #region Command

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        private CommandBase _cmdDelete;
        public CommandBase CmdDelete
        {
            get
            {
                // Asks the owner through CommandAction instead of deleting directly; the owner
                // decides, for example by calling DeleteData.
                return _cmdDelete ?? (_cmdDelete = new CommandBase(
                    x=> ExecuteCommand("CmdDelete"), null));
            }
        }

        #endregion

        #region Delegate Function

        public Func<string, OSDDataVM, bool> CommandAction { get; set; }

        private void ExecuteCommand(string cmdKey)
        {
            // Does nothing when no handler is set; the handler's return value is ignored.
            if (CommandAction != null)
                CommandAction(cmdKey, this);
        }

        #endregion
        #region Public Method

        public bool SaveData()
        {
            // Returns the success flag that OSDFileHelper reports.
            return OSDFileHelper.Instance.SaveData(this, ""); 
        }

        public bool DeleteData()
        {
            return OSDFileHelper.Instance.DeleteData(this, "");
        }

        public OSDDataModel GetModel()
        {
            return _model;
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Empty; both constructors call it.
        /// </summary>
        private void Init()
        {
        }
        #endregion
    }
}
