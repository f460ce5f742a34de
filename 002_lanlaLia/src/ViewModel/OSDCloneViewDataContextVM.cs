/*
 * Backs the OSD clone page: it holds one OSDCloneControlVM and exposes ParentVM's projector list
 * and groups for binding. Init must run after ParentVM is set, because it builds the control,
 * loads its data and log, seeds the device list from ProjectorList and hooks the command callback.
 * Commands from the control arrive in On_OSDControl_CommandAction, which picks a modal dialog by
 * key. After a confirmed export, import or clone-to-device, the control's history command is run.
 */
using lanlaLia.Common;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.View;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.ViewModel
{
    public class OSDCloneViewDataContextVM : ViewModelBase
    {

        /// <summary>
        /// Only Init assigns it, by writing the field, so that assignment raises no OSDCloneControl
        /// change notice.
        /// </summary>
        private OSDCloneControlVM _osdCloneControl;
        private bool _isVisible;

        public OSDCloneViewDataContextVM()
        {
            _isVisible = false;
        }

        public MainVM ParentVM { get; set; }

        public ObservableCollection<DeviceVM> ProjectorList
        {
            // Returns null while ParentVM is unset.
            get { return ParentVM?.ProjectorList; }
        }

        public ViewableCollection<object> Groups
        {
            get
            {
                return ParentVM?.Groups;
            }
        }

        public ObservableCollection<GroupTagVM> GroupTagColle
        {
            get
            {
                // Unlike ProjectorList and Groups, this reads ParentVM without a null check, so
                // ParentVM must be set first.
                return ParentVM.GroupTagColle;
            }
        }

        public OSDCloneControlVM OSDCloneControl
        {
            get { return _osdCloneControl; }
            set
            {
                if (_osdCloneControl != value)
                {
                    _osdCloneControl = value;
                    RaisePropertyChanged("OSDCloneControl");
                }
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    RaisePropertyChanged("IsVisible");
                }
            }
        }

        public void Init()
        {
            // Each call replaces the control with a new one.
            _osdCloneControl = new OSDCloneControlVM();


            _osdCloneControl.LoadData();
            _osdCloneControl.UpdateLog();
            // Copies the projectors present at the time of the call; ProjectorList must not be
            // null here.
            _osdCloneControl.DeviceList.AddRange(ProjectorList);
            _osdCloneControl.CommandAction = On_OSDControl_CommandAction;

        }

        private void ShowExportDialog(OSDCloneControlVM vm)
        {
            Analytics.WriteEvent(AnalyticsEvents.OSDClone_Export, null);

            OSDCloneExportDialog dialog = new OSDCloneExportDialog(vm);
            dialog.Owner = ParentVM.MainOwner;

            // ShowDialog returns a bool?, and GetValueOrDefault treats both null and false as
            // cancelled.
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                string message = (string)Application.Current.FindResource("str_FileExporting");
                _osdCloneControl.CmdHistory.Execute(null);
            }
        }

        private void ShowImportDialog(OSDCloneControlVM vm)
        {
            Analytics.WriteEvent(AnalyticsEvents.OSDClone_Import, null);
            OSDCloneImportDialog dialog = new OSDCloneImportDialog(vm);
            dialog.Owner = ParentVM.MainOwner;

            bool? result = dialog.ShowDialog();
            // Detaches the file grid's item source from the closed dialog.
            dialog.DG_Files.ItemsSource = null;

            if (result.GetValueOrDefault())
            {
                string message = (string)Application.Current.FindResource("str_FileImporting");
                _osdCloneControl.CmdHistory.Execute(null);
            }
        }

        private void ShowHistoryDialog(OSDCloneControlVM vm)
        {
            Analytics.WriteEvent(AnalyticsEvents.OSDClone_History, null);
            OSDCloneHistoryDialog dialog = new OSDCloneHistoryDialog(vm);
            dialog.Owner = ParentVM.MainOwner;

            dialog.ShowDialog();
        }

        public void ShowCloneDeviceDialog(OSDCloneControlVM vm)
        {
            Analytics.WriteEvent(AnalyticsEvents.OSDClone_DeviceClone, null);
            OSDCloneToDeviceDialog dialog = new OSDCloneToDeviceDialog(vm);
            dialog.Owner = ParentVM.MainOwner;

            if (dialog.ShowDialog().GetValueOrDefault())
            {
                _osdCloneControl.CmdHistory.Execute(null);
            }
        }

        /// <summary>
        /// Returns false only for a null sender; an unknown key returns true and does nothing. Each
        /// dialog gets the held control, not the sender.
        /// </summary>
        private bool On_OSDControl_CommandAction(string cmdKey, OSDCloneControlVM sender)
        {
            if (sender == null)
                return false;

            switch (cmdKey)
            {
                case "CmdExport":
                    ShowExportDialog(_osdCloneControl);
                    break;
                case "CmdImport":
                    ShowImportDialog(_osdCloneControl);
                    break;
                case "CmdCloneDevice":
                    ShowCloneDeviceDialog(_osdCloneControl);
                    break;
                case "CmdHistory":
                    ShowHistoryDialog(_osdCloneControl);
                    break;
            }
            return true;
        }

        public void UpdateMultiLanguage()
        {
        }
    }


}
