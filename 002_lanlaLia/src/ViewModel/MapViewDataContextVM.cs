/*
 * Serves as the view model for the map view: it exposes the parent's projector, group, favorite
 * and custom-command collections and turns map-view actions into device commands. Each send
 * operation takes the devices currently checked in MapControl, builds an origin string from the
 * selected map's name and the click source, and passes both to the matching ParentVM method.
 * Favorite and custom-command clicks arrive with the key "CmdClick" and are mapped to these send
 * operations. The bound CmdHistory and CmdShowCustomCommandList commands only report their key to
 * the CommandAction callback. ParentVM and MapControl must be assigned before any send, dialog or
 * delete method runs, because those paths dereference them without checks.
 */
using lanlaLia.Common;
using lanlaLia.Interface;
using lanlaLia.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using static lanlaLia.Interface.CommandFromEnumerator;
using static lanlaLia.Interface.StateEnum;

namespace lanlaLia.ViewModel
{
    public class MapViewDataContextVM : ViewModelBase
    {

        /// <summary>
        /// Set from outside after construction; until it is set, the forwarding collection getters
        /// below return null.
        /// </summary>
        public MainVM ParentVM { get; set; }

        public MapControlVM MapControl { get; set; }

        /// <summary>
        /// Reads through to ParentVM on every get, so the result reflects whatever ParentVM holds
        /// at that moment; this class raises no change notification if ParentVM is replaced.
        /// </summary>
        public ObservableCollection<DeviceVM> ProjectorList
        {
            get { return ParentVM?.ProjectorList; }
        }

        public ViewableCollection<Object> Groups
        {
            get { return ParentVM?.Groups; }
        }


        public ObservableCollection<FavoriteCommandVM> FavoriteCommandColle
        {
            get { return ParentVM?.FavoriteCommandColle; }
        }

        public ObservableCollection<CustomCommandVM> CustomCommandColle
        {
            get { return ParentVM?.CustomCommandColle; }
        }

        public MonitorGridColumnFilterVM MonitorGridColumnFilterDataContext
        {
            get { return ParentVM?.MonitorGridColumnFilterDataContext; }
        }

        bool _isVisible = false;
        /// <summary>
        /// PropertyChanged is raised only when the value actually changes, so assigning the same
        /// value again does not refresh bindings.
        /// </summary>
        public bool IsVisible { get { return _isVisible; } set { if (_isVisible != value) { _isVisible = value; RaisePropertyChanged("IsVisible"); } } }

        CommandBase _cmdHistory = null;
        /// <summary>
        /// Created on first access and then cached; running it hands the key "CmdHistory", matching
        /// the property name, to CommandAction so one handler can tell the commands apart.
        /// </summary>
        public CommandBase CmdHistory { get { return _cmdHistory ?? (_cmdHistory = new CommandBase(x => this.ExecuteCommand("CmdHistory"), null)); } }

        CommandBase _cmdShowCustomCommandList = null;
        public CommandBase CmdShowCustomCommandList { get { return _cmdShowCustomCommandList ?? (_cmdShowCustomCommandList = new CommandBase(x => this.ExecuteCommand("CmdShowCustomCommandList"), null)); } }



        /// <summary>
        /// Receives the command key and this instance; ExecuteCommand ignores the bool result, and
        /// while this is null the bound commands do nothing.
        /// </summary>
        public Func<string, MapViewDataContextVM, bool> CommandAction { get; set; } = null;

        //自身のコマンドを実行する
        void ExecuteCommand(string cmdKey)
        {
            CommandAction?.Invoke(cmdKey, this);
        }

        public MapViewDataContextVM()
        {
            _isVisible = false;
        }


        #region MapControlで使用

        public void ShowFavoriteSelectDialog()
        {
            // Needs ParentVM to be set; the dialog itself is owned by the parent.
            ParentVM.ShowFavoriteSelectDialog();
        }

        #endregion


        public void SendCommand(string cmdText, CommandFromEnumerator.ClickEnum clickFrom)
        {
            //チェックが入っているデバイスを送信
            ObservableCollection<DeviceVM> devs = MapControl.GetCheckDeviceColletion();
            // Tags the request with its origin (map view menu, click source, selected map name)
            // before the parent sends it.
            var str_from = FormatCommandFrom(clickFrom);
            ParentVM.SendCommand(devs, cmdText, str_from);
        }


