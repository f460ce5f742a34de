/*
 * Holds one lens command (its LensSettingEnum kind and a hold-mode number) for binding to a button
 * or hotkey, and hands execution to whatever CommandAction delegate its owner assigns. Running
 * CmdSettingSend calls that delegate with the current ActionType and this instance, so the owner
 * can act on it and write back into it, as the panel does with HoldMode.
 */
using lanlaLia.Common;
using lanlaLia.Enums;
using lanlaLia.Interface;
using System;

namespace lanlaLia.ViewModel
{
    public class LensSettingActionVM : ViewModelBase
    {
        #region Constructors

        public LensSettingActionVM()
        {
            Init();
        }

        public LensSettingActionVM(LensSettingEnum actType)
        {
            Init();
            ActionType = actType;
        }

        #endregion

        #region Properties

        private bool _isSetPressed;
        public bool IsSetPressed
        {
            get
            {
                return _isSetPressed;
            }
            set
            {
                if (_isSetPressed != value)
                {
                    _isSetPressed = value;
                    RaisePropertyChanged("IsSetPressed");
                }
            }
        }

        private LensSettingEnum _actionType;
        public LensSettingEnum ActionType
        {
            get
            {
                return _actionType;
            }
            set
            {
                if (_actionType != value)
                {
                    _actionType = value;
                    RaisePropertyChanged("ActionType");
                }
            }
        }

        /// <summary>
        /// Written by the owning panel just before the action is queued: 0 when its hold mode is
        /// on, 1 when it is off.
        /// </summary>
        private int _holdMode;
        public int HoldMode
        {
            get
            {
                return _holdMode;
            }
            set
            {
                if (_holdMode != value)
                {
                    _holdMode =value;
                    RaisePropertyChanged("HoldMode");
                }
            }
        }

        private DateTime _lastExecuteTime;
        public DateTime LastExecuteTime
        {
            get
            {
                return _lastExecuteTime;
            }
            set
            {
                if (_lastExecuteTime != value)
                {
                    _lastExecuteTime = value;
                    RaisePropertyChanged("LastExecuteTime");
                }
            }
        }

        private CommandBase _cmdSettingSend;
        public CommandBase CmdSettingSend
        {
            get
            {
                // Built once on first read; the lambda reads ActionType when the command runs, not
                // when it is built, so a later change of ActionType is honoured.
                return (_cmdSettingSend = _cmdSettingSend ?? new CommandBase((x) => ExecuteCommand(ActionType), null));
            }
        }
        #endregion

        #region Function

        /// <summary>
        /// Assigned by the owner and set back to null when the owner disposes; while null, running
        /// the command does nothing.
        /// </summary>
        public Func<LensSettingEnum, LensSettingActionVM, bool> CommandAction { get; set; }

        private void ExecuteCommand(LensSettingEnum actType)
        {
            if(CommandAction != null)
            {
                this.CommandAction(actType, this);
            }
        }

        /// <summary>
        /// Shared by both constructors and run before ActionType is assigned.
        /// </summary>
        private void Init()
        {
            LastExecuteTime = DateTime.MinValue;
        }

        #endregion

    }
}
