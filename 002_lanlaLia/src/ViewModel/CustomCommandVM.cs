/*
 * Wraps a CustomCommandModel for editing a named custom command: Name and CommandText read and
 * write straight through to the model, while IsEnable lives only in the view model. The check
 * methods let the owner validate an entry, and both commands report their key and string parameter
 * through CommandAction before any local handling.
 */
using lanlaLia.Common;
using lanlaLia.Interface;
using lanlaLia.Model;
using System;

namespace lanlaLia.ViewModel
{
    public class CustomCommandVM : ViewModelBase
    {
        private CustomCommandModel _model;
        private bool _isEnable;

        public CustomCommandVM()
        {
            _model = new CustomCommandModel();
        }

        /// <summary>
        /// Keeps the given model by reference, so edits through this view model change that same
        /// object, which GetModel returns.
        /// </summary>
        public CustomCommandVM(CustomCommandModel model)
        {
            _model = model;
        }
        #region command
        private CommandBase _cmdClearCommandText;
        public CommandBase CmdClearCommandText
        {
            // The command parameter is cast to string, so a binding must pass a string or null.
            get { return _cmdClearCommandText ?? (_cmdClearCommandText = new CommandBase(x => ExecuteCommand("CmdClearCommandText", (string)x))); }
        }

        private CommandBase _cmdClick;
        public CommandBase CmdClick
        {
            get { return _cmdClick ?? (_cmdClick = new CommandBase(x => ExecuteCommand("CmdClick", (string)x))); }
        }
        #endregion

        #region property
        public Func<string, string, CustomCommandVM, bool> CommandAction { get; set; }

        public string Name
        {
            get { return _model.Name; }
            set
            {
                if (_model.Name != value)
                {
                    _model.Name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }

        public string CommandText
        {
            get { return _model.CommandStr; }
            set
            {
                if (_model.CommandStr != value)
                {
                    _model.CommandStr = value;
                    RaisePropertyChanged("CommandText");
                }
            }
        }

        public bool IsEnable
        {
            get { return _isEnable; }
            set
            {
                if (_isEnable != value)
                {
                    _isEnable = value;
                    RaisePropertyChanged("IsEnable");
                }
            }
        }
        #endregion

        #region public function
        public void ClearCommandText()
        {
            CommandText = string.Empty;
        }

        public CustomCommandVM Clone()
        {
            // Only the model is cloned; IsEnable is not copied and starts false on the clone.
            CustomCommandVM tmpItem = new CustomCommandVM(_model.Clone());
            return tmpItem;
        }

        public bool CheckNameEmptyError()
        {
            // Only an exact empty Name counts: a null Name never flags, and CommandText must be
            // non-null and non-empty, e.g. Name "" with CommandText "abc" returns true.
            bool IsNameEmptyError = (Name == "") && (CommandText != "") && (CommandText != null);
            if (IsNameEmptyError)
            {
                return true;
            }
            return false;
        }

        public bool CheckCommandTextEmptyError()
        {
            // Mirrors the name check, but a null CommandText is not flagged; only "" with a
            // non-empty, non-null Name returns true.
            bool IsCommandTextEmptyError = (Name != "") && (Name != null) && (CommandText == "");
            if (IsCommandTextEmptyError)
            {
                return true;
            }
            return false;
        }

        public bool CheckCommandFormatError()
        {
            bool IsRS232Command = AsyncRS232.TryParseCommandLine(CommandText);
            bool IsPJLinkCommand = (PJLinkCommand.TryParseCommandLine(CommandText) != null);

            // An entry is a format error only when neither the RS232 parser nor the PJLink parser
            // accepts the text.
            if (IsRS232Command == false && IsPJLinkCommand == false)
            {
                return true;
            }
            return false;
        }

        public CustomCommandModel GetModel()
        {
            return _model;
        }
        #endregion

        #region private function
        private void ExecuteCommand(string cmdKey, string cmdParam)
        {
            // The callback runs before the local switch, so for CmdClearCommandText it still sees
            // the old text.
            if (CommandAction != null)
            {
                CommandAction(cmdKey, cmdParam, this);
            }

            switch (cmdKey)
            {
                case "CmdClearCommandText":
                    ClearCommandText();
                    break;
            }
        }
        #endregion
    }
}
