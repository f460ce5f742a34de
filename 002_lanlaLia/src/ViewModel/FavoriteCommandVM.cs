/*
 * Wraps a FavoriteCommandModel for one favorite-command button and adds what the view needs on top
 * of it: its type, an input source index, a display text derived from the type, and a click
 * command. Clicking runs CmdClick, which forwards the key "CmdClick", the command parameter as a
 * string, and this instance to whatever delegate the owner placed in CommandAction. The display
 * text is recomputed from FavoriteType on every read of CommandText and written back into the
 * model, so the model carries the current localized text.
 */
using lanlaLia.Common;
using lanlaLia.Interface;
using lanlaLia.Model;
using System;
  
namespace lanlaLia.ViewModel
{
    public class FavoriteCommandVM : ViewModelBase
    {
        private FavoriteCommandModel _model;
        private CommandBase _cmdClick;

        public FavoriteCommandVM(FavoriteCommandModel model)
        {
            _model = model;
            Init();
        }

        public FavoriteCommandVM()
        {
            _model = new FavoriteCommandModel();
            Init();
        }
        
        public FavoriteEnum FavoriteType
        {
            get { return _model.FavoriteType; }
            set
            {
                if (_model.FavoriteType == value) return;
                _model.FavoriteType = value;
                // CommandText is derived from the type, so its notice is raised as well, ahead of
                // the type's own.
                RaisePropertyChanged("CommandText");
                RaisePropertyChanged("FavoriteType");
            }
        }
        
        public int InputSourceIndex
        {
            get { return _model.InputSourceIndex; }
            set
            {
                _model.InputSourceIndex = value;
                RaisePropertyChanged("InputSourceIndex");
                // This assigns the text even when FavoriteType is not InputSource; for any other
                // type the switch in the getter replaces it on the next read.
                this.CommandText = InputSourceEnumerator.GetString(InputSourceEnumerator.ConvertWriteNumber(this.InputSourceIndex.ToString()));
            }
        }

        public string CommandText
        {
            get
            {
                // For each listed type a stored text is overwritten here, so setting CommandText
                // sticks only for enum values that have no case; FindResource throws when a key is
                // missing from the application resources.
                switch (_model.FavoriteType)
                {
                    case FavoriteEnum.Empty:
                        _model.CommandText = "";
                        break;
                    case FavoriteEnum.PowerON:
                        _model.CommandText = (string)System.Windows.Application.Current.FindResource("str_PowerOn");
                        break;
                    case FavoriteEnum.PowerOFF:
                        _model.CommandText = (string)System.Windows.Application.Current.FindResource("str_PowerOff");
                        break;
                    case FavoriteEnum.AVMuteON:
                        _model.CommandText = (string)System.Windows.Application.Current.FindResource("str_AVMuteOn");
                        break;
                    case FavoriteEnum.AVMuteOFF:
                        _model.CommandText = (string)System.Windows.Application.Current.FindResource("str_AVMuteOff");
                        break;
                    case FavoriteEnum.MuteON:
                        _model.CommandText = (string)System.Windows.Application.Current.FindResource("str_MuteOn");
                        break;
                    case FavoriteEnum.MuteOFF:
                        _model.CommandText = (string)System.Windows.Application.Current.FindResource("str_MuteOff");
                        break;
                    case FavoriteEnum.WOL:
                        _model.CommandText = (string)System.Windows.Application.Current.FindResource("str_WOL");
                        break;
                    case FavoriteEnum.InputSource:
                        _model.CommandText = InputSourceEnumerator.GetString(InputSourceEnumerator.ConvertWriteNumber(this.InputSourceIndex.ToString()));
                        break;
                }
                return _model.CommandText;
            }
            set
            {
                if (_model.CommandText != value)
                {
                    _model.CommandText = value;
                    RaisePropertyChanged("CommandText");
                }
            }
        }

        public CommandBase CmdClick
        {
            // Created once on first read; ToString on the parameter means the binding must pass a
            // non-null CommandParameter.
            get { return _cmdClick ?? (_cmdClick = new CommandBase(x => ExecuteCommand("CmdClick", x.ToString()))); }
        }

        /// <summary>
        /// The delegate's bool result is not read by ExecuteCommand; with no delegate set, a click
        /// does nothing.
        /// </summary>
        public Func<string, string, FavoriteCommandVM, bool> CommandAction { get; set; }

        private void ExecuteCommand(string cmdKey, string parameter)
        {
            if (CommandAction != null)
            {
                CommandAction(cmdKey, parameter, this);
            }
        }

        public void Init()
        {
        }

        public FavoriteCommandModel GetModel()
        {
            return _model;
        }

        public FavoriteCommandVM Clone()
        {
            // Only the model is cloned; the copy has no CommandAction and builds its own click
            // command on first use.
            var result = new FavoriteCommandVM(_model.Clone());
            return result;
        }

        public void UpdateMultiLanguage()
        {
            // Raising the notice makes bindings read the getter again, which looks the resource
            // keys up again and so picks up the text for the language now loaded.
            RaisePropertyChanged("CommandText");
        }
    }
}
