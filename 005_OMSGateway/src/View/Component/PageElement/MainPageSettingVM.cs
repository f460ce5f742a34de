using System;
using System.Collections.Generic;
using Mivatix.Utility.View.ViewModel;
using OMSGateway.View.ViewModel;

namespace OMSGateway.View.Component.PageElement
{
    /// <summary>
    /// Settings panel of the main window: pair and rename buttons (handled by MainWindowVM), and
    /// the maintenance mode, update interval and pairing information of the settings it wraps.
    /// </summary>
    public class MainPageSettingVM : BaseVM
    {
        public MainPageSettingVM(AzureInfoVM aiVM, UserSettingsVM usVM)
        {
            AiVM = aiVM;
            UsVM = usVM;
        }

        public event Action OnPairBtnClick;
        public event Action OnRenameBtnClick;

        public AzureInfoVM AiVM { get; }
        public UserSettingsVM UsVM { get; }

        /// <summary>
        /// Minutes offered for the update interval.
        /// </summary>
        public List<int> IntervalVals => UserSettingsVM.IntervalVals;

        private RelayExeCommand _CmdPair;
        public RelayExeCommand CmdPair =>
            _CmdPair ?? (_CmdPair = new RelayExeCommand(x => OnPairBtnClick?.Invoke()));

        private RelayExeCommand _CmdRename;
        public RelayExeCommand CmdRename =>
            _CmdRename ?? (_CmdRename = new RelayExeCommand(x => OnRenameBtnClick?.Invoke()));
    }
}