        /// <summary>
        /// Takes the same path as SendCommand, calling ParentVM.SendCommand with the checked
        /// devices, so input and plain commands differ only in which caller uses them.
        /// </summary>
        public void SendInputCommand(string cmdText, CommandFromEnumerator.ClickEnum clickFrom)
        {
            ObservableCollection<DeviceVM> devs = MapControl.GetCheckDeviceColletion();
            var str_from = FormatCommandFrom(clickFrom);
            ParentVM.SendCommand(devs, cmdText, str_from);
        }

        /// <summary>
        /// Also routes to ParentVM.SendCommand; custom-command clicks arrive here with the
        /// CustomCommand origin.
        /// </summary>
        public void SendCustomCommand(string cmdText, CommandFromEnumerator.ClickEnum clickFrom)
        {
            ObservableCollection<DeviceVM> devs = MapControl.GetCheckDeviceColletion();
            var str_from = FormatCommandFrom(clickFrom);
            ParentVM.SendCommand(devs, cmdText, str_from);
        }


        /// <summary>
        /// The target state, for example PowerStates.On from a favorite, is passed through
        /// unchanged to the parent with the checked devices.
        /// </summary>
        public void SendPowerCommands(StateEnum.PowerStates cmd, CommandFromEnumerator.ClickEnum clickFrom)
        {
            ObservableCollection<DeviceVM> devs = MapControl.GetCheckDeviceColletion();
            var str_from = FormatCommandFrom(clickFrom);
            ParentVM.SendPowerCommands(devs, cmd, str_from);
        }

        /// <summary>
        /// No command text is needed; only the checked devices and the origin string go to the
        /// parent.
        /// </summary>
        public void SendWOL(CommandFromEnumerator.ClickEnum clickFrom)
        {
            ObservableCollection<DeviceVM> devs = MapControl.GetCheckDeviceColletion();
            var str_from = FormatCommandFrom(clickFrom);
            ParentVM.SendWOL(devs, str_from);
        }

        /// <summary>
        /// Carries both picture-and-audio mute (AVmute) and audio-only mute (Amute) states, as
        /// chosen in ExecuteFavoriteCommand.
        /// </summary>
        public void SendMuteCommands(StateEnum.MuteStates cmd, CommandFromEnumerator.ClickEnum clickFrom)
        {
            ObservableCollection<DeviceVM> devs = MapControl.GetCheckDeviceColletion();
            var str_from = FormatCommandFrom(clickFrom);
            ParentVM.SendMuteCommands(devs, cmd, str_from);
        }

        public void SendSwitchInputSourceCommands(string name, string index, CommandFromEnumerator.ClickEnum clickFrom)
        {
            ObservableCollection<DeviceVM> devs = MapControl.GetCheckDeviceColletion();
            var str_from = FormatCommandFrom(clickFrom);
            ParentVM.SendSwitchInputSourceCommands(devs, name, index, str_from);
        }

        /// <summary>
        /// Checks for checked devices first, so the message dialog only opens when there is at
        /// least one recipient.
        /// </summary>
        public void SendBroadcastMessageCommand(CommandFromEnumerator.ClickEnum clickFrom)
        {
            ObservableCollection<DeviceVM> devs = MapControl.GetCheckDeviceColletion();
            if (devs.Count > 0)
            {
                string cmdtext = ParentVM.ShowInputBroadcastMessageDialog();
                // An empty string from the dialog means nothing is sent, so closing the dialog
                // without text sends no broadcast.
                if (cmdtext != "")
                {
                    var str_from = FormatCommandFrom(clickFrom);
                    ParentVM.SendBroadcastMessageCommand(devs, cmdtext, str_from);
                }
            }
            else
            {
                // With no checked devices, a localized error from the application resources is
                // shown instead, and the dialog result is not used.
                var msg = (string)Application.Current.FindResource("str_ErrorNoProjector");
                var result = MessageDialog.Show(msg, "", false, null);
            }
        }

        public void ClearBroadcastMessageCommand(CommandFromEnumerator.ClickEnum clickFrom)
        {
            ObservableCollection<DeviceVM> devs = MapControl.GetCheckDeviceColletion();
            var str_from = FormatCommandFrom(clickFrom);
            ParentVM.ClearBroadcastMessageCommand(devs, str_from);
        }


        /// <summary>
        /// Deletes every checked device from the selected map and then writes the map data once.
        /// </summary>
        public void RemoveCheckedDevice()
        {
            // ToList takes a copy, so the loop does not iterate a collection that the deletions
            // might change.
            var checkDevs = MapControl.GetCheckDeviceColletion().ToList();
            foreach (DeviceVM dev in checkDevs)
            {
                MapControl.SelectedMapData.DeleteDevice(dev);
            }
            // Saved once after all deletions rather than per device.
            MapControl.SaveData();
        }

