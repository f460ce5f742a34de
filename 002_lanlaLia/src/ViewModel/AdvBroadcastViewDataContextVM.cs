using lanlaLia.Common;
using lanlaLia.Interface;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace lanlaLia.ViewModel
{
    /// <summary>
    /// Data context of AdvBroadcastView: the devices that take an advanced (text/image)
    /// broadcast, i.e. those that speak JSON-RPC.
    /// </summary>
    public class AdvBroadcastViewDataContextVM : ViewModelBase
    {
        private bool _isVisible;
        private CommandBase _cmdSend;

        public MainVM ParentVM { get; set; }

        public ObservableCollection<DeviceVM> SelectDeviceColle { get; } = new ObservableCollection<DeviceVM>();

        #region What the view picks
        /// <summary>
        /// CMB_SelectType: 0 a device, 1 a group tag, 2 a map.
        /// </summary>
        public int SelectTypeIndex { get; set; }
        public DeviceVM SelectedDevice { get; set; }
        public GroupTagVM SelectedGroupTag { get; set; }
        public MapDataVM SelectedMap { get; set; }
        public Color TextColor { get; set; } = Colors.White;
        public Color BackgroundColor { get; set; } = Colors.Black;
        public string ImageFile { get; set; }
        public string YoutubeUrl { get; set; }
        #endregion

        public CommandBase CmdSend { get { return _cmdSend ?? (_cmdSend = new CommandBase(x => SendBroadcast(), null)); } }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { if (_isVisible != value) { _isVisible = value; RaisePropertyChanged("IsVisible"); } }
        }

        public void Reload()
        {
            ReloadSelectCollection(true);
        }

        /// <summary>
        /// Rebuilds the list from the device list; isClear drops the devices listed before.
        /// </summary>
        public void ReloadSelectCollection(bool isClear)
        {
            if (ParentVM == null)
                return;
            if (isClear)
            {
                SelectDeviceColle.Clear();
            }
            foreach (DeviceVM device in ParentVM.ProjectorList.ToList())
            {
                bool isSupport = device.IsJsonRpcSupport || device.JsonRpcPortPollingStatus == true;
                if (isSupport && !SelectDeviceColle.Contains(device))
                {
                    SelectDeviceColle.Add(device);
                }
                else if (!isSupport)
                {
                    SelectDeviceColle.Remove(device);
                }
            }
        }

        /// <summary>
        /// One connect task per listed device that is not connected yet.
        /// </summary>
        public List<Task> CheckAllDeviceConnect()
        {
            List<Task> tasks = new List<Task>();
            foreach (DeviceVM device in SelectDeviceColle.Where(x => x.IsJsonRpcConnected != true).ToList())
            {
                tasks.Add(device.ConnectJsonRpcAsync(device.JsonRpcPassword ?? ""));
            }
            return tasks;
        }

        public List<Task> CheckAllDevicePortraitMode()
        {
            List<Task> tasks = new List<Task>();
            foreach (DeviceVM device in SelectDeviceColle.Where(x => x.IsJsonRpcConnected == true).ToList())
            {
                tasks.Add(device.GetPortraitModeStatusAsync());
            }
            return tasks;
        }

        /// <summary>
        /// Connected devices first, then by name.
        /// </summary>
        public void SortSelectDeviceColle()
        {
            List<DeviceVM> sorted = SelectDeviceColle.OrderByDescending(x => x.IsJsonRpcConnected == true).ThenBy(x => x.Name).ToList();
            SelectDeviceColle.Clear();
            foreach (DeviceVM device in sorted)
            {
                SelectDeviceColle.Add(device);
            }
        }

        /// <summary>
        /// Asks for the text and sends the broadcast to each picked device that speaks JSON-RPC;
        /// each result goes to the console and the advanced broadcast history.
        /// </summary>
        public void SendBroadcast()
        {
            IEnumerable<DeviceVM> picked = SelectTypeIndex == 1 ? SelectedGroupTag?.ChildDeviceColle
                : SelectTypeIndex == 2 ? SelectedMap?.OriginaleDeviceColle
                : (SelectedDevice == null ? null : new[] { SelectedDevice });
            List<DeviceVM> devices = (picked ?? Enumerable.Empty<DeviceVM>()).Where(x => SelectDeviceColle.Contains(x)).ToList();
            if (devices.Count == 0)
            {
                MessageDialog.Show((string)Application.Current.FindResource("str_ErrorNoProjector"), "", false, null);
                return;
            }
            BroadcastTextInputDialog dlg = new BroadcastTextInputDialog();
            dlg.Owner = ParentVM.MainOwner;
            // As the other views' broadcast, nothing is sent without text (unless an image or a
            // link is given).
            string text = dlg.ShowDialog() == true ? dlg.TXTBOX_BroadcastText.Text : null;
            if (text == null || (text == "" && string.IsNullOrEmpty(ImageFile) && string.IsNullOrEmpty(YoutubeUrl)))
                return;
            string cmdFrom = CommandFromEnumerator.GetFormatString(CommandFromEnumerator.TypeEnum.Menu, CommandFromEnumerator.ViewEnum.AdvanceBroadcast, CommandFromEnumerator.ClickEnum.Normal, "");
            string notConnected = (string)Application.Current.FindResource("str_ErrorNotConnected");
            foreach (DeviceVM device in devices)
            {
                BroadcastRequestModel request = CreateRequest(text);
                Task.Run(() => SendBroadcast(device, request, text, cmdFrom, notConnected));
            }
        }

        /// <summary>
        /// Text alone is a text broadcast; an image makes it an image or text-and-image one; a
        /// YouTube link without an image goes as a file broadcast. Colours are sent as #RRGGBB.
        /// </summary>
        private BroadcastRequestModel CreateRequest(string text)
        {
            string textColor = $"#{TextColor.R:X2}{TextColor.G:X2}{TextColor.B:X2}";
            string bgColor = $"#{BackgroundColor.R:X2}{BackgroundColor.G:X2}{BackgroundColor.B:X2}";
            BroadcastRequestModel.MethodEnum method;
            BroadcastRequestModel request = new BroadcastRequestModel();
            if (!string.IsNullOrEmpty(ImageFile))
            {
                string folder = Path.GetDirectoryName(ImageFile), fileName = Path.GetFileName(ImageFile);
                if (text == "")
                {
                    method = BroadcastRequestModel.MethodEnum.BroadcastImage;
                    request.Image = new BroadcastImageModel { folder = folder, imageFileName = fileName };
                }
                else
                {
                    method = BroadcastRequestModel.MethodEnum.BroadcastTextImage;
                    request.TextImage = new BroadcastTextImageModel { folder = folder, broadcastFileName = fileName, textMessage = text, textColor = textColor, textBgColor = bgColor };
                }
            }
            else if (!string.IsNullOrEmpty(YoutubeUrl))
            {
                method = BroadcastRequestModel.MethodEnum.BroadcastFile;
                request.File = new BroadcastFileModel { broadcastFileName = YoutubeUrl, textValue = text, textColor = textColor, textBgColor = bgColor };
            }
            else
            {
                method = BroadcastRequestModel.MethodEnum.BroadcastText;
                request.Text = new BroadcastTextModel { textValue = text, textColor = textColor, textBgColor = bgColor };
            }
            request.method = BroadcastRequestModel.GetMethodString(method);
            return request;
        }

        private void SendBroadcast(DeviceVM device, BroadcastRequestModel request, string text, string cmdFrom, string notConnected)
        {
            string prefix = device.IpAddress + " " + device.Name + " <" + cmdFrom + ">";
            AdvBroadcastCommandHistoryModel history = new AdvBroadcastCommandHistoryModel
            {
                DeviceName = device.Name,
                IP = device.IpAddress,
                RawCommand = request.method,
                IsTextMessage = text != "",
                TextContent = text,
                IsImageMessage = request.Image != null || request.TextImage != null,
                ImageFileName = request.Image?.imageFileName ?? request.TextImage?.broadcastFileName,
                IsYoutubeLink = request.File != null,
                YoutubeLinkUrl = request.File?.broadcastFileName,
                SendTime = DateTime.Now,
                CreatorName = AccountManager.Instance.CurrentAccount.Username,
            };
            JsonRpcResponseModel resp = null;
            if (device.IsJsonRpcConnected == true)
            {
                SingletonCmd.Instance.BroadcastMsg(prefix + " SEND " + request.method);
                resp = device.SendAdvBroadcast(request);
                SingletonCmd.Instance.BroadcastMsg(prefix + " RECV " + (resp == null ? "NULL" : resp.Code == JsonRpcEnumConnectionCode.Success ? resp.RawString : resp.Code.ToString()));
            }
            else
            {
                SingletonCmd.Instance.BroadcastMsg(prefix + " NO-SEND " + request.method + " " + notConnected);
            }
            history.IsSuccess = resp?.Code == JsonRpcEnumConnectionCode.Success && resp.error == null;
            history.IsTimeout = resp?.Code == JsonRpcEnumConnectionCode.Timeout;
            history.IsFail = !history.IsSuccess && !history.IsTimeout;
            history.ResponseTime = DateTime.Now;
            HistoryManager.AdvBroadcastCommandHistory.InsertHistory(history);
        }
    }
}