        #region Favorite

        /// <summary>
        /// A null sender is ignored, and only "CmdClick" acts; each recognized favorite type writes
        /// its analytics event before sending with the Favorite origin, while Empty and unknown
        /// types do nothing.
        /// </summary>
        public void ExecuteFavoriteCommand(string cmdKey, FavoriteCommandVM sender)
        {
            if (sender == null)
            {
                return;
            }

            switch (cmdKey)
            {
                case "CmdClick":
                    switch (sender.FavoriteType)
                    {
                        case FavoriteEnum.Empty:
                            break;
                        case FavoriteEnum.PowerON:
                            Analytics.WriteEvent(AnalyticsEvents.MapView_Favorite_PowerON, null);
                            SendPowerCommands(StateEnum.PowerStates.On, CommandFromEnumerator.ClickEnum.Favorite);
                            break;
                        case FavoriteEnum.PowerOFF:
                            Analytics.WriteEvent(AnalyticsEvents.MapView_Favorite_PowerOFF, null);
                            SendPowerCommands(StateEnum.PowerStates.Off, CommandFromEnumerator.ClickEnum.Favorite);
                            break;
                        case FavoriteEnum.AVMuteON:
                            Analytics.WriteEvent(AnalyticsEvents.MapView_Favorite_AVMuteON, null);
                            SendMuteCommands(StateEnum.MuteStates.AVmuteOn, CommandFromEnumerator.ClickEnum.Favorite);
                            break;
                        case FavoriteEnum.AVMuteOFF:
                            Analytics.WriteEvent(AnalyticsEvents.MapView_Favorite_AVMuteOFF, null);
                            SendMuteCommands(StateEnum.MuteStates.AVmuteOff, CommandFromEnumerator.ClickEnum.Favorite);
                            break;
                        case FavoriteEnum.MuteON:
                            Analytics.WriteEvent(AnalyticsEvents.MapView_Favorite_MuteON, null);
                            SendMuteCommands(StateEnum.MuteStates.AmuteOn, CommandFromEnumerator.ClickEnum.Favorite);
                            break;
                        case FavoriteEnum.MuteOFF:
                            Analytics.WriteEvent(AnalyticsEvents.MapView_Favorite_MuteOFF, null);
                            SendMuteCommands(StateEnum.MuteStates.AmuteOff, CommandFromEnumerator.ClickEnum.Favorite);
                            break;
                        case FavoriteEnum.WOL:
                            Analytics.WriteEvent(AnalyticsEvents.MapView_Favorite_WOL, null);
                            SendWOL(CommandFromEnumerator.ClickEnum.Favorite);
                            break;
                        // The favorite's command text serves as the input source name, and its
                        // index is turned into a string for the switch call.
                        case FavoriteEnum.InputSource:
                            {
                                var eventProp = new Dictionary<string, string>
                                {
                                    {"Data", sender.CommandText },
                                };
                                Analytics.WriteEvent(AnalyticsEvents.MapView_Favorite_InputSource, eventProp);
                                SendSwitchInputSourceCommands(sender.CommandText, sender.InputSourceIndex.ToString(), CommandFromEnumerator.ClickEnum.Favorite);
                                break;
                            }
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        #endregion



        #region CustomCommand

        /// <summary>
        /// The analytics event is written before the key is checked, so it is recorded for any
        /// cmdKey; sender must not be null because its CommandText is read unconditionally.
        /// </summary>
        public void ExecutCustomCommand(string cmdKey, CustomCommandVM sender)
        {
            var eventProp = new Dictionary<string, string>
            {
                {"Data", sender.CommandText},
            };
            Analytics.WriteEvent(AnalyticsEvents.MapView_CustomCommand_Send, eventProp);

            switch (cmdKey)
            {
                case "CmdClick":
                    // Sends the stored text as is to the checked devices through
                    // SendCustomCommand.
                    SendCustomCommand(sender.CommandText, CommandFromEnumerator.ClickEnum.CustomCommand);
                    break;
                default:
                    break;
            }
        }
        #endregion


        #region MultiLanguage
        public void UpdateMultiLanguage()
        {
        }
        #endregion


        /// <summary>
        /// Uses the selected map's name as the group name, so MapControl.SelectedMapData must be
        /// set; the string is built with the Menu type and the MapView view.
        /// </summary>
        public string FormatCommandFrom(CommandFromEnumerator.ClickEnum clickFrom)
        {
            string group_name = MapControl.SelectedMapData.Name;
            var str = GetFormatString(TypeEnum.Menu, ViewEnum.MapView, clickFrom, group_name);
            return str;
        }

    }
}
